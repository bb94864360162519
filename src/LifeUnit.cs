/*
 * Tracks health and mana for one unit: teamId 0 is the player side, 1 is enemies. SetHealth and
 * SetMana clamp every change and mirror it to any HUD bars. Hits arrive through
 * OnHitBoxCollissDamageTrigger, which rolls crits, applies armor and trait scaling, and passes
 * damage to OnAttacked. It then shows numbers and knockback and opens a short invusibleTime
 * window. On death it runs sounds, quests, stats and achievements. Heals and damage are mirrored
 * to linkedLife. Update ticks regen and invusibleTime, and OnDestroy plays the death particle of a
 * dead unit.
 */
using UnityEngine;
using DG.Tweening;
public class LifeUnit : MonoBehaviour {
	/// <summary>
	/// Seconds between regen ticks. It is also the multiplier applied to the per-second rates on
	/// each tick.
	/// </summary>
	private const float RegenTime = 0.1f;

	/// <summary>
	/// Another unit that receives this unit's heals and damage, capped by what this unit can
	/// actually gain or lose.
	/// </summary>
	public LifeUnit linkedLife;
    public GameObject healthBarPref;
	/// <summary>
	/// Code branches on 0 for the player side and 1 for enemies. Other values skip both
	/// team-specific branches.
	/// </summary>
	public int teamId;
	public HealthBar healthBar;
	private HealthBar manaBar;
	public MATERIAL_TYPE materialType;
	public float healthMax = 1000;
	public float manaMax = 100;
	/// <summary>
	/// Current values, kept within 0 to their max by SetHealth and SetMana.
	/// </summary>
	public float health;
	public float mana;
	private float jumpVelocity = 5;
	/// <summary>
	/// Per-second amounts, applied in RegenTime-sized steps by RegenManaHP.
	/// </summary>
	public float manaRegenRate = 0;
	public float hpRegenRate = 0;

	public int speed;
	public int armor;
	public bool died;
	/// <summary>
	/// Seconds left in which hits are ignored. For teamId 0 the hitbox colliders stay off until it
	/// reaches zero.
	/// </summary>
	private float invusibleTime = 0;
	public CharacterHealthBar characterHealthBar;
	public CharacterHealthBar characterManaBar;
	/// <summary>
	/// Countdown to the next regen tick.
	/// </summary>
	private float regenTime;

	/// <summary>
	/// A shielded enemy takes only 1 damage from hits on its guarded side.
	/// </summary>
	public bool hasShield;
	/// <summary>
	/// Sign of the x direction the shield faces; 0 guards every side.
	/// </summary>
	public int shieldDirec;
	public GameObject shield;
	public bool disableWhenAttacked = true ;
    public bool createDiedParticle = true;

    /// <summary>
    /// Scales every speed that GetKnockBackSpeed returns.
    /// </summary>
    public float knockBackRate = 0.5f;
    private float disableTime;

	public HitBox [] hitBoxs;

    public BoxCollider2D movementBox;

	/// <summary>
	/// Stops mana regen only; health regen still runs.
	/// </summary>
	public bool lockedRegenMana;
	/// <summary>
	/// If empty when an enemy dies, it is filled from the hit hitbox's material.
	/// </summary>
	public string[] dyingSounds;

    public GameObject particle_ShieldBlock;
    public GameObject particle_Die;


    public Transform visualCenter;

    public GameObject prefabParticle_Heal;
    public GameObject prefabParticle_Recharge;
    public GameObject particle_Heal;
    public GameObject particle_Recharge;


	void Start () {
        SetHealth(healthMax);
        SetMana(manaMax);
        movementBox = gameObject.GetComponent<BoxCollider2D>();

		// Enemies without EnemyInstance wire their hitboxes here, falling back to every child
		// including inactive ones. Null entries in an assigned array are skipped.
		if(teamId!=0){
			if(GetComponent<EnemyInstance>()==null){
				if(hitBoxs == null || hitBoxs.Length == 0){
					hitBoxs = GetComponentsInChildren<HitBox>(true);
				}
				foreach(HitBox hitBox in hitBoxs){
                    if(hitBox == null){
                        continue;
                    }
					hitBox.lifeUnit = this;

					hitBox.enabled = true;

					hitBox.GetComponent<Collider2D>().enabled = true;
				}
			}

            // The death particle is made once, placed at the collider offset and hidden until
            // OnDestroy plays it.
            if (createDiedParticle && particle_Die == null)
            {
                particle_Die = gameObject.InstantiatePrefab(Prefabs.instance.particle_Enemy_Die, true);
                particle_Die.SetSortingOrder(GUIManager.SORTING_ORDER_BULLET);
                if (movementBox != null)
                {
                    particle_Die.transform.localPosition = movementBox.offset;
                }
                particle_Die.SetActive(false);
            }
		}
        else
        {
            // The player collects only active child hitboxes, since includeInactive defaults to
            // false.
            hitBoxs = GetComponentsInChildren<HitBox>();
			foreach(HitBox hitBox in hitBoxs){
				hitBox.lifeUnit = this;

				hitBox.enabled = true;

				hitBox.GetComponent<Collider2D>().enabled = true;
			}
        }


		// Written directly after the SetHealth and SetMana calls above, so no bar update follows.
		health = healthMax;
		mana = manaMax;
	}


	/// <summary>
	/// Creates a floating bar under healthBarGroup and binds it. SetHealth refreshes it only when
	/// health actually changes.
	/// </summary>
	public void InitHealthBar(){
		GameObject pref = Resources.Load("GUI/HealthBar") as GameObject;
		GameObject healthBar = Object.Instantiate(pref) as GameObject;
		healthBar.transform.parent = GameManager.instance.healthBarGroup;
		healthBar.transform.localScale = Vector3.one;
		this.healthBar = healthBar.GetComponent<HealthBar>();
		this.healthBar.SetLifeUnit(this);
	}
	/// <summary>
	/// Refills health to the new maximum whatever it was before; SetHealthMax(1200) leaves health
	/// at 1200.
	/// </summary>
	public void SetHealthMax(float health){
		bool hasFull = this.health >= this.healthMax ;
		this.healthMax = health;
		SetHealth(health);
	}


	public void SetManaMax(float mana){
		bool hasFull = this.mana >= this.manaMax ;
		this.manaMax = mana;
		SetMana(mana);
	}

	/// <summary>
	/// Clamps into 0 to healthMax before storing. With healthMax 1000, 1234 becomes 1000 and -5
	/// becomes 0. The text is rounded up, so 12.3 shows as 13.
	/// </summary>
	public void SetHealth(float health){
		if(health > healthMax){
			health = healthMax;
		}
		if(health < 0){
			health = 0;
		}
		// Measured against the old value so the floating bar redraws only on a real change.
		float deltaHealth = health - this.health ;
		this.health = health;
		float p = this.health / healthMax*1.0f;
		if(characterHealthBar != null){
			characterHealthBar.value = p;
			characterHealthBar.valueLabel.text = string.Empty + Mathf.Ceil(this.health);
		}

		if(healthBar != null){
			if(deltaHealth != 0){
				healthBar.UpdateHealth();
			}
		}

	}
    /// <summary>
    /// Takes a per-second rate and scales it by this frame's time. It updates only the character
    /// bar, not the floating bar, and never calls Die.
    /// </summary>
    public void SetHealthOverTime(float deltaHealth)
    {
        health += (deltaHealth * Time.deltaTime);
        if (health > healthMax)
        {
            health = healthMax;
        }
        if (health < 0)
        {
            health = 0;
        }
        float p = health / healthMax * 1.0f;
        if (characterHealthBar != null)
        {
            characterHealthBar.value = p;
            characterHealthBar.valueLabel.text = string.Empty + Mathf.Ceil(health);
        }
    }

	public void SetMana(float mana){
		if(mana > manaMax){
			mana = manaMax;
		}
		if(mana < 0){
			mana = 0;
		}
		this.mana = mana;

		// Mana text is rounded down, so 9.9 shows as 9.
		float p = this.mana / manaMax*1.0f;

		if(characterManaBar != null){
			characterManaBar.value = p;
			characterManaBar.valueLabel.text = string.Empty + Mathf.Floor(this.mana);
		}

		if(manaBar != null){
			manaBar.value = p;
		}
	}

	/// <summary>
	/// Percent of healthMax, rounded, with a floor of 1. For 1% of 40, 0.4 rounds to 0 and becomes
	/// 1.
	/// </summary>
	public void IncreaseHealthPercen(int percen){
		float delta = Mathf.Round(percen / 100.0f * healthMax);
		if(delta <= 0){
			delta = 1;
		}
		IncreaseHealth(delta);
	}
	/// <summary>
	/// Floating heal text appears only for player-side gains that round to at least 1.
	/// </summary>
	public void IncreaseHealth(float delta){
        if (delta > 0 && teamId == 0 && Mathf.RoundToInt(delta) != 0)
        {
            GameManager.instance.CreateTextUp(Mathf.RoundToInt(delta).ToString(), transform.position, GUIManager.COLOR_TEXT_HP, Vector3.right * 0.25f);
        }

        // The linked unit gets at most the missing health, measured before this unit changes. At
        // 950 of 1000, a 100 heal passes 50 on.
        if(linkedLife != null && !linkedLife.died)
        {
            float deltaLinked = Mathf.Min(delta, (healthMax - health));
            linkedLife.IncreaseHealth(deltaLinked);
        }
		SetHealth(health + delta);
	}

	public void IncreaseMana(float delta){
		if(delta > 0 && teamId == 0 && Mathf.RoundToInt(delta) != 0){
			GameManager.instance.CreateTextUp(Mathf.RoundToInt(delta).ToString(),transform.position,GUIManager.COLOR_TEXT_MP,Vector3.left*0.25f);
		}

		SetMana(mana + delta);
	}

	/// <summary>
	/// Rounded down with no minimum. For example, 15% of 50 gives 7, and tiny percentages give 0.
	/// </summary>
	public void IncreaseManaPercen(int percen){
		int delta = Mathf.FloorToInt(( percen / 100.0f * manaMax ));
		IncreaseMana(delta);
	}
	/// <summary>
	/// Fails without changing anything when the cost exceeds current mana. An equal cost is allowed
	/// and leaves 0.
	/// </summary>
	public bool UseMana(float mana){
		if(mana > this.mana){
			return false;
		}
		SetMana(this.mana - mana);
		return true;
	}

	/// <summary>
	/// Pushes the countdown back by 0.1 s and adds a tenth of each rate. An hpRegenRate of 5 gives
	/// 0.5 a tick, about 5 per second.
	/// </summary>
	void RegenManaHP(){
		regenTime += RegenTime;
		if(!lockedRegenMana){
			SetMana(mana + manaRegenRate*RegenTime);
		}
		SetHealth(health + hpRegenRate*RegenTime);

	}

	/// <summary>
	/// Dead units stop ticking entirely. Die also disables this component.
	/// </summary>
	void Update () {
		if(died){
			return;
		}

		if(regenTime > 0){
			regenTime -= Time.deltaTime;
		}
		if(manaRegenRate>0 || hpRegenRate > 0){
			if(regenTime <= 0) {
				RegenManaHP();
			}
		}
		// When the window ends, the player's hitbox colliders turned off after the last hit are
		// switched back on.
		if(invusibleTime > 0){
			invusibleTime -= Time.deltaTime;
			if(invusibleTime<=0 ){
				if(teamId == 0){
					foreach(HitBox hitBox in hitBoxs){
						hitBox.GetComponent<Collider2D>().enabled = true;
					}
				}
			}
		}
	}
	public bool IsInvisible (){
		return invusibleTime > 0 ;
	}

	/// <summary>
	/// Maps the world position to UI space by the ratio of the UI height to the screen height. Both
	/// axes use Screen.height, and Flexible scaling makes the ratio 1. With manualHeight 720 and a
	/// 1440-pixel screen, y 720 becomes 360, plus 150 above.
	/// </summary>
	void UpdateHeathBarPosition(){
		if(Camera.main == null){
			return;
		}

		Vector3 screenPos = Camera.main.WorldToScreenPoint(transform.position);

		float uiH = GameManager.instance.uiRoot.manualHeight;

		if(GameManager.instance.uiRoot.scalingStyle == UIRoot.Scaling.Flexible){
			uiH = Screen.height;
		}

		float posy = screenPos.y / Screen.height * uiH + (150);
		float posx = screenPos.x / Screen.height * uiH;
		healthBar.transform.localPosition = new Vector3(posx,posy,0);
	}

	/// <summary>
	/// Blocks unless the trigger is behind the shield. With shieldDirec 1, a trigger at dx -2 gives
	/// -2 &lt; 0, so the hit passes.
	/// </summary>
	public bool HasShield (HitBox hitbox, DamageTrigger damageTrigger, Vector3 hitPos) {
		if( ! hasShield ){
			return false;
		}

		if(shieldDirec!=0){
			if( ( damageTrigger.transform.position - transform.position ).x * shieldDirec < 0){
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Resolves one hit from a damage trigger through crits, scaling, shields, feedback and death
	/// bookkeeping, in that order.
	/// </summary>
	public void OnHitBoxCollissDamageTrigger(HitBox hitbox, DamageTrigger damageTrigger, Vector3 hitPos){
		if(died){
			return;
		}
		if(invusibleTime > 0){
			return;
		}
		float damage, critD, initialDamage;
		// The crit is rolled even when the hitbox is disabled, but a disabled hitbox zeroes the
		// damage.
		float initialCritD = GetCritDFromDamageTrigger(damageTrigger, out initialDamage);
		if(!hitbox.enabled)
		{
			initialDamage = 0;
		}
		// Trait scaling applies after armor.
		UpdateSecretWeakness(damageTrigger, initialDamage, out damage);
		critD = initialCritD;

		Vector3 knockBackPos = damageTrigger.transform.position;
		// Reflects a share of the damage to the attacking unit. For example, 200 damage with
		// reflectPercent 10 sends 20 back.
		if(teamId == 0) {
			if(damageTrigger.unit != null)
			{
				damageTrigger.unit.OnAttacked(damage * (ExtensionMethods.ToFloat(Character.instance.characterEquiment.totalEquipmentStats["reflectPercent"])/100.0f));
			}
            // Resets the player's idle timer.
            Character.instance.timeSinceLastInput = 0;
		}else if(teamId == 1){
			EnemySkill enemySkill = GetComponent<EnemySkill>();
			if(enemySkill != null){
				if(enemySkill.bucking){
					SoundManager.Play3dSound(gameObject, "Sounds/SFX/impact_invulnerable", true, true, 1.0f, false, true, 50.0f, false);
				}
			}

			// A shield hit always costs 1, hides impact effects, and plays a block particle that
			// is created once and parented to the shield.
			if(HasShield(hitbox, damageTrigger, hitPos)){
				damage = 1;
				SoundManager.Play3dSound(gameObject, "Sounds/SFX/impact_invulnerable", true, true, 1.0f, false, true, 50.0f, false);
				for(int i = 0; i < hitBoxs.Length; i++) {
					if((hitBoxs[i] != null) && (hitBoxs[i].particle_Impact != null)){
						hitBoxs[i].particle_Impact.SetActive(false);
					}
				}
                if(particle_ShieldBlock == null){
                    particle_ShieldBlock = gameObject.InstantiatePrefab(Prefabs.instance.particle_Shield_Block, true);
                    if (shield != null)
                    {
                        particle_ShieldBlock.transform.parent = shield.transform;
                        particle_ShieldBlock.transform.localPosition = Vector3.zero;
                        particle_ShieldBlock.transform.localRotation = Quaternion.Euler(Vector3.zero);
                    }
                    particle_ShieldBlock.SetSortingOrder(GUIManager.SORTING_ORDER_BULLET);
                }
                particle_ShieldBlock.SetActive(true);
                particle_ShieldBlock.GetComponent<ParticleSystem>().Play();
			}
		}

        // Writes to the trigger object itself, so zero-damage hits carry no knockback.
        if (damage == 0)
        {
            damageTrigger.knockB = 0;
        }
        // Hits of 1 or less, such as shield blocks and disabled hitboxes, display as non-crit.
        if (damage <= 1)
        {
            critD = 1;
        }

        float oldHealth = health;

		OnAttacked(damage);

        if (teamId == 1)
        {
            GameManager.instance.CreateDamageUp(damage, critD, hitPos, Color.white);
        }else if(Character.instance.shielding)
        {
            // The shown number matches the shield reduction OnAttacked applies. With 90 damage and
            // blockPercent 40, it shows 54.
            GameManager.instance.CreateDamageUp(Mathf.Floor(damage * (1.0f - (ExtensionMethods.ToFloat(ConfigManager.equipmentsConfig["offhand"]["items"]["Shield"]["blockPercent"]) / 100f))), critD, hitPos, Color.red);
        }
        else
        {
            GameManager.instance.CreateDamageUp(damage, critD, hitPos, Color.red);
        }

		// The player cannot be hit again until Update re-enables these colliders when
		// invusibleTime ends.
		if(teamId == 0){
			foreach(HitBox hitBox in hitBoxs){
				hitBox.GetComponent<Collider2D>().enabled = false;
			}
		}

        // Any hit on the unit named Character, even for zero damage, clears the no-damage boss
        // status and resets the 30-kill streak.
        if(name == "Character")
        {
            if(ExtensionMethods.ContainsKey(ConfigManager.achievementsData["currentAchievements"], "BeatABossWithoutTakingDamage"))
            {
                AchievementManager.instance.SetAchievementStatus("BeatABossWithoutTakingDamage", false);
            }

            if (ExtensionMethods.ContainsKey(ConfigManager.achievementsData["currentAchievements"], "Kill30EnemiesInOnePlayThroughWithoutTakingDamage"))
            {
                AchievementManager.instance.ResetAchievement("Kill30EnemiesInOnePlayThroughWithoutTakingDamage");
            }
        }

		if(!died){
			if(teamId == 1)
            {
                knockBackPos.z = GetKnockBackSpeed(damageTrigger.knockB);
                // Damage above a third of healthMax flips the sign of the z value passed to
                // SetKnockBack. With healthMax 300, a hit of 120 does so.
                if(damage > healthMax/3.0f)
                {
                    knockBackPos.z = -knockBackPos.z;
                }
                // This SendMessage requires a receiver, unlike the player branch below.
                if (damage > 1) // No knockback for 0 dmg
                {
                    gameObject.SendMessage("SetKnockBack", knockBackPos);
                }
                invusibleTime = 0.2f;
            }else{//character
				// Knockback strength is tenths of healthMax lost, clamped to 1 through 10. 250 of
				// 1000 gives 2, so the speed is knockBackRate times 0.84. The player then gets a
				// full second of invusibleTime.
				int rate = Mathf.FloorToInt( ( damage * 10f / healthMax ) );
				if(rate > 10){
					rate = 10;
				}
				if(rate < 1){
					rate = 1;
				}
                knockBackPos.z = GetKnockBackSpeed(rate);
				gameObject.SendMessage("SetKnockBack", knockBackPos, SendMessageOptions.DontRequireReceiver);
				invusibleTime = 1.0f;
			}
		}else{
			if(teamId == 1){
                // Dying sounds are picked from the hitbox material only when none are assigned.
                // Metal and plastic get three variants, and the other materials listed get the
                // flesh sound.
                if (dyingSounds == null || dyingSounds.Length == 0)
                {
                    switch (hitbox.materialType)
                    {
                        case MATERIAL_TYPE.cotton:
                            dyingSounds = new string[] { "Sounds/SFX/monster_killed_flesh" };
                            break;
                        case MATERIAL_TYPE.electric:
                            dyingSounds = new string[] { "Sounds/SFX/monster_killed_flesh" };
                            break;
                        case MATERIAL_TYPE.flesh:
                            dyingSounds = new string[] { "Sounds/SFX/monster_killed_flesh" };
                            break;
                        case MATERIAL_TYPE.metal:
                            dyingSounds = new string[] { "Sounds/SFX/mech_die_01", "Sounds/SFX/mech_die_02", "Sounds/SFX/mech_die_03" };
                            break;
                        case MATERIAL_TYPE.plastic:
                            dyingSounds = new string[] { "Sounds/SFX/plastic_die_01", "Sounds/SFX/plastic_die_02", "Sounds/SFX/plastic_die_03" };
                            break;
                        case MATERIAL_TYPE.shadow:
                            dyingSounds = new string[] { "Sounds/SFX/monster_killed_flesh" };
                            break;
                        case MATERIAL_TYPE.wood:
                            dyingSounds = new string[] { "Sounds/SFX/monster_killed_flesh" };
                            break;
                    }
                }
                SoundManager.Play3dSound(gameObject, dyingSounds, true, true, 1.0f, false, true, 50.0f, false);
                // Vampire healing uses the dead enemy's healthMax. For healthMax 200 and
                // vampirePercentPerHit 5, the player gains 10.
                if (damageTrigger.teamId == 0)
				{
                    Character.instance.GetComponent<LifeUnit>().IncreaseHealth(Mathf.Ceil(healthMax * (ExtensionMethods.ToFloat(Character.instance.characterEquiment.totalEquipmentStats["vampirePercentPerHit"]) / 100.0f)));
				}
                // The absorb stat is added as a flat mana amount, whoever landed the kill.
                Character.instance.GetComponent<LifeUnit>().IncreaseMana(ExtensionMethods.ToFloat(Character.instance.characterEquiment.totalEquipmentStats["absorbPercentPerHit"]));
			}
            // Quests tracking here
            
            QuestManager.instance.UpdateSideQuests(name,"enemy",1.0f,damageTrigger.name);

            // Counted for every death handled here, whatever the team.
            if (ConfigManager.InventoryPlayerConfig.ContainsKey("ProgressStats"))
            {
                ConfigManager.InventoryPlayerConfig["ProgressStats"]["EnemyKilled"] = 1 + (int)ConfigManager.InventoryPlayerConfig["ProgressStats"]["EnemyKilled"];
            }
                       
            // These checks match substrings of this unit's name and of the trigger's or attacker's
            // name.
            if (ExtensionMethods.ContainsKey(ConfigManager.achievementsData["currentAchievements"], "KillASpiderWithFire")  &&    // Kill a spider with a fire gun
                    (name.Contains("Spider")) && 
                    (damageTrigger.name.Contains("Blast")))
            {
                AchievementManager.instance.UpdateAchievement("KillASpiderWithFire");
            }

            if (ExtensionMethods.ContainsKey(ConfigManager.achievementsData["currentAchievements"], "KillANinjaWithShuriken")  &&    // Kill a ninja with a shuriken
                    (name.Contains("Ninja")) &&
                    (damageTrigger.name.Contains("Shuriken")))
            {
                AchievementManager.instance.UpdateAchievement("KillANinjaWithShuriken");
            }

			if (ExtensionMethods.ContainsKey(ConfigManager.achievementsData["currentAchievements"], "DeathByClown2Times")  &&    // Die by a Clown 2 times
				(name == "Character")  &&
					(damageTrigger.unit != null) &&
					(damageTrigger.unit.name.Contains("Clown")))
			{
				AchievementManager.instance.UpdateAchievement("DeathByClown2Times");
			}

			if (ExtensionMethods.ContainsKey(ConfigManager.achievementsData["currentAchievements"], "DeathByADinosaur10Times")  &&    // Die by a Dinosaur 10 times
				(name == "Character")  &&
					(damageTrigger.unit != null) &&
					(damageTrigger.unit.name.Contains("Dinosaur")))
			{
				AchievementManager.instance.UpdateAchievement("DeathByADinosaur10Times");
			}

            if (ExtensionMethods.ContainsKey(ConfigManager.achievementsData["currentAchievements"], "Kill10PaperCranesInOnePlayThrough") &&  // Kill 10 paper cranes in one run
                     name.Contains("PaperCrane"))
            {
                AchievementManager.instance.UpdateAchievement("Kill10PaperCranesInOnePlayThrough");
            }

            if (ExtensionMethods.ContainsKey(ConfigManager.achievementsData["currentAchievements"], "Kill100EnemiesInOnePlayThrough") &&     // Kill 100 enemies
                teamId == 1)
            {
                    AchievementManager.instance.UpdateAchievement("Kill100EnemiesInOnePlayThrough");
            }

            if (ExtensionMethods.ContainsKey(ConfigManager.achievementsData["currentAchievements"], "Kill30EnemiesInOnePlayThroughWithoutTakingDamage") &&   // Kill 30 enemies without taking any damage
                teamId == 1)
            {
                AchievementManager.instance.UpdateAchievement("Kill30EnemiesInOnePlayThroughWithoutTakingDamage");
            }

            // Any death through this path clears this achievement's status.
            if (ExtensionMethods.ContainsKey(ConfigManager.achievementsData["currentAchievements"], "Go5RoomFromBaseWithoutKillingAnyone"))  // Go 5 room from base without killing anyone
            {
                AchievementManager.instance.SetAchievementStatus("Go5RoomFromBaseWithoutKillingAnyone", false);
            }
            
            // A trigger with teamId 3 counts as one enemy killing another.
            if (ExtensionMethods.ContainsKey(ConfigManager.achievementsData["currentAchievements"], "GetAnEnemyKilledByOtherEnemiesActions") &&   // Get an enemy killed by other enemies actions
                teamId == 1 &&
                damageTrigger.teamId == 3)
            {
                AchievementManager.instance.UpdateAchievement("GetAnEnemyKilledByOtherEnemiesActions");
            }            
            
			if (ExtensionMethods.ContainsKey(ConfigManager.achievementsData["currentAchievements"], "Kill1stEnemy") &&   // Kill your 1st enemy  
				teamId == 1)
			{
				AchievementManager.instance.UpdateAchievement("Kill1stEnemy");
			}

			if (ExtensionMethods.ContainsKey(ConfigManager.achievementsData["currentAchievements"], "Kill1000Enemies") &&   // Kill 1000 enemies
				teamId == 1)
			{
				AchievementManager.instance.UpdateAchievement("Kill1000Enemies");
			}

			//Kill every type of Enemies
			if(teamId == 1 && damageTrigger.teamId == 0){
				if(!ConfigManager.InventoryPlayerConfig["KilledEnemy"].ContainsString(name)){

					ConfigManager.InventoryPlayerConfig["KilledEnemy"].Add (name);
					ConfigManager.SaveAchievementsData();
				}

				if (ExtensionMethods.ContainsKey(ConfigManager.achievementsData["currentAchievements"], "KillEveryTypeOfEnemies"))   // Kill every type of enemies
				{  
                    int value = ConfigManager.InventoryPlayerConfig["KilledEnemy"].Count;
					AchievementManager.instance.UpdateAchievement("KillEveryTypeOfEnemies",1,value);
				}
			}
		}

	}

    /// <summary>
    /// Applies damage directly and skips crit, armor, shield and invusibleTime checks. The damage
    /// shows as non-crit and knocks back from the unit's own position.
    /// </summary>
    public void SetAttacked(float damage)
    {
        OnAttacked(damage);
        GameManager.instance.CreateDamageUp(damage, 1, transform.position, Color.red);
        gameObject.SendMessage("SetKnockBack", transform.position, SendMessageOptions.DontRequireReceiver);
    }

	/// <summary>
	/// Scales damage only when the EnemyTrait flag is set. A trigger named as the trait lists takes
	/// 1.5 times the damage, and any other takes half, so 40 becomes 60 or 20.
	/// </summary>
	private void UpdateSecretWeakness(DamageTrigger damageTrigger, float damage, out float outDamage)
    {
        outDamage = damage;
		EnemyTrait enemyTrait = GetComponent<EnemyTrait>();
		if(enemyTrait!=null){
			if(enemyTrait.isSecretWeakness){
				if(damageTrigger.name == enemyTrait.secretWeaknessName){
					outDamage = outDamage * 1.5f;
				}else{
					outDamage = outDamage * 0.5f;
				}
			}
		}
	}

    float GetCritDFromDamageTrigger(DamageTrigger damageTrigger, out float damage)
    {
		float critD = 1;
		int critBonus = damageTrigger.critC ;
		// check critC > 80% then chance to miss for not being maxed out
		bool hit = false;

		// Up to 80 the roll uses critC directly. Above 80 it asks for 100 - critC under the same
		// key and takes the opposite, so critC 90 asks for 10.
		if (critBonus <= 80)
		{
			hit = PseudoRandom.instance.GetRandomChange("CritHit", critBonus);
		}
		else
		{
			hit = !PseudoRandom.instance.GetRandomChange("CritHit", 100 - critBonus);
		}

		// A crit multiplies by critD percent, so critD 150 gives 1.5.
		if ((critBonus > 0) && (hit))
		{
			critD = damageTrigger.critD / 100.0f;
		}

        damage = damageTrigger.damage * critD;
        // Armor divides by 1 plus armor/300. For example, 100 damage against armor 100 gives 75.
        damage = damage * 300 / (300 + armor);
        if (damage <= 0)
        {
            damage = 1;
        }

        return critD;
    }

    /// <summary>
    /// Returns 0.3 plus 0.27 per point of knockB. For example, knockB 10 gives 3.0, which a
    /// knockBackRate of 0.5 halves to 1.5.
    /// </summary>
    float GetKnockBackSpeed(int knockB)
    {
        float v = (0.3f + (knockB / 10.0f) * 2.7f);
        return knockBackRate * v;
    }
    /// <summary>
    /// Also used by SetDisableTime; both just set invusibleTime.
    /// </summary>
    public void SetInvisible(float time)
    {
        invusibleTime = time;
    }

    public void OnAttacked(float damage)
    {

		// The player's shield lowers damage by blockPercent, rounded down.
		if(teamId == 0){
			if(Character.instance.shielding){
				damage = Mathf.Floor(damage * (1.0f - (ExtensionMethods.ToFloat(ConfigManager.equipmentsConfig["offhand"]["items"]["Shield"]["blockPercent"])/100f)));
			}


			// Vibration is scaled by damage over half of healthMax, clamped from 0.35 to 1, then
			// times 0.75. For example, 100 of 1000 gives 0.2625.
			if(Character.instance.lifeUnit == this){
				float p = damage/(0.5f*Character.instance.lifeUnit.healthMax);
				if(p > 1){
					p = 1;
				}
				if(p<0.35f){
					p = 0.35f;
				}

                SoundManager.instance.SetVibrate(true, p*0.75f);
			}
		}
        // The linked unit loses at most this unit's remaining health, measured before subtraction.
        if( linkedLife != null )
        {
            float deltaLinked = Mathf.Min(damage, health);
            linkedLife.OnAttacked(deltaLinked);
        }

        SetHealth(health - damage);

        // Below 1, rather than at 0, counts as dead, so 0.5 health remaining still dies.
        if (health < 1)
        {
            Die();
        }

    }
    public void Die()
    {
        // Guards against running death events twice.
        if (died)
        {
            return;
        }
        died = true;
        // A unit with CharController raises the player event; any other unit raises the enemy
        // event and loses its collider and physics motion.
        if (GetComponent<CharController>() != null)
        {
            if (EventManager.instance.onPlayerDies != null)
            {
                EventManager.instance.onPlayerDies();
            }
        }
        else
        {
            if (EventManager.instance.onEnemyDies != null)
            {
                EventManager.instance.onEnemyDies(this);
            }




            Destroy(GetComponent<Collider2D>());
            if (GetComponent<Rigidbody2D>() != null)
            {
                GetComponent<Rigidbody2D>().velocity = Vector3.zero;
                GetComponent<Rigidbody2D>().gravityScale = 0;
                GetComponent<Rigidbody2D>().Sleep();
            }
        }

        // Disabling the component stops Update. SetDie lets other components react, and the
        // floating bar is removed.
        enabled = false;
        gameObject.SendMessage("SetDie", SendMessageOptions.DontRequireReceiver);
        if (healthBar != null)
        {
            Destroy(healthBar.gameObject);
        }
    }
    /// <summary>
    /// Revives the unit and refills health and mana to their max.
    /// </summary>
    public void Restart()
    {
        died = false;
        enabled = true;
        SetHealth(healthMax);
        SetMana(manaMax);
    }
	void OnDestroy () {
		// A dead unit's bar was already removed in Die.
		if(!died && healthBar != null)
		{
			Destroy(healthBar.gameObject);
		}

		if(died){
			
			if(teamId != 0 && createDiedParticle){
                if (visualCenter != null)
                {
                    particle_Die.transform.position = visualCenter.position;
                }
                // The particle is moved to this object's parent so it outlives the destroyed
                // object.
                particle_Die.transform.parent = transform.parent;

				particle_Die.SetActive(true);

                if (particle_Die.GetComponent<CFX_AutoDestructShuriken>() != null)
                {
                    particle_Die.GetComponent<CFX_AutoDestructShuriken>().enabled = true;
                }

                particle_Die.GetComponent<ParticleSystem>().Play();
			}


			// Strips colliders and HitBox components so nothing more can register on the dead
			// unit.
			foreach(HitBox hitBox in hitBoxs){
				if(hitBox != null){
					Destroy( hitBox.GetComponent<Collider2D>() );
					Destroy( hitBox );
				}
			}
		}
	}

    /// <summary>
    /// Creates the heal particle once, then replays it on each call.
    /// </summary>
    public void playAnimHeal()
    {
        if (particle_Heal == null)
        {
            particle_Heal = gameObject.InstantiatePrefab(prefabParticle_Heal,true);
            particle_Heal.SetSortingOrder(GUIManager.SORTING_ORDER_BULLET);
        }
        particle_Heal.SetActive(true);
        particle_Heal.GetComponent<ParticleSystem>().Play();
    }

    public void playAnimRecharge()
    {
        if (particle_Recharge == null)
        {
            particle_Recharge = gameObject.InstantiatePrefab(prefabParticle_Recharge, true);
            particle_Recharge.SetSortingOrder(GUIManager.SORTING_ORDER_BULLET);
        }
        particle_Recharge.SetActive(true);
        particle_Recharge.GetComponent<ParticleSystem>().Play();
    }

    public void SetDisableTime(float time)
    {
        invusibleTime = time;
    }
}
