/*
 * Once disableTime has run out, the bomb settles when it hits a platform or room bound, or when it
 * stops falling. Settling makes its collider a trigger, enables the radius trigger and removes the
 * rigidbody. ActiveBomb arms a countdown that ends in Explode, and touching a character, a
 * collider named like the bomb's damage trigger clone, or a DamageTrigger of another team explodes
 * it at once. Explode spawns a damage trigger carrying damage and teamId for 0.1 seconds, plus an
 * effect with a sound. An unarmed bomb is destroyed when liveTime runs out.
 */
using UnityEngine;

public class SpiritBomb : MonoBehaviour {
    public GameObject normalSprite;
    public GameObject activedSprite;
    public int teamId;
    public float damage;
    public GameObject explodePref;
    public float liveTime = 25f;
    public GameObject damageTriggerPref;
    public bool actived;
    public float prepareExplodeTime;
    private bool isGrounded;
    public float disableTime = 2f;
    public GameObject radiusTrigger;
    private bool exploded;

    void Start() {
    }

    void Update() {
        disableTime -= Time.deltaTime;
        if (actived) {
            prepareExplodeTime -= Time.deltaTime;
            if (prepareExplodeTime < 0) {
                Explode();
            }
        } else {
            if (disableTime < 0) {
                if (!isGrounded) {
                    // After disableTime, a vertical velocity of exactly zero counts as landing
                    // even without a platform or bound collision.
                    if (GetComponent<Rigidbody2D>().velocity.y == 0) {
                        SetGround();
                    }
                }
            }

            liveTime -= Time.deltaTime;
            if (liveTime < 0) {
                Destroy(gameObject);
            }
        }
    }

    public void ActiveBomb(float liveTime) {
        // Repeat arming is ignored, so the first fuse stands; the parameter shadows the liveTime
        // field and only sets prepareExplodeTime.
        if (actived) {
            return;
        }
        actived = true;
        prepareExplodeTime = liveTime;
        activedSprite.SetActive(true);
    }

    void Explode() {
        // Destroy only takes effect at the end of the frame, so this flag stops a second blast
        // when several triggers or the timer fire in the same frame.
        if (exploded) {
            return;
        }
        exploded = true;
        GameObject obj = Instantiate(damageTriggerPref) as GameObject;
        obj.transform.position = transform.position;
        DamageTrigger dTrigger = obj.GetComponent<DamageTrigger>();
        dTrigger.damage = damage;
        dTrigger.teamId = teamId;
        Destroy(obj, .1f);
        Destroy(gameObject);

        GameObject ePref = Instantiate(explodePref) as GameObject;
        ePref.transform.position = transform.position;
        Destroy(ePref, 1);

        SoundManager.Play3dSound(ePref,SoundManager.instance.EXPLOSION_SOUNDS);
    }

    void OnCollisionEnter2D(Collision2D collision2D) {
        if (disableTime <= 0) {
            if (collision2D.gameObject.layer == LayerMask.NameToLayer("Flatform") ||
                collision2D.gameObject.layer == LayerMask.NameToLayer("RoomBounder")) {
                SetGround();
            }
        }

        if (collision2D.gameObject.layer == LayerMask.NameToLayer("Character")) {
            Explode();
        }
    }

    void SetGround() {
        SoundManager.Play3dSound(gameObject,"Sounds/SFX/impact");
        isGrounded = true;
        GetComponent<Collider2D>().isTrigger = true;
        radiusTrigger.gameObject.SetActive(true);
        Destroy(GetComponent<Rigidbody2D>());
    }

    void OnTriggerEnter2D(Collider2D collider) {
        // Any collider with this clone name explodes the bomb, whatever its team.
        if (collider.name == "SpiritBombDamageTrigger(Clone)") {
            Explode();
            return;
        }
        DamageTrigger dTrigger = collider.GetComponent<DamageTrigger>();
        if (dTrigger != null) {
            if (dTrigger.teamId != teamId) {
                Explode();
                return;
            }
        }
    }
}
