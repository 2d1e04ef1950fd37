/*
 * Rebuilds the quest text from the session's current quests every frame: each quest's title, its
 * progress when a target is set, then one line per objective marked done or open.
 */
using System.Text;
using GarveVan.Core;
using TMPro;
using UnityEngine;

namespace GarveVan.UI
{
    /// <summary>
    /// Zeigt die laufenden Quests der GameSession (Titel, Fortschritt, Ziele mit Haken).
    /// </summary>
    public class QuestTrackerUI : MonoBehaviour
    {
        [SerializeField] private TMP_Text questText;

        private void Update()
        {
            var session = GameSession.Instance;
            if (session == null || questText == null) return;

            var sb = new StringBuilder();
            foreach (var quest in session.CurrentQuests)
            {
                sb.Append(quest.Title);
                // Quests with a required progress of zero or less show only their title, e.g.
                // "Scout" rather than "Scout (0/0)".
                if (quest.RequiredProgress > 0)
                    sb.Append($" ({quest.CurrentProgress}/{quest.RequiredProgress})");
                sb.AppendLine();
                foreach (var objective in quest.Objectives)
                    sb.AppendLine($"{(objective.IsCompleted ? "✓" : "○")} {objective.Text}");
            }
            questText.text = sb.ToString();
        }
    }
}
