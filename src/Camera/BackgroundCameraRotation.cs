using UnityEngine;

namespace GarveVan.Camera
{
    /// <summary>
    /// Lässt einen Hintergrund-Layer (Sterne, Nebula-Sprite, Skybox-Quad) sanft
    /// mit der Hauptkamera-Rotation mitdrehen – für Parallax-Effekte.
    ///
    /// Setup: Script auf ein GameObject legen das ein Hintergrund-Layer ist.
    /// </summary>
    public class BackgroundCameraRotation : MonoBehaviour
    {
        [Header("Ziel")]
        [Tooltip("Main-Kamera (oder Schiff-Transform)")]
        [SerializeField] private Transform target;

        [Header("Parallax")]
        [Tooltip("0 = keine Rotation, 1 = volle Rotation (kein Parallax)")]
        [Range(0f, 1f)]
        [SerializeField] private float parallaxStrength = 0.3f;

        [Tooltip("Übergangs-Geschwindigkeit")]
        [SerializeField] private float smoothing = 2f;

        private void Start()
        {
            // The camera is looked up only once. If no main camera exists at Start, the layer
            // never turns.
            if (target == null)
                target = UnityEngine.Camera.main?.transform;
        }

        /// <summary>
        /// This runs in LateUpdate so it reads the camera rotation after this frame's movement.
        /// </summary>
        private void LateUpdate()
        {
            if (target == null) return;

            // Nur Y-Achse (Kurs) mitnehmen – Pitch/Roll wirken zu unruhig
            float targetY = target.eulerAngles.y;
            float currentY = transform.eulerAngles.y;

            // This scales the heading toward 0. With a strength of 0.3, a camera at 100° gives a
            // target of 30°. LerpAngle takes the short way across 0/360.
            float desired = Mathf.LerpAngle(0f, targetY, parallaxStrength);
            // The blend factor is smoothing times the frame time, not clamped exactly. At a 0.5 s
            // frame with smoothing 2 it reaches 1 and snaps to the target.
            float blended = Mathf.LerpAngle(currentY, desired, smoothing * Time.deltaTime);

            transform.rotation = Quaternion.Euler(0f, blended, 0f);
        }
    }
}
