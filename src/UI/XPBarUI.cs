/*
 * Keeps the fame bar and an optional skill-training display in step with GameSession. Refresh runs
 * when the component is enabled and then every updateInterval seconds of unscaled time, and it can
 * also be called directly. It always fills the fame bar and labels first. It then shows the skill
 * elements if an unfinished training exists, and hides them otherwise. skillBar may be the same
 * Slider as ruhmBar. In that case skill mode overwrites the value and colour set for fame in the
 * same refresh, and hiding skill mode never deactivates the shared slider.
 */
using GarveVan.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GarveVan.UI
{
/// <summary>
/// Steuert die XP/Ruhm-Leiste im HUD.
/// Zeigt immer den Ruhm-Fortschritt und zusätzlich den
/// Skill-Training-Fortschritt, wenn ein Skill trainiert wird.
/// </summary>
public class XPBarUI : MonoBehaviour
{
    private enum BarMode { Ruhm, Skill }

    [Header("Ruhm-Modus")]
    [Tooltip("Fortschrittsbalken für Ruhm/Level")]
    public Slider ruhmBar;
    [Tooltip("Text links: 'Level 12' oder 'Level X'")]
    public TextMeshProUGUI levelLabel;
    [Tooltip("Text rechts: '1250 / 2000 Ruhm'")]
    public TextMeshProUGUI ruhmLabel;

    [Header("Skill-Modus")]
    [Tooltip("Fortschrittsbalken für Skill-Training (kann dasselbe Slider-Objekt sein)")]
    public Slider skillBar;
    [Tooltip("Skill-Name + Level: 'Bergbau III'")]
    public TextMeshProUGUI skillNameLabel;
    [Tooltip("Verbleibende Zeit: '4h 23m verbleibend'")]
    public TextMeshProUGUI skillTimerLabel;

    [Header("Optionaler Skill-Hinweis")]
    [Tooltip("Kleines Icon/Badge das anzeigt ob Skill-Training aktiv ist (optional)")]
    public GameObject skillActiveIndicator;

    [Header("Farben")]
    [Tooltip("Balkenfarbe im Ruhm-Modus")]
    public Color ruhmColor = new Color(0.2f, 0.7f, 1f);
    [Tooltip("Balkenfarbe im Skill-Modus")]
    public Color skillColor = new Color(0.4f, 1f, 0.4f);
    [Tooltip("Balkenfarbe wenn Skill fast fertig (<10 Min)")]
    public Color skillNearlyDoneColor = new Color(1f, 0.85f, 0.2f);

    [Header("Update-Intervall")]
    [Tooltip("Sekunden zwischen Updates (1.0 reicht da Sekunden-Timer)")]
    public float updateInterval = 1f;

    /// <summary>
    /// Records which mode the last Refresh applied.
    /// </summary>
    private BarMode _currentMode = BarMode.Ruhm;
    /// <summary>
    /// Starts at 0, so the first timed refresh waits until unscaledTime reaches updateInterval;
    /// OnEnable covers the first display.
    /// </summary>
    private float _lastUpdate;

    private void OnEnable()
    {
        Refresh();
    }

    private void Update()
    {
        // Unscaled time keeps the countdown moving while Time.timeScale is 0.
        if (Time.unscaledTime - _lastUpdate < updateInterval) return;
        _lastUpdate = Time.unscaledTime;
        Refresh();
    }

    /// <summary>Aktualisiert die Anzeige sofort — nach Ruhm-Änderungen extern aufrufen.</summary>
    public void Refresh()
    {
        var session = GameSession.Instance;
        // Without a session nothing is touched, and every element keeps what it last showed.
        if (session == null) return;

        // Fame is drawn before the skill branch, so on a shared slider the skill values win.
        ShowRuhmMode(session);

        // Prüfe ob Skill trainiert wird
        var training = session.CurrentSkillTraining;
        // A training that is missing or already complete counts as no training.
        bool skillTraining = training != null && !training.IsComplete;

        if (skillTraining)
            ShowSkillMode(training);
        else
            HideSkillMode();
    }

    // -------------------------------------------------------------------------
    // Private
    // -------------------------------------------------------------------------

    private void ShowRuhmMode(GameSession session)
    {
        // Ruhm-Elemente sichtbar
        if (ruhmBar != null) ruhmBar.gameObject.SetActive(true);

        // Progress berechnen
        float progress = session.RuhmToNextLevel > 0
            ? Mathf.Clamp01((float)session.Ruhm / session.RuhmToNextLevel)
            : 1f;

        // Slider
        if (ruhmBar != null)
        {
            // 1250 of 2000 gives 0.625. A RuhmToNextLevel of zero or less shows a full bar instead
            // of dividing by zero.
            ruhmBar.value = progress;
            SetBarColor(ruhmBar, ruhmColor);
        }

        // Labels
        if (levelLabel != null)
            levelLabel.text = $"Level {session.Level}";
        // N0 adds the current culture's digit grouping, so 1250 shows as "1,250" under en-US.
        if (ruhmLabel != null)
            ruhmLabel.text = $"{session.Ruhm:N0} / {session.RuhmToNextLevel:N0} Ruhm";
    }

    private void ShowSkillMode(GameSession.ActiveSkillTraining training)
    {
        _currentMode = BarMode.Skill;

        // Separates Skill-Slider-Objekt einblenden
        // (falls skillBar == ruhmBar, nur Farbe/Labels tauschen)
        if (skillBar != null && skillBar != ruhmBar)
            skillBar.gameObject.SetActive(true);
        if (skillNameLabel != null) skillNameLabel.gameObject.SetActive(true);
        if (skillTimerLabel != null) skillTimerLabel.gameObject.SetActive(true);
        if (skillActiveIndicator != null) skillActiveIndicator.SetActive(true);

        float progress = training.Progress;
        var remaining = training.Remaining;
        // Under ten minutes left, the bar switches to skillNearlyDoneColor. At 9m 30s it uses that
        // colour, and so does any zero or negative remaining time.
        bool nearlyDone = remaining.TotalMinutes < 10;

        Color barColor = nearlyDone ? skillNearlyDoneColor : skillColor;

        if (skillBar != null)
        {
            skillBar.value = progress;
            SetBarColor(skillBar, barColor);
        }

        if (skillNameLabel != null)
            skillNameLabel.text = $"{training.SkillName} {RomanLevel(training.TargetLevel)}";

        if (skillTimerLabel != null)
            skillTimerLabel.text = FormatRemaining(remaining);
    }

    private void HideSkillMode()
    {
        _currentMode = BarMode.Ruhm;

        // A slider shared with ruhmBar stays active because the fame display still needs it.
        if (skillBar != null && skillBar != ruhmBar)
            skillBar.gameObject.SetActive(false);
        if (skillNameLabel != null) skillNameLabel.gameObject.SetActive(false);
        if (skillTimerLabel != null) skillTimerLabel.gameObject.SetActive(false);
        if (skillActiveIndicator != null) skillActiveIndicator.SetActive(false);
    }

    /// <summary>
    /// Tints the Image on the slider's fill rect; it does nothing if there is no fill rect or no
    /// Image on it.
    /// </summary>
    private static void SetBarColor(Slider slider, Color color)
    {
        if (slider.fillRect != null)
        {
            var img = slider.fillRect.GetComponent<Image>();
            if (img != null) img.color = color;
        }
    }

    /// <summary>
    /// TotalHours is cast rather than using Hours, so days roll into the hour count: 26h 5m shows
    /// as "26h 5m verbleibend". 90 s gives "1m 30s verbleibend", 45 s gives "45s verbleibend", and
    /// zero or negative gives "fertig".
    /// </summary>
    private static string FormatRemaining(System.TimeSpan span)
    {
        if (span <= System.TimeSpan.Zero) return "fertig";
        if (span.TotalHours >= 1)
            return $"{(int)span.TotalHours}h {span.Minutes}m verbleibend";
        if (span.TotalMinutes >= 1)
            return $"{span.Minutes}m {span.Seconds}s verbleibend";
        return $"{span.Seconds}s verbleibend";
    }

    /// <summary>
    /// Only levels 1 to 10 become Roman numerals; 0, negatives and 11 or more print as plain
    /// digits.
    /// </summary>
    private static string RomanLevel(int level) => level switch
    {
        1 => "I", 2 => "II", 3 => "III", 4 => "IV", 5 => "V",
        6 => "VI", 7 => "VII", 8 => "VIII", 9 => "IX", 10 => "X",
        _ => level.ToString()
    };
}
}
