/*
 * Times a slash attack in two phases. After a combined start delay it activates the damage
 * trigger, keeps it live for a fixed span, then destroys the whole slash object. A separate tumble
 * trigger, if assigned, plays a camera shake, an impact particle and a sound on its first contact
 * and ignores later contacts.
 */
using UnityEngine;

public class AttackSlash : MonoBehaviour
{
    public IndirectEventDispatcher tumbleTrigger;
    float time;
    public static float totalEnableDamageDelay = 0.06f; // The delay for playing slashing animation
    public float enableDamageDelay = 0.1f;
    float damageLiveTime = 0.3f;
    public DamageTrigger damageTrigger;
    public GameObject particle_Tumble;
    public bool isTumblePlayed = false;

    // Use this for initialization
    void Start()
    {
        // Example: 0.1 + 0.06 gives 0.16 seconds before damage turns on. The static part of the
        // delay is shared by every slash instance.
        time = enableDamageDelay + totalEnableDamageDelay;

        if (tumbleTrigger != null)
        {
            tumbleTrigger.onTriggerEnter += OnTriggerEnter_tumble;
        }
    }

    // Update is called once per frame
    void Update()
    {
        time -= Time.deltaTime;
        if (time <= 0)
        {
            // The damage trigger's active state doubles as the phase flag: inactive means the
            // start delay just ended, active means the live time just ended.
            if (!damageTrigger.gameObject.activeSelf)
            {
                damageTrigger.gameObject.SetActive(true);
                time = damageLiveTime;
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }

    void OnTriggerEnter_tumble(Collider2D col)
    {
        // Repeated contacts with the tumble trigger produce only one effect per slash.
        if (isTumblePlayed)
        {
            return;
        }

        isTumblePlayed = true;
        CameraController.instance.Shake(0.3f,0.4f,1);

        particle_Tumble = Instantiate(Prefabs.instance.particle_Tumble_Impact) as GameObject;
        particle_Tumble.transform.parent = GameManager.instance.bulletsGroup;

        particle_Tumble.SetSortingOrder(GUIManager.SORTING_ORDER_BULLET);
        particle_Tumble.transform.position = tumbleTrigger.transform.position;
        particle_Tumble.SetActive(true);
        particle_Tumble.GetComponent<ParticleSystem>().Play();

        SoundManager.Play3dSound(particle_Tumble.gameObject, "Sounds/SFX/monster_tumble");
    }

    void OnDestroy()
    {
    }
}
