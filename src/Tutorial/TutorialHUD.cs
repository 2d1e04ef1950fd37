/*
 * Shows the current tutorial objective (title and text) and a checklist with tick marks. Item
 * texts and done flags sit in two parallel lists that SetChecklist rebuilds together, so an index
 * means the same item in both. Every change redraws the whole checklist text.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

namespace GarveVan.Tutorial
{
    /// <summary>
    /// Missions-Anzeige im Tutorial: Ziel (Titel + Text) und Checkliste mit Haken.
    /// </summary>
    public class TutorialHUD : MonoBehaviour
    {
        public static TutorialHUD Instance { get; private set; }

        [SerializeField] private TMP_Text objectiveTitle;
        [SerializeField] private TMP_Text objectiveText;
        [SerializeField] private TMP_Text checklistText;

        /// <summary>
        /// Matched by index with _done, and both lists always hold the same number of entries.
        /// </summary>
        private readonly List<string> _items = new List<string>();
        private readonly List<bool> _done = new List<bool>();

        private void Awake()
        {
            Instance = this;
        }

        public void SetObjective(string title, string text)
        {
            if (objectiveTitle != null) objectiveTitle.text = title;
            if (objectiveText != null) objectiveText.text = text;
        }

        /// <summary>Neue Checkliste, alle Punkte offen.</summary>
        public void SetChecklist(string[] items)
        {
            _items.Clear();
            _done.Clear();
            // A null array throws here. Duplicate texts are allowed, since items are tracked by
            // position rather than text.
            foreach (var item in items)
            {
                _items.Add(item);
                _done.Add(false);
            }
            RenderChecklist();
        }

        /// <summary>Hakt einen Punkt ab (oder wieder auf); ein Index außerhalb der Liste wird ignoriert.</summary>
        public void CheckItem(int index, bool done)
        {
            // Example: with 3 items, indexes 0 to 2 are accepted, while 3 or -1 returns without
            // changing anything.
            if (index < 0 || index >= _items.Count) return;
            _done[index] = done;
            RenderChecklist();
        }

        private void RenderChecklist()
        {
            // With no text target the state is still stored; only the drawing is skipped.
            if (checklistText == null) return;
            var sb = new StringBuilder();
            for (int i = 0; i < _items.Count; i++)
                sb.AppendLine($"{(_done[i] ? "✓" : "○")} {_items[i]}");
            checklistText.text = sb.ToString();
        }
    }
}
