using GarveVan.Core;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GarveVan.Tutorial
{
    /// <summary>
    /// Warp-Gate im Tutorial. Erkennung via gateName → setzt GameSession.TargetSectorId → meldet Ziel "Game" an die Tutorial-Mission.
    /// Fallback-Scene greift wenn kein DB-Eintrag gefunden wird (z.B. Hangar bei Tutorial-Ende).
    /// </summary>
    public class TutorialGate : MonoBehaviour
    {
        [Header("Sprungziel")]
        [Tooltip("Gate-Name exakt wie in der DB (sector_connections.gate_name). Wird zur Laufzeit aufgelöst.")]
        [SerializeField] private string gateName = "";
        [Tooltip("Fallback: direkt eine Scene laden wenn kein DB-Eintrag gefunden (z.B. Hangar für Tutorial-Ende)")]
        [SerializeField] private string fallbackScene = "Hangar";
        [SerializeField] private ParticleSystem warpEffect;

        private void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Player")) return;

            warpEffect?.Play();

            string target = fallbackScene;

            GameSession session = GameSession.Instance;
            // Empty gateName or no session skips the lookup and keeps fallbackScene.
            if (!string.IsNullOrEmpty(gateName) && session != null)
            {
                int sectorId = session.GetTargetSector(gateName);
                // Only a positive id counts as found; otherwise the fallback scene stays and
                // TargetSectorId is untouched.
                if (sectorId > 0)
                {
                    // Set before the mission is notified of "Game".
                    session.TargetSectorId = sectorId;
                    target = "Game";
                }
            }

            // Without a TutorialMission instance, only the effect plays.
            TutorialMission.Instance?.OnGateReached(target);
        }

        /// <summary>Aktiviert/deaktiviert das Gate (z.B. wenn Mission noch nicht abgeschlossen).</summary>
        public void SetActive(bool active) => gameObject.SetActive(active);
    }
}
