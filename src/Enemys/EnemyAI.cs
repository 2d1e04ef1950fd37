using System;
using UnityEngine;

namespace GarveVan.Enemys
{
    /// <summary>
    /// KI eines Gegnerschiffs. Verwaltet den HP-Pool (maxHp) und meldet den Tod an den Spawner.
    /// </summary>
    public class EnemyAI : MonoBehaviour
    {
        [Header("Konfiguration")]
        public AIBehaviorConfig config;
        public float maxHp = 500f;

        private float _damageTaken;
        private bool _dead;

        /// <summary>Einmal beim Tod, bevor das GameObject zerstört wird.</summary>
        public event Action<EnemyAI> OnDied;

        public void TakeDamage(float amount)
        {
            if (_dead) return;

            _damageTaken += amount;
            if (_damageTaken < maxHp) return;

            _dead = true;
            Debug.Log($"[EnemyAI] {name} zerstört.");
            OnDied?.Invoke(this);
            Destroy(gameObject);
        }
    }
}
