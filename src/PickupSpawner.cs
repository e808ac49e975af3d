/*
 * Keeps at most one pickup at this spot: after an optional pickup at start, it rolls once per
 * second and spawns only while the previous pickup is gone, choosing uniformly among all weapon
 * and ammo prefabs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PickupSpawner : MonoBehaviour
{
    [SerializeField]
    private float _chancePerSecond = 0.05f;
    [SerializeField]
    private bool _guaranteeOnInit = false;
    [SerializeField]
    private GameObject[] _weaponPickups;
    [SerializeField]
    private GameObject[] _ammoPickups;

    [SerializeField]
    private GameObject _pickupPrefab;

    private GameObject _activePickup;

    // Start is called before the first frame update
    void Start()
    {
        if(_guaranteeOnInit) {
            Spawn();
        }
        StartCoroutine(SpawnRoutine());
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    IEnumerator SpawnRoutine() {

        while(true) {

            yield return new WaitForSeconds(1f);
            
            // Destroyed objects compare equal to null in Unity, so a collected pickup reopens the
            // spot; at 0.05 a spawn takes about 20 seconds on average.
            if(_activePickup == null && Random.Range(0f, 1f) < _chancePerSecond) {
                Spawn();
            }
        }
        
    }

    void Spawn() {

        _activePickup = Instantiate(_pickupPrefab, transform);
        Pickup pickup = _activePickup.GetComponent<Pickup>();
        int totalPrefabs = _weaponPickups.Length + _ammoPickups.Length;
        int spawnIndex = Random.Range(0, totalPrefabs);
        
        // Indices past the weapon list map into the ammo list: with 3 weapons and 2 ammo, index 3
        // becomes ammo 0.
        if(spawnIndex >= _weaponPickups.Length) {
            spawnIndex -= _weaponPickups.Length;
            pickup.pickupType = PickupType.Ammo;
            pickup.pickupPrefab = _ammoPickups[spawnIndex];

        } else {
            pickup.pickupType = PickupType.Weapon;
            pickup.pickupPrefab = _weaponPickups[spawnIndex];
        }

    }
}

public enum PickupType {
    Weapon,
    Ammo
}
