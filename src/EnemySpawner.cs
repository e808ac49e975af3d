/*
 * Spawns the enemy prefab at this object's pose every _interval seconds, passes it the player, and
 * doubles its speed once the flag is set; enemies already alive keep their speed.
 */
using UnityEngine;

public class EnemySpawner : MonoBehaviour
{
    [SerializeField]
    private Enemy _enemyToSpawn;

    [SerializeField]
    private Player _player;

    [SerializeField]
    private float _interval = 10f;
    [SerializeField]
    private float _offset = 0f;
    private float timeSinceLastSpawn = 0f;

    private bool _doubleSpeed = false;

    // Start is called before the first frame update
    void Start()
    {
        // A negative start delays only the first spawn: interval 10 and offset 3 give spawns at
        // 13, 23, 33 seconds.
        timeSinceLastSpawn -= _offset;
    }

    // Update is called once per frame
    void Update()
    {
        timeSinceLastSpawn += Time.deltaTime;
        if(timeSinceLastSpawn > _interval) {
            timeSinceLastSpawn -= _interval;
            SpawnEnemy();
        }
    }

    void SpawnEnemy() {
        Enemy enemy = Instantiate(_enemyToSpawn, transform.position, transform.rotation);
        
        if(_doubleSpeed) {
            enemy.DoubleSpeed();
        }
        enemy.player = _player;
    }

    public void SetDoubleZombieSpeed() {
        _doubleSpeed = true;
    }


}
