/*
 * Runs a Boot scene built in code through its splash and the hand-off to an empty Login scene,
 * then boots a second time. RegisterBootScene wires the session and UI prefabs into BootController
 * and the CanvasGroup and tagline into BootSplash through Host.Set. Its scene callback stores the
 * splash and tagline in fields so the test can read them after loading. The test checks splash
 * alpha, game state and singletons at fixed points of simulated time, and that a repeated boot
 * leaves exactly one instance of each singleton.
 */
using GarveVan.Boot;
using GarveVan.Core;
using GarveVan.Network;
using GarveVan.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace GarveVan.Tests
{
    public class BootTests : SceneTest
    {
        CanvasGroup _splash;
        TMP_Text _tagline;

        /// <summary>
        /// Must be called before SceneManager.LoadScene("Boot"), because the registered callback is
        /// what fills _splash and _tagline. Login is registered empty, so anything alive after the
        /// switch came over from Boot.
        /// </summary>
        void RegisterBootScene()
        {
            var sessionPrefab = Host.Prefab("GameSession", go => go.AddComponent<GameSession>());
            var uiPrefab = Host.Prefab("PersistentUI", go => go.AddComponent<PersistentUIManager>());
            Host.RegisterScene("Boot", () =>
            {
                new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<UnityEngine.Camera>();
                var boot = Add<BootController>("BootController");
                // The string names the field Host.Set fills on the component, so renaming that
                // field in BootController or BootSplash means changing it here too.
                Host.Set(boot, "gameSessionPrefab", sessionPrefab);
                Host.Set(boot, "persistentUIPrefab", uiPrefab);
                _splash = Add<CanvasGroup>("Splash");
                _tagline = Add<TextMeshProUGUI>("Tagline", _splash);
                var bootSplash = _splash.gameObject.AddComponent<BootSplash>();
                Host.Set(bootSplash, "canvasGroup", _splash);
                Host.Set(bootSplash, "taglineText", _tagline);
            });
            Host.RegisterScene("Login", () => { });
        }

        static string ActiveScene => SceneManager.GetActiveScene().name;

        [Fact]
        public void BootShowsTheSplashAndHandsOverToLoginWithTheCoreSystemsAlive()
        {
            // At 0.1 s per frame, the first Frame call leaves the splash alpha in the 0.1–0.2 band
            // asserted below, so the fade has begun but is far from done.
            Host.FrameStep = 0.1f;
            RegisterBootScene();
            SceneManager.LoadScene("Boot");

            Host.Frame();
            Assert.Equal("Boot", ActiveScene);
            Assert.InRange(_splash.alpha, 0.1f, 0.2f);
            // Two more frames are enough for the core systems: the state reaches CoreReady and all
            // three singletons exist while Boot is still the active scene.
            Host.Frame(2);
            Assert.Equal(GameStateManager.GameState.CoreReady, GameStateManager.Instance.CurrentState);
            Assert.NotNull(GameSession.Instance);
            Assert.NotNull(PersistentUIManager.Instance);
            Assert.NotNull(ChatClient.Instance);
            // At about 1.3 s of simulated time (0.1 + 0.2 + 1.0) the splash must be fully opaque.
            Host.Run(1f);
            Assert.Equal(1f, _splash.alpha);

            // Login waits in the background for the whole splash.
            Host.Run(1.5f);
            // At roughly 2.8 s Boot is still active and the tagline is still empty.
            Assert.Equal("Boot", ActiveScene);
            Assert.Equal("", _tagline.text);
            // The tagline text appears within the next 3 s while the state stays CoreReady; only
            // the switch to Login moves it to WaitingForLogin, and by then the splash has faded to
            // 0.
            Assert.True(Host.RunUntil(() => _tagline.text == "Bitte anmelden…", 3f));
            Assert.Equal(GameStateManager.GameState.CoreReady, GameStateManager.Instance.CurrentState);
            Assert.True(Host.RunUntil(() => ActiveScene == "Login", 2f));
            Assert.Equal(0f, _splash.alpha);
            Assert.Equal(GameStateManager.GameState.WaitingForLogin, GameStateManager.Instance.CurrentState);
            Assert.NotNull(GameSession.Instance);
            Assert.NotNull(GameStateManager.Instance);
            Assert.NotNull(PersistentUIManager.Instance);
            Assert.NotNull(ChatClient.Instance);

            // A second boot reuses them all.
            SceneManager.LoadScene("Boot");
            Assert.True(Host.RunUntil(() => ActiveScene == "Boot", 1f));
            Assert.True(Host.RunUntil(() => ActiveScene == "Login", 5f));
            // Assert.Single on each type proves the second boot created no duplicate of any
            // persistent object.
            Assert.Single(Object.FindObjectsByType<GameSession>(FindObjectsSortMode.None));
            Assert.Single(Object.FindObjectsByType<GameStateManager>(FindObjectsSortMode.None));
            Assert.Single(Object.FindObjectsByType<PersistentUIManager>(FindObjectsSortMode.None));
            Assert.Single(Object.FindObjectsByType<ChatClient>(FindObjectsSortMode.None));
        }
    }
}
