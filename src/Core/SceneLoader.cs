using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GarveVan.Core
{
    /// <summary>
    /// Lädt Szenen über den SceneManager. Sektoren mit eigener Szene werden von SectorLoader
    /// registriert; "Game" wird mit dem State LoadingSector betreten, damit der SectorLoader
    /// der Game-Szene den Sektor der GameSession lädt.
    /// </summary>
    public static class SceneLoader
    {
        private static readonly Dictionary<string, string> _sectorScenes = new Dictionary<string, string>();

        /// <summary>Merkt sich die eigene Szene eines Sektors.</summary>
        public static void RegisterSectorScene(string sectorKey, string sceneName)
        {
            _sectorScenes[sectorKey] = sceneName;
        }

        /// <summary>Lädt eine Szene; ein registrierter Sektor-Key lädt dessen Szene.</summary>
        public static void Load(string sceneName)
        {
            if (_sectorScenes.TryGetValue(sceneName, out var sectorScene))
            {
                Debug.Log($"[SceneLoader] Sektor '{sceneName}' → eigene Szene '{sectorScene}'");
                sceneName = sectorScene;
            }

            if (sceneName == "Game")
                GameStateManager.Instance?.TransitionTo(GameStateManager.GameState.LoadingSector, "Loading Game scene");

            Debug.Log($"[SceneLoader] Lade Szene '{sceneName}'");
            SceneManager.LoadScene(sceneName);
        }
    }
}
