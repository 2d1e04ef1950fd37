using UnityEngine;

namespace GarveVan.UI
{
    /// <summary>
    /// Laufende Statusmeldungen unten im Gameplay-HUD.
    /// </summary>
    public class StatusTickerUI : MonoBehaviour
    {
    }
}
