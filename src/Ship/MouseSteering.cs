using GarveVan.Utility;
using UnityEngine;
using UnityEngine.InputSystem;

namespace GarveVan
{
    /// <summary>
    /// Flugsteuerung des Spielerschiffs: RMB halten + Maus lenkt, W/S regeln den Schub (0..1),
    /// das Schiff fliegt mit Schub × Höchstgeschwindigkeit vorwärts.
    /// Gesperrt durch IsInputBlocked (z.B. nach dem Tod) oder die globale InputLock.
    /// </summary>
    public class MouseSteering : MonoBehaviour
    {
        [Header("Flug")]
        [SerializeField] private float maxSpeed = 50f;
        [Tooltip("Grad pro Maus-Einheit")]
        [SerializeField] private float turnSensitivity = 0.1f;
        [Tooltip("Schub-Änderung pro Sekunde mit W/S")]
        [SerializeField] private float thrustChangeRate = 0.5f;

        private float _currentThrust;

        /// <summary>Aktueller Schub 0..1.</summary>
        public float CurrentThrust => _currentThrust;

        /// <summary>True solange die rechte Maustaste zum Lenken gehalten wird.</summary>
        public bool IsSteeringHeld { get; private set; }

        /// <summary>Sperrt jede Eingabe (z.B. während des Respawns).</summary>
        public bool IsInputBlocked { get; set; }

        public void SetThrust(float value)
        {
            _currentThrust = Mathf.Clamp01(value);
        }

        private void Update()
        {
            bool locked = IsInputBlocked || (InputLock.Instance != null && InputLock.Instance.IsLocked);
            var mouse = Mouse.current;
            var kb = Keyboard.current;

            IsSteeringHeld = !locked && mouse != null && mouse.rightButton.isPressed;
            if (locked) return;

            if (IsSteeringHeld)
            {
                Vector2 delta = mouse.delta.ReadValue();
                var euler = transform.eulerAngles;
                transform.rotation = Quaternion.Euler(euler.x - delta.y * turnSensitivity, euler.y + delta.x * turnSensitivity, 0f);
            }

            if (kb != null)
            {
                if (kb.wKey.isPressed) SetThrust(_currentThrust + thrustChangeRate * Time.deltaTime);
                if (kb.sKey.isPressed) SetThrust(_currentThrust - thrustChangeRate * Time.deltaTime);
            }

            transform.position += transform.forward * (_currentThrust * maxSpeed * Time.deltaTime);
        }
    }
}
