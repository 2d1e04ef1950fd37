/*
 * Shows the active buffs of GameSession.Instance as a row of icons with countdown labels.
 * RefreshBuffs rebuilds the whole row from the session list, while AddBuff and RemoveBuff change
 * single entries. All three share _buffEntries, which owns the spawned icon objects and is the
 * record of what is shown. Once per updateInterval, Update rewrites each countdown and drops
 * entries whose buff reports IsExpired, hiding panelObject when the list becomes empty. Tooltip
 * strings are pushed into the BuffTooltipTrigger on each icon when it is created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using GarveVan.Core;

namespace GarveVan.UI
{
    /// <summary>
    /// UI-Panel für Im-Kampf-Buffs (Gildenbuffs wie Taktik-Boost, Plasma-Booster).
    /// </summary>
    public class PassiveBuffsPanel : MonoBehaviour
    {
        [Header("UI References")]
        [Tooltip("Container für Buff-Icons (Horizontal Layout Group)")]
        public Transform buffsContainer;

        [Tooltip("Prefab für einzelnes Buff-Icon")]
        public GameObject buffIconPrefab;

        [Tooltip("Panel-GameObject (für Show/Hide)")]
        public GameObject panelObject;

        [Header("Visual Settings")]
        [Tooltip("Maximale Anzahl sichtbarer Buffs (Rest ausblenden)")]
        public int maxVisibleBuffs = 6;

        [Tooltip("Icon-Größe (Pixel)")]
        public float iconSize = 32f;

        [Header("Update Settings")]
        [Tooltip("Update-Frequenz für Timer (Sekunden)")]
        public float updateInterval = 1f;

        // Private
        private List<BuffIconEntry> _buffEntries = new List<BuffIconEntry>();
        private float _lastUpdateTime;

        private class BuffIconEntry
        {
            public GameSession.ActiveBuff buff;
            public GameObject iconObject;
            public Image iconImage;
            public TextMeshProUGUI timerText;
            public BuffTooltipTrigger tooltipTrigger;
        }

        void Start()
        {
            RefreshBuffs();
        }

        void Update()
        {
            // Time.time is scaled game time, so with Time.timeScale at 0 the countdowns stop
            // refreshing, even though remaining time is measured against the real UTC clock.
            if (Time.time - _lastUpdateTime >= updateInterval)
            {
                UpdateTimers();
                RemoveExpiredBuffs();
                _lastUpdateTime = Time.time;
            }
        }

        /// <summary>
        /// Lade alle aktiven Buffs neu.
        /// </summary>
        public void RefreshBuffs()
        {
            // Destroys every existing icon first, so repeated calls never duplicate icons. When
            // GameSession.Instance is missing, the row stays empty but panelObject keeps its
            // current visibility.
            ClearBuffs();

            if (GameSession.Instance == null)
                return;

            var activeBuffs = GameSession.Instance.ActiveBuffs;

            if (activeBuffs.Count == 0)
            {
                // Kein Buff -> Panel verstecken
                if (panelObject != null)
                    panelObject.SetActive(false);
                return;
            }

            // Panel anzeigen
            if (panelObject != null)
                panelObject.SetActive(true);

            // Zeige max. maxVisibleBuffs Buffs
            int displayCount = Mathf.Min(activeBuffs.Count, maxVisibleBuffs);

            for (int i = 0; i < displayCount; i++)
            {
                CreateBuffIcon(activeBuffs[i]);
            }
        }

        /// <summary>
        /// Einzelnen Buff hinzufügen.
        /// </summary>
        public void AddBuff(GameSession.ActiveBuff buff)
        {
            // Prüfe ob Max erreicht
            if (_buffEntries.Count >= maxVisibleBuffs)
            {
                Debug.LogWarning("[PassiveBuffsPanel] Maximale Anzahl Buffs erreicht, Buff wird nicht angezeigt.");
                return;
            }

            CreateBuffIcon(buff);

            if (panelObject != null)
                panelObject.SetActive(true);
        }

        /// <summary>
        /// Buff entfernen (wenn abgelaufen oder entfernt).
        /// </summary>
        public void RemoveBuff(string buffKey)
        {
            // Matches by BuffKey and removes only the first matching entry. An unknown key changes
            // nothing except hiding the panel if the list is already empty.
            var entry = _buffEntries.Find(e => e.buff.BuffKey == buffKey);
            if (entry != null)
            {
                _buffEntries.Remove(entry);
                if (entry.iconObject != null)
                    Destroy(entry.iconObject);
            }

            // Wenn keine Buffs mehr: Panel verstecken
            if (_buffEntries.Count == 0 && panelObject != null)
                panelObject.SetActive(false);
        }

        private void ClearBuffs()
        {
            foreach (var entry in _buffEntries)
            {
                if (entry.iconObject != null)
                    Destroy(entry.iconObject);
            }
            // The list is cleared after the loop because removing items from a List during foreach
            // would throw.
            _buffEntries.Clear();
        }

        private void CreateBuffIcon(GameSession.ActiveBuff buff)
        {
            // Without a prefab or container the buff is not tracked at all, so it does not enter
            // _buffEntries either.
            if (buffIconPrefab == null || buffsContainer == null)
                return;

            // The prefab is expected to have children named Icon and TimerText. A missing child
            // leaves that field null, and a null timerText makes UpdateBuffTimer skip this icon.
            GameObject iconObj = Instantiate(buffIconPrefab, buffsContainer);

            BuffIconEntry entry = new BuffIconEntry
            {
                buff = buff,
                iconObject = iconObj,
                iconImage = iconObj.transform.Find("Icon")?.GetComponent<Image>(),
                timerText = iconObj.transform.Find("TimerText")?.GetComponent<TextMeshProUGUI>(),
                tooltipTrigger = iconObj.GetComponent<BuffTooltipTrigger>()
            };

            // Tooltip-Daten setzen
            if (entry.tooltipTrigger != null)
            {
                entry.tooltipTrigger.buffLabel = buff.Label;
                entry.tooltipTrigger.buffValue = FormatBuffValue(buff.Value);
            }

            // Fills the label before the first Update tick, so a new icon does not show the
            // prefab's placeholder text until then.
            UpdateBuffTimer(entry);
            _buffEntries.Add(entry);
        }

        private void UpdateTimers()
        {
            foreach (var entry in _buffEntries)
            {
                UpdateBuffTimer(entry);
            }
        }

        private void UpdateBuffTimer(BuffIconEntry entry)
        {
            if (entry.timerText == null)
                return;

            TimeSpan remainingTime = entry.buff.ExpiresAt - DateTime.UtcNow;

            if (remainingTime.TotalSeconds <= 0)
            {
                entry.timerText.text = "00:00";
                entry.timerText.color = Color.red;
            }
            else if (remainingTime.TotalHours >= 1)
            {
                // TotalHours is cast to int so durations above 24 hours stay in the hour field;
                // 3725 s gives 1.03 h and prints 01:02:05.
                entry.timerText.text = $"{(int)remainingTime.TotalHours:D2}:{remainingTime.Minutes:D2}:{remainingTime.Seconds:D2}";
                entry.timerText.color = Color.white;
            }
            else
            {
                // Below one hour only minutes and seconds show; for example, 150 s prints 02:30 in
                // yellow because 2.5 minutes is under 5.
                entry.timerText.text = $"{remainingTime.Minutes:D2}:{remainingTime.Seconds:D2}";
                
                // Farbe ändert sich wenn < 5 Minuten
                entry.timerText.color = remainingTime.TotalMinutes < 5 ? Color.yellow : Color.white;
            }
        }

        private void RemoveExpiredBuffs()
        {
            // Expired entries are collected into a separate list first, so the loop can remove
            // them from _buffEntries without modifying the collection it iterates.
            var expiredBuffs = _buffEntries.FindAll(e => e.buff.IsExpired);
            foreach (var expired in expiredBuffs)
            {
                _buffEntries.Remove(expired);
                if (expired.iconObject != null)
                    Destroy(expired.iconObject);
            }

            // Panel verstecken wenn keine Buffs mehr
            if (_buffEntries.Count == 0 && panelObject != null)
                panelObject.SetActive(false);
        }

        /// <summary>
        /// F0 rounds to whole percents, so 0.004 gives +0%, and exactly 0 also gets the plus sign.
        /// </summary>
        private string FormatBuffValue(float value)
        {
            // value = 0.15 -> "+15%"
            // value = -0.08 -> "-8%"
            if (value < 0)
                return $"{value * 100f:F0}%";
            else
                return $"+{value * 100f:F0}%";
        }
    }

    /// <summary>
    /// Tooltip-Daten für Buff-Icon.
    /// </summary>
    public class BuffTooltipTrigger : MonoBehaviour
    {
        [HideInInspector]
        public string buffLabel = "";

        [HideInInspector]
        public string buffValue = "";
    }
}
