/*
 * A boss that alternates between OPEN and CLOSE. While open, its hitboxes and some enemy spawners
 * are active, and it fires homing missile volleys and drops books. Once open time runs out or a
 * health threshold is crossed, it closes. During the TA_attack clip it then releases portraits,
 * and destroying them all reopens it. Health is split into five HEALTHS stages. level is shared by
 * every per-level array, so it has to stay in 0..4. Start locks player control, and Update starts
 * the intro and first opening once the room has been generated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;
using LitJson;

public class TheAlbum : BossBase
{
    public GameObject missilePref;
    public GameObject stoneDarkness;
    public Transform missileSpawnPos;

    /// <summary>
    /// Each of these is a [min, max] range in seconds for random intervals, so it needs at least
    /// two entries.
    /// </summary>
    public float[] missileTimer;
    public float[] dropBookTimer;
    public float[] spreadBookTimer;

    public List<GameObject> portraitPref;
    public GameObject dropableBookPref;

    private float dropBookTime;
    private float spreadBookTime;

    public AlbumStatus status;
    private float openTime;
    /// <summary>
    /// Health at or below which the current stage ends.
    /// </summary>
    private int nextHealthLevel;

    private LifeUnit lifeUnit;
    private EnemySpawner[] enemySpawners;

    private List<AlbumPortrait> portraits;
    private Animator animator;
    private DamageScaler damageScale;
    private bool playTalk = false;

    private float shotMissileTimer = 4;
    /// <summary>
    /// Stays at -1 until Start calls SetLevel(0); it indexes the four five-entry arrays below.
    /// </summary>
    public int level = -1;
    private string[] spawnSounds = new string[]{ "Sounds/SFX/album_spawn_1", "Sounds/SFX/album_spawn_2" };

    private static float[] OPEN_DURATIONS = { 20f, 20f, 20f, 20f, 20f };

    static int[] PORTRAIT_COUNTS = { 1, 2, 3, 4, 5 };
    private static int[] MISSILE_COUNTS = { 1, 2, 2, 2, 3 };

    /// <summary>
    /// The stages sum to 2050, the boss's starting health.
    /// </summary>
    static int[] HEALTHS = { 300, 350, 400, 450, 550 };

    void Start()
    {
        animator = GetComponentInChildren<Animator>();
        lifeUnit = GetComponent<LifeUnit>();
        enemySpawners = GetComponentsInChildren<EnemySpawner>(true);
        damageScale = GetComponent<DamageScaler>();

        portraits = new List<AlbumPortrait>();

        // The first intervals are shortened. Books use half the range and missiles a quarter, so
        // missileTimer {8,12} fires the first volley after 2–3 s.
        dropBookTime = UnityEngine.Random.Range(dropBookTimer[0] / 2, dropBookTimer[1] / 2);
        shotMissileTimer = UnityEngine.Random.Range(missileTimer[0] / 4, missileTimer[1] / 4);
        spreadBookTime = UnityEngine.Random.Range(spreadBookTimer[0] / 2, spreadBookTimer[1] / 2);

        InitBossHealthBar();

        SetLevel(0);
        foreach (var enemySpawner in enemySpawners)
        {
            enemySpawner.enemyLevel = bossLevel;
        }

        // Takes one controller lock and clears pending input.
        CharController.instance.IncreaseLockControllerCount();
        CharController.instance.ClearInput();
    }
    public void PlayAppearTalk()
    {
        // The talk is looked up under this GameObject's name, which must match a key in
        // bossConfig.
        JsonData talking = ConfigManager.bossConfig[name]["meetTalk"];
        CutSceneScreen.instance.PlayTalking(talking, () =>
        {
            CharController.instance.DecreaseLockControllerCount();

            SoundManager.Play3dSound(gameObject, "Sounds/SFX/album_warp_in", true, true, 1f, false, true, 60f);
        });
    }

    void Update()
    {
        // Runs once, after the room has finished generating. PlayAppearTalk removes the
        // controller lock taken in Start when the talk ends.
        if (!playTalk && RoomGen.generateComplete)
        {
            playTalk = true;
            PlayAppearTalk();
            SetStatus(AlbumStatus.OPEN);
        }

        // While lifeUnit is disabled, the boss neither attacks nor changes status; the intro check
        // above still runs.
        if (!lifeUnit.enabled)
            return;

        if (status == AlbumStatus.OPEN)
        {
            UpdateMissileShoter();
            openTime -= Time.deltaTime;
            if (openTime <= 0)
            {
                SetStatus(AlbumStatus.CLOSE);
            }

            if (level <= 4)
            {
                UpdateDropableBookSpawner();
                UpdateSpreadBookSpawner();
            }

        }

        // Portraits spawn only when the boss is closed, none are left and layer 0 plays TA_attack.
        // Spawning adds them, so this runs once per closing. A timeout closing above the threshold
        // spawns portraits without advancing the level.
        if (status == AlbumStatus.CLOSE && level >= 0 && portraits.Count == 0 && animator.GetCurrentAnimatorClipInfo(0).Length > 0 && animator.GetCurrentAnimatorClipInfo(0)[0].clip.name == "TA_attack")
        {
            SpawnPortraits();
            if (lifeUnit.health <= nextHealthLevel)
            {
                SetLevel(level + 1);
            }
        }
    }

    private void SetStatus(AlbumStatus status)
    {
        this.status = status;
        // The warp sound is skipped while time is frozen.
        if (Time.timeScale != 0)
            SoundManager.Play3dSound(gameObject, "Sounds/SFX/album_warp_in", true, true, 1f, false, true, 60f);

        if (status == AlbumStatus.OPEN)
        {
            openTime = OPEN_DURATIONS[level];
            OnTheAlbumOpen();
            stoneDarkness.GetComponent<ParticleSystem>().Play();
        }
        else
        {
            OnTheAlbumclose();
            stoneDarkness.GetComponent<ParticleSystem>().Stop();
        }
        animator.SetBool("open", this.status == AlbumStatus.OPEN);
    }

    /// <summary>
    /// The hitboxes turn on, and the first level+1 spawners in child order are activated; level 2
    /// enables spawners 0, 1 and 2.
    /// </summary>
    private void OnTheAlbumOpen()
    {
        foreach (HitBox hitbox in lifeUnit.hitBoxs)
        {
            hitbox.gameObject.SetActive(true);
        }
        int index = 0;
        foreach (var enemySpawner in enemySpawners)
        {
            if (index <= level)
                enemySpawner.gameObject.SetActive(true);
            index++;
        }
    }

    /// <summary>
    /// While closed, every hitbox and spawner is switched off.
    /// </summary>
    private void OnTheAlbumclose()
    {
        foreach (HitBox hitbox in lifeUnit.hitBoxs)
        {
            hitbox.gameObject.SetActive(false);
        }
        foreach (var enemySpawner in enemySpawners)
        {
            enemySpawner.gameObject.SetActive(false);
        }
    }

    private void UpdateMissileShoter()
    {
        shotMissileTimer -= Time.deltaTime;
        if (shotMissileTimer <= 0)
        {
            StartCoroutine(
                ShotHomingMagicMissiles(MISSILE_COUNTS[level])
            );
            // After the first volley, intervals use the full range.
            shotMissileTimer = UnityEngine.Random.Range(missileTimer[0], missileTimer[1]);
        }
    }

    /// <summary>
    /// The sound plays before the enabled check, so a stopped boss still plays one. Missiles are
    /// 0.6 s apart, so three span 1.2 s.
    /// </summary>
    private IEnumerator ShotHomingMagicMissiles(int cout)
    {
        for (int i = 0; i < cout; i++)
        {
            SoundManager.Play3dSound(gameObject, "Sounds/SFX/album_magic_atk", true, true, 1f, false, true, 60f);

            if (!lifeUnit.enabled)
                yield break;
            SpawnMissile();
            yield return new WaitForSeconds(0.6f);
        }
    }

    private void SpawnMissile()
    {
        GameObject missile = (GameObject)Instantiate(missilePref);
        missile.transform.parent = GameManager.instance.bulletsGroup;
        missile.transform.position = missileSpawnPos.position;
        Rocket msscs = missile.GetComponent<Rocket>();
        msscs.target = Character.instance.transform;
        msscs.damage *= damageScale.damageRate;
    }

    /// <summary>
    /// Shuffling then taking the first PORTRAIT_COUNTS[level] gives a random subset, so
    /// portraitPref needs at least that many entries.
    /// </summary>
    public void SpawnPortraits()
    {
        portraitPref.Shuffle();
        for (int i = 0; i < PORTRAIT_COUNTS[level]; i++)
        {
            SoundManager.Play3dSound(gameObject, spawnSounds, true, true, 1f, false, true, 60f);
            GameObject go = (GameObject)Instantiate(portraitPref[i]);
            go.transform.parent = transform;
            go.transform.localScale = Vector3.one * 0.1f;
            AlbumPortrait portrait = go.GetComponent<AlbumPortrait>();

            portrait.theAlbum = this;
            // The portrait's own trigger is team 1, so it never matches the team 0 hit that
            // destroys portraits.
            portrait.GetComponent<DamageTrigger>().teamId = 1;
            portrait.GetComponent<DamageTrigger>().damage *= damageScale.damageRate;

            go.transform.position = transform.position + Vector3.up;

            portraits.Add(portrait);
        }
    }

    public void OnPortraitDestroyed(AlbumPortrait portrait)
    {
        // List.Remove ignores a portrait that is not in the list; the boss reopens only when the
        // count reaches zero.
        portraits.Remove(portrait);
        if (portraits.Count == 0)
        {
            SetStatus(AlbumStatus.OPEN);
        }
    }

    /// <summary>
    /// Level 0 sets health and threshold to 2050. Each call then sets max and health to the
    /// threshold and lowers it by HEALTHS[level]: 1750, 1400, 1000, 550, 0. Health is therefore
    /// reset to the threshold on each advance.
    /// </summary>
    private void SetLevel(int level)
    {
        this.level = level;

        if (level == 0)
        {
            int totalHealth = 0;
            for (int i = 0; i < HEALTHS.Length; i++)
            {
                totalHealth += HEALTHS[i];
            }

            lifeUnit.SetHealth(totalHealth);
            nextHealthLevel = totalHealth;
        }

        lifeUnit.SetHealthMax(nextHealthLevel);
        lifeUnit.SetHealth(nextHealthLevel);
        nextHealthLevel -= HEALTHS[level];
        GameManager.instance.bossHealthBar.SetNextEvent(HEALTHS[level]);
    }

    private void UpdateDropableBookSpawner()
    {
        dropBookTime -= Time.deltaTime;
        if (dropBookTime <= 0)
        {
            Vector3 pos = Vector3.zero;
            pos.x = Character.instance.transform.position.x;
            // Books fall from y=30 directly above the player.
            pos.y = 30;
            SpawnDropableBook(pos);

            dropBookTime = UnityEngine.Random.Range(dropBookTimer[0], dropBookTimer[1]);
        }
    }

    private void SpawnDropableBook(Vector3 pos)
    {
        GameObject book = (GameObject)Instantiate(dropableBookPref);
        book.transform.position = pos;
        book.transform.parent = GameManager.instance.bulletsGroup;

        // Inactive triggers are included, so every damage source on the book is scaled.
        DamageTrigger[] listDamageTrigger = book.GetComponentsInChildren<DamageTrigger>(true);
        foreach (var damageTrigger in listDamageTrigger)
        {
            damageTrigger.damage *= damageScale.damageRate;
        }
    }

    private void UpdateSpreadBookSpawner()
    {
        spreadBookTime -= Time.deltaTime;
        if (spreadBookTime <= 0)
        {
            int count = 10;
            StartCoroutine(SpawnSpreadBook(count, 0.5f));

            spreadBookTime = UnityEngine.Random.Range(spreadBookTimer[0], spreadBookTimer[1]);

        }
    }

    private IEnumerator SpawnSpreadBook(int count, float delay)
    {
        float marginX = 3.2f;
        float startPosX = marginX;
        float direction = UnityEngine.Random.Range(0, 2) == 0 ? 1 : -1;
        if (direction == -1)
        {
            startPosX = Room.instance.roomData.width * Map.blockSize - marginX;
        }
        // Ten books are spread across the room minus 3.2 on each side, starting at a random side.
        // A room 38.4 wide gives a step of 3.2, jittered by up to a third of a step.
        float deltaX = ((Room.instance.roomData.width * Map.blockSize) - 2 * marginX) / count;

        for (int i = 0; i < count; i++)
        {
            if (!lifeUnit.enabled)
                yield break;

            // The sweep stops early once x leaves [1, width-1].
            if (startPosX > Room.instance.roomData.width * Map.blockSize - 1 || startPosX < 1)
                yield break;

            Vector3 pos = new Vector3(startPosX, 29.5f);
            SpawnDropableBook(pos);

            startPosX += (direction * deltaX + UnityEngine.Random.Range(-1f / 3, 1f / 3) * deltaX);
            yield return new WaitForSeconds(delay);
        }
    }
    public void SetKnockBack()
    {
        SoundManager.Play3dSound(gameObject, "Sounds/SFX/album_hit", true, true, 1f, false, true, 60f);

        // Crossing the stage threshold closes the album and queues a battle talk; otherwise only
        // the hit animation plays.
        if (lifeUnit.health <= nextHealthLevel)
        {
            SetStatus(AlbumStatus.CLOSE);
            StartCoroutine(PlayBattleTalkDelay(0.5f));
        }
        else
            animator.SetTrigger("hit");
    }

    protected IEnumerator PlayBattleTalkDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        BossBase.ShowRamdomBattleTalk(mainBossName);
    }

    /// <summary>
    /// Restores the base theme, clears bullets and enemies, stops spawners, starts the explosion
    /// effects and death animation, and reports the kill to the quests.
    /// </summary>
    public void SetDie()
    {
        StartCoroutine(SoundManager.instance.UpdateThemeMusic("Base"));

        GameManager.instance.ClearBulletGroup();
        foreach (var enemySpawner in enemySpawners)
        {
            enemySpawner.enabled = false;
        }
        PlayExplosionRenderer[] listExplosionRenderer = GetComponentsInChildren<PlayExplosionRenderer>();
        foreach (var explosionRenderer in listExplosionRenderer)
        {
            explosionRenderer.enabled = true;
        }

        StartCoroutine(PlayAnimSwitch());

        GameManager.instance.KillAllEnemies();

        animator.SetTrigger("die");
        QuestManager.instance.UpdateSideQuests("SlayTheAlbum", "boss", 1, string.Empty);
        QuestManager.instance.UpdateActionHuntingBoss(mainBossName);
        GetComponentInChildren<PlayExplosionRenderer>().enabled = true;
    }

    protected IEnumerator PlayAnimSwitch()
    {
        yield return new WaitForSeconds(2f);
        // Only the first explosion renderer found is removed after 2 s; the died talk follows 1 s
        // later.
        Destroy(GetComponentInChildren<PlayExplosionRenderer>());

        yield return new WaitForSeconds(1f);
        BossBase.ShowDiedTalk(mainBossName);
    }
}
