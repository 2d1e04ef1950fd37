using System;
using UnityEngine;

namespace GarveVan.Weapons
{
    /// <summary>
    /// Trefferpunkte eines Schiffs oder Objekts. Meldet Änderungen (Anteil 0..1) und den Tod.
    /// </summary>
    public class Health : MonoBehaviour
    {
        [Header("Trefferpunkte")]
        [SerializeField] private float maxHealth = 100f;

        private float _currentHealth;
        private bool _dead;

        public float CurrentHealth => _currentHealth;

        /// <summary>Neuer Anteil (0..1) nach Schaden oder Heilung.</summary>
        public event Action<float> OnHealthChanged;
        /// <summary>Einmal, sobald die HP 0 erreichen.</summary>
        public event Action OnDeath;

        private void Awake()
        {
            _currentHealth = maxHealth;
        }

        /// <summary>Setzt Maximum und volle HP; ein totes Objekt lebt danach wieder.</summary>
        public void Initialize(float max)
        {
            maxHealth = max;
            _currentHealth = max;
            _dead = false;
        }

        public void TakeDamage(float amount)
        {
            if (_dead) return;

            _currentHealth = Mathf.Max(0f, _currentHealth - amount);
            OnHealthChanged?.Invoke(_currentHealth / maxHealth);

            if (_currentHealth <= 0f)
            {
                _dead = true;
                Debug.Log($"[Health] {name} zerstört.");
                OnDeath?.Invoke();
            }
        }

        public void Heal(float amount)
        {
            _currentHealth = Mathf.Min(maxHealth, _currentHealth + amount);
            OnHealthChanged?.Invoke(_currentHealth / maxHealth);
        }
    }
}
