using System;
using GarveVan.Core;
using UnityEngine;

namespace GarveVan.Environment
{
    /// <summary>
    /// Andock-Bereich einer Station (Trigger-Collider). Meldet, wenn das Spielerschiff die
    /// Reichweite betritt oder verlässt, und dockt auf Anfrage an (Hangar-Szene).
    /// </summary>
    public class DockingZone : MonoBehaviour
    {
        [Tooltip("Anzeigename der Station")]
        public string stationName = "";

        public static event Action<DockingZone> OnPlayerEnterRange;
        public static event Action OnPlayerExitRange;

        private void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Player")) return;
            Debug.Log($"[DockingZone] Spieler in Reichweite von {stationName}.");
            OnPlayerEnterRange?.Invoke(this);
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.CompareTag("Player")) return;
            OnPlayerExitRange?.Invoke();
        }

        /// <summary>Dockt an: State Docking, Hangar-Szene laden, State Docked.</summary>
        public void RequestDock()
        {
            Debug.Log($"[DockingZone] Andocken an {stationName}.");
            GameStateManager.Instance?.TransitionTo(GameStateManager.GameState.Docking, $"Docking at {stationName}");
            SceneLoader.Load("Hangar");
            GameStateManager.Instance?.TransitionTo(GameStateManager.GameState.Docked, $"Docked at {stationName}");
        }
    }
}
