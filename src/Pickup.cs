/*
 * Shows a floating, spinning copy of the pickup prefab on its attach point. PickupSpawner sets
 * pickupPrefab and pickupType right after instantiating this object, before Start builds the copy.
 */
using UnityEngine;

public class Pickup : MonoBehaviour
{
    [SerializeField]
    private GameObject _attachPoint;
    [SerializeField]
    public GameObject pickupPrefab;
    [SerializeField]
    public PickupType pickupType = PickupType.Weapon;

    private Vector3 _initPos;

    // Start is called before the first frame update
    void Start()
    {

        _initPos = _attachPoint.transform.position;

        GameObject instance = Instantiate(pickupPrefab,_attachPoint.transform);
        // Removed so the display copy neither falls nor collides.
        Destroy(instance.GetComponent<Rigidbody>());
        Destroy(instance.GetComponent<Collider>());

        if(pickupType == PickupType.Ammo) {
            _attachPoint.transform.localScale *= 4f;
            // Stops the projectile's lifetime routine from destroying the display copy.
            instance.GetComponent<Projectile>().keepAlive = true;
        }
        
    }

    // Update is called once per frame
    void Update()
    {
        _attachPoint.transform.Rotate(Vector3.up, 2f, Space.World);
        // Bobs 0.25 units above and below the starting height.
        _attachPoint.transform.position = new Vector3(
            transform.position.x,
            _initPos.y + Mathf.Sin(Time.timeSinceLevelLoad) * 0.25f,
            transform.position.z
        );
    }
}
