/*
 * Moves a tutorial drone in a circle around its starting point while it spins about its up axis,
 * and reacts to its Health component's death event. On death it spawns an optional explosion,
 * reports itself to TutorialMission.Instance and destroys its own GameObject. The death handler is
 * removed in OnDestroy.
 */
using UnityEngine;
using GarveVan.Weapons;

namespace GarveVan.Tutorial
{
    /// <summary>
    /// Kampf-Drohne für das Tutorial mit einfacher Sinus-Flugbahn.
    /// Beim Tod wird OnDroneDestroyed im TutorialMission aufgerufen.
    /// </summary>
    [RequireComponent(typeof(Health))]
    public class TutorialDrone : MonoBehaviour
    {
        [Header("Bewegung")]
        [SerializeField] private float hoverSpeed = 2f;
        [SerializeField] private float hoverRadius = 10f;
        [SerializeField] private float rotationSpeed = 30f;

        [Header("VFX (Optional)")]
        [SerializeField] private ParticleSystem thrusterFX;
        [SerializeField] private GameObject explosionPrefab;

        private Vector3 _startPosition;
        private float _hoverTime = 0f;
        private Health _health;

        private void Awake()
        {
            _health = GetComponent<Health>();
            if (_health != null)
            {
                // Subscribing in Awake means a death that happens before Start still reaches
                // OnDeath.
                _health.OnDeath += OnDeath;
            }
        }

        private void Start()
        {
            _startPosition = transform.position;
            // A random starting phase keeps several drones that start together from moving in
            // step.
            _hoverTime = Random.Range(0f, Mathf.PI * 2f);

            // Thruster-Partikel starten
            if (thrusterFX != null && !thrusterFX.isPlaying)
            {
                thrusterFX.Play();
            }
        }

        private void Update()
        {
            Hover();
            RotateSlowly();
        }

        private void OnDestroy()
        {
            if (_health != null)
            {
                _health.OnDeath -= OnDeath;
            }
        }

        /// <summary>Sinus-basierte Bewegung um die Startposition.</summary>
        private void Hover()
        {
            _hoverTime += Time.deltaTime * hoverSpeed;
            
            // Sin on X and Cos on Z trace a circle of radius hoverRadius in the XZ plane. At
            // hoverSpeed 2, one lap takes about π seconds (2π / 2).
            float offsetX = Mathf.Sin(_hoverTime) * hoverRadius;
            float offsetZ = Mathf.Cos(_hoverTime) * hoverRadius;
            
            Vector3 targetPos = _startPosition + new Vector3(offsetX, 0f, offsetZ);
            // A lerp factor of deltaTime × 0.5 closes only part of the gap each frame, so the
            // drone trails the moving target and follows a smaller, smoothed path.
            transform.position = Vector3.Lerp(transform.position, targetPos, Time.deltaTime * 0.5f);
        }

        private void RotateSlowly()
        {
            transform.Rotate(Vector3.up, rotationSpeed * Time.deltaTime, Space.Self);
        }

        /// <summary>Wird aufgerufen, wenn die Drone stirbt.</summary>
        private void OnDeath()
        {
            // Explosion-Effekt spawnen (optional)
            if (explosionPrefab != null)
            {
                Instantiate(explosionPrefab, transform.position, Quaternion.identity);
            }

            // An TutorialMission melden
            if (TutorialMission.Instance != null)
            {
                // Reports the drone's GameObject before it is destroyed below, so the mission
                // still receives a live object.
                TutorialMission.Instance.OnDroneDestroyed(this.gameObject);
            }

            // Selbst zerstören
            Destroy(gameObject);
        }
    }
}
