/*
 * Runs the tutorial as one coroutine, started by StartMission, that steps through the State values
 * in a fixed order. Each phase sets HUD text, then waits on a condition: key and mouse polling,
 * beacon distance, counters raised or lowered by OnDroneDestroyed and OnItemCollected, the faction
 * on GameSession, the map's open flag and the FTL popup's flags. Every SetState call rebuilds
 * GameSession.CurrentQuests from CurrentState and the counters, so the quest tracker always shows
 * only the current phase. Update lets M toggle the star map, but only during the last three active
 * phases.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GarveVan.Core;
using GarveVan.UI;

namespace GarveVan.Tutorial
{
    /// <summary>
    /// Tutorial-Mission.
    ///
    /// PROGRESSION:
    ///   Intro (Einsteigen) → Beacon1/2 (Navigation) → Weapons → Collect →
    ///   FactionSelect → WelcomeMessage → OpenMap → SelectHomeSector → FTLJump → Done
    ///
    /// Der Spieler wählt seinen Heimatsektor auf der Sternenkarte und startet den FTL-Sprung.
    /// </summary>
    public class TutorialMission : MonoBehaviour
    {
        // ═══════════════════════════════════════════
        // SINGLETON
        // ═══════════════════════════════════════════
        public static TutorialMission Instance { get; private set; }

        // ═══════════════════════════════════════════
        // STATE MACHINE
        // ═══════════════════════════════════════════
        public enum State
        {
            /// <summary>
            /// Declaration order is the order RunTutorial enters the states, and Update's map check
            /// and UpdateQuestTracker's switch both depend on these exact values.
            /// </summary>
            Intro,           // Schiff steuern lernen
            Beacon1,         // Bake 1 anfliegen
            Beacon2,         // Bake 2 anfliegen
            Weapons,         // 2 Drohnen besiegen
            Collect,         // 3 Items sammeln
            FactionSelect,   // Fraktion wählen
            WelcomeMessage,  // Willkommen bei <Fraktion>
            OpenMap,         // Karte öffnen (M-Taste)
            SelectHomeSector, // Heimatsektor auswählen & FTL-Sprung
            FTLJump,         // FTL-Sprung läuft
            Done             // Abgeschlossen
        }

        /// <summary>
        /// Starts at Intro and changes only through SetState, so it stays Intro until RunTutorial
        /// begins.
        /// </summary>
        public State CurrentState { get; private set; } = State.Intro;

        // ═══════════════════════════════════════════
        // INSPECTOR FELDER
        // ═══════════════════════════════════════════
        [Header("Spieler")]
        [SerializeField] private MouseSteering player;

        /// <summary>
        /// Beacons are optional: a null beacon makes its phase's wait finish on the next check.
        /// </summary>
        [Header("Wegpunkte")]
        [SerializeField] private Transform beacon1;
        [SerializeField] private Transform beacon2;
        /// <summary>
        /// Measured in world units with a strict less-than test: at 29.9 units from the beacon the
        /// phase ends, at exactly 30 it does not.
        /// </summary>
        [SerializeField] private float     beaconRadius = 30f;

        [Header("Drohnen")]
        [SerializeField] private GameObject dronePrefab;

        /// <summary>
        /// The asteroid spawner also serves as the drone spawn anchor and as the objective
        /// indicator target in the collect phase, so both phases need it assigned.
        /// </summary>
        [Header("Asteroiden")]
        [SerializeField] private GameObject asteroidSpawnerGO; // Deaktiviert starten!

        // ═══════════════════════════════════════════
        // INTERN
        // ═══════════════════════════════════════════
        private int _dronesAlive;
        private int _itemsCollected;
        /// <summary>
        /// Drives the collect checklist text, the phase's wait condition and the tracker's
        /// RequiredProgress.
        /// </summary>
        private int _itemsRequired = 3; // Kann angepasst werden

        // ═══════════════════════════════════════════
        // UNITY LIFECYCLE
        // ═══════════════════════════════════════════
        void Awake()
        {
            // Set unconditionally, so if a second instance runs Awake later it replaces this one
            // as Instance.
            Instance = this;
        }

        /// <summary>
        /// Keeps the asteroid field hidden until the collect phase turns it on.
        /// </summary>
        void Start()
        {
            // Asteroid-Feld starten zunächst NICHT (erst in Collect-Phase)
            asteroidSpawnerGO?.SetActive(false);
            
            // Auf Tutorial-Zone setzen
            if (GameSession.Instance != null)
            {
                // Marks the session as being in the tutorial zone as soon as the scene starts,
                // before StartMission is called.
                GameSession.Instance.CurrentSectorKey = "tutorial-zone";
            }
        }

        /// <summary>
        /// The M toggle is limited to OpenMap, SelectHomeSector and FTLJump, so pressing M during
        /// the welcome message or earlier has no effect.
        /// </summary>
        void Update()
        {
            // Nur während Karten- und Sprungphase erlaubt
            if (CurrentState == State.OpenMap || 
                CurrentState == State.SelectHomeSector ||
                CurrentState == State.FTLJump)
            {
                // M-Taste zum Öffnen/Schließen der Sternenkarte
                var kb = UnityEngine.InputSystem.Keyboard.current?.mKey;
                // wasPressedThisFrame fires once per key press, so holding M does not make the map
                // flicker open and shut every frame.
                if (kb != null && kb.wasPressedThisFrame)
                {
                    var map = MapController.Instance;
                    if (map != null)
                    {
                        // Opening and closing go through MapController; this class keeps no map
                        // state of its own.
                        if (map.IsOpen)
                            map.Close();
                        else
                            map.Open();
                    }
                }
            }
        }

        // ═══════════════════════════════════════════
        // PUBLIC API
        // ═══════════════════════════════════════════

        /// <summary>
        /// Von TutorialController aufgerufen wenn Spieler bereit ist.
        /// </summary>
        public void StartMission()
        {
            // The whole sequence runs on this component as a Unity coroutine, so it stops if this
            // GameObject is disabled or destroyed.
            StartCoroutine(RunTutorial());
        }

        // ═══════════════════════════════════════════
        // HAUPTABLAUF
        // ═══════════════════════════════════════════
        private IEnumerator RunTutorial()
        {
            // ── PHASE 0: Einsteigen & Steuerung testen ─────────────
            SetState(State.Intro);
            // HUD calls use null-conditional access, so the phases still advance when no
            // TutorialHUD is present.
            TutorialHUD.Instance?.SetObjective(
                "Erster Schultag",
                "Du sitzt in deinem ersten Schiff.\nLerne die Steuerung kennen.");
            // Entry positions here are the indices later passed to CheckItem: 0 steering, 1
            // forward, 2 strafe, 3 boost, 4 orbit.
            TutorialHUD.Instance?.SetChecklist(new[]
            {
                "RMB halten + Maus – Schiff steuern",
                "W – Vorwärtsschub",
                "A / D – Seitwärts",
                "Space – Boost",
                "LMB – Orbit-Kamera (optional)"
            });

            // One flag per checklist entry; each is set only once, so its CheckItem and quest
            // update run a single time.
            bool steeredWithMouse  = false;
            bool movedFwd          = false;
            bool movedStrafe       = false;
            bool boosted           = false;
            bool usedOrbit         = false;

            // Only the first four flags are required; orbit is optional and does not hold up the
            // loop.
            while (!(steeredWithMouse && movedFwd && movedStrafe && boosted))
            {
                // Devices are read again each frame so that keyboards or mice connected
                // mid-tutorial are picked up.
                var kb    = UnityEngine.InputSystem.Keyboard.current;
                var mouse = UnityEngine.InputSystem.Mouse.current;

                // RMB + Maus
                if (!steeredWithMouse && player != null && player.IsSteeringHeld)
                {
                    if (mouse != null)
                    {
                        var delta = mouse.delta.ReadValue();
                        // Needs more than 2 units of mouse movement in one frame while steering is
                        // held: a delta of (1,1) has magnitude about 1.41 and does not count,
                        // while (2,2) at about 2.83 does.
                        if (delta.magnitude > 2f)
                        {
                            steeredWithMouse = true;
                            TutorialHUD.Instance?.CheckItem(0, true);
                            // Mirrors the HUD tick into the Intro quest objectives, whose indices
                            // 0 to 3 follow the same order as this checklist.
                            SetIntroObjectiveComplete(0);
                        }
                    }
                }

                // W
                if (!movedFwd && kb != null && kb.wKey.isPressed)
                {
                    movedFwd = true;
                    TutorialHUD.Instance?.CheckItem(1, true);
                    SetIntroObjectiveComplete(1);
                }

                // A oder D
                if (!movedStrafe && kb != null &&
                    (kb.aKey.isPressed || kb.dKey.isPressed))
                {
                    movedStrafe = true;
                    TutorialHUD.Instance?.CheckItem(2, true);
                    SetIntroObjectiveComplete(2);
                }

                // Space Boost
                if (!boosted && kb != null && kb.spaceKey.isPressed)
                {
                    boosted = true;
                    TutorialHUD.Instance?.CheckItem(3, true);
                    SetIntroObjectiveComplete(3);
                }

                // LMB = Orbit (optional)
                if (!usedOrbit && mouse != null && mouse.leftButton.isPressed)
                {
                    usedOrbit = true;
                    // Ticks only the HUD, because the Intro quest built by UpdateQuestTracker has
                    // no fifth objective for orbiting.
                    TutorialHUD.Instance?.CheckItem(4, true);
                }

                // Waits one frame between polls, so every check above runs once per rendered
                // frame.
                yield return null;
            }

            // Short pause so the last tick is visible before the HUD is replaced.
            yield return new WaitForSeconds(1f);

            // ── PHASE 1: Bake 1 ───────────────────────────────────
            SetState(State.Beacon1);
            TutorialHUD.Instance?.SetObjective(
                "Kurs setzen",
                "Steuere zur markierten Bake.");
            TutorialHUD.Instance?.SetChecklist(new[] { "Bake 1 erreichen" });

            if (beacon1 != null)
                IndicatorManager.Instance?.AddBeaconIndicator(beacon1.gameObject, Color.cyan);

            // Rechecked each frame and also ends if the beacon object is null.
            yield return new WaitUntil(() =>
                beacon1 == null || Vector3.Distance(player.transform.position, beacon1.position) < beaconRadius);

            // Indicator removal is skipped for a null beacon, just as adding it was.
            if (beacon1 != null)
                IndicatorManager.Instance?.RemoveIndicator(beacon1.gameObject);

            // Index 0 because the checklist now has only the single beacon entry.
            TutorialHUD.Instance?.CheckItem(0, true);
            yield return new WaitForSeconds(0.5f);

            // ── PHASE 2: Bake 2 ───────────────────────────────────
            SetState(State.Beacon2);
            TutorialHUD.Instance?.SetObjective(
                "Weiter navigieren",
                "Fliege zur zweiten Bake.");
            TutorialHUD.Instance?.SetChecklist(new[] { "Bake 2 erreichen" });

            if (beacon2 != null)
                IndicatorManager.Instance?.AddBeaconIndicator(beacon2.gameObject, Color.cyan);

            yield return new WaitUntil(() =>
                beacon2 == null || Vector3.Distance(player.transform.position, beacon2.position) < beaconRadius);

            if (beacon2 != null)
                IndicatorManager.Instance?.RemoveIndicator(beacon2.gameObject);

            TutorialHUD.Instance?.CheckItem(0, true);
            yield return new WaitForSeconds(0.5f);

            // ── PHASE 3: Waffen-Test ──────────────────────────────
            SetState(State.Weapons);
            TutorialHUD.Instance?.SetObjective(
                "Waffen-Test",
                "Feindliche Drohnen erkannt!\nAktiviere deine Waffen-Slots (UI oder Tasten 1-2) und ziele mit RMB.");
            TutorialHUD.Instance?.SetChecklist(new[]
            {
                "Drohne 1 zerstören",
                "Drohne 2 zerstören",
            });

            // Drones are spawned after SetState, so the tracker built by SetState sees zero drones
            // alive and briefly reports 2 of 2 done.
            SpawnDrones();
            // Rebuilding the tracker after spawning corrects the Weapons quest to 0 of 2 progress.
            UpdateQuestTracker();
            // Only OnDroneDestroyed lowers this counter; if SpawnDrones spawned nothing, it is
            // already 0 and the phase ends at once.
            yield return new WaitUntil(() => _dronesAlive <= 0);

            yield return new WaitForSeconds(1f);

            // ── PHASE 4: Asteroiden sammeln ───────────────────────
            SetState(State.Collect);
            TutorialHUD.Instance?.SetObjective(
                "Ressourcen sichern",
                "Asteroiden enthalten Ferro-Erz und Treibstoff.\nFliege nah ran zum Aufsammeln.");
            TutorialHUD.Instance?.SetChecklist(new[]
            {
                $"Items sammeln (0 / {_itemsRequired})",
            });

            // The field is turned on only now, matching the deactivation in Start.
            asteroidSpawnerGO?.SetActive(true);
            if (asteroidSpawnerGO != null)
                IndicatorManager.Instance?.AddObjectiveIndicator(asteroidSpawnerGO, new Color(1f, 0.6f, 0f));

            // OnItemCollected does not check CurrentState, so pickups made before this phase also
            // count toward the three.
            yield return new WaitUntil(() => _itemsCollected >= _itemsRequired);

            TutorialHUD.Instance?.CheckItem(0, true);
            if (asteroidSpawnerGO != null)
                IndicatorManager.Instance?.RemoveIndicator(asteroidSpawnerGO);
            // Turned off again after the phase so the field does not stay active in later phases.
            asteroidSpawnerGO?.SetActive(false);
            yield return new WaitForSeconds(1f);

            // ── PHASE 5: Fraktion wählen ──────────────────────────
            SetState(State.FactionSelect);
            TutorialHUD.Instance?.SetObjective(
                "Fraktion wählen",
                "Wähle deine Seite.\nDiese Entscheidung ist permanent.");
            TutorialHUD.Instance?.SetChecklist(new[] { "Fraktion bestätigen" });

            // Disables steering so the ship cannot be flown while the faction choice is open.
            player.enabled = false;
            TutorialController.Instance?.OnFactionSelectRequested();

            // A FactionId of 0 or less counts as no choice yet; any positive id ends the wait.
            yield return new WaitUntil(() =>
                GameSession.Instance != null && GameSession.Instance.FactionId > 0);

            TutorialController.Instance?.HideFactionSelect();
            // Steering is re-enabled only after the faction UI is hidden.
            player.enabled = true;

            TutorialHUD.Instance?.CheckItem(0, true);
            yield return new WaitForSeconds(0.5f);

            // ── PHASE 6: Willkommensnachricht ─────────────────────
            SetState(State.WelcomeMessage);
            // Same id-to-name mapping as the WelcomeMessage case in UpdateQuestTracker; both must
            // be changed together or the HUD and tracker will disagree.
            string factionName = GameSession.Instance.FactionId switch
            {
                1 => "Terranische Republik",
                2 => "Kollektiv der Leere",
                3 => "Freie Korsaren",
                _ => "Unbekannt"
            };
            
            TutorialHUD.Instance?.SetObjective(
                $"Willkommen bei {factionName}!",
                "Dein Abenteuer beginnt jetzt.\n\nÖffne die Karte (M) um zu deinem Heimatsektor zu reisen.");
            TutorialHUD.Instance?.SetChecklist(new[] { "Karte öffnen (M)" });
            
            // Fixed 3-second display; M is not yet accepted here because Update only handles it
            // from OpenMap onward.
            yield return new WaitForSeconds(3f);

            // ── PHASE 7: Karte öffnen ────────────────────────────
            SetState(State.OpenMap);
            TutorialHUD.Instance?.SetObjective(
                "Karte öffnen",
                "Drücke M um die Sternenkarte zu öffnen.");

            // Satisfied by the map being open by any means, not only by the M key.
            yield return new WaitUntil(() => 
                MapController.Instance != null && 
                MapController.Instance.IsOpen);

            TutorialHUD.Instance?.CheckItem(0, true);
            yield return new WaitForSeconds(1f);

            // ── PHASE 8: Heimatsektor auswählen ──────────────────
            SetState(State.SelectHomeSector);
            TutorialHUD.Instance?.SetObjective(
                "Heimatsektor wählen",
                "Wähle deinen Heimatsektor auf der Karte und starte den Sprung.");
            TutorialHUD.Instance?.SetChecklist(new[] 
            { 
                "Sektor auswählen",
                "Sprung starten"
            });

            // The jump starting covers both selecting a sector and starting the jump, so both
            // checklist entries are ticked together.
            yield return new WaitUntil(() =>
                FTLJumpPopup.Instance != null && 
                FTLJumpPopup.Instance.IsJumping);

            TutorialHUD.Instance?.CheckItem(0, true);
            TutorialHUD.Instance?.CheckItem(1, true);

            // ── PHASE 9: FTL-Sprung (übernimmt FTLJumpPopup) ──────
            SetState(State.FTLJump);
            TutorialHUD.Instance?.SetObjective(
                "FTL-Antrieb aktiviert",
                "Sprung wird vorbereitet...");
            TutorialHUD.Instance?.SetChecklist(new[] { "Warten auf FTL-Sprung..." });

            // The FTL popup runs the jump; this phase only waits for its completion flag.
            yield return new WaitUntil(() =>
                FTLJumpPopup.Instance != null && 
                FTLJumpPopup.Instance.JumpCompleted);

            TutorialHUD.Instance?.CheckItem(0, true);
            yield return new WaitForSeconds(1f);

            // ── PHASE 10: Done ────────────────────────────────────
            SetState(State.Done);
        }

        // ═══════════════════════════════════════════
        // DRONE & ITEM EVENTS
        // ═══════════════════════════════════════════
        public void OnDroneDestroyed(GameObject drone)
        {
            // Removes the drone's indicator before counting, so each reported drone loses its
            // marker.
            IndicatorManager.Instance?.RemoveIndicator(drone);
            // Clamped at zero, so reports beyond the spawned count cannot make the counter
            // negative.
            _dronesAlive = Mathf.Max(0, _dronesAlive - 1);

            // Checklist-Item abhaken
            int destroyed = 2 - _dronesAlive;
            // Re-ticks every entry up to the destroyed count instead of tracking which drone died:
            // after the first kill destroyed is 1 and entry 0 is ticked, after the second it is 2
            // and entries 0 and 1 are ticked.
            for (int i = 0; i < destroyed; i++)
                TutorialHUD.Instance?.CheckItem(i, true);

            // Quest-Tracker aktualisieren
            UpdateQuestTracker();
        }

        /// <summary>
        /// Counts every call with no cap, so a fourth pickup shows 4 / 3 in the checklist.
        /// </summary>
        public void OnItemCollected(GameObject item)
        {
            IndicatorManager.Instance?.RemoveIndicator(item);
            _itemsCollected++;
            // The checklist is replaced on every pickup to refresh the count text, which drops any
            // earlier tick on the entry.
            TutorialHUD.Instance?.SetChecklist(new[]
            {
                $"Items sammeln ({_itemsCollected} / {_itemsRequired})",
            });
            // Reaches the tick at the third pickup, right after the text changes to 3 / 3.
            if (_itemsCollected >= _itemsRequired)
                TutorialHUD.Instance?.CheckItem(0, true);
            
            // Quest-Tracker aktualisieren
            UpdateQuestTracker();
        }

        /// <summary>
        /// [OBSOLETE] Gates wurden durch FTL-System ersetzt.
        /// </summary>
        [System.Obsolete("Gates wurden durch FTL-System ersetzt. Verwende MapController statt TutorialGate.")]
        public void OnGateReached(string destinationScene) 
        {
            // Still works after logging the warning, loading the given scene straight away.
            Debug.LogWarning("[TutorialMission] OnGateReached() ist veraltet! Gates wurden durch FTL-System ersetzt.");
            SceneLoader.Load(destinationScene);
        }

        // ═══════════════════════════════════════════
        // DRONEN SPAWNEN
        // ═══════════════════════════════════════════
        private void SpawnDrones()
        {
            // Both references are required, because the drones are placed relative to the
            // spawner's position.
            if (dronePrefab == null || asteroidSpawnerGO == null) return;

            // Reset before counting, so the counter reflects only drones created in this call.
            _dronesAlive = 0;

            // Asteroiden-Fixpunkt als Spawn-Anker
            Vector3 origin = asteroidSpawnerGO.transform.position;

            for (int i = 0; i < 2; i++)
            {
                // Offsets of -20 and +20 on the x axis place the two drones 40 units apart,
                // centred on the spawner.
                Vector3 offset = new Vector3(i == 0 ? -20f : 20f, 0f, 0f);
                GameObject drone = Instantiate(dronePrefab, origin + offset, Quaternion.identity);

                // Each drone gets an indicator, which OnDroneDestroyed removes again.
                IndicatorManager.Instance?.AddDroneIndicator(drone);

                // Incremented per instantiated drone, giving 2 when both spawn.
                _dronesAlive++;
            }
        }

        // ═══════════════════════════════════════════
        // HILFSMETHODEN
        // ═══════════════════════════════════════════
        private IEnumerator TeleportToScene(string sceneName)
        {
            // WaitForSeconds uses scaled game time, so a paused time scale also delays the load.
            yield return new WaitForSeconds(2f);
            SceneLoader.Load(sceneName);
        }

        /// <summary>
        /// CurrentState has to be set before UpdateQuestTracker, because the tracker's switch reads
        /// it.
        /// </summary>
        private void SetState(State state)
        {
            CurrentState = state;
            Debug.Log($"[Tutorial] → {state}");
            UpdateQuestTracker();
        }

        // ═══════════════════════════════════════════
        // QUEST MARKER TRACKING
        // ═══════════════════════════════════════════
        
        /// <summary>
        /// Markiert einen Quest-Objective als abgeschlossen (für Intro-Phase)
        /// </summary>
        private void SetIntroObjectiveComplete(int index)
        {
            // Expects the Intro quest to be the first entry, as UpdateQuestTracker creates exactly
            // one quest for that state.
            var quests = GameSession.Instance?.CurrentQuests;
            if (quests == null || quests.Count == 0) return;
            
            var objectives = quests[0].Objectives;
            // The index check ignores positions beyond the list, such as an index of 4.
            if (objectives != null && index < objectives.Count)
                objectives[index].IsCompleted = true;
        }

        /// <summary>
        /// Aktualisiert die Quest-Tracker-Daten basierend auf dem aktuellen Tutorial-State.
        /// </summary>
        private void UpdateQuestTracker()
        {
            // Without a session nothing is cleared or built.
            var gameSession = GameSession.Instance;
            if (gameSession == null) return;

            // Quest-Liste löschen
            gameSession.CurrentQuests.Clear();

            // Quest basierend auf aktuellem Tutorial-State erzeugen
            switch (CurrentState)
            {
                // Builds four objectives in the same order as the Intro checklist, matching the
                // indices passed to SetIntroObjectiveComplete.
                case State.Intro:
                    gameSession.CurrentQuests.Add(new GameSession.ActiveQuest
                    {
                        Title = "Steuerung lernen",
                        Objectives = new List<GameSession.QuestObjective>
                        {
                            new GameSession.QuestObjective { Text = "RMB + Maus – Schiff steuern" },
                            new GameSession.QuestObjective { Text = "W – Vorwärts" },
                            new GameSession.QuestObjective { Text = "A/D – Seitwärts" },
                            new GameSession.QuestObjective { Text = "Space – Boost" }
                        }
                    });
                    break;

                case State.Beacon1:
                    gameSession.CurrentQuests.Add(new GameSession.ActiveQuest
                    {
                        Title = "Kurs setzen",
                        Objectives = new List<GameSession.QuestObjective>
                        {
                            new GameSession.QuestObjective { Text = "Bake 1 erreichen" }
                        }
                    });
                    break;

                case State.Beacon2:
                    gameSession.CurrentQuests.Add(new GameSession.ActiveQuest
                    {
                        Title = "Weiter navigieren",
                        Objectives = new List<GameSession.QuestObjective>
                        {
                            new GameSession.QuestObjective { Text = "Bake 2 erreichen" }
                        }
                    });
                    break;

                // Progress is derived from the live drone counter: with one drone left it reports
                // 1 of 2.
                case State.Weapons:
                    gameSession.CurrentQuests.Add(new GameSession.ActiveQuest
                    {
                        Title = "Waffen-Test",
                        RequiredProgress = 2,
                        CurrentProgress = 2 - _dronesAlive,
                        Objectives = new List<GameSession.QuestObjective>
                        {
                            new GameSession.QuestObjective { Text = "Drohne 1 zerstören" },
                            new GameSession.QuestObjective { Text = "Drohne 2 zerstören" }
                        }
                    });
                    break;

                // Uses the live item counter, so the tracker matches the HUD count each time it is
                // rebuilt.
                case State.Collect:
                    gameSession.CurrentQuests.Add(new GameSession.ActiveQuest
                    {
                        Title = "Ressourcen sichern",
                        RequiredProgress = _itemsRequired,
                        CurrentProgress = _itemsCollected,
                        Objectives = new List<GameSession.QuestObjective>
                        {
                            new GameSession.QuestObjective { Text = $"{_itemsCollected}/{_itemsRequired} Items sammeln" }
                        }
                    });
                    break;

                case State.FactionSelect:
                    gameSession.CurrentQuests.Add(new GameSession.ActiveQuest
                    {
                        Title = "Fraktion wählen",
                        Objectives = new List<GameSession.QuestObjective>
                        {
                            new GameSession.QuestObjective { Text = "Fraktion bestätigen" }
                        }
                    });
                    break;

                case State.WelcomeMessage:
                {
                    // The braces give this case its own scope for factionName.
                    string factionName = gameSession.FactionId switch
                    {
                        1 => "Terranische Republik",
                        2 => "Kollektiv der Leere",
                        3 => "Freie Korsaren",
                        _ => "Unbekannt"
                    };
                    gameSession.CurrentQuests.Add(new GameSession.ActiveQuest
                    {
                        Title = $"Willkommen bei {factionName}!",
                        Objectives = new List<GameSession.QuestObjective>
                        {
                            new GameSession.QuestObjective { Text = "Karte öffnen (M)" }
                        }
                    });
                    break;
                }

                case State.OpenMap:
                    gameSession.CurrentQuests.Add(new GameSession.ActiveQuest
                    {
                        Title = "Zur Heimatbasis",
                        Objectives = new List<GameSession.QuestObjective>
                        {
                            new GameSession.QuestObjective { Text = "Karte öffnen (M)" }
                        }
                    });
                    break;

                case State.SelectHomeSector:
                {
                    // Falls back to "alpha-prime" when the session has no spawn sector set.
                    var sectorId = gameSession.SpawnSectorId ?? "alpha-prime";
                    gameSession.CurrentQuests.Add(new GameSession.ActiveQuest
                    {
                        Title = "Heimatsektor ansteuern",
                        Objectives = new List<GameSession.QuestObjective>
                        {
                            new GameSession.QuestObjective { Text = $"{sectorId} auswählen" }
                        }
                    });
                    break;
                }

                case State.FTLJump:
                    gameSession.CurrentQuests.Add(new GameSession.ActiveQuest
                    {
                        Title = "FTL-Sprung",
                        Objectives = new List<GameSession.QuestObjective>
                        {
                            new GameSession.QuestObjective { Text = "Sprungantrieb wird geladen..." }
                        }
                    });
                    break;

                // Done leaves the quest list empty, since it was cleared above and nothing is
                // added.
                case State.Done:
                    // Keine Quest nach Abschluss
                    break;
            }
        }
    }
}
