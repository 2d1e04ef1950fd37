using UnityEngine;

namespace GarveVan.UI
{
    /// <summary>
    /// Chat-Fenster im Social-Canvas.
    /// </summary>
    public class ChatWindow : MonoBehaviour
    {
    }
}
