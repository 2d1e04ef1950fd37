/*
 * Fills name, level, HP and energy texts from the game session each time the panel is enabled,
 * with no refresh while it stays open.
 */
using GarveVan.Core;
using TMPro;
using UnityEngine;

namespace GarveVan.UI
{
    /// <summary>
    /// Name, Level, HP und Energie des Spielers; wird beim Aktivieren aus der GameSession befüllt.
    /// </summary>
    public class PlayerInfoPanel : MonoBehaviour
    {
        [SerializeField] private TMP_Text nameText;
        [SerializeField] private TMP_Text levelText;
        [SerializeField] private TMP_Text hpText;
        [SerializeField] private TMP_Text energyText;

        private void OnEnable()
        {
            var session = GameSession.Instance;
            // Without a session the texts keep whatever they showed before.
            if (session == null) return;

            if (nameText != null) nameText.text = session.Username;
            if (levelText != null) levelText.text = $"Level {session.Level}";
            if (hpText != null) hpText.text = $"{session.CurrentHP:F0} / {session.MaxHP:F0}";
            // Both pairs show current over maximum, formatted with no decimal places.
            if (energyText != null) energyText.text = $"{session.CurrentEnergy:F0} / {session.MaxEnergy:F0}";
        }
    }
}
