/*
 * Scatters a number of randomly chosen asteroid prefabs around this object when it is enabled and
 * destroys them when it is disabled, so every enable produces a new layout. Spawned asteroids are
 * parented to this transform, which is how ClearAsteroids finds them. Each one gets a
 * RadarBlipMarker set to the Asteroid type.
 */
using System.Collections.Generic;
using UnityEngine;
using GarveVan.UI;

namespace GarveVan.Tutorial
{
    /// <summary>
    /// Spawner für Asteroiden-Variationen im Tutorial.
    /// Hängt an jedem Asteroiden einen RadarBlipMarker ein (für Radar-Anzeige).
    /// </summary>
    public class TutorialAsteroidSpawner : MonoBehaviour
    {
        [Header("Spawn-Konfiguration")]
        [Tooltip("Liste von Asteroiden-Prefabs. Wird zufällig ausgewählt beim Spawnen.")]
        [SerializeField] private List<GameObject> asteroidPrefabs = new();
        [SerializeField] private int asteroidCount = 5;
        [SerializeField] private float spawnRadius = 50f;
        [SerializeField] private Vector3 spawnCenter = Vector3.zero;

        [Header("Zufällige Skalierung")]
        [SerializeField] private float scaleMin = 6f;
        [SerializeField] private float scaleMax = 12f;

        private void OnEnable()
        {
            SpawnAsteroids();
        }

        private void OnDisable()
        {
            ClearAsteroids();
        }

        private void SpawnAsteroids()
        {
            if (asteroidPrefabs == null || asteroidPrefabs.Count == 0)
            {
                Debug.LogWarning("TutorialAsteroidSpawner: Keine Asteroiden-Prefabs zugewiesen!");
                return;
            }

            // asteroidCount is an upper bound: a null prefab entry skips that iteration without
            // retrying, so fewer asteroids can appear.
            for (int i = 0; i < asteroidCount; i++)
            {
                // Zufälliges Prefab auswählen
                GameObject prefabToSpawn = asteroidPrefabs[Random.Range(0, asteroidPrefabs.Count)];
                
                if (prefabToSpawn == null)
                {
                    Debug.LogWarning("TutorialAsteroidSpawner: Prefab an Index ist null, überspringe...");
                    continue;
                }
                // Zufällige Position innerhalb des Spawn-Radius
                Vector3 randomOffset = Random.insideUnitSphere * spawnRadius;
                // Flattening Y to 30% makes a disc-shaped cloud. With spawnRadius 50, the offset
                // stays within ±50 on X and Z but only ±15 on Y.
                randomOffset.y *= 0.3f; // Nur leicht in Y-Richtung variieren
                // spawnCenter is an offset from this object's position, not a world position.
                Vector3 spawnPos = transform.position + spawnCenter + randomOffset;

                // Zufällige Rotation
                Quaternion randomRotation = Random.rotation;

                // Asteroid instanziieren
                GameObject asteroid = Instantiate(prefabToSpawn, spawnPos, randomRotation, transform);

                // Zufällige Skalierung
                float randomScale = Random.Range(scaleMin, scaleMax);
                // Replaces the prefab's own localScale with a uniform factor between scaleMin and
                // scaleMax (6 to 12 by default).
                asteroid.transform.localScale = Vector3.one * randomScale;

                // RadarBlipMarker hinzufügen oder verwenden falls vorhanden
                RadarBlipMarker marker = asteroid.GetComponent<RadarBlipMarker>();
                if (marker == null)
                {
                    marker = asteroid.AddComponent<RadarBlipMarker>();
                }
                // The type is set on new and existing markers alike, so it overrides any marker
                // type a prefab brings with it.
                marker.blipType = RadarBlipType.Asteroid;
            }
        }

        private void ClearAsteroids()
        {
            // Alle gespawnten Asteroiden löschen
            foreach (Transform child in transform)
            {
                // Destroys every child of this transform, not only spawned asteroids. Destroy is
                // deferred to the end of the frame, so the loop over the children is not disturbed
                // while it runs.
                Destroy(child.gameObject);
            }
        }
    }
}
