using GarveVan.Core;
using UnityEngine;
using UnityEngine.UI;

namespace GarveVan.UI
{
    /// <summary>
    /// HP-Leiste des Spielers im Combat-HUD (Werte aus der GameSession).
    /// </summary>
    public class HealthShieldBar : MonoBehaviour
    {
        [SerializeField] private Slider healthSlider;

        /// <summary>Übernimmt sofort CurrentHP/MaxHP aus der GameSession.</summary>
        public void ForceUpdate()
        {
            var session = GameSession.Instance;
            if (session == null || healthSlider == null) return;
            healthSlider.value = session.MaxHP > 0 ? session.CurrentHP / session.MaxHP : 0f;
        }
    }
}
