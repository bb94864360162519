/*
 * A thrown bomb that explodes on touching a collider named Bottom. On explosion it stops, loses
 * gravity and removes itself after one second. It also spawns a fire with a looping burn sound at
 * the room's horizontal centre, which is destroyed after activeFireTime seconds.
 */
using UnityEngine;

public class InfernoBomb : MonoBehaviour
{
    public GameObject explosionPref;
    public GameObject firePref;
    bool exploded;

    public float activeFireTime = 5;
    public float liveTime = 5;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (exploded)
        {
            return;
        }
    }
    void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.name == "Bottom")
        {
            Explosion();
        }
    }
    void Explosion()
    {
        exploded = true;
        InitFire();
        Destroy(gameObject, 1);
        GetComponent<Rigidbody2D>().velocity = Vector3.zero;
        GetComponent<Rigidbody2D>().gravityScale = 0;
    }
    void InitFire()
    {
        GameObject fire = gameObject.InstantiatePrefab(firePref, true, true);
        fire.transform.parent = GameManager.instance.bulletsGroup;
        // The fire is placed at half the room width in world units (width times Map.blockSize) at
        // y 0, not where the bomb landed.
        fire.transform.position = new Vector3(Room.instance.roomData.width / 2f * Map.blockSize, 0, 0);
		SoundManager.Play3dSound(fire, "Sounds/SFX/tower_burn_loop", true, true, 1, true, false, 60, false);
        Destroy(fire, activeFireTime);
    }
}
