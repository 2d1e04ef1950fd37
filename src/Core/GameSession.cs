/*
 * Holds the player's per-session state (login, sector, progress, ship, quests, buffs, skill
 * training) in one instance that is kept across scene loads. Awake keeps the first instance and
 * destroys any later copy. Setting CurrentSectorKey or Token also writes the value to PlayerPrefs,
 * so code reading those keys sees the latest value. GateConnections maps gate names to target
 * sector IDs, with 0 meaning none. The nested types compute expiry, remaining time and progress on
 * each read from UTC timestamps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GarveVan.Core
{
    /// <summary>
    /// Sitzungsdaten des Spielers (Login, Schiff, Fortschritt, Quests, Buffs).
    /// Überlebt Szenenwechsel (DontDestroyOnLoad). Sektor und Token liegen zusätzlich in den
    /// PlayerPrefs ("sc_current_sector", "sc_auth_token"), wo EnemySpawner sie liest.
    /// </summary>
    public class GameSession : MonoBehaviour
    {
        /// <summary>
        /// Assigned only in Awake by the first instance to wake. It stays null until then, so
        /// callers check it before use.
        /// </summary>
        public static GameSession Instance { get; private set; }

        // ── Login & Sektor ────────────────────────────────────────────────

        private string _currentSectorKey = "";
        private string _token = "";

        public string CurrentSectorKey
        {
            get => _currentSectorKey;
            // The field keeps the value exactly as given, including null, while PlayerPrefs stores
            // "" for null. After setting null, the property and the stored pref therefore differ.
            set { _currentSectorKey = value; PlayerPrefs.SetString("sc_current_sector", value ?? ""); }
        }

        public string Token
        {
            get => _token;
            set { _token = value; PlayerPrefs.SetString("sc_auth_token", value ?? ""); }
        }

        public string SpawnSectorId { get; set; }
        public int TargetSectorId { get; set; }
        public string Username { get; set; } = "";
        public int FactionId { get; set; }
        public bool IsNewPlayer { get; set; } = true;

        /// <summary>Sprung-Verbindungen: Gate-Name → Ziel-Sektor-ID (sector_connections).</summary>
        public Dictionary<string, int> GateConnections { get; } = new Dictionary<string, int>();

        // ── Fortschritt ───────────────────────────────────────────────────

        public int Level { get; set; } = 1;
        public long Ruhm { get; set; }
        public long RuhmToNextLevel { get; set; }

        // ── Schiff ────────────────────────────────────────────────────────

        public float CurrentHP { get; set; }
        public float MaxHP { get; set; }
        public float CurrentEnergy { get; set; }
        public float MaxEnergy { get; set; }
        public string CurrentShipName { get; set; } = "";
        public string CurrentShipClass { get; set; } = "";

        // ── Quests, Buffs, Skills ─────────────────────────────────────────

        public List<ActiveQuest> CurrentQuests { get; } = new List<ActiveQuest>();
        public List<ActiveBuff> ActiveBuffs { get; } = new List<ActiveBuff>();
        public ActiveSkillTraining CurrentSkillTraining { get; set; }

        private void Awake()
        {
            // A later copy destroys its own GameObject and returns before touching Instance, so
            // the first session and its data stay in place.
            if (Instance != null && Instance != this)
            {
                Debug.LogWarning("[GameSession] Duplikat gefunden - zerstöre dieses GameObject");
                Destroy(gameObject);
                return;
            }
            Instance = this;
            DontDestroyOnLoad(gameObject);
            Debug.Log("[GameSession] Initialisiert (DontDestroyOnLoad).");
        }

        /// <summary>
        /// Liefert die Ziel-Sektor-ID eines Sprung-Gates, 0 wenn das Gate unbekannt ist.
        /// </summary>
        public int GetTargetSector(string gateName)
        {
            // The null check is needed because Dictionary.TryGetValue throws on a null key.
            // Unknown gates and null both yield 0, so callers must treat 0 as "no target".
            return gateName != null && GateConnections.TryGetValue(gateName, out int sectorId) ? sectorId : 0;
        }

        // ── Datentypen ────────────────────────────────────────────────────

        public class ActiveQuest
        {
            public string Title { get; set; } = "";
            public int RequiredProgress { get; set; }
            public int CurrentProgress { get; set; }
            public List<QuestObjective> Objectives { get; set; } = new List<QuestObjective>();
        }

        public class QuestObjective
        {
            public string Text { get; set; } = "";
            public bool IsCompleted { get; set; }
        }

        public class ActiveBuff
        {
            public string BuffKey { get; set; } = "";
            public string Label { get; set; } = "";
            /// <summary>Anteil, z.B. 0.15 = +15%.</summary>
            public float Value { get; set; }
            /// <summary>Ablaufzeit in UTC.</summary>
            public DateTime ExpiresAt { get; set; }
            /// <summary>
            /// Compared against UtcNow, so ExpiresAt must be set in UTC. A local-time value would
            /// shift the expiry by the UTC offset.
            /// </summary>
            public bool IsExpired => DateTime.UtcNow >= ExpiresAt;
        }

        public class ActiveSkillTraining
        {
            public string SkillName { get; set; } = "";
            public int TargetLevel { get; set; }
            /// <summary>Start- und Endzeit in UTC.</summary>
            public DateTime StartedAt { get; set; }
            public DateTime EndsAt { get; set; }

            /// <summary>
            /// Not clamped, so this turns negative once EndsAt has passed.
            /// </summary>
            public TimeSpan Remaining => EndsAt - DateTime.UtcNow;
            public bool IsComplete => DateTime.UtcNow >= EndsAt;

            public float Progress
            {
                get
                {
                    double total = (EndsAt - StartedAt).TotalSeconds;
                    // Example: start 10:00, end 10:10 (600 s), now 10:03 gives 180/600 = 0.3. A
                    // zero or negative duration reports 1 instead of dividing by zero. The clamp
                    // pins values before the start to 0 and after the end to 1.
                    return total <= 0 ? 1f : Mathf.Clamp01((float)((DateTime.UtcNow - StartedAt).TotalSeconds / total));
                }
            }
        }
    }
}
