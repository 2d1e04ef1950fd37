using UnityEngine;

namespace GarveVan.Network
{
    /// <summary>
    /// Chat-Verbindung des Spielers. Wird vom BootController einmalig erstellt und überlebt
    /// Szenenwechsel (DontDestroyOnLoad).
    /// </summary>
    public class ChatClient : MonoBehaviour
    {
        public static ChatClient Instance { get; private set; }

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Debug.LogWarning("[ChatClient] Duplikat gefunden - zerstöre dieses GameObject");
                Destroy(gameObject);
                return;
            }
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }
}
