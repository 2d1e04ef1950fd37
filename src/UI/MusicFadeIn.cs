/*
 * Plays the attached AudioSource once at Start, beginning at volume 0, and a coroutine raises the
 * volume each frame until it reaches targetVolume after fadeInDuration seconds.
 */
using UnityEngine;
using System.Collections;

namespace GarveVan.UI
{
    /// <summary>
    /// Fadet Musik-AudioSource sanft ein beim Start.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class MusicFadeIn : MonoBehaviour
    {
        [Tooltip("Dauer des Fade-ins in Sekunden")]
        public float fadeInDuration = 2f;
        
        [Tooltip("Ziellautstärke (0-1)")]
        [Range(0f, 1f)]
        public float targetVolume = 0.6f;
        
        private AudioSource _audio;
        
        void Start()
        {
            _audio = GetComponent<AudioSource>();
            
            // Starte bei 0 Volume
            _audio.volume = 0f;
            
            // Starte Musik
            _audio.Play();
            
            // Fade-in Coroutine starten
            StartCoroutine(FadeIn());
        }
        
        IEnumerator FadeIn()
        {
            float elapsed = 0f;
            
            while (elapsed < fadeInDuration)
            {
                // Time.deltaTime follows Time.timeScale, so the fade stalls while timeScale is 0.
                elapsed += Time.deltaTime;
                // Lerp clamps its factor, so an overshoot on the last frame (elapsed 2.03 of 2 s)
                // still gives exactly targetVolume.
                _audio.volume = Mathf.Lerp(0f, targetVolume, elapsed / fadeInDuration);
                yield return null;
            }
            
            // Also covers a fadeInDuration of 0 or less, where the loop never runs and the volume
            // jumps straight to the target.
            _audio.volume = targetVolume;
        }
    }
}
