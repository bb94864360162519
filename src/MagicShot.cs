/*
 * A turret that fires aimed bullets at a Character-layer target in the band range[0] to range[1],
 * measured from gunPos. Each frame Update drops a target outside the band, searches for another
 * and drains the cooldown by TheTower.cooldownReduction. Once the cooldown is below zero, it
 * triggers the shoot animation once and fires after a 0.5 s wind-up. The gun itself is not
 * rotated; only the bullet's direction follows the target, and its side comes from the sign of dx.
 */
using UnityEngine;

public class MagicShot : MonoBehaviour
{
    public TheTowerController theTowerController;
    public BlockController blockController;

    public int teamId = 1;
    /// <summary>
    /// Starting at 2 makes the first shot wait at least two seconds of scaled time.
    /// </summary>
    private float nextFire = 2f;

    public GameObject bulletPref;
    public Transform bulletSpawnPos;

    public Transform gunPos;
    public float[] waitTime;
    public float damage;
    public float shotAngle;
    public float[] range;
    public float speed;

    public Transform target;

    //fire
    private float realShotAngle;
    private float prepareTime = 0.5f;
    private float dx;
    private float dy;
    bool isShooted;
    //shoot
    bool isShootable = true;
    bool isActive = true;

    public Animator anim;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (isActive)
        {
            if (target != null)
            {
                float targetDistance = Vector3.Distance(gunPos.position, target.position);
                // Both bounds are exclusive, so a target exactly at range[0] or range[1] is
                // dropped.
                if (targetDistance <= range[0] || targetDistance >= range[1])
                {
                    target = null;
                }
            }
            if (target == null)
            {
                FindTarget();
            }
            {
                nextFire -= Time.deltaTime / TheTower.cooldownReduction;
            }
            if (target != null)
            {
                dx = target.transform.position.x - gunPos.transform.position.x;
                dy = target.transform.position.y - gunPos.transform.position.y;
                realShotAngle = Mathf.Atan(dy / dx);
                // shotAngle is added without a side sign, as if shooting right; InitBullet mirrors
                // the velocity for a target on the left.
                realShotAngle = shotAngle + Mathf.Rad2Deg * realShotAngle;
                if (isShootable && nextFire < 0 && range[0] < Vector3.Distance(gunPos.position, target.position) && Vector3.Distance(gunPos.position, target.position) < range[1])
                {
                    // isShooted keeps the animation trigger from firing again on every frame of
                    // the wind-up.
                    if (!isShooted)
                    {
                        anim.SetTrigger("Shoot");
                        isShooted = true;
                    }
                    // The wind-up counts down only while all fire conditions hold. If they lapse,
                    // the partly spent prepareTime carries over to the next attempt.
                    prepareTime -= Time.deltaTime;
                    if (prepareTime < 0)
                    {
                        InitBullet(bulletSpawnPos.position);
                        nextFire = UnityEngine.Random.Range(waitTime[0], waitTime[1]);
                        prepareTime = 0.5f;
                        isShooted = false;
                    }


                }
            }
        }
    }
    Bullet InitBullet(Vector3 pos)
    {
        GameObject obj = (GameObject)GameObject.Instantiate(bulletPref);
        Bullet bullet = obj.GetComponent<Bullet>();
        bullet.transform.parent = GameManager.instance.bulletsGroup;
        bullet.transform.position = pos;
        bullet.teamId = teamId;
        if (bullet.speed == 0)
        {
            bullet.speed = 10;
        }
        bullet.damage = damage;
        bullet.transform.localRotation = gunPos.transform.localRotation;
        Vector3 v = new Vector3(1, Mathf.Tan(Mathf.Deg2Rad * realShotAngle), 0);
        v = v.normalized;
        // Multiplying by |dx|/dx mirrors the vector to the target's side. With shotAngle 15 and a
        // target up-left at 30 degrees, the angle is -30 + 15 = -15. The vector (0.97, -0.26) then
        // flips to (-0.97, 0.26), which points up and to the left.
        bullet.SetVelocity(v * speed * Mathf.Abs(dx) / dx);
        return bullet;
    }
    public void FindTarget()
    {
        int mask = 1 << LayerMask.NameToLayer("Character");

        Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position, range[1], mask);

        foreach (Collider2D c in colliders)
        {
            // Distance is measured from gunPos while the overlap circle is centred on this
            // transform. Only colliders inside the band qualify, and the last one wins.
            float colliderDistance = Vector3.Distance(gunPos.position, c.transform.position);
            if (range[0] < colliderDistance && colliderDistance < range[1])
            {
                target = c.gameObject.transform;
            }
        }
    }
    public void setTarget(GameObject targetObj)
    {
        target = targetObj.transform;
    }
}
