using UnityEngine;

namespace GarveVan.Environment
{
    /// <summary>
    /// Setzt die eigene Position in LateUpdate auf die Position des Ziels.
    /// </summary>
    public class FollowPosition : MonoBehaviour
    {
        [SerializeField] private Transform target;

        /// <summary>
        /// LateUpdate runs after every Update, so the target has finished moving for this frame
        /// before its position is copied.
        /// </summary>
        private void LateUpdate()
        {
            // With no target assigned the object simply stays where it is, and no error is logged.
            if (target == null)
            {
                return;
            }
            transform.position = target.position;
        }
    }
}
