/*
 * Runs an endless DOTween scale pulse, and optionally an alpha pulse, on a UI element. Awake
 * stores the element's starting localScale, and every scale value is a multiple of it. OnEnable
 * starts the pulse when playOnEnable is set, and OnDisable stops it. StartPulse first calls
 * StopPulse, so repeated calls replace the running tweens instead of adding to them. StopPulse
 * puts back the stored scale and an alpha of 1.
 */
using UnityEngine;
using DG.Tweening;

namespace GarveVan.UI
{
    /// <summary>
    /// Pulsierende Scale-Animation für UI-Elemente.
    /// Nutzt DOTween für smooth Scaling-Effect.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class PulseAnimation : MonoBehaviour
    {
        // ── Inspector ───────────────────────────────────────────────────────────

        [Header("Scale Animation")]
        [Tooltip("Puls aktivieren")]
        public bool enablePulse = true;
        
        [Tooltip("Min Scale (0.8 = 80% der Originalgröße)")]
        [Range(0.5f, 1f)]
        public float minScale = 0.85f;
        
        [Tooltip("Max Scale (1.2 = 120% der Originalgröße)")]
        [Range(1f, 2f)]
        public float maxScale = 1.15f;
        
        [Tooltip("Dauer eines Puls-Zyklus (hin und zurück)")]
        public float pulseDuration = 1f;
        
        [Tooltip("Easing-Kurve für smoothe Animation")]
        public Ease easeType = Ease.InOutSine;
        
        [Header("Alpha Animation (Optional)")]
        [Tooltip("Zusätzlich Transparenz animieren")]
        public bool enableAlphaPulse = false;
        
        [Tooltip("Min Alpha (0.5 = 50% Transparenz)")]
        [Range(0f, 1f)]
        public float minAlpha = 0.7f;
        
        [Tooltip("Max Alpha (1.0 = voll sichtbar)")]
        [Range(0f, 1f)]
        public float maxAlpha = 1f;
        
        [Header("Settings")]
        [Tooltip("Animation beim Start/OnEnable abspielen")]
        public bool playOnEnable = true;
        
        // ── Cached ──────────────────────────────────────────────────────────────
        
        private RectTransform _rectTransform;
        /// <summary>
        /// Set only in Awake and only if enableAlphaPulse is true then; turning the flag on later
        /// leaves this null, so no alpha tween starts.
        /// </summary>
        private CanvasGroup _canvasGroup;
        private Vector3 _originalScale;
        private Tweener _scaleTween;
        private Tweener _alphaTween;
        
        // ── Lifecycle ───────────────────────────────────────────────────────────
        
        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            // Read once, so scale changes made after Awake are overwritten by the next StopPulse.
            _originalScale = _rectTransform.localScale;
            
            // CanvasGroup nur holen wenn Alpha-Pulse aktiv
            if (enableAlphaPulse)
            {
                _canvasGroup = GetComponent<CanvasGroup>();
                if (_canvasGroup == null)
                {
                    _canvasGroup = gameObject.AddComponent<CanvasGroup>();
                }
            }
        }
        
        private void OnEnable()
        {
            if (playOnEnable)
            {
                // On first activation Awake has already run, so the cached transform and scale are
                // ready here.
                StartPulse();
            }
        }
        
        private void OnDisable()
        {
            StopPulse();
        }
        
        private void OnDestroy()
        {
            _scaleTween?.Kill();
            _alphaTween?.Kill();
        }
        
        // ── Public API ──────────────────────────────────────────────────────────

        /// <summary>Startet die Puls-Animation.</summary>
        public void StartPulse()
        {
            // With enablePulse false this returns before StopPulse, so any tweens already running
            // keep going.
            if (!enablePulse) return;
            
            // Erst stoppen falls noch aktiv
            StopPulse();
            
            // Scale-Animation (von minScale bis maxScale)
            _rectTransform.localScale = _originalScale * minScale;
            // Each leg lasts pulseDuration / 2 and Yoyo reverses it forever: with pulseDuration 1
            // and scale 1 it grows from 0.85 to 1.15 in 0.5 s, then shrinks back in 0.5 s.
            _scaleTween = _rectTransform
                .DOScale(_originalScale * maxScale, pulseDuration / 2f)
                .SetEase(easeType)
                .SetLoops(-1, LoopType.Yoyo); // Infinite loops, zurück-animieren
            
            // Alpha-Animation (optional)
            if (enableAlphaPulse && _canvasGroup != null)
            {
                // DOFade starts from the current alpha, which StopPulse has just set to 1, and
                // swings down to minAlpha and back.
                _alphaTween = _canvasGroup
                    .DOFade(minAlpha, pulseDuration / 2f)
                    .SetEase(easeType)
                    .SetLoops(-1, LoopType.Yoyo);
            }
        }
        
        /// <summary>Stoppt die Puls-Animation und setzt auf Original-Größe zurück.</summary>
        public void StopPulse()
        {
            if (_scaleTween != null)
            {
                _scaleTween.Kill();
            }

            if (_alphaTween != null)
            {
                _alphaTween.Kill();
            }
            
            // Zurück zum Original
            if (_rectTransform != null)
            {
                // Without this reset a killed tween would leave the element frozen at whatever
                // mid-pulse scale it had reached.
                _rectTransform.localScale = _originalScale;
            }
            
            if (_canvasGroup != null)
            {
                _canvasGroup.alpha = 1f;
            }
        }
        
        /// <summary>Pausiert die Animation (kann mit ResumePulse() fortgesetzt werden).</summary>
        public void PausePulse()
        {
            // Pausing keeps each tween's position, so ResumePulse carries on from the same scale;
            // with no pulse started, both calls do nothing.
            _scaleTween?.Pause();
            _alphaTween?.Pause();
        }
        
        /// <summary>Setzt pausierte Animation fort.</summary>
        public void ResumePulse()
        {
            _scaleTween?.Play();
            _alphaTween?.Play();
        }
    }
}
