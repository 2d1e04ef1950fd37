using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using TMPro;
using GarveVan.Environment;
using GarveVan.Core;

namespace GarveVan.UI
{
    /// <summary>
    /// Dock-Button UI - Zeigt sich automatisch wenn Spieler in Docking-Zone ist.
    /// Im Style des bestehenden Legend-UI in SystemMapUI.
    /// </summary>
    public class DockButtonUI : MonoBehaviour
    {
        // ── Statischer Cooldown (überlebt Szenenwechsel) ──────────────────────

        private static float _lastUndockTime = -999f;

        // ── Singleton ─────────────────────────────────────────────────────────

        public static DockButtonUI Instance { get; private set; }

        /// <summary>
        /// Keeps one instance: a second copy destroys its own GameObject and returns before
        /// touching Instance, so the first copy stays registered.
        /// </summary>
        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Debug.LogWarning("[DockButtonUI] Duplikat erkannt - wird zerstört!");
                Destroy(gameObject);
                return;
            }
            Instance = this;
            
            // CanvasGroup holen/erstellen (für entkoppelte sichtbarkeit!)
            _panelGroup = dockPanel != null ? dockPanel.GetComponent<CanvasGroup>() : null;
            // A CanvasGroup is added when the panel has none, so visibility can be switched by
            // alpha without deactivating the panel; SetActive is used only when dockPanel is
            // missing a group and adding one failed.
            if (_panelGroup == null && dockPanel != null)
            {
                _panelGroup = dockPanel.AddComponent<CanvasGroup>();
                Debug.Log("[DockButtonUI] CanvasGroup wurde automatisch erstellt.");
            }
            
            // WICHTIG: Panel initial verstecken
            SetPanelVisible(false);
            Debug.Log("[DockButtonUI] Awake - Panel initial versteckt (CanvasGroup).");
        }
        
        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable keeps the static DockingZone events from
        /// calling into a disabled or destroyed instance.
        /// </summary>
        private void OnEnable()
        {
            DockingZone.OnPlayerEnterRange += HandleEnterRange;
            DockingZone.OnPlayerExitRange += HandleExitRange;
            
            // Sicherstellen dass Panel versteckt ist beim Aktivieren
            if (_panelGroup != null)
            {
                SetPanelVisible(false);
                Debug.Log("[DockButtonUI] OnEnable - Panel versteckt.");
            }
            
            Debug.Log("[DockButtonUI] OnEnable - Events subscribed.");
        }

        private void OnDisable()
        {
            DockingZone.OnPlayerEnterRange -= HandleEnterRange;
            DockingZone.OnPlayerExitRange -= HandleExitRange;
            Debug.Log("[DockButtonUI] OnDisable - Events unsubscribed.");
        }

        // ── Serialisierte Felder ─────────────────────────────────────────────

        [Header("UI-Referenzen")]
        [Tooltip("Panel das ein- und ausgeblendet wird")]
        [SerializeField] private GameObject dockPanel;

        [Tooltip("Der Andocken-Button")]
        [SerializeField] private Button dockButton;

        [Tooltip("Text: Stationsname")]
        [SerializeField] private TextMeshProUGUI stationLabel;

        [Tooltip("Text: Entfernung")]
        [SerializeField] private TextMeshProUGUI distanceLabel;

        [Tooltip("Text im Button (z.B. 'Andocken [F]')")]
        [SerializeField] private TextMeshProUGUI buttonLabel;

        [Header("Einstellungen")]
        [Tooltip("Tastatur-Shortcut zum Andocken")]
        [SerializeField] private Key dockKey = Key.F;

        [Header("Animation")]
        [Tooltip("Optional: Puls-Animation für Pfeil-Icon (wird automatisch gestartet/gestoppt)")]
        [SerializeField] private PulseAnimation arrowPulseAnimation;

        // ── Interner Zustand ──────────────────────────────────────────────────

        private DockingZone _nearbyZone;
        private Transform   _playerTrans;
        private CanvasGroup _panelGroup; // Für entkoppelte Sichtbarkeit vom Update-Flow

        // ── Undock-Cooldown ───────────────────────────────────────────────────────
        // Verhindert dass DockButton direkt nach Undock wieder erscheint (Spieler bleibt in Zone)

        private const float UndockCooldown = 15f; // Sekunden nach Undock

        // Statisch: überlebt UndockFlight→SpaceFlight Szenenwechsel
        // realtimeSinceStartup: läuft auch während Scene-Loading weiter (timeScale irrelevant)

        /// <summary>
        /// Startet den Undock-Cooldown. Statisch — überlebt Szenenwechsel.
        /// Aufrufen VOR dem Laden von SpaceFlight.
        /// </summary>
        public static void SetUndockCooldown()
        {
            // Stored in a static field with realtimeSinceStartup, so the stamp outlives the scene
            // load and is not affected by timeScale. The cooldown length is UndockCooldown (15 s),
            // whatever the log text says.
            _lastUndockTime = Time.realtimeSinceStartup;
            Debug.Log($"[DockButtonUI] Undock-Cooldown aktiviert (5s, realtimeSinceStartup={_lastUndockTime:F1})");
        }

        // ── Unity-Lifecycle ───────────────────────────────────────────────────

        private void Start()
        {
            Debug.Log("[DockButtonUI] Start wird ausgeführt...");
            
            // Panel initial verstecken (defensiv - Awake/OnEnable sollten bereits gelaufen sein)
            SetPanelVisible(false);
            
            // Undock-Cooldown prüfen BEVOR irgendetwas angezeigt wird
            // Statischer Timestamp überlebt Szenenwechsel auch nach Awake/OnEnable
            if (Time.realtimeSinceStartup - _lastUndockTime < UndockCooldown)
            {
                // Only logs the remaining time; the panel is hidden already, and HandleEnterRange
                // checks the cooldown again for each zone entry.
                float rem = UndockCooldown - (Time.realtimeSinceStartup - _lastUndockTime);
                Debug.Log($"[DockButtonUI] Scene geladen während Undock-Cooldown aktiv ({rem:F1}s verbleibend) - Panel bleibt versteckt.");
            }

            // UI-Referenzen prüfen
            if (dockPanel == null)
            {
                Debug.LogError("[DockButtonUI] ❌ dockPanel nicht zugewiesen!");
            }

            if (dockButton != null)
            {
                // The listener is added in Start, not OnEnable, so it is added once per instance;
                // re-enabling does not add it twice.
                dockButton.onClick.AddListener(OnDockButtonClicked);
            }
            else
            {
                Debug.LogError("[DockButtonUI] ❌ dockButton nicht zugewiesen!");
            }

            if (buttonLabel != null)
            {
                // Shows the enum name of dockKey, e.g. "Andocken  [F]" for Key.F.
                buttonLabel.text = $"Andocken  [{dockKey}]";
            }

            // Spieler finden für Entfernungsberechnung (über MouseSteering).
            MouseSteering mouseSteer = FindFirstObjectByType<MouseSteering>();
            // The player is taken to be whatever object carries MouseSteering; without one the
            // distance label is never updated, but docking still works.
            _playerTrans = mouseSteer != null ? mouseSteer.transform : null;
            if (_playerTrans == null)
            {
                Debug.LogWarning("[DockButtonUI] ⚠️ Spieler-Transform nicht gefunden - Entfernungsanzeige deaktiviert.");
            }
            else
            {
                Debug.Log($"[DockButtonUI] ✓ Spieler gefunden: {_playerTrans.name}");
            }
            
            // Panel explizit verstecken (Safety)
            HidePanel();
            Debug.Log("[DockButtonUI] ✅ Initialisiert und bereit. Panel initial versteckt.");
        }

        /// <summary>
        /// Both the key shortcut and the distance update need a zone in range; _nearbyZone is set
        /// by HandleEnterRange and cleared by HandleExitRange.
        /// </summary>
        private void Update()
        {
            // Nur aktiv wenn eine Zone in Reichweite ist
            if (_nearbyZone == null) return;

            // Tastatur-Shortcut: Andocken (z.B. F-Taste)
            if (Keyboard.current != null && Keyboard.current[dockKey].wasPressedThisFrame)
            {
                // The key triggers docking even while the panel is hidden by the spawn or undock
                // cooldown, because only _nearbyZone is checked here.
                OnDockButtonClicked();
            }

            // Entfernung aktualisieren (falls Label zugewiesen)
            if (distanceLabel != null && _playerTrans != null)
            {
                // Straight-line distance to the zone's transform, rounded to whole metres, e.g.
                // 123.6 gives "124 m".
                float dist = Vector3.Distance(_playerTrans.position, _nearbyZone.transform.position);
                distanceLabel.text = $"{dist:F0} m";
            }
        }

        // ── Zone-Events ───────────────────────────────────────────────────────

        private void HandleEnterRange(DockingZone zone)
        {
            // The zone is kept even when the panel stays hidden, so key docking and ExitRange
            // still apply to it. The panel is not shown again later unless the zone is entered
            // once more.
            _nearbyZone = zone;

            // Stationsname setzen
            if (stationLabel != null)
                stationLabel.text = zone.stationName;

            // WICHTIG: Nicht anzeigen wenn:
            // 1. Player gerade gespawnt wurde (< 2s)
            // 2. Undock-Cooldown aktiv ist (< 15s)
            
            if (Time.time - PlayerSpawner.LastSpawnTime < 2f)
            {
                // The spawn check uses Time.time, which is scene time scaled by timeScale, while
                // the undock check uses realtimeSinceStartup; the two clocks are not compared with
                // each other.
                Debug.Log($"[DockButtonUI] Player gerade gespawnt ({Time.time - PlayerSpawner.LastSpawnTime:F1}s ago) - Panel nicht anzeigen.");
                return;
            }
            
            if (Time.realtimeSinceStartup - _lastUndockTime < UndockCooldown)
            {
                Debug.Log($"[DockButtonUI] Undock-Cooldown aktiv ({UndockCooldown - (Time.realtimeSinceStartup - _lastUndockTime):F1}s verbleibend) - Panel nicht anzeigen.");
                return;
            }
            
            Debug.Log($"[DockButtonUI] Docking-Zone betreten: {zone.stationName} - zeige Button.");
            ShowPanel();
        }
        
        /// <summary>
        /// ExitRange carries no zone, so any exit clears the current zone, even when it comes from
        /// a zone other than the one stored.
        /// </summary>
        private void HandleExitRange()
        {
            Debug.Log("[DockButtonUI] Docking-Zone verlassen - verstecke Button.");
            _nearbyZone = null;
            HidePanel();
        }

        private void OnDockButtonClicked()
        {
            // Guards button clicks that arrive after leaving the zone.
            if (_nearbyZone == null) return;
            _nearbyZone.RequestDock();
        }

        // ── Sichtbarkeit ──────────────────────────────────────────────────────

        /// <summary>
        /// Zeigt das Panel über CanvasGroup (entkoppelt von GameObject.SetActive).
        /// </summary>
        private void ShowPanel()
        {
            Debug.Log("[DockButtonUI] 🔔 ShowPanel()");
            SetPanelVisible(true);
            
            // Pulse-Animation starten falls zugewiesen
            if (arrowPulseAnimation != null)
            {
                arrowPulseAnimation.StartPulse();
            }
        }

        /// <summary>
        /// Versteckt das Panel über CanvasGroup (entkoppelt von GameObject.SetActive).
        /// </summary>
        private void HidePanel()
        {
            Debug.Log("[DockButtonUI] 🔕 HidePanel()");
            SetPanelVisible(false);
            
            // Pulse-Animation stoppen falls zugewiesen
            if (arrowPulseAnimation != null)
            {
                arrowPulseAnimation.StopPulse();
            }
        }

        /// <summary>
        /// Setzt die Sichtbarkeit über CanvasGroup (alpha=0/1, interactable, raycast).
        /// Entkoppelt von GameObject.SetActive.
        /// </summary>
        private void SetPanelVisible(bool visible)
        {
            if (_panelGroup != null)
            {
                // alpha, interactable and blocksRaycasts are set together, so a hidden panel
                // cannot be clicked while the GameObject and this script stay active.
                _panelGroup.alpha = visible ? 1f : 0f;
                _panelGroup.interactable = visible;
                _panelGroup.blocksRaycasts = visible;
                Debug.Log($"[DockButtonUI] SetPanelVisible({visible}) - CanvasGroup alpha={_panelGroup.alpha}");
            }
            else if (dockPanel != null)
            {
                // Fallback: GameObject.SetActive (sollte nicht passieren)
                dockPanel.SetActive(visible);
                Debug.LogWarning($"[DockButtonUI] SetPanelVisible({visible}) - Fallback: SetActive (kein CanvasGroup!)");
            }
            else
            {
                Debug.LogError("[DockButtonUI] SetPanelVisible() - FEHLER: Kein dockPanel zugewiesen!");
            }
        }
    }
}
