/*
 * Fires mortar shells in a high arc. When a target is in range and the cooldown is over, the gun
 * vibrates for 0.5 seconds. InitBullet then launches a shell whose velocity makes it peak 10 units
 * above where it starts and come down at the target's height. The wait between shots is a random
 * value from waitTime, and its countdown is divided by TheTower.cooldownReduction.
 */
using UnityEngine;
public class CannonGunTop : DamageScaler {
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
    public Transform target;
    private float nextFire;
    private float realShotAngle;
    private float dx;
    private float dy;
    public int teamId = 1;
    private bool isShootable = true;
    private bool isActive = true;
    public Animator anim;
    private float prepareTime = 0.5f;
    // Use this for initialization
    void Start() {
        damage *= damageRate;
    }

    // Update is called once per frame
    void Update() {
        if (isActive) {
            if (target == null) {
                FindTarget();
            }
            nextFire -= Time.deltaTime / TheTower.cooldownReduction;
            if (target != null) {
                dx = target.transform.position.x - gunPos.transform.position.x;
                dy = target.transform.position.y - gunPos.transform.position.y;
                realShotAngle = shotAngle;

                if (isShootable && nextFire < 0.0f && range[0] < Vector3.Distance(gunPos.position, target.position) && Vector3.Distance(gunPos.position, target.position) < range[1]) {
                    anim.SetBool("Vibrating", true);
                    // prepareTime is reset only after a shot, so a wind-up interrupted by the
                    // target leaving range resumes from the time left.
                    prepareTime -= Time.deltaTime;
                    if (prepareTime < 0.0f)
                    {
                        InitBullet(bulletSpawnPos.position);
                        nextFire = Random.Range(waitTime[0], waitTime[1]);
                        prepareTime = 0.5f;
                    }
                }
            }
        }
    }

    Bullet InitBullet(Vector3 pos) {
        anim.SetBool("Vibrating", false);
        anim.SetTrigger("Shoot");
        GameObject bulletObj = (GameObject)Instantiate(bulletPref);
        Bullet bullet = bulletObj.GetComponent<Bullet>();
        bullet.transform.parent = GameManager.instance.bulletsGroup;
        bullet.transform.position = pos;
        bullet.teamId = teamId;
        if (bullet.speed == 0f) {
            bullet.speed = 10f;
        }
        bullet.damage = damage;
        SoundManager.Play3dSound(bulletObj, "Sounds/SFX/tower_mortar", true, true, 1, false, true, 60, false);
        float gY = -Physics2D.gravity.y * bulletPref.GetComponent<Rigidbody2D>().gravityScale;
        float g = 10f;
        // Here g is the apex height h. Rising to it at vertical speed gY*t1 takes t1 =
        // sqrt(2h/gY), and falling from it to the target's height takes t2 = sqrt(2(h - dy)/gY). A
        // horizontal speed of dx/(t1 + t2) covers the gap in that total time. Example: gY 10, dy 0
        // and dx 20 give t1 = t2 ≈ 1.41, a vertical speed of about 14.1 and a horizontal speed of
        // about 7.1.
        float t1 = Mathf.Sqrt(2 * g / gY);
        float t2 = Mathf.Sqrt(2 * (g - dy) / gY);

        float x = dx / (t1 + t2);
        float y = gY * t1;
        bullet.SetVelocity(new Vector2(x,y));
        // The int overload of Random.Range gives a spin of 200 to 299 degrees per second.
        bullet.GetComponent<Rigidbody2D>().angularVelocity = (Random.Range(200, 300));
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
