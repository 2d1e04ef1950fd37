/*
 * Plays the whole tutorial through its components: the story intro, the control checklist, two
 * beacons, two target drones, collecting from the asteroid field, the faction choice, and finally
 * the star map and FTL jump into the Game scene. LoadTutorial rebuilds the tutorial scene and the
 * persistent objects in code and keeps every piece the tests click or read in fields.
 * PlayToWelcome drives the mission from the skipped intro to the welcome message, checking each
 * state change, and two tests continue from there. Input goes through Host.Press, Host.Release and
 * Host.MoveMouse, and time through Host.Frame, Host.Run and Host.RunUntil with a deadline per
 * step.
 */
using System.Linq;
using GarveVan.Core;
using GarveVan.Tutorial;
using GarveVan.UI;
using GarveVan.Utility;
using GarveVan.Weapons;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace GarveVan.Tests
{
    public class TutorialTests : SceneTest
    {
        /// <summary>
        /// Overwritten by each LoadTutorial call, so a test that reloads works with the new scene's
        /// objects.
        /// </summary>
        GameSession _session;
        PersistentUIManager _ui;
        MouseSteering _ship;
        TutorialMission _mission;
        GameObject _tutorialCanvas, _mainCanvas, _introPanel, _factionPanel, _asteroids, _mapPanel, _popupPanel;
        TMP_Text _story, _page, _next, _title, _checklist, _quests;
        Button _nextButton, _skipButton, _jumpButton;
        Button[] _sectorButtons;
        FactionCard _terran;
        Button _confirm;
        Transform _beacon1, _beacon2, _indicators;
        GameObject _gameMarker;

        static TMP_Text Text(string name, Component parent) => Add<TextMeshProUGUI>(name, parent);

        /// <summary>
        /// Creates a button with a child label named Text and hands the label back so its caption
        /// can be read.
        /// </summary>
        static Button ButtonWithText(string name, Component parent, out TMP_Text text)
        {
            var button = Add<Button>(name, parent);
            text = Text("Text", button);
            return button;
        }

        /// <summary>What Tutorial.unity holds, plus the persistent objects from Boot.</summary>
        void LoadTutorial()
        {
            var asteroid = Host.Prefab("Asteroid");
            // The drone prefab gets TutorialDrone and 50 max health, which is why a single
            // 50-point hit destroys each drone later.
            var drone = Host.Prefab("Drone", go => { go.AddComponent<TutorialDrone>(); Host.Set(go.GetComponent<Health>(), "maxHealth", 50f); });
            Host.Load("Tutorial", () =>
            {
                Add<GameStateManager>("GameStateManager");
                _session = Add<GameSession>("GameSession");
                _ui = Add<PersistentUIManager>("PersistentUI");
                _ui.combatCanvas = Add<Canvas>("Combat", _ui);
                _ui.socialCanvas = Add<Canvas>("Social", _ui);
                _ship = Add<MouseSteering>("PlayerShip");
                _ship.tag = "Player";

                var hud = Add<TutorialHUD>("TutorialHUD");
                Host.Set(hud, "objectiveTitle", _title = Text("Title", hud));
                Host.Set(hud, "checklistText", _checklist = Text("Checklist", hud));
                var tracker = Add<QuestTrackerUI>("QuestTracker");
                Host.Set(tracker, "questText", _quests = Text("Quests", tracker));
                var indicators = Add<IndicatorManager>("Indicators");
                // The indicator root is the manager's own transform, so IndicatorNames reads its
                // children.
                Host.Set(indicators, "indicatorRoot", _indicators = indicators.transform);

                _beacon1 = new GameObject("Beacon1").transform;
                // Beacon1 sits 300 units ahead and Beacon2 another 300 to the right; the ship is
                // later placed 20 units past each one to reach it.
                _beacon1.position = new Vector3(0, 0, 300);
                _beacon2 = new GameObject("Beacon2").transform;
                _beacon2.position = new Vector3(300, 0, 300);
                var spawner = Add<TutorialAsteroidSpawner>("AsteroidField");
                Host.Set(spawner, "asteroidPrefabs", new System.Collections.Generic.List<GameObject> { asteroid });
                spawner.transform.position = new Vector3(0, 0, 600);
                // The spawner's object is kept because the collect phase is expected to switch it
                // on and off.
                _asteroids = spawner.gameObject;
                _mission = Add<TutorialMission>("TutorialMission");
                Host.Set(_mission, "player", _ship);
                Host.Set(_mission, "beacon1", _beacon1);
                Host.Set(_mission, "beacon2", _beacon2);
                Host.Set(_mission, "dronePrefab", drone);
                Host.Set(_mission, "asteroidSpawnerGO", _asteroids);

                _tutorialCanvas = Add<CanvasGroup>("TutorialCanvas").gameObject;
                _introPanel = new GameObject("IntroPanel");
                _introPanel.transform.SetParent(_tutorialCanvas.transform);
                _factionPanel = new GameObject("FactionPanel");
                _factionPanel.transform.SetParent(_tutorialCanvas.transform);
                var factions = _factionPanel.AddComponent<FactionSelectController>();
                _terran = Add<FactionCard>("TerranCard", factions);
                _terran.cardButton = _terran.gameObject.AddComponent<Button>();
                Host.Set(factions, "terranCard", _terran);
                // Only the Terran card and the confirm button are wired, which is enough for the
                // faction step.
                Host.Set(factions, "confirmButton", _confirm = Add<Button>("Confirm", factions));
                _mainCanvas = new GameObject("MainCanvas");

                var intro = Add<TutorialController>("TutorialController");
                Host.Set(intro, "tutorialCanvas", _tutorialCanvas);
                Host.Set(intro, "mainCanvas", _mainCanvas);
                Host.Set(intro, "introPanel", _introPanel);
                Host.Set(intro, "factionPanel", _factionPanel);
                Host.Set(intro, "canvasGroup", _tutorialCanvas.GetComponent<CanvasGroup>());
                Host.Set(intro, "storyText", _story = Text("Story", _introPanel.transform));
                Host.Set(intro, "pageIndicator", _page = Text("Page", _introPanel.transform));
                Host.Set(intro, "nextButton", _nextButton = ButtonWithText("Next", _introPanel.transform, out _next));
                Host.Set(intro, "skipButton", _skipButton = ButtonWithText("Skip", _introPanel.transform, out _));

                var map = Add<MapController>("StarMap");
                _mapPanel = new GameObject("MapPanel");
                _mapPanel.transform.SetParent(map.transform);
                // Buttons are matched to sectors by sectorKey; index 1 is void-nexus, the sector
                // the jump test picks.
                _sectorButtons = new[] { Add<Button>("AlphaPrime", map), Add<Button>("VoidNexus", map) };
                Host.Set(map, "mapPanel", _mapPanel);
                Host.Set(map, "sectorButtons", new[]
                {
                    new MapController.SectorButton { sectorKey = "alpha-prime", button = _sectorButtons[0] },
                    new MapController.SectorButton { sectorKey = "void-nexus", button = _sectorButtons[1] },
                });
                var popup = Add<FTLJumpPopup>("FTLPopup");
                _popupPanel = new GameObject("PopupPanel");
                _popupPanel.transform.SetParent(popup.transform);
                Host.Set(popup, "popupPanel", _popupPanel);
                Host.Set(popup, "jumpButton", _jumpButton = Add<Button>("Jump", popup));
            });
            // The Game scene creates a marker object so the final test can see that the scene's
            // setup ran.
            Host.RegisterScene("Game", () => _gameMarker = new GameObject("GameWorld"));
        }

        /// <summary>
        /// Comma-joined names of the current indicators, e.g. Indicator_Beacon1, or an empty string
        /// when none are shown.
        /// </summary>
        string IndicatorNames => string.Join(",", _indicators.Cast<Transform>().Select(t => t.name));

        [Fact]
        public void IntroPagesThroughTheStoryAndStartsTheMission()
        {
            LoadTutorial();
            Host.Frame();
            // One frame after loading, the session already holds the tutorial ship's stats and the
            // pilot name.
            Assert.Equal((1000f, 500f, "Tutorial Viper", "StarPilot"), (_session.MaxHP, _session.MaxEnergy, _session.CurrentShipName, _session.Username));
            // The intro shows the tutorial canvas and intro panel, hides the main canvas and
            // faction panel, and locks input.
            Assert.Equal((true, false, false, true), (_tutorialCanvas.activeSelf, _mainCanvas.activeSelf, _factionPanel.activeSelf, _introPanel.activeSelf));
            Assert.True(InputLock.Instance.IsLocked);
            Assert.Equal(("1 / 4", "Weiter ›"), (_page.text, _next.text));
            // The story fades in: at 0.4 seconds alpha is partway, between 0.1 and 0.9, and by 0.7
            // seconds it is fully opaque.
            Host.Run(0.4f);
            Assert.StartsWith("Das Jahr 2387.", _story.text);
            Assert.InRange(_story.color.a, 0.1f, 0.9f);
            Host.Run(0.3f);
            Assert.Equal(1f, _story.color.a);

            // Three Next clicks move from page 1 to page 4, where the caption changes to mark the
            // last page.
            for (int i = 0; i < 3; i++) _nextButton.onClick.Invoke();
            Assert.Equal(("4 / 4", "Los geht's ›"), (_page.text, _next.text));
            Host.Run(0.7f);
            Assert.StartsWith("Lerne dein Schiff", _story.text);

            // Next on the last page closes the intro, shows the main and combat canvases, unlocks
            // input and starts the mission in its Intro state.
            _nextButton.onClick.Invoke();
            Host.Frame();
            Assert.Equal((false, true, false), (_tutorialCanvas.activeSelf, _mainCanvas.activeSelf, _introPanel.activeSelf));
            Assert.Equal((true, false), (_ui.combatCanvas.gameObject.activeSelf, _ui.socialCanvas.gameObject.activeSelf));
            Assert.False(InputLock.Instance.IsLocked);
            Assert.Equal((TutorialMission.State.Intro, "Erster Schultag"), (_mission.CurrentState, _title.text));

            // A fresh load checks that Skip ends the intro the same way from page 1, with no frame
            // needed before the canvases switch.
            LoadTutorial();
            Host.Frame();
            _skipButton.onClick.Invoke();
            Assert.Equal((false, true), (_tutorialCanvas.activeSelf, _mainCanvas.activeSelf));
            Assert.False(InputLock.Instance.IsLocked);
            Assert.Equal(TutorialMission.State.Intro, _mission.CurrentState);
        }

        /// <summary>Plays the mission from the intro to the welcome message, checking each phase.</summary>
        void PlayToWelcome()
        {
            LoadTutorial();
            Host.Frame();
            // Skipping starts the mission, and the quest tracker then lists the steering objective
            // as open.
            _skipButton.onClick.Invoke();
            Host.Frame();
            Assert.Contains("○ RMB + Maus – Schiff steuern", _quests.text);

            // Steering counts only while the right mouse button is held during a mouse move;
            // press, move and release each get a frame.
            Host.Press(Mouse.current.rightButton);
            Host.Frame();
            Host.MoveMouse(new Vector2(10, 0));
            Host.Frame();
            Host.Release(Mouse.current.rightButton);
            Assert.StartsWith("✓ RMB halten", _checklist.text);
            Assert.True(_session.CurrentQuests[0].Objectives[0].IsCompleted);
            // W, A and Space are held together for two frames to tick the movement and boost
            // objectives.
            foreach (var key in new[] { Keyboard.current.wKey, Keyboard.current.aKey, Keyboard.current.spaceKey }) Host.Press(key);
            Host.Frame(2);
            foreach (var key in new[] { Keyboard.current.wKey, Keyboard.current.aKey, Keyboard.current.spaceKey }) Host.Release(key);
            // Splitting on ✓ yields one piece more than there are ticks, so 4 means steering plus
            // the three keys are done.
            Assert.Equal(4, _checklist.text.Split('✓').Length - 1);
            Assert.Contains("✓ Space – Boost", _quests.text);
            // The mission moves to the first beacon within 1.1 seconds of the last control.
            Assert.True(Host.RunUntil(() => _mission.CurrentState == TutorialMission.State.Beacon1, 1.1f));

            // Both beacons run the same way: an indicator named after the beacon appears, moving
            // the ship 20 units from it clears the indicator and ticks the checklist, and a 0.55
            // second pause lets the mission move on.
            foreach (var beacon in new[] { _beacon1, _beacon2 })
            {
                Host.Frame();
                Assert.Equal("Indicator_" + beacon.name, IndicatorNames);
                _ship.transform.position = beacon.position + new Vector3(0, 0, 20);
                Host.Frame();
                Assert.Equal("", IndicatorNames);
                Assert.StartsWith("✓ Bake", _checklist.text);
                Host.Run(0.55f);
            }

            Assert.Equal(TutorialMission.State.Weapons, _mission.CurrentState);
            var drones = Object.FindObjectsByType<TutorialDrone>(FindObjectsSortMode.None);
            // Two drones are spawned about 20 units to either side on x, each with its own
            // indicator.
            Assert.All(drones, d => Assert.InRange(System.Math.Abs(d.transform.position.x), 19f, 21f));
            Assert.Equal(2, _indicators.childCount);
            Assert.Contains("Waffen-Test (0/2)", _quests.text);
            // 50 damage equals the prefab's max health, so the hit destroys the drone and removes
            // its indicator within one frame.
            drones[0].GetComponent<Health>().TakeDamage(50f);
            Host.Frame();
            Assert.Equal(1, _indicators.childCount);
            Assert.Contains("Waffen-Test (1/2)", _quests.text);
            // Carriage returns are stripped so the exact checklist compares the same on either
            // line-ending convention.
            Assert.Equal("✓ Drohne 1 zerstören\n○ Drohne 2 zerstören\n", _checklist.text.Replace("\r", ""));
            drones[1].GetComponent<Health>().TakeDamage(50f);
            Assert.True(Host.RunUntil(() => _mission.CurrentState == TutorialMission.State.Collect, 1.1f));

            Host.Frame();
            Assert.True(_asteroids.activeSelf);
            Assert.Equal("Indicator_AsteroidField", IndicatorNames);
            Assert.StartsWith("○ Items sammeln (0 / 3)", _checklist.text);
            // Collection is triggered by calling OnItemCollected with three of the field's
            // children.
            for (int i = 0; i < 3; i++) _mission.OnItemCollected(_asteroids.transform.GetChild(i).gameObject);
            Assert.StartsWith("✓ Items sammeln (3 / 3)", _checklist.text);
            Host.Frame();
            Assert.Contains("Ressourcen sichern (3/3)", _quests.text);
            // With three items in, the field is switched off and its asteroids removed.
            Assert.False(_asteroids.activeSelf);
            Assert.Equal(0, _asteroids.transform.childCount);
            Assert.True(Host.RunUntil(() => _mission.CurrentState == TutorialMission.State.FactionSelect, 1.1f));

            // At faction selection the ship's steering is disabled and the tutorial canvas returns
            // with the faction panel.
            Assert.False(_ship.enabled);
            Assert.Equal((true, true, false), (_tutorialCanvas.activeSelf, _factionPanel.activeSelf, _mainCanvas.activeSelf));
            Host.Frame();
            _terran.cardButton.onClick.Invoke();
            _confirm.onClick.Invoke();
            Host.Frame();
            // Terran maps to id 1 and alpha-prime; the panel closes and the main canvas and
            // steering come back.
            Assert.Equal((1, "alpha-prime"), (_session.FactionId, _session.SpawnSectorId));
            Assert.Equal((false, true, true), (_factionPanel.activeSelf, _mainCanvas.activeSelf, _ship.enabled));
            Assert.True(Host.RunUntil(() => _mission.CurrentState == TutorialMission.State.WelcomeMessage, 0.6f));
            // The welcome title uses the chosen faction's name.
            Assert.Equal("Willkommen bei Terranische Republik!", _title.text);
        }

        [Fact]
        public void MissionRunsFromTheControlsToTheFactionChoice()
        {
            PlayToWelcome();
            // The faction screen's own scene change dies with its hidden panel; the mission goes on.
            Host.Run(2f);
            Assert.Equal("Tutorial", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void StarMapAndFtlJumpEndTheTutorialInTheChosenSector()
        {
            PlayToWelcome();
            // Pressing M before the map step has begun leaves the map closed.
            Host.Press(Keyboard.current.mKey);
            Host.Frame();
            Assert.False(_mapPanel.activeSelf);
            // The mission reaches OpenMap within about 3 seconds of the welcome.
            Assert.True(Host.RunUntil(() => _mission.CurrentState == TutorialMission.State.OpenMap, 3.1f));

            // In the OpenMap state M opens the map and ticks its objective; the next presses close
            // it and open it again.
            Host.Press(Keyboard.current.mKey);
            Host.Frame();
            Assert.True(_mapPanel.activeSelf);
            Assert.StartsWith("✓ Karte öffnen (M)", _checklist.text);
            Host.Press(Keyboard.current.mKey);
            Host.Frame();
            Assert.False(_mapPanel.activeSelf);
            Host.Press(Keyboard.current.mKey);
            Host.Frame();
            // With the map open again the mission moves on to choosing a home sector.
            Assert.True(Host.RunUntil(() => _mission.CurrentState == TutorialMission.State.SelectHomeSector, 1.1f));

            // Clicking the void-nexus button opens the FTL popup; its Jump button starts the jump
            // at once.
            _sectorButtons[1].onClick.Invoke();
            Assert.True(_popupPanel.activeSelf);
            _jumpButton.onClick.Invoke();
            Assert.True(FTLJumpPopup.Instance.IsJumping);
            Host.Frame();
            Assert.Equal(TutorialMission.State.FTLJump, _mission.CurrentState);
            // The jump completes within about 3 seconds, after which the mission reaches Done and
            // the Game scene loads.
            Assert.True(Host.RunUntil(() => FTLJumpPopup.Instance.JumpCompleted, 3.1f));
            Assert.True(Host.RunUntil(() => _mission.CurrentState == TutorialMission.State.Done, 1.1f));
            Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "Game", 1f));
            Assert.True(_gameMarker != null);
            // The sector picked on the map, not the faction's spawn sector alpha-prime, becomes
            // the current sector, and the game state is left at LoadingSector.
            Assert.Equal("void-nexus", _session.CurrentSectorKey);
            Assert.Equal(GameStateManager.GameState.LoadingSector, GameStateManager.Instance.CurrentState);
        }
    }
}
