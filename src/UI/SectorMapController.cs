using UnityEngine;

namespace GarveVan.UI
{
    /// <summary>
    /// Taktische Karte des aktuellen Sektors (N-Taste).
    /// </summary>
    public class SectorMapController : MonoBehaviour
    {
    }
}
