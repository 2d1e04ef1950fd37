/*
 * Runs the tutorial intro scene. Start fills GameSession with fixed tutorial ship values, shows
 * the tutorial canvas with the intro panel, locks input and frees the cursor. The next button
 * steps through _pages with a fade. Leaving the last page or pressing skip calls BeginMission,
 * which swaps to the main HUD, unlocks input and starts TutorialMission. Public methods on the
 * Instance show the faction panel (OnFactionSelectRequested) and hide it again (OnMissionComplete,
 * HideFactionSelect).
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using GarveVan.Core;

namespace GarveVan.Tutorial
{
    /// <summary>
    /// Verwaltet den Ablauf in der Tutorial.Intro-Szene.
    /// Zeigt das Story-Intro, steuert das Tutorial-Canvas,
    /// und übergibt an die TutorialMission-State-Machine.
    /// </summary>
    public class TutorialController : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so other scripts can reach it from their own Start onward.
        /// </summary>
        public static TutorialController Instance { get; private set; }

        // ────────────── Referenzen (im Inspector verbinden) ──────────────
        [Header("Canvas")]
        [Tooltip("Tutorial-Canvas (Intro, FactionSelect) – startet aktiv")]
        [SerializeField] private GameObject tutorialCanvas;
        [Tooltip("Haupt-HUD Canvas (Spiel-UI, Indikatoren) – startet deaktiviert")]
        [SerializeField] private GameObject mainCanvas;

        [Header("Intro UI")]
        [SerializeField] private GameObject introPanel;
        [SerializeField] private TMP_Text   storyText;
        [SerializeField] private TMP_Text   pageIndicator;
        [SerializeField] private Button     nextButton;
        [SerializeField] private Button     skipButton;
        [SerializeField] private CanvasGroup canvasGroup;

        [Header("Faction Select")]
        [SerializeField] private GameObject factionPanel;   // FactionPanel im Canvas

        [Header("Scene Systems")]
        [Tooltip("Gameplay State-Machine")]
        [SerializeField] private TutorialMission tutorialMission;

        // ────────────── Intro-Seiten ──────────────
        private readonly string[] _pages = new[]
        {
            "Das Jahr 2387.\n\nDie Erde ist still. Nicht durch Krieg — durch Schweigen.\nDie Signale hörten auf. Die Kolonien warteten. Niemand kam.",

            "Was blieb, waren drei Fraktionen:\nDie <color=#3A7FD4>Terranische Republik</color> — Hüter der alten Ordnung.\nDas <color=#C84B31>Kollektiv der Leere</color> — Maschinen, die sich selbst erschufen.\nDie <color=#2ECC71>Freien Korsaren</color> — alle anderen.",

            "Du bist ein Pilot ohne Erinnerung, ohne Aufträge.\nDein Schiff treibt in den Trümmern des Alpha-Sektors.\nDeine einzige Chance: Überleben.",

            "Lerne dein Schiff zu beherrschen.\nNur wer stark genug ist, wird eine Fraktion wählen dürfen.\n\nDein Abenteuer startet jetzt."
        };

        /// <summary>
        /// Index into _pages. OnNext increments it and hands over to BeginMission once it would
        /// move past the last page.
        /// </summary>
        private int _currentPage = 0;

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            // Minimale GameSession-Daten für Tutorial setzen
            var session = GameSession.Instance;
            if (session != null)
            {
                // These values overwrite whatever the session already held, so HP, energy, ship,
                // level and username during the tutorial come from here.
                session.CurrentHP = 1000f;
                session.MaxHP = 1000f;
                session.CurrentEnergy = 500f;
                session.MaxEnergy = 500f;
                session.CurrentShipName = "Tutorial Viper";
                session.CurrentShipClass = "Fighter Mk1";
                session.Level = 1;
                session.Username = "StarPilot";
                
                Debug.Log("[TutorialController] GameSession initialisiert mit Tutorial-Werten.");
            }
            
            // Tutorial-Canvas sichtbar, Haupt-HUD vorerst aus
            if (tutorialCanvas != null) tutorialCanvas.SetActive(true);
            if (mainCanvas     != null) mainCanvas.SetActive(false);

            // Faction anfangs verstecken – erscheint erst nach dem Intro-Ende
            if (factionPanel != null) factionPanel.SetActive(false);

            // Intro anzeigen
            if (introPanel != null) introPanel.SetActive(true);

            // Skip jumps straight to BeginMission without showing the remaining pages.
            nextButton.onClick.AddListener(OnNext);
            skipButton.onClick.AddListener(BeginMission);

            if (canvasGroup != null) canvasGroup.blocksRaycasts = true;

            // Tutorial-Mission-Referenz auflösen
            if (tutorialMission == null)
                tutorialMission = TutorialMission.Instance;
            
            // UpdatePage indexes _pages with _currentPage and builds the indicator from it, e.g.
            // "1 / 4", so the index must be set first.
            _currentPage = 0;
            UpdatePage();

            var skipText = skipButton?.GetComponentInChildren<TMP_Text>();
            if (skipText != null) skipText.text = "Überspringen ›";

            // Input sperren, Cursor freigeben
            GarveVan.Utility.InputLock.Instance?.Lock();
            // Input stays locked during the intro and is only unlocked in BeginMission.
            GarveVan.Utility.CursorController.Release();

            Debug.Log("[TutorialController] Scene initialisiert.");
        }

        // ────────────── Intro-Seiten-Navigation ──────────────

        private void OnNext()
        {
            // With 4 pages, the fourth press of next moves _currentPage to 4 and starts the
            // mission instead of showing a page.
            _currentPage++;
            if (_currentPage >= _pages.Length)
            {
                BeginMission();
                return;
            }
            UpdatePage();
        }

        private void UpdatePage()
        {
            StartCoroutine(FadeText(_pages[_currentPage]));

            if (pageIndicator != null)
                pageIndicator.text = $"{_currentPage + 1} / {_pages.Length}";

            var btnText = nextButton?.GetComponentInChildren<TMP_Text>();
            if (btnText != null)
                btnText.text = (_currentPage == _pages.Length - 1) ? "Los geht's ›" : "Weiter ›";
        }

        /// <summary>
        /// Fades the text out at 4 units per second (about 0.25 s), swaps in the new text, then
        /// fades in at 3 per second (about 0.33 s). The fade keeps the RGB values read at the start
        /// and changes only alpha.
        /// </summary>
        private IEnumerator FadeText(string text)
        {
            Color c = storyText.color;

            // Ausblenden
            float t = 1f;
            while (t >= 0f) { storyText.color = new Color(c.r, c.g, c.b, t); yield return null; t -= Time.deltaTime * 4f; }

            storyText.text = text;

            // Einblenden
            t = 0f;
            while (t <= 1f) { storyText.color = new Color(c.r, c.g, c.b, t); yield return null; t += Time.deltaTime * 3f; }
            // The loop's last write can be slightly below 1, so alpha is pinned to exactly 1 here.
            storyText.color = new Color(c.r, c.g, c.b, 1f);
        }

        // ────────────── Mission starten ──────────────

        private void BeginMission()
        {
            Debug.Log("[TutorialController] Intro abgeschlossen → Mission startet.");

            // Tutorial-Canvas ausblenden, Haupt-HUD aktivieren
            if (tutorialCanvas != null) tutorialCanvas.SetActive(false);
            if (mainCanvas     != null) mainCanvas.SetActive(true);

            // Intro-Panel deaktivieren
            if (introPanel != null) introPanel.SetActive(false);

            // Persistente UI explizit für Tutorial aktivieren
            GarveVan.UI.PersistentUIManager.Instance?.ShowTutorialHUD();

            // Input freigeben + Gameplay starten
            GarveVan.Utility.InputLock.Instance?.Unlock();
            // The mission reference is looked up again in case it was not yet available when Start
            // ran.
            if (tutorialMission == null) tutorialMission = TutorialMission.Instance;
            tutorialMission?.StartMission();
        }

        // ────────────── Faction-Flow ──────────────

        /// <summary>
        /// Zeigt die Fraktionswahl an und blendet das Gameplay-Canvas aus.
        /// </summary>
        public void OnFactionSelectRequested()
        {
            // Reverses BeginMission's canvas swap: the main HUD is hidden, and the tutorial canvas
            // comes back with the faction panel visible.
            Debug.Log("[TutorialController] FactionSelect wird angezeigt.");

            // Gameplay-Canvas verstecken
            if (mainCanvas != null) mainCanvas.SetActive(false);

            // Tutorial-Canvas (mit FactionPanel) wieder aktiv
            if (tutorialCanvas != null) tutorialCanvas.SetActive(true);
            if (factionPanel != null) factionPanel.SetActive(true);
        }

        /// <summary>
        /// Schließt das Tutorial ab und versteckt das FactionPanel.
        /// </summary>
        public void OnMissionComplete()
        {
            Debug.Log("[TutorialController] Tutorial abgeschlossen.");

            // Only hides the faction panel and leaves both canvases as they are, unlike
            // HideFactionSelect.
            if (factionPanel != null) factionPanel.SetActive(false);
        }

        /// <summary>Blendet alle Tutorial-UI aus und aktiviert das Haupt-HUD.</summary>
        public void HideFactionSelect()
        {
            // Switches from the faction selection back to gameplay by hiding the panel and
            // tutorial canvas and showing the main HUD.
            if (factionPanel != null) factionPanel.SetActive(false);
            if (tutorialCanvas != null) tutorialCanvas.SetActive(false);
            if (mainCanvas != null)     mainCanvas.SetActive(true);   // Hauptspiel-HUD wieder aktivieren
        }
    }
}
