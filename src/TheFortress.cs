/*
 * Drives the first form of a flying fortress boss: it patrols back and forth around a spawn point,
 * flashes when hit, and on death shakes, falls and is replaced by the next boss stage. Start
 * gathers the child weapons, points the missile shooters at the player and plays an intro through
 * BossAppear. Update moves the boss while its LifeUnit is enabled. SetDie disables that LifeUnit,
 * which switches Update into the death path of shaking, falling and StartTransformToNextState.
 * Subclasses reuse Start, the movement, the knock-back and SetDie, and replace PlayAnimSwitch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TheFortress : BossBase
{
    public Vector3 spawnPosition;
    public string nextStateName;
    public float speed;
    /// <summary>
    /// Horizontal half-range of the patrol, measured from spawnPosition.
    /// </summary>
    public float FlyDistance = 300;
    protected int direction;
    protected float knockingBackTime = 0;
    public Renderer[] renderers;
    protected LifeUnit lifeUnit;
    protected MissibleShooter[] missileShooters;
    protected EnemySpawner[] enemySpawners;
    protected LungerShooter[] lungerShooters;

    public Animator animator;
    protected Color defaultColor = Color.white;

    string[] hitSounds = new string[] {
        "Sounds/SFX/fortress_hit_01",
        "Sounds/SFX/fortress_hit_02",
        "Sounds/SFX/fortress_hit_03"
    };
    string[] changeSounds = new string[] {
        "Sounds/SFX/fortress_change_01",
        "Sounds/SFX/fortress_change_02",
        "Sounds/SFX/fortress_change_03"
    };

    /// <summary>
    /// Seconds of shaking left before the fall; StartShake sets it to 3.
    /// </summary>
    float prepareFallTime = 0;
    Vector3 shakePosition;
    float verSpeed = 1;
    /// <summary>
    /// The vertical bob turns once the boss is this far above or below spawnPosition's height.
    /// </summary>
    float verDistance = 4.5f;
    int verDirection = 1;
    /// <summary>
    /// These flags make the stage change and the fall sound in Update each happen only once.
    /// </summary>
    bool falled = false;
    bool falledSound = false;

    public virtual void Start()
    {
        SoundManager.Play3dSound(gameObject, "Sounds/SFX/fortress_engine_loop", true, true, 1, true, false, 60, false);
        lifeUnit = GetComponent<LifeUnit>();
        animator = GetComponentInChildren<Animator>();
        missileShooters = GetComponentsInChildren<MissibleShooter>();
        foreach (MissibleShooter a in missileShooters)
        {
            a.target = Character.instance.gameObject;
        }
        enemySpawners = GetComponentsInChildren<EnemySpawner>();
        lungerShooters = GetComponentsInChildren<LungerShooter>();

        foreach (EnemySpawner a in enemySpawners)
        {
            a.enemyLevel = bossLevel;
        }

        if (Room.instance != null)
        {
            // Centres the patrol in the room at height 15; for example, a room 40 blocks wide with
            // a blockSize of 1 gives x = 20.
            spawnPosition = new Vector3(((float)Room.instance.roomData.width / 2) * Map.blockSize, 15, 0);
        }
        else
        {
            spawnPosition = new Vector3(transform.position.x, 15, 0);
        }
        // Picks +1 (right) or -1 (left) with equal odds.
        SetDirection(Random.Range(0, 2) == 1 ? 1 : -1);
        InitBossHealthBar();
        GameManager.instance.bossHealthBar.SetNextEvent(lifeUnit.healthMax);
        ShowAppearScene();
    }

    void ShowAppearScene()
    {
        if (appearObject != null)
        {
            // Parks the boss off to the side and deactivates it, so its Update stops until the
            // intro hands over.
            transform.position = new Vector3(50, 15, 0);
            gameObject.SetActive(false);
            GameObject s = (GameObject)Instantiate(appearObject);
            s.name = name;
            s.transform.position = transform.position;
            s.transform.parent = transform.parent;

            // When the intro finishes, the boss takes the intro object's final position and
            // becomes active again.
            s.GetComponent<BossAppear>().OnComplete = delegate
            {
                Destroy(s);
                transform.position = s.transform.position;
                gameObject.SetActive(true);
            };
        }
    }

    void Update()
    {
        // A disabled LifeUnit marks the death sequence that SetDie started.
        if (lifeUnit == null || lifeUnit.enabled == false)
        {
            if (prepareFallTime > 0)
            {
                prepareFallTime -= Time.deltaTime;
                // Jitters the boss by up to 0.05 units around the position stored by StartShake.
                transform.position = shakePosition + new Vector3(Random.Range(-0.05f, 0.05f), Random.Range(-0.05f, 0.05f), 0);
                // The fall sound plays once, during the last half second of shaking.
                if (prepareFallTime < 0.5f && falledSound == false)
                {
                    falledSound = true;
                    SoundManager.Play3dSound(gameObject, "Sounds/SFX/fortress_fall", true, true, 1, false, true, 60, false);
                }
            }
            else
            {
                // After the shaking, gravity drives the fall; if no body exists, one is added with
                // its rotation frozen.
                if (GetComponent<Rigidbody2D>() == null)
                {
                    gameObject.AddComponent<Rigidbody2D>().fixedAngle = true;
                }
                // StartFall runs only while the body's gravity scale is 0. Once gravity is on, the
                // boss waits until it comes down to y 0.2 and then starts the stage change once.
                if (GetComponent<Rigidbody2D>().gravityScale == 0)
                {
                    StartFall();
                }
                else
                {
                    if (!falled && transform.position.y <= 0.2f)
                    {
                        falled = true;
                        StartCoroutine(StartTransformToNextState());
                    }
                }
            }
            return;
        }

        UpdateMovement();
        if (knockingBackTime > 0)
        {
            UpdateKnockBack();
        }
    }

    protected virtual void UpdateMovement()
    {
        // Both speeds are jittered each frame. The vertical term is multiplied by verSpeed twice,
        // so with a verSpeed of 1 it lies between 0.5 and 1.5 units per second.
        float x = Random.Range(speed - 0.5f, speed + 0.5f);
        float y = Random.Range(verSpeed - 0.5f, verSpeed + 0.5f);
        transform.position += (Vector3.right * direction * x + Vector3.up * verDirection * y * verSpeed) * Time.deltaTime;
        float dx = transform.position.x - spawnPosition.x;
        float dy = transform.position.y - spawnPosition.y;
        // Turns when the signed offset in the current direction reaches FlyDistance; with
        // direction 1 and a FlyDistance of 300, this happens 300 units to the right of spawn.
        if (dx * direction >= FlyDistance)
        {
            SetDirection(-direction);
        }
        if (dy * verDirection >= verDistance)
        {
            SetVerDirection(-verDirection);
        }
    }

    private void SetDirection(int direction)
    {
        this.direction = direction;
    }
    private void SetVerDirection(int verDirection)
    {
        this.verDirection = verDirection;
    }

    public void SetKnockBack(Vector3 position)
    {
        SoundManager.Play3dSound(gameObject, hitSounds, true, true, 1, false, true, 60, false);
        // Half a second of flicker, shorter than the missile shooters' one second.
        knockingBackTime = 0.5f;
    }

    protected void UpdateKnockBack()
    {
        knockingBackTime -= Time.deltaTime;
        if (knockingBackTime > 0)
        {
            // Starting from 0.5 s, the colour is red from 0.5 to 0.4 s, the default colour from
            // 0.4 to 0.2 s, and red again for the last 0.2 s.
            Color c = Mathf.FloorToInt(knockingBackTime / 0.2f) % 2 == 1 ? defaultColor : Color.red;
            foreach (Renderer a in renderers)
            {
                if (a == null)
                    continue;
                a.material.color = c;
            }
        }
        else
        {
            foreach (Renderer a in renderers)
            {
                if (a == null)
                    continue;
                a.material.color = defaultColor;
            }
        }
    }

    public virtual void SetDie()
    {
        foreach (Renderer a in renderers)
        {
            if (a == null)
                continue;
            a.material.color = defaultColor;
        }

        // Disabling the LifeUnit is what switches Update into the death path.
        lifeUnit.enabled = false;

        StartShake();

        // The null checks skip entries that are already destroyed.
        foreach (MissibleShooter m in missileShooters)
        {
            if (m != null)
            {
                Destroy(m.gameObject);
            }
        }
        foreach (EnemySpawner m in enemySpawners)
        {
            if (m != null)
            {
                Destroy(m.gameObject);
            }
        }
        foreach (LungerShooter m in lungerShooters)
        {
            if (m != null)
            {
                Destroy(m.gameObject);
            }
        }


        
    }

    protected void StartShake()
    {
        shakePosition = transform.position;
        prepareFallTime = 3;

        // Enabling these lets their Start run, which begins their looping explosions.
        PlayExplosionRenderer[] ps = GetComponentsInChildren<PlayExplosionRenderer>();
        foreach (PlayExplosionRenderer p in ps)
        {
            p.enabled = true;
        }
        CameraController.instance.Shake(10, 0.2f, 1);
        StartCoroutine(PlayAnimSwitch());
    }

    protected virtual IEnumerator PlayAnimSwitch()
    {
        yield return new WaitForSeconds(2);
        BossBase.ShowRamdomBattleTalk(mainBossName);
        yield return new WaitForSeconds(2);
        // The next animation is triggered about 4 s after death, while the fall sequence driven by
        // Update runs alongside it.
        animator.SetTrigger("toA1");
    }

    void StartFall()
    {
        Debug.Log("a");
        SoundManager.Play3dSound(gameObject, "Sounds/SFX/fortress_fall", true, true, 1, false, true, 60, false);

        GetComponent<Rigidbody2D>().gravityScale = 1;
    }

    protected IEnumerator StartTransformToNextState()
    {
        // Destroy takes effect at the end of the frame, so the lines after it still run and can
        // read transform.position.
        yield return new WaitForSeconds(1);
        Destroy(gameObject);
        CameraController.instance.StopShake();
        GameObject o = Room.instance.SpawnBoss(nextStateName, transform.position);
        SoundManager.Play3dSound(o, changeSounds, true, true, 1, false, true, 60, false);
        // The change sound plays again 2 s later through GameManager.
        GameManager.instance.StartDelay(2, delegate
        {
            SoundManager.Play3dSound(o, changeSounds, true, true, 1, false, true, 60, false);
        });
    }   
}
