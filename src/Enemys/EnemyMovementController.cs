using UnityEngine;

namespace GarveVan.Enemys
{
    /// <summary>
    /// Bewegung eines Gegnerschiffs. Der EnemySpawner stellt sicher, dass jeder Gegner einen hat.
    /// </summary>
    public class EnemyMovementController : MonoBehaviour
    {
    }
}
