/*
 * Spawns asteroids as children of this object each time the component is enabled, and destroys its
 * children when it is disabled. The count, spawn_radius and resource_type come from JSON parsed by
 * SetMetadataDirectly. That call has to happen before enabling, or the default metadata is used.
 * Each asteroid gets a RadarBlipMarker set to the Asteroid type.
 */
using SpaceCluster.Core;
using GarveVan.UI;
using UnityEngine;

namespace GarveVan.Mining
{
    /// <summary>
    /// Asteroidenfeld eines Sektors: spawnt beim Aktivieren count Asteroiden im spawn_radius um sich
    /// (Metadaten vom SectorLoader) und räumt sie beim Deaktivieren wieder ab.
    /// </summary>
    public class AsteroidFieldSpawner : MonoBehaviour
    {
        [Header("Asteroid")]
        [SerializeField] private GameObject asteroidPrefab;

        private AsteroidFieldMetadata _metadata = new AsteroidFieldMetadata();

        /// <summary>Übernimmt das Metadaten-JSON des Feldes (vor dem Aktivieren).</summary>
        public void SetMetadataDirectly(string json)
        {
            // The new values are only stored. Asteroids that already exist are not rebuilt; the
            // change takes effect at the next OnEnable.
            _metadata = MetadataFactory.Parse<AsteroidFieldMetadata>(json);
        }

        private void OnEnable()
        {
            SpawnAsteroids();
        }

        private void OnDisable()
        {
            // Removes every child, not only spawned asteroids. Destroy is deferred to the end of
            // the frame.
            foreach (Transform child in transform)
                Destroy(child.gameObject);
        }

        private void SpawnAsteroids()
        {
            if (asteroidPrefab == null)
            {
                Debug.LogWarning($"[AsteroidFieldSpawner] Kein Asteroiden-Prefab auf {name}!");
                return;
            }

            for (int i = 0; i < _metadata.count; i++)
            {
                // Example: with spawn_radius 200 the offset lies inside a 200-unit sphere. Scaling
                // y by 0.3 then flattens the field, keeping asteroids at most 60 units above or
                // below the centre.
                Vector3 offset = Random.insideUnitSphere * _metadata.spawn_radius;
                offset.y *= 0.3f;
                // Parenting to this transform is what lets OnDisable find and remove the
                // asteroids.
                var asteroid = Instantiate(asteroidPrefab, transform.position + offset, Random.rotation, transform);

                // A marker already on the prefab is reused, and its type is still forced to
                // Asteroid below.
                var marker = asteroid.GetComponent<RadarBlipMarker>();
                if (marker == null)
                    marker = asteroid.AddComponent<RadarBlipMarker>();
                marker.blipType = RadarBlipType.Asteroid;
            }
            Debug.Log($"[AsteroidFieldSpawner] {_metadata.count} Asteroiden ({_metadata.resource_type}) gespawnt.");
        }
    }
}
