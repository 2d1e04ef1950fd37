using UnityEngine;

namespace GarveVan.UI
{
    /// <summary>
    /// Boost-Anzeige im Combat-HUD.
    /// </summary>
    public class BoostIndicatorUI : MonoBehaviour
    {
    }
}
