using UnityEngine;

namespace GarveVan.UI
{
    /// <summary>
    /// Waffen-Slots mit Munitionsanzeige im Combat-HUD.
    /// </summary>
    public class WeaponSlotsUI : MonoBehaviour
    {
    }
}
