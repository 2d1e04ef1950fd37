/*
 * A confirmation dialog shown before a faction choice. Show stores a callback and writes the
 * question for the given faction ID. The confirm button hides the panel and then runs the
 * callback, while the cancel button hides it and drops the callback. Instance is the most recently
 * awoken popup.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GarveVan.Tutorial
{
    /// <summary>
    /// Sicherheitsabfrage vor der (permanenten) Fraktionswahl.
    /// </summary>
    public class FactionConfirmPopup : MonoBehaviour
    {
        public static FactionConfirmPopup Instance { get; private set; }

        [SerializeField] private GameObject popupPanel;
        [SerializeField] private TMP_Text questionText;
        [SerializeField] private Button confirmButton;
        [SerializeField] private Button cancelButton;

        private Action _onConfirm;

        private void Awake()
        {
            Instance = this;
            confirmButton?.onClick.AddListener(Confirm);
            cancelButton?.onClick.AddListener(Hide);
            // Calling Hide in Awake starts the popup closed with no pending callback.
            Hide();
        }

        public void Show(int factionId, Action onConfirm)
        {
            _onConfirm = onConfirm;
            // Only IDs 1 to 3 have names. Any other ID still opens the dialog with "Unbekannt" and
            // keeps the callback.
            string factionName = factionId switch
            {
                1 => "Terranische Republik",
                2 => "Kollektiv der Leere",
                3 => "Freie Korsaren",
                _ => "Unbekannt"
            };
            if (questionText != null)
                questionText.text = $"Willst du dich wirklich der Fraktion {factionName} anschließen?\nDiese Entscheidung ist permanent.";
            if (popupPanel != null) popupPanel.SetActive(true);
        }

        private void Confirm()
        {
            // The callback is copied first because Hide clears _onConfirm. Running it after hiding
            // means a callback that opens the popup again keeps its new state.
            var onConfirm = _onConfirm;
            Hide();
            onConfirm?.Invoke();
        }

        private void Hide()
        {
            _onConfirm = null;
            if (popupPanel != null) popupPanel.SetActive(false);
        }
    }
}
