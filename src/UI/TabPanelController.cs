using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace GarveVan.UI
{
    /// <summary>
    /// Generic tab switcher. Each entry has a button + content panel.
    /// Only the active tab's panel is shown; inactive ones are hidden.
    /// Color swap on buttons.
    /// 
    /// Usage:
    ///   1. Put on a parent GameObject that holds the two panels
    ///   2. Assign tab entries in Inspector
    ///   3. Subclass for custom tab change actions
    /// </summary>
    public class TabPanelController : MonoBehaviour
    {
        [Header("Tabs (Reihenfolge = Anzeigereihenfolge)")]
        public TabEntry[] tabs = System.Array.Empty<TabEntry>();

        [Header("Farben")]
        public Color activeColor   = new Color(0.20f, 0.45f, 0.75f);
        public Color inactiveColor = new Color(0.10f, 0.12f, 0.18f);

        [Header("Text-Farben (optional)")]
        public Color activeTextColor   = Color.white;
        public Color inactiveTextColor = new Color(0.60f, 0.65f, 0.70f);

        protected int _activeIndex = -1;

        /// <summary>Currently active tab index. -1 if none active yet.</summary>
        public int ActiveIndex => _activeIndex;

        protected virtual void Awake()
        {
            for (int i = 0; i < tabs.Length; i++)
            {
                int idx = i;
                // Copying i into idx gives each lambda its own index; capturing i would make every
                // button switch to tabs.Length.
                tabs[i].tabButton?.onClick.AddListener(() => SwitchTo(idx));
            }
        }

        private void Start()
        {
            if (tabs.Length > 0)
                SwitchTo(0);
        }

        /// <summary>Switch to tab at index.</summary>
        public void SwitchTo(int index)
        {
            // Out-of-range indexes are ignored without changing the active tab or calling
            // OnTabChanged.
            if (index < 0 || index >= tabs.Length)
                return;

            _activeIndex = index;

            for (int i = 0; i < tabs.Length; i++)
            {
                bool isActive = (i == index);

                // Toggle content panel
                if (tabs[i].tabContent != null)
                    tabs[i].tabContent.SetActive(isActive);

                // Color swap on button
                Button btn = tabs[i].tabButton;
                if (btn != null)
                {
                    var colors = btn.colors;
                    colors.normalColor      = isActive ? activeColor : inactiveColor;
                    // The inactive highlight is the inactive colour raised by 0.05 per channel,
                    // e.g. (0.10, 0.12, 0.18) becomes (0.15, 0.17, 0.23).
                    colors.highlightedColor = isActive ? activeColor : new Color(inactiveColor.r + 0.05f, inactiveColor.g + 0.05f, inactiveColor.b + 0.05f);
                    colors.selectedColor    = activeColor;
                    btn.colors = colors;

                    // Text color swap
                    var textComp = btn.GetComponentInChildren<TextMeshProUGUI>();
                    if (textComp != null)
                        textComp.color = isActive ? activeTextColor : inactiveTextColor;
                }
            }

            // Runs on every call, including a switch to the tab already active.
            OnTabChanged(_activeIndex);
        }

        /// <summary>Switch to tab by content panel name.</summary>
        public void SwitchTo(string contentName)
        {
            for (int i = 0; i < tabs.Length; i++)
            {
                // Case-insensitive match; the first panel with that name wins, and an unknown name
                // does nothing.
                if (tabs[i].tabContent != null && tabs[i].tabContent.name.Equals(contentName, System.StringComparison.OrdinalIgnoreCase))
                {
                    SwitchTo(i);
                    return;
                }
            }
        }

        /// <summary>Override: called after tab switch.</summary>
        protected virtual void OnTabChanged(int index) { }

        [System.Serializable]
        public class TabEntry
        {
            public Button tabButton;
            public GameObject tabContent;
        }
    }
}
