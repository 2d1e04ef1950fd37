using UnityEngine;

namespace GarveVan.Environment
{
    /// <summary>
    /// Setzt die Position des Hintergrunds in LateUpdate auf die Position des Kamera-Rigs.
    /// </summary>
    public class BackgroundFollow : MonoBehaviour
    {
        [SerializeField] private Transform cameraRig;
        /// <summary>
        /// LateUpdate runs after the camera rig has moved in Update, so the background does not lag
        /// one frame behind the rig.
        /// </summary>
        private void LateUpdate()
        {
            if (cameraRig == null)
            {
                return;
            }
            // Only the position is copied; rotation and scale of the background stay as they are.
            transform.position = cameraRig.position;
        }
    }
}
