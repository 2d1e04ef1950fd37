/*
 * Tests a PersistentUIManager built from a prefab with seven canvases and HUD widgets. It runs
 * next to a GameStateManager and GameSession in a Boot scene that already has its own EventSystem.
 * Boot must run first in each test, because it fills _ui, _sceneEventSystem and _session, which
 * the helpers read. The tests check the setup done on creation, canvas and targeting visibility
 * per loaded scene and per game state, and the HUD calls that show a toast or copy session values
 * into widgets.
 */
using GarveVan.Core;
using GarveVan.UI;
using GarveVan.Weapons;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace GarveVan.Tests
{
    public class PersistentHudTests : SceneTest
    {
        PersistentUIManager _ui;
        EventSystem _sceneEventSystem;
        GameSession _session;

        /// <summary>
        /// The order matters: expectedOrder and AssertShown index this array. debugCanvas is not in
        /// it and is checked separately.
        /// </summary>
        Canvas[] Hud => new[] { _ui.combatCanvas, _ui.indicatorsCanvas, _ui.topBarCanvas, _ui.gameplayCanvas, _ui.socialCanvas, _ui.notificationsCanvas };

        void Boot()
        {
            var prefab = Host.Prefab("PersistentUI", go =>
            {
                var m = go.AddComponent<PersistentUIManager>();
                // Every canvas is parented under the prefab root next to the manager.
                Canvas Canvas(string n) { var c = new GameObject(n).AddComponent<Canvas>(); c.transform.SetParent(go.transform); return c; }
                m.combatCanvas = Canvas("Combat");
                m.topBarCanvas = Canvas("TopBar");
                m.gameplayCanvas = Canvas("Gameplay");
                m.socialCanvas = Canvas("Social");
                m.notificationsCanvas = Canvas("Notifications");
                m.debugCanvas = Canvas("Debug");
                m.indicatorsCanvas = Canvas("Indicators");
                m.healthShieldBar = Add<HealthShieldBar>("HealthBar", m.combatCanvas);
                // healthSlider sits on the bar's own GameObject, which the test later reads back
                // with GetComponent<Slider>.
                Host.Set(m.healthShieldBar, "healthSlider", m.healthShieldBar.gameObject.AddComponent<Slider>());
                m.playerInfoPanel = Add<PlayerInfoPanel>("PlayerInfo", m.combatCanvas);
                Host.Set(m.playerInfoPanel, "nameText", Add<TextMeshProUGUI>("Name", m.playerInfoPanel));
                Host.Set(m.playerInfoPanel, "hpText", Add<TextMeshProUGUI>("HP", m.playerInfoPanel));
                m.notificationToast = Add<NotificationToast>("Toasts", m.notificationsCanvas);
                var panel = new GameObject("Toast");
                panel.transform.SetParent(m.notificationToast.transform);
                // The toast panel starts inactive, so ShowNotification must activate it.
                panel.SetActive(false);
                Host.Set(m.notificationToast, "toastPanel", panel);
                Host.Set(m.notificationToast, "messageText", Add<TextMeshProUGUI>("Message", panel.transform));
            });
            Host.Load("Boot", () =>
            {
                new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<UnityEngine.Camera>();
                // A scene EventSystem with the old input module exists before the manager is
                // instantiated, so the test can check that the manager disables it and uses its
                // own.
                _sceneEventSystem = Add<EventSystem>("SceneEventSystem");
                _sceneEventSystem.gameObject.AddComponent<StandaloneInputModule>();
                // Instantiated inside the scene callback, so its setup runs while the scene's
                // camera and EventSystem already exist.
                _ui = Object.Instantiate(prefab).GetComponent<PersistentUIManager>();
                Add<GameStateManager>("GameStateManager");
                _session = Add<GameSession>("GameSession");
            });
        }

        void AssertShown(bool combat, bool indicators, bool topBar, bool gameplay, bool social, bool notifications, bool targeting)
        {
            Assert.Equal(new[] { combat, indicators, topBar, gameplay, social, notifications },
                         System.Array.ConvertAll(Hud, c => c.gameObject.activeSelf));
            Assert.Equal(targeting, _ui.targetingSystem.enabled);
        }

        [Fact]
        public void AwakeSetsUpInputTargetingAndEveryCanvasOnTheMainCamera()
        {
            Boot();

            // The manager's own EventSystem is parented under it and uses the Input System UI
            // module, and the scene's EventSystem is disabled.
            Assert.Equal(_ui.transform, _ui.eventSystem.transform.parent);
            Assert.NotNull(_ui.eventSystem.GetComponent<InputSystemUIInputModule>());
            Assert.False(_sceneEventSystem.enabled);
            Assert.Same(TargetingSystem.Instance, _ui.targetingSystem);
            Assert.NotNull(_ui.targetBracket);
            // Sorting orders follow Hud's order: combat 100, indicators 50, top bar 200, gameplay
            // 90, social 190, notifications 180. Debug sits above all of them at 1000.
            var expectedOrder = new[] { 100, 50, 200, 90, 190, 180 };
            for (int i = 0; i < Hud.Length; i++)
            {
                Assert.NotNull(Hud[i].GetComponent<GraphicRaycaster>());
                Assert.Equal(RenderMode.ScreenSpaceCamera, Hud[i].renderMode);
                Assert.Same(UnityEngine.Camera.main, Hud[i].worldCamera);
                Assert.Equal(1f, Hud[i].planeDistance);
                Assert.Equal(expectedOrder[i], Hud[i].sortingOrder);
            }
            Assert.Equal(1000, _ui.debugCanvas.sortingOrder);
            Assert.True(_ui.debugCanvas.gameObject.activeSelf);
        }

        /// <summary>
        /// Each row gives a scene name and the expected visibility of the six canvases and of
        /// targeting; a name not listed, such as SomeNewMenu, shows everything.
        /// </summary>
        [Theory]
        [InlineData("Login", false, false, false, false, false, false, false)]
        [InlineData("Tutorial", false, true, false, false, false, false, false)]
        [InlineData("Game", true, true, true, true, true, true, true)]
        [InlineData("VoidNexus", true, true, true, true, true, true, true)]
        [InlineData("Hangar", false, false, true, false, true, true, false)]
        [InlineData("SomeNewMenu", true, true, true, true, true, true, true)]
        public void EachSceneLoadSwitchesTheCanvasesAndTargeting(string scene, bool combat, bool indicators, bool topBar,
                                                                  bool gameplay, bool social, bool notifications, bool targeting)
        {
            Boot();
            // The HUD is first put into the opposite of what the scene should produce, so each
            // expected value must come from the scene load itself and not from earlier state.
            _ui.HideAll();
            _ui.SetTargetingActive(!targeting);
            if (!targeting) _ui.ShowAll();

            SceneManager.LoadScene(scene);
            Host.Frame();

            Assert.Equal(scene, SceneManager.GetActiveScene().name);
            AssertShown(combat, indicators, topBar, gameplay, social, notifications, targeting);
        }

        [Fact]
        public void StateChangesAndTheHudCallsFollowTheSession()
        {
            Boot();
            Host.Frame();
            var state = GameStateManager.Instance;

            // Playing shows everything and Docked hides combat and indicators. WaitingForLogin
            // hides all six canvases but leaves targeting enabled.
            state.TransitionTo(GameStateManager.GameState.Playing, "test");
            AssertShown(true, true, true, true, true, true, true);
            state.TransitionTo(GameStateManager.GameState.Docked, "test");
            AssertShown(false, false, true, true, true, true, true);
            state.TransitionTo(GameStateManager.GameState.WaitingForLogin, "test");
            AssertShown(false, false, false, false, false, false, true);

            _ui.SetTargetingActive(false);
            // ShowTutorialHUD turns targeting back on after it was disabled and shows every canvas
            // except social.
            _ui.ShowTutorialHUD();
            AssertShown(true, true, true, true, false, true, true);

            _ui.ShowNotification("Sektor gesichert");
            var toast = _ui.notificationToast.transform.Find("Toast").gameObject;
            Assert.True(toast.activeSelf);
            Assert.Equal("Sektor gesichert", toast.transform.GetComponentInChildren<TMP_Text>().text);
            // The toast stays for about 3 s: still shown at 2.9 s, hidden by 3.1 s.
            Host.Run(2.9f);
            Assert.True(toast.activeSelf);
            Host.Run(0.2f);
            Assert.False(toast.activeSelf);

            _session.MaxHP = 600;
            _session.CurrentHP = 450;
            _session.Username = "StarPilot";
            // The refresh calls copy session values on demand: 450 of 600 HP gives a slider value
            // of 0.75 and the text 450 / 600.
            _ui.RefreshHealthShield();
            Assert.Equal(0.75f, _ui.healthShieldBar.GetComponent<Slider>().value);
            _ui.RefreshPlayerInfo();
            Assert.Equal("StarPilot", _ui.playerInfoPanel.transform.Find("Name").GetComponent<TMP_Text>().text);
            Assert.Equal("450 / 600", _ui.playerInfoPanel.transform.Find("HP").GetComponent<TMP_Text>().text);

            // Each call flips the debug canvas, which starts out visible.
            _ui.ToggleDebugOverlay();
            Assert.False(_ui.debugCanvas.gameObject.activeSelf);
            _ui.ToggleDebugOverlay();
            Assert.True(_ui.debugCanvas.gameObject.activeSelf);
        }
    }
}
