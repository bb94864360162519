/*
 * Aims a side cannon by turning gunPos until the predicted ballistic height at the target's x is
 * within one unit of a point one unit above the target. Each frame it finds a target if needed and
 * rebuilds the launch velocity from gunPos's current angle. It predicts the height at the target's
 * horizontal distance and steps the angle at 100 degrees per second within minAngle..maxAngle.
 * Shots need the target on the facing side, the angle within limits, the cooldown over and the
 * distance in range. InitBullet then launches along that angle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class CannonGunSide : DamageScaler {
    public TheTowerController theTowerController;
    public BlockController blockController;
    public GameObject bulletPref;
    public Transform bulletSpawnPos;
    public Transform gunPos;
	public float[] waitTime;
	public float damage;
	public float shotAngle;
	public float[] range;
	public float speed;
    public Direct direction;
    public Transform target;
    public float startWait;
    private string directString;
    private float nextFire;
    private float realShotAngle;
    private float dx;
    private float dy;
    public int teamId = 1;
    private bool isShootable = true;
    private bool isActive = true;
    public float maxAngle = 60.0f;
    public float minAngle = -60.0f;
    private Animator anim;
    // Use this for initialization
    void Start() {
        anim = GetComponent<Animator>();
        nextFire = startWait;
        Active();
        damage *= damageRate;
     }

    void OnEnable() {
    }

    public void Active()
    {
        if (anim != null)
        {
            anim.SetTrigger("on");
        }
    }

    public void Deactive()
    {
        anim.SetTrigger("off");
    }

	// Update is called once per frame
	void Update() {
        if (isActive) {
            if (target == null) {
                FindTarget();
            }
            nextFire -= Time.deltaTime / TheTower.cooldownReduction;
            if (target != null) {
                if (direction == Direct.Right) {
                    directString = "RightShot";
                }
                else {
                    directString = "LeftShot";
                }
                Vector3 targetPos = target.transform.position + Vector3.up * 1;
                realShotAngle = gunPos.transform.localRotation.eulerAngles.z;
                dx = targetPos.x - bulletSpawnPos.transform.position.x;
                dy = targetPos.y - bulletSpawnPos.transform.position.y;
                float cos = Mathf.Cos(realShotAngle * Mathf.Deg2Rad);
                // (int)direction serves as a sign here, flipping the vertical component for a
                // cannon that faces the other way.
                float sin = Mathf.Sin(realShotAngle * Mathf.Deg2Rad) * (int)direction;
                Vector3 vtDir = new Vector3(cos, sin, 0) * speed;
                float _g = -Physics2D.gravity.y * bulletPref.GetComponent<Rigidbody2D>().gravityScale;
                // pT is the time to cover the horizontal gap and cT the time to reach the apex; cT
                // is negative when aiming downward.
                float pT = Mathf.Abs(dx / vtDir.x);
                float cT = vtDir.y / _g;
                float y = bulletSpawnPos.transform.position.y;
                // All three branches give the same height, since with vy = g*cT the apex height
                // vy*cT - g*cT²/2 equals g*cT²/2. Example: speed 10, angle 0, dx 10 and g 9.81
                // give pT 1, cT 0 and a predicted drop of about 4.9.
                if (cT < 0)
                {
                    y += vtDir.y * pT - 0.5f * _g * Mathf.Pow(pT, 2);
                }
                else if (pT < cT )
                {
                    y += vtDir.y * pT - 0.5f * _g * pT * pT ;

                }
                else
                {
                    y += 0.5f * _g * cT * cT - 0.5f * _g * Mathf.Pow(pT - cT, 2);
                }

                // Shooting is only allowed when the target lies on the side that direction points
                // to.
                isShootable = (int)direction * dx > 0;


                float flyTime = Mathf.Abs(dx / vtDir.x);
                // Atan2 maps the angle into -180..180, unlike eulerAngles.z, which reports 0..360,
                // so the limits can be compared. The sign factor is applied twice and cancels out.
                realShotAngle = Mathf.Atan2(vtDir.y * (int)direction, vtDir.x) * Mathf.Rad2Deg;

                float newRealShotAngle = realShotAngle;
                float deltaY = y - targetPos.y;
                if (!isShootable)
                {
                    // A target behind the cannon makes gunPos swing back toward level.
                    newRealShotAngle = 0;
                }
                // When the prediction misses by more than one unit, the angle moves at 100 degrees
                // per second. The direction comes from the sign of the error and from direction.
                // The angle is clamped to the limits, and this frame's shot is blocked.
                if (Mathf.Abs(deltaY) > 1f)
                {
                    newRealShotAngle += (deltaY / Mathf.Abs(deltaY)) * Time.deltaTime * 100 * -(int)direction;
                    if(newRealShotAngle > maxAngle)
                    {
                        newRealShotAngle = maxAngle;
                    }
                    if (newRealShotAngle < minAngle)
                    {
                        newRealShotAngle = minAngle;
                    }
                    isShootable = false;
                }

                // Lerp with Time.deltaTime*10 eases gunPos toward the new angle instead of
                // snapping it.
                gunPos.transform.localRotation = Quaternion.Lerp(gunPos.transform.localRotation, Quaternion.Euler(new Vector3(0, 0, newRealShotAngle)), Time.deltaTime* 10);
                Quaternion qua2 = Quaternion.Euler(new Vector3(0, 0, newRealShotAngle));
                isShootable = isShootable && realShotAngle <= maxAngle && realShotAngle >= minAngle;
                float distance = Vector3.Distance(gunPos.position, target.position);
                if (isShootable && nextFire < 0f && range[0] < distance && distance < range[1])
                {
                    anim.SetTrigger("shot");
                    InitBullet(bulletSpawnPos.position);
                    // The next shot waits a random time between waitTime[0] and waitTime[1]. Its
                    // countdown is divided by TheTower.cooldownReduction.
                    nextFire = Random.Range(waitTime[0], waitTime[1]);
                }
            }
        }
	}

    /// <summary>
    /// Fires 0.7 seconds after the shot trigger and blocks other shots in the meantime.
    /// </summary>
    IEnumerator Shot() {
        anim.SetTrigger("shot");
        isShootable = false;
        yield return new WaitForSeconds(0.7f);
        InitBullet(bulletSpawnPos.position);
        nextFire = Random.Range(waitTime[0], waitTime[1]);
        isShootable = true;
    }

	Bullet InitBullet(Vector3 pos) {
		GameObject bulletObj = (GameObject)Instantiate(bulletPref);
		Bullet bullet = bulletObj.GetComponent<Bullet>();
        bullet.transform.parent = GameManager.instance.bulletsGroup;
		bullet.transform.position = pos;
		bullet.teamId = teamId;
        bullet.speed = speed;
        bullet.damage = damage;
        bullet.transform.localRotation = Quaternion.Euler(0, 0, realShotAngle);
        float cos = Mathf.Cos(realShotAngle * Mathf.Deg2Rad);
        float sin = Mathf.Sin(realShotAngle * Mathf.Deg2Rad);
        Vector3 vtDir = new Vector3(cos, sin, 0) * speed;
        // Multiplying by the sign of dx mirrors the whole velocity for a target on the left.
        bullet.SetVelocity(vtDir * Mathf.Abs(dx)/ dx);
        return bullet;
    }

    public void FindTarget() {
        int layerMask = 1 << LayerMask.NameToLayer("Character");
        Collider2D[] hitColliders = Physics2D.OverlapCircleAll(transform.position, range[1], layerMask);
        foreach (Collider2D col in hitColliders) {
            target = col.gameObject.transform;
        }
    }

    public void setTarget(GameObject targetObj) {
        target = targetObj.transform;
    }

    public void setActive(bool _bool) {
        isActive = _bool;
    }

}
