/*
 * Maps backend object keys to Unity prefabs and turns JSON metadata strings into typed, validated
 * objects for each kind of sector object. PrefabDatabase copies its serialized entries into a
 * lookup cache when Initialize is called. GetPrefab, HasKey and GetAllKeys read only that cache,
 * so they find nothing until Initialize has run, while GetByCategory filters the raw entry list.
 * The metadata classes each check their own required fields in Validate. MetadataFactory parses
 * JSON with JsonUtility, runs Validate, and falls back to a fresh default instance on any failure;
 * ParseByType picks the target type from an object type string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SpaceCluster.Core
{
    /// <summary>
    /// Zentrale Datenbank für alle Sektor-Objekt-Prefabs.
    /// Mapped object_key (aus Backend) → Unity Prefab.
    /// </summary>
    [CreateAssetMenu(fileName = "PrefabDatabase", menuName = "SpaceCluster/Prefab Database")]
    public class PrefabDatabase : ScriptableObject
    {
        /// <summary>
        /// One inspector row. The cache uses only key and prefab, GetByCategory reads category, and
        /// displayName only appears in the warning for an empty key.
        /// </summary>
        [Serializable]
        public class PrefabEntry
        {
            [Tooltip("Eindeutiger Schlüssel aus Backend (object_key)")]
            public string key;
            
            [Tooltip("Zugeordnetes Unity Prefab")]
            public GameObject prefab;
            
            [Tooltip("Kategorie für Organisation")]
            public ObjectCategory category;
            
            [Tooltip("Anzeigename im Editor")]
            public string displayName;
        }

        /// <summary>
        /// Used only as the filter value for GetByCategory; nothing here ties these values to the
        /// object type strings in ParseByType.
        /// </summary>
        public enum ObjectCategory
        {
            AsteroidField,
            Station,
            JumpGate,
            Wreck,
            ResourceNode,
            POI,
            Other
        }

        /// <summary>
        /// Source list for the cache. Edits made after Initialize reach GetPrefab only after
        /// Initialize is called again.
        /// </summary>
        [Header("Prefab-Einträge")]
        [SerializeField] private List<PrefabEntry> entries = new List<PrefabEntry>();
        
        /// <summary>
        /// Dictionary für schnellen Lookup (in Initialize() befüllt).
        /// </summary>
        private Dictionary<string, GameObject> _prefabCache;
        
        /// <summary>
        /// Initialisiert den Cache (Awake-Äquivalent für ScriptableObjects).
        /// </summary>
        public void Initialize()
        {
            // A new dictionary on every call, so calling Initialize again rebuilds the cache from
            // scratch instead of merging into it.
            _prefabCache = new Dictionary<string, GameObject>();
            
            foreach (var entry in entries)
            {
                // Entries without a key are skipped, and the display name is the only way to
                // identify them in the log.
                if (string.IsNullOrEmpty(entry.key))
                {
                    Debug.LogWarning($"[PrefabDatabase] Leerer Key bei Entry '{entry.displayName}'!");
                    continue;
                }
                
                if (entry.prefab == null)
                {
                    Debug.LogWarning($"[PrefabDatabase] Prefab fehlt für Key '{entry.key}'!");
                    continue;
                }
                
                // The first entry wins. If index 0 and index 3 both use "station_a", the prefab
                // from index 0 is kept. Keys are compared ordinally and case-sensitively by the
                // default string comparer.
                if (_prefabCache.ContainsKey(entry.key))
                {
                    Debug.LogWarning($"[PrefabDatabase] Doppelter Key '{entry.key}' ignoriert!");
                    continue;
                }
                
                _prefabCache[entry.key] = entry.prefab;
            }
            
            // Counts only the accepted entries. For example, five entries with one empty key and
            // one duplicate log 3.
            Debug.Log($"[PrefabDatabase] {_prefabCache.Count} Prefabs geladen.");
        }
        
        /// <summary>
        /// Holt Prefab anhand object_key.
        /// </summary>
        public GameObject GetPrefab(string key)
        {
            // A null cache means Initialize never ran. The caller gets null, just as for an
            // unknown key, so it must check for null in both cases.
            if (_prefabCache == null)
            {
                Debug.LogError("[PrefabDatabase] Cache nicht initialisiert! Rufe Initialize() auf.");
                return null;
            }
            
            // Dictionary.TryGetValue throws ArgumentNullException for a null key, so a null key
            // reaches the caller as an exception rather than a warning.
            if (_prefabCache.TryGetValue(key, out GameObject prefab))
            {
                return prefab;
            }
            
            Debug.LogWarning($"[PrefabDatabase] Prefab für Key '{key}' nicht gefunden!");
            return null;
        }
        
        /// <summary>
        /// Holt alle Prefabs einer Kategorie.
        /// </summary>
        public List<PrefabEntry> GetByCategory(ObjectCategory category)
        {
            // Filters the serialized list, not the cache, so the result also includes entries that
            // Initialize skipped. Each call builds a new list.
            return entries.Where(e => e.category == category).ToList();
        }
        
        /// <summary>
        /// Prüft ob Key existiert.
        /// </summary>
        public bool HasKey(string key)
        {
            // Returns false before Initialize without logging, unlike GetPrefab. A null key throws
            // once the cache exists.
            return _prefabCache != null && _prefabCache.ContainsKey(key);
        }
        
        /// <summary>
        /// Gibt alle registrierten Keys zurück.
        /// </summary>
        public IEnumerable<string> GetAllKeys()
        {
            // Returns the cache's live key view, which reflects a later Initialize, or an empty
            // sequence before the first one.
            return _prefabCache?.Keys ?? Enumerable.Empty<string>();
        }
    }
    
    /// <summary>
    /// Serialisierbare Metadaten für Asteroid-Felder.
    /// </summary>
    [Serializable]
    public class AsteroidFieldMetadata : ISectorObjectMetadata
    {
        /// <summary>
        /// JsonUtility matches JSON names to these snake_case field names exactly. Range only
        /// constrains the inspector, so values from JSON are limited by Validate alone.
        /// </summary>
        [Tooltip("Dichte der Asteroiden (0.0 - 1.0)")]
        [Range(0f, 1f)]
        public float density = 0.5f;
        
        /// <summary>
        /// Validate accepts any count of at least 1, so a count of 3 from JSON passes even though
        /// the inspector range starts at 5.
        /// </summary>
        [Tooltip("Anzahl der zu spawnenden Asteroiden")]
        [Range(5, 100)]
        public int count = 15;
        
        [Tooltip("Basis-Menge pro Asteroid")]
        public float base_amount = 50f;
        
        [Tooltip("Multiplikator für Menge")]
        public float amount_multiplier = 1f;
        
        [Tooltip("Mineral-ID aus minerals Tabelle")]
        public int mineral_id;
        
        [Tooltip("Resource-Typ (ferro, tylonite, etc.)")]
        public string resource_type;
        
        [Tooltip("Respawn-Zeit in Sekunden")]
        public int respawn_sec = 300;
        
        [Tooltip("Radius des Spawn-Bereichs")]
        public float spawn_radius = 100f;
        
        /// <summary>
        /// The checks run in order and report only the first failure. Fields such as spawn_radius
        /// and respawn_sec are not checked.
        /// </summary>
        public bool Validate(out string error)
        {
            if (count < 1)
            {
                error = "count muss >= 1 sein";
                return false;
            }
            if (density < 0f || density > 1f)
            {
                error = "density muss zwischen 0.0 und 1.0 liegen";
                return false;
            }
            if (string.IsNullOrEmpty(resource_type))
            {
                error = "resource_type fehlt";
                return false;
            }
            error = null;
            return true;
        }
    }
    
    /// <summary>
    /// Serialisierbare Metadaten für Stationen.
    /// </summary>
    [Serializable]
    public class StationMetadata : ISectorObjectMetadata
    {
        [Tooltip("Fraktions-ID aus factions Tabelle")]
        public int faction_id;
        
        [Tooltip("Hat die Station einen Markt?")]
        public bool has_market = true;
        
        [Tooltip("Bietet Reparatur-Service?")]
        public bool has_repair = true;
        
        [Tooltip("Hat Lager-Verwaltung?")]
        public bool has_storage = true;
        
        [Tooltip("Hat Schiffs-Dock?")]
        public bool has_shipyard;
        
        [Tooltip("Docking-Radius")]
        public float docking_radius = 50f;
        
        [Tooltip("Maximale Anzahl gedockter Schiffe")]
        public int max_docked_ships = 10;
        
        [Tooltip("Liste der verfügbaren Services")]
        public string[] services;
        
        public bool Validate(out string error)
        {
            // Only negative IDs are rejected, so a faction_id of 0 passes.
            if (faction_id < 0)
            {
                error = "faction_id ungültig";
                return false;
            }
            // The radius must be strictly positive, so a value of 0 fails.
            if (docking_radius <= 0f)
            {
                error = "docking_radius muss > 0 sein";
                return false;
            }
            error = null;
            return true;
        }
    }
    
    /// <summary>
    /// Serialisierbare Metadaten für Jump-Gates.
    /// </summary>
    [Serializable]
    public class JumpGateMetadata : ISectorObjectMetadata
    {
        [Tooltip("Ziel-Sektor (sector_key)")]
        public string target_sector;
        
        [Tooltip("Benötigte Fraktions-Reputation")]
        public int required_reputation;
        
        [Tooltip("Aktivierungs-Kosten (Credits)")]
        public int activation_cost;
        
        [Tooltip("Aktivierungs-Radius")]
        public float activation_radius = 100f;
        
        [Tooltip("Ist das Gate aktiv?")]
        public bool is_active = true;
        
        [Tooltip("Jump-Animation Dauer (Sekunden)")]
        public float jump_duration = 3f;
        
        /// <summary>
        /// Only the target sector and radius are checked. Negative required_reputation or
        /// activation_cost values pass.
        /// </summary>
        public bool Validate(out string error)
        {
            if (string.IsNullOrEmpty(target_sector))
            {
                error = "target_sector fehlt";
                return false;
            }
            if (activation_radius <= 0f)
            {
                error = "activation_radius muss > 0 sein";
                return false;
            }
            error = null;
            return true;
        }
    }
    
    /// <summary>
    /// Serialisierbare Metadaten für Wracks.
    /// </summary>
    [Serializable]
    public class WreckMetadata : ISectorObjectMetadata
    {
        [Tooltip("Loot-Tabelle aus loot_tables")]
        public string loot_table = "t1_wreck";
        
        [Tooltip("Wurde bereits geplündert?")]
        public bool looted;
        
        [Tooltip("Respawn-Zeit wenn geplündert (Sekunden, 0 = nie)")]
        public int respawn_sec;
        
        [Tooltip("Scan-Radius für Entdeckung")]
        public float scan_radius = 50f;
        
        [Tooltip("Wreck-Typ (fighter, cruiser, capital)")]
        public string wreck_type = "fighter";
        
        /// <summary>
        /// Only loot_table is checked. An empty string from JSON fails, as does a missing value.
        /// </summary>
        public bool Validate(out string error)
        {
            if (string.IsNullOrEmpty(loot_table))
            {
                error = "loot_table fehlt";
                return false;
            }
            error = null;
            return true;
        }
    }
    
    /// <summary>
    /// Serialisierbare Metadaten für Ressourcen-Knoten.
    /// </summary>
    [Serializable]
    public class ResourceNodeMetadata : ISectorObjectMetadata
    {
        [Tooltip("Resource-Typ")]
        public string resource_type;
        
        [Tooltip("Verfügbare Menge")]
        public float amount = 100f;
        
        [Tooltip("Mineral-ID aus minerals Tabelle")]
        public int mineral_id;
        
        [Tooltip("Mining-Geschwindigkeit-Multiplikator")]
        public float mining_speed = 1f;
        
        [Tooltip("Respawn-Zeit in Sekunden (0 = nie)")]
        public int respawn_sec = 600;
        
        public bool Validate(out string error)
        {
            if (string.IsNullOrEmpty(resource_type))
            {
                error = "resource_type fehlt";
                return false;
            }
            // Strictly positive. A node reported with amount 0 fails, and Parse then returns a
            // fresh instance with the default amount of 100.
            if (amount <= 0f)
            {
                error = "amount muss > 0 sein";
                return false;
            }
            error = null;
            return true;
        }
    }
    
    /// <summary>
    /// Serialisierbare Metadaten für Points of Interest.
    /// </summary>
    [Serializable]
    public class POIMetadata : ISectorObjectMetadata
    {
        [Tooltip("Verknüpfte Mission-ID")]
        public int mission_id;
        
        [Tooltip("POI-Typ (storyline, exploration, event)")]
        public string poi_type = "exploration";
        
        [Tooltip("Aktivierungs-Radius")]
        public float activation_radius = 100f;
        
        [Tooltip("Ist einmalig?")]
        public bool one_time;
        
        [Tooltip("Bereits aktiviert?")]
        public bool activated;
        
        [Tooltip("Anzeige-Text")]
        public string display_text;
        
        /// <summary>
        /// Only poi_type is checked. mission_id and activation_radius pass with any value.
        /// </summary>
        public bool Validate(out string error)
        {
            if (string.IsNullOrEmpty(poi_type))
            {
                error = "poi_type fehlt";
                return false;
            }
            error = null;
            return true;
        }
    }
    
    /// <summary>
    /// Factory zum Erstellen typisierter Metadaten aus JSON-Strings.
    /// </summary>
    public static class MetadataFactory
    {
        /// <summary>
        /// Parst Metadaten des Typs T aus JSON.
        /// </summary>
        public static T Parse<T>(string json) where T : class, ISectorObjectMetadata, new()
        {
            // Parse returns a non-null object on every path. Empty input gives default values
            // instead of null.
            if (string.IsNullOrEmpty(json))
            {
                Debug.LogWarning($"[MetadataFactory] Leerer JSON für Typ {typeof(T).Name}");
                return new T();
            }
            
            try
            {
                // Malformed JSON makes JsonUtility throw, and the catch block below handles that
                // case.
                var metadata = JsonUtility.FromJson<T>(json);
                
                if (metadata == null)
                {
                    Debug.LogError($"[MetadataFactory] Parse failed für {typeof(T).Name}: {json}");
                    return new T();
                }
                
                // A failed check discards the whole parsed object, not just the bad field. For
                // example, asteroid JSON with density 1.5 returns the defaults of density 0.5 and
                // count 15. The default instance itself is returned without being passed through
                // Validate.
                if (!metadata.Validate(out string error))
                {
                    Debug.LogError($"[MetadataFactory] Validation failed für {typeof(T).Name}: {error}");
                    return new T();
                }
                
                return metadata;
            }
            catch (Exception ex)
            {
                // The whole JSON string is logged along with the message to help trace the failing
                // record.
                Debug.LogError($"[MetadataFactory] Exception beim Parsen von {typeof(T).Name}: {ex.Message}\nJSON: {json}");
                return new T();
            }
        }
        
        /// <summary>
        /// Erstellt Metadaten basierend auf einem string objectType.
        /// </summary>
        public static ISectorObjectMetadata ParseByType(string objectType, string json)
        {
            // Matching is exact and case-sensitive. An unknown or null objectType reaches the
            // discard arm and throws, so unlike Parse, this method can fail for its caller.
            return objectType switch
            {
                "asteroid_field" => Parse<AsteroidFieldMetadata>(json),
                "station" => Parse<StationMetadata>(json),
                "jump_gate" => Parse<JumpGateMetadata>(json),
                "wreck" => Parse<WreckMetadata>(json),
                "resource_node" => Parse<ResourceNodeMetadata>(json),
                "poi" => Parse<POIMetadata>(json),
                _ => throw new ArgumentException($"Unbekannter object_type: {objectType}")
            };
        }
    }
}
