using System.Collections;
using UnityEngine;
using GarveVan.Core;
using GarveVan.Weapons;

namespace GarveVan.Ship
{
    /// <summary>
    /// Health-Bridge: verbindet Health (Weapons) mit GameSession.
    /// - Beim Szenenstart: HP aus GameSession laden → Health.Initialize()
    /// - Bei Hit/Heal: Health.OnHealthChanged → GameSession.CurrentHP aktualisieren
    /// - Bei Tod: Respawn + Zurücksetzen auf MaxHP
    /// </summary>
    [RequireComponent(typeof(Health))]
    public class PlayerHealthBridge : MonoBehaviour
    {
        private Health _health;
        private bool _initialized;

        void Awake()
        {
            _health = GetComponent<Health>();
        }

        void Start()
        {
            // WICHTIG: Health muss NACH GameSession initialisiert werden
            // Da GameSession DontDestroyOnLoad ist, existiert sie bereits
            InitializeHealth();
        }

        /// <summary>
        /// Liest aktuelle HP aus GameSession und initialisiert Health-Komponente.
        /// </summary>
        private void InitializeHealth()
        {
            // The guard prevents the event handlers from being added twice when the delayed retry
            // and another call both run.
            if (_initialized || _health == null) return;

            var gs = GameSession.Instance;
            if (gs == null)
            {
                Debug.LogWarning("[PlayerHealthBridge] GameSession nicht verfügbar – verzögere Initialisierung.");
                // Retries every 0.5 s for as long as the session is missing; the retry loop has no
                // upper limit.
                Invoke(nameof(InitializeHealth), 0.5f);
                return;
            }

            // Fallback: Falls GameSession noch nicht gesetzt ist
            if (gs.MaxHP <= 0)
            {
                // When MaxHP is 0 or less, both values are set to 600, so the ship starts at full
                // health instead of being dead on load.
                gs.MaxHP = 600f;
                gs.CurrentHP = 600f;
                Debug.LogWarning("[PlayerHealthBridge] MaxHP war 0 – setze Fallback auf 600 HP.");
            }

            // Initialisiere Health-Komponente mit Save-Werten
            _health.Initialize(gs.MaxHP);

            // Falls HP aus Save ungleich 100%, sofort setzen
            if (gs.CurrentHP < gs.MaxHP && gs.CurrentHP > 0)
            {
                float dmgTaken = gs.MaxHP - gs.CurrentHP;
                // Example: with MaxHP 600 and CurrentHP 450, 150 damage is applied; this runs
                // before the handlers are attached, so it does not write back to the session.
                _health.TakeDamage(dmgTaken); // Simuliert gespeicherten Schaden
                Debug.Log($"[PlayerHealthBridge] Gespeicherten Schaden wiederhergestellt: {dmgTaken:F0} Schaden");
            }

            // Event-Listener setzen
            _health.OnHealthChanged += OnHealthChanged;
            _health.OnDeath += OnPlayerDeath;

            _initialized = true;
            Debug.Log($"[PlayerHealthBridge] Initialisiert: {gs.CurrentHP:F0}/{gs.MaxHP:F0} HP");
        }

        /// <summary>
        /// Wird immer aufgerufen wenn Health.TakeDamage() oder Heal() triggered.
        /// Speichert neue HP auf GameSession.
        /// </summary>
        private void OnHealthChanged(float healthPercent)
        {
            var gs = GameSession.Instance;
            if (gs == null || _health == null) return;

            // Stores the absolute health, not the percentage passed in.
            gs.CurrentHP = _health.CurrentHealth;

            Debug.Log($"[PlayerHealthBridge] HP-Update: {gs.CurrentHP:F0}/{gs.MaxHP:F0} ({healthPercent:P0})");
        }

        /// <summary>
        /// Wird aufgerufen wenn Player stirbt.
        /// Respawnt nach kurzer Delay am Spawn-Punkt.
        /// </summary>
        private void OnPlayerDeath()
        {
            Debug.Log("[PlayerHealthBridge] ☠️ SPIELER TOD!");

            // Setze HP auf 0 (bis Respawn)
            var gs = GameSession.Instance;
            if (gs != null)
                gs.CurrentHP = 0f;

            // Respawn nach 3s
            StartCoroutine(SimpleTestRespawn());
        }

        /// <summary>
        /// TEST-MODUS: Einfacher Respawn für Spaceship-Testing.
        /// 3s Wartezeit + Position zurücksetzen + HP/Energy auf Max.
        /// </summary>
        private IEnumerator SimpleTestRespawn()
        {
            // Steuerung blockieren (Schiff soll nicht weiterfliegen)
            var steering = GetComponent<MouseSteering>();
            if (steering != null)
                steering.IsInputBlocked = true;

            Debug.Log("═══════════════════════════════════════");
            Debug.Log("         ☠ SHIP DESTROYED ☠           ");
            Debug.Log("    Respawning in Home Sector...      ");
            Debug.Log("═══════════════════════════════════════");
            yield return new WaitForSeconds(3f);

            // HP/Energie auf Max zurücksetzen
            var gs = GameSession.Instance;
            if (gs != null)
            {
                gs.CurrentHP = gs.MaxHP;
                gs.CurrentEnergy = gs.MaxEnergy;

                // Health-Komponente zurücksetzen
                if (_health != null)
                    _health.Initialize(gs.MaxHP);

                Debug.Log($"[PlayerHealthBridge] ✓ Respawn: {gs.MaxHP:F0}/{gs.MaxHP:F0} HP | {gs.MaxEnergy:F0}/{gs.MaxEnergy:F0} Energy");
            }

            // Position: am SpawnPoint zurücksetzen
            if (FindFirstObjectByType<PlayerSpawner>() != null)
            {
                // Spawner ist noch da – respawn am SpawnPoint
                var spawnPoint = GameObject.FindWithTag("PlayerSpawn");
                if (spawnPoint != null)
                {
                    transform.position = spawnPoint.transform.position;
                    transform.rotation = spawnPoint.transform.rotation;
                    Debug.Log($"[PlayerHealthBridge] Position zurückgesetzt: {spawnPoint.transform.position}");
                }
            }

            // Steuerung wieder freigeben
            if (steering != null)
                steering.IsInputBlocked = false;

            Debug.Log("[PlayerHealthBridge] Respawn abgeschlossen.");
        }

        /// <summary>
        /// Heilt den Spieler (z.B. von Health-Tank-Drops)
        /// </summary>
        public void Heal(float amount)
        {
            if (_health == null) return;
            _health.Heal(amount);
        }

        void OnDestroy()
        {
            if (_health != null)
            {
                // Paired with the subscriptions in InitializeHealth; removing a handler that was
                // never added is harmless for C# events.
                _health.OnHealthChanged -= OnHealthChanged;
                _health.OnDeath -= OnPlayerDeath;
            }
        }
    }
}
