/*
 * Binds the settings tabs to PlayerPrefs under settings_* keys. Awake registers slider listeners
 * that keep the percent labels current and apply master volume to AudioListener immediately.
 * OnEnable then calls LoadSettings, so each time the panel opens the controls reflect the stored
 * values or fall back to built-in defaults. Apply writes all controls and saves, and Reset deletes
 * the same keys and reloads, which puts the defaults back into the controls.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using DG.Tweening;

namespace GarveVan.UI
{
    public class SettingsPanelController : TabPanelController
    {
        [Header("Allgemein Tab")]
        public TMP_Dropdown languageDropdown;
        public Toggle showFpsToggle;
        public Toggle showPingToggle;
        public Slider uiScaleSlider;
        public TextMeshProUGUI uiScaleValueText;

        [Header("Gameplay Tab")]
        public Toggle autoTargetToggle;
        public Toggle showDamageToggle;
        public Toggle cameraShakeToggle;
        public Toggle clickToMoveToggle;

        [Header("Sound Tab")]
        public Slider masterVolumeSlider;
        public TextMeshProUGUI masterVolumeText;
        public Slider musicVolumeSlider;
        public TextMeshProUGUI musicVolumeText;
        public Slider sfxVolumeSlider;
        public TextMeshProUGUI sfxVolumeText;
        public Toggle muteToggle;

        [Header("Footer")]
        public Button applyButton;
        public Button resetButton;

        /// <summary>
        /// Awake runs before the first OnEnable, so the listeners exist when LoadSettings assigns
        /// slider values. A changed value then also refreshes its label and, for master, the
        /// volume.
        /// </summary>
        void OnEnable()
        {
            LoadSettings();
        }

        protected override void Awake()
        {
            base.Awake();

            uiScaleSlider?.onValueChanged.AddListener(v =>
            {
                // The (int) cast truncates, so 0.859 shows as 85%.
                if (uiScaleValueText != null) uiScaleValueText.text = $"{(int)(v * 100)}%";
            });

            masterVolumeSlider?.onValueChanged.AddListener(v =>
            {
                if (masterVolumeText != null) masterVolumeText.text = $"{(int)(v * 100)}%";
                // Master volume is applied live while dragging, unless mute is on. Other sliders
                // only update their labels.
                AudioListener.volume = muteToggle?.isOn == true ? 0f : v;
            });

            musicVolumeSlider?.onValueChanged.AddListener(v =>
            {
                if (musicVolumeText != null) musicVolumeText.text = $"{(int)(v * 100)}%";
            });

            sfxVolumeSlider?.onValueChanged.AddListener(v =>
            {
                if (sfxVolumeText != null) sfxVolumeText.text = $"{(int)(v * 100)}%";
            });

            applyButton?.onClick.AddListener(SaveSettings);
            resetButton?.onClick.AddListener(ResetSettings);
        }

        void LoadSettings()
        {
            // Allgemein
            if (showFpsToggle != null) showFpsToggle.isOn = PlayerPrefs.GetInt("settings_showFps", 0) == 1;
            if (showPingToggle != null) showPingToggle.isOn = PlayerPrefs.GetInt("settings_showPing", 0) == 1;

            if (uiScaleSlider != null)
            {
                // The range is set before the value, because with the default 0–1 range a stored
                // 1.2 would be clamped to 1.
                uiScaleSlider.minValue = 0.7f;
                uiScaleSlider.maxValue = 1.3f;
                uiScaleSlider.value = PlayerPrefs.GetFloat("settings_uiScale", 1f);
                if (uiScaleValueText != null) uiScaleValueText.text = $"{(int)(uiScaleSlider.value * 100)}%";
            }

            // Gameplay
            if (autoTargetToggle != null) autoTargetToggle.isOn = PlayerPrefs.GetInt("settings_autoTarget", 1) == 1;
            if (showDamageToggle != null) showDamageToggle.isOn = PlayerPrefs.GetInt("settings_showDamage", 1) == 1;
            if (cameraShakeToggle != null) cameraShakeToggle.isOn = PlayerPrefs.GetInt("settings_cameraShake", 1) == 1;
            if (clickToMoveToggle != null) clickToMoveToggle.isOn = PlayerPrefs.GetInt("settings_clickToMove", 0) == 1;

            // Sound
            float masterVol = PlayerPrefs.GetFloat("settings_masterVol", 1f);
            float musicVol = PlayerPrefs.GetFloat("settings_musicVol", 0.7f);
            float sfxVol = PlayerPrefs.GetFloat("settings_sfxVol", 0.8f);

            if (masterVolumeSlider != null)
            {
                masterVolumeSlider.value = masterVol;
                if (masterVolumeText != null) masterVolumeText.text = $"{(int)(masterVol * 100)}%";
            }
            if (musicVolumeSlider != null)
            {
                musicVolumeSlider.value = musicVol;
                if (musicVolumeText != null) musicVolumeText.text = $"{(int)(musicVol * 100)}%";
            }
            if (sfxVolumeSlider != null)
            {
                sfxVolumeSlider.value = sfxVol;
                if (sfxVolumeText != null) sfxVolumeText.text = $"{(int)(sfxVol * 100)}%";
            }
            // Mute has no listener here; it reaches AudioListener.volume only through the master
            // slider listener and the final line of LoadSettings.
            if (muteToggle != null) muteToggle.isOn = PlayerPrefs.GetInt("settings_mute", 0) == 1;

            // Reapplied after the mute toggle is loaded, because the master listener may have
            // fired while mute still held its previous state. For example, stored mute 1 with
            // volume 0.9 ends at 0 here even if the listener had set 0.9.
            AudioListener.volume = muteToggle?.isOn == true ? 0f : masterVol;
        }

        void SaveSettings()
        {
            // A missing toggle is saved as 0, and a missing slider is saved with the same default
            // LoadSettings uses.
            PlayerPrefs.SetInt("settings_showFps", showFpsToggle?.isOn == true ? 1 : 0);
            PlayerPrefs.SetInt("settings_showPing", showPingToggle?.isOn == true ? 1 : 0);
            PlayerPrefs.SetFloat("settings_uiScale", uiScaleSlider?.value ?? 1f);

            PlayerPrefs.SetInt("settings_autoTarget", autoTargetToggle?.isOn == true ? 1 : 0);
            PlayerPrefs.SetInt("settings_showDamage", showDamageToggle?.isOn == true ? 1 : 0);
            PlayerPrefs.SetInt("settings_cameraShake", cameraShakeToggle?.isOn == true ? 1 : 0);
            PlayerPrefs.SetInt("settings_clickToMove", clickToMoveToggle?.isOn == true ? 1 : 0);

            PlayerPrefs.SetFloat("settings_masterVol", masterVolumeSlider?.value ?? 1f);
            PlayerPrefs.SetFloat("settings_musicVol", musicVolumeSlider?.value ?? 0.7f);
            PlayerPrefs.SetFloat("settings_sfxVol", sfxVolumeSlider?.value ?? 0.8f);
            PlayerPrefs.SetInt("settings_mute", muteToggle?.isOn == true ? 1 : 0);

            // Writes the values to disk now rather than waiting for application quit.
            PlayerPrefs.Save();
        }

        void ResetSettings()
        {
            // Must list the same keys as SaveSettings; a key left out here would keep its stored
            // value after reset.
            string[] keys = { "settings_showFps", "settings_showPing", "settings_uiScale",
                              "settings_autoTarget", "settings_showDamage", "settings_cameraShake",
                              "settings_clickToMove", "settings_masterVol", "settings_musicVol",
                              "settings_sfxVol", "settings_mute" };
            foreach (var key in keys) PlayerPrefs.DeleteKey(key);
            PlayerPrefs.Save();
            // Reloading after deletion makes every GetInt and GetFloat fall back to its default;
            // for example, music volume returns to 0.7 and autoTarget to on.
            LoadSettings();
        }
    }
}
