/*
 * Opens and closes a map panel and wires each listed sector button to show the FTL jump popup for
 * its sector key; the panel starts hidden after Awake.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GarveVan.UI
{
    /// <summary>
    /// Sternenkarte (M-Taste): öffnet und schließt das Karten-Panel; ein Sektor-Button öffnet den
    /// FTL-Sprung-Dialog für seinen Sektor.
    /// </summary>
    public class MapController : MonoBehaviour
    {
        public static MapController Instance { get; private set; }

        [SerializeField] private GameObject mapPanel;
        [SerializeField] private SectorButton[] sectorButtons = Array.Empty<SectorButton>();

        [Serializable]
        public class SectorButton
        {
            public string sectorKey = "";
            public Button button;
        }

        /// <summary>
        /// False when no panel is assigned.
        /// </summary>
        public bool IsOpen => mapPanel != null && mapPanel.activeSelf;

        private void Awake()
        {
            Instance = this;
            foreach (var entry in sectorButtons)
            {
                // Read once here, so the listener keeps the key as it was at Awake.
                string key = entry.sectorKey;
                // The popup is looked up on each click; with none, the click does nothing.
                entry.button?.onClick.AddListener(() => FTLJumpPopup.Instance?.Show(key));
            }
            Close();
        }

        public void Open()
        {
            if (mapPanel != null) mapPanel.SetActive(true);
            Debug.Log("[MapController] Karte geöffnet.");
        }

        public void Close()
        {
            if (mapPanel != null) mapPanel.SetActive(false);
        }
    }
}
