using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GarveVan.Tutorial
{
    /// <summary>
    /// Karte einer Fraktion in der Fraktionswahl (Texte werden vom FactionSelectController gesetzt).
    /// </summary>
    public class FactionCard : MonoBehaviour
    {
        public Button cardButton;
        public TMP_Text nameText;
        public TMP_Text descriptionText;
        public TMP_Text bonusText;
        [Tooltip("Rahmen/Hintergrund, der die Auswahl zeigt")]
        public Image highlightImage;
    }
}
