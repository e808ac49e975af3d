/*
 * Controls a thrown projectile: it limits its own lifetime, optionally spins on launch, and
 * damages an enemy it strikes, then either removes itself or sticks to the enemy. Lifetime ends
 * after _maxLifetime seconds, or one second after it comes to rest more than a second after
 * spawning, unless keepAlive is set; the flag is read when the wait ends, so setting it after
 * Start still counts. Damage can be limited to moments when it is off the Terrain layer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Projectile : MonoBehaviour
{

    [Header("Stats")]
    [SerializeField]
    private float _maxLifetime = 30f;
    private Rigidbody _rb;
    private Collider _collider;

    [SerializeField]
    private float _baseDamage = 40f;

    [SerializeField]
    private bool _onlyDamageWhileMidair = true;

    [Header("Display Properties")]
    [SerializeField]
    private CollisionBehavior _collisionBehavior = CollisionBehavior.Destroy;

    [SerializeField]
    private bool _spinOnSpawn = false;
    [SerializeField]
    private float _spinRate = 500f;
    [SerializeField]
    public bool keepAlive = false;

    private float _spawnTime;

    private bool _canDoDamage = true;

    // Start is called before the first frame update
    void Start()
    {
        _spawnTime = Time.timeSinceLevelLoad;
        StartCoroutine(DespawnRoutine(_maxLifetime));



        _rb = GetComponent<Rigidbody>();
        _collider = GetComponent<Collider>();

        if(_spinOnSpawn) {
            transform.rotation = Quaternion.Euler(
                Random.Range(0f, 360f),
                Random.Range(0f, 360f),
                Random.Range(0f, 360f)
            );

            // Each component is non-negative, so the spin axis always lies in the positive octant,
            // with strength _spinRate after normalizing.
            Vector3 torque = new Vector3(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f)).normalized * _spinRate;
            _rb.AddTorque(torque);
        }
    }

    // Update is called once per frame
    void Update()
    {
        DespawnIfMotionless();
        if(_onlyDamageWhileMidair) {
            // Recomputed each frame, so a projectile resting on terrain does no damage when
            // touched.
            _canDoDamage = !IsGrounded();
        }
    }

    IEnumerator DespawnRoutine(float wait) {
        yield return new WaitForSeconds(wait);
        if(!keepAlive) {
            Destroy(this.gameObject);
        }
        
    }

    void DespawnIfMotionless() {
        // Skipped once the Rigidbody is gone, as with a stuck projectile, leaving only the full
        // lifetime.
        if((Time.timeSinceLevelLoad - _spawnTime > 1f) && _rb && _rb.velocity.sqrMagnitude == 0f) {
            StartCoroutine(DespawnRoutine(1f));
        }
    }


    void OnCollisionEnter(Collision collision) {
        if(!_canDoDamage) {
            return;
        }

        GameObject enemyObject = collision.gameObject;
        Rigidbody enemyRb = collision.rigidbody;

        switch (enemyObject.tag)
        {
            case "Enemy":

                Enemy enemy = enemyObject.GetComponent<Enemy>();

                enemy.TakeDamage(_baseDamage);

                // Pushes the enemy along the projectile's forward axis, which RangedAttack sets to
                // the camera's rotation.
                enemyRb.velocity = transform.forward * 4f;

                // Bounce takes neither branch, so the projectile carries on under physics.
                if(_collisionBehavior == CollisionBehavior.Destroy) {
                    Destroy(this.gameObject);
                } else if (_collisionBehavior == CollisionBehavior.Stick) {

                    // Saving and restoring the world pose keeps the projectile where it hit after
                    // reparenting and removing its physics components.
                    Vector3 worldPosition = transform.position;
                    Quaternion worldRotation = transform.rotation;
                    transform.parent = enemyObject.transform;
                    Destroy(GetComponent<Collider>());
                    Destroy(_rb);
                    transform.position = worldPosition;
                    transform.rotation = worldRotation;
                   
                }

                break;
        }
    }

    bool IsGrounded() {
        if(_collider == null) return false;
        return Physics.CheckCapsule(_collider.bounds.center, new Vector3(_collider.bounds.center.x, _collider.bounds.min.y - 0.1f, _collider.bounds.center.z), 0.18f, LayerMask.GetMask("Terrain"));
    }

    
}

enum CollisionBehavior {
    Bounce,
    Destroy,
    Stick
}
