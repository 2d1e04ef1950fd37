using UnityEngine;

namespace GarveVan.UI
{
    /// <summary>
    /// Treibstoff- und Boost-Anzeige im Combat-HUD.
    /// </summary>
    public class FuelBarUI : MonoBehaviour
    {
    }
}
