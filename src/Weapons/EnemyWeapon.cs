using UnityEngine;

namespace GarveVan.Weapons
{
    /// <summary>
    /// Bordwaffe eines Gegners. Der EnemySpawner prüft, ob ein Gegner-Prefab eine trägt.
    /// </summary>
    public class EnemyWeapon : MonoBehaviour
    {
    }
}
