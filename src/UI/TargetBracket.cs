using UnityEngine;

namespace GarveVan.UI
{
    /// <summary>
    /// Zielmarkierung um das erfasste Ziel (vom PersistentUIManager bei Bedarf erstellt).
    /// </summary>
    public class TargetBracket : MonoBehaviour
    {
    }
}
