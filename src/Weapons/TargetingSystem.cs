using UnityEngine;

namespace GarveVan.Weapons
{
    /// <summary>
    /// Zielerfassung des Spielers. Der PersistentUIManager schaltet sie je nach Szene und State
    /// ein oder aus.
    /// </summary>
    public class TargetingSystem : MonoBehaviour
    {
        public static TargetingSystem Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }
    }
}
