/*
 * Holds one weapon's melee settings and, for ranged weapons, where its projectiles launch from.
 */
using UnityEngine;

public class Weapon : MonoBehaviour
{

    [SerializeField]
    private GameObject _projectileSpawnPoint;

    public bool isMelee;
    public float meleeDistance;
    public float meleeDamage;

    public GameObject GetProjectileSpawnPoint() {
        return _projectileSpawnPoint;
    }

}
