/*
 * Drives one zombie: once its collider touches the Terrain layer it starts the walk animation,
 * then each frame turns toward the player on the horizontal plane and drives its Rigidbody
 * forward, while a timer plays random moan clips. Damage lowers health until Die stops all
 * updates, lets the body topple, reports the kill to the game manager and removes the object two
 * seconds later. The spawner may call DoubleSpeed right after instantiation, before Start copies
 * the animation speed onto the Animator.
 */
using UnityEngine;

public class Enemy : MonoBehaviour
{
    [Header("Refs")]
    public Player player;

    [SerializeField]
    private GameManager _gameManager;
    [SerializeField]
    private GameObject _model;

    [Header("Stats")]
    [SerializeField]
    private float _health = 100f;
    [SerializeField]
    private float _walkSpeed = 1f;
    [SerializeField]
    private float _turnSpeed = 1f;

    private bool _isWalking = false;
    private bool _dead = false;

    private float _animSpeed = 1f;

    private Rigidbody _rb;
    private Animator _anim;
    private BoxCollider _collider;

    [SerializeField]
    private AudioClip[] _moans;
    [SerializeField]
    private float _moanTime = 7f;
    private float _moanTimer = 0f;

    // Start is called before the first frame update
    void Start()
    {
        _anim = _model.GetComponent<Animator>();
        // Set only here, so DoubleSpeed must run before Start for the doubled animation speed to
        // show.
        _anim.speed = _animSpeed;
        _rb = GetComponent<Rigidbody>();
        _collider = GetComponent<BoxCollider>();

        if(_gameManager == null) {
            _gameManager = GameObject.Find("Game Manager").GetComponent<GameManager>();
        }

        // A random head start spreads out first moans: with _moanTime 7 the timer starts between 0
        // and 3.5, so the first moan comes 3.5 to 7 seconds in.
        _moanTimer += Random.Range(0f, _moanTime / 2);
    }

    // Update is called once per frame
    void Update()
    {

        if (_dead) return;

        if(!_isWalking && IsGrounded()) {
            _anim.SetTrigger("start");
            _isWalking = true;
        }

        TurnTowardsPlayerAndWalk();

        MaybeMoan();
    }

    void MaybeMoan() {

        if(_moanTimer > _moanTime) {
            Debug.Log("moaning");
            // Subtracting rather than resetting carries the overshoot, so moans keep an average of
            // one per _moanTime.
            _moanTimer -= _moanTime;
            AudioSource.PlayClipAtPoint(_moans[Random.Range(0, _moans.Length)], transform.position);
        }

        _moanTimer += Time.deltaTime;
    }

    void TurnTowardsPlayerAndWalk() {
        //Rotate towards player
        Vector3 targetDir = player.transform.position - transform.position;
        // Dropping y keeps the zombie upright when the player is above or below it.
        Vector3 flatTargetDir = Vector3.Normalize(new Vector3(targetDir.x, 0, targetDir.z));
        float step = _turnSpeed * Time.deltaTime;
        Vector3 newDir = Vector3.RotateTowards(transform.forward, flatTargetDir, step, 0f).normalized;
        
        Debug.DrawRay(transform.position, newDir, Color.red);

        RaycastHit hit;

        if(Physics.Raycast(transform.position, newDir, out hit)) {
            
            // Left unchanged on frames where the ray hits nothing.
            _anim.SetBool("playerInSights", hit.transform == player.transform);
        }
        
        transform.rotation = Quaternion.LookRotation(newDir);

        // Keeps the current vertical velocity so gravity and falling still act.
        _rb.velocity = new Vector3(newDir.x * _walkSpeed, _rb.velocity.y, newDir.z * _walkSpeed);
    }

    public void TakeDamage(float damage) {

        if(_dead) return;

        _health = _health - damage;

        if(_health <= 0) {
            Die();
        }

    }

    bool IsGrounded() {
        return Physics.CheckCapsule(_collider.bounds.center, new Vector3(_collider.bounds.center.x, _collider.bounds.min.y - 0.1f, _collider.bounds.center.z), 0.18f, LayerMask.GetMask("Terrain"));
    }

    void Die() {
        _dead = true;
        _anim.SetBool("die", true);
        _rb.constraints = RigidbodyConstraints.None;
        _gameManager.IncrementKillCounter();
        Destroy(gameObject, 2f);
    }



    public void DoubleSpeed() {
        _walkSpeed *= 2;
        _animSpeed *= 2;
    }
}
