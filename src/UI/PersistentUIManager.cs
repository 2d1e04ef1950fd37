using UnityEngine;
using UnityEngine.SceneManagement;
using GarveVan.Core;

namespace GarveVan.UI
{
    /// <summary>
    /// Zentrale UI-Verwaltung für persistente HUD-Elemente.
    /// Diese Komponente überlebt Scene-Wechsel (DontDestroyOnLoad) und steuert welche
    /// Canvases in welcher Szene aktiv sind.
    ///
    /// WICHTIG: Nur Canvases zuweisen, deren GameObject direkt unter diesem
    /// GameObject (PersistentUI) liegt! Scene-Canvases dürfen NICHT referenziert werden,
    /// da sie beim Scene-Unload automatisch zerstört werden.
    ///
    /// WICHTIG: Alle UI-Canvases benötigen einen GraphicRaycaster Component
    /// damit Buttons und Slider klickbar sind!
    ///
    /// Verwendung:
    /// 1. Einmalig im Boot-Scene platzieren (Main Canvas als Kind anlegen)
    /// 2. References zu allen PersistentUI Canvases setzen
    /// 3. Sicherstellen dass alle Canvases GraphicRaycaster + Event Camera haben
    /// 4. Scene-spezifische Canvases als Kinder der PersistentUI-Canvases anlegen
    /// </summary>
    public class PersistentUIManager : MonoBehaviour
    {
        public static PersistentUIManager Instance { get; private set; }

        [Header("Persistent Canvases")]
        [Tooltip("Combat-HUD Canvas (Health, Radar, Fuel, Waffen - aktiv in Tutorial+Game)")]
        public Canvas combatCanvas;

        [Tooltip("TopBar Canvas (Menü-Icons, XP, Buffs - aktiv in Game+Hangar)")]
        public Canvas topBarCanvas;

        [Tooltip("Gameplay Canvas (QuestTracker, StatusTicker - aktiv in Tutorial+Game)")]
        public Canvas gameplayCanvas;

        [Tooltip("Social Canvas (Chat - aktiv in Game+Hangar, NICHT Tutorial)")]
        public Canvas socialCanvas;

        [Tooltip("Notifications Canvas (Toasts - aktiv überall außer Boot/Login)")]
        public Canvas notificationsCanvas;

        [Tooltip("Debug Canvas (FPS, Ping, NetworkStats - optional)")]
        public Canvas debugCanvas;

        [Tooltip("Indicators Canvas (OnScreen/OffScreen HUD-Indikatoren - aktiv in Tutorial+Game)")]
        public Canvas indicatorsCanvas;

        [Header("Combat HUD Components (in combatCanvas)")]
        [Tooltip("Health/Shield-Bar (Player)")]
        public HealthShieldBar healthShieldBar;

        [Tooltip("Player Info Panel (Name, Level, HP/Energy)")]
        public PlayerInfoPanel playerInfoPanel;

        [Tooltip("Radar UI (Rundes Radar-Display)")]
        public RadarUI radarUI;

        [Tooltip("Fuel Bar UI (Treibstoff + Boost)")]
        public FuelBarUI fuelBarUI;

        [Tooltip("Weapon Slots UI (Ammo-Display)")]
        public WeaponSlotsUI weaponSlotsUI;

        [Tooltip("Ship Hotbar (1,2,3... Tasten)")]
        public ShipHotbar shipHotbar;

        [Tooltip("Steering Indicator (RMB-Hold Crosshair)")]
        public SteeringIndicatorUI steeringIndicatorUI;

        [Tooltip("Throttle Slider (Schub)")]
        public ThrottleSliderUI throttleSliderUI;

        [Tooltip("Boost Indicator")]
        public BoostIndicatorUI boostIndicatorUI;

        [Header("Targeting")]
        [Tooltip("Targeting System (wird per Szene aktiviert/deaktiviert)")]
        public Weapons.TargetingSystem targetingSystem;

        [Tooltip("Sector Map Controller (N-Taste - taktische Karte des aktuellen Sektors)")]
        public SectorMapController sectorMapController;

        [Header("TopBar Components (in topBarCanvas)")]
        [Tooltip("Top Menu Bar (Icon-Buttons)")]
        public TopMenuBarUI topMenuBarUI;

        [Tooltip("Fullscreen Menu Panel (enthält alle Tabs: Schiff, Inventar, Skills, etc.)")]
        public FullscreenMenuPanel fullscreenMenu;

        [Tooltip("XP Bar (Fortschrittsbalken)")]
        public XPBarUI xpBarUI;

        [Tooltip("Passive Buffs Panel (aktive Boni)")]
        public PassiveBuffsPanel passiveBuffsPanel;

        [Header("Gameplay Components (in gameplayCanvas)")]
        [Tooltip("Quest Tracker (rechts)")]
        public QuestTrackerUI questTrackerUI;

        [Tooltip("Status Ticker (Nachrichten unten)")]
        public StatusTickerUI statusTickerUI;

        [Header("Social Components (in socialCanvas)")]
        [Tooltip("Chat Window")]
        public ChatWindow chatWindow;

        [Header("Notification Components (in notificationsCanvas)")]
        [Tooltip("Notification Toast Manager")]
        public NotificationToast notificationToast;

        [Header("Docking Components (in combatCanvas)")]
        [Tooltip("Dock Button UI (erscheint wenn in Reichweite einer Station)")]
        public DockButtonUI dockButtonUI;

        [Header("Event System (DO NOT ASSIGN - Auto-Setup)")]
        [Tooltip("Wird automatisch in Awake() erstellt/gefunden")]
        public UnityEngine.EventSystems.EventSystem eventSystem;

        [Header("Target Bracket (Auto-Setup)")]
        [Tooltip("Wird automatisch erstellt falls nicht vorhanden")]
        public TargetBracket targetBracket;

        [Header("Settings")]
        [Tooltip("Debug-Canvas initial sichtbar? (für Development)")]
        public bool showDebugOnStart = true;

        private void Awake()
        {
            // Singleton-Pattern mit DontDestroyOnLoad
            if (Instance != null && Instance != this)
            {
                // A Boot scene that is loaded a second time brings its own copy of this object.
                // The first instance is kept and the copy is destroyed, along with every canvas
                // under it.
                Debug.LogWarning($"[PersistentUIManager] Duplikat erkannt in Szene '{SceneManager.GetActiveScene().name}'. Zerstöre {gameObject.name}.");
                Destroy(gameObject);
                return;
            }

            // Instance is set and the object is made persistent before the Ensure* calls run, so
            // any children those calls create are persistent too.
            Instance = this;
            DontDestroyOnLoad(gameObject);
            Debug.Log($"[PersistentUIManager] Initialisiert und als DontDestroyOnLoad markiert.");

            // EventSystem automatisch einrichten
            EnsureEventSystem();

            // TargetingSystem automatisch einrichten
            EnsureTargetingSystem();

            // TargetBracket automatisch einrichten
            EnsureTargetBracket();

            // Auto-Fix: GraphicRaycasters auf alle Canvases anlegen falls fehlend
            EnsureGraphicRaycastersOnCanvases();

            // Event Camera auf alle Canvases setzen
            UpdateCanvasCameras();

            // Debug-Canvas initial je nach Einstellung ein-/ausblenden
            if (debugCanvas != null)
            {
                // Debug visibility is applied once here. After this, only ToggleDebugOverlay
                // changes it.
                debugCanvas.gameObject.SetActive(showDebugOnStart);
            }
        }

        /// <summary>
        /// OnEnable runs before Start, so GameStateManager.Instance may still be null here if its
        /// Awake has not run yet. In that case Start subscribes the state-change events.
        /// </summary>
        private void OnEnable()
        {
            // Scene-Loading-Events abonnieren
            SceneManager.sceneLoaded += OnSceneLoaded;

            // GameStateManager-Events abonnieren (falls verfügbar)
            if (GameStateManager.Instance != null)
            {
                GameStateManager.Instance.OnStateChanged += OnGameStateChanged;
            }
        }

        /// <summary>
        /// Abonniert GameStateManager-Events, falls dessen Awake erst nach OnEnable lief
        /// </summary>
        private void Start()
        {
            if (GameStateManager.Instance != null)
            {
                GameStateManager.Instance.OnStateChanged -= OnGameStateChanged;
                GameStateManager.Instance.OnStateChanged += OnGameStateChanged;
            }
        }

        private void OnDisable()
        {
            // Events abmelden
            SceneManager.sceneLoaded -= OnSceneLoaded;

            // This check protects against a GameStateManager destroyed before this object during
            // shutdown, when Instance may already be null.
            if (GameStateManager.Instance != null)
            {
                GameStateManager.Instance.OnStateChanged -= OnGameStateChanged;
            }
        }

        /// <summary>
        /// Wird aufgerufen wenn eine neue Szene geladen wird
        /// </summary>
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // UpdateCanvasCameras runs before the switch below, so each newly loaded scene's
            // Camera.main is attached before canvases are turned on. Canvases that are inactive
            // still get their camera.
            Debug.Log($"[PersistentUIManager] Szene geladen: {scene.name} (Mode: {mode})");

            // Canvas-Kamera-Referenzen aktualisieren (neue Main Camera kann in Szene sein)
            UpdateCanvasCameras();

            // EventSystem der neuen Szene deaktivieren (persistentes EventSystem bleibt aktiv)
            EnsureEventSystem();

            // HUD-Sichtbarkeit je nach Szene anpassen
            switch (scene.name)
            {
                case "Boot":
                    // Boot-Szene: Alle HUD-Canvases verstecken, Maus freigeben
                    HideAll();
                    Utility.CursorController.Release();
                    SetTargetingActive(false);
                    break;

                case "Login":
                    // Login-Szene: HUD verstecken, Maus freigeben
                    HideAll();
                    Utility.CursorController.Release();
                    SetTargetingActive(false);
                    break;

                // The Tutorial scene hides the combat, top-bar and gameplay panels here.
                // ShowTutorialHUD turns them on later, once the intro is done. Only the target
                // arrows show before then.
                case "Tutorial":
                case "TutorialSektor":
                    // Tutorial-Szene: Indicators-Canvas aktiv (Ziel-Pfeile funktionieren),
                    // Combat-/TopBar-/Gameplay-UI noch versteckt bis Intro beendet.
                    HideAll();
                    SetCanvasActive(indicatorsCanvas, true);
                    SetTargetingActive(false);
                    Debug.Log("[PersistentUIManager] Tutorial-Modus: HUD + Targeting gesperrt bis Intro fertig.");
                    break;

                case "Game":
                    // Haupt-Game-Szene: ALLE HUD-Canvases aktivieren
                    ShowAll();
                    SetTargetingActive(true);
                    Debug.Log("[PersistentUIManager] Game-Modus: Vollständiges HUD + Targeting aktiv.");
                    break;

                case "AlphaPrime":
                case "VoidNexus":
                case "CorsairHaven":
                    // Sektor-Szenen: ALLE HUD-Canvases aktivieren
                    ShowAll();
                    SetTargetingActive(true);
                    Debug.Log($"[PersistentUIManager] Sektor-Szene '{scene.name}': Vollständiges HUD + Targeting aktiv.");
                    break;

                // Hangar sets every canvas explicitly instead of calling HideAll and then showing
                // some again. This avoids a hide-then-show flash on canvases that stay on. The
                // debug canvas is never touched by scene or state changes.
                case "Hangar":
                    // Hangar: TopBar, Social, Notifications aktiv - Combat-HUD versteckt
                    SetCanvasActive(combatCanvas, false);
                    SetCanvasActive(indicatorsCanvas, false);
                    SetCanvasActive(topBarCanvas, true);
                    SetCanvasActive(gameplayCanvas, false);
                    SetCanvasActive(socialCanvas, true);
                    SetCanvasActive(notificationsCanvas, true);
                    SetTargetingActive(false);
                    Debug.Log("[PersistentUIManager] Hangar-Modus: TopBar+Social+Notifications aktiv.");
                    break;

                // Any scene name not listed above falls back to the full HUD with targeting on. A
                // newly added menu scene therefore needs its own case to keep the HUD hidden.
                default:
                    // Fallback: Alle HUD-Canvases aktivieren
                    Debug.LogWarning($"[PersistentUIManager] Unbekannte Szene '{scene.name}' - zeige vollständiges UI.");
                    ShowAll();
                    SetTargetingActive(true);
                    break;
            }
        }

        /// <summary>
        /// Wird aufgerufen wenn GameState wechselt
        /// </summary>
        private void OnGameStateChanged(GameStateManager.GameState oldState, GameStateManager.GameState newState)
        {
            Debug.Log($"[PersistentUIManager] State Change: {oldState} → {newState}");

            switch (newState)
            {
                // WaitingForLogin hides the HUD but leaves targeting as it was. Scene loads and
                // the Playing state are what switch targeting.
                case GameStateManager.GameState.WaitingForLogin:
                    // Login-Screen: HUD verstecken
                    HideAll();
                    break;

                case GameStateManager.GameState.Playing:
                    // Spiel läuft: Volles HUD aktivieren
                    ShowAll();
                    SetTargetingActive(true);
                    Debug.Log("[PersistentUIManager] State=Playing: HUD aktiv");
                    break;

                // Docked only turns the combat and indicator canvases off. The top-bar, social and
                // notification canvases keep whatever state the last scene load or state change
                // gave them.
                case GameStateManager.GameState.Docked:
                    // Im Hangar: Combat-HUD versteckt, TopBar+Social+Notifications aktiv
                    SetCanvasActive(combatCanvas, false);
                    SetCanvasActive(indicatorsCanvas, false);
                    // topBarCanvas, socialCanvas, notificationsCanvas bleiben aktiv (Szenenspezifisch)
                    break;

                // These states deliberately leave the HUD unchanged. A GameState value not listed
                // in this switch also falls through with no effect.
                case GameStateManager.GameState.Transitioning:
                case GameStateManager.GameState.Docking:
                case GameStateManager.GameState.Paused:
                case GameStateManager.GameState.LoadingSector:
                    // Keine automatischen HUD-Änderungen
                    break;
            }
        }

        /// <summary>
        /// Stellt sicher dass alle zugewiesenen Canvases einen GraphicRaycaster haben.
        /// Fehlende GraphicRaycaster werden automatisch hinzugefügt.
        /// </summary>
        private void EnsureGraphicRaycastersOnCanvases()
        {
            // Liste aller Canvases zum Prüfen
            Canvas[] canvasesToCheck = new Canvas[] {
                combatCanvas,
                topBarCanvas,
                gameplayCanvas,
                socialCanvas,
                notificationsCanvas,
                debugCanvas,
                indicatorsCanvas
            };

            int fixedCount = 0;

            foreach (Canvas canvas in canvasesToCheck)
            {
                // Unassigned fields are skipped without a warning, unlike SetCanvasActive, which
                // logs each null canvas.
                if (canvas == null) continue;

                // Prüfe ob GraphicRaycaster vorhanden ist
                var raycaster = canvas.GetComponent<UnityEngine.UI.GraphicRaycaster>();

                if (raycaster == null)
                {
                    // GraphicRaycaster fehlt! Auto-Fix: Füge ihn hinzu
                    canvas.gameObject.AddComponent<UnityEngine.UI.GraphicRaycaster>();

                    Debug.LogWarning($"[PersistentUIManager] AUTO-FIX: GraphicRaycaster auf '{canvas.gameObject.name}' hinzugefügt!");
                    fixedCount++;
                }
            }

            if (fixedCount > 0)
            {
                Debug.LogWarning($"[PersistentUIManager] ⚠️ {fixedCount} Canvas(es) hatten KEINEN GraphicRaycaster! AUTO-FIX angewendet.");
                Debug.LogWarning($"[PersistentUIManager] WICHTIG: Speichere die Prefab/Szene um den Fix permanent zu machen!");
            }
        }

        /// <summary>
        /// Stellt sicher dass ein TargetingSystem in der Szene existiert.
        /// Sucht zuerst bestehendes, erstellt bei Bedarf einen neuen.
        /// </summary>
        private void EnsureTargetingSystem()
        {
            // Prüfe ob bereits zugewiesen
            if (targetingSystem == null)
            {
                // Suche nach bestehender TargetingSystem-Instanz
                targetingSystem = Weapons.TargetingSystem.Instance;
            }

            // Fallback-Suche in Szene (inkl. inaktiver Objekte)
            if (targetingSystem == null)
            {
                // FindObjectsInactive.Include also finds a TargetingSystem on an inactive
                // GameObject. Such an object is adopted as-is, and SetTargetingActive only changes
                // the component's enabled flag, not the GameObject's active state.
                targetingSystem = FindFirstObjectByType<Weapons.TargetingSystem>(FindObjectsInactive.Include);
            }

            // Wenn immer noch null: Erstelle ein neues TargetingSystem als globales Singleton GameObject
            if (targetingSystem == null)
            {
                // An auto-created TargetingSystem becomes a child of this object, so it persists
                // across scenes. It is created in Awake and starts enabled until the first
                // scene-load handler calls SetTargetingActive.
                GameObject tsObj = new GameObject("TargetingSystem");
                tsObj.transform.SetParent(transform);

                targetingSystem = tsObj.AddComponent<Weapons.TargetingSystem>();

                Debug.LogWarning($"[PersistentUIManager] AUTO-FIX: TargetingSystem erstellt als Kind von PersistentUIManager!");
                Debug.LogWarning($"[PersistentUIManager] WICHTIG: Speichere die Prefab/Szene um den Fix permanent zu machen!");
            }
            else
            {
                Debug.Log($"[PersistentUIManager] ✓ TargetingSystem gefunden: {targetingSystem.gameObject.name}");
            }
        }

        /// <summary>
        /// Stellt sicher dass ein TargetBracket in der Szene existiert.
        /// Erstellt bei Bedarf ein TargetBracket-GameObject als Kind von PersistentUIManager.
        /// </summary>
        private void EnsureTargetBracket()
        {
            // Prüfe ob bereits zugewiesen
            if (targetBracket == null)
            {
                // Suche nach bestehendem TargetBracket
                targetBracket = FindFirstObjectByType<TargetBracket>(FindObjectsInactive.Include);
            }

            // Wenn immer noch null: Erstelle ein neues TargetBracket als globales Singleton GameObject
            if (targetBracket == null)
            {
                // A bracket created here has no ring prefabs assigned. The log below says the
                // component then draws a procedural ring by itself.
                GameObject tbObj = new GameObject("TargetBracket");
                tbObj.transform.SetParent(transform);

                targetBracket = tbObj.AddComponent<TargetBracket>();

                Debug.LogWarning($"[PersistentUIManager] AUTO-FIX: TargetBracket erstellt als Kind von PersistentUIManager!");
                Debug.LogWarning($"[PersistentUIManager] WICHTIG: Ring-Prefabs im Inspector zuweisen (neutralRingPrefab/greenRingPrefab/redRingPrefab)!");
                Debug.LogWarning($"[PersistentUIManager] ODER: Script erstellt automatisch proceduralen LineRenderer-Ring (funktioniert auch ohne Prefabs).");
            }
            else
            {
                Debug.Log($"[PersistentUIManager] ✓ TargetBracket gefunden: {targetBracket.gameObject.name}");
            }
        }

        /// <summary>
        /// Stellt sicher dass ein EventSystem in der Szene existiert.
        /// Sucht zuerst im DontDestroyOnLoad-Bereich, erstellt bei Bedarf einen neuen.
        /// Deaktiviert redundante Scene-EventSystems.
        /// </summary>
        private void EnsureEventSystem()
        {
            // Suche alle EventSystems in der Szene
            var eventSystems = UnityEngine.Object.FindObjectsByType<UnityEngine.EventSystems.EventSystem>(FindObjectsSortMode.None);

            // Prüfe ob es ein EventSystem in DontDestroyOnLoad gibt
            foreach (var es in eventSystems)
            {
                // Unity lists objects moved by DontDestroyOnLoad under a scene named
                // "DontDestroyOnLoad", so this name check finds an EventSystem that survives scene
                // changes. The first match is adopted and every other EventSystem is disabled.
                if (es.gameObject.scene.name == "DontDestroyOnLoad")
                {
                    eventSystem = es;

                    // Stelle sicher dass InputSystemUIInputModule vorhanden ist
                    EnsureInputSystemModule(es.gameObject);

                    foreach (var other in eventSystems)
                        if (other != es) other.enabled = false;

                    Debug.Log($"[PersistentUIManager] ✓ EventSystem gefunden in DontDestroyOnLoad: {es.gameObject.name}");
                    return;
                }
            }

            // Kein EventSystem in DontDestroyOnLoad gefunden -> Erstelle eins als Kind von PersistentUIManager
            GameObject eventSystemObj = new GameObject("EventSystem");
            // Making it a child of the DontDestroyOnLoad object lets the new EventSystem survive
            // scene loads as well. Without the parent it would be destroyed on the first scene
            // change.
            eventSystemObj.transform.SetParent(transform);

            eventSystem = eventSystemObj.AddComponent<UnityEngine.EventSystems.EventSystem>();
            eventSystemObj.AddComponent<UnityEngine.InputSystem.UI.InputSystemUIInputModule>();

            Debug.LogWarning($"[PersistentUIManager] AUTO-FIX: EventSystem erstellt als Kind von PersistentUIManager!");
            Debug.LogWarning($"[PersistentUIManager] WICHTIG: Speichere die Prefab/Szene um den Fix permanent zu machen!");

            // Deaktiviere redundante Scene-EventSystems (außer dem gerade erstellten)
            foreach (var es in eventSystems)
            {
                // The scene EventSystems are only disabled, not destroyed. They still belong to
                // their scene and are removed when it unloads. Only one EventSystem should drive
                // input at a time, so these would otherwise compete with the persistent one.
                if (es != eventSystem)
                {
                    Debug.LogWarning($"[PersistentUIManager] Scene-EventSystem '{es.gameObject.name}' deaktiviert (Konflikte mit persistent EventSystem).");
                    es.enabled = false;
                }
            }
        }

        /// <summary>
        /// Stellt sicher dass InputSystemUIInputModule vorhanden ist.
        /// Ersetzt StandaloneInputModule falls vorhanden.
        /// </summary>
        private void EnsureInputSystemModule(GameObject esGO)
        {
            // Prüfe ob InputSystemUIInputModule bereits vorhanden ist
            var inputModule = esGO.GetComponent<UnityEngine.InputSystem.UI.InputSystemUIInputModule>();
            if (inputModule != null)
            {
                Debug.Log($"[PersistentUIManager] ✓ InputSystemUIInputModule bereits vorhanden.");
                return;
            }

            // Prüfe ob StandaloneInputModule vorhanden ist (veraltet, muss entfernt werden)
            var standaloneModule = esGO.GetComponent<UnityEngine.EventSystems.StandaloneInputModule>();
            // Destroy is deferred to the end of the frame, so StandaloneInputModule and
            // InputSystemUIInputModule both exist on this object for the rest of the current
            // frame.
            if (standaloneModule != null)
            {
                Debug.LogWarning($"[PersistentUIManager] AUTO-FIX: StandaloneInputModule entfernt (inkompatibel mit neuem Input System).");
                Destroy(standaloneModule);
            }

            // Füge InputSystemUIInputModule hinzu
            esGO.AddComponent<UnityEngine.InputSystem.UI.InputSystemUIInputModule>();
            Debug.Log($"[PersistentUIManager] ✓ InputSystemUIInputModule hinzugefügt.");
        }

        /// <summary>
        /// Stellt alle Canvases auf ScreenSpaceCamera um und weist ihnen die Main Camera zu.
        /// Das ist KRITISCH für UI-Button-Clicks!
        /// Canvases brauchen eine Event Camera damit Raycasts funktionieren.
        /// </summary>
        private void UpdateCanvasCameras()
        {
            // Camera.main returns the enabled camera tagged MainCamera. If no such camera exists,
            // the canvases keep their previous camera and render mode until the next scene load.
            UnityEngine.Camera mainCamera = UnityEngine.Camera.main;

            if (mainCamera == null)
            {
                Debug.LogWarning($"[PersistentUIManager] Keine Main Camera gefunden - UI-Clicks funktionieren möglicherweise nicht!");
                return;
            }

            // Liste aller Canvases
            Canvas[] canvasesToUpdate = new Canvas[] {
                combatCanvas,
                topBarCanvas,
                gameplayCanvas,
                socialCanvas,
                notificationsCanvas,
                debugCanvas,
                indicatorsCanvas
            };

            int updatedCount = 0;

            foreach (Canvas canvas in canvasesToUpdate)
            {
                if (canvas == null) continue;

                // RenderMode auf ScreenSpaceCamera setzen
                if (canvas.renderMode != RenderMode.ScreenSpaceCamera)
                {
                    // Switching to ScreenSpaceCamera is forced on every call, so a canvas set to
                    // Overlay in the editor is overridden at runtime.
                    canvas.renderMode = RenderMode.ScreenSpaceCamera;
                    Debug.Log($"[PersistentUIManager] Canvas '{canvas.gameObject.name}' RenderMode → ScreenSpaceCamera");
                }

                // worldCamera setzen wenn nötig
                if (canvas.worldCamera != mainCamera)
                {
                    // updatedCount counts only camera reassignments. Render-mode, distance and
                    // sorting changes are logged on their own and are not counted.
                    canvas.worldCamera = mainCamera;
                    updatedCount++;
                }

                // planeDistance setzen (damit Canvas VOR 3D-Objekten rendert statt dahinter)
                if (canvas.planeDistance != 1.0f)
                {
                    // A plane distance of 1 puts the UI plane one unit in front of the camera. It
                    // must stay above the camera's near clip plane, or the UI gets clipped.
                    canvas.planeDistance = 1.0f;
                    Debug.Log($"[PersistentUIManager] Canvas '{canvas.gameObject.name}' planeDistance → 1.0 (UI rendert VOR 3D-Objekten)");
                }

                // sortingOrder setzen falls nicht korrekt
                int expectedSortingOrder = GetCanvasSortingOrder(canvas);
                if (canvas.sortingOrder != expectedSortingOrder)
                {
                    canvas.sortingOrder = expectedSortingOrder;
                    Debug.Log($"[PersistentUIManager] Canvas '{canvas.gameObject.name}' sortingOrder → {expectedSortingOrder}");
                }
            }

            if (updatedCount > 0)
            {
                Debug.Log($"[PersistentUIManager] ✓ Event Camera für {updatedCount} Canvas(es) auf Main Camera gesetzt.");
            }
        }

        /// <summary>
        /// Bestimmt die sortingOrder basierend auf Canvas-Typ.
        /// Reihenfolge: Debug (1000) > TopBar (200) > Social/Notif (190/180) > Combat (100) > Gameplay (90) > Indicators (50)
        /// </summary>
        private int GetCanvasSortingOrder(Canvas canvas)
        {
            // A null canvas and any canvas that is none of the seven fields both map to 0. Equal
            // values would leave draw order between such canvases undefined.
            if (canvas == null) return 0;

            // Debug (höchste Priorität - immer oben)
            if (canvas == debugCanvas) return 1000;

            // TopBar (hoch - immer sichtbar in Game/Hangar)
            if (canvas == topBarCanvas) return 200;

            // Social/Notifications (mittel-hoch)
            if (canvas == socialCanvas) return 190;
            // The sorting values must stay unique and keep this order. For example, toasts at 180
            // draw above the combat HUD at 100 but below the top bar at 200.
            if (canvas == notificationsCanvas) return 180;

            // Combat-HUD (mittel - standard HUD-Level)
            if (canvas == combatCanvas) return 100;
            if (canvas == gameplayCanvas) return 90;

            // Indicators (niedrig - hinter HUD, aber über 3D)
            if (canvas == indicatorsCanvas) return 50;

            // Fallback
            return 0;
        }

        /// <summary>
        /// Zeigt HUD während der Tutorial-Sequenz (Intro fertig, spielerkontrollierte Kamera).
        /// Social-Canvas bleibt im Tutorial versteckt.
        /// </summary>
        public void ShowTutorialHUD()
        {
            // This sequence matches ShowAll except that socialCanvas is off, and it also enables
            // targeting. The chat stays hidden in the tutorial even after the intro.
            SetCanvasActive(combatCanvas, true);
            SetCanvasActive(indicatorsCanvas, true);
            SetCanvasActive(topBarCanvas, true);
            SetCanvasActive(gameplayCanvas, true);
            SetCanvasActive(socialCanvas, false);
            SetCanvasActive(notificationsCanvas, true);
            SetTargetingActive(true);
            Debug.Log("[PersistentUIManager] Tutorial-HUD + Targeting freigegeben (Intro abgeschlossen).");
        }

        /// <summary>
        /// Zeigt ALLE HUD-Canvases (Combat, Social, Gameplay).
        /// </summary>
        public void ShowAll()
        {
            // ShowAll and HideAll leave targeting and the debug canvas alone. Callers pair them
            // with SetTargetingActive where needed.
            SetCanvasActive(combatCanvas, true);
            SetCanvasActive(indicatorsCanvas, true);
            SetCanvasActive(topBarCanvas, true);
            SetCanvasActive(gameplayCanvas, true);
            SetCanvasActive(socialCanvas, true);
            SetCanvasActive(notificationsCanvas, true);
        }

        /// <summary>
        /// Aktiviert/deaktiviert das TargetingSystem.
        /// </summary>
        public void SetTargetingActive(bool active)
        {
            if (targetingSystem != null)
            {
                // This only toggles the component's enabled flag. If the TargetingSystem's
                // GameObject is inactive, setting it to true does not make it run.
                targetingSystem.enabled = active;
            }
        }

        /// <summary>
        /// Versteckt ALLE HUD-Canvases.
        /// </summary>
        public void HideAll()
        {
            SetCanvasActive(combatCanvas, false);
            SetCanvasActive(indicatorsCanvas, false);
            SetCanvasActive(topBarCanvas, false);
            SetCanvasActive(gameplayCanvas, false);
            SetCanvasActive(socialCanvas, false);
            SetCanvasActive(notificationsCanvas, false);
        }

        /// <summary>
        /// Zeigt eine Notification über das NotificationToast-System
        /// </summary>
        public void ShowNotification(string message, NotificationType type = NotificationType.Info, float duration = 3f)
        {
            if (notificationToast != null)
            {
                notificationToast.Show(message, type, duration);
            }
            else
            {
                Debug.LogWarning($"[PersistentUIManager] NotificationToast-Komponente nicht zugewiesen! Nachricht: {message}");
            }
        }

        /// <summary>
        /// Aktualisiert Health/Shield-Anzeige (falls Daten geändert wurden)
        /// </summary>
        public void RefreshHealthShield()
        {
            if (healthShieldBar != null)
            {
                healthShieldBar.ForceUpdate();
            }
        }

        /// <summary>
        /// Aktualisiert Player Info Panel (weil PlayerStats geändert wurden)
        /// </summary>
        public void RefreshPlayerInfo()
        {
            if (playerInfoPanel != null)
            {
                // Komponente deaktivieren/aktivieren, um die Anzeige neu aufzubauen
                playerInfoPanel.enabled = false;
                playerInfoPanel.enabled = true;
            }
        }

        /// <summary>
        /// Schaltet das Debug-Overlay um
        /// </summary>
        public void ToggleDebugOverlay()
        {
            if (debugCanvas != null)
            {
                // activeSelf is used rather than activeInHierarchy, so the toggle follows the
                // canvas's own flag even if a parent is inactive.
                bool newState = !debugCanvas.gameObject.activeSelf;
                debugCanvas.gameObject.SetActive(newState);
                Debug.Log($"[PersistentUIManager] Debug-Overlay: {(newState ? "AN" : "AUS")}");
            }
        }

        // ========== HELPER METHODS ==========

        /// <summary>
        /// Setzt Canvas-Aktivität sicher (mit Null-Check und Warnungen)
        /// </summary>
        private void SetCanvasActive(Canvas canvas, bool active)
        {
            if (canvas != null)
            {
                canvas.gameObject.SetActive(active);
            }
            else
            {
                // Passing a null canvas only logs a warning and never throws. A missing reference
                // therefore leaves that panel group in its previous state.
                Debug.LogWarning($"[PersistentUIManager] Canvas-Referenz ist null, kann nicht auf {active} setzen.");
            }
        }
    }
}
