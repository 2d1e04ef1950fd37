/*
 * An editor-created tuning asset for one enemy's AI: personality and movement style, detection,
 * attack, chase and patrol ranges, multipliers for fire rate, damage and speed, and thresholds for
 * retreating and calling for help. It holds data only.
 */
using UnityEngine;

namespace GarveVan.Enemys
{
    /// <summary>
    /// Verhaltens-Konfiguration eines Gegners (vom EnemySpawner pro Schiff aus der Spawn-Gruppe befüllt).
    /// </summary>
    [CreateAssetMenu(fileName = "NewAIBehavior", menuName = "FinalSector/AI Behavior Config", order = 10)]
    public class AIBehaviorConfig : ScriptableObject
    {
        public string displayName = "";

        [Header("Verhalten")]
        public AIPersonality personality = AIPersonality.Patrol;
        public MovementStyle movementStyle = MovementStyle.Orbit;

        [Header("Reichweiten")]
        public float detectionRange = 300f;
        public float attackRange = 150f;
        public float chaseAbandonRange = 600f;
        public float patrolRadius = 100f;

        [Header("Modifikatoren")]
        public float fireRateModifier = 1f;
        public float damageModifier = 1f;
        public float speedModifier = 1f;

        [Header("Rückzug & Hilfe")]
        [Range(0f, 1f)]
        public float fleeAtHpPercent;
        public bool callsForHelp;
        public float helpCallRadius = 400f;
    }
}
