/*
 * A data holder attached to a spawned sector object, storing its backend id, type, key, display
 * name and raw metadata JSON. The values can only be written through Init.
 */
using UnityEngine;

namespace GarveVan.Environment
{
    /// <summary>
    /// Pflicht-Komponente jedes gespawnten Sektor-Objekts: hält die Backend-Daten des Objekts.
    /// </summary>
    public class SectorObject : MonoBehaviour
    {
        public int Id { get; private set; }
        public string ObjectType { get; private set; } = "";
        public string ObjectKey { get; private set; } = "";
        public string DisplayName { get; private set; } = "";
        /// <summary>Roh-JSON der Metadaten.</summary>
        public string Metadata { get; private set; } = "{}";

        /// <summary>
        /// Each call overwrites all five values. Nothing is checked, so passing null replaces the
        /// empty-string and "{}" defaults with null.
        /// </summary>
        public void Init(int id, string objectType, string objectKey, string displayName, string metadata)
        {
            Id = id;
            ObjectType = objectType;
            ObjectKey = objectKey;
            DisplayName = displayName;
            Metadata = metadata;
        }
    }
}
