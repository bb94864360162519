/*
 * Runs an enemy's attack cycle as a timed state machine. StartAttack sets PREPARE_ATTACK. Update
 * calls ApplyAttack once the prepare timer has run out and the animator is in an attack state, and
 * ApplyAttack switches to ATTACK. EndAttack then moves to AFTER_ATTACK, and EndAfterAttack returns
 * to NONE and sets the cooldown. One countdown field, attackTime, serves in turn as the prepare,
 * active and end timer and as the cooldown. Boolean kind flags choose what ApplyAttack does:
 * charge, tumble-and-slam, bullets, rockets, grenades, beam, telekinesis drop, lunge or explosion.
 * isCanAttack, GetPostionToAttack and LockTarget are public checks and aiming helpers, and a
 * static dictionary preloads each prefab name once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System;


public class EnemyAttacking : MonoBehaviour {

    /// <summary>
    /// Set to attacking in ApplyAttack and cleared in EndAttack, so it is true only during the
    /// ATTACK phase.
    /// </summary>
    public EnemySlash enemySlash; //script
    public GameObject particle_Tumble;

    /// <summary>
    /// Durations of the three phases in seconds. The active and end times are also subtracted from
    /// the attack period when EndAfterAttack computes the cooldown.
    /// </summary>
    public float attackPrepareTime=0.2f;
    public float attackActiveTime=0.2f;
    public float attackEndTime=0.2f;
    public float chargeSpeed = 3f;
    public float tumblerHigh = 4f;
    public GameObject attackSlash; //particle
    private Vector3 targetPos;
    /// <summary>
    /// Shared countdown. Update lowers it every frame in every status, so it can go negative.
    /// StartAttack refuses to start while it is above zero.
    /// </summary>
    public float attackTime=0f;
    private EnemyAttackStatus _status;
    private Animator animator;
    private float gravityWhenAttack = 6f;
    public GameObject attackTrigger;
    private EnemyMovement enemyMovement;

    /// <summary>
    /// Static and keyed by prefab name, so all enemies share it and each name is preloaded at most
    /// once. The stored copies are destroyed shortly after creation, but their keys stay.
    /// </summary>
    public static Dictionary<string, GameObject> preloadBullets = new Dictionary<string, GameObject>();

    static int atakState = Animator.StringToHash("Base Layer.attack");
    /// <summary>
    /// 0 is the default attack, 1 is a grenade or melee charge, and 2 is a telekinesis drop. The
    /// value is sent to the animator and appended to the attack sound name.
    /// </summary>
    public int attackId = 0;

    /// <summary>
    /// While a tumbler slams, and again in EndAttack, the entry whose object is attackTrigger is
    /// switched on or off, and the colliders of all other entries are toggled the opposite way.
    /// Explode disables every collider in the list.
    /// </summary>
    public DamageTrigger[] damageTriggers;

    public bool randomMeleAttack = false;
    public GameObject bulletPref;
    /// <summary>
    /// Shots in one attack are staggered evenly across attackActiveTime by SpawnBullets.
    /// </summary>
    public int bulletCountPerShot =1;

    /// <summary>
    /// How long the tumble jump rises. FixedUpdate subtracts it from the elapsed active time to
    /// know when the slam may begin.
    /// </summary>
    private float tumberWaitTime;

    public float attackRange = 4f;
    private int teamId = 1;

    public bool meleWhenPressed = false;
    public float meleDistance = 5f;

    /// <summary>
    /// Marks that the downward slam of the current tumble has begun, so its setup and animator
    /// trigger run only once per tumble.
    /// </summary>
    private bool tumberDown = false;

    /// <summary>
    /// Attacks per second: the full cycle lasts 1/attackSpeed. With 0.5 the cycle is 2 s, and with
    /// the default phase times the cooldown is 2 − 0.4 = 1.6 s. Zero gives an infinite float
    /// cooldown.
    /// </summary>
    public float attackSpeed = 0.5f;
    public float damage = 10f;

    public bool isCharger;
    public bool isTumbler;
    public bool isShooter;
    public bool isBeamer;
    public bool isTelekinesis;
    public bool isGrenader;
    public bool isLunger;
    public bool isExploder;
    public bool isEmitter;
    public string[] attackSounds;
    public AttackChargeUp attackChargeUp;

    public EnemyAttackStatus status {
        get {
            return _status;
        }
        set {
            _status = value;
        }
    }

    /// <summary>
    /// Angle bounds in degrees, in the signed convention of GetAngleToTarget. LockTarget clamps the
    /// gun to them, and isCanAttack uses them as the firing window for lungers that don't shoot.
    /// </summary>
    public float attackAngleMin;
    public float attackAngleMax;
    public Transform bulletSpawnPos;
    public Transform gunJntRotate;
    public Transform gunCenter;
    /// <summary>
    /// Added when the aim angle is written to the gun joint's z rotation and subtracted when it is
    /// read back, so the rest of the code works in aim angles.
    /// </summary>
    public float gunJntAngleOffset;

    public GameObject grenadePref;
    public Transform grenadeSpawnPos;
    public Vector2 grenadeVelocity =new Vector2(10f, 10f);
    public float grenadeSpawnDelay = 0f; //this delay to fit animation ~ when give grenade in attack animation
    /// <summary>
    /// Chance in percent that a grenader throws a grenade (attackId 1) instead of shooting. The
    /// random value is an integer from 0 to 99, so 50 means 50 of the 100 values.
    /// </summary>
    public int grenadePercenAttack = 50;

    public float lungerSpeed=20f;

    /// <summary>
    /// Holds the beam currently in flight. IsAttacking reports true while it exists, and
    /// OnKnockBack destroys it.
    /// </summary>
    private GameObject beamBullet;

    public float beamTime = 1f;

    public GameObject telekinsisBulletPef;

    public AutoGun autoGun;

    public GameObject explosionPref;
    public float explodeRadius = 3f;

    /// <summary>
    /// Reads the team used for the bullets and explosions spawned later.
    /// </summary>
    void Start () {
        teamId = GetComponent<LifeUnit>().teamId;
        enemyMovement = GetComponent<EnemyMovement>();

        animator = GetComponentInChildren<Animator>();

        // Puts the enemy into NONE with a full cooldown, so it cannot attack on its first frame.
        EndAfterAttack();

        if ( autoGun != null)
        {
            // The auto gun's object stays active only for emitters.
            autoGun.gameObject.SetActive(isEmitter);
        }

        // Lungers without their own gun centre measure aim angles from the gun joint.
        if (isLunger && gunCenter == null)
        {
            gunCenter = gunJntRotate;
        }


        if( attackChargeUp == null)
        {
            attackChargeUp = gameObject.GetComponent<AttackChargeUp>();
        }
        if (attackSlash != null)
        {
            attackSlash.SetActive(false);
        }
    }

    /// <summary>
    /// Preloads every prefab this enemy can spawn, including the auto gun's bullet.
    /// </summary>
    public void PreloadBullets()
    {
        if (bulletPref != null)
        {
            InitPreloadBullet(bulletPref);
        }

        if (grenadePref != null)
        {
            InitPreloadBullet(grenadePref);
        }

        if (explosionPref != null)
        {
            InitPreloadBullet(explosionPref);
        }

        if (autoGun != null && autoGun.bulletPref != null)
        {
            InitPreloadBullet(autoGun.bulletPref);
        }
    }

    /// <summary>
    /// On the first call for a prefab name, makes an inactive copy that is destroyed after 0.1 s,
    /// records the name, and recurses into the bullet's impact and muzzle prefabs and the rocket's
    /// explosion prefab, preloading their sounds as well. Returns the copy only on that first call;
    /// for a null prefab or an already known name it returns null.
    /// </summary>
    public static GameObject InitPreloadBullet(GameObject bulletPref)
    {
        if ( bulletPref == null)
        {
            return null;
        }

        if (!preloadBullets.ContainsKey(bulletPref.name))
        {
            GameObject copy = (GameObject)Instantiate(bulletPref);
            copy.SetActive(false);

            Destroy(copy, 0.1f);

            // The name is registered before the recursion below, so a prefab that refers back to
            // itself, directly or through others, ends the recursion instead of looping.
            preloadBullets.Add(bulletPref.name, copy);

            copy.transform.parent = GameManager.instance.bulletsGroup;

            Bullet bullet = copy.GetComponent<Bullet>();
            if (bullet!= null)
            {
                if (bullet.particle_Impact_Prefab != null)
                {
                    InitPreloadBullet( bullet.particle_Impact_Prefab);
                }

                if (bullet.particle_Muzzle_Prefab != null)
                {
                    InitPreloadBullet(bullet.particle_Muzzle_Prefab);
                }

                PreloadSounds(bullet.fireSounds);
                PreloadSounds(bullet.explosionSounds);
            }


            Rocket rocket = copy.GetComponent<Rocket>();
            if (rocket != null && rocket.explodePref != null)
            {
                var explodeEffect = InitPreloadBullet(rocket.explodePref);
                if (rocket.fireSounds != null)
                {
                    PreloadSounds(rocket.fireSounds);
                }
            }
            return copy;
        }

        return null;
    }

    /// <summary>
    /// Plays each named sound once through SoundManager on the GameManager object with the fixed
    /// flags shown. A null array would throw in the foreach.
    /// </summary>
    public static void PreloadSounds(string[] sounds)
    {
        foreach (string sound in sounds)
        {
            SoundManager.Play3dSound(GameManager.instance.gameObject, sound,false,false,0, false, true);
        }
    }

    /// <summary>
    /// The emitter's auto gun is switched off and on together with this component.
    /// </summary>
    void OnDisable()
    {
        if( isEmitter && autoGun != null)
        {
            autoGun.enabled = false;
        }
    }

    void OnEnable()
    {
        if (isEmitter && autoGun != null)
        {
            autoGun.enabled = true;
        }
    }
    
    void Update () {
        // Counts down in every status, so during NONE this is the cooldown running out.
        attackTime -= Time.deltaTime;
        
        if (status == EnemyAttackStatus.PREPARE_ATTACK) {
            AnimatorStateInfo currentBaseState = animator.GetCurrentAnimatorStateInfo (0);
            if (attackTime < 0) {
                // ApplyAttack also waits until the animator has actually entered an attack state,
                // so the strike can come later than attackPrepareTime.
                if (currentBaseState.IsName ("attack") || currentBaseState.IsName("attack1")) {
                    ApplyAttack ();
                }
            }
        }
        
        // A tumbler ends its attack only once it is grounded, even after the timer has run out;
        // other kinds end as soon as the timer does.
        if (status == EnemyAttackStatus.ATTACK && attackTime < 0) {
            if (isTumbler) {
                if (enemyMovement.isGrounded)
                {
                    // On landing, spawns the impact particles, sound and a camera shake before
                    // ending the attack.
                    particle_Tumble = gameObject.InstantiatePrefab(Prefabs.instance.particle_Tumble_Impact, true, true);
                    particle_Tumble.transform.parent = GameManager.instance.bulletsGroup;
                    particle_Tumble.SetSortingOrder(GUIManager.SORTING_ORDER_BULLET);
                    SoundManager.Play3dSound(particle_Tumble, "Sounds/SFX/monster_tumble", true, true, 1f, false, true, 50);
                    CameraController.instance.Shake(0.3f, 0.4f, 1f);

                    particle_Tumble.SetActive(true);
                    particle_Tumble.GetComponent<ParticleSystem>().Play();

                    EndAttack();
                }
            } else {
                EndAttack();
            }
        }
        if (status == EnemyAttackStatus.AFTER_ATTACK && attackTime < 0) {
            EndAfterAttack ();
        }
        
        // Keeps the auto gun facing the same way as the movement each frame.
        if (isEmitter && autoGun!= null)
        {
            autoGun.SetDirection(enemyMovement.direction);
        }
    }

    /// <summary>
    /// Handles the airborne half of the tumble: hovering at the peak, then slamming down onto the
    /// target's height.
    /// </summary>
    void FixedUpdate () {
        if (GetComponent<Rigidbody2D>() == null) {
            return;
        }

        if (isTumbler && status == EnemyAttackStatus.ATTACK) {
            // Acts only once the jump has stopped rising.
            if (GetComponent<Rigidbody2D>().velocity.y <= 0) {
                // attackActiveTime − attackTime is the time since ApplyAttack. Subtracting the
                // rise time gives the time spent at the peak. For example, with an active time of
                // 0.2, a rise of 0.16 and attackTime at −0.1: 0.2 + 0.1 − 0.16 = 0.14, which is
                // past the 0.1 s hover, so the slam starts.
                float tumblerTime = attackActiveTime - attackTime - tumberWaitTime;
                enemyMovement.Stop();
                // For the first 0.1 s at the peak, vertical speed is held at zero so the enemy
                // hangs in the air.
                if (tumblerTime < 0.1f) {
                    enemyMovement.SetVelocityY(0);   
                } else if (!tumberDown) {
                    float fallingSpeed = 40f;
                    // Time to fall from the current height to targetPos.y at 40 units/s. For
                    // example, 6 units above the target gives 0.15 s.
                    float downUntilLandingTime = (transform.position.y - targetPos.y) / fallingSpeed;
                    enemyMovement.SetMovingAttack (Vector3.down * fallingSpeed, downUntilLandingTime);

                    // While slamming, only attackTrigger deals damage; the other damage triggers
                    // have their colliders disabled until EndAttack re-enables them.
                    if (attackTrigger != null) {
                        foreach (var trigger in damageTriggers)
                        {
                            if (trigger.gameObject == attackTrigger)
                            {
                                trigger.gameObject.SetActive(true);
                            }
                            else
                            {
                                trigger.GetComponent<Collider2D>().enabled = false;
                            }
                        }
                    }
                    // Stays set until EndAttack clears it for tumblers.
                    enemyMovement.ignoreTriggerFlatform = true;

                    tumberDown = true;

                    animator.SetTrigger("tumberDown");
                }
            }
        }
    }
    
    /// <summary>
    /// Starts a new attack only when the cooldown is over, and for tumblers only when grounded with
    /// no platform within tumblerHigh above. The status is not checked here, so attackTime alone
    /// gates repeat calls.
    /// </summary>
    public void StartAttack(Vector3 targetPos) {
        if (attackTime > 0) {
            return;
        }

        if (isTumbler && !enemyMovement.isGrounded) {
            return;
        }

        if (isTumbler) {
            int mask = 1<<LayerMask.NameToLayer("Flatform");
            RaycastHit2D hit = Physics2D.Raycast (transform.position, Vector3.up, tumblerHigh, mask);
            
            // A blocked tumbler goes straight to AFTER_ATTACK, so it waits attackEndTime and then
            // a full cooldown before trying again.
            if (hit.collider != null) { 
                EndAttack();
                return;
            }
        }

        this.targetPos = targetPos;
        status = EnemyAttackStatus.PREPARE_ATTACK;
        attackTime = attackPrepareTime;

        // Chooses the variant. Grenaders roll for a grenade. Shooters with meleWhenPressed charge
        // when the target is close and chargeable. A shooter that is both beamer and telekinetic
        // takes a 50% chance of the telekinesis drop.
        attackId = 0;
        if(isGrenader)
        {
            int random = UnityEngine.Random.Range(0, 100);
            if( random < grenadePercenAttack)
            {
                attackId = 1;
            }
            if (animator != null)
            {
                animator.SetInteger("attackId", attackId);
            }
        }
        if (isShooter) {
            if (meleWhenPressed) {
                float dis = Vector3.Distance(targetPos, transform.position);
                if (dis <= meleDistance && isCanCharge(targetPos)) {
                    attackId = 1;
                }
            }

            if (attackId!=1 && isBeamer && isTelekinesis) {
                float rand = UnityEngine.Random.Range(0f, 1f);
                if (rand<0.5f) {
                    attackId = 2;
                }
            }

            if (animator != null) {
                animator.SetInteger("attackId", attackId);
            }
        }
        if (animator != null) {
            animator.SetTrigger("attack");
        }

        // The enemy stands still through the prepare phase whenever that phase has any length.
        if (attackPrepareTime > 0) {
            enemyMovement.Stop();
        }
    }

    /// <summary>
    /// Called from Update when the prepare phase is over. Plays the attack sound, switches to
    /// ATTACK with attackActiveTime on the clock, then runs the behaviour for each set kind flag.
    /// </summary>
    protected void ApplyAttack()
    {
        
        string name = gameObject.name;
        name = name.ToLower();
        // These two names use a random punch from a fixed list instead of a name-based sound.
        if (name == "thehero" || name == "thehero3")
        {
            string[] sounds = new string[] { "Sounds/SFX/hero_punch_01", "Sounds/SFX/hero_punch_02", "Sounds/SFX/hero_punch_03" };
            SoundManager.Play3dSound(gameObject, sounds, true, true, 1f, false, true, 50);
        }
        else
        {
            // Builds the path from the lower-cased object name and attackId. For example, an
            // object named "Clown" with attackId 0 gives ".../monster_clown_atk_0", and the branch
            // below then appends "_0" or "_1".
            string sound = "Sounds/SFX/monster_" + name + "_atk_" + attackId;

            if (name.Contains("flyingdroid") || name.Contains("laserturret") || name.Contains("riflesoldier") || name.Contains("teddybear") || name.Contains("matryoshkamother") || name.Contains("windupfrog"))
            {
                // The integer range excludes its maximum, so the suffix is 0, 1 or 2.
                int rand1 = UnityEngine.Random.Range(0, 3);
                sound += "_" + rand1;
            }
            else if (name.Contains("clown"))
            {
                int rand1 = UnityEngine.Random.Range(0, 2);
                sound += "_" + rand1;
            }

            SoundManager.Play3dSound(gameObject, sound, true, true, 1f, false, true, 50);
        }

        if (enemySlash != null) {
            enemySlash.isAttacking = true;
        }
        if (attackSlash != null) {
            attackSlash.SetActive(true);
            attackSlash.GetComponent<ParticleSystem>().Play (true);
        }
        attackTime = attackActiveTime;
        status = EnemyAttackStatus.ATTACK;


        if (isCharger) {
            ChargerAttack();

        }
        // The tumbler rises at 25 units/s for tumblerHigh/25 seconds. horisonTime actually holds a
        // horizontal speed chosen to cover the x gap during that rise. For example, tumblerHigh 4
        // gives 0.16 s, and a gap of 8 gives a side speed of 50 in the facing direction.
        if (isTumbler) {
            float dis = Mathf.Abs(transform.position.x - targetPos.x);

            float flyingSpeed = 25f;
            float upUntilDownTime = tumblerHigh / flyingSpeed;
            float horisonTime = dis / upUntilDownTime;
            float sideSpeed = (horisonTime) * enemyMovement.direction;

            enemyMovement.SetMovingAttack (new Vector2(sideSpeed, flyingSpeed), upUntilDownTime);
            // Saved for FixedUpdate to tell the rise from the peak.
            tumberWaitTime = upUntilDownTime;
            tumberDown = false;
            enemyMovement.ignoreTriggerFlatform = true;
        }

        // Shooters restart the charge-up indicator. Both early returns below skip the sticky lunge
        // at the end of this method.
        if(isShooter)
        {
            if(attackChargeUp != null)
            {
                attackChargeUp.resetCharging();
            }
            if(isGrenader)
            {
                if(attackId == 1)
                {
                    StartCoroutine(SpawnGrenadeDelay(grenadeSpawnDelay));
                }
                else
                {
                    SpawnBullets();
                }
                return;

            } else if (meleWhenPressed && attackId == 1) {
                ChargerAttack();
                return;
            } else if (isBeamer || isTelekinesis) {
                // The beam fires only for variant 0 and the telekinesis drop only for variant 2.
                if (attackId == 0) {
                    SpawnBeam();
                }

                if (attackId == 2) {
                    SpawnTelekenisis(targetPos);
                }
            } else {
                SpawnBullets();
            }
        }
        else if (isLunger)
        {
            // The lunge aims one unit above the target point. Flight time is the distance over
            // lungerSpeed plus 10%, and it replaces the active timer so ATTACK lasts for the whole
            // lunge. For example, a distance of 10 at speed 20 gives 0.55 s.
            Vector3 target = targetPos + Vector3.up;
            Vector3 lungerDirection = (target - transform.position).normalized;
            Vector3 force = lungerDirection * lungerSpeed;

            enemyMovement.SetJump(force.y, 0);

            float flyingTime = Vector3.Distance(target, transform.position) / lungerSpeed *1.1f;
            enemyMovement.SetMovingAttack(force, flyingTime);

            enemyMovement.ignoreTriggerFlatform = true;

            attackTime = flyingTime;

            if (attackTrigger != null)
            {
                attackTrigger.gameObject.SetActive(true);
            }
        }
        // Sticky movers perform the same lunge, but without the jump, the trigger or the platform
        // flag.
        if (enemyMovement.isSticky)
        {
            Vector3 target = targetPos + Vector3.up;
            Vector3 lungerDirection = (target - transform.position).normalized;
            Vector3 force = lungerDirection * lungerSpeed;
            float flyingTime = Vector3.Distance(target, transform.position) / lungerSpeed * 1.1f;
            enemyMovement.SetMovingAttack(force, flyingTime);
            attackTime = flyingTime;
        }
    }

    /// <summary>
    /// Moves horizontally in the facing direction for the current attackTime, which is
    /// attackActiveTime when called from ApplyAttack, with attackTrigger enabled for the charge.
    /// </summary>
    void ChargerAttack() {
        if (attackTrigger != null) {
            attackTrigger.SetActive (true);
        }

        enemyMovement.SetMovingAttack (new Vector2(chargeSpeed*enemyMovement.direction,0), attackTime);
    }

    /// <summary>
    /// Shot i starts after attackActiveTime/bulletCountPerShot·i seconds. For example, 3 shots in
    /// 0.2 s leave at 0, 0.067 and 0.133 s, all inside the active window.
    /// </summary>
    protected void SpawnBullets() {
        for (int i=0; i < bulletCountPerShot; i++) {
            StartCoroutine(SpawnBulletDelay (attackActiveTime/bulletCountPerShot*i));
        }
    }

    /// <summary>
    /// Spawns the grenade after the delay, whatever the status is by then. The integer range gives
    /// a horizontal speed of 8 or 9 in the facing direction, plus 10 upward.
    /// </summary>
    protected IEnumerator SpawnGrenadeDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        GameObject bulletObj = (GameObject)Instantiate(grenadePref);
        
        bulletObj.transform.position = grenadeSpawnPos.position;
        bulletObj.GetComponent<Rigidbody2D>().velocity= new Vector2(UnityEngine.Random.Range(8, 10)*enemyMovement.direction, 10);
        
        Bomb grenade = bulletObj.GetComponent<Bomb>();
    }

    IEnumerator SpawnBulletDelay(float delay) {
        yield return new WaitForSeconds(delay);

        // A shot whose delay outlasts the ATTACK phase is dropped.
        if (status == EnemyAttackStatus.ATTACK) {
            float angle = 0;
            // Only lungers aim. They read the gun joint's angle, or compute the angle when there
            // is no joint, and add up to ±4° of spread; every other enemy fires at angle 0,
            // straight ahead.
            if (isLunger)
            {
                if (gunJntRotate != null)
                {
                    angle = gunJntRotate.localRotation.eulerAngles.z;
                    angle -= gunJntAngleOffset;
                }
                else
                {
                    angle = GetAngleToTarget(targetPos + Vector3.up);
                }

                angle += UnityEngine.Random.Range(-4f, 4f);
            }

            // An object named exactly "Tank" fires homing rockets instead of bullets.
            if(this.name == "Tank")
            {
                InitMissile(bulletSpawnPos.position, angle);
            }
            else
            {
                InitBullet(bulletSpawnPos.position, angle);
            }
        }
    }

    /// <summary>
    /// Drops the telekinesis projectile from 20 units above the target point.
    /// </summary>
    private void SpawnTelekenisis(Vector3 targetPos) {
        GameObject bullet = (GameObject)Instantiate (telekinsisBulletPef);
        bullet.transform.parent = GameManager.instance.bulletsGroup;
        bullet.transform.position = targetPos + Vector3.up * 20;

        BrickBullet bulletScript = bullet.GetComponent<BrickBullet> ();
    }

    /// <summary>
    /// The beam follows bulletSpawnPos and lives for beamTime. The animator's beam flag is cleared
    /// after the same delay by GameManager.
    /// </summary>
    private void SpawnBeam() {
        beamBullet = (GameObject)Instantiate(bulletPref);
        beamBullet.transform.parent = GameManager.instance.bulletsGroup;
        beamBullet.transform.localPosition = bulletSpawnPos.position;
        beamBullet.transform.localScale = Vector3.one;

        HeroLazerBeam beam = beamBullet.GetComponent<HeroLazerBeam>();
        beam.spawnPos = bulletSpawnPos;
        beam.liveTime = beamTime;
        beam.direction = enemyMovement.direction;

        animator.SetBool("beam",true);
        
        GameManager.instance.StartDelay(beamTime,()=> {
            animator.SetBool("beam",false);
        });
    }

    /// <summary>
    /// Angle 0 fires along the facing direction, and a positive angle points downward because y =
    /// −sin. For example, angle 30 while facing left gives x = −0.866, y = −0.5 and z rotation
    /// −30·−1 + 180 = 210. A bullet speed of 0 defaults to 10.
    /// </summary>
    private Bullet InitBullet(Vector3 pos, float angle) {
        GameObject bullet = (GameObject)Instantiate ( bulletPref);
        bullet.transform.parent = GameManager.instance.bulletsGroup;

        Bullet bulletScript = bullet.GetComponent<Bullet> ();
        bulletScript.transform.position = pos;
        bulletScript.teamId = teamId;
        bulletScript.parent = bulletSpawnPos;
        if (bulletScript.speed == 0) {
            bulletScript.speed = 10;
        }
        bulletScript.damage = damage;
    
        float y = -Mathf.Sin (Mathf.Deg2Rad * angle);
        float x = Mathf.Cos (Mathf.Deg2Rad * angle) * enemyMovement .direction;
            
        Vector3 eulerAngle = bulletScript.transform.localRotation.eulerAngles;
        eulerAngle.z = -angle * enemyMovement.direction;
        if (enemyMovement.direction<0) {
            eulerAngle.z+=180;
        }
        
        bulletScript.transform.localRotation = Quaternion.Euler (eulerAngle);
        
        Vector3 velocity = (new Vector3(x,y,0)).normalized*bulletScript.speed;

        // For bullets affected by gravity, adds upward speed g·scale·t/2, where t is the
        // horizontal flight time to targetPos, so the arc comes back to launch height above the
        // target. For example, a gap of 10 at vx 10 gives t = 1, and with gravity −9.81 at scale 1
        // adds 4.9 upward.
        if (bulletScript.GetComponent<Rigidbody2D>().gravityScale != 0) {
            float dis = Mathf.Abs(pos.x-targetPos.x);
            float flyingTime = Mathf.Abs(dis/velocity.x);

            velocity += Vector3.up*flyingTime* bulletScript.GetComponent<Rigidbody2D>().gravityScale* -Physics2D.gravity.y/2;
        }
        
        bulletScript.SetVelocity (velocity);

        return bulletScript;
    }
    
    /// <summary>
    /// Faces the rocket right or rotated 180° to match the facing direction and homes it on the
    /// player character when one exists. The speed is fixed at 10.
    /// </summary>
    private Rocket InitMissile(Vector3 pos, float angle) {
        GameObject bullet = (GameObject)Instantiate ( bulletPref);
        bullet.transform.parent = GameManager.instance.bulletsGroup;
        
        Rocket bulletScript = bullet.GetComponent<Rocket> ();
        bulletScript.transform.position = pos;
        bulletScript.teamId = teamId;
        if( enemyMovement.direction == 1)
        {
            bulletScript.transform.rotation = Quaternion.Euler(new Vector3(0,0,0));
        }
        else
        {
            bulletScript.transform.rotation = Quaternion.Euler(new Vector3(0,0,180));
        }
        if( Character.instance!= null)
            bulletScript.target = Character.instance.transform;

        bulletScript.speed = 10;
        bulletScript.damage = damage;
        

        return bulletScript;
    }

    /// <summary>
    /// Moves to AFTER_ATTACK with attackEndTime on the clock and restores the damage triggers to
    /// their state before the slam. Tumblers get gravity scale 1 back and the platform flag
    /// cleared. An exploder blows itself up here.
    /// </summary>
    protected void EndAttack() {
        if (enemySlash != null) {
            enemySlash.isAttacking = false;
        }
        attackTime = attackEndTime;
        status = EnemyAttackStatus.AFTER_ATTACK;


        if (attackTrigger != null) {
            foreach (var trigger in damageTriggers)
            {
                if (trigger.gameObject == attackTrigger)
                {
                    trigger.gameObject.SetActive(false);
                }
                else
                {
                    trigger.GetComponent<Collider2D>().enabled = true;
                }
            }
        }
        
        enemyMovement.Stop();

        if (isTumbler) {
            enemyMovement.ignoreTriggerFlatform = false;
            GetComponent<Rigidbody2D> ().gravityScale = 1;
        }

        if (isExploder)
        {
            Explode();
        }
    }

    /// <summary>
    /// Cooldown = 1/attackSpeed − (attackActiveTime + attackEndTime), so the whole cycle lasts one
    /// attack period. If the phase times exceed the period, the result is negative and the next
    /// attack may start at once.
    /// </summary>
    protected void EndAfterAttack() {

        status = EnemyAttackStatus.NONE;
        attackTime = 1f/attackSpeed - (attackActiveTime+attackEndTime);

        if (attackChargeUp != null)
        {
            attackChargeUp.startCharging(attackTime);
        }
        

        // If this tumble never reached its slam, as when it is cancelled during prepare or on the
        // first call from Start, the tumberDown trigger is still fired, once.
        if (isTumbler && !tumberDown) {
            tumberDown = true;

            animator.SetTrigger("tumberDown");
        }
    }

    /// <summary>
    /// Beamers count as attacking while their beam exists; otherwise any status except NONE counts.
    /// </summary>
    public bool IsAttacking() {
        if (isBeamer && beamBullet != null) {
            return true;
        } else {
            return status == EnemyAttackStatus.PREPARE_ATTACK || status == EnemyAttackStatus.ATTACK || status == EnemyAttackStatus.AFTER_ATTACK;
        }
    }

    /// <summary>
    /// The cast expects the collider to be a BoxCollider2D. Passes when the enemy is not fronted,
    /// the target is within attackRange horizontally, and the target's y lies between the enemy's y
    /// − 2 and y + collider height. For example, height 3 at y 0 gives −2 to 3.
    /// </summary>
    private bool isCanCharge(Vector3 targetPos) {
        float length = ((BoxCollider2D)GetComponent<Collider2D>()).size.y;
        
        bool isCanAttack = true;
        
        isCanAttack = isCanAttack && (!enemyMovement.isFronted);
        isCanAttack = isCanAttack && (Mathf.Abs (transform.position.x - targetPos.x) <= attackRange);
        isCanAttack = isCanAttack && (transform.position.y <= targetPos.y + 2);
        isCanAttack = isCanAttack && (transform.position.y >= targetPos.y - length);

        return isCanAttack;
    }

    /// <summary>
    /// Steps run in order and later ones overwrite earlier results: the beam or telekinesis case
    /// and the lunger checks set the answer outright.
    /// </summary>
    public bool isCanAttack(Vector3 targetPos) {
        bool isCanAttack = true;
        
        float range = attackRange;
        
        // Measured to one unit above the target, the same point that the lunges and sticky moves
        // aim at.
        float distance = Vector3.Distance(transform.position, targetPos + Vector3.up);

        if (enemyMovement.isSticky)
        {
            if (enemyMovement.IsStickyCanMoveTo(targetPos + Vector3.up, enemyMovement.GetStickyCanMoveDirections()))
            {
                return distance <= range;
            }
            else
            {
                return false;
            }
        }

        float distanceX = Mathf.Abs(transform.position.x - targetPos.x);

        if (distanceX> attackRange) {
            return false;
        }

        if (isCharger) {

            isCanAttack = isCanAttack && (!enemyMovement.isFronted);
            isCanAttack = isCanAttack && isCanCharge(targetPos);
        }
        if (isShooter && !isLunger) {
            
            if (isBeamer || isTelekinesis) {
                isCanAttack = true;
            } else {
                // A plain shooter fires only when its spawn point is between the target's y and 4
                // units above it.
                isCanAttack = isCanAttack && (bulletSpawnPos.position.y >= targetPos.y && bulletSpawnPos.position.y <= targetPos.y + 4);
            }
        }
        if (isTumbler) {
            if (!enemyMovement.isGrounded) {
                return false;
            }
            
            // Tumblers need some distance to jump. With range 4, only horizontal gaps from 2 to 4
            // pass, which matches the spots GetPostionToAttack picks for them.
            if (distanceX < range/2) {
                isCanAttack = false;
            }
        }

        if (isLunger)
        {
            var angle = GetAngleToTarget(targetPos);
            
            if( isShooter)
            {
                // The gun must already point within 15° of the target, or the target must be
                // closer than 4 units. The spawn point then needs 1 unit of clear space outward
                // along the barrel on the Flatform layer.
                if (gunJntRotate != null)
                {
                    var gunEulerAngle = gunJntRotate.localRotation.eulerAngles;
                    angle += gunJntAngleOffset;
                    
                    float angelDif = Mathf.Abs(gunEulerAngle.z - angle);

                    // Wraps the difference across 0/360. For example, gun 350 and target 10 give
                    // 340, which becomes 20.
                    if (angelDif > 180)
                    {
                        angelDif = Mathf.Abs(angelDif - 360);
                    }

                    if (angelDif < 15 || Vector3.Distance(transform.position, targetPos) < 4)
                    {
                        isCanAttack = true;
                    }
                    else
                    {
                        isCanAttack = false;
                    }

                    if (isCanAttack)
                    {
                        //need also check the block between gun and bullet spawn

                        int mask = 1 << LayerMask.NameToLayer("Flatform");

                        RaycastHit2D hit = Physics2D.Raycast(bulletSpawnPos.position, (bulletSpawnPos.position - gunCenter.position) , 1, mask);

                        if (hit.collider != null)
                        {
                            isCanAttack = false;
                        }
                    }
                }
            }
            else if(angle <= attackAngleMax && angle >= attackAngleMin)
            {
                isCanAttack = true;
            }
            else
            {
                isCanAttack = false;
            }
        }

        // Vector3.Angle is unsigned, so flyers accept a target 45–70° or 110–135° from the right,
        // either above or below.
        if(enemyMovement.isFlyer)
        {
            isCanAttack = isCanAttack && (distance <= range);

            float angle = Vector3.Angle ((targetPos - transform.position), Vector3.right);

            isCanAttack = isCanAttack && ((angle<135 && angle >110) || (angle<70 && angle >45));
        }

        return isCanAttack;
    }
    
    /// <summary>
    /// Returns where this enemy should stand to attack. Later kind checks overwrite earlier ones,
    /// and sticky movers return at once.
    /// </summary>
    public Vector3 GetPostionToAttack(GameObject target) {
        Vector3 positionToAttack = transform.position;
        if (enemyMovement.isFlyer) {
            float distance = Vector3.Distance (transform.position, target.transform.position);
            float angle = 0;
            int rand = UnityEngine.Random.Range (0, 2);
            // Places flyers at distance attackRange − 1 from the target. The integer range gives
            // −135 to −111 or −70 to −46. For example, −120 with range 4 gives an offset of (−1.5,
            // 2.6), up and to the left.
            if (transform.position.x < targetPos.x) {
                angle = UnityEngine.Random.Range (-135, -110);
            } else {
                angle = UnityEngine.Random.Range (-70, -45);
            }
            
            positionToAttack.x = Mathf.Cos(angle * Mathf.Deg2Rad) * (attackRange - 1);
            positionToAttack.y = -Mathf.Sin(angle * Mathf.Deg2Rad) * (attackRange - 1);
            positionToAttack += target.transform.position;

            // Keeps the spot 2 units below the room's top, measured in blocks times blockSize.
            if (positionToAttack.y > (Room.instance.roomData.height * Map.blockSize - 2)) {
                positionToAttack.y = (Room.instance.roomData.height * Map.blockSize - 2);
            }
        }

        // Walkers keep their current x unless they are farther than attackRange from the target,
        // in which case x is pulled to that edge.
        if (enemyMovement.isWalker) {
            if (transform.position.x < target.transform.position.x - attackRange) {
                positionToAttack.x = target.transform.position.x - attackRange;
            }
            if (transform.position.x > target.transform.position.x + attackRange) {
                positionToAttack.x = target.transform.position.x + attackRange;
            }
        }

        // Tumblers pick a random side at a distance from range/2 to range, the band that
        // isCanAttack accepts.
        if (isTumbler) {
            positionToAttack.x = ((UnityEngine.Random.Range(0, 2) == 0 ? 1 : -1)) * 
                UnityEngine.Random.Range(attackRange/2, attackRange) +
                target.transform.position.x;
        }

        if( enemyMovement.isSticky)
        {
            var positionToAttactSticky = target.transform.position + Vector3.up;
            return positionToAttactSticky;
        }

        return positionToAttack;
    }


    /// <summary>
    /// Turns the gun joint of shooting lungers toward the target, except while dashing. Each call
    /// moves it by Time.deltaTime·10 of the way, so it eases over frames. A null target drives the
    /// aim back to 0 plus the offset.
    /// </summary>
    public void LockTarget(GameObject target) {
        if (gunJntRotate == null) {
            return;
        }

        if (isLunger && isShooter) {
            if (enemyMovement.IsDashing())
            {
                return;
            }
            float angle = 0f;
            
            if (target != null) {
                if (!enemyMovement.isFlyer)
                {
                    enemyMovement.LookAtPos(target.transform.position);
                }

                angle = GetAngleToTarget(target.transform.position + Vector3.up);
                
                if (angle > attackAngleMax) {
                    angle = attackAngleMax;
                }
                if (angle < attackAngleMin) {
                    angle = attackAngleMin;
                }
            }
            
            Vector3 eulerAngle = gunJntRotate.localRotation.eulerAngles;
            
            angle += gunJntAngleOffset;
            
            eulerAngle.z = angle;
            
            gunJntRotate.localRotation = Quaternion.Lerp(gunJntRotate.transform.localRotation, Quaternion.Euler(eulerAngle), Time.deltaTime*10);
        }
    }

    /// <summary>
    /// Unsigned angle between the facing direction and the line from gun centre to target, made
    /// negative when the target is above. Facing right, a target straight up gives a cross product
    /// z of +1, so the result is −90; facing left gives the same. This matches InitBullet's
    /// downward-positive convention. Returns 0 when there is no gun centre.
    /// </summary>
    float GetAngleToTarget(Vector3 targetPos)
    {
        if (gunCenter == null)
        {
            return 0;
        }

        Vector3 currentTargetDirection = targetPos - gunCenter.position;
        currentTargetDirection.z = 0;
        float angle = Vector3.Angle(GetCurrentDirection(), currentTargetDirection);

        if (Vector3.Cross(GetCurrentDirection(), currentTargetDirection).z  * enemyMovement.direction > 0 )
        {
            angle = -angle;
        }
        
        return angle;
    }

    Vector3 GetCurrentDirection()
    {
        if (enemyMovement.direction == 1)
        {
            return Vector3.right;
        }
        else
        {
            return Vector3.left;
        }
    }


    /// <summary>
    /// Disables the body's damage colliders and spawns the explosion with this enemy's damage, team
    /// and radius. It then destroys the enemy and, after 2 s, the explosion. explosionPref must
    /// carry a DamageTrigger and a CircleCollider2D.
    /// </summary>
    void Explode()
    {
        foreach (var trigger in damageTriggers)
        {
            trigger.GetComponent<Collider2D>().enabled = false;
        }

        

        GameObject explosionObj = (GameObject)Instantiate(explosionPref);
        explosionObj.transform.position = transform.position;
        DamageTrigger explosion = explosionObj.GetComponent<DamageTrigger>();

        explosionObj.transform.parent = GameManager.instance.bulletsGroup;

        explosion.damage = damage;
        explosion.teamId = teamId;
        explosionObj.GetComponent<CircleCollider2D>().radius = explodeRadius;

        Destroy(gameObject);
        Destroy(explosionObj,2.0f);
    }

    /// <summary>
    /// Exploders also blow up when they die. The auto gun is told the owner died.
    /// </summary>
    public void OnDie()
    {
        if( isExploder)
        {
            Explode();
        }

        if (autoGun != null)
        {
            autoGun.died = true;
        }
    }

    /// <summary>
    /// Any beam is always cancelled. The attack itself is cancelled only in the prepare phase,
    /// going straight to NONE with a fresh cooldown; ATTACK and AFTER_ATTACK run on.
    /// </summary>
    public void OnKnockBack(bool stopAttacking)
    {
        if (beamBullet!= null)
        {
            Destroy(beamBullet);
            animator.SetBool("beam",false);
        }
        
        if (stopAttacking && status == EnemyAttackStatus.PREPARE_ATTACK)
        {
            EndAfterAttack();
        }
    }
    
    /// <summary>
    /// The auto gun's object is destroyed together with this enemy.
    /// </summary>
    void OnDestroy()
    {
        if (autoGun != null)
        {
            Destroy(autoGun.gameObject);
        }
    }
}
