/*
 * A turret gun that, while active, picks a target on the Character layer, turns the gun toward it
 * and fires bullets on a random cooldown. It fires only when the target lies between range[0] and
 * range[1]. Update does all of this each frame: target search, a cooldown scaled by
 * TheTower.cooldownReduction, the aim angle, the flip and the shot. InitBullet reuses the
 * realShotAngle computed earlier in the same frame. OnEnable and OnDisable show and hide the gun
 * along with this component's GameObject.
 */
using UnityEngine;

public class CastleShot : DamageScaler
{
    public TheTowerController theTowerController;
    public BlockController blockController;

    public int teamId = 1;
    private float nextFire;

    public GameObject bulletPref;
    public Transform bulletSpawnPos;

    public Transform gunPos;
    public float[] waitTime;
    public float damage;
    public float shotAngle;
    public float[] range;
    public float speed;

    public Transform target;

    private float realShotAngle;

    private float dx;
    private float dy;

    //shoot
    private bool isShootable = true;

    public Animator anim;
    public string[] fireSounds;
    // Use this for initialization
    void Start()
    {
        // damage is scaled by DamageScaler's damageRate only here, so damageRate changes made
        // after Start are not picked up.
        damage *= damageRate;
    }
    void OnEnable()
    {
        gunPos.gameObject.SetActive(true);
    }
    void OnDisable()
    {
        gunPos.gameObject.SetActive(false);
    }
    // Update is called once per frame
    void Update()
    {
        if (isActive)
        {
            if (target == null)
            {
                FindTarget();
            }
            {
                // When the shared factor is below 1, the timer drains faster; at 0.5, one second
                // of frame time counts as two seconds of cooldown.
                nextFire -= Time.deltaTime / TheTower.cooldownReduction;
            }
            if (target != null)
            {
                dx = target.transform.position.x - gunPos.transform.position.x;
                dy = target.transform.position.y - gunPos.transform.position.y;
                // Atan of dy/dx gives an angle between -90 and 90 degrees on either side; the next
                // line uses the sign of dx to tell left from right.
                realShotAngle = Mathf.Atan(dy / dx);
                // shotAngle is added as a lift whose sign follows the side. With shotAngle 15 and
                // a target up-right at 30 degrees the result is 45. With a target up-left at the
                // same slope, atan gives -30 and the sum is -45.
                realShotAngle = Mathf.Abs(dx) / dx * shotAngle + Mathf.Rad2Deg * realShotAngle;
                Flip();

                // Multiplying by the side sign turns the angle into elevation on that side. The
                // gun aims and may fire only above -10 degrees, so targets well below it are not
                // shot at.
                if (realShotAngle * dx / Mathf.Abs(dx) > -10)
                {
                    isShootable = true;
                    // A Slerp factor of deltaTime * 2 eases the gun toward the angle over several
                    // frames instead of snapping to it.
                    gunPos.localRotation = Quaternion.Slerp(gunPos.localRotation, Quaternion.Euler(0, 0, realShotAngle), Time.deltaTime * 2f);

                }
                else
                {
                    isShootable = false;
                }
                // The spawn point object is shown again within half a second of the next shot;
                // InitBullet hides it on every shot.
                if (nextFire < 0.5)
                {
                    bulletSpawnPos.gameObject.SetActive(true);
                }
                if (isShootable && nextFire < 0 && range[0] < Vector3.Distance(gunPos.position, target.position) && Vector3.Distance(gunPos.position, target.position) < range[1])
                {
                    InitBullet(bulletSpawnPos.position);
                    // The next wait is a random float between waitTime[0] and waitTime[1].
                    nextFire = UnityEngine.Random.Range(waitTime[0], waitTime[1]);
                }
            }
        }
    }
    Bullet InitBullet(Vector3 pos)
    {
        if (fireSounds.Length > 0)
        {
            SoundManager.Play3dSound(this.gameObject, fireSounds, true, true, 1, false, true, 60, false);
        }
        anim.SetTrigger("Shoot");
        bulletSpawnPos.gameObject.SetActive(false);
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
        // The direction has x 1 and y equal to the tangent of the aim angle, then is normalised,
        // so 45 degrees gives (0.707, 0.707). The velocity is also multiplied by the gun's y
        // scale, which Flip sets.
        Vector3 v = new Vector3(1, Mathf.Tan(Mathf.Deg2Rad * realShotAngle), 0);
        v = v.normalized;
        bullet.SetVelocity(v * speed * gunPos.transform.localScale.y);
        return bullet;
    }
    public void FindTarget()
    {
        int mask = 1 << LayerMask.NameToLayer("Character");

        Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position, range[1], mask);

        // Each hit overwrites target, so the last collider returned wins. range[0] is not tested
        // here, but Update's fire check still requires it.
        foreach (Collider2D c in colliders)
        {
            target = c.gameObject.transform;
        }
    }
    public void setTarget(GameObject targetObj)
    {
        target = targetObj.transform;
    }
    void Flip()
    {
        if (target != null)
        {
            Vector3 scale = gunPos.localScale;
            // When the y scale has magnitude 1, this sets it to 1 for a target on the right and -1
            // for one on the left.
            scale.y *= scale.y * dx / Mathf.Abs(dx);
            gunPos.localScale = scale;

        }
    }
    /// <summary>
    /// This flag is separate from the GameObject's active state: setActive(false) stops targeting
    /// and firing without running OnDisable.
    /// </summary>
    bool isActive = true;
    public void setActive(bool _bool)
    {
        isActive = _bool;
    }
}
