/*
 * Covers enemy spawning from server JSON, loot rolls, and the player ship's health link to
 * GameSession. Spawner builds a Game scene whose session names the sector and token, stores the
 * server URL under sc_auth_url in PlayerPrefs, and maps the Enemy_FighterA prefab name to a test
 * prefab carrying Health and EnemyWeapon. Enemy_Drone is registered as a resource without a
 * weapon. The spawn tests find enemies through FindObjectsByType, the loot test samples 300 rolls
 * so every value of each inclusive range shows up, and the player tests time death, respawn and
 * session syncing in simulated seconds.
 */
using System.Linq;
using GarveVan.Core;
using GarveVan.Enemys;
using GarveVan.Ship;
using GarveVan.UI;
using GarveVan.Weapons;
using UnityEngine;
using Xunit;

namespace GarveVan.Tests
{
    public class CombatTests : SceneTest
    {
        /// <summary>
        /// There are four spawn groups in alpha-prime: an npc group with every field set, a drone
        /// relying on defaults for spawnType, personality and movement, a wreck entry, and a group
        /// whose prefab has no mapping. The test expects 3 pirates plus 1 drone, so the wreck and
        /// the unmapped group add no EnemyAI.
        /// </summary>
        const string Spawns = """
        { "sectors": { "alpha-prime": { "spawns": [
          { "id": 1, "spawnType": "npc", "npcType": "pirate", "npcCount": 3, "respawnSec": 5, "posX": 100, "posY": 50, "posZ": 0,
            "radius": 200, "displayLabel": "Piraten", "shipPrefab": "Enemy_FighterA", "personality": "aggressive",
            "movementStyle": "strafe", "damageMod": 1.5 },
          { "id": 2, "npcType": "drone", "npcCount": 1, "respawnSec": 0, "shipPrefab": "Enemy_Drone", "radius": 20 },
          { "id": 3, "spawnType": "wreck", "npcCount": 4 },
          { "id": 4, "npcType": "ghost", "npcCount": 2, "shipPrefab": "Enemy_Unknown" }
        ] } } }
        """;

        /// <summary>
        /// PlayerPrefs and session values are set before the EnemySpawner is added in the same
        /// callback, and the test relies on them being in place when spawning runs.
        /// </summary>
        EnemySpawner Spawner(string url)
        {
            var fighter = Host.Prefab("Fighter", go => { go.AddComponent<Health>(); go.AddComponent<EnemyWeapon>(); });
            Host.Resource("Enemys/Enemy_Drone", Host.Prefab("Drone"));
            EnemySpawner spawner = null;
            Host.Load("Game", () =>
            {
                var session = Add<GameSession>("GameSession");
                session.CurrentSectorKey = "alpha-prime";
                session.Token = "pilot-token";
                PlayerPrefs.SetString("sc_auth_url", url);
                spawner = Add<EnemySpawner>("EnemySpawner");
                spawner.enemyPrefabOverrides = new[] { new EnemySpawner.PrefabMapping { prefabName = "Enemy_FighterA", prefab = fighter } };
            });
            return spawner;
        }

        static EnemyAI[] Enemies => Object.FindObjectsByType<EnemyAI>(FindObjectsSortMode.None);

        [Fact]
        public void SpawnerFetchesTheSectorsNpcGroupsAndRespawnsTheDead()
        {
            using var server = StartServer(Spawns);
            Spawner(server.BaseUrl);
            Host.Frame(2);

            // Pirates are named from displayLabel plus an underscore and an index; the drone has
            // no label and is named from npcType, as drone_0.
            var pirates = Enemies.Where(e => e.name.StartsWith("Piraten_")).ToArray();
            Assert.Equal(3, pirates.Length);
            foreach (var ai in pirates)
            {
                var p = ai.transform.position;
                // Only the horizontal distance is bounded by radius 200, with a little float
                // tolerance; height is checked separately against 30–70, which is posY 50 ± 20.
                Assert.True(Vector3.Distance(new Vector3(p.x, 0, p.z), new Vector3(100, 0, 0)) <= 200.01f);
                Assert.InRange(p.y, 30f, 70f);
                var body = ai.GetComponent<Rigidbody>();
                Assert.True(body.isKinematic && !body.useGravity);
                var sphere = ai.GetComponent<SphereCollider>();
                Assert.True(sphere.isTrigger && sphere.radius == 5f);
                Assert.NotNull(ai.GetComponent<EnemyMovementController>());
                // JSON strings map to the enums and damageMod 1.5 becomes damageModifier.
                // patrolRadius comes out as 160 for radius 200 and 50 for the drone's radius 20,
                // so it is not simply the radius.
                Assert.Equal((AIPersonality.Aggressive, MovementStyle.Strafe, 160f, 1.5f),
                             (ai.config.personality, ai.config.movementStyle, ai.config.patrolRadius, ai.config.damageModifier));
                // maxHp on the AI and CurrentHealth on its Health must agree at 750.
                Assert.Equal(750f, ai.maxHp);
                Assert.Equal(RadarBlipType.Enemy, ai.GetComponent<RadarBlipMarker>().blipType);
                Assert.Equal(750f, ai.GetComponent<Health>().CurrentHealth);
            }
            // Each spawned enemy must get its own config object, so changing one pirate's settings
            // cannot reach the others.
            Assert.NotSame(pirates[0].config, pirates[1].config);
            var drone = Enemies.Single(e => e.name == "drone_0");
            Assert.Equal((AIPersonality.Patrol, MovementStyle.Orbit, 50f), (drone.config.personality, drone.config.movementStyle, drone.config.patrolRadius));
            Assert.Equal(4, Enemies.Length);
            // The missing weapon on the drone and the missing prefab for Enemy_Unknown are only
            // logged; the other groups still spawn.
            Assert.True(Logged("'drone_0' hat keine EnemyWeapon"));
            Assert.True(Logged("Kein Prefab für 'Enemy_Unknown'"));

            // A pirate shot down through its Health comes back after respawnSec; the drone never does.
            pirates[0].GetComponent<Health>().TakeDamage(750f);
            drone.TakeDamage(500f);
            Host.Frame();
            // One frame later both dead enemies are gone, leaving 2 pirates.
            Assert.Equal(2, Enemies.Length);
            // With respawnSec 5 there is no respawn at 4.9 s, and the third pirate is back by 5.1
            // s. The drone has respawnSec 0 and stays gone.
            Host.Run(4.9f);
            Assert.Equal(2, Enemies.Length);
            Host.Run(0.2f);
            Assert.Equal(3, Enemies.Length);
            var respawned = Enemies.Single(e => !pirates.Contains(e) && e != drone);
            // The respawned pirate sits exactly at posY 50, while the first spawns may vary by
            // ±20, and it starts at full 750 HP.
            Assert.Equal(50f, respawned.transform.position.y);
            Assert.Equal(750f, respawned.GetComponent<Health>().CurrentHealth);
        }

        [Fact]
        public void WithTheServerDownNothingSpawns()
        {
            // Nothing answers at DeadUrl, so the spawner logs the connection error and spawns no
            // enemy.
            Spawner(DeadUrl());
            Host.Frame(3);
            Assert.Empty(Enemies);
            Assert.True(Logged("[EnemySpawner] Fehler: Cannot connect to destination host"));
        }

        [Fact]
        public void LootRollsStayWithinTheirInclusiveRanges()
        {
            // Both credit bounds are inclusive, so 300 rolls of 10..12 must hit all three values.
            // Entries with dropChance 1 drop on every roll, in table order.
            var loot = ScriptableObject.CreateInstance<LootTableConfig>();
            loot.creditRewardMin = 10;
            loot.creditRewardMax = 12;
            loot.entries = new[]
            {
                new LootEntry { itemId = 7, dropChance = 1f, minQuantity = 1, maxQuantity = 3 },
                new LootEntry { itemId = 8, dropChance = 1f, minQuantity = 2, maxQuantity = 2 },
            };

            var credits = Enumerable.Range(0, 300).Select(_ => loot.RollCredits()).ToArray();
            Assert.Equal(new[] { 10, 11, 12 }, credits.Distinct().OrderBy(c => c));

            var rolls = Enumerable.Range(0, 300).Select(_ => loot.RollDrops()).ToArray();
            Assert.All(rolls, drops => Assert.Equal(new[] { 7, 8 }, drops.Select(d => d.itemId)));
            // Quantity 1..3 for item 7 must show every value across 300 rolls; equal min and max
            // give exactly 2.
            Assert.Equal(new[] { 1, 2, 3 }, rolls.Select(d => d[0].quantity).Distinct().OrderBy(q => q));
            Assert.All(rolls, drops => Assert.Equal(2, drops[1].quantity));
        }

        [Fact]
        public void PlayerHealthFollowsTheSessionAndTheShipRespawnsAfterDeath()
        {
            GameSession session = null;
            PlayerHealthBridge ship = null;
            Host.Load("Game", () =>
            {
                session = Add<GameSession>("GameSession");
                (session.MaxHP, session.CurrentHP, session.MaxEnergy, session.CurrentEnergy) = (800f, 600f, 300f, 100f);
                var spawn = Add<PlayerSpawner>("PlayerSpawn");
                // The PlayerSpawn tag marks the respawn point at (0, 0, -50).
                spawn.tag = "PlayerSpawn";
                spawn.transform.position = new Vector3(0, 0, -50);
                ship = Add<PlayerHealthBridge>("PlayerShip");
                ship.tag = "Player";
                ship.gameObject.AddComponent<MouseSteering>();
            });
            var health = ship.GetComponent<Health>();
            var steering = ship.GetComponent<MouseSteering>();
            Host.Frame();
            // After one frame Health starts from the session's CurrentHP of 600, not from MaxHP.
            Assert.Equal(600f, health.CurrentHealth);
            Assert.Equal(600f, session.CurrentHP);

            // Damage through Health and healing through the bridge both reach session.CurrentHP at
            // once, without a frame step.
            health.TakeDamage(100f);
            Assert.Equal(500f, session.CurrentHP);
            ship.Heal(50f);
            Assert.Equal(550f, session.CurrentHP);

            // Moving the ship away first proves that respawn puts it back on the spawn point.
            ship.transform.position = new Vector3(300, 0, 0);
            health.TakeDamage(1000f);
            // Overkill damage clamps session HP at 0 and blocks steering input for about 3 s:
            // still blocked at 2.9 s, free by 3.1 s.
            Assert.Equal(0f, session.CurrentHP);
            Assert.True(steering.IsInputBlocked);
            Host.Run(2.9f);
            Assert.True(steering.IsInputBlocked);
            Host.Run(0.2f);
            Assert.False(steering.IsInputBlocked);
            // Respawn refills Health and session HP to MaxHP (800) and energy to MaxEnergy (300).
            Assert.Equal((800f, 800f, 300f), (health.CurrentHealth, session.CurrentHP, session.CurrentEnergy));
            Assert.Equal(new Vector3(0, 0, -50), ship.transform.position);
            // Damage after the respawn still reaches the session, so the link survives death.
            health.TakeDamage(10f);
            Assert.Equal(790f, session.CurrentHP);
        }

        [Fact]
        public void PlayerHealthWaitsForASessionAndStartsFullWithoutSavedHp()
        {
            Health health = null;
            // No GameSession exists when the ship loads, so the bridge logs the missing session
            // and keeps waiting for one.
            Host.Load("Game", () => health = Add<PlayerHealthBridge>("PlayerShip").GetComponent<Health>());
            Host.Run(1f);
            Assert.True(Logged("GameSession nicht verfügbar"));

            var session = Add<GameSession>("GameSession");
            Host.Run(0.6f);
            // A session added later is picked up within 0.6 s. With no saved HP the session gets
            // 600 max and current HP, and Health starts full.
            Assert.Equal((600f, 600f, 600f), (session.MaxHP, session.CurrentHP, health.CurrentHealth));
        }
    }
}
