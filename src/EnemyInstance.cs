/*
 * Sets up and runs one enemy: Start filters and re-shades its sprite renderers, wires hit boxes,
 * then LoadEnemiesConfig scales health, speed, damage, size and tint from JSON config by level and
 * modifier type. Update finishes the spawn-in, fades a dead enemy, flashes the hit color during
 * knockback and counts down stuns. SetDie, SetKnockBack, SetStun/StopStun and SetFreeze drive the
 * sibling EnemyMovement, EnemyAttacking and EnemyThinking components. They share the renderers
 * array, in which excluded entries are null, and the died, stunning, freezing and knockingBackTime
 * state.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using LitJson;

[RequireComponent(typeof(EnemyMovement))]
[RequireComponent(typeof(EnemyAttacking))]
[RequireComponent(typeof(EnemyThinking))]
public class EnemyInstance : MonoBehaviour {

    /// <summary>
    /// Set as "_MaskTex" on each kept sprite material. If left unassigned, Start loads it from
    /// Resources using the object's name plus "_color".
    /// </summary>
    public Texture2D maskTex;

    /// <summary>
    /// Each kept renderer's sorting order is raised by sortingOrder * 30 + 200, so a value of 2
    /// adds 260.
    /// </summary>
    public int sortingOrder;

    /// <summary>
    /// Length of the knockback push and of the red/white hit flash started by SetKnockBack.
    /// </summary>
    private float knockBackTime = 0.5f;
    /// <summary>
    /// Seconds before a dead non-boss GameObject is destroyed. A looter drops its coins at half
    /// this time.
    /// </summary>
    public float destroyTime = 2f;

    /// <summary>
    /// After Start, entries on the Lighting layer or that are not SpriteRenderers are null, and
    /// every loop over this array skips or stops on nulls.
    /// </summary>
    public Renderer[] renderers;

    /// <summary>
    /// Set once by SetDie, which returns early on later calls. It also makes Update take the fade
    /// branch.
    /// </summary>
    public bool died = false;

    /// <summary>
    /// Key into enemyModifiersConfig. When empty, one is picked at random from the current level's
    /// list.
    /// </summary>
    public string levelTypeName;

    private Animator animator;

    private LifeUnit lifeUnit;
    /// <summary>
    /// Counts down in Update. While it is positive, the hit color flashes.
    /// </summary>
    private float knockingBackTime;

    /// <summary>
    /// Clamped to the last entry of enemyLevelsConfig before it is used as an index.
    /// </summary>
    public int level = 0;

    private EnemyMovement enemyMovement;
    private EnemyAttacking enemyAttacking;
    public EnemyThinking enemyThinking;

    /// <summary>
    /// If any of these is attacking, SetKnockBack skips the push.
    /// </summary>
    private EnemySpecialAttacking[] enemySpecialAttackings;
    /// <summary>
    /// True when the knockback position's z is zero or more. In that case no hit animation plays
    /// and IsKnockbacking reports false.
    /// </summary>
    private bool thinkOnKnockback;

    private DamageTrigger[] damageTriggers;

    private HitBox[] hitBoxs;

    /// <summary>
    /// Created on the first stun under stunPosition and destroyed by StopStun.
    /// </summary>
    private GameObject stunObject;
    public Transform stunPosition;

    public bool stunning = false;
    public bool freezing = false;
    /// <summary>
    /// Remaining stun seconds. Update calls StopStun once it reaches zero.
    /// </summary>
    private float stunTime;

    /// <summary>
    /// Restored by DefaultEnemyColor, for example when a freeze ends.
    /// </summary>
    protected Color defaultColor = Color.white;

    public int index = -1;

    /// <summary>
    /// Both the spawn tween's duration and the minimum wait before a spawner's hit boxes turn on.
    /// </summary>
    private float spawnTime = 0.3f;

    /// <summary>
    /// Multiplies white to give the resting "_HitColor".
    /// </summary>
    public float colorTint = 1;
	/// <summary>
	/// If positive, a non-boss starts at this health instead of full health.
	/// </summary>
	public float oldHealth = 0;
    /// <summary>
    /// Multiplier on every damage trigger. Bosses take it from config by boss level.
    /// </summary>
    public float damageScale = 1;

    /// <summary>
    /// Invoked at the very end of SetDie with this GameObject.
    /// </summary>
    public Action<GameObject> OnDie;
    public bool isBoss = false;
    public bool debug_mode = false;

	void Start () {
        if (maskTex == null)
        {
            maskTex = Resources.Load("Enemies/ColorMask/" + name + "_color") as Texture2D;
        }
        animator = GetComponentInChildren<Animator>();
        // Being a boss skips config health, loot drops and delayed self-destruction.
        isBoss = GetComponent<BossBase>() != null;

        renderers = GetComponentsInChildren<Renderer>();
        // Lighting-layer renderers and non-sprite renderers are nulled here, not removed, so
        // indexes stay aligned with GetComponentsInChildren.
        int lightingLayerIndex = LayerMask.NameToLayer("Lighting");
        for (int i = 0; i < renderers.Length; i++)
        {
            if (renderers[i].gameObject.layer == lightingLayerIndex || !(renderers[i] is SpriteRenderer))
            {
                renderers[i] = null;
            }
            else
            {
                // Each kept renderer's material gets the shared enemy sprite shader, which reads
                // "_HitColor" and "_MaskTex".
                renderers[i].material.shader = GameManager.instance.enemySpriteShader;
                renderers[i].sortingOrder += sortingOrder * 30 + 200;
            }
        }

        if (renderers.Length > 0 && renderers[0] != null)
        {
            // This reads index 0 only if that entry was not nulled. Otherwise the default color
            // is kept until the config sets it.
            defaultColor = renderers[0].material.color;
        }

        lifeUnit = GetComponent<LifeUnit>();
		enemyMovement= GetComponent<EnemyMovement>();
		enemyAttacking= GetComponent<EnemyAttacking>();

        enemyThinking = GetComponent<EnemyThinking>();
		enemySpecialAttackings= GetComponents<EnemySpecialAttacking>();
		EnemySkill enemySkill = GetComponent<EnemySkill>();
        // Passing true includes inactive hit boxes, so all of them get the life unit.
        hitBoxs = GetComponentsInChildren<HitBox>(true);

        foreach (var hitbox in hitBoxs)
        {
            hitbox.lifeUnit = lifeUnit;
            hitbox.UpdateEnemyTrait();

			// A spawner's hit box colliders stay off until Update sees the idle state and
			// spawnTime has run out. Enemies whose skill is a hider keep their colliders on.
			if(enemyMovement.isSpawner)
			{
				if(enemySkill== null || !enemySkill.isHider)
				{
					hitbox.GetComponent<Collider2D>().enabled = false;
				}

			}

        }

        
        // Must run after renderers and components are gathered, because it tints the renderers and
        // writes stats into those components.
        LoadEnemiesConfig();
		
		if(enemyMovement.isSpawner)
		{
			// Grows a spawner from 0.1 to full scale over spawnTime. The tween component destroys
			// itself when it finishes.
			TweenScale twScale = gameObject.AddComponent<TweenScale>();
			twScale.from = 0.1f * Vector3.one;
			twScale.to = 1f * Vector3.one;
			twScale.ignoreTimeScale = false;
			twScale.duration = spawnTime;
			twScale.PlayForward();

			EventDelegate.Add( twScale.onFinished, delegate {
				Destroy(twScale);
			});
		}

        // Sets the resting hit color once the renderers have been prepared.
        SetEnemyColor(Color.white * colorTint);
    }

    private void LoadEnemiesConfig()
    {

        LitJson.JsonData enemiesConfig = ConfigManager.GetEnemyConfig(name);

        // With 5 level entries and level 7, level becomes 4.
        if (level >= ConfigManager.enemyLevelsConfig.Count)
        {
            level = ConfigManager.enemyLevelsConfig.Count - 1;
        }
        LitJson.JsonData levelConfigs = ConfigManager.enemyLevelsConfig[level];

        if (string.IsNullOrEmpty(levelTypeName))
        {
            levelTypeName = (string)levelConfigs[UnityEngine.Random.Range(0, levelConfigs.Count)];
        }
        // On the main quest before index 4, the "None" type is replaced by "Early".
        if (levelTypeName == "None" && ConfigManager.InventoryPlayerConfig != null
            && ((int)ConfigManager.InventoryPlayerConfig["quest"]["main"]["index"] < 4))
        {
            levelTypeName = "Early";
        }
        JsonData modifierConfigs = ConfigManager.enemyModifiersConfig[levelTypeName];

        // Config values are percentages added to 1. For example, health 25 turns base health 100
        // into Mathf.FloorToInt(100 * 1.25) = 125.
        float rate_damage = (int)modifierConfigs["damage"] / 100f;
        float rate_health = (int)modifierConfigs["health"] / 100f;
        float rate_speed = (int)modifierConfigs["speed"] / 100f;
        float rate_size = (int)modifierConfigs["scale"] / 100f;
        string color = (string)modifierConfigs["color"];
        Color colorParsed = ConfigManager.ParseColorStr(color);

        // scale
        animator.transform.localScale *= (1 + rate_size);
        // Recorded after scaling: a scale of 1 with a size rate of 0.5 stores 1.5.
        enemyMovement.modelScaleDefault = animator.transform.localScale.x;


        // Every kept sprite renderer gets the modifier color, which also becomes defaultColor,
        // plus the mask texture.
        foreach (Renderer r in renderers)
        {
            if (r == null)
                continue;
            if (r is SpriteRenderer)
            {
                ((SpriteRenderer)r).color = colorParsed;
                defaultColor = colorParsed;

                r.material.SetTexture("_MaskTex", maskTex);
            }
        }


        if (!isBoss)
        {
            int health = Mathf.FloorToInt((int)enemiesConfig["health"] * (1 + rate_health));
            // Bosses skip this, so their maximum health is not set from config here.
            lifeUnit.SetHealthMax(health);
			if(oldHealth>0)
			{
				lifeUnit.SetHealth(oldHealth);
			}
        }

        // Team 1 is assigned to every enemy.
        lifeUnit.teamId = 1;

        enemyMovement.speed = enemiesConfig["speed"].ToFloat() * (1 + rate_speed);
        enemyAttacking.attackSpeed = (float)(double)enemiesConfig["attackSpeed"];

        enemyThinking.seeRange = (float)(double)enemiesConfig["seeRange"];
        enemyMovement.followLevel = (int)enemiesConfig["followLevel"];
        enemyAttacking.attackRange = (float)(double)enemiesConfig["attackRange"];

        // Damage is scaled the same way as health, e.g. base 12 with a damage rate of 25 gives 15.
        int damage = Mathf.FloorToInt((int)enemiesConfig["damage"] * (1 + rate_damage));
        // assign attack triggers
        damageTriggers = GetComponentsInChildren<DamageTrigger>(true);
        enemyAttacking.damageTriggers = damageTriggers;
        enemyAttacking.damage = damage;

        if (isBoss)
        {
            int bossLevel = GetComponent<BossBase>().bossLevel;
            damageScale = ConfigManager.instance.GetBossDamageScaleByLevel(bossLevel);
        }

        foreach (var trigger in damageTriggers)
        {
            // damage / 2 is integer division before scaling: damage 15 with scale 1 gives 7. The
            // AttackTrigger then gets 14, and every other trigger gets 7.
            float dmg = damage / 2 * damageScale;
            // The trigger named "AttackTrigger" becomes EnemyAttacking's main attack and is
            // deactivated here.
            if (trigger.name == "AttackTrigger")
            {
                // double damage for main attack
                trigger.damage = dmg * 2;
                enemyAttacking.attackTrigger = trigger.gameObject;
                enemyAttacking.enemySlash = enemyAttacking.attackTrigger.GetComponentInChildren<EnemySlash>();
                trigger.gameObject.SetActive(false);
            }
            else
            {
                trigger.damage = dmg;
            }
            trigger.unit = lifeUnit;
        }

        if (enemyAttacking.isEmitter && enemyAttacking.autoGun != null)
        {
            // Also integer division: damage 15 gives bullets of 5.
            enemyAttacking.autoGun.bulletDamage = (int)Mathf.Floor(damage / 3);
        }
    }

    void Update()
    {
        // A spawner finishes only when it is in the idle state and spawnTime has elapsed. Clearing
        // isSpawner makes this run once.
        if (enemyMovement.isSpawner)
        {
            spawnTime -= Time.deltaTime;
            var animatorinfo = animator.GetCurrentAnimatorStateInfo(0);

            if (animatorinfo.nameHash == Animator.StringToHash("Base Layer.idle"))
            {
                if (spawnTime <= 0)
                {
                    foreach (HitBox hitbox in hitBoxs)
                    {
                        hitbox.GetComponent<Collider2D>().enabled = true;
                    }
                    enemyMovement.isSpawner = false;
                }
            }
        }
        // Alpha drops by 2 per second, so a fully opaque sprite fades in about half a second. The
        // loop body returns on its first pass, so only the first entry is faded, and no later part
        // of Update runs.
        if (died)
        {
			foreach (Renderer renderer in renderers) 
			{
				if (renderer == null)
					return;

               	var color = renderer.material.color;
               	color.a -= 2 * Time.deltaTime;
                renderer.material.color = color;

				if (color.a <= 0 && animator != null)
				{
					// Destroys the animator's object once the faded renderer is fully transparent.
					Destroy(animator.gameObject);
				}
				return;
			}
			return;
        }

        if (knockingBackTime > 0)
        {
            knockingBackTime -= Time.deltaTime;

            // The color switches every 0.2 s. At 0.3 s left, FloorToInt(1.5) = 1 gives white, and
            // at 0.1 s left, 0 gives red.
            Color color = (Mathf.FloorToInt(knockingBackTime / 0.2f) % 2 == 1) ? Color.white : Color.red;
            SetEnemyColor(color);
        }
        else
        {
            SetEnemyColor(Color.white * colorTint);
        }

        // When stunTime reaches zero or below while stunning, the stun is ended.
        if (stunTime > 0)
        {
            stunTime -= Time.deltaTime;
        }
        if (stunTime <= 0 && stunning)
        {
            StopStun();
        }
    }

    void SetEnemyColor(Color color)
    {
        foreach (Renderer r in renderers)
        {
            if (r == null)
                continue;
            // Writes the shader's "_HitColor" property, which is separate from the
            // SpriteRenderer.color set by ChangeEnemyColor and DefaultEnemyColor.
            r.material.SetColor("_HitColor", color);
        }
    }

    private IEnumerator PlayAnimDie()
    {
        // The "die" trigger is set only after the current frame ends.
        yield return new WaitForEndOfFrame();
        if (animator != null)
        {
            animator.SetTrigger("die");
        }
    }

    public void SetDie()
    {
        if (died)
        {
            return;
        }

        // The room is notified before died is set and before any teardown.
        Room.instance.OnEnemyDie(this);
        SetEnemyColor(Color.white * colorTint);
        died = true; ;
        // Removing the trigger colliders stops the dying enemy from dealing further hits.
        foreach (DamageTrigger trigger in damageTriggers)
        {
            if (trigger.GetComponent<Collider2D>() == null)
                continue;

            Destroy(trigger.GetComponent<Collider2D>());
        }
        StartCoroutine(PlayAnimDie());

        enemyAttacking.OnDie();
        // Disabling this component stops Unity from calling its Update.
        enabled = false;
        enemyThinking.OnDie();
        enemyThinking.enabled = false;
        enemyMovement.enabled = false;
        enemyAttacking.enabled = false;
		// A carrier uses its skill on death. A looter loses its collector collider, and its coins
		// drop after destroyTime / 2, before the object is destroyed at destroyTime.
		EnemySkill skill = GetComponent<EnemySkill>();
        if (skill != null)
        {
            if (skill.isCarrier)
            {
                skill.Use();
            }
			if(skill.isLooter)
			{
				CoinCollector coinCollector = skill.GetComponentInChildren<CoinCollector>();
                Destroy(coinCollector.GetComponent<Collider2D>());
				
                GameManager.instance.StartDelay(destroyTime / 2, delegate {
                    coinCollector.DropCoins();
                });
			}
            skill.enabled = false;
        }
        // Each special attack is disabled in turn. The first one found attacking gets OnDie, and
        // the loop stops there.
        foreach (EnemySpecialAttacking skillAttack in enemySpecialAttackings)
        {
            if (skillAttack != null)
            {
                skillAttack.enabled = false;
            }
            if (skillAttack.attacking)
            {
                skillAttack.OnDie();
                break;
            }
        }
        // Loot and delayed destruction apply only to non-bosses, and drops happen only outside
        // boss rooms.
        if (!isBoss)
        {
            if (Room.instance != null && !Room.instance.isBossRoom)
            {
                float rateDropMaterial = UnityEngine.Random.Range(0f, 1f);
                if (ConfigManager.MaterialDropRateConfig["enemyDropRate"].ToFloat() > rateDropMaterial)
                {
                    int coinValue = 1;
                    // Coin value is (max health + damage) divided by a random value between the
                    // two enemyRate bounds. For example, (125 + 15) / 7 rounds up to 20.
                    coinValue = Mathf.CeilToInt((lifeUnit.healthMax + enemyAttacking.damage) / 
                                                UnityEngine.Random.Range(ConfigManager.brokenItemsConfig["coin"]["enemyRate"][0].ToFloat(),ConfigManager.brokenItemsConfig["coin"]["enemyRate"][1].ToFloat()));

                    // A quest material drop is checked separately from the coin-or-material choice
                    // below.
                    if (QuestManager.instance != null && QuestManager.instance.collecting && QuestManager.instance.collectingType == "misc")
                    {
                        string materialId;
                        if (QuestManager.instance.CanEnemyDropQuestCollectingMaterial(name, out materialId))
                        {
                            GameManager.instance.DropMaterial(gameObject.transform.position, materialId);
                        }
                    }
                    // Material chance is materialChance[0] plus a per-level bonus, capped at
                    // materialChance[1]. For example, 0.1 + 0.02 × 3 = 0.16, so coins drop with a
                    // weight of 84.
                    if (ConfigManager.MaterialDropRateConfig["enemy"].ContainsKey(gameObject.name))
                    {
                        float extraChance = 0;
                        if (Room.instance != null && Room.instance.roomData != null)
                        {
                            extraChance = ConfigManager.MaterialDropRateConfig["materialChanceByRoomLevel"].ToFloat() * Room.instance.roomData.level;
                        }
                        float chanceDrop = ConfigManager.MaterialDropRateConfig["materialChance"][0].ToFloat() + extraChance;
                        if (chanceDrop > ConfigManager.MaterialDropRateConfig["materialChance"][1].ToFloat())
                        {
                            chanceDrop = ConfigManager.MaterialDropRateConfig["materialChance"][1].ToFloat();
                        }
                        float ratioCoinDrop = 1 - chanceDrop;
                        // The coin chance is passed to PseudoRandom as a percentage under a fixed
                        // key.
                        bool isCoinDrop = PseudoRandom.instance.GetRandomChange("Enemy_CoinDropChance", ratioCoinDrop * 100);
                        if (isCoinDrop)
                        {
                            GameManager.instance.dropCoin(transform.position, coinValue, 0, true);
                        }
                        else
                        {
                            JsonData dropMatList = ConfigManager.MaterialDropRateConfig["enemy"][this.name];
                            // Starts at a random entry. Null entries are skipped by wrapping
                            // forward through the list, with at most 3 retries.
                            int rndMatInd = UnityEngine.Random.Range(0, dropMatList.Count);
                            int tryCount = 0;
                            object itemObj;
                            while (true)
                            {
                                 itemObj = ConfigManager.MaterialDropRateConfig["enemy"][this.name][rndMatInd];
                                if (itemObj != null)
                                {
                                    break;
                                }
                                else
                                {
                                    rndMatInd = NGUIMath.RepeatIndex(rndMatInd + 1, dropMatList.Count);
                                    tryCount++;
                                }
                                if (tryCount == 3) break;
                            }
                            if (itemObj != null)
                            {
                                string itemId = itemObj.ToString();
                                GameManager.instance.DropMaterial(gameObject.transform.position, itemId);
                            }
                        }
                    }
                }
            }
            // Bosses are not destroyed here.
            Destroy(gameObject, destroyTime);
        }

        if (stunning)
        {
            StopStun();
        }

        // Range with int arguments excludes the maximum, so the chance is 1 / currentEnemyCount,
        // and a count of 1 always gives a chest. Zeroing spawnByEnemyCount allows only one such
        // chest per room.
        if (Room.instance.roomData.spawnByEnemyCount > 0)
        {
            int enemyCount = Room.instance.currentEnemyCount;
            int rndCount = UnityEngine.Random.Range(0, enemyCount);
            if (rndCount == 0)
            {
                GameManager.instance.CreateItem(transform.position,ItemEnum.Chest_Challenge);
                Room.instance.roomData.spawnByEnemyCount = 0;
            }
        }

        // Decremented after the chest roll and clamped at zero.
        Room.instance.currentEnemyCount--;
        if (Room.instance.currentEnemyCount < 0)
        {
            Debug.LogWarning("Some thing wrong, enemy count = " + Room.instance.currentEnemyCount);
            Room.instance.currentEnemyCount = 0;
        }

		// The name is copied into a local, which the callback reads one second later instead of
		// reading it from this component.
		string enemyName = name;

        GameManager.instance.StartDelay(1, delegate {
			QuestManager.instance.UpdateActionKillEnemy(enemyName);
        });


        if (ChallengerChest.instance != null)
            ChallengerChest.instance.dealDmg = true;
        if (OnDie != null)
            OnDie(gameObject);
    }

    public virtual void SetKnockBack(Vector3 position)
    {

        // position - state
        float impactValue = Mathf.Abs(position.z);
        // z carries both the push strength and the mode. For example, z = -5 pushes with strength
        // 5 and plays the hit animation, while z = 5 pushes equally without it.
        thinkOnKnockback = (position.z >= 0);
        position.z = 0;

        // Pushes away from the source horizontally, with a fixed upward value of 2.
        int sign = transform.position.x > position.x ? 1 : -1;

        float upwardValue = 2f;

        if (animator != null && !thinkOnKnockback)
        {
            animator.SetTrigger("hit");
        }

        // assume damage
        int facing = position.x - transform.position.x >= 0 ? 1 : -1;
        Vector3 splatterPosition = transform.position + Vector3.up + (Vector3.right * facing * 1f);

        // The hit flash starts even when the checks below skip the push. Stunned, frozen and
        // TheHero enemies return early, so attacking, thinking and the health bar are not updated.
        knockingBackTime = knockBackTime;

        // no need to knockback if enemy is stunning or freezing
        if (stunning || freezing || name.In(new string[] { "TheHero", "TheHero3" }))
        {
            return;
        }

        // check if attacking boss -> no knock back
        bool willKnockBack = true;
        foreach (EnemySpecialAttacking attacking in enemySpecialAttackings)
        {
            if (attacking.attacking)
            {
                willKnockBack = false;
                break;
            }
        }

        if (willKnockBack)
        {
            enemyMovement.OnKnockBack(new Vector2(sign * impactValue, upwardValue), knockBackTime, position, false);
        }
        enemyAttacking.OnKnockBack(!thinkOnKnockback);
        enemyThinking.OnKnockBack();

        if (ChallengerChest.instance != null)
            ChallengerChest.instance.dealDmg = true;
        if (!isBoss)
        {
            // Non-bosses create their health bar lazily on the first knockback.
            if (lifeUnit.healthBar == null)
                lifeUnit.InitHealthBar();
        }
        if (lifeUnit.healthBar != null)
        {
            lifeUnit.healthBar.UpdateHealth();
        }
    }

    public void SetKnockBack(Vector3 toPos, float v)
    {
        Debug.Log("KnockB_V");
        // Moves the enemy toward toPos at speed v. The flash time is the travel time: a flyer 6
        // units away at v = 3 gets 2 s, while ground enemies use only the x distance.
        Vector3 tmp = toPos - transform.position;
        if (enemyMovement.isFlyer)
        {
            knockingBackTime = Vector3.Magnitude(tmp) / v;
            Debug.Log(GetComponent<Rigidbody2D>().velocity);
            // The movement call receives the fixed knockBackTime, while knockingBackTime gets the
            // computed travel time.
            enemyMovement.OnKnockBack((tmp.normalized*v), knockBackTime, toPos, true);
        }
        else
        {
            knockingBackTime = Mathf.Abs(tmp.x) / v;
            enemyMovement.OnKnockBack(new Vector2(tmp.x, 0).normalized * v, knockBackTime, toPos, true);
        }
        enemyAttacking.OnKnockBack(true);
        enemyThinking.OnKnockBack();
    }

    public void SetEnableHitboxs(bool enabled)
    {
        foreach (HitBox hitBox in hitBoxs)
        {
            // Destroyed entries test false and are skipped. This toggles the HitBox components,
            // not their colliders.
            if (hitBox)
            {
                hitBox.enabled = enabled;
            }
        }
    }

    public bool IsKnockbacking()
    {
        // Pushes made with z of zero or more do not count.
        return knockingBackTime > 0 && !thinkOnKnockback;
    }

    public void SetStun(StunObject sendObj)
    {
        float time = sendObj.time;
        SetStun(time);
    }

    public void SetStun(float time)
    {
        if (died)
        {
            return;
        }
        // TheHero enemies play a sound on every call, including calls that only extend an existing
        // stun.
        if (name.Contains("TheHero"))
        {
            SoundManager.Play3dSound(gameObject, "Sounds/SFX/hero_defense_lost", true, true, 1f, false, true, 60f, false);
        }

        // A repeated stun keeps the longer remaining time, e.g. 1.2 s left and a new 0.5 s keeps
        // 1.2 s, and it does not replay the animation.
        if (stunning)
        {
            stunTime = Mathf.Max(stunTime, time);
            return;
        }
        enemyMovement.Stop();
        if (stunObject == null)
        {
            stunObject = Instantiate(Resources.Load<GameObject>("Enemies/StunObject"), transform.position + Vector3.up * 3, Quaternion.identity) as GameObject;
            stunObject.transform.parent = stunPosition;
            stunObject.transform.localPosition = Vector3.zero;
        }

        // The first stun stops movement, turns gravity on and makes a flyer fall, and removes the
        // shield. StopStun reverses these changes.
        animator.SetBool("stun", true);
        animator.SetTrigger("fall");
        stunning = true;
        stunTime = time;
        GetComponent<Rigidbody2D>().gravityScale = 1;
        enemyMovement.isFlyer = false;
        lifeUnit.hasShield = false;
    }

    public void StopStun()
    {
        stunning = false;
        animator.SetBool("stun", false);

        if (stunObject != null)
        {
            Destroy(stunObject);
        }
        // Gravity returns to 0 and flying returns to defaultFlyer, whatever they were before the
        // stun.
        GetComponent<Rigidbody2D>().gravityScale = 0;
        enemyMovement.isFlyer = enemyMovement.defaultFlyer;
        lifeUnit.hasShield = true;
    }

    public void ChangeEnemyColor(Color color)
    {
        foreach (Renderer r in renderers)
        {
            if (r == null)
                continue;
            if (r is SpriteRenderer)
            {
                ((SpriteRenderer)r).color = color;
                // Sets SpriteRenderer.color rather than "_HitColor", and reapplies the mask
                // texture.
                r.material.SetTexture("_MaskTex", maskTex);
            }
        }
    }

    public void DefaultEnemyColor()
    {
        foreach (Renderer r in renderers)
        {
            if (r == null)
                continue;
            if (r is SpriteRenderer)
            {
                ((SpriteRenderer)r).color = defaultColor;
                r.material.SetTexture("_MaskTex", maskTex);
            }
        }
    }

    public void SetFreeze(bool status)
    {
        if (status)
        {
            // A repeated freeze is ignored. Unfreezing re-enables every component unless the enemy
            // has died, even ones that were disabled before the freeze.
            if (!freezing)
            {
                // Zeroing the animator speed pauses the animation, and the velocity is cleared so
                // the enemy stops in place.
                freezing = true;
                animator.speed = 0;
                GetComponent<Rigidbody2D>().velocity = Vector3.zero;
                ChangeEnemyColor(Color.white);
                if (enemyAttacking != null) enemyAttacking.enabled = false;
                if (enemyMovement != null) enemyMovement.enabled = false;
                if (enemyThinking != null) enemyThinking.enabled = false;
                if (GetComponent<EnemySkill>() != null) GetComponent<EnemySkill>().enabled = false;
            }
        }
        else
        {
            // Unfreezing runs even if the enemy was not frozen. Animator speed and color are
            // restored before the died check, so a dead enemy resumes animating.
            freezing = false;
            animator.speed = 1;
            DefaultEnemyColor();
            if (died) return;
            if (enemyAttacking != null) enemyAttacking.enabled = true;
            if (enemyMovement != null) enemyMovement.enabled = true;
            if (enemyThinking != null) enemyThinking.enabled = true;
            if (GetComponent<EnemySkill>() != null) GetComponent<EnemySkill>().enabled = true;
        }
    }
}
