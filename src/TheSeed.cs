/*
 * Holds a seed in place, with its collider off and no gravity, until prepareTime runs out. It then
 * plays a drop sound, turns the collider and gravity on and starts the fall animation. While
 * falling, touching the character pushes the seed sideways, away from it. Touching the bottom
 * spawns an impact at ground level and stops further hits, and the seed is removed 4 seconds
 * later. A seed that falls below y = -10 is also removed.
 */
using UnityEngine;

public class TheSeed : MonoBehaviour
{
    public float prepareTime;
    private float destroyTime = 4f;
    private Animator seedAnim;
    public GameObject impact;

    string[] dropSounds = { "Sounds/SFX/tree_drop_01", "Sounds/SFX/tree_drop_02", "Sounds/SFX/tree_drop_03" };
    void Start()
    {
        seedAnim = transform.FindChild("Animation").GetComponent<Animator>();
        GetComponent<Collider2D>().enabled = false;
        GetComponent<Collider2D>().isTrigger = true;
        GetComponent<Rigidbody2D>().gravityScale = 0f;
    }

    void Update()
    {
        if (prepareTime > 0)
        {
            prepareTime -= Time.deltaTime;
            // The drop starts on the frame the timer crosses zero; a prepareTime of zero or less
            // at start never reaches this.
            if (prepareTime <= 0)
            {
                StartDrop();
            }
        }
        // This is checked only while the collider is on, meaning during the fall; after landing,
        // the delayed Destroy removes the seed.
        if (GetComponent<Collider2D>().enabled)
        {
            if (transform.position.y < -10f)
            {
                Destroy(gameObject);
            }
        }
    }

    private void StartDrop()
    {
        SoundManager.Play3dSound(gameObject, dropSounds, true, true, 1, false, true, 100, false);
        GetComponent<Collider2D>().enabled = true;
        GetComponent<Rigidbody2D>().gravityScale = 1f;
        seedAnim.SetTrigger("startFall");
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.name == "Character")
        {
            float dir = transform.position.x - Character.instance.transform.position.x;
            // Mathf.Abs(dir) / dir is the sign of dir. For example, with the seed at x = 3 and the
            // character at x = 1, dir = 2 and the seed gains 5 to 10 units of rightward speed.
            GetComponent<Rigidbody2D>().velocity += Vector2.right * Random.Range(5f, 10f) * Mathf.Abs(dir) / dir;
        }

        if (collider.name == "Bottom")
        {
            // The impact keeps the seed's x and z but is placed at y = 0.
            GameObject impactObject = (GameObject)Instantiate(impact, new Vector3(transform.position.x, 0f, transform.position.z), Quaternion.identity);

            seedAnim.enabled = false;
            // A seed that lands with no horizontal speed is given a random one between -5 and 5.
            if (GetComponent<Rigidbody2D>().velocity.x == 0)
            {
                GetComponent<Rigidbody2D>().velocity += Vector2.right * Random.Range(-5f, 5f);
            }

            GetComponent<DamageTrigger>().GetComponent<Collider2D>().enabled = false;
            GetComponent<Collider2D>().enabled = false;
            GetComponent<Collider2D>().isTrigger = false;

            SoundManager.Play3dSound(gameObject, "Sounds/SFX/monster_tumble", true, true, 1, false, true, 100, false);
            Destroy(gameObject, destroyTime);
        }
    }
}
