using UnityEngine;

namespace GarveVan.UI
{
    /// <summary>
    /// Vollbild-Menü mit allen Tabs (Schiff, Inventar, Skills, ...).
    /// </summary>
    public class FullscreenMenuPanel : MonoBehaviour
    {
    }
}
