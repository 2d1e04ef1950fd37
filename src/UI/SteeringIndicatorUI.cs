using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

namespace GarveVan.UI
{
    /// <summary>
    /// Zeigt das Fadenkreuz für das Mausflug-Steering an, solange gelenkt wird.
    /// Das Fadenkreuz folgt der Maus-Bewegung und wird beim Loslassen zurückgesetzt.
    /// </summary>
    public class SteeringIndicatorUI : MonoBehaviour
    {
        [Header("References")]
        [Tooltip("Crosshair GameObject (wird ein-/ausgeblendet)")]
        [SerializeField] private GameObject steeringCrosshair;
        [Tooltip("RectTransform des Crosshairs (für Positionierung)")]
        [SerializeField] private RectTransform crosshairRect;
        
        [Header("Settings")]
        [SerializeField] private float crosshairSensitivity = 2f;
        
        private MouseSteering _playerShip;
        private Vector2 _crosshairOffset = Vector2.zero;
        
        private void Start()
        {
            _playerShip = Object.FindFirstObjectByType<MouseSteering>();
            if (_playerShip == null)
            {
                Debug.LogWarning("[SteeringIndicatorUI] Kein MouseSteering-Script gefunden!");
            }
            
            if (steeringCrosshair != null)
            {
                // Hidden at start so it never shows before the first Update has read the steering
                // state.
                steeringCrosshair.SetActive(false);
            }
        }
        
        private void Update()
        {
            // Without a ship or crosshair the component stays idle for its whole life, since the
            // lookup only runs once in Start.
            if (_playerShip == null || steeringCrosshair == null) return;
            
            bool isSteering = _playerShip.IsSteeringHeld;
            steeringCrosshair.SetActive(isSteering);
            
            if (!isSteering)
            {
                // Resetting here makes every new steering press start from the centre instead of
                // where the last one ended.
                _crosshairOffset = Vector2.zero;
                return;
            }
            
            // Versetze das Crosshair mit Maus-Bewegung
            var mouse = Mouse.current;
            if (mouse != null && crosshairRect != null)
            {
                Vector2 mouseDelta = mouse.delta.ReadValue();
                // The delta is already in pixels per frame, so it is not scaled by deltaTime; at
                // sensitivity 2 a 30 px delta moves the crosshair 60 px at any frame rate.
                _crosshairOffset = _crosshairOffset + mouseDelta * crosshairSensitivity;
                
                // Begrenze auf 40 % der Bildschirmgröße
                float maxRange = Screen.width * 0.4f;
                float vertMaxRange = Screen.height * 0.4f;
                
                // Bounds are symmetric around the anchor, so the offset assumes the crosshair is
                // anchored at screen centre; on a 1920x1080 screen x stays within ±768 and y
                // within ±432.
                _crosshairOffset.x = Mathf.Clamp(_crosshairOffset.x, -maxRange, maxRange);
                _crosshairOffset.y = Mathf.Clamp(_crosshairOffset.y, -vertMaxRange, vertMaxRange);
                
                crosshairRect.anchoredPosition = _crosshairOffset;
            }
        }
    }
}
