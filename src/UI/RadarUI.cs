using UnityEngine;

namespace GarveVan.UI
{
    /// <summary>
    /// Rundes Radar-Display im Combat-HUD.
    /// </summary>
    public class RadarUI : MonoBehaviour
    {
    }
}
