/*
 * Builds small HUD scenes in code around a MouseSteering ship and checks each widget against it:
 * the throttle slider and buttons, the steering crosshair, the docking panel with its move to the
 * hangar, and the pulse tween. Fields are wired by name through Host.Set. Time advances in
 * simulated frames through Host.Frame and Host.Run, and keyboard and mouse input comes from Host's
 * helpers. Results therefore depend on the 1/60 s frame step that SceneTest sets, unless a test
 * changes it.
 */
using GarveVan.Core;
using GarveVan.Environment;
using GarveVan.UI;
using GarveVan.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace GarveVan.Tests
{
    public class ShipHudTests : SceneTest
    {
        [Fact]
        public void ThrottleFollowsTheShipAndItsControlsSetTheThrust()
        {
            MouseSteering ship = null;
            Slider slider = null;
            TMP_Text percent = null;
            Image fill = null;
            Button up = null, down = null;
            Host.Load("Game", () =>
            {
                ship = Add<MouseSteering>("PlayerShip");
                var ui = Add<ThrottleSliderUI>("Throttle");
                Host.Set(ui, "throttleSlider", slider = Add<Slider>("Slider", ui));
                Host.Set(ui, "throttlePercentText", percent = Add<TextMeshProUGUI>("Percent", ui));
                Host.Set(ui, "throttleFillImage", fill = Add<Image>("Fill", ui));
                Host.Set(ui, "throttleButtonUp", up = Add<Button>("Up", ui));
                Host.Set(ui, "throttleButtonDown", down = Add<Button>("Down", ui));
            });
            // One frame lets the new scene's components start before thrust is changed.
            Host.Frame();

            ship.SetThrust(0.5f);
            Host.Frame();
            Assert.Equal((0.5f, "50%"), (slider.value, percent.text));
            // Thrust 0.5 reads 50%, and the fill colour is halfway between (0.3, 0.6, 1) and (1,
            // 0.8, 0.2).
            Assert.Equal(Color.Lerp(new Color(0.3f, 0.6f, 1f), new Color(1f, 0.8f, 0.2f), 0.5f), fill.color);

            // Each button press changes thrust by 0.1 and the result is clamped: 0.5 becomes 0.6,
            // 0.95 becomes 1, and 0.05 becomes 0.
            up.onClick.Invoke();
            Assert.Equal(0.6f, ship.CurrentThrust, 4);
            ship.SetThrust(0.95f);
            up.onClick.Invoke();
            Assert.Equal(1f, ship.CurrentThrust);
            ship.SetThrust(0.05f);
            down.onClick.Invoke();
            Assert.Equal(0f, ship.CurrentThrust);

            // A slider value change reaches the ship's thrust at once, without a frame.
            slider.value = 0.3f;
            Assert.Equal(0.3f, ship.CurrentThrust);

            // W raises the thrust (0.5 per second), and the ship flies forward at thrust × 50 m/s.
            Host.Run(0.2f);
            Host.Press(Keyboard.current.wKey);
            // One second of W from 0.3 gives 0.3 + 0.5 × 1 = 0.8, shown as 80%. The distance works
            // out to about 0.3 × 50 × 0.2 = 3 m, plus 27.5 m while thrust averages 0.55 over the
            // next second: just over 30 m.
            Host.Run(1f);
            Host.Release(Keyboard.current.wKey);
            Host.Frame();
            Assert.Equal(0.8f, ship.CurrentThrust, 2);
            Assert.Equal("80%", percent.text);
            Assert.True(ship.transform.position.z > 25f);

            // Without a ship the throttle does nothing.
            Host.Load("Game", () =>
            {
                var ui = Add<ThrottleSliderUI>("Throttle");
                Host.Set(ui, "throttlePercentText", percent = Add<TextMeshProUGUI>("Percent", ui));
                Host.Set(ui, "throttleButtonUp", up = Add<Button>("Up", ui));
            });
            Host.Frame();
            up.onClick.Invoke();
            Host.Frame();
            // The label is still empty after the click and a frame, so nothing was written.
            Assert.Equal("", percent.text);
        }

        [Fact]
        public void CrosshairShowsWhileSteeringAndFollowsTheMouse()
        {
            MouseSteering ship = null;
            GameObject crosshair = null;
            Host.Load("Game", () =>
            {
                ship = Add<MouseSteering>("PlayerShip");
                var ui = Add<SteeringIndicatorUI>("SteeringIndicator");
                crosshair = new GameObject("Crosshair", typeof(RectTransform));
                Host.Set(ui, "steeringCrosshair", crosshair);
                Host.Set(ui, "crosshairRect", crosshair.transform);
            });
            var rect = (RectTransform)crosshair.transform;
            Host.Frame();
            // The crosshair stays hidden until the right mouse button is held.
            Assert.False(crosshair.activeSelf);

            Host.Press(Mouse.current.rightButton);
            Host.MoveMouse(new Vector2(30, -60));
            Host.Frame();
            Assert.True(crosshair.activeSelf);
            // A mouse move of (30, -60) puts the crosshair at twice that, (60, -120), and yaws the
            // ship 3 degrees.
            Assert.Equal(new Vector2(60, -120), rect.anchoredPosition);
            Assert.Equal(3f, ship.transform.eulerAngles.y, 3);

            Host.MoveMouse(new Vector2(1e6f, -1e6f));
            Host.Frame();
            // A huge move is clamped to (768, -432).
            Assert.Equal(new Vector2(768, -432), rect.anchoredPosition);

            Host.Release(Mouse.current.rightButton);
            Host.Frame();
            Assert.False(crosshair.activeSelf);
            Host.Press(Mouse.current.rightButton);
            Host.MoveMouse(new Vector2(30, 0));
            Host.Frame();
            // Releasing the button hides the crosshair and resets its offset. A new press with a
            // (30, 0) move lands at (60, 0), not relative to the clamped point.
            Assert.Equal(new Vector2(60, 0), rect.anchoredPosition);

            InputLock.Instance.Lock();
            Host.Frame();
            // An input lock hides the crosshair even though the right button is still held.
            Assert.False(crosshair.activeSelf);
        }

        [Fact]
        public void DockPanelShowsInAStationsRangeAndDocksIntoTheHangar()
        {
            Transform ship = null;
            CanvasGroup panel = null;
            Button dockButton = null;
            TMP_Text station = null, distance = null, label = null;
            DockButtonUI dock = null, second = null;
            RectTransform arrow = null;
            // Rebuilds Game on each call. The station's trigger zone has radius 100 around z =
            // 200, and the player spawn at z = 150 lies inside it.
            void Scene() => Host.Load("Game", () =>
            {
                Add<GameStateManager>("GameStateManager");
                var zone = Add<DockingZone>("AlphaStation");
                zone.stationName = "Alpha Station";
                zone.transform.position = new Vector3(0, 0, 200);
                var range = zone.gameObject.AddComponent<SphereCollider>();
                (range.radius, range.isTrigger) = (100f, true);
                ship = Add<MouseSteering>("PlayerShip").transform;
                ship.tag = "Player";
                ship.gameObject.AddComponent<SphereCollider>().radius = 5f;
                var spawn = Add<PlayerSpawner>("PlayerSpawn");
                spawn.transform.position = new Vector3(0, 0, 150);

                dock = Add<DockButtonUI>("DockButtonUI");
                panel = Add<CanvasGroup>("DockPanel", dock);
                Host.Set(dock, "dockPanel", panel.gameObject);
                Host.Set(dock, "dockButton", dockButton = Add<Button>("Dock", panel));
                Host.Set(dock, "stationLabel", station = Add<TextMeshProUGUI>("Station", panel));
                Host.Set(dock, "distanceLabel", distance = Add<TextMeshProUGUI>("Distance", panel));
                Host.Set(dock, "buttonLabel", label = Add<TextMeshProUGUI>("Label", dockButton));
                var pulse = new GameObject("Arrow", typeof(RectTransform)).AddComponent<PulseAnimation>();
                pulse.transform.SetParent(panel.transform);
                pulse.playOnEnable = false;
                arrow = (RectTransform)pulse.transform;
                Host.Set(dock, "arrowPulseAnimation", pulse);
                second = Add<DockButtonUI>("DockButtonUI (2)");
            });
            Host.RegisterScene("Hangar", () => { });
            Scene();
            Host.Frame(2);
            // The second DockButtonUI is gone after two frames, leaving the first as Instance.
            Assert.True(second == null);
            Assert.Same(dock, DockButtonUI.Instance);
            Assert.Equal("Andocken  [F]", label.text);

            // Spawned right inside the zone: no panel in the first two seconds.
            Assert.Equal((0f, false), (panel.alpha, panel.interactable));
            ship.position = new Vector3(0, 0, -500);
            Host.Run(2f);
            ship.position = new Vector3(0, 0, 150);
            Host.Frame(2);
            // The ship stays out of the zone for two seconds and comes back in, and only then does
            // the panel show. At z = 150 the ship is 50 m from the station at z = 200.
            Assert.Equal((1f, true), (panel.alpha, panel.interactable));
            Assert.Equal(("Alpha Station", "50 m"), (station.text, distance.text));
            Host.Run(0.3f);
            // The arrow pulses while the panel is shown.
            Assert.True(arrow.localScale.x > 1.05f);
            ship.position = new Vector3(0, 0, 120);
            Host.Frame();
            // z = 120 is 80 m from the station.
            Assert.Equal("80 m", distance.text);

            ship.position = new Vector3(0, 0, -500);
            Host.Frame();
            Assert.Equal((0f, false), (panel.alpha, panel.interactable));
            // Leaving the zone hides the panel and resets the arrow to its normal scale.
            Assert.Equal(Vector3.one, arrow.localScale);

            ship.position = new Vector3(0, 0, 150);
            Host.Frame();
            dockButton.onClick.Invoke();
            Host.Frame();
            Assert.Equal("Hangar", SceneManager.GetActiveScene().name);
            // Docking both loads the Hangar scene and moves the state manager to Docked.
            Assert.Equal(GameStateManager.GameState.Docked, GameStateManager.Instance.CurrentState);

            // Right after an undock the panel stays hidden, but F still docks.
            DockButtonUI.SetUndockCooldown();
            Scene();
            // 2.5 seconds is past the two-second spawn delay, so the hidden panel below comes from
            // the undock cooldown.
            Host.Run(2.5f);
            ship.position = new Vector3(0, 0, -500);
            Host.Frame();
            ship.position = new Vector3(0, 0, 150);
            Host.Frame();
            Assert.Equal(0f, panel.alpha);
            Host.Press(Keyboard.current.fKey);
            Host.Frame(2);
            Assert.Equal("Hangar", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void PulseTweensScaleAndAlphaUntilStopped()
        {
            // At 0.05 s per frame, five frames are 0.25 s.
            Host.FrameStep = 0.05f;
            PulseAnimation pulse = null;
            CanvasGroup group = null;
            Host.Load("Game", () =>
            {
                var go = new GameObject("Arrow", typeof(RectTransform));
                go.transform.localScale = Vector3.one * 2;
                group = go.AddComponent<CanvasGroup>();
                pulse = go.AddComponent<PulseAnimation>();
                (pulse.enableAlphaPulse, pulse.maxScale, pulse.minAlpha) = (true, 1.2f, 0.5f);
            });
            var t = pulse.transform;
            Host.Frame(5);
            // Samples at 0.25 s, 0.5 s and 1 s from a starting scale of 2. The peak of 2.4 is 2 ×
            // maxScale, and alpha dips to minAlpha at the same moment.
            Assert.Equal((2.05f, 0.75f), (t.localScale.x, group.alpha), new Tolerance());
            Host.Frame(5);
            Assert.Equal((2.4f, 0.5f), (t.localScale.x, group.alpha), new Tolerance());
            Host.Frame(10);
            Assert.Equal((1.7f, 1f), (t.localScale.x, group.alpha), new Tolerance());

            Host.Frame(5);
            pulse.PausePulse();
            Host.Frame(4);
            // Pausing at 1.25 s freezes the tween for four frames on the same values as the 0.25 s
            // sample. That match shows a one-second cycle. After resuming, five more frames reach
            // the peak.
            Assert.Equal((2.05f, 0.75f), (t.localScale.x, group.alpha), new Tolerance());
            pulse.ResumePulse();
            Host.Frame(5);
            Assert.Equal((2.4f, 0.5f), (t.localScale.x, group.alpha), new Tolerance());

            pulse.StopPulse();
            Host.Frame(3);
            // Stopping restores the starting scale of 2 and full alpha.
            Assert.Equal((2f, 1f), (t.localScale.x, group.alpha));
            pulse.StartPulse();
            Host.Frame(3);
            pulse.enabled = false;
            Host.Frame(3);
            // Disabling the component while it runs restores the same starting values.
            Assert.Equal((2f, 1f), (t.localScale.x, group.alpha));
        }

        /// <summary>
        /// Compares both floats within 0.02. GetHashCode is constant, so pairs that are equal
        /// within tolerance never differ by hash.
        /// </summary>
        sealed class Tolerance : System.Collections.Generic.IEqualityComparer<(float, float)>
        {
            public bool Equals((float, float) a, (float, float) b) => System.Math.Abs(a.Item1 - b.Item1) < 0.02f && System.Math.Abs(a.Item2 - b.Item2) < 0.02f;
            public int GetHashCode((float, float) v) => 0;
        }
    }
}
