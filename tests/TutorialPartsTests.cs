/*
 * Exercises the tutorial scene's building blocks one at a time: the circling target drone and its
 * screen-edge indicator, the asteroid field spawner, the exit gate, and the faction selection
 * panel with its optional confirm button, confirmation popup and server check. Each test builds a
 * small scene through Host.Load and wires components together by handing named fields to Host.Set.
 * It then advances time with Host.Frame, Host.Run or Host.RunUntil and checks the visible outcome.
 * The faction tests share one builder, FactionScene, which resets the host and keeps the pieces it
 * creates in fields so each test can click them and inspect the results.
 */
using System.Collections.Generic;
using System.Linq;
using GarveVan.Core;
using GarveVan.Tutorial;
using GarveVan.UI;
using GarveVan.Weapons;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace GarveVan.Tests
{
    public class TutorialPartsTests : SceneTest
    {
        [Fact]
        public void DroneCirclesItsStartAndReportsItsDeath()
        {
            // The explosion prefab is handed to the drone so the death check below can find its
            // clone at the drone's last position.
            var explosion = Host.Prefab("Explosion");
            TutorialDrone drone = null;
            TMP_Text checklist = null;
            UnityEngine.Camera cam = null;
            Host.Load("Tutorial", () =>
            {
                // The camera sits 100 units behind the drone's start and keeps the identity
                // rotation, so it looks along +z; that 100-unit distance is the depth used in the
                // projection check.
                cam = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<UnityEngine.Camera>();
                cam.transform.position = new Vector3(50, 0, -100);
                // Mission and HUD are both present because the death check expects the HUD
                // checklist's first line to be ticked.
                Add<TutorialMission>("TutorialMission");
                var hud = Add<TutorialHUD>("TutorialHUD");
                // The checklist label is created under the HUD and also kept in a local, so its
                // text can be read after the drone is gone.
                Host.Set(hud, "checklistText", checklist = Add<TextMeshProUGUI>("Checklist", hud));
                Add<IndicatorManager>("Indicators");
                drone = Add<TutorialDrone>("Drone");
                // The drone starts at (50, 0, 0); every later offset is measured from this point,
                // which it is expected to circle.
                drone.transform.position = new Vector3(50, 0, 0);
                Host.Set(drone, "explosionPrefab", explosion);
            });
            TutorialHUD.Instance.SetChecklist(new[] { "Drohne 1 zerstören", "Drohne 2 zerstören" });
            // Registering the drone gives IndicatorManager exactly one child, the RectTransform
            // read below.
            IndicatorManager.Instance.AddDroneIndicator(drone.gameObject);
            Host.Run(2f);
            var offset = drone.transform.position - new Vector3(50, 0, 0);
            // After 2 seconds the drone must be between 0.5 and 10 units from its start while
            // staying in the y = 0 plane.
            Assert.InRange(offset.magnitude, 0.5f, 10f);
            Assert.Equal(0f, offset.y);
            // The yaw is compared at zero decimal places, so any heading that rounds to 60 degrees
            // passes.
            Assert.Equal(60f, drone.transform.eulerAngles.y, 0);

            // The indicator sits on the drone's screen point (relative to the screen's centre) ...
            var indicator = (RectTransform)IndicatorManager.Instance.transform.GetChild(0);
            // Focal length in pixels for the default 60 degree vertical field of view on a
            // 1080-pixel-tall screen: 540 / tan(30°) = 540 / 0.577 ≈ 935.3. A point at depth d
            // with sideways offset x projects x * 935.3 / d pixels from the centre.
            float pixels = 540f / (float)System.Math.Tan(System.Math.PI / 6);
            // Depth is the drone's z offset plus the camera's 100-unit distance; an offset of (5,
            // 0, 0) lands 5 * 935.3 / 100 ≈ 46.8 pixels right of centre, checked to two decimals.
            Assert.Equal(offset.x * pixels / (offset.z + 100f), indicator.anchoredPosition.x, 2);
            // Drone and camera share y = 0, so the indicator stays on the horizontal centre line.
            Assert.Equal(0f, indicator.anchoredPosition.y, 2);
            // ... behind the camera and below it, on the bottom edge; off to the right, on the right edge.
            cam.transform.position = new Vector3(50, 30, 100);
            // One frame lets the indicator follow the new camera pose.
            Host.Frame();
            Assert.Equal(-540f, indicator.anchoredPosition.y, 2);
            // From the origin the drone is about 50 units to the right near z = 0, far outside the
            // view, so the indicator clamps to the right edge at 960 with y still centred.
            cam.transform.position = Vector3.zero;
            Host.Frame();
            Assert.Equal(960f, indicator.anchoredPosition.x, 2);
            Assert.Equal(0f, indicator.anchoredPosition.y, 2);

            // The position is captured before damage because the drone is destroyed within the
            // next frame.
            var at = drone.transform.position;
            drone.GetComponent<Health>().TakeDamage(100f);
            Host.Frame();
            // Unity's overloaded == reports a destroyed object as null, so this checks destruction
            // rather than a cleared reference.
            Assert.True(drone == null);
            // Exactly one explosion clone must exist, and it must sit at the captured position.
            Assert.Equal(at, Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Single(t => t.name == "Explosion(Clone)").position);
            Assert.StartsWith("✓ Drohne 1", checklist.text);
            // The dead drone's indicator is removed, leaving the manager with no children.
            Assert.Equal(0, IndicatorManager.Instance.transform.childCount);
        }

        [Fact]
        public void AsteroidFieldSpawnsAroundItselfWhileEnabled()
        {
            var rock = Host.Prefab("Rock");
            TutorialAsteroidSpawner field = null;
            Host.Load("Tutorial", () =>
            {
                field = Add<TutorialAsteroidSpawner>("AsteroidField");
                field.transform.position = new Vector3(0, 0, 600);
                // One real prefab and one null entry; each spawn slot that picks the null is
                // expected to be logged and skipped rather than filled.
                Host.Set(field, "asteroidPrefabs", new List<GameObject> { rock, null });
                Host.Set(field, "asteroidCount", 12);
            });
            // Spawned asteroids are parented to the field, so its direct children are exactly the
            // spawns.
            var asteroids = field.transform.Cast<Transform>().ToArray();
            // Each skipped slot leaves one log line, so spawned plus skipped must equal the
            // requested 12, e.g. 7 asteroids and 5 warnings.
            int skipped = Host.Log.Count(l => l.Contains("Prefab an Index ist null"));
            // The range 1 to 11 requires that the real prefab and the null entry were each picked
            // at least once.
            Assert.InRange(asteroids.Length, 1, 11);
            Assert.Equal(12, asteroids.Length + skipped);
            foreach (var a in asteroids)
            {
                var offset = a.position - field.transform.position;
                // Each spawn lies within 50 units of the field's centre and within 15 units
                // vertically; the 0.01 margin absorbs float rounding.
                Assert.True(offset.magnitude <= 50.01f && System.Math.Abs(offset.y) <= 15.01f);
                Assert.InRange(a.localScale.x, 6f, 12f);
                // Each asteroid carries a radar marker typed as an asteroid.
                Assert.Equal(RadarBlipType.Asteroid, a.GetComponent<RadarBlipMarker>().blipType);
            }

            // Deactivating the field is expected to remove every spawned child within one frame.
            field.gameObject.SetActive(false);
            Host.Frame();
            Assert.Equal(0, field.transform.childCount);
        }

        [Fact]
        public void GateSendsOnlyThePlayerToItsTargetOrTheFallbackScene()
        {
            GameSession session = null;
            ParticleSystem warp = null;
            Transform ship = null, rock = null;
            // Local builder so the same scene can be loaded twice with different gate names; each
            // call replaces the captured session, warp, ship and rock.
            void Scene(string gateName) => Host.Load("Tutorial", () =>
            {
                session = Add<GameSession>("GameSession");
                // Only the name tutorial_exit maps to a sector, 7; any other gate name has no
                // entry and takes the fallback path.
                session.GateConnections["tutorial_exit"] = 7;
                Add<TutorialMission>("TutorialMission");
                var gate = Add<TutorialGate>("Gate");
                // The gate needs a trigger collider to notice objects entering it.
                gate.gameObject.AddComponent<SphereCollider>().isTrigger = true;
                Host.Set(gate, "gateName", gateName);
                Host.Set(gate, "warpEffect", warp = Add<ParticleSystem>("Warp", gate));
                ship = Add<SphereCollider>("PlayerShip").transform;
                ship.tag = "Player";
                ship.position = new Vector3(0, 0, -100);
                // The rock sits at the origin, inside the gate from the start, but is untagged;
                // the warp staying idle proves only the Player-tagged object is sent on.
                rock = Add<SphereCollider>("Rock").transform;
            });
            // Empty scenes are registered so the gate's scene loads resolve and their names can be
            // checked.
            Host.RegisterScene("Game", () => { });
            Host.RegisterScene("Hangar", () => { });

            Scene("tutorial_exit");
            Host.Frame(2);
            Assert.False(warp.isPlaying);
            // Moving the ship onto the gate fires the trigger on the next frame.
            ship.position = Vector3.zero;
            Host.Frame();
            Assert.True(warp.isPlaying);
            Assert.Equal(7, session.TargetSectorId);
            // The scene change follows one frame after the warp starts.
            Host.Frame();
            Assert.Equal("Game", SceneManager.GetActiveScene().name);

            Scene("unknown_gate");
            ship.position = Vector3.zero;
            Host.Frame(2);
            Assert.Equal("Hangar", SceneManager.GetActiveScene().name);
            // With no connection for unknown_gate the player lands in Hangar and the target id
            // keeps its default of 0.
            Assert.Equal(0, session.TargetSectorId);
        }

        /// <summary>
        /// Pieces created by FactionScene, replaced on each call so a test can rebuild the scene
        /// midway and keep using the same names.
        /// </summary>
        FactionCard[] _cards;
        TMP_Text _feedback, _confirmLabel, _question;
        Button _confirm, _popupYes, _popupNo;
        CanvasGroup _group;
        GameObject _popupPanel;
        GameSession _session;

        /// <summary>
        /// Builds the faction panel with three cards and, by flag, an optional confirm button and
        /// an optional confirmation popup; token is given to the session and serverUrl is stored in
        /// PlayerPrefs under sc_auth_url.
        /// </summary>
        void FactionScene(bool confirmButton, bool popup, string token = "", string serverUrl = "")
        {
            // Reset first so a test can call this twice and start from a clean host.
            Host.Reset();
            // Set before Host.Load so the value is in place when the scene's components start.
            PlayerPrefs.SetString("sc_auth_url", serverUrl);
            Host.Load("Tutorial", () =>
            {
                _session = Add<GameSession>("GameSession");
                _session.Token = token;
                var select = Add<FactionSelectController>("FactionPanel");
                _group = select.gameObject.AddComponent<CanvasGroup>();
                Host.Set(select, "canvasGroup", _group);
                Host.Set(select, "feedbackLabel", _feedback = Add<TextMeshProUGUI>("Feedback", select));
                // Each string is both the card object's name and the controller field it is
                // assigned to; the order Terran, Void, Corsair is what the assertions index as 0,
                // 1, 2.
                _cards = new[] { "terranCard", "voidCard", "corsairCard" }.Select(field =>
                {
                    var card = Add<FactionCard>(field, select);
                    card.cardButton = card.gameObject.AddComponent<Button>();
                    card.nameText = Add<TextMeshProUGUI>("Name", card);
                    card.bonusText = Add<TextMeshProUGUI>("Bonus", card);
                    card.highlightImage = Add<Image>("Highlight", card);
                    Host.Set(select, field, card);
                    return card;
                }).ToArray();
                if (confirmButton)
                {
                    Host.Set(select, "confirmButton", _confirm = Add<Button>("Confirm", select));
                    Host.Set(select, "confirmLabel", _confirmLabel = Add<TextMeshProUGUI>("Label", _confirm));
                }
                if (popup)
                {
                    var confirmPopup = Add<FactionConfirmPopup>("ConfirmPopup");
                    // The question lives on a separate panel object so the tests can read its
                    // activeSelf to see whether the popup is showing.
                    _popupPanel = new GameObject("Panel");
                    _popupPanel.transform.SetParent(confirmPopup.transform);
                    Host.Set(confirmPopup, "popupPanel", _popupPanel);
                    Host.Set(confirmPopup, "questionText", _question = Add<TextMeshProUGUI>("Question", _popupPanel.transform));
                    Host.Set(confirmPopup, "confirmButton", _popupYes = Add<Button>("Yes", _popupPanel.transform));
                    Host.Set(confirmPopup, "cancelButton", _popupNo = Add<Button>("No", _popupPanel.transform));
                }
            });
            Host.RegisterScene("Game", () => { });
            // One frame lets the components start and fill in card names and bonus texts before a
            // test reads them.
            Host.Frame();
        }

        [Fact]
        public void FactionChoiceHighlightsConfirmsAndStartsTheGame()
        {
            FactionScene(confirmButton: true, popup: false);
            // Card texts come from the controller, not from this setup.
            Assert.Equal(new[] { "Terranische Republik", "Kollektiv der Leere", "Freie Korsaren" }, _cards.Select(c => c.nameText.text));
            Assert.StartsWith("+ 20% Kampfschaden", _cards[1].bonusText.text);
            // With nothing selected the confirm button is disabled, and invoking its click anyway
            // leaves FactionId at 0.
            Assert.False(_confirm.interactable);
            _confirm.onClick.Invoke();
            Host.Frame();
            Assert.Equal(0, _session.FactionId);

            _cards[1].cardButton.onClick.Invoke();
            // The selected card gets the blue highlight at 0.8 alpha; unselected cards show a
            // translucent white.
            Assert.Equal(new Color(0.23f, 0.5f, 0.82f, 0.8f), _cards[1].highlightImage.color);
            Assert.Equal(new Color(1f, 1f, 1f, 0.3f), _cards[0].highlightImage.color);
            Assert.True(_confirm.interactable);
            Assert.Equal("Mit Kollektiv der Leere starten", _confirmLabel.text);

            _confirm.onClick.Invoke();
            // Void maps to id 2 and spawn sector void-nexus, and IsNewPlayer is false after
            // choosing.
            Assert.Equal((2, "void-nexus", false), (_session.FactionId, _session.SpawnSectorId, _session.IsNewPlayer));
            Assert.Equal("Willkommen bei den Kollektiv der Leere!", _feedback.text);
            // Still Tutorial at 1.4 seconds but Game by 1.6, so the scene switch comes between 1.4
            // and 1.6 seconds after confirming.
            Host.Run(1.4f);
            Assert.Equal("Tutorial", SceneManager.GetActiveScene().name);
            Host.Run(0.2f);
            Assert.Equal("Game", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void WithoutAConfirmButtonASecondClickConfirmsAndAPopupAsksFirst()
        {
            // Without a confirm button the first click on a card only selects it; clicking the
            // same card again confirms.
            FactionScene(confirmButton: false, popup: false);
            _cards[2].cardButton.onClick.Invoke();
            Assert.Equal(0, _session.FactionId);
            _cards[2].cardButton.onClick.Invoke();
            // Corsairs map to id 3 and corsair-haven.
            Assert.Equal((3, "corsair-haven"), (_session.FactionId, _session.SpawnSectorId));

            // With a popup present, confirming opens the question instead of saving.
            FactionScene(confirmButton: true, popup: true);
            Assert.False(_popupPanel.activeSelf);
            _cards[0].cardButton.onClick.Invoke();
            _confirm.onClick.Invoke();
            Assert.True(_popupPanel.activeSelf);
            Assert.Contains("Terranische Republik", _question.text);
            // Cancel hides the popup and saves nothing.
            _popupNo.onClick.Invoke();
            Assert.False(_popupPanel.activeSelf);
            Assert.Equal(0, _session.FactionId);
            // Confirming again reopens the popup; Yes saves Terran as id 1 and hides it.
            _confirm.onClick.Invoke();
            _popupYes.onClick.Invoke();
            Assert.False(_popupPanel.activeSelf);
            Assert.Equal(1, _session.FactionId);
        }

        [Fact]
        public void WithATokenTheServerNamesTheHomeSectorOrRefusesTheChoice()
        {
            // The test server accepts only the token pilot-7 and answers faction 2 with the home
            // sector void-nexus-prime, which differs from the local void-nexus.
            using var server = StartServer("""{ "tokens": ["pilot-7"], "homeSectors": { "2": "void-nexus-prime" } }""");
            FactionScene(confirmButton: true, popup: false, token: "pilot-7", serverUrl: server.BaseUrl);
            _cards[1].cardButton.onClick.Invoke();
            _confirm.onClick.Invoke();
            // While the request is outstanding the panel's CanvasGroup blocks further input.
            Assert.False(_group.interactable);
            // The reply arrives asynchronously, so the test waits for FactionId to change before
            // checking the sector.
            Assert.True(WaitFor(() => _session.FactionId == 2));
            Assert.Equal(("void-nexus-prime", false), (_session.SpawnSectorId, _session.IsNewPlayer));
            Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "Game", 2f));

            // An unknown token is refused with HTTP 401.
            FactionScene(confirmButton: true, popup: false, token: "stolen", serverUrl: server.BaseUrl);
            _cards[1].cardButton.onClick.Invoke();
            _confirm.onClick.Invoke();
            Assert.True(WaitFor(() => _feedback.text == "Fehler beim Speichern. Nochmal versuchen."));
            Assert.True(Logged("HTTP 401"));
            // After the failure the panel is interactive again and nothing is saved, so another
            // card can be picked and the label follows the new choice.
            Assert.True(_group.interactable);
            Assert.Equal(0, _session.FactionId);
            _cards[0].cardButton.onClick.Invoke();
            Assert.Equal("Mit Terranische Republik starten", _confirmLabel.text);
        }
    }
}
