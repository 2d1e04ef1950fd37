using UnityEngine;

namespace GarveVan.UI
{
    /// <summary>
    /// Schnellleiste des Schiffs (Tasten 1, 2, 3 ...).
    /// </summary>
    public class ShipHotbar : MonoBehaviour
    {
    }
}
