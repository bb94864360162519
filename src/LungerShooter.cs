/*
 * Rotating gun turret that tracks a target within angle limits and fires bursts of bullets. Start
 * aims the gun at its default angle and takes Character.instance as the first target. Update
 * counts down attackTime; when it expires, LockTarget turns the joint toward the target at
 * AngulaVel degrees per second. Within 5 degrees of the target angle the gun fires, through the
 * animator's shot state if an animator is set. Shoot queues bulletCountPerShot bullets 0.2 s apart
 * and picks the next delay; a hit during a burst cancels the bullets still pending.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LungerShooter : DamageScaler
{
    public GameObject explodePref;
    public BattleShip battleShip;
    public float AngulaVel = 100f;
    public float angleMin = -90f;
    public float angleMax = 90f;
    private GameObject target;
    public GameObject bulletPref;
    public Transform gunJntRotate;
    public Transform gunPos;
    public float gunJntAngleOffset;
    public float gunAngleDefault;
    public int jntRotateDirection = 1; // 1 or -1
    public int bulletCountPerShot;
    public float bulletSpeed;
    public float[] attackTimeDelay;
    public float damage;
    public int teamId = 1;
    private float attackTime;
    private float lockTargetTime;
    private bool lockingTarget = false;
    private bool shooting = false;
    private bool preparingShot = false;
    private int bulletCount = 0;
    public GameObject liveSprite;
    public GameObject diedSprite;
    public Animator animator;
    public string animBaseLayerName = "A";
    private float knockingBackTime = 0f;
    public Renderer[] renderers;
    protected Color defaultColor = Color.white;
    /// <summary>
    /// Angle in degrees measured from straight down, positive toward +x: 0 aims down, 90 aims
    /// right, -90 aims left.
    /// </summary>
    private float currentAngle;
    private string[] destroySounds = {
        "Sounds/SFX/fortress_part_destroy_01",
        "Sounds/SFX/fortress_part_destroy_02",
        "Sounds/SFX/fortress_part_destroy_03",
    };
    private HitBox[] hitBoxs;

    // Use this for initialization
    void Start()
    {
        // The first attack comes after half of the normal delay range.
        attackTime = Random.Range((float)attackTimeDelay[0] / 2f, (float)attackTimeDelay[1] / 2f);

        // The first renderer's colour becomes the colour restored after each flash.
        if (renderers.Length > 0)
            defaultColor = renderers[0].material.color;

        currentAngle = gunAngleDefault;
        // The joint adds gunJntAngleOffset and is mirrored by jntRotateDirection, while
        // currentAngle stays in the frame used to aim bullets.
        gunJntRotate.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, (currentAngle + gunJntAngleOffset) * jntRotateDirection));

        // The character is the starting target; BattleShip can replace it through SetTarget.
        target = Character.instance.gameObject;
        hitBoxs = GetComponent<LifeUnit>().hitBoxs;

        // set explosion to renderer
        if (explodePref != null)
        {
            foreach (Renderer renderer in renderers)
            {
                renderer.gameObject.AddComponent<PlayExplosionRenderer>().explodePref = explodePref;
            }
        }

        // damageRate is inherited from DamageScaler and applied once here.
        damage *= damageRate;
    }

    // Update is called once per frame
    void Update()
    {
        if (knockingBackTime > 0f)
            UpdateKnockBack();

        if (target == null)
            return;

        lockTargetTime -= Time.deltaTime;
        attackTime -= Time.deltaTime;

        // While attackTime is negative, this runs every frame, refilling bulletCount and clearing
        // shooting. It stops once Shoot picks a new attackTime.
        if (attackTime < 0f && target != null)
        {
            lockingTarget = true;
            bulletCount = bulletCountPerShot;
            shooting = false;
        }

        if (lockingTarget)
            LockTarget();
    }

    public void SetTarget(GameObject target)
    {
        this.target = target;
    }

    private void LockTarget()
    {
        // Aims one unit above the target's position.
        Vector3 targetPos = target.transform.position + Vector3.up;
        float targetAngle = GetAngleToTarget(targetPos);
        // Wraps the target angle into a 360-degree window centred on gunAngleDefault. With
        // gunAngleDefault 90, a raw -100 is below -90 and becomes 260.
        if (targetAngle > 180f + gunAngleDefault)
            targetAngle -= 360f;
        if (targetAngle < -180f + gunAngleDefault)
            targetAngle += 360f;

        // The gun turns toward the clamped angle, but the 5-degree firing test uses the unclamped
        // targetAngle, so a target beyond the limits is tracked at the limit without firing.
        float clampedAngle = targetAngle;
        if (clampedAngle < angleMin)
        {
            clampedAngle = angleMin;
        }
        else if (clampedAngle > angleMax)
        {
            clampedAngle = angleMax;
        }

        float angle = clampedAngle - currentAngle;
        if (angle < -180f)
        {
            angle += 360f;
        }
        // The gun moves at most AngulaVel*deltaTime per frame, e.g. 2 degrees at 100 deg/s and
        // 0.02 s; a smaller gap is closed exactly. Abs(angle)/angle gives the sign.
        if (Mathf.Abs(angle) < AngulaVel * Time.deltaTime)
        {
            currentAngle += angle;
        }
        else
        {
            currentAngle += AngulaVel * Time.deltaTime * (Mathf.Abs(angle) / angle);
        }

        angle = targetAngle - currentAngle;
        if (angle < -180f)
        {
            angle += 360f;
        }
        if (angle > 360f)
        {
            angle -= 360f;
        }

        if (Mathf.Abs(angle) < 5)
        {
            if (animator != null)
            {
                AnimatorStateInfo animatorState = animator.GetCurrentAnimatorStateInfo(0);
                if (!shooting)
                {
                    // With an animator, the shot trigger is set once from the idle state named
                    // after animBaseLayerName. Bullets are released while the animator is in the
                    // matching _shot state.
                    if (animatorState.nameHash == Animator.StringToHash(animBaseLayerName + "_idle"))
                    {
                        animator.SetTrigger("shot");
                        shooting = true;
                    }
                }
                if (animatorState.nameHash == Animator.StringToHash(animBaseLayerName + "_shot"))
                {
                    if (bulletCount > 0)
                    {
                        Shoot();
                        // bulletCount was set to bulletCountPerShot, so this subtraction lets
                        // Shoot run once per lock.
                        bulletCount -= bulletCountPerShot;
                    }
                }
            }
            else
            {
                if (bulletCount > 0)
                {
                    Shoot();
                    bulletCount -= bulletCountPerShot;
                }
            }
        }

        gunJntRotate.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, (currentAngle + gunJntAngleOffset) * jntRotateDirection));
    }

    public void Shoot()
    {
        // Later attacks wait the full delay range.
        attackTime = Random.Range(attackTimeDelay[0], attackTimeDelay[1]);

        for (int i = 0; i < bulletCountPerShot; i++)
        {
            // Bullet i waits 0.2*i seconds, so three bullets leave at 0, 0.2 and 0.4 s.
            StartCoroutine(SpawnBulletDelay(0.2f * i, i));
        }
    }

    private IEnumerator SpawnBulletDelay(float delay, int bulletIndex)
    {
        yield return new WaitForSeconds(delay);
        // A hit during the burst ends the lock and drops this bullet and any later ones.
        if (knockingBackTime > 0f)
        {
            lockingTarget = false;
            yield break;
        }
        float angle = currentAngle;
        InitBullet(gunPos.position, angle);

        // The last bullet ends the lock, so the gun stops turning until attackTime runs out again.
        if (bulletIndex == bulletCountPerShot - 1)
            lockingTarget = false;
    }

    private Bullet InitBullet(Vector3 pos, float angle)
    {
        GameObject bulletObj = Instantiate(bulletPref);
        bulletObj.transform.parent = GameManager.instance.bulletsGroup;
        Bullet bullet = bulletObj.GetComponent<Bullet>();
        bullet.transform.position = pos;
        bullet.teamId = teamId;
        bullet.speed = bulletSpeed;
        bullet.damage = this.damage;

        float vX = -Mathf.Cos(Mathf.PI / 180 * angle);
        float vY = Mathf.Sin(Mathf.PI / 180 * angle);
        Vector3 rotation = bullet.transform.localRotation.eulerAngles;
        bullet.transform.localRotation = Quaternion.Euler(rotation);
        // Velocity is (sin a, -cos a) times speed, matching currentAngle: angle 0 flies straight
        // down and 90 flies toward +x.
        Vector3 vel = new Vector3(vY, vX, 0f).normalized * bullet.speed;
        bullet.SetVelocity(vel);
        return bullet;
    }

    private float GetAngleToTarget(Vector3 targetPos)
    {
        Vector3 delta = targetPos - gunJntRotate.position;
        delta.z = 0f;
        // Vector3.Angle gives 0 to 180 from straight down, and the sign of the cross product's z
        // makes leftward targets negative. A target directly right gives +90; directly left gives
        // -90.
        float angle = Vector3.Angle(delta, Vector3.down);
        if (Vector3.Cross(delta, Vector3.down).z > 0)
            angle *= -1f;

        return angle;
    }

    public void SetKnockBack(Vector3 position)
    {
        knockingBackTime = 1f;
    }

    private void UpdateKnockBack()
    {
        knockingBackTime -= Time.deltaTime;
        if (knockingBackTime > 0f)
        {
            // Same 0.2 s alternation between red and the default colour as the other parts.
            Color c = Mathf.FloorToInt(knockingBackTime / 0.2f) % 2 == 1 ? defaultColor : Color.red;
            foreach (Renderer renderer in renderers)
            {
                if (renderer == null)
                    continue;
                renderer.material.color = c;
            }
        }
        else
        {
            foreach (Renderer renderer in renderers)
            {
                if (renderer == null)
                    continue;
                renderer.material.color = defaultColor;
            }
        }
    }

    public void SetDie()
    {
        // The sound plays on the shared sfx group object because this object is destroyed next.
        SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject, destroySounds, false, true, 1f, false, true, -1f, false);
        Destroy(GetComponent<Collider>());
        Destroy(gameObject);
        // Destroy is deferred to the end of the frame, so the live and died sprites still swap.
        liveSprite.SetActive(false);
        diedSprite.SetActive(true);
    }
}
