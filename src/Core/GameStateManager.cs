using System;
using UnityEngine;

namespace GarveVan.Core
{
    /// <summary>
    /// Zentrale State-Machine des Spiels (Boot → Login → Sektor laden → Spielen, Andocken, Pause).
    /// Überlebt Szenenwechsel; Instance wird in Awake gesetzt.
    /// </summary>
    public class GameStateManager : MonoBehaviour
    {
        public enum GameState
        {
            BootingCore,
            CoreReady,
            WaitingForLogin,
            LoadingSector,
            SpawningObjects,
            InitializingSystems,
            Ready,
            Playing,
            Transitioning,
            Docking,
            Docked,
            Paused
        }

        public static GameStateManager Instance { get; private set; }

        public GameState CurrentState { get; private set; } = GameState.BootingCore;

        /// <summary>Wird bei jedem Wechsel mit (alter State, neuer State) gefeuert.</summary>
        public event Action<GameState, GameState> OnStateChanged;

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Debug.LogWarning("[GameStateManager] Duplikat gefunden - zerstöre dieses GameObject");
                Destroy(gameObject);
                return;
            }
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Wechselt in den neuen State, loggt den Grund und benachrichtigt alle Listener.
        /// </summary>
        public void TransitionTo(GameState newState, string reason)
        {
            var oldState = CurrentState;
            CurrentState = newState;
            Debug.Log($"[GameStateManager] {oldState} → {newState} ({reason})");
            OnStateChanged?.Invoke(oldState, newState);
        }
    }
}
