/*
 * Fills the running scene with a sector's content whenever the GameStateManager enters
 * LoadingSector, taking the sector key from GameSession. Sectors whose template names a custom
 * scene either replace the scene outright or, in hybrid mode, load it additively and then add
 * backend objects and world spawns. All other sectors first ask the backend for their objects and
 * spawns, then fall back to the matching template or to the first template in the list. Every
 * spawned instance is recorded in one shared list, and that list is destroyed before the next
 * sector is spawned. A successful load ends in CompleteLoading, which fires OnLoadComplete and
 * walks the game state through InitializingSystems and Ready to Playing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using GarveVan.Mining;
using SpaceCluster.Core;

namespace GarveVan.Core
{
    /// <summary>
    /// Lädt einen Sektor dynamisch:
    /// 1) Versucht Backend-API (GET /sectors/{key}/objects + spawns)
    /// 2) Fallback auf Sector Template (ScriptableObject) falls Backend nicht erreichbar
    ///
    /// METADATA-SYSTEM:
    /// Objekte können optional Metadata-JSON haben (z.B. für Asteroid-Typen, Stations-Faction, etc.)
    /// Die Metadata wird beim Spawnen je nach objectType typisiert geparst.
    ///
    /// SETUP:
    /// - Hänge an ein leeres GameObject in der Spielszene
    /// - Weise Prefab-Referenzen zu (Asteroid, NPC, Station, etc.)
    /// - Konfiguriere Backend-URL ODER weise Sector Templates zu
    /// - Listener auf OnLoadComplete und OnLoadFailed
    ///
    /// ABLAUF:
    /// 1. GameStateManager wechselt auf LoadingSector
    /// 2. LoadCurrentSector() wird aufgerufen → GameSession.CurrentSectorKey ist gesetzt
    /// 3. Fragt Backend: GET /sectors/{key}/objects
    /// 4. Falls erfolgreich: Spawn Backend-Objekte
    /// 5. Falls fehlgeschlagen: Suche passendes Template → Spawn Template-Objekte
    /// 6. Feuert OnLoadComplete oder OnLoadFailed
    /// </summary>
    public class SectorLoader : MonoBehaviour
    {
        // ── Inspector ─────────────────────────────────────────────────────────

        [Header("Backend Settings")]
        [Tooltip("Basis-URL für Backend-API (falls leer: aus PlayerPrefs 'sc_auth_url')")]
        public string backendBaseUrl = "";

        /// <summary>
        /// First source that ResolvePrefab checks for a key; Awake initializes it before any load
        /// can run.
        /// </summary>
        [Header("Prefab-Zuordnung")]
        [Tooltip("Zentrale Prefab-Datenbank (EMPFOHLEN)")]
        public PrefabDatabase prefabDatabase;

        /// <summary>
        /// Copied into the prefab lookup in Awake under the exact objectKey text, so matching is
        /// case-sensitive; when two entries share a key, the later entry wins.
        /// </summary>
        [Tooltip("Manuell zugewiesene Prefabs (überschreibt Resources-Lookup, Legacy)")]
        public List<PrefabEntry> objectPrefabs = new();

        /// <summary>
        /// Matched by exact sectorKey, and the first match wins. Entry 0 is what LoadFallbackSector
        /// loads. Custom-scene entries are registered with SceneLoader in Awake. An empty list is
        /// the only case in which OnLoadFailed fires.
        /// </summary>
        [Header("Sector Templates (Offline-Fallback)")]
        [Tooltip("ScriptableObject Templates wenn Backend nicht erreichbar")]
        public List<SectorTemplate> sectorTemplates = new();

        /// <summary>
        /// Used only when a template overrides the environment but has no skybox of its own;
        /// otherwise the skybox is left unchanged.
        /// </summary>
        [Header("Environment Settings")]
        [Tooltip("Standard-Skybox wenn keine definiert")]
        public Material defaultSkybox;

        /// <summary>
        /// Instantiated by PositionPlayer only when no object tagged Player exists. It gets no
        /// parent and is never added to the spawn list, so sector cleanup does not destroy it.
        /// </summary>
        [Header("Player Ship")]
        [Tooltip("Spielerschiff-Prefab das bei jedem Sektorstart gespawnt wird.\nWird an der Position des GameObjects mit Tag 'PlayerSpawn' gespawnt.")]
        public GameObject playerShipPrefab;

        /// <summary>
        /// Last-resort player position. It is also used when a template's defaultPlayerSpawn is
        /// exactly Vector3.zero, because PositionPlayer treats zero as "not set".
        /// </summary>
        [Tooltip("Fallback Player-Spawn wenn kein PlayerSpawn GameObject vorhanden")]
        public Vector3 defaultPlayerSpawn = Vector3.zero;

        /// <summary>
        /// Parent for every object spawned from DTOs and templates; Awake sets it to this transform
        /// when it is empty.
        /// </summary>
        [Tooltip("Parent-Transform für gespawnte Objekte (falls leer: this.transform)")]
        public Transform spawnRoot;

        // ── State ─────────────────────────────────────────────────────────────

        string _currentSectorKey = "";
        /// <summary>
        /// Every instance spawned from backend data or a template, in spawn order;
        /// CleanupSpawnedObjects destroys them all and empties the list.
        /// </summary>
        List<GameObject> _spawnedObjects = new List<GameObject>();
        /// <summary>
        /// Null until Awake runs BuildPrefabLookup, which is why ResolvePrefab and the load log
        /// both guard against null.
        /// </summary>
        Dictionary<string, GameObject> _prefabLookup;

        /// <summary>
        /// Set by the first loader to wake; any later loader destroys its own GameObject.
        /// </summary>
        public static SectorLoader Instance { get; private set; }

        // ── Events ────────────────────────────────────────────────────────────

        public event Action<string> OnLoadComplete;
        /// <summary>
        /// OnLoadComplete receives the sector key from CompleteLoading before any state transition
        /// happens. OnLoadFailed receives the web request's error text and is raised only when the
        /// backend fails and no templates exist.
        /// </summary>
        public event Action<string> OnLoadFailed;

        // ── Unity ─────────────────────────────────────────────────────────────

        void Awake()
        {
            // A second loader returns before it subscribes to state changes or registers scenes,
            // so only one loader ever reacts to LoadingSector.
            if (Instance != null && Instance != this)
            {
                Debug.LogWarning("[SectorLoader] Duplikat gefunden - zerstöre dieses GameObject");
                Destroy(gameObject);
                return;
            }
            Instance = this;

            // ─────────────────────────────────────────────────────────────────
            // CUSTOM SCENE REGISTRATION
            // Sektoren mit hasCustomScene=true werden hier in den SceneLoader
            // registriert, damit SceneLoader den eigenen Szenennamen kennt.
            // ─────────────────────────────────────────────────────────────────
            foreach (var template in sectorTemplates)
            {
                // Null entries and templates without a scene name are skipped, so only usable
                // custom scenes reach SceneLoader.
                if (template != null && template.hasCustomScene && !string.IsNullOrEmpty(template.customSceneName))
                {
                    SceneLoader.RegisterSectorScene(template.sectorKey, template.customSceneName);
                    // The tag is used only in the log line and has no effect on the registration.
                    string tag = template.isHomeSector ? "[HomeSector]" : "[CustomScene]";
                    Debug.Log($"[SectorLoader] Registriert {tag}: '{template.sectorKey}' → '{template.customSceneName}'");
                }
            }

            // Spawn-Root: falls nicht gesetzt, nutze GameObject selbst
            if (spawnRoot == null)
                spawnRoot = transform;

            // Baue Prefab-Lookup
            BuildPrefabLookup();

            // Initialisiere PrefabDatabase falls vorhanden
            if (prefabDatabase != null)
            {
                // Must run before the first ResolvePrefab call, and this Awake runs before any
                // load can start.
                prefabDatabase.Initialize();
                Debug.Log("[SectorLoader] PrefabDatabase initialisiert.");
            }
            else
            {
                Debug.LogWarning("[SectorLoader] Keine PrefabDatabase zugewiesen - nutze Legacy-System!");
            }

            // Listener auf State-Änderungen
            var gameStateManager = GameStateManager.Instance;
            // Without a GameStateManager nothing subscribes, and loading starts only when
            // LoadCurrentSector or Load is called directly.
            if (gameStateManager != null)
            {
                gameStateManager.OnStateChanged += HandleStateChange;
                Debug.Log("[SectorLoader] Registriert auf GameStateManager.OnStateChanged");

                // WICHTIG: Falls State bereits LoadingSector ist, trigger sofort!
                if (gameStateManager.CurrentState == GameStateManager.GameState.LoadingSector)
                {
                    Debug.Log("[SectorLoader] State ist BEREITS LoadingSector - triggere sofortiges Laden!");
                    // If the manager entered LoadingSector before this subscription, the event has
                    // already fired and would never reach this loader, so the load is started by
                    // hand.
                    StartCoroutine(DelayedLoad());
                }
            }
        }

        /// <summary>
        /// Waits one frame, then calls HandleStateChange with LoadingSector as both old and new
        /// state. That takes the same path as a real state change, moving to SpawningObjects and
        /// calling LoadCurrentSector.
        /// </summary>
        IEnumerator DelayedLoad()
        {
            // Warte 1 Frame damit alle Scene-Objekte initialisiert sind
            yield return null;

            // Trigger LoadCurrentSector direkt
            HandleStateChange(GameStateManager.GameState.LoadingSector, GameStateManager.GameState.LoadingSector);
        }

        /// <summary>
        /// Does nothing beyond logging; loading is driven only by state changes or direct calls.
        /// </summary>
        void Start()
        {
            Debug.Log("[SectorLoader] Bereit. Warte auf LoadingSector-State.");
        }

        /// <summary>
        /// Unsubscribes so the manager, which outlives this scene object, does not call into a
        /// destroyed component. Tracked spawns are destroyed with the loader.
        /// </summary>
        void OnDestroy()
        {
            var gameStateManager = GameStateManager.Instance;
            if (gameStateManager != null)
            {
                gameStateManager.OnStateChanged -= HandleStateChange;
            }

            CleanupSpawnedObjects();
        }

        // ── State Change Handler ──────────────────────────────────────────────

        /// <summary>
        /// Wird aufgerufen wenn GameStateManager State wechselt.
        /// Triggert automatisches Sektor-Laden bei LoadingSector.
        /// </summary>
        void HandleStateChange(GameStateManager.GameState oldState, GameStateManager.GameState newState)
        {
            // Only entry into LoadingSector does anything. The state is advanced to
            // SpawningObjects before LoadCurrentSector runs, and the load itself never checks the
            // state.
            if (newState == GameStateManager.GameState.LoadingSector)
            {
                Debug.Log("[SectorLoader] State → LoadingSector, starte automatisches Laden...");
                GameStateManager.Instance?.TransitionTo(GameStateManager.GameState.SpawningObjects, "SectorLoader starting");
                LoadCurrentSector();
            }
        }

        // ── Prefab Lookup ─────────────────────────────────────────────────────

        void BuildPrefabLookup()
        {
            // Rebuilt from scratch on every call. Inspector keys are stored as written, while
            // Resources names are lowercased.
            _prefabLookup = new Dictionary<string, GameObject>();

            // Inspector-Zuordnungen
            foreach (var entry in objectPrefabs)
            {
                // Entries lacking either a prefab or a key are ignored rather than reported.
                if (entry.prefab != null && !string.IsNullOrEmpty(entry.objectKey))
                    _prefabLookup[entry.objectKey] = entry.prefab;
            }

            // Resources-Fallback: alle Prefabs in Resources/SectorObjects/
            if (_prefabLookup.Count == 0)
            {
                // The folder is scanned only when no inspector entry is usable, so a single valid
                // entry disables this preload. ResolvePrefab still loads single prefabs by path
                // later. Lowercasing means a Resources prefab named "Station_A" is stored under
                // "station_a" and matches only that lowercase objectKey here.
                var all = Resources.LoadAll<GameObject>("SectorObjects");
                foreach (var p in all)
                    _prefabLookup[p.name.ToLower()] = p;

                if (all.Length > 0)
                    Debug.Log($"[SectorLoader] {all.Length} Prefabs aus Resources/SectorObjects geladen.");
            }

            Debug.Log($"[SectorLoader] Prefab-Lookup gebaut: {_prefabLookup.Count} Einträge");
        }

        /// <summary>
        /// Sucht Prefab für objectKey.
        /// Priorität: PrefabDatabase (neu) > Inspector > Resources
        /// </summary>
        GameObject ResolvePrefab(string objectKey, string objectType)
        {
            // 1. Versuche PrefabDatabase (zentral, empfohlen)
            if (prefabDatabase != null)
            {
                // The database takes precedence, so an inspector entry with the same key is never
                // reached.
                var prefab = prefabDatabase.GetPrefab(objectKey);
                if (prefab != null)
                {
                    Debug.Log($"[SectorLoader] Prefab aus Database: '{objectKey}'");
                    return prefab;
                }
            }

            // 2. Fallback: Inspector Dictionary (Legacy)
            if (_prefabLookup != null && _prefabLookup.TryGetValue(objectKey, out var fromLookup))
            {
                Debug.Log($"[SectorLoader] Prefab aus Inspector Dictionary: '{objectKey}'");
                return fromLookup;
            }

            // 3. Resources-Fallback: Pfad nach objectKey
            var fromResources = Resources.Load<GameObject>("SectorObjects/" + objectKey);
            // Tries the objectKey as a path below SectorObjects, exactly as given.
            if (fromResources != null)
            {
                Debug.Log($"[SectorLoader] Prefab aus Resources: '{objectKey}'");
                return fromResources;
            }

            // 4. Default nach objectType (z.B. "asteroid_field", "station", "wreck")
            var fromDefault = Resources.Load<GameObject>("SectorObjects/default_" + objectType);
            // Type-based default: objectType "wreck" becomes the path
            // "SectorObjects/default_wreck". This catches any key that has no prefab of its own.
            if (fromDefault != null)
            {
                Debug.Log($"[SectorLoader] Fallback Prefab: 'default_{objectType}'");
                return fromDefault;
            }

            // The null result makes SpawnObjectFromDTO skip the object, and the rest of the sector
            // keeps spawning.
            Debug.LogWarning($"[SectorLoader] Kein Prefab gefunden für '{objectKey}' (Typ: {objectType})");
            return null;
        }

        // ── Public API ────────────────────────────────────────────────────────

        /// <summary>
        /// Lädt einen Sektor anhand des im GameSession-Singleton gespeicherten SectorKey.
        /// Wird beim Wechsel auf den LoadingSector-State aufgerufen.
        ///
        /// ENTSCHEIDUNG (nach GameSession.CurrentSectorKey):
        /// 1. Template mit hasCustomScene=true → lade handgemachte Szene
        /// 2. Sonst: Backend-API → Template-Fallback
        /// </summary>
        public void LoadCurrentSector()
        {
            var gameSession = GameSession.Instance;
            // No GameSession means the boot scene did not create one. The code then builds a
            // stand-alone session with a fixed sector key so that loading can still proceed.
            if (gameSession == null)
            {
                Debug.LogError("[SectorLoader] Keine GameSession gefunden! Vermutlich wurde Boot.unity übersprungen.");
                Debug.LogError("[SectorLoader] LÖSUNG: Starte das Spiel immer aus Boot.unity (File → Build Settings → Boot als erste Scene).");

                // NOTFALL: Erstelle Fallback-GameSession für Test-Zwecke
                Debug.LogWarning("[SectorLoader] Erstelle FALLBACK GameSession für Test-Zwecke...");
                var fallbackGO = new GameObject("[FallbackGameSession]");
                gameSession = fallbackGO.AddComponent<GameSession>();
                gameSession.CurrentSectorKey = "alpha-prime";

                Debug.LogWarning("[SectorLoader] ⚠️ Fallback GameSession erstellt - nur für Tests! In Production MUSS Boot.unity gestartet werden.");
            }

            // Priorität: CurrentSectorKey > SpawnSectorId (Login)
            string sectorKey = gameSession.CurrentSectorKey;
            // The current key takes precedence; the login spawn sector is used only when it is
            // empty or null.
            if (string.IsNullOrEmpty(sectorKey))
                sectorKey = gameSession.SpawnSectorId;

            // With neither key set, the first template is loaded, and the backend is not
            // contacted.
            if (string.IsNullOrEmpty(sectorKey))
            {
                Debug.LogWarning("[SectorLoader] CurrentSectorKey ist leer - verwende Fallback");
                LoadFallbackSector();
                return;
            }

            // The null-conditional makes this line work even if it runs before Awake has built the
            // lookup.
            Debug.Log($"[SectorLoader] Lade Sektor: '{sectorKey}' | Templates: {sectorTemplates.Count} | Prefabs: {_prefabLookup?.Count ?? 0}");

            // 1. Custom-scene templates → sofort laden
            var template = sectorTemplates.FirstOrDefault(t => t.sectorKey == sectorKey);
            // A template found here without a usable custom scene does not stop the backend
            // request; it comes back into play only if the backend fails or returns nothing.
            if (template != null)
            {
                Debug.Log($"[SectorLoader] Template gefunden: '{template.displayName}' | hasCustomScene={template.hasCustomScene} | hybridBackendSpawn={template.hybridBackendSpawn}");
                if (template.hasCustomScene && !string.IsNullOrEmpty(template.customSceneName))
                {
                    LoadCustomScene(template);
                    return;
                }
            }
            else
            {
                Debug.Log($"[SectorLoader] Kein Template für '{sectorKey}' → lade prozedural aus Backend.");
            }

            // 2. Kein eigener Szenentyp → Backend (Fallback: Templates)
            StartCoroutine(LoadFromBackend(sectorKey));
        }

        /// <summary>
        /// Lädt einen Sektor zur Laufzeit (z.B. nach Player-Jump).
        /// Prüft zuerst auf Custom-Scene-Template → prozedurales Backend als Fallback.
        /// </summary>
        public void Load(string sectorKey)
        {
            // The key is recorded only once a load path actually begins spawning or scene loading.
            // Repeat calls for the active sector do nothing, and Load("") before any load returns
            // at once because the key starts empty. ClearSpawned resets the key so the same sector
            // can be loaded again.
            if (sectorKey == _currentSectorKey)
                return;

            // The old sector's objects are gone before the new request is sent. The backend path
            // clears again on success, which is harmless because the list is empty by then.
            CleanupSpawnedObjects();

            // Custom-Scene-Template? → Szene laden, kein Backend nötig
            var template = sectorTemplates.FirstOrDefault(t => t.sectorKey == sectorKey);
            if (template != null && template.hasCustomScene && !string.IsNullOrEmpty(template.customSceneName))
            {
                LoadCustomScene(template);
                return;
            }

            // Unlike LoadCurrentSector, this path never reads GameSession, so the key passed in is
            // all it uses.
            StartCoroutine(LoadFromBackend(sectorKey));
        }

        /// <summary>
        /// Entfernt alle gespawnten Objekte (für Sektor-Wechsel).
        /// </summary>
        public void ClearSpawned()
        {
            CleanupSpawnedObjects();
            // Clearing the key lets a following Load of the same sector go through.
            _currentSectorKey = "";
        }

        // ── Custom Scene Loader ───────────────────────────────────────────────

        /// <summary>
        /// Lädt eine eigene Unity-Szene für den Sektor.
        /// Mit hybridBackendSpawn=true: Szene ist Geometrie/Terrain, Backend spawnt
        /// dynamische Inhalte.
        /// Mit hybridBackendSpawn=false: Szene ist komplett autonom.
        /// </summary>
        void LoadCustomScene(SectorTemplate template)
        {
            // The key is stored before the asynchronous work begins, so a Load of this sector
            // while the scene is still loading is ignored.
            _currentSectorKey = template.sectorKey;
            CleanupSpawnedObjects();

            // In hybrid mode the loader stays in the current scene and adds content. Otherwise the
            // handmade scene is all there is, and no spawn list, player positioning or atmosphere
            // call runs here.
            if (template.hybridBackendSpawn)
            {
                Debug.Log($"[SectorLoader] *** HYBRID MODUS: {template.displayName} ***");
                Debug.Log($"[SectorLoader] Szene=Handgemacht | Asteroiden/Gegner=Backend");
                StartCoroutine(LoadHybrid(template));
            }
            else
            {
                Debug.Log($"[SectorLoader] *** CUSTOM SCENE: {template.customSceneName} ***");
                // The single-mode load replaces the current scene, including this loader unless it
                // persists; CompleteLoading runs once the new scene is loaded.
                SceneManager.LoadSceneAsync(template.customSceneName).completed += _ => CompleteLoading(template.sectorKey);
                Debug.Log($"[SectorLoader] HINWEIS: PlayerSpawn und Environment aus der Szene selbst!");
            }
        }

        // ── Hybrid Loader ─────────────────────────────────────────────────────

        /// <summary>
        /// Lädt Hybrid-Sektor:
        /// PHASE 1: Handgemachte Szene ADDITIV laden
        /// PHASE 2: Backend-Objekte spawnen (ohne Typen, die aus der Szene kommen)
        /// PHASE 3: World-Spawns von GET /sectors/{key}/spawns holen und spawnen
        ///
        /// Wenn bereits in der Szene: skip additives Laden (kein Doppel-Laden).
        /// </summary>
        IEnumerator LoadHybrid(SectorTemplate template)
        {
            // PHASE 1: Handgemachte Szene additiv laden (non-blocking)
            var currentScene = SceneManager.GetActiveScene();
            // Only the name of the active scene is compared with the template's scene name.
            if (currentScene.name != template.customSceneName)
            {
                var loadOp = SceneManager.LoadSceneAsync(template.customSceneName, LoadSceneMode.Additive);
                // Yielding the AsyncOperation pauses this coroutine until the additive scene has
                // finished loading, so backend objects are spawned into a world that already holds
                // the handmade geometry.
                yield return loadOp;
                Debug.Log($"[SectorLoader] Szene '{template.customSceneName}' additiv geladen.");
            }
            else
            {
                Debug.Log($"[SectorLoader] Bereits in '{template.customSceneName}' – kein additives Laden nötig.");
            }

            // PHASE 2: Backend-Objekte (dynamische Inhalte)
            string baseUrl = string.IsNullOrEmpty(backendBaseUrl)
                ? PlayerPrefs.GetString("sc_auth_url", "http://192.168.178.44:7800")
                : backendBaseUrl;

            // The key is percent-escaped for use in the path, so "deep space" becomes
            // "deep%20space". The base URL is the inspector value, or else the PlayerPrefs value.
            string url = $"{baseUrl}/sectors/{Uri.EscapeDataString(template.sectorKey)}/objects";
            Debug.Log($"[SectorLoader] Hybrid: Lade von {url}");

            using var req = UnityWebRequest.Get(url);
            // When there is no session, string concatenation with the null token sends just
            // "Bearer ".
            req.SetRequestHeader("Authorization", "Bearer " + GameSession.Instance?.Token);
            // The timeout is in seconds; a request that runs past it ends with a non-success
            // result and takes the branch below.
            req.timeout = 10;
            yield return req.SendWebRequest();

            // Here a failed request still completes the load with only the handmade scene active.
            // World spawns and the atmosphere call are both skipped on this branch.
            if (req.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning($"[SectorLoader] Hybrid: Backend nicht erreichbar ({req.error}) - nur Szene aktiv.");
                CompleteLoading(template.sectorKey);
                yield break;
            }

            // JsonUtility cannot parse a top-level array, so a response such as [{...},{...}] is
            // wrapped as {"items":[...]} to fit the wrapper class.
            string json = "{\"items\":" + req.downloadHandler.text + "}";
            var wrapper = JsonUtility.FromJson<SectorObjectListWrapper>(json);

            // If the response yields no items, only this spawning phase is skipped; world spawns
            // still follow.
            if (wrapper?.items != null)
            {
                int spawned = 0;
                // Typen die bereits in der handgemachten Szene sind - NICHT vom Backend spawnen
                foreach (var obj in wrapper.items)
                {
                    // These three types are supplied by the handmade scene and are not duplicated
                    // from backend data. World spawns in the next phase are filtered only for
                    // "npc", not for these types.
                    bool isSceneObject = obj.objectType == "asteroid_field"
                                      || obj.objectType == "enemy_spawn"
                                      || obj.objectType == "resource_node";
                    if (isSceneObject)
                    {
                        Debug.Log($"[SectorLoader] Hybrid: Überspringe '{obj.objectKey}' ({obj.objectType}) - kommt aus Szene.");
                        continue;
                    }

                    SpawnObjectFromDTO(obj);
                    spawned++;
                }
                Debug.Log($"[SectorLoader] Hybrid: {spawned} dynamische Objekte aus Backend gespawnt.");
            }

            // PHASE 3: World Spawns (prozedurale Spawns vom Server)
            yield return LoadWorldSpawnsFromBackend(template.sectorKey, baseUrl);

            // Environment
            GarveVan.Environment.AtmosphereController.Instance?.Apply(template.sectorKey);

            // The hybrid path never calls PositionPlayer, so the player's placement is left to the
            // scene.
            CompleteLoading(template.sectorKey);
        }

        // ── Backend Loader ────────────────────────────────────────────────────

        /// <summary>
        /// Lädt Sektor vom Backend.
        /// GET /sectors/{sectorKey}/objects → alle Objekte am Sektor.
        /// </summary>
        IEnumerator LoadFromBackend(string sectorKey)
        {
            Debug.Log($"[SectorLoader] Versuche Sektor '{sectorKey}' vom Backend zu laden...");

            // Same base-URL rule as the hybrid loader: the inspector value, or else the
            // PlayerPrefs value.
            string baseUrl = string.IsNullOrEmpty(backendBaseUrl)
                ? PlayerPrefs.GetString("sc_auth_url", "http://192.168.178.44:7800")
                : backendBaseUrl;

            string url = $"{baseUrl}/sectors/{Uri.EscapeDataString(sectorKey)}/objects";
            Debug.Log($"[SectorLoader] Backend-URL: {url}");

            using var req = UnityWebRequest.Get(url);
            req.SetRequestHeader("Authorization", "Bearer " + GameSession.Instance?.Token);
            req.timeout = 10;
            yield return req.SendWebRequest();

            // On failure the template path runs and completes the load; OnLoadFailed fires only
            // when no template is there to complete it.
            if (req.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning($"[SectorLoader] Backend-Fehler für '{sectorKey}': {req.error}");
                Debug.Log("[SectorLoader] Fallback zu lokalen Templates...");

                // Fallback zu lokalen Templates
                LoadFromTemplate(sectorKey);
                // LoadFromTemplate runs first, so with an empty template list the error is logged
                // by LoadFallbackSector before the event fires.
                if (sectorTemplates.Count == 0) OnLoadFailed?.Invoke(req.error);
                yield break;
            }

            // Parse Sector objects
            string json = "{\"items\":" + req.downloadHandler.text + "}";
            var wrapper = JsonUtility.FromJson<SectorObjectListWrapper>(json);

            // A null wrapper, null items, or an empty "[]" all count as "no data". The sector key
            // is not recorded here; the template loader sets it if it finds something to load.
            if (wrapper == null || wrapper.items == null || wrapper.items.Length == 0)
            {
                Debug.LogWarning($"[SectorLoader] Leere Response für '{sectorKey}' - verwende Template");
                LoadFromTemplate(sectorKey);
                yield break;
            }

            // Erfolg! Setze Key und spawne
            _currentSectorKey = sectorKey;
            // Cleanup waits until a usable response has arrived, so the previous sector stays
            // visible during the request.
            CleanupSpawnedObjects();

            Debug.Log($"[SectorLoader] Backend-Daten erhalten: {wrapper.items.Length} Objekte");

            foreach (var obj in wrapper.items)
                SpawnObjectFromDTO(obj);

            // Lade und spawne World-Spawns (dynamische Objekte vom Server)
            yield return LoadWorldSpawnsFromBackend(sectorKey, baseUrl);

            // Player + Environment
            PositionPlayer(null);
            // PositionPlayer received no template, so the player goes to a PlayerSpawn object or
            // to defaultPlayerSpawn. The atmosphere is then applied by sector key.
            GarveVan.Environment.AtmosphereController.Instance?.Apply(sectorKey);

            Debug.Log($"[SectorLoader] Sektor '{sectorKey}' erfolgreich vom Backend geladen!");
            // This runs after the world-spawn coroutine has finished, whether that request
            // succeeded or not.
            CompleteLoading(sectorKey);
        }

        // ── World Spawns Loader (Phase 3) ──────────────────────────────────────

        /// <summary>
        /// Lädt World-Spawns vom Backend (GET /sectors/{key}/spawns) und spawnt sie.
        /// NPC-Spawns werden hier übersprungen.
        /// </summary>
        IEnumerator LoadWorldSpawnsFromBackend(string sectorKey, string baseUrl)
        {
            // Same base URL as the objects request, so both requests go to one server.
            string url = $"{baseUrl}/sectors/{Uri.EscapeDataString(sectorKey)}/spawns";

            using var req = UnityWebRequest.Get(url);
            req.SetRequestHeader("Authorization", "Bearer " + GameSession.Instance?.Token);
            req.timeout = 10;
            yield return req.SendWebRequest();

            // A failed spawns request is only logged; the caller carries on and still completes
            // the sector.
            if (req.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning($"[SectorLoader] World-Spawns Fehler für '{sectorKey}': {req.error}");
                yield break;
            }

            // Parse die World-Spawns
            string json = "{\"items\":" + req.downloadHandler.text + "}";
            var wrapper = JsonUtility.FromJson<SectorSpawnListWrapper>(json);

            // A null items array is treated as "no world spawns" and the coroutine simply ends.
            if (wrapper?.items == null)
            {
                yield break; // Keine World-Spawns vorhanden
            }

            int spawned = 0;
            foreach (var spawnItem in wrapper.items)
            {
                // Skip NPCs
                if (spawnItem.spawnType == "npc")
                {
                    // NPC entries are left out of this loader entirely.
                    continue;
                }

                // Konvertiere zu SectorObjectDto und spawne
                var dummyObj = new SectorObjectDto
                {
                    id = spawnItem.id,
                    objectType = spawnItem.spawnType,
                    objectKey = spawnItem.spawnType,
                    displayName = string.IsNullOrEmpty(spawnItem.displayLabel)
                        ? spawnItem.spawnType
                        : spawnItem.displayLabel,
                    posX = spawnItem.posX,
                    posY = spawnItem.posY,
                    posZ = spawnItem.posZ,
                    rotY = 0,
                    scale = 1f,
                    metadata = spawnItem.spawnData
                };

                // The spawn type serves as both objectType and objectKey. For a spawnType of
                // "asteroid_field", ResolvePrefab therefore looks for a prefab keyed
                // "asteroid_field", then for "default_asteroid_field", and the spawnData reaches
                // InitializeAsteroidField as metadata. Rotation is always 0 and scale always 1.
                SpawnObjectFromDTO(dummyObj);
                spawned++;
            }

            Debug.Log($"[SectorLoader] {spawned} World-Spawns geladen für '{sectorKey}'");
        }

        /// <summary>
        /// Lädt aus lokalen ScriptableObject-Templates
        /// </summary>
        void LoadFromTemplate(string sectorKey)
        {
            // Versuche Template mit passendem Sektor zu finden
            var template = sectorTemplates.FirstOrDefault(s => s.sectorKey == sectorKey);
            // Exact key match, and the first match wins. A match with a custom scene is forwarded
            // to LoadCustomScene by LoadSectorFromTemplate.
            if (template != null)
            {
                Debug.Log($"[SectorLoader] Lade Sektor '{sectorKey}' aus Template: {template.displayName}");
                LoadSectorFromTemplate(template);
                return;
            }

            // Fallback auf erstes Template wenn Sektor nicht gefunden
            Debug.LogWarning($"[SectorLoader] Kein Template für '{sectorKey}' gefunden");
            // The fallback ignores the requested key, so the sector reported through
            // CompleteLoading is that of template 0.
            LoadFallbackSector();
        }

        // ── Template Fallback ─────────────────────────────────────────────────

        void LoadFallbackSector()
        {
            if (sectorTemplates.Count > 0)
            {
                Debug.Log($"[SectorLoader] Lade Fallback-Sektor: {sectorTemplates[0].displayName}");
                LoadSectorFromTemplate(sectorTemplates[0]);
            }
            else
            {
                // No template and no backend means CompleteLoading is never reached.
                // OnLoadComplete does not fire and the state does not move on to
                // InitializingSystems.
                Debug.LogError("[SectorLoader] Keine Templates verfügbar!\n" +
                             "Bitte in Unity:\n" +
                             "  1. SectorLoader GameObject in Game.unity auswählen\n" +
                             "  2. 'Sector Templates' Liste befüllen (SectorTemplate ScriptableObjects)\n" +
                             "  ODER: Backend starten damit Online-Load funktioniert.");
            }
        }

        /// <summary>
        /// Lädt Sektor aus ScriptableObject Template
        /// </summary>
        void LoadSectorFromTemplate(SectorTemplate template)
        {
            // Prüfe ob Template eine Custom-Scene hat
            if (template.hasCustomScene)
            {
                // Fallback paths can reach a custom-scene template indirectly; it is passed to the
                // scene loader instead of spawning its object list.
                Debug.LogWarning($"[SectorLoader] Template '{template.sectorKey}' ist Custom-Scene - sollte LoadCustomScene() nutzen!");
                LoadCustomScene(template);
                return;
            }

            // The key is recorded and old objects are destroyed only after the custom-scene case
            // has been ruled out, because that path does both itself.
            _currentSectorKey = template.sectorKey;
            CleanupSpawnedObjects();

            Debug.Log($"[SectorLoader] Template-Modus: {template.displayName} ({template.sectorKey})");

            // Setze Environment
            SetupEnvironmentFromTemplate(template);

            // Spawne Objekte aus Template
            foreach (var obj in template.spawnObjects)
            {
                // Entries without a prefab are skipped individually, and the rest of the list
                // still spawns.
                if (obj.prefab == null)
                {
                    Debug.LogWarning($"[SectorLoader] Kein Prefab für '{obj.objectKey}' ({obj.objectType})");
                    continue;
                }

                Vector3 pos = obj.position;
                // Templates, like backend data, rotate only around the Y axis, in degrees.
                Quaternion rot = Quaternion.Euler(0, obj.rotationY, 0);

                // Position and rotation are world-space values even though the instance is
                // parented to spawnRoot.
                var instance = Instantiate(obj.prefab, pos, rot, spawnRoot);
                // Template instances are named type_key, while backend instances use key_id, so
                // two template entries with the same type and key share a name.
                instance.name = $"{obj.objectType}_{obj.objectKey}";
                // A uniform multiplier applied relative to spawnRoot; a scale of 2 doubles every
                // axis.
                instance.transform.localScale = Vector3.one * obj.scale;

                // Template instances receive no SectorObject component and no Init call, unlike
                // objects spawned from backend data.
                _spawnedObjects.Add(instance);
            }

            // Player-Position setzen (wenn vorhanden im Scene)
            PositionPlayer(template);

            // Environment Controller informieren
            if (GarveVan.Environment.AtmosphereController.Instance != null)
                GarveVan.Environment.AtmosphereController.Instance.Apply(template.sectorKey);
            else
                SetupEnvironmentFromTemplate(template);

            // The environment was set from the template before spawning. Afterwards an
            // AtmosphereController, if one exists, applies the sector key; otherwise the
            // template's environment setup runs a second time.
            Debug.Log($"[SectorLoader] Template '{template.displayName}' geladen - {template.spawnObjects.Count} Objekte");
            CompleteLoading(template.sectorKey);
        }

        // ── Object Spawning ───────────────────────────────────────────────────

        /// <summary>
        /// Spawnt ein Objekt aus DTO (Backend-Daten)
        /// Unterstützt Metadata für typisierte Konfiguration
        /// </summary>
        void SpawnObjectFromDTO(SectorObjectDto obj)
        {
            var prefab = ResolvePrefab(obj.objectKey, obj.objectType);
            if (prefab == null)
            {
                Debug.LogWarning($"[SectorLoader] Kein Prefab für '{obj.objectKey}' (Typ: {obj.objectType})");
                return;
            }

            // Backend positions are world coordinates, and only rotY contributes to the rotation.
            Vector3 pos = new Vector3(obj.posX, obj.posY, obj.posZ);
            Quaternion rot = Quaternion.Euler(0, obj.rotY, 0);

            var instance = Instantiate(prefab, pos, rot, spawnRoot);
            instance.SetActive(false);  // ← SOFORT DEAKTIVIEREN, bevor Init() aufgerufen wird
            // Including the id makes names distinct per backend record, so key "station" with id 7
            // becomes "station_7".
            instance.name = $"{obj.objectKey}_{obj.id}";
            instance.transform.localScale = Vector3.one * obj.scale;

            // Suche SectorObject Component (Pflicht-Component für Prefabs)
            var objectInstance = instance.GetComponent<GarveVan.Environment.SectorObject>();
            // Every spawned backend object ends up with a SectorObject; when the prefab lacks one,
            // it is added here so that Init can receive the DTO's id, type, key, display name and
            // raw metadata string.
            if (objectInstance == null)
            {
                Debug.LogWarning($"[SectorLoader] Prefab '{obj.objectKey}' hat keine SectorObject → füge sie hinzu!");
                objectInstance = instance.AddComponent<GarveVan.Environment.SectorObject>();
            }

            Debug.Log($"[SectorLoader] SpawnObjectFromDTO: Rufe Init() auf mit metadata='{obj.metadata}' (Länge: {obj.metadata.Length})");

            // Rufe Init() mit DTO-Daten auf
            objectInstance.Init(obj.id, obj.objectType, obj.objectKey, obj.displayName, obj.metadata);

            Debug.Log($"[SectorLoader] Nach Init(): comp.Metadata='{objectInstance.Metadata}'");

            // Typ-spezifische Initialisierung mit Metadata
            InitializeComponentWithMetadata(instance, obj);

            instance.SetActive(true);  // ← Danach aktivieren, wenn alles initialisiert ist
            // The instance is tracked only after it has been initialized and activated, so
            // CleanupSpawnedObjects removes it on the next sector change.
            _spawnedObjects.Add(instance);

            Debug.Log($"[SectorLoader] Spawned: {obj.objectKey} (Typ: {obj.objectType}) @ {pos}");
        }

        /// <summary>
        /// Typ-spezifische Initialisierung basierend auf Metadata
        /// </summary>
        void InitializeComponentWithMetadata(GameObject instance, SectorObjectDto obj)
        {
            // Only a null or empty string skips this step; the DTO default "{}" is not empty and
            // goes on to the type switch.
            if (string.IsNullOrEmpty(obj.metadata))
            {
                Debug.Log($"[SectorLoader] Keine Metadata für {obj.objectKey}");
                return;
            }

            try
            {
                // Dispatch is by exact objectType text. Types without a case, such as
                // "enemy_spawn" from the world spawns, only produce a warning.
                switch (obj.objectType)
                {
                    case "asteroid_field":
                        InitializeAsteroidField(instance, obj);
                        break;

                    case "station":
                        InitializeStation(instance, obj);
                        break;

                    case "jump_gate":
                        InitializeJumpGate(instance, obj);
                        break;

                    case "wreck":
                        InitializeWreck(instance, obj);
                        break;

                    case "resource_node":
                        InitializeResourceNode(instance, obj);
                        break;

                    case "poi":
                        InitializePOI(instance, obj);
                        break;

                    default:
                        Debug.LogWarning($"[SectorLoader] Unbekannter objectType: {obj.objectType}");
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception from metadata handling is caught per object, so the instance is
                // still activated and tracked and the spawn loop continues.
                Debug.LogError($"[SectorLoader] Metadata-Init Fehler für {obj.objectKey}: {ex.Message}");
            }
        }

        // ── Asteroid Field Initialization ─────────────────────────────────

        void InitializeAsteroidField(GameObject instance, SectorObjectDto obj)
        {
            // The parsed copy is used only for the log lines; the spawner receives the raw JSON
            // text and reads its own values from it.
            var metadata = MetadataFactory.Parse<AsteroidFieldMetadata>(obj.metadata);

            var spawner = instance.GetComponent<AsteroidFieldSpawner>();
            if (spawner != null)
            {
                spawner.SetMetadataDirectly(obj.metadata);
                Debug.Log($"[SectorLoader] ✅ AsteroidField Metadata DIREKT an Spawner übergeben: count={metadata.count}, density={metadata.density}, resource={metadata.resource_type}");
            }
            else
            {
                Debug.LogWarning($"[SectorLoader] ⚠️ Kein AsteroidFieldSpawner auf {instance.name} → füge ihn hinzu!");
                // A prefab without a spawner still gets one, so every asteroid-field object with
                // metadata ends up able to spawn asteroids.
                spawner = instance.AddComponent<AsteroidFieldSpawner>();
                spawner.SetMetadataDirectly(obj.metadata);
                Debug.Log($"[SectorLoader] ✅ AsteroidFieldSpawner hinzugefügt mit Metadata: count={metadata.count}, density={metadata.density}, resource={metadata.resource_type}");
            }
        }

        // ── Station Initialization ───────────────────────────────────────

        void InitializeStation(GameObject instance, SectorObjectDto obj)
        {
            var metadata = MetadataFactory.Parse<StationMetadata>(obj.metadata);

            Debug.Log($"[SectorLoader] Station konfiguriert: faction={metadata.faction_id}, market={metadata.has_market}");
        }

        // ── Jump Gate Initialization ─────────────────────────────────────

        void InitializeJumpGate(GameObject instance, SectorObjectDto obj)
        {
            var metadata = MetadataFactory.Parse<JumpGateMetadata>(obj.metadata);

            Debug.Log($"[SectorLoader] JumpGate konfiguriert: target={metadata.target_sector}");
        }

        // ── Wreck Initialization ──────────────────────────────────────────

        void InitializeWreck(GameObject instance, SectorObjectDto obj)
        {
            var metadata = MetadataFactory.Parse<WreckMetadata>(obj.metadata);

            Debug.Log($"[SectorLoader] Wreck konfiguriert: loot_table={metadata.loot_table}");
        }

        // ── Resource Node Initialization ─────────────────────────────────

        void InitializeResourceNode(GameObject instance, SectorObjectDto obj)
        {
            var metadata = MetadataFactory.Parse<ResourceNodeMetadata>(obj.metadata);

            Debug.Log($"[SectorLoader] ResourceNode konfiguriert: resource={metadata.resource_type}, amount={metadata.amount}");
        }

        // ── POI Initialization ───────────────────────────────────────────

        void InitializePOI(GameObject instance, SectorObjectDto obj)
        {
            var metadata = MetadataFactory.Parse<POIMetadata>(obj.metadata);

            Debug.Log($"[SectorLoader] POI konfiguriert: type={metadata.poi_type}, mission={metadata.mission_id}");
        }

        // ── Environment ───────────────────────────────────────────────────────

        void SetupEnvironmentDefaults(string sectorKey = "")
        {
            if (!string.IsNullOrEmpty(sectorKey))
                GarveVan.Environment.AtmosphereController.Instance?.Apply(sectorKey);
            else
                GarveVan.Environment.AtmosphereController.Instance?.ApplyDefaults();
        }

        /// <summary>
        /// Runs only when the template asks to override the scene's environment. The skybox comes
        /// from the template, else from defaultSkybox, else stays unchanged. Ambient light is
        /// always replaced. The sun is turned only when RenderSettings names one. The volume
        /// profile is applied to the first Volume the scene search returns.
        /// </summary>
        void SetupEnvironmentFromTemplate(SectorTemplate template)
        {
            if (!template.overrideEnvironment)
            {
                Debug.Log("[SectorLoader] Template nutzt Scene-Environment");
                return;
            }

            Debug.Log($"[SectorLoader] Override Environment aus Template");

            // Skybox
            if (template.skyboxMaterial != null)
                RenderSettings.skybox = template.skyboxMaterial;
            else if (defaultSkybox != null)
                RenderSettings.skybox = defaultSkybox;

            // Ambient
            RenderSettings.ambientLight = template.ambientColor;

            // Sun Rotation
            Light sun = RenderSettings.sun;
            if (sun != null)
            {
                sun.transform.rotation = Quaternion.Euler(template.sunRotation);
            }

            // Volume Profile (falls vorhanden)
            if (template.customVolumeProfile != null)
            {
                // Versuche Volume-Komponente zu finden und Profil zu wechseln
                var volume = FindAnyObjectByType<UnityEngine.Rendering.Volume>();
                // Only one Volume receives the profile; if several exist, any one of them may be
                // returned.
                if (volume != null)
                {
                    volume.profile = template.customVolumeProfile;
                    Debug.Log($"[SectorLoader] Volume Profile: {template.customVolumeProfile.name}");
                }
            }
        }

        // ── Player Position ───────────────────────────────────────────────────

        /// <summary>
        /// Setzt Spielerschiff an korrekte Position
        /// Priorität: PlayerSpawn Tag > Template-Position > Fallback-Position
        /// </summary>
        void PositionPlayer(SectorTemplate template)
        {
            // Suche existierenden Player
            var existing = GameObject.FindWithTag("Player");

            // Falls kein Player vorhanden aber Prefab zugewiesen → spawne einen
            if (existing == null && playerShipPrefab != null)
            {
                var spawnPoint = GameObject.FindWithTag("PlayerSpawn");
                // A PlayerSpawn-tagged object supplies both position and rotation. Without one,
                // the template's spawn point is used as given, even if it is zero, and the
                // rotation is identity.
                Vector3 spawnPos = spawnPoint != null
                    ? spawnPoint.transform.position
                    : (template != null ? template.defaultPlayerSpawn : defaultPlayerSpawn);
                Quaternion spawnRot = spawnPoint != null
                    ? spawnPoint.transform.rotation
                    : Quaternion.identity;

                // The ship is neither parented nor added to the spawn list, so it persists across
                // sector cleanups within the scene.
                existing = Instantiate(playerShipPrefab, spawnPos, spawnRot);
                // The tag is set so that later searches for the player, including the next sector
                // load, find this ship instead of spawning another.
                existing.tag = "Player";
                Debug.Log($"[SectorLoader] Spielerschiff gespawnt an {spawnPos}");
            }

            var playerObj = existing;
            if (playerObj == null)
            {
                Debug.LogWarning("[SectorLoader] Kein Player-GameObject gefunden und kein playerShipPrefab gesetzt!");
                return;
            }

            // Every load repositions the player, including a ship spawned just above. The order
            // is: PlayerSpawn object, then a non-zero template position, then defaultPlayerSpawn.
            // A template position of (0,0,0) therefore falls through to defaultPlayerSpawn, and
            // only the PlayerSpawn branch changes the rotation.
            GameObject spawn = GameObject.FindWithTag("PlayerSpawn");
            if (spawn != null)
            {
                playerObj.transform.position = spawn.transform.position;
                playerObj.transform.rotation = spawn.transform.rotation;
                Debug.Log($"[SectorLoader] Player gespawnt an PlayerSpawn: {spawn.transform.position}");
            }
            else if (template != null && template.defaultPlayerSpawn != Vector3.zero)
            {
                playerObj.transform.position = template.defaultPlayerSpawn;
                Debug.Log($"[SectorLoader] Player gespawnt an Template-Position: {template.defaultPlayerSpawn}");
            }
            else
            {
                playerObj.transform.position = defaultPlayerSpawn;
                Debug.Log($"[SectorLoader] Player gespawnt an Fallback-Position: {defaultPlayerSpawn}");
            }
        }

        // ── Cleanup ───────────────────────────────────────────────────────────

        void CleanupSpawnedObjects()
        {
            foreach (var obj in _spawnedObjects)
            {
                // Entries that were already destroyed elsewhere compare equal to null in Unity and
                // are skipped.
                if (obj != null) Destroy(obj);
            }
            // Destroy takes effect at the end of the frame, so the old objects still exist briefly
            // even though the list is already empty.
            _spawnedObjects.Clear();
        }

        /// <summary>
        /// Meldet den Ladeabschluss und startet die State-Übergänge bis Playing
        /// </summary>
        void CompleteLoading(string sectorKey)
        {
            OnLoadComplete?.Invoke(sectorKey);

            // Transiere in InitializingSystems
            var gameStateManager = GameStateManager.Instance;
            // Without a GameStateManager, only the event fires and the state sequence does not
            // start.
            if (gameStateManager != null)
            {
                gameStateManager.TransitionTo(GameStateManager.GameState.InitializingSystems, "Sector spawning complete");

                // Starte verzögert den letzten Transitions-Schritt (auf dem persistenten
                // GameStateManager, da dieser Loader mit seiner Szene ersetzt werden kann)
                gameStateManager.StartCoroutine(TransitionToPlayingState());
            }
        }

        /// <summary>
        /// Transitioniert nach kurzer Verzögerung zu Ready und dann zu Playing
        /// </summary>
        IEnumerator TransitionToPlayingState()
        {
            // Warte kurz damit Controller-Systeme initialisiert werden
            yield return new WaitForSeconds(0.5f);

            // Transitioniere zu Ready
            var stateManager = GameStateManager.Instance;
            // The manager is looked up once, after the first wait. Playing is reached about 0.6
            // seconds after CompleteLoading: 0.5 s until Ready, then 0.1 s more.
            stateManager?.TransitionTo(GameStateManager.GameState.Ready, "Systems initialized");

            // Kurze Pause für UI transition
            yield return new WaitForSeconds(0.1f);

            // Finale Transition zu Playing - Spieler kann jetzt kontrollieren!
            stateManager?.TransitionTo(GameStateManager.GameState.Playing, "Gameplay started");

            Debug.Log("[SectorLoader] ✅ Sector fully loaded - Player has control!");
        }

        // ── JSON DTOs ─────────────────────────────────────────────────────────

        [System.Serializable]
        class SectorObjectListWrapper { public SectorObjectDto[] items; }

        /// <summary>
        /// One sector object in the backend response. JsonUtility fills public fields by exact
        /// name, so these names must match the JSON keys.
        /// </summary>
        [System.Serializable]
        class SectorObjectDto
        {
            public int id;
            /// <summary>
            /// World-space position, placed directly as the instance's position.
            /// </summary>
            public float posX, posY, posZ;
            /// <summary>
            /// Rotation around the Y axis in degrees, passed to Quaternion.Euler.
            /// </summary>
            public float rotY;
            public string objectType = "";
            public string objectKey = "";
            public string displayName = "";
            /// <summary>
            /// Uniform scale multiplier applied to all three axes of the instance.
            /// </summary>
            public float scale = 1f;
            /// <summary>
            /// Raw JSON text, passed unchanged to SectorObject.Init and parsed per type only during
            /// metadata initialization.
            /// </summary>
            public string metadata = "{}";
        }

        // ── DTOs für World Spawns ────────────────────────────────────────

        [System.Serializable]
        class SectorSpawnListWrapper { public SectorSpawnDto[] items = Array.Empty<SectorSpawnDto>(); }

        /// <summary>
        /// One world-spawn record from the spawns endpoint. It is turned into a SectorObjectDto
        /// before spawning, with spawnType used as both type and key and spawnData used as
        /// metadata.
        /// </summary>
        [System.Serializable]
        class SectorSpawnDto
        {
            public int id;
            public float posX, posY, posZ;
            public string spawnType = "";
            public string spawnData = "{}";
            public float radius = 50f;
            public string displayLabel = "";
        }

        // ── Prefab Entry (Inspector-sichtbar) ─────────────────────────────────

        [System.Serializable]
        public class PrefabEntry
        {
            /// <summary>
            /// The objectKey must equal the DTO's objectKey exactly for this prefab to be chosen
            /// from the inspector lookup.
            /// </summary>
            public GameObject prefab;
            public string objectKey = "";
        }
    }
}
