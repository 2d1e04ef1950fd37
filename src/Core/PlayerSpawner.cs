using UnityEngine;

namespace GarveVan.Core
{
    /// <summary>
    /// Spawn-Punkt des Spielers: setzt beim Start das Schiff (Tag "Player") auf die eigene Position
    /// und merkt sich den Zeitpunkt (DockButtonUI blendet kurz nach dem Spawn nichts ein).
    /// </summary>
    public class PlayerSpawner : MonoBehaviour
    {
        /// <summary>Time.time des letzten Spawns.</summary>
        public static float LastSpawnTime { get; private set; } = -999f;

        private void Start()
        {
            var player = GameObject.FindWithTag("Player");
            if (player == null)
            {
                Debug.LogWarning("[PlayerSpawner] Kein Player-GameObject gefunden.");
                return;
            }

            player.transform.position = transform.position;
            player.transform.rotation = transform.rotation;
            LastSpawnTime = Time.time;
            Debug.Log($"[PlayerSpawner] Spieler gespawnt an {transform.position}");
        }
    }
}
