/*
 * Runs the startup sequence as one coroutine: it gets or creates the GameStateManager, makes sure
 * GameSession, PersistentUIManager and ChatClient exist, then preloads the Login scene while the
 * splash is shown. The state manager moves through BootingCore, CoreReady and WaitingForLogin in
 * that order. The last transition happens just before the Login scene may activate. The load is
 * held back until the minimum splash time has passed and loading has reached its ready point. Then
 * the splash fades out and activation is released.
 */
using System.Collections;
using GarveVan.Core;
using GarveVan.UI;
using GarveVan.Network;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GarveVan.Boot
{
    /// <summary>
    /// Startet das Spiel: initialisiert Core-Systeme (GameSession, PersistentUIManager),
    /// zeigt den Splash und lädt danach die Login-Szene.
    /// </summary>
    public class BootController : MonoBehaviour
    {
        [Header("Prefabs")]
        [Tooltip("Prefab mit GameSession-Komponente")]
        [SerializeField] private GameObject gameSessionPrefab;

        [Tooltip("Optional: Prefab mit PersistentUIManager")]
        [SerializeField] private GameObject persistentUIPrefab;

        [Tooltip("Prefab mit GameStateManager")]
        [SerializeField] private GameObject gameStateManagerPrefab;

        /// <summary>
        /// Lower bound for the splash. The actual wait can be longer if the scene load is slower.
        /// </summary>
        [Header("Timing")]
        [SerializeField] private float minSplashSeconds = 3.5f;

        private GameStateManager _stateManager;

        private IEnumerator Start()
        {
            // Initialisiere GameStateManager
            _stateManager = InitializeStateManager();
            // The state manager is set up first so the transition to BootingCore is made before
            // any other core system is created.
            _stateManager.TransitionTo(GameStateManager.GameState.BootingCore, "Boot sequence started");

            // Initialisiere Core-Systeme
            yield return StartCoroutine(InitializeCoreSystems());

            _stateManager.TransitionTo(GameStateManager.GameState.CoreReady, "Core systems ready");

            // Lade Login-Szene asynchron
            var asyncLoad = SceneManager.LoadSceneAsync("Login");
            // While activation is off, Unity holds the async load at progress 0.9 and does not
            // switch scenes. This is why the check below waits for 0.9 rather than 1.
            asyncLoad.allowSceneActivation = false;

            // Warte auf Sekunden UND Szene
            yield return new WaitForSeconds(minSplashSeconds);
            // The two waits run one after another. Example: with 3.5 seconds and a load that
            // reaches 0.9 after 2 seconds, boot continues at 3.5 seconds. A load that takes 5
            // seconds delays it to about 5.
            yield return new WaitUntil(() => asyncLoad.progress >= 0.9f);

            BootSplash.Instance?.SetTagline("Bitte anmelden…");
            // With no BootSplash present, the tagline call is skipped and this yields null, which
            // only waits one frame instead of fading.
            yield return BootSplash.Instance?.FadeOut();

            _stateManager.TransitionTo(GameStateManager.GameState.WaitingForLogin, "Entering login screen");
            // Activation is released last, after the state is already WaitingForLogin.
            asyncLoad.allowSceneActivation = true;
        }

        /// <summary>
        /// Reuses an existing GameStateManager. Otherwise it instantiates the prefab, or adds the
        /// component to a new bare GameObject when no prefab is assigned. Either way it returns the
        /// static Instance read right after creation, so it relies on the new component having
        /// registered itself during Awake, which Unity runs inside Instantiate and AddComponent.
        /// </summary>
        private GameStateManager InitializeStateManager()
        {
            if (GameStateManager.Instance != null)
            {
                Debug.Log("[BootController] GameStateManager bereits vorhanden.");
                return GameStateManager.Instance;
            }

            if (gameStateManagerPrefab != null)
                Instantiate(gameStateManagerPrefab);
            else
            {
                var go = new GameObject("GameStateManager");
                go.AddComponent<GameStateManager>();
            }

            Debug.Log("[BootController] GameStateManager erstellt.");
            return GameStateManager.Instance;
        }

        /// <summary>
        /// Each system is created only when its static Instance is null, so running boot again does
        /// not duplicate systems that already exist.
        /// </summary>
        private IEnumerator InitializeCoreSystems()
        {
            // GameSession
            if (GameSession.Instance == null)
            {
                Instantiate(gameSessionPrefab);
                Debug.Log("[BootController] GameSession erstellt.");
            }
            else
            {
                Debug.Log("[BootController] GameSession bereits vorhanden.");
            }

            // PersistentUIManager
            bool uiManagerExists = PersistentUIManager.Instance != null;
            if (!uiManagerExists)
            {
                if (persistentUIPrefab != null)
                {
                    Instantiate(persistentUIPrefab);
                    Debug.Log("[BootController] PersistentUIManager aus Prefab erstellt.");
                }
                else
                {
                    // A missing UI prefab only logs a warning, and boot continues without a
                    // PersistentUIManager.
                    Debug.LogWarning("[BootController] PersistentUIManager fehlt! Bitte Prefab zuweisen.");
                }
            }

            // ChatClient
            if (ChatClient.Instance == null)
            {
                // ChatClient has no prefab field; it is always built as a bare GameObject with
                // just the component.
                var go = new GameObject("ChatClient");
                go.AddComponent<ChatClient>();
                Debug.Log("[BootController] ChatClient erstellt.");
            }

            // The one-frame wait gives the newly created objects their Start call before Start
            // above reports CoreReady.
            yield return null; // Ein Frame warten für alle Awake/Start
        }
    }
}
