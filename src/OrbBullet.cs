/*
 * Drives a floating turret that targets the nearest enemy within seeRange and shoots at it on a
 * random interval. Its first Update only sets startLifeTime. Each later frame it updates its
 * facing and searches for a target when it has none; otherwise it counts down to the next shot and
 * drops a target that leaves range or becomes inactive. Shots aim at the target with a small
 * random spread, mirror by direction, and add upward speed to offset gravity.
 */
using UnityEngine;
using System.Collections;
using System;

public class OrbBullet : MonoBehaviour
{

    public GameObject bulletPref;
    public Transform bulletSpawnPos;
    public GameObject target;
    public float[] shotTimer;
    private float shotTime;
    public float seeRange;
    public float damage;
    bool startLifeTime = false;
    public int direction = 1;

    private float changeDirTime = 3;
    string[] attackSounds = new string[] {
        "Sounds/SFX/spell_orb_shoot01",
        "Sounds/SFX/spell_orb_shoot02"
    };
    // Use this for initialization
    void Start()
    {
        SoundManager.Play3dSound(gameObject, "Sounds/SFX/spell_orb", true);
        // shotTimer must already hold the minimum and maximum interval, which Orb.InitOrb sets
        // before Start.
        shotTime = UnityEngine.Random.Range(shotTimer[0], shotTimer[1]);
    }

    void OnDestroy()
    {
        if (Buck.instance.center != null)
        {
            SoundManager.Play3dSound(Buck.instance.center.gameObject, "Sounds/SFX/spell_orb_remove", false);
        }
    }
    private void FindTarget()
    {
        // Builds a mask with the bits of the Enemy, EnemyFree and EnemySticky layers.
        int layerMask = 1 << LayerMask.NameToLayer("Enemy") | 1 << LayerMask.NameToLayer("EnemyFree") | 1 << LayerMask.NameToLayer("EnemySticky");

        Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position, seeRange, layerMask);
        if (colliders.Length > 0)
        {
            // Keeps the closest collider found so far, and ties keep the earlier one. If nothing
            // is in range, the current target is left unchanged.
            float distance = Vector3.Distance(transform.position, colliders[0].transform.position);
            OnFoundTarget(colliders[0].gameObject);
            for (int i = 1; i < colliders.Length; i++)
            {
                if (Vector3.Distance(transform.position, colliders[i].transform.position) < distance)
                {
                    distance = Vector3.Distance(transform.position, colliders[i].transform.position);
                    OnFoundTarget(colliders[i].gameObject);
                }
            }
        }
    }

    void OnFoundTarget(GameObject target)
    {
        this.target = target;
    }

    void ForgetTarget()
    {
        target = null;
    }

    private void UpdateShot()
    {
        shotTime -= Time.deltaTime;
        if (shotTime <= 0)
        {
            // Refreshing the target before firing lets a nearer enemy take over.
            FindTarget();
            StartCoroutine(SpawnBullets(1));
            shotTime = UnityEngine.Random.Range(shotTimer[0], shotTimer[1]);
        }
    }

    IEnumerator SpawnBullets(int count)
    {
        for (int i = 0; i < count; i++)
        {
            SpawnBullet();
            yield return new WaitForSeconds(0.25f);
        }
    }

    void SpawnBullet()
    {

        float angle = 0;
        Vector3 targetNear = Vector3.zero;
        if (target.GetComponent<BoxCollider2D>() != null)
        {
            targetNear = new Vector3(target.GetComponent<BoxCollider2D>().size.x * 0.5f, target.GetComponent<BoxCollider2D>().size.y * 0.5f, 0f);
        }
        // Aims at the target position shifted by half its BoxCollider2D size. The box's offset is
        // not included.
        angle = GetAngleToTarget(target.transform.position + targetNear, bulletSpawnPos);

        // The int overload of Random.Range excludes the maximum, so the spread is -6 to 5 whole
        // degrees.
        angle += UnityEngine.Random.Range(-6, 6);

        InitBullet(bulletSpawnPos.position, angle);

    }

    private Bullet InitBullet(Vector3 pos, float angle)
    {
        SoundManager.Play3dSound(gameObject, attackSounds, true);
        GameObject obj = (GameObject)Instantiate(bulletPref);
        obj.transform.parent = GameManager.instance.bulletsGroup;
        Bullet bullet = obj.GetComponent<Bullet>();
        bullet.transform.position = pos;

        // Bullets fire as team 0 whatever the owner.
        bullet.teamId = 0;
        bullet.parent = bulletSpawnPos;
        if (bullet.speed == 0)
        {
            bullet.speed = 10;
        }
        bullet.damage = damage;

        var y = -Mathf.Sin(Mathf.Deg2Rad * angle);
        var x = Mathf.Cos(Mathf.Deg2Rad * angle) * direction;

        // rota
        var rota = bullet.transform.localRotation.eulerAngles;
        rota.z = -angle * direction;
        if (direction < 0)
        {
            rota.z += 180;
        }
        bullet.transform.localRotation = Quaternion.Euler(rota);

        var velocity = new Vector3(x, y, 0).normalized * bullet.speed;
        // Adds the vertical speed that cancels the gravity drop over the time needed to cover the
        // horizontal gap: t = dx / |vx|, extra = t * g * gravityScale / 2. For dx 10, vx 10,
        // gravityScale 1 and gravity -9.81, t is 1 and 4.905 is added, which matches the 0.5 *
        // 9.81 * 1 drop.
        if (bullet.GetComponent<Rigidbody2D>().gravityScale != 0)
        {
            float dx = Mathf.Abs(pos.x - target.transform.position.x);
            float t = Mathf.Abs((dx / velocity.x));
            velocity += Vector3.up * t * bullet.GetComponent<Rigidbody2D>().gravityScale * -Physics2D.gravity.y / 2;
        }

        bullet.SetVelocity(velocity);

        return bullet;
    }

    /// <summary>
    /// Returns the angle from the facing direction to the target, negated when the target lies
    /// upward, so that InitBullet's y = -sin aims up. For direction 1 and a target up and to the
    /// right at 45 degrees, the cross product's z is 1, so -45 is returned and y = +0.707.
    /// </summary>
    private float GetAngleToTarget(Vector3 targetPos, Transform gunCenter)
    {

        if (gunCenter == null)
        {
            return 0;
        }
        Vector3 v3 = targetPos - gunCenter.position;
        v3.z = 0;
        float angle = Vector3.Angle(GetCurrentDirection(), v3);
        if (Vector3.Cross(GetCurrentDirection(), v3).z * direction > 0)
        {
            angle = -angle;
        }
        return angle;
    }

    Vector3 GetCurrentDirection()
    {
        if (direction == 1)
        {
            return Vector3.right;
        }
        else
        {
            return Vector3.left;
        }
    }

    /// <summary>
    /// Mirrors localScale x along with the facing so the sprite flips with it.
    /// </summary>
    public void SetDirection(int direction)
    {
        this.direction = direction;
        if (direction == 1)
        {
            transform.localScale = new Vector3(1, 1, 1);
        }
        else
        {
            transform.localScale = new Vector3(-1, 1, 1);
        }
    }


    void UpdateDirection()
    {
        if (target != null)
        {
            if (transform.position.x < target.transform.position.x)
            {
                SetDirection(1);
            }else
            {
                transform.localScale = new Vector3(-1, 1, 1);//flip tmp
                SetDirection(-1);
            }
        }else{
            // With no target the orb flips its facing first after 3 seconds, then every 3 to 5
            // seconds.
            changeDirTime-=Time.deltaTime;
            if(changeDirTime < 0){
                SetDirection(-direction);
                changeDirTime = UnityEngine.Random.Range(3f,5f);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {

        if (startLifeTime)
        {
            UpdateDirection();

            if (target == null)
            {
                FindTarget();
            }
            else
            {
                UpdateShot();
                // Range is measured from bulletSpawnPos.
                if (Vector3.Distance(target.transform.position, bulletSpawnPos.position) > seeRange || !target.activeInHierarchy)
                {
                    ForgetTarget();
                }
            }
        }
        else
        {
            startLifeTime = true;
        }
    }
}
