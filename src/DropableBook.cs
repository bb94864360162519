/*
 * A falling book hazard. It hangs motionless with its damage trigger off until prepareTime runs
 * out, then falls with damage on. On reaching the collider named Bottom it lands: damage is
 * disabled, a floor impact spawns, the collider is reshaped and it is destroyed after 4 s.
 */
using UnityEngine;

public class DropableBook : MonoBehaviour {

    public float prepareTime;
    public Animator animator;
    public GameObject impactFloor;
    public Collider2D damageTrigger;

    private float destroyTime = 4;
    private bool dropStarted;

    // Use this for initialization
    void Start () {
        damageTrigger.enabled = false;
        GetComponent<Rigidbody2D>().gravityScale = 0;
    }
	
	// Update is called once per frame
	void Update () {
	    prepareTime-= Time.deltaTime;
        // Once the timer has run out, StartDrop is called a single time.
        if (!dropStarted && prepareTime <= 0)
        {
            StartDrop();
        }

        // A book that misses the floor and falls below y=-10 is removed.
        if (GetComponent<Collider2D>().enabled)
        {
            if (transform.position.y < -10)
                Destroy(gameObject);
        }
    }

    void StartDrop()
    {
        dropStarted = true;
        damageTrigger.enabled = true;
        GetComponent<Rigidbody2D>().gravityScale = 1;

        animator.enabled = true;
    }

    void OnCollisionEnter2D(Collision2D collision2D)
    {
        if (collision2D.collider.name == "Bottom")
        {
            SoundManager.Play3dSound(gameObject, "Sounds/SFX/album_book_drop", true, true, 1f, false, true, 60f);
            animator.SetBool("grounded", true);

            // Destruction is scheduled first and the rest of the landing runs during those 4 s.
            Destroy(gameObject, destroyTime);
            
            GetComponentInChildren<DamageTrigger>().GetComponent<Collider2D>().enabled = false;

            Instantiate(impactFloor, transform.position, Quaternion.identity);

            // The book's collider must be a BoxCollider2D; its width and height are swapped, so 1
            // by 3 becomes 3 by 1.
            BoxCollider2D thisCollider = (BoxCollider2D)GetComponent<Collider2D>();
            thisCollider.size = new Vector2(thisCollider.size.y, thisCollider.size.x);

            GetComponentInChildren<ParticleSystem>().Play();
        }
    }
}
