/*
 * Runs the sector loader end to end in scenes built in code. Core sets up the Boot objects: the
 * game state manager and, when a key is given, a session holding the sector key. RegisterGame sets
 * up the Game scene: a SectorLoader wired to an in-memory prefab database, a spawn root, event
 * lists and an optional atmosphere. Each test starts a local HTTP server serving Data and loads
 * the sector, either through SceneLoader or by raising LoadingSector itself. It then checks the
 * recorded states, the completed and failed keys, and the children of the root. The last two tests
 * call PrefabDatabase and MetadataFactory directly.
 */
using System.Collections.Generic;
using System.Linq;
using GarveVan.Core;
using GarveVan.Environment;
using GarveVan.Mining;
using GarveVan.UI;
using SpaceCluster.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace GarveVan.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the prefabs and lists below start fresh every
    /// time. SceneTest's constructor runs first and resets Host.
    /// </summary>
    public class SectorLoaderTests : SceneTest
    {
        /// <summary>
        /// Server payload keyed by sector. alpha-prime has a station, a seven-asteroid field, an
        /// npc spawn and a positioned wreck. empty-sector has no objects. corsair-haven mixes
        /// station, field, enemy_spawn and resource_node objects, which checks the types a hybrid
        /// scene keeps. Metadata values are nested JSON strings and are compared verbatim.
        /// </summary>
        const string Data = """
        {
          "sectors": {
            "alpha-prime": {
              "objects": [
                { "id": 1, "posX": 100, "posY": 0, "posZ": 50, "rotY": 90, "objectType": "station", "objectKey": "station_alpha",
                  "displayName": "Alpha Station", "scale": 2, "metadata": "{\"faction_id\": 1, \"has_market\": true}" },
                { "id": 2, "posX": -200, "posY": 10, "posZ": 0, "objectType": "asteroid_field", "objectKey": "asteroid_field_ferro",
                  "metadata": "{\"count\": 7, \"resource_type\": \"ferro\", \"spawn_radius\": 40}" }
              ],
              "spawns": [
                { "id": 5, "spawnType": "npc", "npcCount": 3 },
                { "id": 6, "spawnType": "wreck", "posX": 30, "posY": 0, "posZ": 30, "spawnData": "{\"loot_table\": \"t2_wreck\"}" }
              ]
            },
            "void-belt": { "objects": [ { "id": 9, "objectType": "wreck", "objectKey": "wreck", "metadata": "{}" } ] },
            "empty-sector": { "objects": [] },
            "corsair-haven": {
              "objects": [
                { "id": 20, "objectType": "station", "objectKey": "station_alpha", "metadata": "{}" },
                { "id": 21, "objectType": "asteroid_field", "objectKey": "asteroid_field_ferro", "metadata": "{}" },
                { "id": 22, "objectType": "enemy_spawn", "objectKey": "enemy_spawn", "metadata": "{}" },
                { "id": 23, "objectType": "resource_node", "objectKey": "enemy_spawn", "metadata": "{}" }
              ],
              "spawns": [ { "id": 24, "spawnType": "wreck" } ]
            }
          }
        }
        """;

        /// <summary>
        /// The station prefab carries a SectorObject. The field carries an AsteroidFieldSpawner
        /// that points at a bare asteroid prefab. The wreck is bare.
        /// </summary>
        readonly GameObject _station, _field, _wreck;
        /// <summary>
        /// Filled by the loader's OnLoadComplete and OnLoadFailed handlers. Tests compare them as
        /// whole sequences, so a repeated event fails an assertion.
        /// </summary>
        readonly List<string> _completed = new List<string>(), _failed = new List<string>();
        /// <summary>
        /// Every state change announced after Core subscribes, in order.
        /// </summary>
        readonly List<GameStateManager.GameState> _states = new List<GameStateManager.GameState>();
        /// <summary>
        /// Assigned by the Game scene builder, so these stay null until Game loads and are replaced
        /// on each reload.
        /// </summary>
        SectorLoader _loader;
        Transform _root, _player;
        /// <summary>
        /// When set before Game loads, the scene gets a PlayerSpawn-tagged object here. In the
        /// first test it wins over the template's default spawn of (10, 0, 10).
        /// </summary>
        Vector3? _spawnPoint;
        /// <summary>
        /// When false, Game has no AtmosphereController. The template's environment override is
        /// then the only thing setting skybox and ambient light.
        /// </summary>
        bool _withAtmosphere = true;

        /// <summary>
        /// Prefabs are built once per test, before any scene exists, so every run of the Game
        /// builder can reuse them.
        /// </summary>
        public SectorLoaderTests()
        {
            _station = Host.Prefab("Station", go => go.AddComponent<SectorObject>());
            var asteroid = Host.Prefab("Asteroid");
            // Every asteroid the field spawns is a copy of the asteroid prefab assigned here.
            _field = Host.Prefab("AsteroidField", go => Host.Set(go.AddComponent<AsteroidFieldSpawner>(), "asteroidPrefab", asteroid));
            _wreck = Host.Prefab("Wreck");
        }

        /// <summary>What the Boot scene leaves behind: state manager and session (none for a null key).</summary>
        void Core(string sectorKey)
        {
            // The builder runs while Host loads Boot. Subscribing afterwards is needed because
            // GameStateManager.Instance exists only once the builder has added it.
            Host.Load("Boot", () =>
            {
                Add<GameStateManager>("GameStateManager");
                if (sectorKey != null) Add<GameSession>("GameSession").CurrentSectorKey = sectorKey;
            });
            // Attached before any sector load, so the first recorded state is LoadingSector.
            GameStateManager.Instance.OnStateChanged += (_, state) => _states.Add(state);
        }

        /// <summary>The Game scene: loader with its database, spawn point, player ship, atmosphere.</summary>
        void RegisterGame(string url, params SectorTemplate[] templates)
        {
            // The builder reruns on every load of Game, so _root, _loader and _player always point
            // at the newest scene's objects.
            Host.RegisterScene("Game", () =>
            {
                var db = ScriptableObject.CreateInstance<PrefabDatabase>();
                // There is no entry for the template key outpost, so template objects must spawn
                // from their own prefab field. enemy_spawn maps to the wreck prefab.
                Host.Set(db, "entries", new List<PrefabDatabase.PrefabEntry>
                {
                    new PrefabDatabase.PrefabEntry { key = "station_alpha", prefab = _station },
                    new PrefabDatabase.PrefabEntry { key = "asteroid_field_ferro", prefab = _field },
                    new PrefabDatabase.PrefabEntry { key = "wreck", prefab = _wreck },
                    new PrefabDatabase.PrefabEntry { key = "enemy_spawn", prefab = _wreck },
                });
                // Spawned objects are expected as direct children of this root, with three naming
                // patterns. Server objects are named objectKey_id (station_alpha_1). Spawns are
                // named spawnType_id (wreck_6). Template objects are named objectType_objectKey
                // (station_outpost).
                _root = new GameObject("Sector").transform;
                _loader = Add<SectorLoader>("SectorLoader");
                _loader.prefabDatabase = db;
                _loader.backendBaseUrl = url;
                _loader.spawnRoot = _root;
                _loader.sectorTemplates.AddRange(templates);
                _loader.OnLoadComplete += key => _completed.Add(key);
                _loader.OnLoadFailed += error => _failed.Add(error);
                // Tagged Player so the loader moves this ship rather than spawning one. The second
                // test destroys it to force a spawn from playerShipPrefab.
                _player = new GameObject("PlayerShip") { tag = "Player" }.transform;
                if (_spawnPoint.HasValue)
                    new GameObject("PlayerSpawn") { tag = "PlayerSpawn" }.transform.position = _spawnPoint.Value;
                // Returning here leaves out only the atmosphere; everything above is already in
                // the scene.
                if (!_withAtmosphere) return;
                var atmosphere = Add<AtmosphereController>("Atmosphere");
                // Only alpha-prime has an entry: its cyan ambient replaces the template's red in
                // the first test. void-belt, which has no entry, ends with gray ambient light in
                // the second test.
                Host.Set(atmosphere, "sectors", new List<AtmosphereController.SectorAtmosphere>
                {
                    new AtmosphereController.SectorAtmosphere { sectorKey = "alpha-prime", ambientColor = Color.cyan }
                });
            });
        }

        /// <summary>
        /// Each template overrides the environment: a sky material named key-sky and red ambient
        /// light. It sets a default player spawn at (10, 0, 10) and one outpost station at (5, 0,
        /// 5). An empty scene name means no custom scene.
        /// </summary>
        SectorTemplate Template(string key, string scene = "", bool hybrid = false)
        {
            var t = ScriptableObject.CreateInstance<SectorTemplate>();
            t.sectorKey = key;
            t.displayName = key;
            t.hasCustomScene = scene != "";
            t.customSceneName = scene;
            t.hybridBackendSpawn = hybrid;
            t.overrideEnvironment = true;
            t.skyboxMaterial = new Material { name = key + "-sky" };
            t.ambientColor = Color.red;
            t.defaultPlayerSpawn = new Vector3(10, 0, 10);
            t.spawnObjects.Add(new SectorTemplate.SpawnObject { objectKey = "outpost", objectType = "station", prefab = _station, position = new Vector3(5, 0, 5) });
            return t;
        }

        /// <summary>
        /// Transform.Find with a plain name searches direct children only, so asteroids nested
        /// under a field are not found this way.
        /// </summary>
        Transform Spawned(string name) => _root.Find(name);

        [Fact]
        public void GameSceneLoadsTheSessionsSectorFromTheServer()
        {
            using var server = StartServer(Data);
            Core("alpha-prime");
            _spawnPoint = new Vector3(0, 5, -80);
            RegisterGame(server.BaseUrl, Template("alpha-prime"));

            // Here SceneLoader.Load alone starts the sector pipeline; no manual state transition
            // is made.
            SceneLoader.Load("Game");
            Assert.True(Host.RunUntil(() => GameStateManager.Instance.CurrentState == GameStateManager.GameState.Playing, 3f));

            // The full path the loader drives the state manager through. A skipped or repeated
            // state breaks the equality.
            Assert.Equal(new[] { GameStateManager.GameState.LoadingSector, GameStateManager.GameState.SpawningObjects,
                                 GameStateManager.GameState.InitializingSystems, GameStateManager.GameState.Ready,
                                 GameStateManager.GameState.Playing }, _states);
            Assert.Equal(new[] { "alpha-prime" }, _completed);
            Assert.Empty(_failed);

            var station = Spawned("station_alpha_1");
            Assert.Equal(new Vector3(100, 0, 50), station.position);
            Assert.Equal(90f, station.eulerAngles.y, 3);
            Assert.Equal(Vector3.one * 2, station.localScale);
            var info = station.GetComponent<SectorObject>();
            // Metadata is kept as the raw JSON string from the server.
            Assert.Equal(("station", "Alpha Station", "{\"faction_id\": 1, \"has_market\": true}"), (info.ObjectType, info.DisplayName, info.Metadata));

            var field = Spawned("asteroid_field_ferro_2");
            Assert.NotNull(field.GetComponent<SectorObject>());
            // The count of 7 and the spawn radius of 40 come from the field's metadata. The 0.01
            // margin covers float error at the edge of the radius.
            Assert.Equal(7, field.childCount);
            foreach (Transform asteroid in field)
            {
                Assert.Equal(RadarBlipType.Asteroid, asteroid.GetComponent<RadarBlipMarker>().blipType);
                Assert.True(Vector3.Distance(asteroid.position, field.position) <= 40.01f);
            }

            Assert.Equal(new Vector3(30, 0, 30), Spawned("wreck_6").position);
            // Three children: station, field and the positioned wreck. The npc spawn with npcCount
            // 3 adds nothing under the root.
            Assert.Equal(3, _root.childCount);
            Assert.Equal(_spawnPoint.Value, _player.position);
            Assert.Equal(Color.cyan, RenderSettings.ambientLight);
        }

        [Fact]
        public void LoadingSectorByEventSpawnsThePlayerShipFromItsPrefab()
        {
            using var server = StartServer(Data);
            Core("void-belt");
            RegisterGame(server.BaseUrl);
            // Loaded through SceneManager directly, so the test raises LoadingSector itself
            // further down.
            SceneManager.LoadScene("Game");
            Host.Frame();
            // Object.Destroy takes effect at the end of the frame, so after the next frame no
            // Player-tagged object is left. The loader must then instantiate playerShipPrefab at
            // defaultPlayerSpawn.
            Object.Destroy(_player.gameObject);
            _loader.playerShipPrefab = Host.Prefab("Ship");
            _loader.defaultPlayerSpawn = new Vector3(0, 0, 7);
            Host.Frame();

            GameStateManager.Instance.TransitionTo(GameStateManager.GameState.LoadingSector, "test");
            Assert.True(Host.RunUntil(() => _completed.Count == 1, 1f));

            // The wreck prefab has no SectorObject, so the loader must have added it.
            Assert.NotNull(Spawned("wreck_9").GetComponent<SectorObject>());
            var ship = GameObject.FindWithTag("Player");
            // The Clone suffix shows the ship was instantiated from the prefab, not found in the
            // scene.
            Assert.Equal("Ship(Clone)", ship.name);
            Assert.Equal(new Vector3(0, 0, 7), ship.transform.position);
            Assert.Equal(Color.gray, RenderSettings.ambientLight);
        }

        [Fact]
        public void WithoutServerDataTheLoaderFallsBackToTemplates()
        {
            using var server = StartServer(Data);
            _withAtmosphere = false;
            // Each case resets Host and clears both lists. It then rebuilds Boot and Game with
            // both templates, raises LoadingSector and allows two frames for the load.
            void Run(string url, string key)
            {
                Host.Reset();
                _completed.Clear();
                _failed.Clear();
                Core(key);
                RegisterGame(url, Template("alpha-prime"), Template("void-belt"));
                SceneManager.LoadScene("Game");
                Host.Frame();
                GameStateManager.Instance.TransitionTo(GameStateManager.GameState.LoadingSector, "test");
                Host.Frame(2);
            }

            // Server down: the sector's template, its environment, its player position, without OnLoadFailed.
            Run(DeadUrl(), "void-belt");
            // A template load counts as a completed load under the requested key, even with the
            // server unreachable.
            Assert.Equal(new[] { "void-belt" }, _completed);
            Assert.Empty(_failed);
            Assert.Equal(new Vector3(5, 0, 5), Spawned("station_outpost").position);
            Assert.Equal("void-belt-sky", RenderSettings.skybox.name);
            Assert.Equal(Color.red, RenderSettings.ambientLight);
            // No PlayerSpawn object exists in this test, so the player takes the template's
            // default of (10, 0, 10).
            Assert.Equal(new Vector3(10, 0, 10), _player.position);

            // An empty answer: the template, without OnLoadFailed.
            Run(server.BaseUrl, "empty-sector");
            // The server answers with no objects and there is no empty-sector template. The first
            // template, alpha-prime, is loaded and reported under its own key.
            Assert.Equal(new[] { "alpha-prime" }, _completed);
            Assert.Empty(_failed);

            // A sector the server does not hold (404) and no template for it: the first template.
            Run(server.BaseUrl, "nowhere");
            Assert.Equal(new[] { "alpha-prime" }, _completed);
            Assert.Empty(_failed);

            // An empty key: the fallback sector.
            Run(server.BaseUrl, "");
            Assert.Equal(new[] { "alpha-prime" }, _completed);
            Assert.Empty(_failed);

            // No session at all: a fallback session for alpha-prime, loaded from the server.
            Run(server.BaseUrl, null);
            Assert.Equal("alpha-prime", GameSession.Instance.CurrentSectorKey);
            Assert.Equal(new[] { "alpha-prime" }, _completed);
            // station_alpha_1 can only come from the server, because the templates spawn
            // station_outpost.
            Assert.NotNull(Spawned("station_alpha_1"));
        }

        [Fact]
        public void SectorsWithTheirOwnSceneLoadItAndHybridOnesAddTheServersObjects()
        {
            using var server = StartServer(Data);
            // The builders record the geometry they create, so the test can check which scene each
            // object ends up in.
            GameObject nexus = null, haven = null;
            Host.RegisterScene("VoidNexus", () => nexus = new GameObject("NexusGeometry"));
            Host.RegisterScene("CorsairHaven", () => haven = new GameObject("HavenGeometry"));
            Core("void-nexus");
            // void-nexus has its own scene. corsair-haven has its own scene and is also hybrid.
            RegisterGame(server.BaseUrl, Template("void-nexus", "VoidNexus"), Template("corsair-haven", "CorsairHaven", hybrid: true));

            SceneLoader.Load("Game");
            // A custom-scene sector that is not hybrid replaces Game as the active scene and is
            // still reported complete.
            Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "VoidNexus", 1f));
            Assert.Equal(new[] { "void-nexus" }, _completed);
            Assert.True(nexus != null);
            Assert.True(Host.RunUntil(() => GameStateManager.Instance.CurrentState == GameStateManager.GameState.Playing, 1f));

            // Registered at the loader's Awake: the key alone finds the scene.
            SceneLoader.Load("corsair-haven");
            Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "CorsairHaven", 1f));

            // Hybrid: the scene is added, the server's dynamic objects spawn, the scene's own types do not.
            _completed.Clear();
            // Pointing the session at corsair-haven and reloading Game takes the hybrid path.
            GameSession.Instance.CurrentSectorKey = "corsair-haven";
            SceneLoader.Load("Game");
            Assert.True(Host.RunUntil(() => GameStateManager.Instance.CurrentState == GameStateManager.GameState.Playing, 3f));
            Assert.Equal(new[] { "corsair-haven" }, _completed);
            Assert.Equal("Game", SceneManager.GetActiveScene().name);
            Assert.Equal("CorsairHaven", haven.scene.name);
            // Of corsair-haven's five entries, only the station (id 20) and the wreck spawn (id
            // 24) appear. The field (21), the enemy_spawn (22) and the resource_node with an
            // enemy_spawn key (23) are left out.
            Assert.Equal(new[] { "station_alpha_20", "wreck_24" }, _root.Cast<Transform>().Select(t => t.name));

            // Server down in a hybrid sector: the hand-made scene alone, still completed.
            _completed.Clear();
            _loader.backendBaseUrl = DeadUrl();
            // The root is emptied before the direct Load, so a zero count afterwards shows the
            // load added nothing.
            _loader.ClearSpawned();
            _loader.Load("corsair-haven");
            Assert.True(Host.RunUntil(() => _completed.Count == 1, 1f));
            Host.Frame();
            Assert.Equal(0, _root.childCount);
        }

        [Fact]
        public void LoadingAnotherSectorAtRuntimeReplacesTheOldOne()
        {
            using var server = StartServer(Data);
            Core("alpha-prime");
            RegisterGame(server.BaseUrl);
            SceneLoader.Load("Game");
            Assert.True(Host.RunUntil(() => _completed.Count == 1, 1f));
            Host.Frame();
            // The three children from alpha-prime, as in the first test.
            Assert.Equal(3, _root.childCount);

            _loader.Load("void-belt");
            Host.Frame(2);
            // The old sector's objects are gone and only void-belt's wreck remains.
            Assert.Equal(new[] { "wreck_9" }, _root.Cast<Transform>().Select(t => t.name));

            _loader.Load("void-belt");
            Host.Frame(2);
            // Loading the same key again still fires OnLoadComplete, and it leaves one wreck, not
            // two.
            Assert.Equal(2, _completed.Count);
            Assert.Equal(1, _root.childCount);

            _loader.ClearSpawned();
            Host.Frame();
            Assert.Equal(0, _root.childCount);
        }

        [Fact]
        public void PrefabDatabaseKeepsTheFirstOfEachValidKey()
        {
            var db = ScriptableObject.CreateInstance<PrefabDatabase>();
            Host.Set(db, "entries", new List<PrefabDatabase.PrefabEntry>
            {
                new PrefabDatabase.PrefabEntry { key = "station_alpha", prefab = _station, category = PrefabDatabase.ObjectCategory.Station },
                new PrefabDatabase.PrefabEntry { key = "station_alpha", prefab = _wreck, category = PrefabDatabase.ObjectCategory.Station },
                new PrefabDatabase.PrefabEntry { key = "", prefab = _wreck },
                new PrefabDatabase.PrefabEntry { key = "ghost", prefab = null },
                new PrefabDatabase.PrefabEntry { key = "wreck", prefab = _wreck, category = PrefabDatabase.ObjectCategory.Wreck },
            });
            // Before Initialize, lookups find nothing even for a valid entry.
            Assert.Null(db.GetPrefab("wreck"));
            Assert.False(db.HasKey("wreck"));

            // Initialize keeps the first prefab for each key. It skips the entry with an empty key
            // and the entry with a null prefab.
            db.Initialize();
            Assert.Same(_station, db.GetPrefab("station_alpha"));
            Assert.Null(db.GetPrefab("unknown"));
            Assert.False(db.HasKey("ghost"));
            Assert.Equal(new[] { "station_alpha", "wreck" }, db.GetAllKeys().OrderBy(k => k));
            // Both station_alpha entries count here, while the key lookup keeps only the first of
            // them.
            Assert.Equal(2, db.GetByCategory(PrefabDatabase.ObjectCategory.Station).Count);
        }

        [Fact]
        public void MetadataParsesValidJsonAndFallsBackToDefaults()
        {
            var field = MetadataFactory.Parse<AsteroidFieldMetadata>("{\"count\": 20, \"resource_type\": \"tylonite\", \"density\": 0.8}");
            // respawn_sec is absent from the JSON, so 300 is the default of the metadata type.
            Assert.Equal((20, "tylonite", 0.8f, 300), (field.count, field.resource_type, field.density, field.respawn_sec));

            // Empty text, broken JSON and a count of zero each yield the default object (count 15,
            // no resource type). A zero count is rejected even though its JSON parses.
            foreach (var bad in new[] { "", "{not json", "{\"count\": 0, \"resource_type\": \"ferro\"}" })
            {
                var fallback = MetadataFactory.Parse<AsteroidFieldMetadata>(bad);
                Assert.Equal((15, null), (fallback.count, fallback.resource_type));
            }

            var gate = (JumpGateMetadata)MetadataFactory.ParseByType("jump_gate", "{\"target_sector\": \"void-nexus\"}");
            Assert.Equal("void-nexus", gate.target_sector);
            // ParseByType picks the metadata class from the type string and throws
            // ArgumentException for an unknown type.
            Assert.Throws<System.ArgumentException>(() => MetadataFactory.ParseByType("ufo", "{}"));
        }
    }
}
