/*
 * Mirrors the ship's thrust in the HUD and lets the player change it. Start finds the first
 * MouseSteering in the scene and wires the slider and the two buttons to it. Each frame, Update
 * reads CurrentThrust and writes it into the slider, the percentage text and the fill colour.
 * Slider moves and button clicks send the new value back through SetThrust. For 0.1 s after a
 * slider change, _sliderDragging keeps Update from overwriting the slider with the ship's value.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace GarveVan.UI
{
    /// <summary>
    /// Zeigt den laufenden Thrust-Prozentsatz an und erlaubt bei Bedarf die manuelle Anpassung.
    /// </summary>
    public class ThrottleSliderUI : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private Slider throttleSlider;
        [SerializeField] private TMP_Text throttlePercentText;
        [SerializeField] private Image throttleFillImage;
        [SerializeField] private Button throttleButtonUp;
        [SerializeField] private Button throttleButtonDown;
        
        [Header("Settings")]
        [SerializeField] private float throttleButtonStep = 0.1f;
        [SerializeField] private Color throttleColorLow = new Color(0.3f, 0.6f, 1f);
        [SerializeField] private Color throttleColorHigh = new Color(1f, 0.8f, 0.2f);
        [SerializeField] private bool allowSliderInput = true;
        
        private MouseSteering _playerShip;
        /// <summary>
        /// Set on every slider change and cleared by ResetSliderDragging 0.1 s later; while it is
        /// true, Update leaves the slider where the player put it.
        /// </summary>
        private bool _sliderDragging = false;
        
        private void Start()
        {
            _playerShip = Object.FindFirstObjectByType<MouseSteering>();
            if (_playerShip == null)
            {
                Debug.LogWarning("[ThrottleSliderUI] Kein MouseSteering-Script gefunden!");
            }
            
            if (throttleSlider != null)
            {
                // The listener is only attached when input is allowed, and OnThrottleSliderChanged
                // checks the flag again.
                throttleSlider.interactable = allowSliderInput;
                if (allowSliderInput)
                {
                    throttleSlider.onValueChanged.AddListener(OnThrottleSliderChanged);
                }
            }
            
            if (throttleButtonUp != null)
            {
                throttleButtonUp.onClick.AddListener(OnThrottleButtonUpClicked);
            }
            
            if (throttleButtonDown != null)
            {
                throttleButtonDown.onClick.AddListener(OnThrottleButtonDownClicked);
            }
        }
        
        private void Update()
        {
            if (_playerShip == null) return;
            
            float currentThrust = _playerShip.CurrentThrust;
            
            if (throttleSlider != null && !_sliderDragging)
            {
                // Uses SetValueWithoutNotify so this per-frame sync does not raise onValueChanged,
                // which would call SetThrust and start the drag lock on every frame.
                throttleSlider.SetValueWithoutNotify(currentThrust);
            }
            
            if (throttlePercentText != null)
            {
                // A thrust of 0.734 shows as "73%".
                throttlePercentText.text = $"{Mathf.RoundToInt(currentThrust * 100f)}%";
            }
            
            if (throttleFillImage != null)
            {
                throttleFillImage.color = Color.Lerp(throttleColorLow, throttleColorHigh, currentThrust);
            }
        }
        
        private void OnThrottleSliderChanged(float value)
        {
            if (_playerShip == null || !allowSliderInput) return;
            _sliderDragging = true;
            _playerShip.SetThrust(value);
            // Each change schedules its own reset, and earlier Invoke calls are not cancelled.
            Invoke(nameof(ResetSliderDragging), 0.1f);
        }
        
        private void ResetSliderDragging()
        {
            _sliderDragging = false;
        }
        
        private void OnThrottleButtonUpClicked()
        {
            if (_playerShip == null) return;
            // Clamp01 caps the result at full thrust, so 0.95 plus 0.1 sends 1.
            _playerShip.SetThrust(Mathf.Clamp01(_playerShip.CurrentThrust + throttleButtonStep));
        }
        
        private void OnThrottleButtonDownClicked()
        {
            if (_playerShip == null) return;
            _playerShip.SetThrust(Mathf.Clamp01(_playerShip.CurrentThrust - throttleButtonStep));
        }
    }
}
