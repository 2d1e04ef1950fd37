/*
 * Fades a splash canvas in when it starts. Other code can fade it out and change its tagline
 * through a static Instance, which is set to whichever splash ran Awake last. Both fades use one
 * time-based alpha interpolation.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace GarveVan.Boot
{
    public class BootSplash : MonoBehaviour
    {
        [Header("Referenzen")]
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private TMP_Text taglineText;

        [Header("Timing")]
        [SerializeField] private float fadeInDuration = 0.6f;
        [SerializeField] private float fadeOutDuration = 0.4f;

        private static BootSplash _instance;
        public static BootSplash Instance => _instance;

        private void Awake()
        {
            _instance = this;
            // Alpha starts at 0 in Awake so the splash is invisible until the fade-in in Start
            // raises it.
            canvasGroup.alpha = 0f;
        }

        private IEnumerator Start()
        {
            yield return FadeTo(1f, fadeInDuration);
        }

        public IEnumerator FadeOut()
        {
            yield return FadeTo(0f, fadeOutDuration);
        }

        public void SetTagline(string text)
        {
            // A missing text reference is silently ignored.
            if (taglineText != null)
                taglineText.text = text;
        }

        /// <summary>
        /// Interpolates from the current alpha, not from 0 or 1, so a fade started mid-way
        /// continues from where it is. Example: fading out over 0.4 seconds from alpha 1 gives
        /// about 0.5 after 0.2 seconds. Mathf.Lerp clamps the factor, so the last frame lands on
        /// the target.
        /// </summary>
        private IEnumerator FadeTo(float target, float duration)
        {
            float start = canvasGroup.alpha;
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                canvasGroup.alpha = Mathf.Lerp(start, target, elapsed / duration);
                yield return null;
            }
            // Needed for a duration of zero or less: the loop is then skipped and alpha jumps
            // straight to the target.
            canvasGroup.alpha = target;
        }
    }
}
