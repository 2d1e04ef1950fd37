/*
 * On Start it picks a sector key, fetches that sector's spawn list over HTTP, and parses it with
 * JsonUtility through a wrapper class. It converts the NPC entries into SpawnEntry objects and
 * spawns each group once. Every spawned object gets any missing physics and movement components,
 * its own AIBehaviorConfig, an enemy radar marker and a Health hookup. Deaths come back through
 * EnemyAI.OnDied to HandleEnemyDied, which finds the owning entry through its instances list.
 * After respawnSec seconds, a replacement is spawned with SpawnSingle. _entries and those
 * per-entry lists are the shared state linking each AI to its group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GarveVan.Weapons;
using GarveVan.UI;
using UnityEngine;
using UnityEngine.Networking;

namespace GarveVan.Enemys
{
    /// <summary>
    /// Lädt Spawn-Konfiguration vom Admin-Server API und spawnt
    /// dynamisch Gegner-Gruppen in der Szene.
    ///
    /// Ablauf:
    ///  1. Start() → GET /sectors/{key}/spawns
    ///  2. Jede Spawn-Gruppe wird als Cluster instanziiert
    ///  3. EnemyAI + GarveVan.Weapons.Health + RadarBlip werden hinzugefügt
    ///  4. Nach Tod → respawn nach "respawnSec" Sekunden (optional)
    ///
    /// Setup (pro Sektor-Szene):
    ///  1. GameObject "EnemySpawner" erstellen
    ///  2. Dieses Script hinzufügen
    ///  3. SectorKey setzen (leer = aus PlayerPrefs "sc_current_sector" lesen)
    ///  4. enemyPrefabMap: Ship-Prefab-Zuordnung (shipPrefabName → Prefab)
    /// </summary>
    public class EnemySpawner : MonoBehaviour
    {
        [Header("Konfiguration")]
        [Tooltip("Sektorschlüssel – leer = aus SectorData.CurrentSectorKey")]
        public string sectorKey = "";

        [Tooltip("Prefab-Fallback wenn kein Mapping gefunden")]
        public GameObject defaultEnemyPrefab;

        /// <summary>
        /// Checked before Resources in ResolvePrefab. The first entry whose name matches and whose
        /// prefab is set wins.
        /// </summary>
        [Tooltip("Optionales manuelles Mapping: PrefabName → Prefab (für schnelles Testen ohne Resources/)")]
        public PrefabMapping[] enemyPrefabOverrides = Array.Empty<PrefabMapping>();

        [Serializable]
        public struct PrefabMapping
        {
            public string     prefabName;   // z.B. "Enemy_FighterA"
            public GameObject prefab;
        }

        // ------------------------------------------------------------
        // Laufzeit
        // ------------------------------------------------------------
        private readonly List<SpawnEntry>  _entries = new();
        /// <summary>
        /// Every spawned AI is added here, and it is removed again in HandleEnemyDied.
        /// </summary>
        private readonly List<EnemyAI>     _alive   = new();
        private bool                       _loaded;

        // ------------------------------------------------------------
        // Lifecycle
        // ------------------------------------------------------------

        private void Start()
        {
            // An empty field falls back to the PlayerPrefs value, and then to a fixed default key
            // if that preference was never set.
            string key = string.IsNullOrEmpty(sectorKey)
                ? PlayerPrefs.GetString("sc_current_sector", "alpha-prime")
                : sectorKey;

            StartCoroutine(LoadAndSpawn(key));
        }

        // ------------------------------------------------------------
        // API-Abfrage
        // ------------------------------------------------------------

        private IEnumerator LoadAndSpawn(string key)
        {
            // The base URL and bearer token come from PlayerPrefs. An empty token means the
            // request is sent without an Authorization header.
            string authUrl = PlayerPrefs.GetString("sc_auth_url", "http://203.0.113.10:7800");
            string token   = PlayerPrefs.GetString("sc_auth_token", "");
            // The key is escaped so characters such as spaces or slashes stay inside one path
            // segment.
            string url     = $"{authUrl}/sectors/{Uri.EscapeDataString(key)}/spawns";

            Debug.Log($"[EnemySpawner] Lade Spawns: {url}");

            using var req = UnityWebRequest.Get(url);
            if (!string.IsNullOrEmpty(token))
                req.SetRequestHeader("Authorization", $"Bearer {token}");

            yield return req.SendWebRequest();

            // On any network or HTTP failure the coroutine ends here and nothing is spawned.
            if (req.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning($"[EnemySpawner] Fehler: {req.error}");
                yield break;
            }

            // Wrapper hinzufügen für JsonUtility (unterstützt keine rohen Arrays)
            SpawnResponseWrapper wrapper = new SpawnResponseWrapper();
            try
            {
                // JsonUtility cannot parse a top-level array, so the body is embedded as a field.
                // Example: [{...},{...}] becomes {"items":[{...},{...}]}, which fills
                // SpawnResponseWrapper.items.
                string wrappedJson = "{\"items\":" + req.downloadHandler.text + "}";
                wrapper = JsonUtility.FromJson<SpawnResponseWrapper>(wrappedJson) ?? new SpawnResponseWrapper();
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[EnemySpawner] JSON-Fehler: {e.Message}");
                yield break;
            }

            // Cleared first so the entry list reflects only this response.
            _entries.Clear();
            // A null or empty spawnType counts as NPC, as does exactly "npc". Any other value
            // skips the entry.
            foreach (var dto in wrapper.items)
            {
                // Nur NPC-Spawns (spawnType ist null = implizit NPC)
                if (!string.IsNullOrEmpty(dto.spawnType) && dto.spawnType != "npc")
                    continue;

                _entries.Add(BuildEntry(dto));
            }

            _loaded = true;
            Debug.Log($"[EnemySpawner] {_entries.Count} Spawn-Gruppen für Sektor '{key}'");

            // Each group is spawned once here. Later spawns only come from respawns.
            foreach (var entry in _entries)
                SpawnGroup(entry);
        }

        // ------------------------------------------------------------
        // Gruppe spawnen
        // ------------------------------------------------------------

        private void SpawnGroup(SpawnEntry entry)
        {
            // Returns null only when there is no matching override, no Resources asset and no
            // defaultEnemyPrefab. The whole group is then skipped.
            var prefab = ResolvePrefab(entry.shipPrefab);
            if (prefab == null)
            {
                Debug.LogWarning($"[EnemySpawner] Kein Prefab für '{entry.shipPrefab}' – übersprungen.");
                return;
            }

            Debug.Log($"[EnemySpawner] Spawne Gruppe '{entry.displayLabel ?? entry.npcType}': " +
                      $"{entry.npcCount}x '{entry.shipPrefab}' @ {entry.center} (Radius {entry.radius}m)");

            for (int i = 0; i < entry.npcCount; i++)
            {
                // Picks a point inside a sphere of the group radius around the center, then
                // replaces its height with the center height plus or minus 20, whatever the
                // radius. Example: center (100, 0, 0), radius 50 gives x and z within 50 of the
                // center, and y between -20 and 20.
                Vector3    pos     = entry.center + UnityEngine.Random.insideUnitSphere * entry.radius;
                pos.y = entry.center.y + UnityEngine.Random.Range(-20f, 20f);

                var go  = Instantiate(prefab, pos, Quaternion.identity);
                // The index suffix makes names unique within a group, such as "Raiders_0",
                // "Raiders_1". The label falls back to npcType when displayLabel is null.
                go.name = $"{entry.displayLabel ?? entry.npcType}_{i}";

                // Sicherstellen: Rigidbody existiert
                if (go.GetComponent<Rigidbody>() == null)
                {
                    var rb = go.AddComponent<Rigidbody>();
                    rb.useGravity = false;
                    // A kinematic, gravity-free body is only added when the prefab has none, so it
                    // does not push the ship around.
                    rb.isKinematic = true;  // Keine Physik-Interferenz mit Bewegung
                    Debug.Log($"[EnemySpawner] Rigidbody hinzugefügt für '{go.name}'");
                }

                // Sicherstellen: Collider existiert (erforderlich für Health-Hit-Detection)
                if (go.GetComponent<Collider>() == null)
                {
                    // A trigger sphere of radius 5 is the fallback when the prefab brings no
                    // collider of its own.
                    var col = go.AddComponent<SphereCollider>();
                    col.radius = 5f;
                    col.isTrigger = true;
                    Debug.Log($"[EnemySpawner] SphereCollider hinzugefügt für '{go.name}'");
                }

                // Sicherstellen: EnemyMovementController existiert
                if (go.GetComponent<EnemyMovementController>() == null)
                {
                    go.AddComponent<EnemyMovementController>();
                }

                // EnemyAI mit Config verdrahten
                var ai = go.GetComponent<EnemyAI>();
                if (ai == null)
                {
                    ai = go.AddComponent<EnemyAI>();
                }

                // A new config asset is made for every instance, so changing one enemy's config
                // does not affect others in the group.
                var cfg = ScriptableObject.CreateInstance<AIBehaviorConfig>();
                ApplyConfig(cfg, entry);
                ai.config = cfg;
                // Hit points scale with the damage modifier. Example: damageMod 1.5 gives 750, and
                // 0.5 gives 250.
                ai.maxHp = 500f * entry.damageMod;

                // Layer auf "Enemy" setzen falls vorhanden
                int enemyLayer = LayerMask.NameToLayer("Enemy");
                // LayerMask.NameToLayer returns -1 when no "Enemy" layer is defined, and the
                // prefab's layer is then kept.
                if (enemyLayer >= 0) go.layer = enemyLayer;

                // RadarBlipMarker als Enemy markieren
                var blip = go.GetComponent<RadarBlipMarker>();
                if (blip == null)
                {
                    blip = go.AddComponent<RadarBlipMarker>();
                }
                // Set on both new and existing markers, so a prefab's own marker is forced to
                // Enemy as well.
                blip.blipType = RadarBlipType.Enemy;

                // Health-Initialisierung + Tod-Callback
                var hp = go.GetComponentInChildren<Health>(true);
                if (hp != null)
                {
                    hp.Initialize(ai.maxHp);
                    // Bridges Health death to the AI with a lethal hit so the AI's own death path
                    // runs. The null check skips an AI object that Unity has already destroyed.
                    hp.OnDeath += () => { if (ai != null) ai.TakeDamage(float.MaxValue); };
                }

                // Prüfung: EnemyWeapon vorhanden?
                var enemyWeapon = go.GetComponent<EnemyWeapon>();
                if (enemyWeapon == null)
                {
                    // Only a warning. The enemy is still spawned and tracked.
                    Debug.LogWarning($"[EnemySpawner] '{go.name}' hat keine EnemyWeapon-Komponente – Feind schießt nicht!");
                }

                // AI tracken und Respawn
                ai.OnDied += HandleEnemyDied;
                _alive.Add(ai);
                entry.instances.Add(ai);

                Debug.Log($"[EnemySpawner] ✓ '{go.name}' gespawnt @ {pos} (Layer: {go.layer})");
            }
        }

        /// <summary>
        /// Finds the owning group by searching each entry's instances. A respawnSec of zero or less
        /// means no replacement is spawned.
        /// </summary>
        private void HandleEnemyDied(EnemyAI ai)
        {
            _alive.Remove(ai);

            // Respawn
            var entry = _entries.Find(e => e.instances.Contains(ai));
            if (entry != null && entry.respawnSec > 0)
            {
                StartCoroutine(RespawnAfter(entry, ai));
            }
        }

        /// <summary>
        /// Waits the group's respawn time, then drops the dead AI from the group and spawns one
        /// replacement. Example: respawnSec 60 brings a new ship about a minute after the death.
        /// </summary>
        private IEnumerator RespawnAfter(SpawnEntry entry, EnemyAI died)
        {
            yield return new WaitForSeconds(entry.respawnSec);
            entry.instances.Remove(died);
            SpawnSingle(entry);
        }

        /// <summary>
        /// Does the same component setup as SpawnGroup for a single ship. Differences: y is exactly
        /// the center height, the name stays the Unity default, and the weapon check is skipped.
        /// Changes to the setup need to be made in both places.
        /// </summary>
        private void SpawnSingle(SpawnEntry entry)
        {
            var prefab = ResolvePrefab(entry.shipPrefab);
            if (prefab == null) return;

            Vector3 pos = entry.center + UnityEngine.Random.insideUnitSphere * entry.radius;
            pos.y       = entry.center.y;

            var go = Instantiate(prefab, pos, Quaternion.identity);

            // Sicherstellen: Rigidbody existiert
            if (go.GetComponent<Rigidbody>() == null)
            {
                var rb = go.AddComponent<Rigidbody>();
                rb.useGravity = false;
                rb.isKinematic = true;
            }

            // Sicherstellen: Collider existiert
            if (go.GetComponent<Collider>() == null)
            {
                var col = go.AddComponent<SphereCollider>();
                col.radius = 5f;
                col.isTrigger = true;
            }

            // Sicherstellen: EnemyMovementController existiert
            if (go.GetComponent<EnemyMovementController>() == null)
            {
                go.AddComponent<EnemyMovementController>();
            }

            var    ai  = go.GetComponent<EnemyAI>();
            if (ai == null) ai = go.AddComponent<EnemyAI>();
            var    cfg = ScriptableObject.CreateInstance<AIBehaviorConfig>();
            ApplyConfig(cfg, entry);
            ai.config = cfg;
            ai.maxHp = 500f * entry.damageMod;

            int enemyLayer = LayerMask.NameToLayer("Enemy");
            if (enemyLayer >= 0) go.layer = enemyLayer;

            // RadarBlipMarker als Enemy
            var blip = go.GetComponent<RadarBlipMarker>();
            if (blip == null)
            {
                blip = go.AddComponent<RadarBlipMarker>();
            }
            blip.blipType = RadarBlipType.Enemy;

            var hp = go.GetComponentInChildren<Health>(true);
            if (hp != null)
            {
                hp.Initialize(ai.maxHp);
                hp.OnDeath += () => { if (ai != null) ai.TakeDamage(float.MaxValue); };
            }

            ai.OnDied += HandleEnemyDied;
            _alive.Add(ai);
            entry.instances.Add(ai);
        }

        // ------------------------------------------------------------
        // Hilfsmethoden
        // ------------------------------------------------------------

        private GameObject ResolvePrefab(string prefabName)
        {
            // 1. Manuelles Mapping
            foreach (var m in enemyPrefabOverrides)
                if (m.prefabName == prefabName && m.prefab != null) return m.prefab;

            // 2. Resources.Load
            var loaded = Resources.Load<GameObject>($"Enemys/{prefabName}");
            if (loaded != null) return loaded;

            // 3. Default
            return defaultEnemyPrefab;
        }

        /// <summary>
        /// Copies the entry's tuning into the config. patrolRadius is 0.8 times the spawn radius,
        /// clamped to 50..400. Example: radius 50 gives 40, raised to 50. Radius 200 gives 160.
        /// Radius 1000 gives 800, capped at 400.
        /// </summary>
        private static void ApplyConfig(AIBehaviorConfig cfg, SpawnEntry e)
        {
            cfg.displayName         = e.npcType;
            cfg.detectionRange      = e.detectionRange;
            cfg.attackRange         = e.attackRange;
            cfg.chaseAbandonRange   = e.chaseAbandonRange;
            cfg.fireRateModifier    = e.fireRateMod;
            cfg.damageModifier      = e.damageMod;
            cfg.speedModifier       = e.speedMod;
            cfg.fleeAtHpPercent     = e.fleeAtHpPct;
            cfg.callsForHelp        = e.callsForHelp;
            cfg.helpCallRadius      = e.helpCallRadius;
            cfg.patrolRadius        = Mathf.Clamp(e.radius * 0.8f, 50f, 400f);

            // String matching is exact and case-sensitive. Any other value, including
            // "Aggressive", falls back to Patrol.
            cfg.personality = e.personality switch
            {
                "aggressive" => AIPersonality.Aggressive,
                "defensive"  => AIPersonality.Defensive,
                "coward"     => AIPersonality.Coward,
                "suicidal"   => AIPersonality.Suicidal,
                _            => AIPersonality.Patrol
            };

            // Unknown or differently cased styles fall back to Orbit.
            cfg.movementStyle = e.movementStyle switch
            {
                "strafe"     => MovementStyle.Strafe,
                "sniper"     => MovementStyle.Sniper,
                "swarm"      => MovementStyle.Swarm,
                "stationary" => MovementStyle.Stationary,
                _            => MovementStyle.Orbit
            };
        }

        /// <summary>
        /// Null strings get the same fallbacks the SpawnEntry fields start with. id, sectorKey,
        /// npcLevel and lootTableId are not carried over. An npcCount of 0 or less spawns nothing
        /// in SpawnGroup.
        /// </summary>
        private static SpawnEntry BuildEntry(SpawnDto dto)
        {
            return new SpawnEntry
            {
                npcType           = dto.npcType ?? "unknown",
                npcCount          = dto.npcCount,
                respawnSec        = dto.respawnSec,
                center            = new Vector3(dto.posX, dto.posY, dto.posZ),
                radius            = dto.radius,
                displayLabel      = dto.displayLabel,
                shipPrefab        = dto.shipPrefab ?? "Enemy_Generic",
                personality       = dto.personality ?? "patrol",
                movementStyle     = dto.movementStyle ?? "orbit",
                detectionRange    = dto.detectionRange,
                attackRange       = dto.attackRange,
                chaseAbandonRange = dto.chaseAbandonRange,
                fireRateMod       = dto.fireRateMod,
                damageMod         = dto.damageMod,
                speedMod          = dto.speedMod,
                fleeAtHpPct       = dto.fleeAtHpPct,
                callsForHelp      = dto.callsForHelp,
                helpCallRadius    = dto.helpCallRadius,
                xpReward          = dto.xpReward,
                creditRewardMin   = dto.creditRewardMin,
                creditRewardMax   = dto.creditRewardMax
            };
        }

        // ------------------------------------------------------------
        // DTO-Klassen
        // ------------------------------------------------------------

        // Wrapper für die API-Response (JSON-Array wird als "items" eingebettet)
        [Serializable]
        private class SpawnResponseWrapper
        {
            /// <summary>
            /// Starts empty so the object is valid even before parsing.
            /// </summary>
            public SpawnDto[] items = Array.Empty<SpawnDto>();
        }

        [Serializable]
        private class SpawnDto
        {
            public int    id;
            public string sectorKey;
            /// <summary>
            /// Compared in LoadAndSpawn, where any value other than empty or "npc" skips the entry.
            /// </summary>
            public string spawnType;        // leer oder "npc" = NPC-Spawn
            public string npcType;
            public int    npcLevel;
            public int    npcCount;
            public int    respawnSec;
            public float  posX, posY, posZ;
            public float  radius;
            public string displayLabel;
            public string shipPrefab;
            public string personality;
            public string movementStyle;
            /// <summary>
            /// These initial values stay in place when the JSON leaves the field out, because
            /// JsonUtility only overwrites fields present in the text.
            /// </summary>
            public float  detectionRange    = 300f;
            public float  attackRange       = 150f;
            public float  chaseAbandonRange = 600f;
            public float  fireRateMod       = 1f;
            public float  damageMod         = 1f;
            public float  speedMod          = 1f;
            public float  fleeAtHpPct;
            public bool   callsForHelp;
            public float  helpCallRadius    = 400f;
            public int?   lootTableId;
            public int    xpReward          = 25;
            public int    creditRewardMin   = 10;
            public int    creditRewardMax   = 50;
        }

        /// <summary>
        /// The runtime form of one spawn group. It also owns the list of AIs currently counted as
        /// belonging to it.
        /// </summary>
        private class SpawnEntry
        {
            public string  npcType        = "";
            public int     npcCount       = 1;
            public int     respawnSec     = 60;
            public Vector3 center;
            public float   radius         = 50f;
            public string  displayLabel;
            public string  shipPrefab     = "Enemy_Generic";
            public string  personality    = "patrol";
            public string  movementStyle  = "orbit";
            public float   detectionRange    = 300f;
            public float   attackRange       = 150f;
            public float   chaseAbandonRange = 600f;
            public float   fireRateMod       = 1f;
            public float   damageMod         = 1f;
            public float   speedMod          = 1f;
            public float   fleeAtHpPct;
            public bool    callsForHelp;
            public float   helpCallRadius    = 400f;
            public int     xpReward          = 25;
            public int     creditRewardMin   = 10;
            public int     creditRewardMax   = 50;
            /// <summary>
            /// Filled on every spawn. A dead AI is removed only when its respawn runs.
            /// </summary>
            public readonly List<EnemyAI> instances = new();
        }
    }
}
