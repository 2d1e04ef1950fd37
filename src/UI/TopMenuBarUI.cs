using UnityEngine;

namespace GarveVan.UI
{
    /// <summary>
    /// Menüleiste mit Icon-Buttons in der TopBar.
    /// </summary>
    public class TopMenuBarUI : MonoBehaviour
    {
    }
}
