/*
 * A flame emitter that, while active, shoots a stream of short-lived damage triggers along its
 * facing. Play and Reset switch it together with its child particles. Switching it on restarts a
 * 0.5 s wind-up, after which one trigger is emitted every delayTime seconds. InfernoBlock turns it
 * on and off and copies in its damage rate.
 */
using UnityEngine;

public class fireSpray : MonoBehaviour
{
    public int teamId;
    private float delayTimer;
    private ParticleSystem particleSystem;
    public float damage;
    public float speed;
    public float damageRate = 1;
    public GameObject fireColliderfPref;
    public int direction = 1;
    public float delayTime = 0.01f;
    bool _isActive = true;
    public float distance = 10;
    float angleOffset = 360;
    float prepareTime = .5f;
    float prepareTimer;

    /// <summary>
    /// The setter restarts the wind-up every time the spray is switched on, so each Play waits
    /// prepareTime again.
    /// </summary>
    private bool isActive
    {
        get { return _isActive; }
        set
        {
            _isActive = value;
            if (_isActive)
            {
                prepareTimer = prepareTime;
            }
        }
    }

    void Start()
    {
        particleSystem = GetComponentInChildren<ParticleSystem>();
        prepareTimer = prepareTime;
    }
    void UpdateMovement()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (isActive)
        {
            if (prepareTimer > 0)
            {
                prepareTimer -= Time.deltaTime;
            }
            if (prepareTimer <= 0)
            {
                if (delayTimer > 0)
                {
                    delayTimer -= Time.deltaTime;
                }
                // At most one trigger is made per frame, so with delayTime 0.01 the real rate is
                // limited by the frame rate.
                if (delayTimer <= 0)
                {
                    delayTimer = delayTime;
                    // The angle passed is 360 minus the z rotation, so InitBullet's negated sine
                    // gives a velocity of (cos z, sin z), along the spray's own facing.
                    InitBullet(transform.position, angleOffset - transform.rotation.eulerAngles.z);
                }
            }
        }
    }

    public void Play()
    {
        if (particleSystem != null)
        {
            particleSystem.Play(true);
        }
        isActive = true;
    }
    public void Reset()
    {
        isActive = false;
        if (particleSystem != null)
        {
            particleSystem.Stop();
        }
    }

    GameObject InitBullet(Vector3 pos, float angle)
    {
        GameObject bullet = (GameObject)GameObject.Instantiate(fireColliderfPref);
        bullet.transform.parent = GameManager.instance.bulletsGroup;
        DamageTrigger tDamageTrigger = bullet.GetComponent<DamageTrigger>();
        tDamageTrigger.transform.position = pos;
        tDamageTrigger.teamId = teamId;
        tDamageTrigger.transform.parent = GameManager.instance.bulletsGroup;

        // damageRate is applied to each trigger as it is made, so a new rate affects the triggers
        // that follow.
        tDamageTrigger.damage = damage * damageRate;

        float dy = -Mathf.Sin(Mathf.Deg2Rad * angle);

        float dx = Mathf.Cos(Mathf.Deg2Rad * angle) * direction;
        Vector3 rot = tDamageTrigger.transform.localRotation.eulerAngles;
        // With direction 1 this equals the spray's z rotation minus 360. With -1 the trigger is
        // turned a further 180 degrees to face the mirrored velocity.
        rot.z = -angle * direction;
        if (direction < 0)
        {
            rot.z += 180;
        }
        tDamageTrigger.transform.localRotation = Quaternion.Euler(rot);


        Vector3 velo = (new Vector3(dx, dy, 0).normalized) * speed;


        bullet.GetComponent<Rigidbody2D>().velocity = velo;
        // A lifetime of distance / speed makes each trigger travel about distance units; 10 at
        // speed 20 lives 0.5 s.
        Destroy(bullet, distance / speed);
		return bullet;
    }
}
