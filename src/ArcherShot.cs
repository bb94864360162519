/*
 * Fires arrows in bursts at a character in range. Each frame it finds a target if it has none,
 * aims one unit above it and, when both timers allow, spawns a Bullet through InitBullet. nextFire
 * spaces the arrows within a burst by shootWait. reloadTime adds a random pause from waitTime
 * after every bulletCountPerShot arrows.
 */
using UnityEngine;
public class ArcherShot : DamageScaler {
    public TheTowerController theTowerController;
    public BlockController blockController;
    public GameObject bulletPref;
    public Transform bulletSpawnPos;
    public Transform gunPos;
    public float bulletSpawnOffset;
	public float[] waitTime;
	public float damage;
	public float shotAngle;
	public float[] range;
	public float speed;
    public Transform target;
    public int arrowNumber;
    public float startWait;
    public float shootWait;
    private float reloadTime;
    private float arrowCount;
    public int bulletCountPerShot = 3;
    private float nextFire;
    private float realShotAngle;
    public int teamId = 1;
    private float dx;
    private float dy;
    private bool isShootable = true;
    private bool isActive = true;

    public string[] fireSounds;
	// Use this for initialization
	void Start() {
        reloadTime = startWait;
        damage *= damageRate;
	}
	
	// Update is called once per frame
	void Update() {
        if (isActive) {
            if (target == null) {
                FindTarget();
            }
            reloadTime -= Time.deltaTime;
            // Only the gap between arrows is divided by TheTower.cooldownReduction, so a value of
            // 0.5 makes this timer run twice as fast; reloadTime counts down with plain
            // Time.deltaTime.
            nextFire -= Time.deltaTime / TheTower.cooldownReduction;
            if (target != null) {
                dx = target.transform.position.x - gunPos.transform.position.x;
                dy = target.transform.position.y + 1.0f - gunPos.transform.position.y;
                // After conversion to degrees the Atan result lies in -90..90. A target on the
                // left therefore gets a mirrored slope, and its side is passed separately as
                // direc. Example: dx 10 and dy 10 give 45 plus shotAngle.
                realShotAngle = Mathf.Atan(dy / dx);
                realShotAngle = shotAngle + 57.29578f * realShotAngle;

                float distance = Vector3.Distance(gunPos.position, target.position);

                if (isShootable && reloadTime < 0.0f && nextFire < 0.0f && Mathf.Abs(realShotAngle) < 75 && range[0] < distance && distance < range[1]) {
                    int direc = dx > 0 ? 1 : -1;
                    InitBullet(bulletSpawnPos.position + Vector3.right * direc * bulletSpawnOffset, direc);
                    nextFire = shootWait;
                    arrowCount += 1f;
                    // After bulletCountPerShot arrows the burst ends and a random reload between
                    // waitTime[0] and waitTime[1] starts.
                    if (arrowCount == bulletCountPerShot) {
                        reloadTime = Random.Range(waitTime[0], waitTime[1]);
                        arrowCount = 0.0f;
                    }
                }
            }
        }

	}

	Bullet InitBullet(Vector3 pos, int direction) {
        if (fireSounds.Length > 0)
        {
            SoundManager.Play3dSound(gameObject, fireSounds, true, true, 1, false, true, 60, false);
        }
		GameObject bulletObj = (GameObject)Instantiate(bulletPref);
		Bullet bullet = bulletObj.GetComponent<Bullet>();
        bullet.transform.parent = GameManager.instance.bulletsGroup;
		bullet.transform.position = pos;
		bullet.teamId = teamId;
		if (bullet.speed == 0f) {
			bullet.speed = 10f;
		}
		bullet.damage = damage;
        float angle = realShotAngle + Random.Range(-3f, 3f);
        bullet.transform.localRotation = Quaternion.Euler(0, 0, angle);
        // Multiplying by direction flips both components, so for a target on the left a negative
        // angle turns into an up-left vector.
        Vector3 direc = (Quaternion.AngleAxis(angle, Vector3.forward) * Vector3.right * direction).normalized; 
        Vector3 bulletVelocity = direc * speed;
        // With gravity, g*t/2 of extra upward speed cancels the drop over the horizontal flight
        // time t, so the arrow meets its aim line at the target's x. Example: distance 10, x speed
        // 10 and g 9.81 add about 4.9.
        if (bullet.GetComponent<Rigidbody2D>().gravityScale != 0) {
            float distance = Mathf.Abs(pos.x - target.position.x);
            float time = Mathf.Abs(distance / bulletVelocity.x);
            bulletVelocity += Vector3.up * time * (bullet.GetComponent<Rigidbody2D>().gravityScale * -Physics2D.gravity.y) / 2f;
        }
        bullet.SetVelocity(bulletVelocity);
        return bullet;
	}

    public void FindTarget() {
        // Searches the Character layer within range[1] of this object. The loop keeps the last
        // collider returned and leaves target unchanged when none is found.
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
