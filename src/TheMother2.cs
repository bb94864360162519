/*
 * A boss that extends TheMother and switches between two modes. In wisp mode it flies freely and
 * runs the inherited attack updates. In window mode it hides and only appears at spawned window
 * objects to shoot. Start builds the windows, caches two animators and the hitbox, then enters
 * wisp mode. When a hit drops health to changeSpawnPosHealth, the boss flies to the nearest window
 * and switches to window mode for a random time, then reappears at a come-in position in wisp
 * mode. After death, Update only lifts the boss to the ceiling before loading the next stage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TheMother2 : TheMother
{
    /// <summary>
    /// Each entry of windowIds indexes this array; windowPositions and windowScales are read by the
    /// same loop counter, so they need at least as many entries as windowIds.
    /// </summary>
    public GameObject[] windownPrefabs;
    public int[] windowIds;
    public Vector3[] windowPositions;
    public Vector3[] windowScales;
    /// <summary>
    /// Candidate positions where the boss reappears when window mode ends.
    /// </summary>
    public Vector3[] comeinPositions;
    public GameObject homingMissilePref;
    float windowAttackTime;
    /// <summary>
    /// SetMode overwrites this with the mode-specific value, so the value here only seeds the first
    /// countdown in Start.
    /// </summary>
    public float WindowAttackCooldown = 30;
    public float SaveFalledEnemiesCooldown = 5;
    float saveFalledEnemiesTime;

    List<WindowMother> windows = new List<WindowMother>();

    /// <summary>
    /// This class only reads Count: a non-empty list makes a random window open every
    /// SaveFalledEnemiesCooldown seconds.
    /// </summary>
    public List<GameObject> falledEnemies = new List<GameObject>();
    private MotherMode mode;

    float shooterAttackTime;
    public float shooterAttackCooldown = 15;
    /// <summary>
    /// One entry is picked at random as the length of each window-mode phase, so it must not be
    /// empty.
    /// </summary>
    public float[] WispModeDuration;
    /// <summary>
    /// Remaining seconds of the current window-mode phase.
    /// </summary>
    public float wispModeTime;

    public float SpawnCreepCooldownWindowMode;
    public float SpawnCreepCooldownWispMode;
    public float WindowAttackCooldownWindowMode;
    public float WindowAttackCooldownWispMode;
    public int CreepCountMaxWindowMode;
    public int CreepCountMaxWispMode;

    Animator animator1;
    Animator animator2;
    Transform hitbox;

    enum MotherMode
    {
        Wisp,
        Window
    }

    public override void Start()
    {
        base.Start();
        InitWindows();
        // Disables the room's "Bottom" bounds object.
        Room.instance.bounds.FindChild("Bottom").gameObject.SetActive(false);

        windowAttackTime = Random.Range(WindowAttackCooldown / 2, WindowAttackCooldown);
        // The chained assignments also set the inherited animator field; SetMode at the end of
        // Start replaces it with the animator for the mode.
        animator1 = animator = transform.FindChild("Animation").GetComponent<Animator>();
        animator2 = animator = transform.FindChild("Animation2").GetComponent<Animator>();

        hitbox = transform.FindChild("Hitbox");
        SetMode(MotherMode.Wisp);
    }

    /// <summary>
    /// Only one animator object is active at a time. In window mode even that one is hidden and the
    /// hitbox is off until an attack shows them.
    /// </summary>
    void SetMode(MotherMode mode)
    {
        this.mode = mode;
        animator1.gameObject.SetActive(false);
        animator2.gameObject.SetActive(false);
        animator = (this.mode == MotherMode.Wisp) ? animator1 : animator2;
        animator.gameObject.SetActive(true);
        transform.localRotation = Quaternion.identity;
        missileSpawnPos = animator.transform.FindChild("MissileSpawnPos");
        if (mode == MotherMode.Window)
        {
            // The int overload of Random.Range excludes the upper bound, so any index can be
            // chosen.
            wispModeTime = WispModeDuration[Random.Range(0, WispModeDuration.Length)];
            animator.gameObject.SetActive(false);
            SetBoxEnable(false);
            shooterAttackTime = Random.Range(shooterAttackCooldown / 2, shooterAttackCooldown);
            SpawnCreepCooldown = SpawnCreepCooldownWindowMode;
            WindowAttackCooldown = WindowAttackCooldownWindowMode;
            CreepCountMax = CreepCountMaxWindowMode;
            animator.transform.localPosition = new Vector3(0, 0, -5);
        }
        else
        {
            SpawnCreepCooldown = SpawnCreepCooldownWispMode;
            WindowAttackCooldown = WindowAttackCooldownWispMode;
            CreepCountMax = CreepCountMaxWispMode;
            SetBoxEnable(true);
            animator.transform.localPosition = new Vector3(0, 0, -10);
        }
    }

    void EnableDamageTriggerForWindows(bool enable)
    {
        foreach (var window in windows)
        {
            if (enable)
            {
                var dt = window.gameObject.AddComponent<DamageTrigger>();
                dt.teamId = 1;
                dt.damage = 20;
            }
            else
            {
                Destroy(window.GetComponent<DamageTrigger>());
            }
        }
    }

    public override void Update()
    {
        // SetDie destroys lifeUnit, so a null here means the boss is dead and only the ascent
        // runs.
        if (lifeUnit == null)
        {
            UpdateFlyUp();
            return;
        }

        if (mode == MotherMode.Wisp)
        {
            if (flyingOut)
            {
                UpdateFlyOut();
            }
            else
            {
                UpdateMovement();
                UpdateCharger();
                UpdateMissileShooter();
                UpdateBombDroper();
                UpdateCreepSpawner();
                UpdateWindowAttacker();
            }
        }
        else
        {
            if (wispModeTime > 0)
            {
                wispModeTime -= Time.deltaTime;
                UpdateShooterAttack();
                UpdateCreepSpawner();
                UpdateWindowAttacker();
            }
            else
            {
                // Waits until any running attack has hidden the animator before switching back, so
                // a shot or window attack is not cut short.
                if (!animator.gameObject.activeSelf)
                {
                    SetMode(MotherMode.Wisp);
                    var pos = comeinPositions[Random.Range(0, comeinPositions.Length)];
                    var closedWindow = FindClosedWindow(pos);
                    transform.position = pos;
                    closedWindow.SetOpen();
                    // Sets the next threshold for leaving wisp mode. For example, health 800 with
                    // a drawn damage of 150 gives a threshold of 650.
                    changeSpawnPosHealth = lifeUnit.health - Random.Range(ChangeSpawnPosDamage[0], ChangeSpawnPosDamage[1]);
                }
            }
        }
    }

    void SetBoxEnable(bool enable)
    {
        hitbox.GetComponent<Collider2D>().enabled = enable;
    }

    void UpdateShooterAttack()
    {
        if (shooterAttackTime > 0)
        {
            shooterAttackTime -= Time.deltaTime;
        }
        else
        {
            // If an attack is still visible, it retries in 2 to 3 seconds instead of waiting a
            // full cooldown.
            if (!animator.gameObject.activeSelf)
            {
                StartShooterAttack();
                shooterAttackTime = shooterAttackCooldown;
            }
            else
            {
                shooterAttackTime = Random.Range(2f, 3f);
            }
        }
    }

    /// <summary>
    /// Moves the boss to the window nearest the player and shows it; the coroutine runs the rest of
    /// the attack.
    /// </summary>
    void StartShooterAttack()
    {
        var closedWindow = FindClosedWindow(Character.instance.transform.position);
        transform.position = closedWindow.GetCenterPosition();
        animator.gameObject.SetActive(true);
        StartCoroutine(ShootAttack(closedWindow));
    }

    /// <summary>
    /// Timeline: 1 s wait, open the window, enable the hitbox, 1 s of charging, wait for the loop
    /// state, fire a pattern, then hide after 3 s. The lifeUnit checks stop the sequence if the
    /// boss died while waiting.
    /// </summary>
    IEnumerator ShootAttack(WindowMother closedWindow)
    {
        yield return new WaitForSeconds(1);
        closedWindow.SetOpen(4);

        SetBoxEnable(true);
        animator.SetTrigger("shootMissile");
        animator.SetFloat("missileChargingTime", 1);
        yield return new WaitForSeconds(1);
        animator.SetFloat("missileChargingTime", 0);
        while (!animator.GetCurrentAnimatorStateInfo(0).IsName("TM1_shoot_magic_missile_loop"))
        {
            yield return null;
        }
        if (lifeUnit == null)
            yield break;

        // randomly select a pattern
        var n = Random.Range(0, 3);
        if (n == 0)
        {
            var angle = GetAngleToTarget(target.position + Vector3.up);
            // Integer jitter of -6 to 5 degrees around the aim one unit above the target.
            angle += Random.Range(-6, 6);
            InitBullet(missileSpawnPos.position, angle);
        }
        else if (n == 1)
        {
            StartCoroutine(ShootHomingRocket(3));
        }
        else
        {
            float angle = 0;
            // Ten bullets 36 degrees apart (0, 36, …, 324) form a full ring.
            for (int i = 0; i < 10; ++i)
            {
                InitBullet(missileSpawnPos.position, angle);
                angle += 36;
            }
        }

        yield return new WaitForSeconds(3);
        if (lifeUnit == null)
            yield break;

        SetBoxEnable(false);
        animator.gameObject.SetActive(false);
    }

    /// <summary>
    /// Spawns count rockets half a second apart at the current spawn point, each homing on the
    /// character; a count of 3 spans about one second.
    /// </summary>
    IEnumerator ShootHomingRocket(int count)
    {
        int i = 0;
        while (i < count)
        {
            var rocket = Instantiate(homingMissilePref) as GameObject;
            rocket.transform.parent = GameManager.instance.bulletsGroup;
            rocket.transform.position = missileSpawnPos.position;
            rocket.GetComponent<Rocket>().target = Character.instance.transform;
            yield return new WaitForSeconds(0.5f);
            i++;
        }
    }

    void UpdateWindowAttacker()
    {
        if (windowAttackTime > 0)
        {
            windowAttackTime -= Time.deltaTime;
        }
        else
        {
            if (!animator.gameObject.activeSelf)
            {
                // Uses the first activated window in list order. If none is activated, the timer
                // stays at or below zero and the search repeats on the next frame.
                foreach (var w in windows)
                {
                    if (w.actived)
                    {
                        transform.position = w.GetCenterPosition();
                        animator.gameObject.SetActive(true);
                        w.AddDamageTrigger(20);
                        GameManager.instance.StartDelay(1.7f, () => { animator.SetTrigger("openWindow"); });
                        w.StartOpen();
                        // The animator stays visible until the window reports it has closed.
                        w.OnWindowClosed = () =>
                        {
                            animator.gameObject.SetActive(false);
                        };
                        windowAttackTime = WindowAttackCooldown;
                        break;
                    }
                }
            }
            else
            {
                windowAttackTime = Random.Range(2f, 3f);
            }
        }

        // An independent timer that runs every frame this method is called, in either mode.
        if (saveFalledEnemiesTime > 0)
        {
            saveFalledEnemiesTime -= Time.deltaTime;
        }
        else
        {
            saveFalledEnemiesTime = SaveFalledEnemiesCooldown;
            if (falledEnemies.Count > 0)
            {
                var w = windows[Random.Range(0, windows.Count)];
                w.StartOpen();
            }
        }
    }

    /// <summary>
    /// Creates one window per id, placed and scaled by the same index, parented to the room and
    /// linked back to this boss.
    /// </summary>
    void InitWindows()
    {
        int n = 0;
        foreach (var id in windowIds)
        {
            var prefab = windownPrefabs[id];
            var obj = Instantiate(prefab) as GameObject;
            obj.transform.position = windowPositions[n];
            obj.transform.parent = Room.instance.transform;
            obj.transform.localScale = windowScales[n];

            var window = obj.GetComponent<WindowMother>();
            window.mother = this;

            windows.Add(window);
            n++;
        }
    }

    public override GameObject SpawnEnemy(string enemyName, Vector3 position)
    {
        GameObject spawned = base.SpawnEnemy(enemyName, position);
        // Tags each spawned enemy with a link back to this boss.
        var enemyMotherScript = spawned.AddComponent<EnemyOfMother>();
        enemyMotherScript.mother = this;
        return spawned;
    }

    public override void SetKnockBack()
    {
        if (flyingOut)
        {
            return;
        }

        animator.SetTrigger("hit");

        // Leaving wisp mode is triggered only by a hit that brings health to or below the
        // threshold set when wisp mode last began.
        if (mode == MotherMode.Wisp && lifeUnit.health <= changeSpawnPosHealth)
        {
            flyOutSpeed = 20;
            var w = FindClosedWindow(transform.position);
            flyOutPosition = w.GetCenterPosition();
            flyOutPosition.z = transform.position.z;
            flyingOut = true;
            // A temporary zero-gravity body drives the flight; UpdateFlyOut removes it on arrival.
            gameObject.AddComponent<Rigidbody2D>().gravityScale = 0;
            GetComponent<Rigidbody2D>().velocity = new Vector2(flyOutSpeed * direction, 0);
            currentAngle = direction == 1 ? 0 : 180;
            SetBoxEnable(false);
            TransformCreeps();
        }
    }

    /// <summary>
    /// Destroying lifeUnit switches Update to the ascent path. The ascent starts once the coroutine
    /// adds a rigidbody.
    /// </summary>
    public override void SetDie()
    {
        Object.Destroy(lifeUnit);
        animator.SetTrigger("die");
        StartCoroutine(FlyUpToTheCeil());
    }

    WindowMother FindClosedWindow(Vector3 pos)
    {
        // ret falls back to the first window, so a window is returned even when all are 1000 or
        // more units away; null is returned only when there are no windows.
        float minDist = 1000;
        WindowMother ret = null;
        foreach (var w in windows)
        {
            if (ret == null)
            {
                ret = w;
            }
            float dist = Vector3.Distance(w.GetCenterPosition(), pos);
            if (dist < minDist)
            {
                minDist = dist;
                ret = w;
            }
        }
        return ret;
    }

    protected override void UpdateFlyOut()
    {
        var dir = flyOutPosition - transform.position;
        Debug.Log("fly out " + dir);
        // Eases the velocity toward the target direction at flyOutSpeed, which gives a curved
        // approach from the initial sideways launch.
        GetComponent<Rigidbody2D>().velocity = Vector2.Lerp(GetComponent<Rigidbody2D>().velocity,
            dir.normalized * flyOutSpeed, 1 * Time.deltaTime);
        var dist = Vector3.Distance(transform.position, flyOutPosition);

        var angle = Mathf.Atan2(GetComponent<Rigidbody2D>().velocity.y, GetComponent<Rigidbody2D>().velocity.x) * Mathf.Rad2Deg;
        // Adds 180 degrees when facing left so the sprite is not drawn upside down.
        if (direction == -1)
            angle += 180;

        transform.localRotation = Quaternion.Euler(new Vector3(0, 0, angle));

        // Within 2 units of the window, the body is removed and window mode begins.
        if (dist <= 2)
        {
            Destroy(GetComponent<Rigidbody2D>());
            flyingOut = false;
            SetMode(MotherMode.Window);
        }
    }

    IEnumerator FlyUpToTheCeil()
    {
        // The 1 s delay leaves time for the death animation before the scream and the ascent.
        yield return new WaitForSeconds(1);
        BossBase.ShowRamdomBattleTalk(mainBossName);
        SoundManager.Play3dSound(gameObject, "Sounds/SFX/mother_scream", true, true, 1f, false, true, 60f, false);
        gameObject.AddComponent<Rigidbody2D>().gravityScale = 0;
        flyingOut = true;
        GetComponent<Rigidbody2D>().velocity = new Vector2(0, flyOutSpeed);
        currentAngle = direction == 1 ? 0 : 180;
    }

    void UpdateFlyUp()
    {
        // Does nothing until FlyUpToTheCeil adds the rigidbody.
        if (GetComponent<Rigidbody2D>() == null)
            return;

        GetComponent<Rigidbody2D>().velocity = Vector2.Lerp(GetComponent<Rigidbody2D>().velocity,
            Vector3.up * flyOutSpeed, 1 * Time.deltaTime);

        // Above height 55 the boss object is removed and the "TheMother3" stage is loaded.
        if (transform.position.y > 55)
        {
            Destroy(gameObject);
            ChangeToNextStage("TheMother3");
        }
    }
}
