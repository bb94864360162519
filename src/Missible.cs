/*
 * Missile that flies straight up for four seconds, then jumps sideways to the target's x plus
 * margin and dives at 1.5 times its speed, facing its velocity throughout. It explodes on touching
 * a "Flatform" or "RoomBounder" collider not named "Top", a DamageTrigger of another team, or a
 * hit box of another team's unit. The explosion is a separate object that carries the missile's
 * damage and team for 0.1 s.
 */
using UnityEngine;

public class Missible : MonoBehaviour
{
    public GameObject explodePref;
    public GameObject target;
    private Vector3 targetPos;
    public float margin;
    public int teamId = 1;
    public float damage;
    public string[] fireSounds;
    private float speed = 20f;
    private float prepareTime = 4f;
    private bool exploded;

	// Use this for initialization
	void Start ()
    {
        if (fireSounds.Length > 0)
        {
            SoundManager.Play3dSound(gameObject, fireSounds, true, true, 1f, false, true, 60f, false);
        }

        // Launches straight up at 20 units per second.
        GetComponent<Rigidbody2D>().velocity = Vector2.up * speed;

        Vector3 rotation = transform.localRotation.eulerAngles;
        Vector3 vel = transform.position + new Vector3(GetComponent<Rigidbody2D>().velocity.x, GetComponent<Rigidbody2D>().velocity.y, 0f);
        // The z rotation is the velocity heading in degrees: 90 while climbing, -90 while diving.
        rotation.z = Mathf.Atan2(GetComponent<Rigidbody2D>().velocity.y, GetComponent<Rigidbody2D>().velocity.x) * Mathf.Rad2Deg;
        transform.localRotation = Quaternion.Euler(rotation);

        if (target != null)
        {
            // Stores the position now so the dive still has an aim point if the target is gone
            // when the climb ends.
            targetPos = target.transform.position;
        }
    }

    void FixedUpdate()
    {
    }
	
	// Update is called once per frame
	void Update ()
    {
        // Without a Rigidbody2D, or while its velocity is zero, the missile does nothing.
        if (GetComponent<Rigidbody2D>() == null || GetComponent<Rigidbody2D>().velocity == Vector2.zero)
            return;

        if (prepareTime > 0f)
        {
            prepareTime -= Time.deltaTime;
            // After 4 s the position is refreshed if the target still exists. The missile moves to
            // targetPos.x plus margin at its current height and dives at 30 units per second.
            if (prepareTime <= 0f)
            {
                if (target != null)
                {
                    targetPos = target.transform.position;
                }
                Vector3 pos = transform.position;
                pos.x = (targetPos + Vector3.right * margin * 1f).x;
                transform.position = pos;
                GetComponent<Rigidbody2D>().velocity = -Vector2.up * speed * 1.5f;
            }
        }

        Vector3 rotation = transform.localRotation.eulerAngles;
        Vector3 vel = transform.position + new Vector3(GetComponent<Rigidbody2D>().velocity.x, GetComponent<Rigidbody2D>().velocity.y, 0f);
        rotation.z = Mathf.Atan2(GetComponent<Rigidbody2D>().velocity.y, GetComponent<Rigidbody2D>().velocity.x) * Mathf.Rad2Deg;
        transform.localRotation = Quaternion.Euler(rotation);
    }

    private void Explode()
    {
        // Ensures that several trigger contacts produce only one explosion.
        if (exploded)
        {
            return;
        }
        exploded = true;
        Destroy(gameObject);

        GameObject exp = Instantiate(explodePref);
        exp.transform.position = transform.position;
        DamageTrigger expTrigger = exp.GetComponent<DamageTrigger>();
        expTrigger.damage = damage;
        expTrigger.teamId = teamId;
        // The explosion deals damage for only 0.1 s, and its object is removed after 1 s.
        expTrigger.liveTime = 0.1f;
        SoundManager.Play3dSound(exp, SoundManager.instance.EXPLOSION_SOUNDS, true, true, 1f, false, true, 60f, false);

        Destroy(exp, 1f);
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.gameObject.layer == LayerMask.NameToLayer("Flatform")
            || collider.gameObject.layer == LayerMask.NameToLayer("RoomBounder"))
        {
            // Colliders named "Top" on these layers are ignored, so they do not end the climb.
            if (collider.name != "Top")
            {
                // Explode
                Explode();
                return;
            }
        }

        DamageTrigger dt = collider.GetComponent<DamageTrigger>();
        // Damage triggers from another team set the missile off.
        if (dt != null && dt.teamId != teamId)
        {
            Explode();
            return;
        }

        HitBox hitbox = collider.gameObject.GetComponent<HitBox>();
        // Hit boxes belonging to another team's unit set the missile off.
        if (hitbox != null && hitbox.lifeUnit && hitbox.lifeUnit.teamId != teamId)
        {
            Explode();
        }
    }
}
