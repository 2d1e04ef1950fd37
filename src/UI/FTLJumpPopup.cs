/*
 * A jump dialog. Show records the target sector and opens the panel. The jump button starts a
 * coroutine that waits chargeSeconds with IsJumping true, marks JumpCompleted, waits loadDelay,
 * then writes the target into GameSession.CurrentSectorKey and loads "Game" through SceneLoader.
 * IsJumping and JumpCompleted are public so other code can poll the jump's progress.
 */
using System.Collections;
using GarveVan.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GarveVan.UI
{
    /// <summary>
    /// FTL-Sprung-Dialog: zeigt den Ziel-Sektor; der Sprung-Button lädt den Antrieb, springt und
    /// lädt danach die Game-Szene mit dem Ziel als aktuellem Sektor.
    /// </summary>
    public class FTLJumpPopup : MonoBehaviour
    {
        public static FTLJumpPopup Instance { get; private set; }

        [SerializeField] private GameObject popupPanel;
        [SerializeField] private TMP_Text sectorLabel;
        [SerializeField] private Button jumpButton;

        [Header("Timing")]
        [Tooltip("Ladezeit des FTL-Antriebs")]
        [SerializeField] private float chargeSeconds = 3f;
        [Tooltip("Pause nach dem Sprung bis zum Szenenwechsel")]
        [SerializeField] private float loadDelay = 1.5f;

        private string _targetSector;

        public bool IsJumping { get; private set; }
        public bool JumpCompleted { get; private set; }

        private void Awake()
        {
            Instance = this;
            jumpButton?.onClick.AddListener(StartJump);
            if (popupPanel != null) popupPanel.SetActive(false);
        }

        public void Show(string sectorKey)
        {
            _targetSector = sectorKey;
            if (sectorLabel != null) sectorLabel.text = sectorKey;
            if (popupPanel != null) popupPanel.SetActive(true);
        }

        private void StartJump()
        {
            // Ignores clicks while charging, and also when Show has not provided a target.
            if (IsJumping || string.IsNullOrEmpty(_targetSector)) return;
            StartCoroutine(Jump());
        }

        private IEnumerator Jump()
        {
            IsJumping = true;
            Debug.Log($"[FTLJumpPopup] FTL-Antrieb lädt – Ziel: {_targetSector}");
            // WaitForSeconds runs on scaled time, so a time scale of 0 pauses the charge.
            yield return new WaitForSeconds(chargeSeconds);

            IsJumping = false;
            JumpCompleted = true;
            Debug.Log("[FTLJumpPopup] Sprung abgeschlossen.");
            yield return new WaitForSeconds(loadDelay);

            // The sector is set before the load so the Game scene picks up the new sector. The
            // setter also mirrors it to PlayerPrefs.
            if (GameSession.Instance != null) GameSession.Instance.CurrentSectorKey = _targetSector;
            // With the defaults, the load starts about 4.5 s after the click: 3 s of charge plus
            // 1.5 s of delay.
            SceneLoader.Load("Game");
        }
    }
}
