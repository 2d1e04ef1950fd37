/*
 * Shows a message on a panel and hides it after the given seconds; the notification type only goes
 * to the log, and each new message restarts the countdown.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace GarveVan.UI
{
    /// <summary>
    /// Kurze Toast-Benachrichtigung: zeigt eine Nachricht und blendet sie nach der Dauer aus.
    /// </summary>
    public class NotificationToast : MonoBehaviour
    {
        [SerializeField] private GameObject toastPanel;
        [SerializeField] private TMP_Text messageText;

        private Coroutine _hideRoutine;

        public void Show(string message, NotificationType type, float duration)
        {
            Debug.Log($"[NotificationToast] {type}: {message}");
            if (messageText != null) messageText.text = message;
            if (toastPanel != null) toastPanel.SetActive(true);

            // Stopping the pending hide keeps an earlier, shorter timer from hiding this newer
            // message early.
            if (_hideRoutine != null) StopCoroutine(_hideRoutine);
            _hideRoutine = StartCoroutine(HideAfter(duration));
        }

        private IEnumerator HideAfter(float duration)
        {
            yield return new WaitForSeconds(duration);
            if (toastPanel != null) toastPanel.SetActive(false);
            // Cleared once the panel is hidden, so no finished routine is kept.
            _hideRoutine = null;
        }
    }
}
