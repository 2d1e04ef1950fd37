/*
 * Holds a ScriptableObject asset with credit, XP and item-drop settings for a defeated enemy, plus
 * two roll methods. RollCredits picks one amount in the inclusive credit range. RollDrops rolls
 * each LootEntry independently against its chance and returns the resulting item and quantity
 * pairs as LootDrop objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GarveVan.Enemys
{
    /// <summary>
    /// Konfiguration der Item-Drops die ein Gegner beim Tod hinterlässt.
    /// Erstelle Assets via: Assets → Create → FinalSector → Loot Table Config
    /// </summary>
    [CreateAssetMenu(fileName = "NewLootTable", menuName = "FinalSector/Loot Table Config", order = 11)]
    public class LootTableConfig : ScriptableObject
    {
        [Header("Belohnungen")]
        [Tooltip("Credits die der Spieler erhält (Zufallswert zwischen Min und Max)")]
        public int creditRewardMin = 10;
        /// <summary>
        /// RollCredits adds one to this maximum because UnityEngine.Random.Range for integers
        /// excludes its upper bound. Example: 10 and 50 yield any value from 10 to 50 inclusive.
        /// </summary>
        public int creditRewardMax = 50;

        [Tooltip("Ruhm-/XP-Punkte die gutgeschrieben werden")]
        public int xpReward = 25;

        /// <summary>
        /// Order only affects the order of the returned drops, since every entry is rolled on its
        /// own.
        /// </summary>
        [Header("Item Drops")]
        [Tooltip("Liste der möglichen Item-Drops")]
        public LootEntry[] entries = Array.Empty<LootEntry>();

        /// <summary>Wählt einen Credit-Zufallswert innerhalb des konfigurierten Bereichs.</summary>
        public int RollCredits() => UnityEngine.Random.Range(creditRewardMin, creditRewardMax + 1);

        /// <summary>Würfelt die Drop-Tabelle ab und gibt erhaltene Items zurück.</summary>
        public List<LootDrop> RollDrops()
        {
            // A fresh list per call. It is empty when no entry succeeds or the table has no
            // entries.
            var result = new List<LootDrop>();
            foreach (var entry in entries)
            {
                // Each entry gets its own random value, so one roll can yield several drops or
                // none. A chance of 1 always drops. Quantity uses the same plus-one rule, so min 1
                // and max 3 gives 1, 2 or 3.
                if (UnityEngine.Random.value <= entry.dropChance)
                    result.Add(new LootDrop
                    {
                        itemId   = entry.itemId,
                        quantity = UnityEngine.Random.Range(entry.minQuantity, entry.maxQuantity + 1)
                    });
            }
            return result;
        }
    }

    [Serializable]
    public class LootEntry
    {
        /// <summary>
        /// Passed through to LootDrop unchanged. Nothing here checks it against a database.
        /// </summary>
        [Tooltip("Item-ID aus der Datenbank (z.B. Mineral-ID oder Waffen-ID)")]
        public int itemId;

        [Tooltip("Drop-Wahrscheinlichkeit 0.0–1.0 (0.1 = 10%)")]
        [Range(0f, 1f)]
        public float dropChance = 0.1f;

        [Tooltip("Minimale Drop-Menge")]
        [Min(1)] public int minQuantity = 1;

        [Tooltip("Maximale Drop-Menge")]
        [Min(1)] public int maxQuantity = 1;

        /// <summary>
        /// RollDrops does not read this field.
        /// </summary>
        [Tooltip("Beschreibung für den Editor (hat keinen Einfluss im Spiel)")]
        public string editorNote = "";
    }

    /// <summary>
    /// The result of one successful entry roll.
    /// </summary>
    public class LootDrop
    {
        public int itemId;
        public int quantity;
    }
}
