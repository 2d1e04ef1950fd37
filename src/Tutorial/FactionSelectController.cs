/*
 * Lets the player pick one of three factions from cards and then commits the choice. Card clicks
 * go to SelectFaction, which stores the id and highlights that card. Confirmation comes from the
 * optional confirm button or, when none is assigned, from a second click on the same card; both
 * paths lead to OnConfirm. OnConfirm shows FactionConfirmPopup when one exists and otherwise
 * starts DoSetFaction directly. DoSetFaction blocks input, writes the faction to GameSession
 * either locally (no token) or after a successful backend call, and then loads the Game scene.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using GarveVan.Core;
using GarveVan.Auth;
using GarveVan.UI;

namespace GarveVan.Tutorial
{
    /// <summary>
    /// Steuert die Fraktionswahl. Spieler klickt auf eine Fraktion → Bestätigung → Backend → Spiel starten.
    /// </summary>
    public class FactionSelectController : MonoBehaviour
    {
        // ─────────────────────────────────────────────────────
        // Fraktions-Daten
        // ─────────────────────────────────────────────────────
        static readonly string[] Names = {
            "",
            "Terranische Republik",
            "Kollektiv der Leere",
            "Freie Korsaren",
        };
        /// <summary>
        /// Descriptions and Bonuses use the same layout as Names: faction ids 1 to 3 index straight
        /// into the arrays, and slot 0 stays empty to match _selectedFaction's 0, which means
        /// "nothing chosen".
        /// </summary>
        static readonly string[] Descriptions = {
            "",
            "Die letzte menschliche Zivilisation. Meister der Verteidigung und des Handels. Ihr Heimatsektor: Alpha Prime.",
            "Maschinenwesen aus den Tiefen des Weltraums. Überlegene Kampftechnologie. Ihr Heimatsektor: Void Nexus.",
            "Unabhängige Piraten und Händler. Meister der Tarnung und des Überfalls. Ihr Heimatsektor: Corsair Haven.",
        };
        static readonly string[] Bonuses = {
            "",
            "+ 15% Handelserträge\n+ Verbesserte Schilde\nStartschiff: Terran Scout",
            "+ 20% Kampfschaden\n+ KI-Drohnen-Unterstützung\nStartschiff: Void Drone",
            "+ 25% Tarnung\n+ Schnellere Überladungen\nStartschiff: Corsair Raider",
        };

        /// <summary>
        /// Start binds each card's button to a fixed faction id (terran 1, void 2, corsair 3). If a
        /// card or its button is missing, Start only logs a warning, and that faction cannot be
        /// selected.
        /// </summary>
        [Header("Fraktions-Cards")]
        [SerializeField] private FactionCard terranCard;
        [SerializeField] private FactionCard voidCard;
        [SerializeField] private FactionCard corsairCard;

        /// <summary>
        /// SetCardHighlight applies these colours to each card's highlightImage. The default normal
        /// alpha of 0.3 dims unselected cards, and the selected colour is more opaque at 0.8.
        /// </summary>
        [Header("Visuelle Einstellungen")]
        [SerializeField] private Color normalColor = new Color(1f, 1f, 1f, 0.3f);
        [SerializeField] private Color selectedColor = new Color(0.23f, 0.5f, 0.82f, 0.8f);

        /// <summary>
        /// When confirmButton is null, the player confirms by clicking the already selected card a
        /// second time (see SelectFaction).
        /// </summary>
        [Header("Bestätigung (Optional)")]
        [Tooltip("Optional: Separater Bestätigung-Button. Wenn nicht zugewiesen, bestätigt ein Klick auf die Card direkt.")]
        [SerializeField] private Button confirmButton;
        [SerializeField] private TMP_Text confirmLabel;   // Button-Text (z.B. „Mit Terranische Republik starten“)

        [Header("Feedback")]
        [SerializeField] private TMP_Text feedbackLabel;

        // Blockierung während Backend-Call
        [SerializeField] private CanvasGroup canvasGroup;

        // ─────────────────────────────────────────────────────
        // Zustand
        // ─────────────────────────────────────────────────────
        private int  _selectedFaction = 0;
        /// <summary>
        /// Stays true from the start of DoSetFaction until the scene changes; only a failed backend
        /// call clears it, so the player can choose again.
        /// </summary>
        private bool _busy            = false;
        private FactionCard _currentSelectedCard;

        // ─────────────────────────────────────────────────────
        // Lifecycle
        // ─────────────────────────────────────────────────────

        void OnEnable()
        {
            // Cursor freigeben
            Cursor.lockState = CursorLockMode.None;
            // Frees and shows the cursor each time the component is enabled, so the cards can be
            // clicked whatever cursor state earlier code left behind.
            Cursor.visible   = true;
        }

        void Start()
        {
            Debug.Log("[FactionSelect] Start() - Button Setup");
            
            // CARD BUTTONS (PRIMÄR)
            if (terranCard?.cardButton != null)
            {
                // Each lambda captures a fixed faction id. DoSetFaction sends this id to the
                // backend and uses it to choose the spawn sector, so the ids must stay 1, 2 and 3
                // as listed.
                terranCard.cardButton.onClick.AddListener(() => {
                    SelectFaction(1, terranCard);
                });
                Debug.Log("[FactionSelect] Terran Button registriert (ID=1)");
            }
            else
            {
                Debug.LogWarning("[FactionSelect] Terran Card oder Button fehlt!");
            }
            
            if (voidCard?.cardButton != null)
            {
                voidCard.cardButton.onClick.AddListener(() => {
                    SelectFaction(2, voidCard);
                });
                Debug.Log("[FactionSelect] Void Button registriert (ID=2)");
            }
            else
            {
                Debug.LogWarning("[FactionSelect] Void Card oder Button fehlt!");
            }
            
            if (corsairCard?.cardButton != null)
            {
                corsairCard.cardButton.onClick.AddListener(() => {
                    SelectFaction(3, corsairCard);
                });
                Debug.Log("[FactionSelect] Corsair Button registriert (ID=3)");
            }
            else
            {
                Debug.LogWarning("[FactionSelect] Corsair Card oder Button fehlt!");
            }

            // CONFIRM BUTTON (SEKUNDÄR - OPTIONAL)
            if (confirmButton != null)
            {
                confirmButton.onClick.AddListener(OnConfirm);
                // The button stays disabled until SelectFaction stores a faction, so the player
                // cannot press it while _selectedFaction is still 0.
                confirmButton.interactable = false;
            }

            // Texte initialisieren
            InitializeCard(terranCard, 1);
            // Card texts come from the static arrays using the same ids as the click handlers, so
            // each card's text matches the id its click sends.
            InitializeCard(voidCard, 2);
            InitializeCard(corsairCard, 3);
            
            // Highlights zurücksetzen
            ResetAllHighlights();
            SetFeedback("", false);
        }
        
        /// <summary>
        /// A null card, or any null text field on a card, is skipped on its own, so a card may
        /// leave out some of its labels. factionId has to be a valid array index (0 to 3),
        /// otherwise the lookup throws.
        /// </summary>
        private void InitializeCard(FactionCard card, int factionId)
        {
            if (card == null) return;
            
            if (card.nameText != null)
                card.nameText.text = Names[factionId];
            
            if (card.descriptionText != null)
                card.descriptionText.text = Descriptions[factionId];
            
            if (card.bonusText != null)
                card.bonusText.text = Bonuses[factionId];
        }
        
        /// <summary>
        /// Handles clicks in two steps: the first click on a card selects and highlights it, and a
        /// second click on the same card confirms, but only when there is no confirmButton. With a
        /// confirm button, repeated clicks just reselect and refresh the label. Example with no
        /// button: click Void (id 2), so _selectedFaction becomes 2 and the card is highlighted;
        /// click Void again and OnConfirm runs.
        /// </summary>
        void SelectFaction(int id, FactionCard selectedCard)
        {
            Debug.Log($"[FactionSelect] Card geklickt: Faction {id} ({Names[id]})");
            
            // Ignores clicks while a save is running and after a successful save, because _busy
            // stays set until the scene switches.
            if (_busy) return;
            
            // Wenn bereits ausgewählt: Bestätigung direkt
            if (_selectedFaction == id && confirmButton == null)
            {
                // Optional Button existiert nicht, bestätige direkt
                OnConfirm();
                return;
            }
            
            // Neue Auswahl
            _selectedFaction = id;
            _currentSelectedCard = selectedCard;
            
            // UI aktualisieren
            ResetAllHighlights();
            // All three cards are reset before one is highlighted, so exactly one card shows
            // selectedColor.
            HighlightCard(selectedCard);
            
            // Optional Button (falls noetig)
            if (confirmButton != null)
            {
                confirmButton.interactable = true;
                if (confirmLabel != null)
                    confirmLabel.text = "Mit " + Names[id] + " starten";
            }

            // Clears leftover error text from a failed save as soon as the player picks again.
            SetFeedback("", false);
        }

        void ResetAllHighlights()
        {
            SetCardHighlight(terranCard, false);
            SetCardHighlight(voidCard, false);
            SetCardHighlight(corsairCard, false);
        }

        void HighlightCard(FactionCard card)
        {
            SetCardHighlight(card, true);
        }

        /// <summary>
        /// A null card, or a card without a highlightImage, is left unchanged.
        /// </summary>
        void SetCardHighlight(FactionCard card, bool highlighted)
        {
            if (card?.highlightImage != null)
            {
                card.highlightImage.color = highlighted ? selectedColor : normalColor;
            }
        }
        
        /// <summary>
        /// Returns without doing anything while busy or before any faction is chosen (id 0). The
        /// popup callback reads the _selectedFaction field when it runs, not when Show is called.
        /// </summary>
        void OnConfirm()
        {
            Debug.Log($"[FactionSelect] OnConfirm() - Faction: {_selectedFaction}");
            
            if (_busy || _selectedFaction == 0) return;

            // Bestätigungs-Popup anzeigen (falls vorhanden)
            if (FactionConfirmPopup.Instance != null)
            {
                FactionConfirmPopup.Instance.Show(_selectedFaction, () =>
                {
                    StartCoroutine(DoSetFaction(_selectedFaction));
                });
            }
            else
            {
                // Kein Popup in der Scene - direkt starten
                Debug.LogWarning("[FactionSelect] FactionConfirmPopup.Instance nicht gefunden - direkte Bestätigung.");
                StartCoroutine(DoSetFaction(_selectedFaction));
            }
        }

        /// <summary>
        /// The path depends on the session token. With an empty or missing token (including no
        /// GameSession), the faction is stored only locally and the spawn sector is mapped from the
        /// id. With a token, AuthManager.SetFactionAsync sends the faction to the backend and the
        /// home sector comes from its response. Both paths end with a welcome message, a 1.5 s
        /// pause and loading the Game scene.
        /// </summary>
        IEnumerator DoSetFaction(int factionId)
        {
            Debug.Log($"[FactionSelect] DoSetFaction() gestartet für Faction {factionId} ({(factionId < Names.Length ? Names[factionId] : "?")}) – DB-ID korrekt (1=Terran,2=Void,3=Korsaren)");
            
            // Sets _busy and disables the canvas group before any waiting, so neither the cards
            // nor the confirm button can start a second save while this one runs.
            SetBusy(true);
            SetFeedback("Fraktion wird gespeichert…", false);

            // The null-conditional and ?? turn a missing GameSession or a null token into an empty
            // string, which selects the local path below.
            string token = GameSession.Instance?.Token ?? "";
            Debug.Log($"[FactionSelect] Token vorhanden: {!string.IsNullOrEmpty(token)}");
            
            // Im Tutorial-Modus (kein Token): Faction lokal speichern und direkt starten
            if (string.IsNullOrEmpty(token))
            {
                Debug.Log("[FactionSelect] Tutorial-Modus: Faction nur lokal gespeichert");
                if (GameSession.Instance != null)
                {
                    GameSession.Instance.FactionId    = factionId;
                    // Below, the id is mapped to a spawn sector: 1 gives alpha-prime, 2
                    // void-nexus, 3 corsair-haven, and any other id falls back to alpha-prime.
                    GameSession.Instance.IsNewPlayer  = false;
                    // Startsektor nach Fraktion setzen
                    GameSession.Instance.SpawnSectorId = factionId switch {
                        1 => "alpha-prime",
                        2 => "void-nexus",
                        3 => "corsair-haven",
                        _ => "alpha-prime"
                    };
                }
                
                SetFeedback("Willkommen bei den " + Names[factionId] + "!", false);
                // WaitForSeconds uses scaled time, so this pause stretches when Time.timeScale is
                // lowered and never ends while it is 0.
                yield return new WaitForSeconds(1.5f);

                // Direkt zur Game-Scene wechseln (Player info ist bereits im GameSession)
                SceneLoader.Load("Game");
            }
            else
            {
                // Echter Login-Flow: API-Call machen
                var task = AuthManager.SetFactionAsync(token, factionId);
                
                // Polls the Task once per frame instead of awaiting it, so the rest of the
                // coroutine stays on Unity's main thread. IsCompleted is also true when the task
                // has faulted.
                yield return new WaitUntil(() => task.IsCompleted);

                // IsFaulted is checked first, so task.Result is only read on a task that did not
                // fault. A completed call that reports Success false is handled the same way as an
                // exception.
                if (task.IsFaulted || !task.Result.Success)
                {
                    // Only unlocked after an error, so the player can pick and confirm again;
                    // after success it stays locked until the scene switches.
                    SetBusy(false);
                    // GetBaseException unwraps the AggregateException of a faulted Task to reach
                    // the inner message. Only the log receives it; the player sees a generic text.
                    string err = task.IsFaulted ? task.Exception?.GetBaseException().Message : task.Result.Error;
                    Debug.LogError("[FactionSelect] Fehler: " + err);
                    SetFeedback("Fehler beim Speichern. Nochmal versuchen.", true);
                    yield break;
                }

                Debug.Log("[FactionSelect] Erfolgreich! Heimatsektor: " + task.Result.HomeSector);

                // GameSession aktualisieren
                if (GameSession.Instance != null)
                {
                    GameSession.Instance.FactionId     = factionId;
                    // Unlike the local path, the spawn sector here comes from the backend's
                    // HomeSector, not from the id mapping.
                    GameSession.Instance.SpawnSectorId = task.Result.HomeSector;
                    GameSession.Instance.IsNewPlayer   = false;
                }

                // Feedback, dann direkt zur Game-Scene wechseln
                SetFeedback("Willkommen bei den " + Names[factionId] + "!", false);
                yield return new WaitForSeconds(1.5f);

                // Direkt zur Game-Scene wechseln
                SceneLoader.Load("Game");
            }
        }

        // ─────────────────────────────────────────────────────
        // UI Helpers
        // ─────────────────────────────────────────────────────

        void SetFeedback(string msg, bool isError)
        {
            // Without a feedbackLabel, every message, including errors, is dropped.
            if (feedbackLabel == null) return;
            feedbackLabel.text  = msg;
            // Errors show in light red and all other messages in light green.
            feedbackLabel.color = isError
                ? new Color(1f, 0.35f, 0.35f)
                : new Color(0.4f, 1f, 0.5f);
        }

        /// <summary>
        /// Keeps the _busy flag and the canvas group's interactable state in step. The flag alone
        /// already blocks the card and confirm handlers when no canvasGroup is assigned.
        /// </summary>
        void SetBusy(bool busy)
        {
            _busy = busy;
            if (canvasGroup != null) canvasGroup.interactable = !busy;
        }
    }
}
