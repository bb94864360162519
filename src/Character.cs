/*
 * Drives a 2D platformer player avatar. Each physics step, FixedUpdate first asks
 * CheckIgnoreController which timed state (wall slide, dash, knockback, ledge climb, crouch, fall
 * stun) owns horizontal movement. It then applies run velocity, probes ground and walls with box
 * and ray casts, runs any queued jump and snaps to the platform top while grounded. Each frame,
 * Update counts down a parallel set of timers (weapon visibility, dash and attack cooldowns,
 * knockback, hit blink) and drives idle animation, footsteps and home healing. Input methods such
 * as SetMoveLeft, StartJump and StartDash only write fields like hAxis, vAxis and jumpFlag, which
 * the physics step reads later. UpdateStats must run after equipment changes. StartAttack is a
 * coroutine that times slash phases from attack speed, and SetDie leads through PlayEffectOnDie to
 * RestartGame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class Character : MonoBehaviour
{
	/// <summary>
	/// Invoked from SetDie, after the die trigger and death particles are started.
	/// </summary>
	public delegate void OnCharacterDie();

	private const float ANIM_TIME_P_F = 0.033333335f;

	/// <summary>
	/// Seconds a dash overrides input and holds vertical velocity at zero; CheckIgnoreController
	/// counts it down in fixed steps.
	/// </summary>
	private const float DashTime = 0.3f;

	private const float KnockBackTime = 0.5f;

	/// <summary>
	/// Units per second toward the ledge corner; SetClimbing sets climbingTime to distance /
	/// ClimbSpeed, so a 1.5 unit climb lasts 0.15 s.
	/// </summary>
	private const float ClimbSpeed = 10f;

	/// <summary>
	/// Longest wall slide in seconds before CheckIgnoreController ends it.
	/// </summary>
	private const float WallingTime = 0.5f;

	/// <summary>
	/// Landing with vertical velocity below this applies fall damage. It is also the reference for
	/// landing effects: velocityY / -31 is clamped to 0.1..1, so landing at -15.5 gives a 0.5
	/// impact scale.
	/// </summary>
	private const float FallDamagedVelocityY = -31f;

	private int[] frameAnimCount = new int[] { 10, 10, 10, 10 };

	/// <summary>
	/// Countdown in seconds until Update hides weaponObj. -1 means idle; any value from -1
	/// (exclusive) to 0 fires on the next frame and then resets to -1.
	/// </summary>
	public float inactiveWeaponDelayTime = -1f;

	/// <summary>
	/// Countdown until Update shows weaponObj, using the same -1 idle sentinel as
	/// inactiveWeaponDelayTime.
	/// </summary>
	public float activeWeaponDelayTime = -1f;

	/// <summary>
	/// Gravity scale while airborne and not walling or climbing; the knockback duration formula
	/// also uses it.
	/// </summary>
	public float DefaultGravityScale = 1.5f;

	/// <summary>
	/// Seconds after a jump during which FixedUpdate cancels gravity, so holding the button keeps
	/// upward speed; EndJump zeroes the remainder.
	/// </summary>
	public float HoldJumpTimeMax = 0.4f;

	/// <summary>
	/// Jumps available per airtime, refilled on landing; UpdateStats sets it to 1 + the doubleJump
	/// stat.
	/// </summary>
	public int JumpCountMax = 2;

	/// <summary>
	/// Seconds of ignored input after a wall jump, copied into wallingJumpTime.
	/// </summary>
	public float WallingJumpTime = 0.5f;

	/// <summary>
	/// Glide budget per airtime from the glide stat; glideTime holds what remains and is refilled
	/// on landing.
	/// </summary>
	private float GlideTime = 1.5f;

	/// <summary>
	/// Dash charges from the dash stat; 0 means Dash never fires.
	/// </summary>
	public int DashCountMax = 1;

	/// <summary>
	/// Vertical velocity set by a normal jump; a wall jump uses 2.7/4 of it.
	/// </summary>
	public float jumpSpeed = 4f;

	/// <summary>
	/// Multiplier on the model's local scale in SetDirection.
	/// </summary>
	private float modelScale = 1f;

	/// <summary>
	/// Facing, +1 right or -1 left; SetDirection writes it into the model's localScale.z.
	/// </summary>
	public int direction = 1;

	/// <summary>
	/// Ramp time for hAxis. FixedUpdate adds 0.5 * dt / 0.1 = 5 * dt per step, so a half intent of
	/// 0.5 reaches 1 after 0.1 s.
	/// </summary>
	private float delayMoveTimeWhenChangeDirection = 0.1f;

	/// <summary>
	/// Seconds during which CheckGrounded reports not grounded, used after dropping through a
	/// platform. It starts at 0.3, so the first 0.3 s of physics steps are also airborne.
	/// </summary>
	private float jumpDownTime = 0.3f;

	/// <summary>
	/// When set, EndAttack immediately starts another StartAttack once Time.frameCount is past 2,
	/// so attacks chain.
	/// </summary>
	public bool TestAutoAttack;

	public GameObject CameraPoint_Weapon;

	public GameObject CameraPoint_Gloves;

	public GameObject CameraPoint_Armor;

	public GameObject CameraPoint_Helmet;

	public GameObject CameraPoint_Offhand;

	public GameObject CameraPoint_Cloak;

	public GameObject CameraPoint_Boots;

	public ItemMagnet itemMagnet;

	public GameObject jumpImpart;

	/// <summary>
	/// Set in Start. Only the character that equals this plays land sounds in CheckGrounded.
	/// </summary>
	public static Character instance;

	public LifeUnit lifeUnit;

	public GameObject weaponHolderLeft;

	public GameObject weaponHolderRight;

	public SpriteRenderer weaponSprite;

	public GameObject offhandProjectilePos;

	public GameObject weaponObj;

	public GameObject offhandObj;

	public GameObject poofParticlePref;

	public Transform weaponGroup;

	/// <summary>
	/// Main body box. Crough resizes it, and every Get*Y and Get*X helper for the character reads
	/// it.
	/// </summary>
	protected BoxCollider2D boxCollider2D;

	/// <summary>
	/// Platform box last stood on, set by the grounded cast. Leaving the ground does not clear it,
	/// so Jump and Update test isGrounded alongside it.
	/// </summary>
	protected BoxCollider2D flatformCollider;

	/// <summary>
	/// Box found below the feet while airborne, used for the shadow; CheckGrounded() clears it at
	/// the start of each step.
	/// </summary>
	private BoxCollider2D bottomCollider;

	/// <summary>
	/// Moving-platform component of the ground box, used by FixedUpdate to carry the character
	/// along.
	/// </summary>
	private DynamicFlatform groundFlatform;

	public Transform model;

	public Animator animator;

	public SpriteRenderer blopShadow;

	public bool isGrounded;

	public bool isFronted;

	public bool isTopped;

	/// <summary>
	/// Horizontal intent in -1..1. Only magnitude 1 produces run speed; fractional values ramp
	/// toward ±1 in FixedUpdate.
	/// </summary>
	private float hAxis;

	/// <summary>
	/// Counter changed by up and down presses and releases; -1 means down is held, which triggers
	/// crouching and platform drop-through.
	/// </summary>
	private int vAxis;

	/// <summary>
	/// Jump queued by StartJump and consumed in the next FixedUpdate, so a jump sees a fresh ground
	/// check.
	/// </summary>
	private bool jumpFlag;

	/// <summary>
	/// Jump button held for gliding; StartJump clears it, so a fresh press does not start gliding
	/// on its own.
	/// </summary>
	private bool holdingJump;

	private int jumpCountCurrent;

	/// <summary>
	/// Remaining seconds of gravity cancellation after a jump.
	/// </summary>
	private float holdJumpTime;

	protected float restartDelay = 1f;

	private float blinkTime;

	/// <summary>
	/// Grace window after walking off an edge. It is set to 0.15 when the ground is lost and
	/// counted down in Update. Within it, Jump refunds the jump spent by leaving the ground, and
	/// gliding is blocked.
	/// </summary>
	private float hotingJumpTime;

	private bool isWalling;

	private float wallingTime;

	/// <summary>
	/// Wall-slide allowance. SetWalling(true) works only while it is nonzero and decrements it, and
	/// Jump resets it to 1, so each jump allows one slide and none is possible before the first
	/// jump.
	/// </summary>
	private int wallingCount;

	/// <summary>
	/// Facing when the slide began; the slide ends once hAxis stops pointing this way.
	/// </summary>
	private int wallingDirection;

	/// <summary>
	/// Remaining seconds of ignored input after a wall jump.
	/// </summary>
	private float wallingJumpTime;

	/// <summary>
	/// Ledge box being climbed; its top becomes the final y when the climb ends.
	/// </summary>
	private BoxCollider2D climbingCollider;

	private Vector2 climbingVelocity;

	private float climbingTime;

	/// <summary>
	/// 0.1 s pause at zero velocity before climbingVelocity is applied.
	/// </summary>
	private float prepareClimbTime;

	private float dashTime;

	/// <summary>
	/// Dashes left; Update refills all of them when dashCooldown runs out.
	/// </summary>
	private int dashCountCurrent;

	private bool gliding;

	/// <summary>
	/// Remaining glide seconds this airtime.
	/// </summary>
	private float glideTime;

	private bool climbing;

	public bool shielding;

	/// <summary>
	/// Captured once in Start. SetColor stops at the first destroyed entry, so renderers after it
	/// keep their old color.
	/// </summary>
	protected Renderer[] renderers;

	public bool attacking;

	public bool offhandAttacking;

	private float attackTime;

	/// <summary>
	/// StartAttack refuses while this is above 0; Update counts it down in frame time.
	/// </summary>
	private float attackCooldownTime;

	private float attackStartTime;

	private float attackStartPrepareTime;

	/// <summary>
	/// While above 0, CheckIgnoreController reports input ignored and the animator shows knockback.
	/// SetDie sets it to 10 so control stays off.
	/// </summary>
	public float knockBackTime;

	private float charSizeY;

	private float charCenterY;

	private bool changingSize;

	private bool fallDamaged;

	/// <summary>
	/// Stun seconds after a hard landing, counted down in fixed steps.
	/// </summary>
	private float fallDamagedTime;

	public bool died;

	public CharacterEquipment characterEquiment;

	public CharacterStats characterStats;

	public ThrowWeapon offhandEquipment;

	private bool inactivedWeapon;

	public bool croughing;

	/// <summary>
	/// Set to 0.7 by Crough and SetLookUp; when it runs out while looking up, the camera pans up.
	/// </summary>
	private float croughingTime;

	private bool lookingUp;

	/// <summary>
	/// Slash spawned by the running attack; Dash destroys it when cancelling.
	/// </summary>
	private AttackSlash attackSlash;

	public float timeSinceLastInput;

	public float nextRandomIdleTime;

	public float timeSinceLastRandomIdle;

	public float randomIdleTimeMin = 3f;

	public float randomIdleTimeMax = 7f;

	public bool haveSafePassword;

	public RoomData safeRoomData;

	public BoxCollider2D[] frontBox;

	/// <summary>
	/// Material of the last landed platform; its enum name becomes part of the footstep sound path.
	/// </summary>
	private FlatformMaterial currentGroundMat;

	/// <summary>
	/// Box the character was above on an earlier fast-fall step. A falling step can carry the feet
	/// past a thin top, so the next step still lands when the feet are within 1 unit below it.
	/// </summary>
	private BoxCollider2D prepareGroundBox;

	/// <summary>
	/// Airborne seconds toward the ten-second achievement; it stops growing at 10 and resets on
	/// landing.
	/// </summary>
	private float flyTime;

	/// <summary>
	/// Consecutive airborne steps with exactly zero vertical velocity outside dash and climb; on
	/// the third, the character is nudged 0.1 down.
	/// </summary>
	private int groundErrorFrameCount;

	private float lastJumpTime;

	/// <summary>
	/// Seconds the body's velocity has been exactly zero; turning after more than 0.1 s of this
	/// starts at half intent.
	/// </summary>
	private float stoppedTime;

	/// <summary>
	/// One second after a dash; when it elapses, Update refills dashCountCurrent to DashCountMax.
	/// </summary>
	private float dashCooldown;

	/// <summary>
	/// Works as a set: OnEnemyFollowed skips enemies already present.
	/// </summary>
	public List<EnemyThinking> followingEnemies = new List<EnemyThinking>();

	/// <summary>
	/// True for one frame after LockSKills.
	/// </summary>
	public bool lockSkills;

	/// <summary>
	/// Color restored after the hit blink; loadEquipmentVisual replaces it with the generated
	/// model's color.
	/// </summary>
	protected Color defaultColor = Color.white;

	/// <summary>
	/// Weapon config whose weaponType selects timings in StartAttack, Update and StartJump.
	/// </summary>
	public JsonData weaponData;

	public JsonData offhandData;

	public bool isOnSlash;

	private string[] landSounds = new string[2] { "Sounds/SFX/land_01", "Sounds/SFX/land_02" };

	/// <summary>
	/// Factor SetVelocityX applies to every horizontal velocity; at 0 the character cannot move
	/// sideways whatever the input.
	/// </summary>
	private float _velocityMultX = 1f;

	/// <summary>
	/// Number of StartAttack coroutines past their guards; only the last one to finish calls
	/// EndAttack, so an early-ending dagger attack does not cut a newer one short.
	/// </summary>
	private int attackInstanceCount;

	/// <summary>
	/// While set, Update takes the ground speed factor from config instead of resetting it to 1.
	/// </summary>
	public bool isOnMovementRestrict;

	public GameObject prefabParticleDie;

	public GameObject goParticleDie;

	public GameObject weaponContainer;

	private string[] jumpSounds = new string[3] { "Sounds/SFX/move_jump_air_1", "Sounds/SFX/move_jump_air_2", "Sounds/SFX/move_jump_air_3" };

	/// <summary>
	/// Divisor for landing sound loudness: falling at -15 gives impact 1.
	/// </summary>
	private float groundFallSoundStartVelocityY = -15f;

	public float footstepInterval = 0.27f;

	/// <summary>
	/// Vertical velocity sampled after CheckGrounded each step. CheckGrounded therefore reads the
	/// previous step's value, which is the impact speed before grounding zeroes it.
	/// </summary>
	public float velocityY;

	/// <summary>
	/// True while the animator's current clip name contains "_run".
	/// </summary>
	public bool isRunning;

	private float currentRunningTime;

	/// <summary>
	/// True from the start of an attack until its slash phase ends; Crough refuses to change
	/// posture meanwhile.
	/// </summary>
	public bool isOnStartAttack;

	/// <summary>
	/// While set, SetDirection stores the new facing without flipping the model, and Update stops
	/// horizontal motion until both agree.
	/// </summary>
	public bool isOnTurningLock;

	/// <summary>
	/// -1 means none. PlayRandomIdleAnim writes 0..2, and the next Update writes -1 back, so the
	/// animator sees a one-frame pulse.
	/// </summary>
	public int idleIndex = -1;

	public OnCharacterDie onCharacterDie;

	public void OnEnemyFollowed(EnemyThinking enemy)
	{
		if (!followingEnemies.Contains(enemy))
		{
			followingEnemies.Add(enemy);
		}
	}

	public void OnEnemyUnfollowed(EnemyThinking enemy)
	{
		if (followingEnemies.Contains(enemy))
		{
			followingEnemies.Remove(enemy);
		}
	}

	public void ClearEnemiesFollowing()
	{
		followingEnemies.Clear();
	}

	/// <summary>
	/// Clears only the horizontal intent; velocity changes at the next FixedUpdate.
	/// </summary>
	public void StopMoving()
	{
		hAxis = 0f;
	}

	public float GetKnockbackTime()
	{
		return knockBackTime;
	}

	/// <summary>
	/// Drops a jump queued before the object was disabled, so it cannot fire on re-enable.
	/// </summary>
	private void OnEnable()
	{
		jumpFlag = false;
	}

	/// <summary>
	/// Caches components and spawns the shadow under GameManager, then deactivates the whole
	/// object, so the character stays hidden until other code enables it. defaultColor is read from
	/// the first renderer, so at least one must exist.
	/// </summary>
	private void Start()
	{
		instance = this;
		lifeUnit = GetComponent<LifeUnit>();
		boxCollider2D = GetComponent<Collider2D>() as BoxCollider2D;
		animator = GetComponentInChildren<Animator>();
		renderers = GetComponentsInChildren<Renderer>();
		defaultColor = renderers[0].material.color;
		characterEquiment = GetComponent<CharacterEquipment>();
		blopShadow = UnityEngine.Object.Instantiate(GameManager.instance.blopShadowPref).GetComponent<SpriteRenderer>();
		blopShadow.transform.parent = GameManager.instance.transform;
		base.gameObject.SetActive(value: false);
		inactiveWeaponDelayTime = (activeWeaponDelayTime = -1f);
		footstepInterval = ConfigManager.AnimationConfig["footstepInterval"].ToFloat();
		nextRandomIdleTime = UnityEngine.Random.Range(randomIdleTimeMin, randomIdleTimeMax);
	}

	/// <summary>
	/// Pushes stats into lifeUnit and derives jump, dash, bag, glide and magnet values from the
	/// equipment totals. It rebuilds the offhand component and the model, then re-reads the Weapon
	/// and Offhand children, which EndAttack needs. It finishes by requesting every slash variant.
	/// </summary>
	public virtual void UpdateStats()
	{
		lifeUnit.speed = characterStats.speed;
		lifeUnit.hpRegenRate = characterStats.regenHP;
		lifeUnit.manaRegenRate = characterStats.regenMP;
		lifeUnit.armor = characterStats.armor;
		lifeUnit.SetHealthMax(characterStats.health);
		lifeUnit.SetManaMax(characterStats.mana);
		JumpCountMax = 1 + characterEquiment.totalEquipmentStats["doubleJump"].ToInt();
		DashCountMax = (0 + characterEquiment.totalEquipmentStats["dash"].ToInt());
		ConfigManager.instance.backpackSlotCount = characterEquiment.totalEquipmentStats["bagSlots"].ToInt();
		UIIngame.instance.charBag.UpdateData();
		// Dashes are refilled at once instead of waiting for dashCooldown.
		dashCountCurrent = DashCountMax;
		// The old offhand component is destroyed and a new one is added from slot 5, so two
		// offhand scripts are never kept side by side.
		if (offhandEquipment != null)
		{
			UnityEngine.Object.Destroy(offhandEquipment);
		}
		if (string.IsNullOrEmpty(characterEquiment.currentEquipIds[5]))
		{
			offhandEquipment = null;
		}
		else
		{
			string offhandId = characterEquiment.currentEquipIds[5];
			string offhandScriptByName = ConfigManager.instance.GetOffhandScriptByName(offhandId);
			// The config maps the item id to a script type name; Type.GetType resolves it and the
			// component is cast to ThrowWeapon.
			offhandEquipment = base.gameObject.AddComponent(Type.GetType(offhandScriptByName)) as ThrowWeapon;
			offhandEquipment.bulletName = offhandId;
		}
		GlideTime = characterEquiment.totalEquipmentStats["glide"].ToFloat();
		glideTime = GlideTime;
		// Pull range is magnetRange × magnetRangePercent / 100; for example 4 and 150 give 6.
		base.gameObject.GetComponentInChildren<ItemMagnet>().SetPullRange(characterEquiment.totalEquipmentStats["magnetRange"].ToFloat() * (characterEquiment.totalEquipmentStats["magnetRangePercent"].ToFloat() / 100f));
		// Slot indices passed: 0 weapon, 5 offhand, 3 helmet, 2 armor, 6 cloak, 1 gloves, 7 boots.
		loadEquipmentVisual(characterEquiment.currentEquipIds[0], characterEquiment.currentEquipIds[5], characterEquiment.currentEquipIds[3], characterEquiment.currentEquipIds[2], characterEquiment.currentEquipIds[6], characterEquiment.currentEquipIds[1], characterEquiment.currentEquipIds[7]);
		model = base.transform.FindChild("Animation");
		weaponObj = model.FindChild("Weapon").gameObject;
		offhandObj = model.FindChild("Offhand").gameObject;
		offhandObj.SetActive(value: false);
		weaponObj.SetActive(value: false);
		// EndAttack resets attack flags and hides weaponObj, so it has to follow the lookups
		// above.
		EndAttack();
		string weaponType = ConfigManager.GetEquipmentConfig(characterEquiment.currentEquipIds[0])["weaponType"]
			.ToString();
		// Requests all four names StartAttack can build: both directions, crouching and standing.
		PreloadAttackSlash(1, crouhing: true);
		PreloadAttackSlash(-1, crouhing: true);
		PreloadAttackSlash(1, crouhing: false);
		PreloadAttackSlash(-1, crouhing: false);
	}

	/// <summary>
	/// The name is attackId / 20 in integer division, then _right or _left, then _crouch if
	/// crouching; attackId 45 facing -1 while crouching gives "2_left_crouch". StartAttack builds
	/// the same string.
	/// </summary>
	private void PreloadAttackSlash(int slashDirection, bool crouhing)
	{
		int attackId = ConfigManager.weaponIdToAttackId(characterEquiment.currentEquipIds[0]);
		string slashName = string.Empty + attackId / 20 + "_" + ((slashDirection == 1) ? "right" : "left");
		if (crouhing)
		{
			slashName += "_crouch";
		}
		GameObject slashObject = GameManager.instance.GetSlashObject(slashName);
	}

	/// <summary>
	/// Builds a slot-to-id map for CharacterGenerator. Weapon and offhand come from the arguments.
	/// If the player inventory config has equippedVisual, the armor slots come from it by the same
	/// indices as currentEquipIds, and the helmet to boots arguments are ignored.
	/// </summary>
	public void loadEquipmentVisual(string weapon, string offhand, string helmet, string armor, string cloak, string gloves, string boots)
	{
		JsonData visualIds = new JsonData();
		visualIds["Weapon"] = weapon;
		visualIds["Offhand"] = offhand;
		if (ConfigManager.InventoryPlayerConfig != null && ConfigManager.InventoryPlayerConfig.ContainsKey("equippedVisual"))
		{
			visualIds["Head"] = ConfigManager.InventoryPlayerConfig["equippedVisual"][3].ToString();
			visualIds["Body"] = ConfigManager.InventoryPlayerConfig["equippedVisual"][2].ToString();
			visualIds["Coat"] = ConfigManager.InventoryPlayerConfig["equippedVisual"][6].ToString();
			visualIds["Hand"] = ConfigManager.InventoryPlayerConfig["equippedVisual"][1].ToString();
			visualIds["Foot"] = ConfigManager.InventoryPlayerConfig["equippedVisual"][7].ToString();
		}
		else
		{
			visualIds["Head"] = helmet;
			visualIds["Body"] = armor;
			visualIds["Coat"] = cloak;
			visualIds["Hand"] = gloves;
			visualIds["Foot"] = boots;
		}
		CharacterGenerator characterGenerator = GetComponentInChildren<CharacterGenerator>();
		characterGenerator.Gerenate(visualIds);
		// The generated color becomes the blink-restore color.
		defaultColor = characterGenerator.color;
	}

	public void loadEquipmentVisualDefault()
	{
		loadEquipmentVisual(characterEquiment.currentEquipIds[0], characterEquiment.currentEquipIds[5], characterEquiment.currentEquipIds[3], characterEquiment.currentEquipIds[2], characterEquiment.currentEquipIds[6], characterEquiment.currentEquipIds[1], characterEquiment.currentEquipIds[7]);
	}

	/// <summary>
	/// Replaces only the slot whose name equals equipType with itemId; an unknown equipType redraws
	/// the current gear. Armor slots can still be overridden by equippedVisual.
	/// </summary>
	public void loadEquipmentVisualTest(string itemId, string equipType)
	{
		loadEquipmentVisual((equipType == "weapon") ? itemId : characterEquiment.currentEquipIds[0], (equipType == "offhand") ? itemId : characterEquiment.currentEquipIds[5], (equipType == "helmet") ? itemId : characterEquiment.currentEquipIds[3], (equipType == "armor") ? itemId : characterEquiment.currentEquipIds[2], (equipType == "cloak") ? itemId : characterEquiment.currentEquipIds[6], (equipType == "gloves") ? itemId : characterEquiment.currentEquipIds[1], (equipType == "boots") ? itemId : characterEquiment.currentEquipIds[7]);
	}

	/// <summary>
	/// Activates every child named name and deactivates all others; with no match, all children end
	/// up inactive.
	/// </summary>
	private void SwitchWeapon(string name)
	{
		for (int i = 0; i < weaponGroup.childCount; i++)
		{
			Transform child = weaponGroup.GetChild(i);
			if (child.name == name)
			{
				child.gameObject.SetActive(value: true);
			}
			else
			{
				child.gameObject.SetActive(value: false);
			}
		}
	}

	/// <summary>
	/// A box as wide as the body, 1 tall, is cast from 1.5 above bottomPos down 5.1, over platform,
	/// bound and trigger layers. Hits are examined in returned order, and the first box the feet
	/// sit on wins. The first box lying below the feet without landing is recorded for the shadow
	/// and stops the scan.
	/// </summary>
	private bool CheckGrounded(Vector2 bottomPos)
	{
		int layerMask = (1 << LayerMask.NameToLayer("Flatform")) | (1 << LayerMask.NameToLayer("RoomBounder")) | (1 << LayerMask.NameToLayer("FlatformTrigger"));
		RaycastHit2D[] hits = Physics2D.BoxCastAll(bottomPos + Vector2.up * 1.5f, new Vector2(boxCollider2D.size.x, 1f), 0f, -Vector2.up, 5.1f, layerMask);
		for (int i = 0; i < hits.Length; i++)
		{
			Collider2D collider = hits[i].collider;
			if (!(collider is BoxCollider2D))
			{
				continue;
			}
			BoxCollider2D boxCollider2D = collider as BoxCollider2D;
			float characterBottomY = GetCharacterBottomY();
			float topY = GetTopY(boxCollider2D);
			// Landing requires not rising and the feet within top - 0.1 to top + 0.2; with a top
			// at 5, feet anywhere from 4.9 to 5.2 land.
			if (base.GetComponent<Rigidbody2D>().velocity.y <= 0f && characterBottomY + 0.1f >= topY && characterBottomY <= topY + 0.2f)
			{
				flatformCollider = boxCollider2D;
				FlatformBase flatformBase = collider.gameObject.GetComponent<FlatformBase>();
				if (flatformBase != null)
				{
					currentGroundMat = flatformBase.fMat;
				}
				prepareGroundBox = null;
				return true;
			}
			// Fast-fall path: when the feet are above a box, it is remembered. On a later step,
			// feet found less than 1 unit below that same box's top still count as landed.
			if (base.GetComponent<Rigidbody2D>().velocity.y < -10f)
			{
				if (prepareGroundBox == boxCollider2D && characterBottomY < topY && characterBottomY > topY - 1f)
				{
					flatformCollider = boxCollider2D;
					FlatformBase flatformBase = collider.gameObject.GetComponent<FlatformBase>();
					if (flatformBase != null)
					{
						currentGroundMat = flatformBase.fMat;
					}
					prepareGroundBox = null;
					return true;
				}
				if (characterBottomY > topY)
				{
					prepareGroundBox = boxCollider2D;
				}
				else
				{
					prepareGroundBox = null;
				}
			}
			if (characterBottomY >= topY)
			{
				bottomCollider = boxCollider2D;
				return false;
			}
		}
		return false;
	}

	/// <summary>
	/// Casts up from pos, just ahead of the feet, for the body height minus 0.1 and returns every
	/// box hit, or null when none. Non-box colliders leave null entries.
	/// </summary>
	private BoxCollider2D[] CheckFront(Vector3 pos)
	{
		int layerMask = (1 << LayerMask.NameToLayer("Flatform")) | (1 << LayerMask.NameToLayer("RoomBounder"));
		RaycastHit2D[] hits = Physics2D.RaycastAll(pos, Vector3.up, boxCollider2D.size.y - 0.1f, layerMask);
		if (hits.Length > 0)
		{
			BoxCollider2D[] boxes = new BoxCollider2D[hits.Length];
			int index = 0;
			foreach (RaycastHit2D raycastHit2D in hits)
			{
				BoxCollider2D boxCollider2D = raycastHit2D.collider as BoxCollider2D;
				boxes[index] = boxCollider2D;
				index++;
			}
			return boxes;
		}
		return null;
	}

	/// <summary>
	/// Casts one body width along the facing direction and reports whether a box collider was hit.
	/// </summary>
	private bool CheckTop(Vector3 pos)
	{
		int layerMask = (1 << LayerMask.NameToLayer("Flatform")) | (1 << LayerMask.NameToLayer("RoomBounder"));
		RaycastHit2D raycastHit2D = Physics2D.Raycast(pos, Vector3.right * direction, boxCollider2D.size.x, layerMask);
		if (raycastHit2D.collider != null && raycastHit2D.collider is BoxCollider2D)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Per-step ground update: refreshes isGrounded, handles landing (fall damage, impact effect,
	/// sound, crouch) and leaving the ground (jump cost, grace window), then moves the shadow.
	/// </summary>
	private void CheckGrounded()
	{
		bottomCollider = null;
		Vector2 bottomPos = new Vector2(base.transform.position.x, base.transform.position.y);
		bool wasGrounded = isGrounded;
		isGrounded = false;
		isGrounded = CheckGrounded(bottomPos);
		// The drop-through window overrides a successful cast.
		if (jumpDownTime > 0f)
		{
			jumpDownTime -= Time.fixedDeltaTime;
			isGrounded = false;
		}
		if (animator.gameObject.activeSelf)
		{
			animator.SetBool("grounded", isGrounded);
		}
		// Airtime is counted only while the achievement key exists.
		if (ConfigManager.achievementsData["currentAchievements"].ContainsKey("InTheAirFor10Seconds"))
		{
			if (!isGrounded)
			{
				if (flyTime < 10f)
				{
					flyTime += Time.fixedDeltaTime;
					if (flyTime >= 10f)
					{
						AchievementManager.instance.UpdateAchievement("InTheAirFor10Seconds");
					}
				}
			}
			else if (flyTime != 0f)
			{
				flyTime = 0f;
			}
		}
		if (isGrounded)
		{
			// Landing refills jumps and glide.
			jumpCountCurrent = JumpCountMax;
			glideTime = GlideTime;
			groundFlatform = flatformCollider.GetComponent<DynamicFlatform>();
			// A drop platform is triggered once; activeDrop keeps later steps from counting it
			// again.
			if (groundFlatform != null && groundFlatform.type == FlatformType.Drop && !groundFlatform.activeDrop)
			{
				groundFlatform.activeDrop = true;
				if (ConfigManager.achievementsData["currentAchievements"].ContainsKey("Drop100DropPlatforms"))
				{
					AchievementManager.instance.UpdateAchievement("Drop100DropPlatforms");
				}
			}
			// Landing transition only. velocityY still holds the last airborne speed here.
			if (!wasGrounded)
			{
				if (velocityY < FallDamagedVelocityY)
				{
					float fallDamageByVelocityY = ConfigManager.instance.GetFallDamageByVelocityY(velocityY, FallDamagedVelocityY, lifeUnit.healthMax);
					lifeUnit.SetAttacked(fallDamageByVelocityY);
					SetFalledDamamge(falled: true);
				}
				// Effect scale follows impact speed: -31 or faster gives 1, slower than -3.1 gives
				// 0.1.
				float impactScale = Mathf.Clamp(velocityY / FallDamagedVelocityY, 0.1f, 1f);
				GameObject impact = UnityEngine.Object.Instantiate(jumpImpart);
				impact.transform.position = new Vector3(base.transform.position.x, GetTopY(flatformCollider), 0f);
				impact.transform.localScale = Vector3.one * impactScale;
				for (int i = 0; i < impact.transform.childCount; i++)
				{
					ParticleSystem particles = impact.transform.GetChild(i).GetComponent<ParticleSystem>();
					particles.startSize *= impactScale;
				}
				// Parented to the platform so the effect moves with it.
				impact.transform.parent = flatformCollider.transform;
				if (this == instance)
				{
					// Volume is velocityY / -31 - 0.2; landing at -15.5 gives 0.3, and anything
					// slower than -6.2 is silent.
					float landVolume = velocityY / -31f - 0.2f;
					if (landVolume > 0f)
					{
						SoundManager.Play3dSound(base.gameObject, landSounds, false, true, landVolume * 1f, false, true, 50f);
					}
				}
			}
			if (vAxis == -1 && !croughing)
			{
				Crough(crough: true);
			}
			lastJumpTime = 0f;
		}
		else
		{
			// Walking off an edge spends one jump and opens a 0.15 s grace window. With
			// JumpCountMax 2: leaving ground leaves 1; a jump within the window refunds to 2 and
			// then spends one, so a double jump remains.
			if (wasGrounded)
			{
				jumpCountCurrent--;
				hotingJumpTime = 0.15f;
			}
			animator.SetBool("fallDamaged", value: false);
		}
		if ((bool)blopShadow)
		{
			UpdateBlopShadow();
		}
	}

	/// <summary>
	/// Probes ahead in the direction of actual horizontal velocity, not facing. When airborne and
	/// pushing against a wall, it starts a ledge climb on a low ledge or a wall slide on a tall
	/// wall.
	/// </summary>
	private void CheckFront()
	{
		isFronted = true;
		if (climbing)
		{
			isFronted = false;
		}
		if (base.GetComponent<Rigidbody2D>().velocity.x == 0f)
		{
			isFronted = false;
		}
		frontBox = null;
		if (isFronted)
		{
			Vector3 size = boxCollider2D.size;
			int moveDirection = ((!(base.GetComponent<Rigidbody2D>().velocity.x > 0f)) ? (-1) : 1);
			// The probe starts 0.15 beyond the body's half width and just above the feet.
			Vector3 pos = new Vector3(base.transform.position.x + (size.x / 2f + 0.15f) * (float)moveDirection, GetCharacterBottomY() + 0.01f);
			frontBox = CheckFront(pos);
			isFronted = frontBox != null;
		}
		if (hAxis != 0f && !isGrounded && isFronted)
		{
			// frontBox is ordered along the upward ray, so the last entry is the highest box and
			// the first the lowest.
			float ledgeTopY = GetTopY(frontBox[frontBox.Length - 1]);
			float bottomY = GetBottomY(frontBox[0]);
			if (base.transform.position.y < ledgeTopY)
			{
				float ledgeHeight = ledgeTopY - base.transform.position.y;
				// A climb needs a ledge top at most 1.2 above the transform, input toward the
				// facing, and falling.
				if (ledgeHeight <= 1.2f && hAxis * (float)direction > 0f && base.GetComponent<Rigidbody2D>().velocity.y < 0f)
				{
					// Tops between 0.8 and 1.2 above qualify; a ray 2.8 up from 0.5 inside the
					// near edge must be clear for headroom. For example, a top 0.9 above with open
					// space over it starts a climb.
					if (ledgeHeight >= 0.8f)
					{
						int layerMask = (1 << LayerMask.NameToLayer("Flatform")) | (1 << LayerMask.NameToLayer("RoomBounder"));
						float x = ((direction != 1) ? (GetRightX(frontBox[0]) - 0.5f) : (GetLeftX(frontBox[0]) + 0.5f));
						RaycastHit2D raycastHit2D = Physics2D.Raycast(new Vector2(x, ledgeTopY + 0.1f), Vector2.up, 2.8f, layerMask);
						if (raycastHit2D.collider == null)
						{
							SetClimbing(frontBox[frontBox.Length - 1]);
						}
					}
				}
				else if (bottomY <= base.transform.position.y + 0.5f && base.GetComponent<Rigidbody2D>().velocity.y < 0f)
				{
					if (!isWalling && !attacking && characterEquiment.totalEquipmentStats["grapple"].ToInt() > 0)
					{
						SetWalling(walling: true);
						wallingDirection = direction;
					}
				}
				else if (isWalling)
				{
					SetWalling(walling: false);
				}
			}
		}
		else if (isWalling && (wallingDirection * hAxis <= 0f || isGrounded))
		{
			SetWalling(walling: false);
		}
	}

	/// <summary>
	/// Casts forward from half a width behind centre, 0.1 above the head, to set isTopped.
	/// </summary>
	private void CheckTop()
	{
		Vector3 size = boxCollider2D.size;
		Vector3 pos = new Vector3(base.transform.position.x - size.x / 2f * (float)direction, GetCharacterTopY() + 0.1f);
		isTopped = CheckTop(pos);
	}

	/// <summary>
	/// Returns true when a timed state owns horizontal velocity, and advances those timers in fixed
	/// steps. During the climb pause it returns early, so crouch and fall-stun timers skip that
	/// step.
	/// </summary>
	private bool CheckIgnoreController()
	{
		bool result = false;
		if (wallingJumpTime > 0f)
		{
			wallingJumpTime -= Time.fixedDeltaTime;
			result = true;
		}
		if (isWalling)
		{
			// A slide holds x at 0 and sinks at 3 per second until WallingTime runs out.
			wallingTime -= Time.fixedDeltaTime;
			if (wallingTime < 0f)
			{
				SetWalling(walling: false);
			}
			else
			{
				result = true;
				SetVelocityX(0f);
				SetVelocityY(-3f);
			}
		}
		if (knockBackTime > 0f)
		{
			result = true;
		}
		// A dash holds vertical velocity at 0. At its end the character faces the held direction
		// and the 1 s refill cooldown starts.
		if (dashTime > 0f)
		{
			dashTime -= Time.fixedDeltaTime;
			result = true;
			SetVelocityY(0f);
			if (dashTime <= 0f)
			{
				if (hAxis == 1f || hAxis == -1f)
				{
					SetDirection(Mathf.RoundToInt(hAxis));
				}
				dashCooldown = 1f;
			}
		}
		if (climbing)
		{
			result = true;
			// Velocity stays at the zero SetClimbing set until the pause ends, then
			// climbingVelocity is applied once.
			if (prepareClimbTime > 0f)
			{
				prepareClimbTime -= Time.fixedDeltaTime;
				if (prepareClimbTime <= 0f)
				{
					base.GetComponent<Rigidbody2D>().velocity = climbingVelocity;
				}
				return result;
			}
			// When the travel time is spent, climbing ends and the transform y snaps to the ledge
			// top.
			climbingTime -= Time.fixedDeltaTime;
			if (climbingTime <= 0f)
			{
				EndClimbing();
				SetCharacterY(GetTopY(climbingCollider));
			}
		}
		// Crouching and looking up freeze horizontal motion. Looking up pans the camera only once
		// croughingTime has elapsed.
		if (croughing || lookingUp)
		{
			if (croughingTime > 0f)
			{
				croughingTime -= Time.fixedDeltaTime;
				if (croughingTime <= 0f && lookingUp)
				{
					LookUp(look: true);
				}
			}
			SetVelocityX(0f);
			result = true;
		}
		// The stun is not cleared while dead.
		if (fallDamaged)
		{
			fallDamagedTime -= Time.fixedDeltaTime;
			if (fallDamagedTime <= 0f && !died)
			{
				SetFalledDamamge(falled: false);
			}
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Mirrors the factor into the animator when it is enabled, so run animation speed follows
	/// movement speed.
	/// </summary>
	public float velocityMultX
	{
		get
		{
			return _velocityMultX;
		}
		set
		{
			_velocityMultX = value;
			if (animator != null && animator.enabled)
			{
				animator.SetFloat("velocityMultX", _velocityMultX);
			}
		}
	}

	/// <summary>
	/// A short ray goes down from 0.2 past the front edge at foot level; it returns true when
	/// nothing is beneath, meaning the front overhangs an edge.
	/// </summary>
	private bool CheckOutOfCollider()
	{
		Vector3 size = boxCollider2D.size;
		Vector3 pos = new Vector3(base.transform.position.x + size.x / 2f * (float)direction + 0.2f, GetCharacterBottomY());
		RaycastHit2D raycastHit2D = Physics2D.Raycast(pos, Vector3.down, 0.5f, (1 << LayerMask.NameToLayer("Flatform")) | (1 << LayerMask.NameToLayer("FlatformTrigger")) | (1 << LayerMask.NameToLayer("RoomBounder")));
		return raycastHit2D.collider == null;
	}

	/// <summary>
	/// Places the shadow on the platform below. Its size shrinks with height: scale = (5 - height)
	/// / 5, so 2 units up gives 0.6. Its alpha fades near platform ends, but only while the front
	/// overhangs.
	/// </summary>
	private void UpdateBlopShadow()
	{
		if (isGrounded)
		{
			bottomCollider = flatformCollider;
		}
		blopShadow.gameObject.SetActive(bottomCollider != null);
		if (!blopShadow.gameObject.activeSelf)
		{
			return;
		}
		float shadowScale = 1f;
		float floorY = GetTopY(bottomCollider);
		float height = Mathf.Abs(base.transform.position.y - floorY);
		shadowScale = (5f - height) / 5f;
		float boxLeftX = GetLeftX(bottomCollider);
		float boxRightX = GetRightX(bottomCollider);
		float shadowWidth = blopShadow.bounds.size.x;
		float edgeFade = 0f;
		// Edge fade uses the shadow's position from the previous call, since the position is
		// updated at the end. With half width 0.8 and right edge 10, a shadow at 9.6 is 0.4 from
		// 9.2, which gives a fade of 0.5.
		if (blopShadow.transform.position.x >= boxRightX - 0.75f)
		{
			float edgeDistance = Mathf.Abs(blopShadow.transform.position.x - (boxRightX - shadowWidth / 2f));
			edgeFade = edgeDistance / (shadowWidth / 2f);
			if (edgeFade > 1f)
			{
				edgeFade = 1f;
			}
		}
		else if (blopShadow.transform.position.x <= boxLeftX + 0.75f)
		{
			float edgeDistance = Mathf.Abs(boxLeftX + shadowWidth / 2f - blopShadow.transform.position.x);
			edgeFade = edgeDistance / (shadowWidth / 2f);
			if (edgeFade > 1f)
			{
				edgeFade = 1f;
			}
		}
		blopShadow.color = new Color(1f, 1f, 1f, CheckOutOfCollider() ? (shadowScale * (1f - edgeFade)) : 1f);
		// Keeps the shadow, 1.69 wide at scale 1, within the box: a 1.2 wide box caps scale at
		// about 0.71.
		if (bottomCollider.size.x < 1.69f * shadowScale)
		{
			shadowScale = bottomCollider.size.x / 1.69f;
		}
		blopShadow.gameObject.SetActive(value: true);
		blopShadow.transform.localScale = new Vector3(shadowScale, shadowScale, 1f);
		blopShadow.transform.position = new Vector3(base.transform.position.x, floorY, 10f);
	}

	/// <summary>
	/// Step order matters. Timers and input override come first, then horizontal velocity, the
	/// hAxis ramp and the ground check. The velocityY sample and queued jump follow, then wall
	/// checks, hold-jump lift and grounded snapping or airborne gravity and glide. Animator
	/// parameters and stoppedTime come last.
	/// </summary>
	private void FixedUpdate()
	{
		Vector3 mouseWorldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		if (base.GetComponent<Rigidbody2D>() == null)
		{
			return;
		}
		bool ignoreController = CheckIgnoreController();
		float runFactor = 0f;
		if (Mathf.Abs(hAxis) == 1f)
		{
			runFactor = 1f;
		}
		if (!ignoreController)
		{
			// Run speed is all or nothing: runFactor is 1 only when |hAxis| reaches 1. A partial hAxis
			// after a turn gives no movement until it ramps up.
			float runVelocityX = (float)direction * lifeUnit.speed * runFactor;
			SetVelocityX(runVelocityX);
		}
		// The ramp runs after velocity was applied, so a larger hAxis takes effect on the next
		// step; overshoot past 1 is rounded to ±1.
		if (hAxis != 0f && Mathf.Abs(hAxis) < 1f)
		{
			hAxis += hAxis / Mathf.Abs(hAxis) * 0.5f * Time.fixedDeltaTime / delayMoveTimeWhenChangeDirection;
			if (Mathf.Abs(hAxis) > 1f)
			{
				hAxis = Mathf.Round(hAxis);
			}
		}
		CheckGrounded();
		velocityY = GetVelocityY();
		if (jumpFlag)
		{
			Jump();
		}
		CheckFront();
		bool isGliding = false;
		// The force is -gravity × mass × gravityScale, which cancels gravity exactly, so upward
		// speed holds at jumpSpeed for up to HoldJumpTimeMax.
		if (holdJumpTime > 0f)
		{
			holdJumpTime -= Time.fixedDeltaTime;
			base.GetComponent<Rigidbody2D>().AddForce(-Physics2D.gravity * base.GetComponent<Rigidbody2D>().mass * base.GetComponent<Rigidbody2D>().gravityScale);
		}
		if (isGrounded)
		{
			// Horizontal platforms move the character by moveSpeed × direction per step, and
			// circle platforms by velocityX × radius. The transform is moved directly, which is
			// why UpdateCharacterInterpolate turns interpolation off.
			if (groundFlatform != null)
			{
				if (groundFlatform.type == FlatformType.Horizontal)
				{
					base.transform.position += Vector3.right * groundFlatform.moveSpeed * (float)groundFlatform.direction * Time.fixedDeltaTime;
				}
				if (groundFlatform.type == FlatformType.Circle)
				{
					base.transform.position += Vector3.right * groundFlatform.velocityX * groundFlatform.radius * Time.fixedDeltaTime;
				}
			}
			float topY = GetTopY(flatformCollider);
			// Snapped 0.02 above the platform top with gravity off and no vertical velocity, so
			// standing does not jitter.
			SetCharacterY(GetCharacterYFromBottomY(topY) + 0.02f);
			base.GetComponent<Rigidbody2D>().gravityScale = 0f;
			SetVelocityY(0f);
		}
		else
		{
			if (this.isWalling || climbing)
			{
				base.GetComponent<Rigidbody2D>().gravityScale = 0f;
			}
			else
			{
				base.GetComponent<Rigidbody2D>().gravityScale = DefaultGravityScale;
				// Gliding needs falling, no attack, the button held, budget left, and no open
				// grace window. It sinks at 0.8 and moves forward at least 3.
				if (base.GetComponent<Rigidbody2D>().velocity.y < 0f && !offhandAttacking && !attacking && holdingJump && glideTime > 0f && hotingJumpTime <= 0f)
				{
					isGliding = true;
					glideTime -= Time.fixedDeltaTime;
					SetVelocityY(-0.8f);
					base.GetComponent<Rigidbody2D>().gravityScale = 0f;
					if (Mathf.Abs(base.GetComponent<Rigidbody2D>().velocity.x) < 3f)
					{
						SetVelocityX(direction * 3);
					}
				}
			}
			// Three airborne steps with exactly zero vertical velocity (outside dash and climb)
			// nudge the character 0.1 down to break the stall.
			if (dashTime <= 0f && !climbing && base.GetComponent<Rigidbody2D>().velocity.y == 0f)
			{
				groundErrorFrameCount++;
				if (groundErrorFrameCount == 3)
				{
					SetCharacterY(base.transform.position.y - 0.1f);
					groundErrorFrameCount = 0;
				}
			}
			else
			{
				groundErrorFrameCount = 0;
			}
		}
		if (model.gameObject.activeSelf)
		{
			animator.SetBool("glide", isGliding);
			animator.SetFloat("speed", runFactor);
			animator.SetFloat("velocityY", GetComponent<Rigidbody2D>().velocity.y);
		}
		if (base.GetComponent<Rigidbody2D>().velocity == Vector2.zero)
		{
			stoppedTime += Time.fixedDeltaTime;
		}
		else
		{
			stoppedTime = 0f;
		}
	}

	/// <summary>
	/// Spends a jump. It handles wall jumps, the edge grace refund, dropping through trigger
	/// platforms, and air-jump animation. The final decrement applies in all paths that get past
	/// the zero-count check.
	/// </summary>
	public void Jump()
	{
		if (died)
		{
			return;
		}
		if (fallDamaged)
		{
			jumpFlag = false;
			return;
		}
		// Ending the slide costs a jump and the increment refunds it. SetWalling(true) had
		// refilled the count, so a wall jump starts from JumpCountMax.
		bool wasWalling = isWalling;
		if (isWalling)
		{
			SetWalling(walling: false);
			jumpCountCurrent++;
		}
		jumpFlag = false;
		if (hotingJumpTime > 0f)
		{
			jumpCountCurrent++;
			hotingJumpTime = 0f;
		}
		// With no jumps left the queued flag is still consumed.
		if (jumpCountCurrent == 0)
		{
			return;
		}
		holdingJump = false;
		if (dashTime > 0f)
		{
			dashTime = 0f;
		}
		if (croughing)
		{
			Crough(crough: false);
		}
		if (lookingUp)
		{
			SetLookUp(lookUp: false);
		}
		// Holding down on a FlatformTrigger platform drops through it. The character moves 0.15
		// down, and grounding is suppressed 0.3 s on vertical platforms, 0.1 s otherwise.
		if (isGrounded && flatformCollider != null && vAxis == -1 && flatformCollider.gameObject.layer == LayerMask.NameToLayer("FlatformTrigger"))
		{
			if (TutorialManager.instance.crStep == "0c")
			{
				TutorialManager.instance.FinishStep("0c", "0d");
			}
			base.transform.position += Vector3.down * 0.15f;
			DynamicFlatform platform = flatformCollider.gameObject.GetComponent<DynamicFlatform>();
			if (platform != null && platform.type == FlatformType.Vertical)
			{
				jumpDownTime = 0.3f;
			}
			else
			{
				jumpDownTime = 0.1f;
			}
		}
		else
		{
			if (wasWalling)
			{
				// hAxis points into the wall, so this pushes away. With speed 8 and hAxis 1, x
				// becomes -6 (then × velocityMultX) and y becomes 0.675 × jumpSpeed.
				SetVelocityX((0f - lifeUnit.speed) * hAxis * 3f / 4f);
				SetVelocityY(jumpSpeed * 2.7f / 4f);
				wallingJumpTime = WallingJumpTime;
			}
			else
			{
				// An air jump (count below max) plays doubleJump unless falling faster than 15 or
				// attacking.
				if (JumpCountMax - jumpCountCurrent > 0)
				{
					if (base.GetComponent<Rigidbody2D>().velocity.y >= -15f)
					{
						if (!attacking && !offhandAttacking)
						{
							animator.SetTrigger("doubleJump");
						}
					}
				}
				SoundManager.Play3dSound(base.gameObject, jumpSounds, false, true, 1f, false, true, 50f);
				if (ConfigManager.InventoryPlayerConfig.ContainsKey("ProgressStats"))
				{
					ConfigManager.InventoryPlayerConfig["ProgressStats"]["Jump"] = 1 + (int)ConfigManager.InventoryPlayerConfig["ProgressStats"]["Jump"];
				}
				SetVelocityY(jumpSpeed);
				lastJumpTime = Time.time;
			}
			holdJumpTime = HoldJumpTimeMax;
			if (isWalling)
			{
				SetWalling(walling: false);
				jumpCountCurrent++;
			}
		}
		// Clearing isGrounded makes the next ground check treat this as already airborne, so
		// leaving the ground is not charged a second time. wallingCount 1 allows one slide.
		isGrounded = false;
		wallingCount = 1;
		jumpCountCurrent--;
	}

	public void ResetStatusWhenChangeRoom()
	{
	}

	/// <summary>
	/// Needs a charge and no climb. It cancels melee and offhand attacks and a crouch, restoring
	/// speed factors. A fall stun blocks the dash itself but not the cancelling.
	/// </summary>
	private void Dash(int direction)
	{
		if (dashCountCurrent == 0 || climbing)
		{
			return;
		}
		if (attacking)
		{
			StopCoroutine(StartAttack());
			EndAttack();
			if (attackSlash != null)
			{
				UnityEngine.Object.Destroy(attackSlash.gameObject);
			}
			isOnMovementRestrict = false;
			velocityMultX = 1f;
			animator.speed = velocityMultX;
		}
		if (croughing)
		{
			Crough(crough: false);
		}
		if (offhandAttacking)
		{
			StopCoroutine(offhandEquipment.StartOffhandAttack());
			offhandEquipment.StopAttack();
			isOnMovementRestrict = false;
			velocityMultX = 1f;
			animator.speed = velocityMultX;
		}
		if (!fallDamaged)
		{
			dashCountCurrent--;
			dashCooldown = 1f;
			dashTime = DashTime;
			SetDirection(direction);
			// Twice run speed; velocityMultX was reset to 1 above if an attack was cancelled.
			SetVelocityX((float)direction * lifeUnit.speed * 2f);
			animator.SetTrigger("dash");
			SoundManager.Play3dSound(base.gameObject, "Sounds/SFX/move_dash");
		}
	}

	/// <summary>
	/// Stands up when grounded, crouching and no key at all is held.
	/// </summary>
	public void UpdateHardFixCrough()
	{
		if (croughing && isGrounded && !KeyMap.anyKey)
		{
			Crough(crough: false);
		}
	}

	public void UpdateCrough()
	{
		Debug.Log(vAxis);
		Crough(vAxis == -1);
	}

	/// <summary>
	/// Ignored during a dash or attack wind-up, and crouching needs ground while standing up does
	/// not. The box goes from 2.4 tall (offset 1.2) to 1.8 (offset 0.9); offset stays half the
	/// size, so the feet stay at the transform y.
	/// </summary>
	public void Crough(bool crough)
	{
		if (!(dashTime > 0f) && (!crough || isGrounded) && !isOnStartAttack)
		{
			croughing = crough;
			animator.SetBool("crough", crough);
			croughingTime = 0.7f;
			foreach (HitBox hitBox in lifeUnit.hitBoxs)
			{
				if (crough)
				{
					hitBox.GetComponent<TweenScale>().PlayForward();
				}
				else
				{
					hitBox.GetComponent<TweenScale>().PlayReverse();
				}
			}
			boxCollider2D.size = new Vector2(boxCollider2D.size.x, (!crough) ? 2.4f : 1.8f);
			boxCollider2D.offset = new Vector2(boxCollider2D.offset.x, (!crough) ? 1.2f : 0.9f);
			if (!crough)
			{
				LookDown(look: false);
			}
		}
	}

	/// <summary>
	/// Works only grounded and not attacking. The camera pans up later, from CheckIgnoreController;
	/// releasing recentres it at once.
	/// </summary>
	public void SetLookUp(bool lookUp)
	{
		if (isGrounded && !attacking)
		{
			lookingUp = lookUp;
			animator.SetBool("lookup", lookUp);
			croughingTime = 0.7f;
			if (!lookUp)
			{
				LookUp(look: false);
			}
		}
	}

	public void LookDown(bool look)
	{
		CameraController.instance.deltaY = ((!look) ? 0f : (-8f));
	}

	public void LookUp(bool look)
	{
		CameraController.instance.deltaY = ((!look) ? 0f : 6f);
	}

	/// <summary>
	/// Attack timeline from attack speed. With attackS 2, attackTime is 0.5. A startPercent of 40
	/// gives a 0.2 slash start, and a preparePercent of 50 gives a 0.1 wind-up. Cooldown is 0.5, or
	/// 0.2 for daggers. Recovery fills the rest of attackTime.
	/// </summary>
	public IEnumerator StartAttack()
	{
		if (attacking || offhandAttacking || climbing)
		{
			yield break;
		}
		if (!(attackCooldownTime <= 0f))
		{
			yield break;
		}
		attackInstanceCount++;
		// Waits for any animator transition on layer 0 to finish before committing.
		while (animator.GetNextAnimatorClipInfo(0).Length > 0)
		{
			yield return null;
		}
		attacking = true;
		isOnTurningLock = true;
		isOnMovementRestrict = true;
		animator.speed = 1f;
		inactivedWeapon = false;
		int slashDirection = direction;
		string weaponType = weaponData["weaponType"].ToString();
		AttackTimeInfo baseAttackTimeInfo = ConfigManager.BaseAttackTimeInfo[weaponType];
		attackTime = 1f / characterEquiment.characterStats.attackS;
		attackStartTime = attackTime * (baseAttackTimeInfo.startPercent / 100f);
		attackCooldownTime = ((weaponType == "dagger") ? attackStartTime : attackTime);
		attackStartPrepareTime = attackStartTime * (baseAttackTimeInfo.preparePercent / 100f);
		// Weapon model visibility is scheduled as percentages of attackTime and applied by
		// Update's countdowns.
		inactiveWeaponDelayTime = ConfigManager.AnimationConfig["weapon"][weaponType]["modelActiveEndPercent"].ToFloat() / 100f * attackTime;
		activeWeaponDelayTime = ConfigManager.AnimationConfig["weapon"][weaponType]["modelActiveStartPercent"].ToFloat() / 100f * attackTime;
		isOnStartAttack = true;
		int attackId = ConfigManager.weaponIdToAttackId(characterEquiment.currentEquipIds[0]);
		animator.SetBool("attacking", value: true);
		animator.SetInteger("attackId", attackId);
		animator.SetTrigger("attack");
		// Animator speed scales the base clip to this attack; a base attackTime of 1 with
		// attackTime 0.5 plays at 2×.
		animator.speed = baseAttackTimeInfo.attackTime / attackTime;
		yield return new WaitForSeconds(attackStartPrepareTime);
		// A cancel during the wind-up skips straight to the count and EndAttack bookkeeping.
		if (attacking)
		{
			isOnSlash = true;
			string slashSoundName = null;
			switch (weaponType)
			{
			case "sword":
				slashSoundName = "sword";
				break;
			case "dagger":
				slashSoundName = "dagger";
				break;
			case "polearm":
				slashSoundName = "spear";
				break;
			case "chain":
				slashSoundName = "chain";
				break;
			case "heavy":
				slashSoundName = "heavy";
				break;
			}
			SoundManager.Play3dSound(base.gameObject, new string[3]
			{
				"Sounds/SFX/player_slash_" + slashSoundName + "_1",
				"Sounds/SFX/player_slash_" + slashSoundName + "_2",
				"Sounds/SFX/player_slash_" + slashSoundName + "_3"
			}, false, true, 1f, false, true, -1f);
			string slashName = string.Empty + attackId / 20 + "_" + ((slashDirection == 1) ? "right" : "left");
			if (croughing)
			{
				slashName += "_crouch";
			}
			GameObject slashPref = GameManager.instance.GetSlashObject(slashName);
			GameObject goAttackSlash = UnityEngine.Object.Instantiate(slashPref);
			attackSlash = goAttackSlash.GetComponent<AttackSlash>();
			// The prefab's own position acts as an offset from the character.
			attackSlash.transform.position += base.transform.position;
			attackSlash.transform.parent = base.transform;
			GameObject tumbleTrigger = null;
			if (attackSlash.tumbleTrigger != null)
			{
				tumbleTrigger = attackSlash.tumbleTrigger.gameObject;
				// The tumble trigger is moved up to the character and kept hidden until the tumble
				// time.
				tumbleTrigger.transform.parent = attackSlash.transform.parent;
				tumbleTrigger.gameObject.SetActive(value: false);
			}
			attackSlash.GetComponent<ParticleSystem>().startDelay = 0f;
			// Particle lifetime equals the slash phase, clamped between minSlashLifetime and 1.
			attackSlash.GetComponent<ParticleSystem>().startLifetime = Mathf.Clamp(attackStartTime - attackStartPrepareTime, ConfigManager.minSlashLifetime, 1f);
			attackSlash.GetComponent<ParticleSystem>().startSpeed = 0.1f;
			attackSlash.GetComponent<ParticleSystem>().Play();
			attackSlash.enableDamageDelay = 0f;
			// Uses the slash's assigned trigger or the first one among its children, left inactive
			// here and filled with team, stats and a 0.05 s lifetime.
			DamageTrigger damageTrigger = ((attackSlash.damageTrigger == null) ? attackSlash.GetComponentInChildren<DamageTrigger>() : attackSlash.damageTrigger);
			damageTrigger.gameObject.SetActive(value: false);
			damageTrigger.teamId = lifeUnit.teamId;
			damageTrigger.liveTime = 0.05f;
			damageTrigger.damage = characterStats.damage;
			damageTrigger.critC = characterStats.critC;
			damageTrigger.critD = characterStats.critD;
			damageTrigger.knockB = characterStats.knockB;
			attackSlash.damageTrigger = damageTrigger;
			attackSlash.damageTrigger.name = weaponType;
			float tumbleOffsetTimePercent = (ConfigManager.AnimationConfig["weapon"][weaponType].ContainsKey("tumbleOffsetTimePercent") ? ConfigManager.AnimationConfig["weapon"][weaponType]["tumbleOffsetTimePercent"].ToFloat() : 50f);
			float slashTime = attackStartTime - attackStartPrepareTime;
			// The default offset is 50%; with slashTime 0.1 the tumble trigger appears after 0.05
			// s, and with 25% after 0.075 s.
			float slashTimeTumble = slashTime - slashTime * (tumbleOffsetTimePercent / 100f);
			yield return new WaitForSeconds(slashTimeTumble);
			if (tumbleTrigger != null && attacking)
			{
				tumbleTrigger.gameObject.SetActive(value: true);
			}
			yield return new WaitForSeconds(slashTime - slashTimeTumble);
			isOnSlash = false;
			if (tumbleTrigger != null)
			{
				UnityEngine.Object.Destroy(tumbleTrigger.gameObject);
			}
			isOnStartAttack = false;
			// Daggers clear attacking at the end of the slash, so a new attack can start once the
			// shorter cooldown ends.
			if (weaponType == "dagger")
			{
				attacking = false;
			}
			float attackEndTime = attackTime - attackStartTime;
			// Movement returns after movementRestrictEndPercent of recovery; 0.3 s at 50% gives
			// 0.15 s.
			float attackEndTimeWithOffset = attackEndTime * (baseAttackTimeInfo.movementRestrictEndPercent / 100f);
			yield return new WaitForSeconds(attackEndTimeWithOffset);
			Crough(vAxis == -1);
			isOnMovementRestrict = false;
			isOnTurningLock = false;
			SetDirection(direction);
			yield return new WaitForSeconds(attackEndTime - attackEndTimeWithOffset);
		}
		attackInstanceCount--;
		if (attackInstanceCount <= 0)
		{
			EndAttack();
		}
		if (TutorialManager.instance.crStep == "0d")
		{
			TutorialManager.instance.FinishStep("0d", "0e");
		}
	}

	/// <summary>
	/// Clears attack flags and hides the weapon at once, cancelling a pending show. It then
	/// reapplies facing, which the turning lock may have deferred, and re-evaluates crouch from
	/// vAxis.
	/// </summary>
	private void EndAttack()
	{
		activeWeaponDelayTime = -1f;
		isOnMovementRestrict = false;
		isOnTurningLock = false;
		attacking = false;
		weaponObj.SetActive(value: false);
		animator.SetBool("attacking", value: false);
		SetDirection(direction);
		Crough(vAxis == -1);
		if (TestAutoAttack && Time.frameCount > 2)
		{
			StartCoroutine(StartAttack());
		}
	}

	/// <summary>
	/// Starting needs wallingCount above 0, while ending works regardless. A start refills jumps
	/// and spends one allowance; each end costs one jump.
	/// </summary>
	private void SetWalling(bool walling)
	{
		if (wallingCount != 0 || !walling)
		{
			isWalling = walling;
			animator.SetBool("walling", isWalling);
			if (isWalling)
			{
				wallingTime = WallingTime;
				wallingCount--;
				jumpCountCurrent = JumpCountMax;
			}
			else
			{
				jumpCountCurrent--;
			}
		}
	}

	/// <summary>
	/// Disables the body collider and heads for the ledge top, inset half a body width from the
	/// side approached (left side when hAxis is 1). A null box ends any climb.
	/// </summary>
	private void SetClimbing(BoxCollider2D box)
	{
		if (attacking)
		{
			return;
		}
		if (box == null)
		{
			EndClimbing();
			return;
		}
		climbing = true;
		boxCollider2D.enabled = false;
		isFronted = false;
		climbingCollider = box;
		float cornerX = 0f;
		float topY = GetTopY(box);
		if (hAxis == 1f)
		{
			cornerX = GetLeftX(box) + boxCollider2D.size.x / 2f;
		}
		else
		{
			cornerX = GetRightX(box) - boxCollider2D.size.x / 2f;
		}
		float climbDistance = Vector3.Distance(new Vector3(cornerX, topY, 0f), base.transform.position);
		climbingVelocity = (new Vector3(cornerX, topY, 0f) - base.transform.position).normalized * ClimbSpeed;
		SetVelocityX(0f);
		SetVelocityY(0f);
		climbingTime = climbDistance / ClimbSpeed;
		prepareClimbTime = 0.1f;
		animator.SetTrigger("climbing");
	}

	/// <summary>
	/// Re-enables the collider; climbing is cleared first so SetDirection can flip the model again.
	/// </summary>
	private void EndClimbing()
	{
		climbing = false;
		SetVelocityX(0f);
		SetVelocityY(0f);
		boxCollider2D.enabled = true;
		SetDirection(direction);
	}

	/// <summary>
	/// Runs at most once while goParticleDie exists, and it is destroyed after restartDelay. One
	/// second later, hitbox children are removed and the model hidden.
	/// </summary>
	public virtual void playAnimDie()
	{
		if (!(goParticleDie != null))
		{
			GameManager.instance.StartDelay(1f, delegate
			{
				HitBox hitBox = GetComponentInChildren<HitBox>();
				for (int i = 0; i < hitBox.transform.childCount; i++)
				{
					UnityEngine.Object.Destroy(hitBox.transform.GetChild(i).gameObject);
				}
				animator.gameObject.SetActive(value: false);
			});
			goParticleDie = UnityEngine.Object.Instantiate(prefabParticleDie);
			goParticleDie.SetSortingOrder(GUIManager.SORTING_ORDER_BULLET);
			UnityEngine.Object.Destroy(goParticleDie, restartDelay);
			goParticleDie.transform.parent = base.transform;
			goParticleDie.transform.localPosition = prefabParticleDie.transform.localPosition;
		}
	}

	private void LateUpdate()
	{
	}

	/// <summary>
	/// Per-frame timers and presentation. Dead characters return immediately.
	/// </summary>
	private void Update()
	{
		if (died)
		{
			return;
		}
		UpdateCharacterInterpolate();
		UpdateHardFixCrough();
		if ((bool)animator && idleIndex >= 0)
		{
			idleIndex = -1;
			animator.SetInteger("idleIndex", idleIndex);
		}
		timeSinceLastRandomIdle += Time.deltaTime;
		timeSinceLastInput += Time.deltaTime;
		if ((bool)animator && animator.enabled)
		{
			animator.SetFloat("timeSinceLastInput", timeSinceLastInput);
		}
		// A random idle plays once both the input idle and time since the last one exceed a fresh
		// 3-7 s roll; other code resets timeSinceLastInput.
		if (timeSinceLastInput > nextRandomIdleTime && timeSinceLastRandomIdle > nextRandomIdleTime)
		{
			PlayRandomIdleAnim();
			timeSinceLastRandomIdle = 0f;
			nextRandomIdleTime = UnityEngine.Random.Range(randomIdleTimeMin, randomIdleTimeMax);
		}
		// Show and hide countdowns: a value of 0.2 shows the weapon about 0.2 s later, then
		// returns to -1.
		if (activeWeaponDelayTime > 0f)
		{
			activeWeaponDelayTime -= Time.deltaTime;
		}
		else if (activeWeaponDelayTime > -1f)
		{
			weaponObj.SetActive(value: true);
			activeWeaponDelayTime = -1f;
		}
		if (inactiveWeaponDelayTime > 0f)
		{
			inactiveWeaponDelayTime -= Time.deltaTime;
		}
		else if (inactiveWeaponDelayTime > -1f)
		{
			weaponObj.SetActive(value: false);
			inactiveWeaponDelayTime = -1f;
		}
		if (dashCooldown > 0f)
		{
			dashCooldown -= Time.deltaTime;
			if (dashCooldown <= 0f)
			{
				dashCountCurrent = DashCountMax;
			}
		}
		if (attackCooldownTime > 0f)
		{
			attackCooldownTime -= Time.deltaTime;
		}
		// On the ground while restricted, horizontal speed is a config percent of normal (30 gives
		// 0.3); in the air the factor is left unchanged. Unrestricted, both factor and animator
		// speed return to 1.
		if (isOnMovementRestrict)
		{
			if (isGrounded)
			{
				if (attacking)
				{
					velocityMultX = ConfigManager.AnimationConfig["weapon"][weaponData["weaponType"].ToString()]["groundSpeedPercentOnAttack"].ToFloat() / 100f;
				}
				else if (offhandAttacking)
				{
					velocityMultX = ConfigManager.AnimationConfig["offhand"][offhandData["animType"].ToString()]["groundSpeedPercentOnAttack"].ToFloat() / 100f;
				}
			}
		}
		else
		{
			velocityMultX = 1f;
			animator.speed = velocityMultX;
		}
		// While locked, a model facing other than direction stops horizontal motion; localScale.z
		// equals direction when modelScale is 1.
		if (isOnTurningLock && direction != (int)model.localScale.z)
		{
			velocityMultX = 0f;
		}
		if (died)
		{
			foreach (Renderer renderer in renderers)
			{
				if (renderer == null)
				{
					break;
				}
				Material[] materials = renderer.materials;
				foreach (Material material in materials)
				{
					Color color = renderer.material.color;
					color.a -= 2f * Time.deltaTime;
					renderer.material.color = color;
				}
			}
			return;
		}
		animator.SetBool("knockback", knockBackTime > 0f);
		if (knockBackTime > 0f)
		{
			knockBackTime -= Time.deltaTime;
		}
		if (blinkTime > 0f)
		{
			blinkTime -= Time.deltaTime;
			// Alternates every 0.2 s: floor(t / 0.2) odd shows the default color, even shows red,
			// so t 0.75 is default and 0.95 is red.
			Color blinkColor = ((Mathf.FloorToInt(blinkTime / 0.2f) % 2 == 1) ? defaultColor : Color.red);
			JsonData equippedOffhand = ConfigManager.GetEquippedItemOfType("offhand");
			SetColor(blinkColor);
			if (blinkTime <= 0f)
			{
				ResetColorToDefault();
			}
		}
		if (hotingJumpTime > 0f)
		{
			hotingJumpTime -= Time.deltaTime;
		}
		if (animator != null)
		{
			// Entering a run clip plays a step at once, then one every footstepInterval.
			AnimatorClipInfo[] currentAnimatorClipInfo = animator.GetCurrentAnimatorClipInfo(0);
			if (currentAnimatorClipInfo.Length > 0)
			{
				string name = currentAnimatorClipInfo[0].clip.name;
				bool isRunClip = name.Contains("_run");
				if (!isRunning && isRunClip)
				{
					currentRunningTime = 0f;
					PlayFootstepSound();
				}
				if (isRunning && !isRunClip)
				{
					currentRunningTime = 0f;
				}
				isRunning = isRunClip;
			}
		}
		if (isRunning)
		{
			currentRunningTime += Time.deltaTime;
		}
		if (isRunning && currentRunningTime >= footstepInterval)
		{
			currentRunningTime = 0f;
			PlayFootstepSound();
		}
		// Standing on the platform named Home in the room named Base refills health and mana every
		// frame.
		if (Room.instance != null && Room.instance.roomData.name == "Base" && isGrounded && flatformCollider != null && flatformCollider.name == "Home")
		{
			lifeUnit.SetHealth(lifeUnit.healthMax);
			lifeUnit.SetMana(lifeUnit.manaMax);
		}
	}

	private void ResetColorToDefault()
	{
		SetColor(defaultColor);
	}

	/// <summary>
	/// Tints every material. The Offhand renderer is skipped unless there is no offhand data or its
	/// weaponType is Gun.
	/// </summary>
	private void SetColor(Color color)
	{
		foreach (Renderer renderer in renderers)
		{
			if (renderer == null)
			{
				break;
			}
			if (renderer.gameObject.name == "Offhand" && offhandData != null && offhandData["weaponType"].ToString() != "Gun")
			{
				continue;
			}
			Material[] materials = renderer.materials;
			foreach (Material material in materials)
			{
				material.color = color;
			}
		}
	}

	private string GetStepMaterial()
	{
		return currentGroundMat.ToString();
	}

	private void PlayFootstepSound()
	{
		string stepMaterial = GetStepMaterial();
		SoundManager.Play3dSound(base.gameObject, new string[3]
		{
			"Sounds/SFX/step_" + stepMaterial + "_1",
			"Sounds/SFX/step_" + stepMaterial + "_2",
			"Sounds/SFX/step_" + stepMaterial + "_3"
		}, true, true, 1f, false, true, 60f);
	}

	/// <summary>
	/// Impact is |velocityY / -15|; at -30 it gives 2, so volume 1.6 and a camera shake of 0.16 and
	/// 0.3. Shaking starts beyond 1.5, which is faster than -22.5.
	/// </summary>
	public void PlayFallToGroundSound()
	{
		string stepMaterial = GetStepMaterial();
		float fallImpact = Mathf.Abs(velocityY / groundFallSoundStartVelocityY);
		SoundManager.Play3dSound(base.gameObject, "Sounds/SFX/step_" + stepMaterial + "_fall", false, true, fallImpact * 0.8f, false, true, 50f);
		if (fallImpact > 1.5f)
		{
			CameraController.instance.Shake(fallImpact * 0.08f, fallImpact * 0.15f);
		}
	}

	public bool isValidToTurn()
	{
		if (isOnTurningLock)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Sets full left intent. Turning is refused during a dash, though the intent is kept. A turn
	/// after more than 0.1 s at rest starts at half intent, which FixedUpdate ramps up. Release
	/// clears hAxis whatever the other key does.
	/// </summary>
	public void SetMoveLeft(bool moving)
	{
		if (moving)
		{
			hAxis = -1f;
			if (direction == 1)
			{
				if (dashTime > 0f)
				{
					return;
				}
				ChangeDirection();
				if (base.GetComponent<Rigidbody2D>().velocity.x == 0f && stoppedTime > 0.1f)
				{
					hAxis = -0.5f;
				}
			}
		}
		else
		{
			hAxis = 0f;
		}
	}

	public void SetMoveRight(bool moving)
	{
		if (moving)
		{
			hAxis = 1f;
			if (direction == -1)
			{
				if (dashTime > 0f)
				{
					return;
				}
				ChangeDirection();
				if (base.GetComponent<Rigidbody2D>().velocity.x == 0f && stoppedTime > 0.1f)
				{
					hAxis = 0.5f;
				}
			}
		}
		else
		{
			hAxis = 0f;
		}
	}

	/// <summary>
	/// vAxis is a counter: pressing down then up gives 0; releases only move it back toward 0.
	/// </summary>
	public void SetMoveUp(bool moving)
	{
		if (moving)
		{
			vAxis++;
		}
		else if (vAxis > 0)
		{
			vAxis--;
		}
	}

	public void SetMoveDown(bool moving)
	{
		if (moving)
		{
			vAxis--;
		}
		else if (vAxis < 0)
		{
			vAxis++;
		}
	}

	public void StartGlide()
	{
		holdingJump = true;
	}

	public void EndGlide()
	{
		holdingJump = false;
	}

	/// <summary>
	/// Queues a jump when movement is unrestricted, or when the weapon config allows jumping
	/// mid-attack, and no GUI element is open.
	/// </summary>
	public void StartJump()
	{
		if ((!isOnMovementRestrict || ConfigManager.AnimationConfig["weapon"][weaponData["weaponType"].ToString()]["canJumpWhileAttacking"].ToBool()) && GUIManager.instance.currentGUIelementCount <= 0)
		{
			jumpFlag = true;
			holdingJump = false;
			if (GUIManager.instance != null && GUIManager.instance.forceOffHideOnGUI)
			{
				GUIManager.instance.forceOffHideOnGUI = false;
			}
			if (TutorialManager.instance.crStep == "0b")
			{
				TutorialManager.instance.FinishStep("0b", "0c");
			}
		}
	}

	/// <summary>
	/// Ends gravity cancellation early, so a short press gives a lower jump.
	/// </summary>
	public void EndJump()
	{
		holdJumpTime = 0f;
	}

	/// <summary>
	/// Dash uses this.direction, the current facing.
	/// </summary>
	public void StartDash(int direction)
	{
		Dash(this.direction);
	}

	/// <summary>
	/// Skipped during knockback or while shielding. position.z carries the push distance. Duration
	/// is the flight time of a 3 unit/s launch, 2 × 3 / (g × 1.5), about 0.41 s with g 9.81. Push
	/// speed is z / duration, away from the source, and to the left when x values are equal.
	/// </summary>
	public void SetKnockBack(Vector3 position)
	{
		if (!(knockBackTime > 0f) && !shielding)
		{
			if (climbing)
			{
				EndClimbing();
			}
			animator.SetTrigger("hit");
			animator.SetBool("knockback", value: true);
			int pushDirection = ((!(base.transform.position.x > position.x)) ? (-1) : 1);
			float launchSpeedY = 3f;
			blinkTime = 1f;
			knockBackTime = 2f * launchSpeedY / (Physics2D.gravity.y * (0f - DefaultGravityScale));
			float pushSpeedX = position.z / knockBackTime;
			Vector2 velocity = new Vector2(pushSpeedX * (float)pushDirection, launchSpeedY);
			base.GetComponent<Rigidbody2D>().velocity = velocity;
			if (ChallengerChest.instance != null)
			{
				ChallengerChest.instance.takeDmg = true;
			}
			int gruntIndex = UnityEngine.Random.Range(1, 4);
			SoundManager.Play3dSound(base.gameObject, "Sounds/SFX/grunt" + gruntIndex);
		}
	}

	/// <summary>
	/// Horizontal knockback whose duration is distance / speed: 3 units at 7 takes about 0.43 s. It
	/// checks neither an active knockback nor shielding.
	/// </summary>
	public void SetKnockBack(float distance, int knockBackDirection, float speed)
	{
		if (climbing)
		{
			EndClimbing();
		}
		animator.SetBool("knockback", value: true);
		knockBackTime = distance / speed;
		Vector2 velocity = new Vector2(speed * (float)knockBackDirection, 0f);
		base.GetComponent<Rigidbody2D>().velocity = velocity;
		if (ChallengerChest.instance != null)
		{
			ChallengerChest.instance.takeDmg = true;
		}
		int gruntIndex = UnityEngine.Random.Range(1, 4);
		SoundManager.Play3dSound(base.gameObject, "Sounds/SFX/grunt" + gruntIndex);
	}

	public void SetKnockBack(float distance, int knockBackDirection)
	{
		SetKnockBack(distance, knockBackDirection, 7f);
	}

	/// <summary>
	/// Same as the speed overload, with the hit trigger and the argument order swapped.
	/// </summary>
	public void SetKnockBack(float distance, float vel, int knockBackDirection)
	{
		if (climbing)
		{
			EndClimbing();
		}
		animator.SetTrigger("hit");
		animator.SetBool("knockback", value: true);
		knockBackTime = distance / vel;
		Vector2 velocity = new Vector2(vel * (float)knockBackDirection, 0f);
		base.GetComponent<Rigidbody2D>().velocity = velocity;
		if (ChallengerChest.instance != null)
		{
			ChallengerChest.instance.takeDmg = true;
		}
		int gruntIndex = UnityEngine.Random.Range(1, 4);
		SoundManager.Play3dSound(base.gameObject, "Sounds/SFX/grunt" + gruntIndex);
	}

	private void ChangeDirection()
	{
		SetDirection(-direction);
	}

	/// <summary>
	/// Always stores the facing. The model flips only when not climbing and not turn-locked, and
	/// EndClimbing and EndAttack reapply it later.
	/// </summary>
	public void SetDirection(int direction)
	{
		this.direction = direction;
		if (!climbing && isValidToTurn())
		{
			model.localScale = new Vector3(1f, 1f, this.direction) * modelScale;
		}
	}

	private void SetBoxSizeY(float y)
	{
		Vector2 size = boxCollider2D.size;
		size.y = y;
		boxCollider2D.size = size;
	}

	private void SetBoxCenterY(float y)
	{
		Vector2 offset = boxCollider2D.offset;
		offset.y = y;
		boxCollider2D.offset = offset;
	}

	public int GetDirection()
	{
		return direction;
	}

	protected float GetCharacterBottomY()
	{
		return base.transform.position.y + boxCollider2D.offset.y - boxCollider2D.size.y / 2f;
	}

	private float GetCharacterLeftX()
	{
		return GetLeftX(boxCollider2D);
	}

	private float GetCharacterRightX()
	{
		return GetRightX(boxCollider2D);
	}

	private float GetCharacterTopY()
	{
		return base.transform.position.y + boxCollider2D.offset.y + boxCollider2D.size.y / 2f;
	}

	/// <summary>
	/// Inverse of GetCharacterBottomY; with the standing box (offset 1.2, size 2.4) the transform y
	/// equals the bottom.
	/// </summary>
	private float GetCharacterYFromBottomY(float bottomY)
	{
		return bottomY - boxCollider2D.offset.y + boxCollider2D.size.y / 2f;
	}

	/// <summary>
	/// Edges are transform position plus offset plus or minus half the size.
	/// </summary>
	private float GetTopY(BoxCollider2D box2D)
	{
		return box2D.transform.position.y + box2D.offset.y + box2D.size.y / 2f;
	}

	private float GetBottomY(BoxCollider2D box2D)
	{
		return box2D.transform.position.y + box2D.offset.y - box2D.size.y / 2f;
	}

	private float GetLeftX(BoxCollider2D box2D)
	{
		return box2D.transform.position.x + box2D.offset.x - box2D.size.x / 2f;
	}

	private float GetRightX(BoxCollider2D box2D)
	{
		return box2D.transform.position.x + box2D.offset.x + box2D.size.x / 2f;
	}

	private void SetCharacterX(float x)
	{
		Vector3 position = base.transform.position;
		position.x = x;
		base.transform.position = position;
	}

	private void SetCharacterY(float y)
	{
		Vector3 position = base.transform.position;
		position.y = y;
		base.transform.position = position;
	}

	public float GetVelocityY()
	{
		return base.GetComponent<Rigidbody2D>().velocity.y;
	}

	public void SetVelocityY(float y)
	{
		Vector2 velocity = base.GetComponent<Rigidbody2D>().velocity;
		velocity.y = y;
		base.GetComponent<Rigidbody2D>().velocity = velocity;
	}

	/// <summary>
	/// Applies velocityMultX, unlike SetVelocityY.
	/// </summary>
	private void SetVelocityX(float x)
	{
		Vector2 velocity = base.GetComponent<Rigidbody2D>().velocity;
		velocity.x = x * velocityMultX;
		base.GetComponent<Rigidbody2D>().velocity = velocity;
	}

	private void SetFalledDamamge(bool falled)
	{
		fallDamaged = falled;
		if (falled)
		{
			fallDamagedTime = 0.8f;
		}
		animator.SetBool("fallDamaged", falled);
	}

	public virtual void SetDie()
	{
		SetDie(endingNight: false);
	}

	/// <summary>
	/// Freezes the body and clears input. It plays death effects, removes damage-over-time and
	/// hitbox children, and destroys the shadow. It then resets a side quest and bumps death
	/// counters, and PlayEffectOnDie later triggers RestartGame.
	/// </summary>
	public virtual void SetDie(bool endingNight)
	{
		if (!endingNight)
		{
			SoundManager.Play3dSound(base.gameObject, "Sounds/SFX/death");
		}
		if (croughing)
		{
			Crough(crough: false);
		}
		died = true;
		jumpFlag = false;
		// A large knockback keeps CheckIgnoreController reporting control off after death.
		knockBackTime = 10f;
		animator.SetTrigger("die");
		GetComponent<Rigidbody2D>().gravityScale = 0f;
		StopMoving();
		SetVelocityX(0f);
		SetVelocityY(0f);
		GetComponent<Rigidbody2D>().gravityScale = 0f;
		CharController.instance.ClearInput();
		CharController.instance.ClearLockControllerCount();
		if (Buck.instance != null)
		{
			Buck.instance.alert = true;
		}
		playAnimDie();
		if (onCharacterDie != null)
		{
			onCharacterDie();
		}
		StartCoroutine(PlayEffectOnDie());
		UnityEngine.Object.Destroy(GetComponent<DamageOverTime>());
		for (int i = 0; i < lifeUnit.hitBoxs.Length; i++)
		{
			for (int j = 0; j < lifeUnit.hitBoxs[i].transform.childCount; j++)
			{
				UnityEngine.Object.Destroy(lifeUnit.hitBoxs[i].transform.GetChild(j).gameObject);
			}
		}
		if ((bool)blopShadow)
		{
			UnityEngine.Object.Destroy(blopShadow.gameObject);
		}
		QuestManager.instance.resetSideQuest("BusinessAcumen");
		if (ConfigManager.achievementsData["currentAchievements"].ContainsKey("Die100Times"))
		{
			AchievementManager.instance.UpdateAchievement("Die100Times");
		}
		if (ConfigManager.InventoryPlayerConfig.ContainsKey("ProgressStats"))
		{
			ConfigManager.InventoryPlayerConfig["ProgressStats"]["Death"] = 1 + (int)ConfigManager.InventoryPlayerConfig["ProgressStats"]["Death"];
		}
	}

	/// <summary>
	/// Passes id + 100 as attackId; 3 becomes 103.
	/// </summary>
	public void StartAttackAnim(int id)
	{
		animator.SetInteger("attackId", id + 100);
		animator.SetTrigger("attack");
	}

	public Animator GetAnimator()
	{
		return animator;
	}

	/// <summary>
	/// Dims halfway through restartDelay, then shows loading for Base and calls RestartGame when
	/// loading completes.
	/// </summary>
	public IEnumerator PlayEffectOnDie()
	{
		yield return new WaitForSeconds(restartDelay / 2f);
		CameraController.instance.PlayDimEffect(false);
		yield return new WaitForSeconds(restartDelay / 2f);
		CutSceneScreen.instance.ShowLoading("Base", delegate
		{
			RestartGame();
			CutSceneScreen.instance.ShowFalled(2f, delegate
			{
			});
		}, delegate
		{
		});
	}

	/// <summary>
	/// Resets world systems and life, clears death, climb, knockback and stun, and spawns a new
	/// shadow to replace the one SetDie destroyed.
	/// </summary>
	public void RestartGame()
	{
		QuestManager.instance.ResetTimeActions();
		GameManager.instance.ratHoleGroup.GetComponent<RatHoleGroup>().ClearRatHoleList();
		GUIManager.instance.selectedGUIObject = null;
		GameManager.instance.questBoard.sideQuestGroup.clearSideQuestObject();
		AchievementManager.instance.CheckCurrentAchievements();
		GetComponent<Rigidbody2D>().gravityScale = 1f;
		instance.isGrounded = true;
		lifeUnit.SetHealthMax(characterStats.health);
		lifeUnit.SetManaMax(characterStats.mana);
		lifeUnit.Restart();
		GetComponent<Rigidbody2D>().gravityScale = DefaultGravityScale;
		GameManager.instance.RestartGame(true);
		animator.gameObject.SetActive(value: true);
		if (Buck.instance != null)
		{
			Buck.instance.alert = false;
		}
		died = false;
		climbing = false;
		knockBackTime = 0f;
		SetFalledDamamge(falled: false);
		blopShadow = UnityEngine.Object.Instantiate(GameManager.instance.blopShadowPref).GetComponent<SpriteRenderer>();
		blopShadow.transform.parent = GameManager.instance.transform;
	}

	public BoxCollider2D GetFlatformTrigger()
	{
		return flatformCollider;
	}

	/// <summary>
	/// Teleports with zero velocity and brief invisibility, clears crouch, climb and wall slide,
	/// then snaps the camera.
	/// </summary>
	public void SetStartPosition(Vector3 spawnPos)
	{
		jumpFlag = false;
		base.transform.position = spawnPos;
		base.GetComponent<Rigidbody2D>().velocity = Vector3.zero;
		lifeUnit.SetInvisible(0.5f);
		if (croughing)
		{
			Crough(crough: false);
		}
		if (climbing)
		{
			SetClimbing(null);
		}
		if (isWalling)
		{
			SetWalling(walling: false);
		}
		if (GameManager.instance.buckObject != null)
		{
			GameManager.instance.ShowTheBuck(true);
		}
		CameraController.instance.goToPlayerInstantly();
	}

	public BoxCollider2D GetBoxCollider()
	{
		return boxCollider2D;
	}

	public void PlayRandomIdleAnim()
	{
		// The integer Range excludes the max, so 0, 1 or 2.
		idleIndex = UnityEngine.Random.Range(0, 3);
		animator.SetInteger("idleIndex", idleIndex);
	}

	/// <summary>
	/// Casts down the full room height (height × 10) from its top at checkPos.x. Each box after the
	/// first hit is a landing spot unless the box above is solid and leaves less than objHeight
	/// between them. The nearest spot within radius is returned, otherwise checkPos.
	/// </summary>
	public Vector3 GetStandablePosition(Vector3 checkPos, float objHeight, float radius)
	{
		int layerMask = (1 << LayerMask.NameToLayer("Flatform")) | (1 << LayerMask.NameToLayer("FlatformTrigger")) | (1 << LayerMask.NameToLayer("RoomBounder"));
		RaycastHit2D[] hits = Physics2D.RaycastAll(checkPos + Vector3.up * ((float)Room.instance.roomData.height * 10f - checkPos.y), Vector3.down, (float)Room.instance.roomData.height * 10f, layerMask);
		if (hits.Length > 0)
		{
			BoxCollider2D[] boxes = new BoxCollider2D[hits.Length];
			List<Vector3> landingSpots = new List<Vector3>();
			int index = 0;
			foreach (RaycastHit2D raycastHit2D in hits)
			{
				BoxCollider2D boxCollider2D = raycastHit2D.collider as BoxCollider2D;
				boxes[index] = boxCollider2D;
				if (index > 0)
				{
					// For example, a solid ceiling with bottom 12 over a floor with top 10 and
					// objHeight 3 leaves a gap of 2, so the floor is rejected.
					if (!((boxes[index - 1].gameObject.layer == LayerMask.NameToLayer("Flatform") || boxes[index - 1].gameObject.layer == LayerMask.NameToLayer("RoomBounder")) && GetBottomY(boxes[index - 1]) - GetTopY(boxes[index]) < objHeight))
					{
						Vector3 landingSpot = checkPos + Vector3.up * (GetTopY(boxes[index]) - checkPos.y);
						landingSpots.Add(landingSpot);
					}
				}
				index++;
			}
			if (landingSpots.Count > 0)
			{
				Vector3 closestSpot = landingSpots[0];
				float closestDistance = Vector3.Distance(closestSpot, checkPos);
				for (int j = 1; j < landingSpots.Count; j++)
				{
					if (Vector3.Distance(landingSpots[j], checkPos) < closestDistance)
					{
						closestSpot = landingSpots[j];
						closestDistance = Vector3.Distance(closestSpot, checkPos);
					}
				}
				if (closestDistance < radius)
				{
					return closestSpot;
				}
				return checkPos;
			}
		}
		return checkPos;
	}

	/// <summary>
	/// Samples each overlapping platform from its left edge + 0.2 in 0.2 steps at its transform y,
	/// keeping the point nearest originPos, and returns it one unit up. Room bounders other than
	/// Bottom are skipped, and with no overlaps originPos is returned.
	/// </summary>
	public Vector3 GetPossiblePosition(Vector3 originPos, float radius)
	{
		int layerMask = (1 << LayerMask.NameToLayer("Flatform")) | (1 << LayerMask.NameToLayer("FlatformTrigger")) | (1 << LayerMask.NameToLayer("RoomBounder"));
		Collider2D[] colliders = Physics2D.OverlapCircleAll(originPos, radius, layerMask);
		if (colliders.Length > 0)
		{
			Vector3 bestPos = Vector3.zero;
			float bestDistance = 0f;
			for (int i = 0; i < colliders.Length; i++)
			{
				if (colliders[i].gameObject.layer == LayerMask.NameToLayer("RoomBounder") && colliders[i].gameObject.name != "Bottom")
				{
					continue;
				}
				float y = colliders[i].transform.position.y;
				float leftX = colliders[i].transform.position.x + colliders[i].GetComponent<BoxCollider2D>().offset.x - colliders[i].GetComponent<BoxCollider2D>().size.x / 2f;
				float rightX = colliders[i].transform.position.x + colliders[i].GetComponent<BoxCollider2D>().offset.x + colliders[i].GetComponent<BoxCollider2D>().size.x / 2f;
				float scanX = leftX + 0.2f;
				if (bestPos == Vector3.zero && bestDistance == 0f)
				{
					bestPos = new Vector3(scanX, y);
					bestDistance = Vector3.Distance(originPos, bestPos);
				}
				// A closer sample updates the best without advancing; the next pass finds it equal
				// and advances.
				while (scanX < rightX)
				{
					if (Vector3.Distance(originPos, new Vector3(scanX, y)) < bestDistance)
					{
						bestPos = new Vector3(scanX, y);
						bestDistance = Vector3.Distance(originPos, bestPos);
					}
					else
					{
						scanX += 0.2f;
					}
				}
				Debug.Log(bestDistance);
				Debug.Log(bestPos);
			}
			Debug.Log("last : ");
			Debug.Log(bestDistance);
			Debug.Log(bestPos);
			return bestPos + Vector3.up;
		}
		Debug.Log("origin");
		return originPos;
	}

	public void LockSKills()
	{
		StartCoroutine(LockSkill());
	}

	/// <summary>
	/// Skills stay locked until the end of the current frame.
	/// </summary>
	private IEnumerator LockSkill()
	{
		lockSkills = true;
		yield return new WaitForEndOfFrame();
		lockSkills = false;
	}

	public void SetLockManaRegen(bool isLock)
	{
		if (lifeUnit != null && lifeUnit.lockedRegenMana != isLock)
		{
			lifeUnit.lockedRegenMana = isLock;
		}
	}

	/// <summary>
	/// On a moving platform, FixedUpdate moves the transform directly, so interpolation is turned
	/// off; elsewhere it is set to Interpolate. The property is written only when it differs.
	/// </summary>
	private void UpdateCharacterInterpolate()
	{
		if (isGrounded && flatformCollider != null && flatformCollider.GetComponent<DynamicFlatform>() != null)
		{
			groundFlatform = flatformCollider.GetComponent<DynamicFlatform>();
			Rigidbody2D body = GetComponent<Rigidbody2D>();
			if (body != null && body.interpolation != RigidbodyInterpolation2D.None)
			{
				body.interpolation = RigidbodyInterpolation2D.None;
			}
		}
		else
		{
			Rigidbody2D body = GetComponent<Rigidbody2D>();
			if (body != null && body.interpolation != RigidbodyInterpolation2D.Interpolate)
			{
				body.interpolation = RigidbodyInterpolation2D.Interpolate;
			}
		}
	}
}
