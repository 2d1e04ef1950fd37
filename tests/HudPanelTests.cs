/*
 * Exercises four HUD panels that read GameSession or PlayerPrefs: the XP bar, the passive buffs
 * panel, the tab controller and the settings panel. Each test assigns the panel's public UI
 * references inside a Host.Load callback, so the widgets are in place when the scene starts. It
 * then checks displayed text, colours and active states. Training and buff end times are set
 * relative to DateTime.UtcNow with half-second margins, so the formatted countdowns stay stable
 * while the test runs. Settings are seeded in PlayerPrefs before loading, then checked for live
 * application, saving and reset.
 */
using System;
using GarveVan.Core;
using GarveVan.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace GarveVan.Tests
{
    public class HudPanelTests : SceneTest
    {
        /// <summary>
        /// Training always started an hour ago, so progress depends only on the remaining time. For
        /// example, 4h 23m 30s left gives 1h / 5h 23m 30s ≈ 0.185.
        /// </summary>
        static GameSession.ActiveSkillTraining Training(TimeSpan remaining) => new GameSession.ActiveSkillTraining
        {
            SkillName = "Bergbau",
            TargetLevel = 4,
            StartedAt = DateTime.UtcNow - TimeSpan.FromHours(1),
            EndsAt = DateTime.UtcNow + remaining
        };

        [Fact]
        public void XpBarShowsRuhmAndTheRunningSkillTraining()
        {
            GameSession session = null;
            XPBarUI bar = null;
            Image skillFill = null;
            Host.Load("Game", () =>
            {
                session = Add<GameSession>("GameSession");
                (session.Level, session.Ruhm, session.RuhmToNextLevel) = (12, 1250, 2000);
                session.CurrentSkillTraining = Training(new TimeSpan(4, 23, 30));
                bar = Add<XPBarUI>("XPBar");
                bar.ruhmBar = Add<Slider>("RuhmBar", bar);
                bar.levelLabel = Add<TextMeshProUGUI>("Level", bar);
                bar.ruhmLabel = Add<TextMeshProUGUI>("Ruhm", bar);
                bar.skillBar = Add<Slider>("SkillBar", bar);
                skillFill = new GameObject("Fill", typeof(RectTransform)).AddComponent<Image>();
                bar.skillBar.fillRect = (RectTransform)skillFill.transform;
                bar.skillNameLabel = Add<TextMeshProUGUI>("SkillName", bar);
                bar.skillTimerLabel = Add<TextMeshProUGUI>("SkillTimer", bar);
            });

            Assert.Equal("Level 12", bar.levelLabel.text);
            // The expected label uses N0 in the running culture, so thousands separators follow
            // that culture; 1250 / 2000 gives a bar value of 0.625.
            Assert.Equal($"{1250:N0} / {2000:N0} Ruhm", bar.ruhmLabel.text);
            Assert.Equal(0.625f, bar.ruhmBar.value);
            // TargetLevel 4 is shown as the Roman numeral IV, and the timer leaves out seconds
            // while hours remain.
            Assert.Equal(("Bergbau IV", "4h 23m verbleibend"), (bar.skillNameLabel.text, bar.skillTimerLabel.text));
            Assert.InRange(bar.skillBar.value, 0.18f, 0.19f);
            Assert.Equal(bar.skillColor, skillFill.color);

            // 12m 5.5s shows as 12m 5s and 40.5 s as 40s, so partial seconds are dropped. Under a
            // minute only seconds remain, and 40 s left switches the fill to the nearly-done
            // colour.
            session.CurrentSkillTraining = Training(new TimeSpan(0, 12, 5) + TimeSpan.FromMilliseconds(500));
            bar.Refresh();
            Assert.Equal("12m 5s verbleibend", bar.skillTimerLabel.text);
            session.CurrentSkillTraining = Training(TimeSpan.FromSeconds(40.5));
            bar.Refresh();
            Assert.Equal("40s verbleibend", bar.skillTimerLabel.text);
            Assert.Equal(bar.skillNearlyDoneColor, skillFill.color);

            // A training that has already ended hides the name, the timer and the bar.
            session.CurrentSkillTraining = Training(TimeSpan.FromSeconds(-1));
            bar.Refresh();
            Assert.False(bar.skillNameLabel.gameObject.activeSelf || bar.skillTimerLabel.gameObject.activeSelf || bar.skillBar.gameObject.activeSelf);
            // A live training is set first so that the null case below is checked starting from
            // shown widgets.
            session.CurrentSkillTraining = Training(TimeSpan.FromHours(1));
            bar.Refresh();
            session.CurrentSkillTraining = null;
            bar.Refresh();
            Assert.False(bar.skillNameLabel.gameObject.activeSelf);

            // The bar refreshes itself once per updateInterval of unscaled time.
            Host.Frame();
            (session.Level, session.RuhmToNextLevel) = (13, 0);
            // Level 13 and RuhmToNextLevel 0 are set after the frame. Half a second later the
            // label is unchanged, and by 1.05 s it has updated; a zero Ruhm requirement shows a
            // full bar.
            Host.Run(0.5f);
            Assert.Equal("Level 12", bar.levelLabel.text);
            Host.Run(0.55f);
            Assert.Equal("Level 13", bar.levelLabel.text);
            Assert.Equal(1f, bar.ruhmBar.value);
        }

        [Fact]
        public void BuffsPanelShowsTimersAndDropsExpiredBuffs()
        {
            GameSession session = null;
            PassiveBuffsPanel panel = null;
            // The icon prefab carries the tooltip trigger plus Icon and TimerText children, which
            // are looked up by these names.
            var icon = Host.Prefab("BuffIcon", go =>
            {
                go.AddComponent<BuffTooltipTrigger>();
                Add<Image>("Icon", go.transform);
                Add<TextMeshProUGUI>("TimerText", go.transform);
            });
            GameSession.ActiveBuff Buff(string key, float value, TimeSpan left)
                => new GameSession.ActiveBuff { BuffKey = key, Label = key + "-Boost", Value = value, ExpiresAt = DateTime.UtcNow + left };
            Host.Load("Game", () =>
            {
                session = Add<GameSession>("GameSession");
                // There are two live buffs, one already expired and a fourth beyond
                // maxVisibleBuffs 3. Only three icons appear at first.
                session.ActiveBuffs.Add(Buff("taktik", 0.15f, new TimeSpan(1, 30, 10) + TimeSpan.FromMilliseconds(500)));
                session.ActiveBuffs.Add(Buff("plasma", -0.08f, new TimeSpan(0, 4, 0) + TimeSpan.FromMilliseconds(500)));
                session.ActiveBuffs.Add(Buff("alt", 0.1f, TimeSpan.FromSeconds(-1)));
                session.ActiveBuffs.Add(Buff("extra", 0.1f, TimeSpan.FromHours(3)));
                panel = Add<PassiveBuffsPanel>("BuffsPanel");
                panel.panelObject = panel.gameObject;
                panel.buffsContainer = new GameObject("Icons").transform;
                panel.buffIconPrefab = icon;
                panel.maxVisibleBuffs = 3;
            });
            TMP_Text Timer(int i) => panel.buffsContainer.GetChild(i).Find("TimerText").GetComponent<TMP_Text>();
            BuffTooltipTrigger Tooltip(int i) => panel.buffsContainer.GetChild(i).GetComponent<BuffTooltipTrigger>();
            Host.Frame();

            Assert.Equal(3, panel.buffsContainer.childCount);
            // White for the 1.5-hour buff, yellow at 4 minutes, red and 00:00 once expired. Hours
            // add an hh: field. The tooltip shows the value as a signed whole percent: 0.15 gives
            // +15% and -0.08 gives -8%.
            Assert.Equal(("01:30:10", Color.white), (Timer(0).text, Timer(0).color));
            Assert.Equal(("04:00", Color.yellow), (Timer(1).text, Timer(1).color));
            Assert.Equal(("00:00", Color.red), (Timer(2).text, Timer(2).color));
            Assert.Equal(("taktik-Boost", "+15%"), (Tooltip(0).buffLabel, Tooltip(0).buffValue));
            Assert.Equal("-8%", Tooltip(1).buffValue);

            Host.Run(1.1f);
            // The expired buff is gone within 1.1 s, leaving two icons.
            Assert.Equal(2, panel.buffsContainer.childCount);

            // With two icons shown, adding two more stops at the cap of three.
            panel.AddBuff(Buff("neu", 0.2f, TimeSpan.FromMinutes(10)));
            panel.AddBuff(Buff("zuviel", 0.2f, TimeSpan.FromMinutes(10)));
            Host.Frame();
            Assert.Equal(3, panel.buffsContainer.childCount);

            // Buffs are removed by BuffKey. The panel stays active while an icon remains and
            // deactivates itself once the container is empty.
            panel.RemoveBuff("taktik");
            panel.RemoveBuff("plasma");
            Host.Frame();
            Assert.True(panel.gameObject.activeSelf);
            panel.RemoveBuff("neu");
            Host.Frame();
            Assert.Equal(0, panel.buffsContainer.childCount);
            Assert.False(panel.gameObject.activeSelf);
        }

        [Fact]
        public void TabsSwitchTheirContentAndColours()
        {
            TabPanelController tabs = null;
            Host.Load("Game", () =>
            {
                tabs = Add<TabPanelController>("Tabs");
                // Three tabs are built from buttons with a TMP text child each; the controller
                // sets the button and text colours itself.
                tabs.tabs = Array.ConvertAll(new[] { "Allgemein", "Gameplay", "Sound" }, name =>
                {
                    var button = Add<Button>(name + "Tab", tabs);
                    Add<TextMeshProUGUI>("Text", button);
                    return new TabPanelController.TabEntry { tabButton = button, tabContent = new GameObject(name) };
                });
            });
            bool[] Shown() => Array.ConvertAll(tabs.tabs, t => t.tabContent.activeSelf);
            Host.Frame();
            // After the first frame only the first tab's content is active.
            Assert.Equal(new[] { true, false, false }, Shown());

            // The click goes through the button's onClick listener, as a real click would.
            tabs.tabs[1].tabButton.onClick.Invoke();
            Assert.Equal(new[] { false, true, false }, Shown());
            Assert.Equal(tabs.activeColor, tabs.tabs[1].tabButton.colors.normalColor);
            Assert.Equal(tabs.inactiveColor, tabs.tabs[0].tabButton.colors.normalColor);
            Assert.Equal(tabs.activeTextColor, tabs.tabs[1].tabButton.GetComponentInChildren<TMP_Text>().color);
            Assert.Equal(tabs.inactiveTextColor, tabs.tabs[0].tabButton.GetComponentInChildren<TMP_Text>().color);

            // SwitchTo by name matches SOUND to Sound without regard to case; SwitchTo(3) is past
            // the last index and leaves the Sound tab shown.
            tabs.SwitchTo("SOUND");
            Assert.Equal(2, tabs.ActiveIndex);
            tabs.SwitchTo(3);
            Assert.Equal(new[] { false, false, true }, Shown());
        }

        [Fact]
        public void SettingsLoadFromPrefsApplyLiveAndSaveOrReset()
        {
            // Prefs are seeded before loading so the panel reads them when the scene starts. Music
            // volume is not seeded and shows its default of 70%.
            PlayerPrefs.SetFloat("settings_uiScale", 1.2f);
            PlayerPrefs.SetFloat("settings_masterVol", 0.5f);
            PlayerPrefs.SetInt("settings_showFps", 1);
            SettingsPanelController settings = null;
            Host.Load("Game", () =>
            {
                settings = Add<SettingsPanelController>("Settings");
                settings.showFpsToggle = Add<Toggle>("Fps", settings);
                settings.uiScaleSlider = Add<Slider>("UiScale", settings);
                settings.uiScaleValueText = Add<TextMeshProUGUI>("UiScaleText", settings);
                settings.masterVolumeSlider = Add<Slider>("Master", settings);
                settings.masterVolumeText = Add<TextMeshProUGUI>("MasterText", settings);
                settings.musicVolumeSlider = Add<Slider>("Music", settings);
                settings.musicVolumeText = Add<TextMeshProUGUI>("MusicText", settings);
                settings.muteToggle = Add<Toggle>("Mute", settings);
                settings.applyButton = Add<Button>("Apply", settings);
                settings.resetButton = Add<Button>("Reset", settings);
            });

            // The UI scale slider spans 0.7–1.3 and shows as a percent (1.2 gives 120%). Master
            // volume 0.5 is already applied to AudioListener.volume on load.
            Assert.Equal((0.7f, 1.3f, 1.2f, "120%"), (settings.uiScaleSlider.minValue, settings.uiScaleSlider.maxValue,
                                                      settings.uiScaleSlider.value, settings.uiScaleValueText.text));
            Assert.Equal(("50%", "70%", 0.5f), (settings.masterVolumeText.text, settings.musicVolumeText.text, AudioListener.volume));
            Assert.True(settings.showFpsToggle.isOn);

            // Moving the slider applies the volume at once, before Apply.
            settings.masterVolumeSlider.value = 0.8f;
            Assert.Equal((0.8f, "80%"), (AudioListener.volume, settings.masterVolumeText.text));
            settings.muteToggle.isOn = true;
            // Apply writes master volume, mute and UI scale to PlayerPrefs.
            settings.applyButton.onClick.Invoke();
            Assert.Equal((0.8f, 1, 1.2f), (PlayerPrefs.GetFloat("settings_masterVol"), PlayerPrefs.GetInt("settings_mute"), PlayerPrefs.GetFloat("settings_uiScale")));
            // Turning the panel off and on applies the settings again, and the saved mute now
            // forces listener volume to 0.
            settings.gameObject.SetActive(false);
            settings.gameObject.SetActive(true);
            Assert.Equal(0f, AudioListener.volume);

            // Reset deletes the saved keys and restores scale 1, mute and FPS off, and full
            // volume.
            settings.resetButton.onClick.Invoke();
            Assert.False(PlayerPrefs.HasKey("settings_masterVol"));
            Assert.Equal((1f, "100%", false, false, 1f), (settings.uiScaleSlider.value, settings.uiScaleValueText.text,
                                                         settings.muteToggle.isOn, settings.showFpsToggle.isOn, AudioListener.volume));
        }
    }
}
