/*
 * Runs the first-person player: mouse look and keyboard movement each frame, a jump when grounded,
 * and two weapon slots that each pair a weapon prefab with an ammo prefab and count. Firing either
 * plays a melee swing that raycasts from the screen centre after a windup, or launches a
 * projectile toward whatever the centre ray hits. Weapon changes and melee swings set an animation
 * lock that blocks further firing and switching. Trigger contacts either kill the player, which
 * tells the game manager to end the game, or collect pickups that replace the current slot's
 * weapon or ammo.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Player : MonoBehaviour
{

    [Header("Refs")]
    [SerializeField]
    private GameObject _cameraObject;
    [SerializeField]
    private GameObject _armature;
    [SerializeField]
    private GameObject _handAttachPoint;
    
    [SerializeField]
    private GameObject _slot1Prefab;
    [SerializeField]
    private GameObject _slot2Prefab;

    [SerializeField]
    private GameObject _ammo1Prefab;
    [SerializeField]
    private GameObject _ammo2Prefab;

    [SerializeField]
    private AudioClip _whooshClip;


    [Header("Stats")]
    [SerializeField]
    private float _speed = 5f;
    [SerializeField]
    private float _jumpForce = 300f;
    [SerializeField]
    private float _sensitivity = 3f;
    [SerializeField]
    private int _ammo1 = 100;
    [SerializeField]
    private int _ammo2 = 100;
    [SerializeField]
    private float _slingshotForce = 1000f;
    [SerializeField]
    private int _equippedSlotNumber = 1;
    /// <summary>
    /// Set for a fixed time by LockAnimationRoutine; while true, firing and slot changes are
    /// ignored.
    /// </summary>
    private bool _isAnimationLocked = false;

    private GameManager _gameManager;

    private GameObject _weaponInstance;
    /// <summary>
    /// Launch origin for ranged weapons; null while a melee weapon is equipped, so shots then start
    /// at the hand.
    /// </summary>
    private GameObject _projectileSpawnPoint;

    private Rigidbody _rb;
    private CapsuleCollider _collider;
    private Animator _animator;
    private Weapon _activeWeapon;

    private Camera _camera;
    /// <summary>
    /// Accumulated yaw (x) and pitch (y) in degrees; pitch is clamped to ±90, yaw grows without
    /// bound.
    /// </summary>
    private Vector2 _mouseLook;

    private bool _dead = false;
    // Start is called before the first frame update
    void Start()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        _rb = GetComponent<Rigidbody>();
        _collider = GetComponent<CapsuleCollider>();
        _animator = _armature.GetComponent<Animator>();
        _camera = _cameraObject.GetComponent<Camera>();

        if(_slot1Prefab != null) {
            // Equip happens only when slot 1 has a prefab; otherwise no weapon is active.
            EquipWeapon(1);
        }

        if(_gameManager == null) {
            _gameManager = GameObject.Find("Game Manager").GetComponent<GameManager>();
        }
        

    }

    // Update is called once per frame
    void Update()
    {

        

        // Runs even after death so the cursor can always be released.
        if(Input.GetKeyDown(KeyCode.Escape)) {
            Cursor.lockState = CursorLockMode.None;
        }

        if (!_dead) {
            HandleStrafeInput();
            HandleMouseLook();

            HandleJumpInput();

            HandleFireInput();

            HandleChangeWeaponInput();
        }
    }

    void HandleStrafeInput() {
        // Normalizing keeps diagonal movement at _speed instead of about 1.41 times it; Translate
        // uses local space, so movement follows the facing.
        Vector3 direction = new Vector3(Input.GetAxisRaw("Horizontal"), 0, Input.GetAxisRaw("Vertical")).normalized;
        transform.Translate(direction * _speed * Time.deltaTime);
    }



    void HandleMouseLook() {
        var mouseDelta = _sensitivity * new Vector2(Input.GetAxisRaw("Mouse X"), Input.GetAxisRaw("Mouse Y"));

        _mouseLook = new Vector2(
            _mouseLook.x + mouseDelta.x, 
            Mathf.Clamp(_mouseLook.y + mouseDelta.y, -90f, 90f)
        );

        // Pitch tilts only the camera, negated so moving the mouse up looks up; yaw turns the
        // whole body.
        _cameraObject.transform.localRotation = Quaternion.AngleAxis(-_mouseLook.y, Vector3.right);
        transform.localRotation = Quaternion.AngleAxis(_mouseLook.x, transform.up);
    }

    void HandleJumpInput() {
        if(Input.GetButtonDown("Jump") && IsGrounded()) {
            _rb.AddForce(Vector3.up * _jumpForce);
        }
    }

    void HandleFireInput() {
        if(_isAnimationLocked) return;

        if(Input.GetButtonDown("Fire1")) {

            // The lock lasts about 0.71 seconds, while the hit itself is checked 0.25 seconds into
            // the swing.
            if(_activeWeapon.isMelee == true) {
                _animator.SetTrigger("Melee");
                StartCoroutine(LockAnimationRoutine(0f, 0.7083333f));
                StartCoroutine(MeleeAttackWindupAndSwing());

            } else {
                // The equipped slot's count gates the throw, and each throw uses one.
                int ammo = _equippedSlotNumber == 1 ? _ammo1 : _ammo2;
                if(ammo > 0 && GetActiveAmmoPrefab() != null) {
                    RangedAttack();
                    SetAmmoType(GetActiveAmmoPrefab(), ammo - 1);
                }
            }

        }
    }

    IEnumerator MeleeAttackWindupAndSwing() {
        yield return new WaitForSeconds(0.25f);
        MeleeAttack();
    }

    void MeleeAttack() {
        
        // Viewport (0.5, 0.5) is the screen centre, so the swing hits what the crosshair points
        // at, up to the weapon's meleeDistance.
        Ray ray = _camera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0.0f));
        Debug.DrawRay(ray.origin, ray.direction, Color.red, 1f);

        RaycastHit hit;
        if(Physics.Raycast(ray, out hit, _activeWeapon.meleeDistance)) {
            if(hit.collider.gameObject.tag == "Enemy") {
                Debug.Log("Hit an enemy");
                hit.collider.gameObject.GetComponent<Enemy>().TakeDamage(_activeWeapon.meleeDamage);
                // Knocks the enemy away along the player's facing.
                hit.collider.gameObject.GetComponent<Rigidbody>().velocity = transform.forward * 20f;
            }
        }
        
        AudioSource.PlayClipAtPoint(_whooshClip, transform.position, 0.5f);
    }



    void RangedAttack() {
        // Falls back to the hand when no spawn point is set.
        GameObject spawnPoint = _projectileSpawnPoint ?? _handAttachPoint;

        GameObject projectile = Instantiate(GetActiveAmmoPrefab(), spawnPoint.transform.position, Quaternion.identity);
        Rigidbody projectileRb = projectile.GetComponent<Rigidbody>();

        Ray ray = _camera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0.0f));
        RaycastHit hit;
        Vector3 targetPoint;
        if(Physics.Raycast(ray, out hit)) {
            targetPoint = hit.point;
        } else {
            // With nothing hit, aims at a point 50 units along the centre ray so the shot still
            // heads where the crosshair points.
            targetPoint = ray.GetPoint(50f);
        }

        // Aiming from the spawn point to the target point, rather than along the camera ray,
        // corrects for the offset between weapon and camera.
        Vector3 launchDirection = (targetPoint - spawnPoint.transform.position).normalized;

        projectileRb.AddForce(launchDirection * _slingshotForce);
        // Matching the camera's rotation gives the projectile a forward direction, which
        // Projectile uses for knockback.
        projectile.transform.rotation = _cameraObject.transform.rotation;
        AudioSource.PlayClipAtPoint(_whooshClip, transform.position, 0.5f);
    }

    void HandleChangeWeaponInput() {

        if(_isAnimationLocked) return;

        if(Input.GetButtonDown("Change1") && _equippedSlotNumber != 1) {
            StartCoroutine(ChangeWeaponAnimationRoutine(1));

        } else if (Input.GetButtonDown("Change2") && _equippedSlotNumber != 2){
            StartCoroutine(ChangeWeaponAnimationRoutine(2));
        }
    }

    IEnumerator ChangeWeaponAnimationRoutine(int slot) {
        // The new weapon appears 0.5 seconds into the one-second lock, midway through the reload
        // animation.
        _animator.SetTrigger("Reload");
        StartCoroutine(LockAnimationRoutine(0f, 1f));
        yield return new WaitForSeconds(0.5f);
        EquipWeapon(slot);
    }

    IEnumerator LockAnimationRoutine(float delay, float duration) {
        yield return new WaitForSeconds(delay);
        _isAnimationLocked = true;
        yield return new WaitForSeconds(duration);
        _isAnimationLocked = false;
    }

    void EquipWeapon(int slot) {

        // Only one weapon instance exists in the hand at a time.
        if(_weaponInstance != null) {
            Destroy(_weaponInstance);
        }

        _equippedSlotNumber = slot;
        GameObject weaponPrefab = null;
        
        if(slot == 1) {
            weaponPrefab = _slot1Prefab;
        } else if(slot == 2) {
            weaponPrefab = _slot2Prefab;
        }

        if(weaponPrefab == null) {
            Debug.LogError("No prefab for slot " + slot);
            return;
        }

        _weaponInstance = Instantiate(weaponPrefab, _handAttachPoint.transform);
        _activeWeapon = _weaponInstance.GetComponent<Weapon>();
        if(!_activeWeapon.isMelee) {
            _projectileSpawnPoint = _weaponInstance.GetComponent<Weapon>().GetProjectileSpawnPoint();
        } else {
            _projectileSpawnPoint = null;
        }

    }

    void SwapWeaponPrefabAndEquip(int slot, GameObject prefab) {
        if(slot == 1) {
            _slot1Prefab = prefab;
        } else {
            _slot2Prefab = prefab;
        }

        // The pickup path passes the current slot, so this reruns the change animation to replace
        // the weapon in hand.
        StartCoroutine(ChangeWeaponAnimationRoutine(slot));

    }

    bool IsGrounded() {
        return Physics.CheckCapsule(_collider.bounds.center, new Vector3(_collider.bounds.center.x, _collider.bounds.min.y - 0.1f, _collider.bounds.center.z), 0.18f, LayerMask.GetMask("Terrain"));
    }


    GameObject GetActiveAmmoPrefab() {
        if(_equippedSlotNumber == 1){
            return _ammo1Prefab;
        } else {
            return _ammo2Prefab;
        }
    }

    /// <summary>
    /// Writes the prefab and count of whichever slot is equipped; firing passes the same prefab
    /// with one less ammo.
    /// </summary>
    void SetAmmoType(GameObject prefab, int ammo) {
        if(_equippedSlotNumber == 1){
            _ammo1Prefab = prefab;
            _ammo1 = ammo;
        } else {
            _ammo2Prefab = prefab;
            _ammo2 = ammo;
        }
    }

    void OnTriggerEnter(Collider other) {
        if(other.tag == "Enemy" && !_dead) {
            Die();
        } else if (other.tag == "Pickup") {
            Pickup pickup = other.gameObject.GetComponent<Pickup>();
            if(pickup.pickupType == PickupType.Weapon) {
                SwapWeaponPrefabAndEquip(_equippedSlotNumber, pickup.pickupPrefab);
                Destroy(pickup.gameObject);
            } else {
                // An ammo pickup sets the equipped slot's projectile type and refills its count to
                // 100.
                SetAmmoType(pickup.pickupPrefab, 100);
                Destroy(pickup.gameObject);
            }
        }
    }

    void Die() {
        Debug.Log("dead");
        _dead = true;
        // Replaces the rotation with a 90-degree tilt so the body lies down.
        transform.localRotation = Quaternion.AngleAxis(-90, transform.right);
        _rb.constraints = RigidbodyConstraints.FreezeAll;
        _gameManager.GameOver();
    }
}
