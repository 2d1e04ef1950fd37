using UnityEngine;

namespace GarveVan.UI
{
    /// <summary>
    /// Markiert ein Objekt für das Radar.
    /// </summary>
    public class RadarBlipMarker : MonoBehaviour
    {
        public RadarBlipType blipType = RadarBlipType.Enemy;
    }
}
