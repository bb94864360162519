/*
 * Runs a boss that fights from one of three positions, held in mode as -1, 0 or 1, and switches
 * between them on a timer or after losing a random amount of health. Update is a per-frame state
 * machine. While attacking is set, it hands the frame to the matching UpdateAttacking method,
 * which watches animator state names to spawn projectiles and clear attacking. Otherwise it runs
 * the mode-change check and then the cooldown checks in a fixed order of priority. Leaving a mode
 * tweens the boss out, and the public OnChangeModeFinish then picks the next mode and tweens it
 * in. mode, handId, attacking and attackingType are shared across all these steps.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Values are cast to byte and sent to the animator's "attackId" parameter: None 0, Hand 1, Blow 2,
/// Brick 3, ThrowBomb 4.
/// </summary>
public enum MotherAttakType : byte
{
	None = 0,
	Hand,
	Blow,
	Brick,
	ThrowBomb,
}

public class TheMother3 : BossBase {

	/// <summary>
	/// Two-element range, read as Random.Range(min, max) for the seconds until the next timed mode
	/// change.
	/// </summary>
	public float[] ChangeModeCooldown;
	/// <summary>
	/// Distance the boss tweens out of its current spot when leaving a mode; also how far below the
	/// room it starts before rising into mode 0.
	/// </summary>
	private float changeModeDeltaY = 20f;
	/// <summary>
	/// Inset from the room edge for the resting x of the side modes.
	/// </summary>
	private float changeModeDeltaX = 8f;
	private float changeModeTime;

	/// <summary>
	/// Two-element range of health the boss must lose after SetMode before a mode change is forced.
	/// </summary>
	public float[] ChangeModeDamage;
	private float nextModeHealth;

	/// <summary>
	/// -1 and 1 are the side positions and 0 the centre; its sign feeds position, throw direction
	/// and missile rotation.
	/// </summary>
	private int mode;
	private List<int> modesList;
	/// <summary>
	/// True from the start of the tween out until the second OnChangeModeFinish call; Update starts
	/// no attacks meanwhile.
	/// </summary>
	private bool changingMode;
	private float changingModeTime;
	/// <summary>
	/// Tells OnChangeModeFinish whether the finished tween was the move out (pick a new mode) or
	/// the move in (resume fighting).
	/// </summary>
	private bool moveOut;

	public float MissileAttackCooldown = 5f;
	float missileAttackTime;
	public int missileCountPerShot;
	public GameObject missilePref;
	public float missileMarginY = 3f;
	/// <summary>
	/// A permutation of 0..missileCountPerShot-1 built in Start, shuffled each volley to stagger
	/// launch times.
	/// </summary>
	private List<int> missileDelayIndexs = new List<int>();

	/// <summary>
	/// Two-element range for how long the smash pose is held after impact.
	/// </summary>
	public float[] HandAttackEndTimes;
	public float HandAttackCooldown = 4f;
	private float handAttackRange = 10f;
	private float handDistance = 1.6f;
	private float handAttackTime;
	private Transform handDamageTrigger;
	private Transform handImpactDamageTrigger;
	private Transform handHitbox;
	/// <summary>
	/// 1 selects the "LeftHand" child and any other value "RightHand"; also sent to the animator.
	/// </summary>
	private int handId = 1;
	private bool applyHandAttack;
	private float handAttakingEndTime;
	private float handAttackFollowSpeed = 10f;
	public GameObject handAttackImpack;
	private bool repositionAffterHandAttack;

	public float[] BlowAttackEndTimes;
	public float BlowAttackCooldown = 5f;
	float blowAttackTime;
	float blowAttackEndTime;
	private bool spawnedBlowDamage;
	public ParticleSystem blowParticle;
	public GameObject blackSmoke;
	private Transform headHitbox;

	public GameObject brickPref;
	public float DropBrickCooldown = 5f;
	float dropBrickTime;
	bool spawnedBrick;
	public ParticleSystem spawnBlickParticle;

	public GameObject homingMissilePref;
	public GameObject spiritBombPref;
	public float BombSpiritCooldown = 5f;
	float bombSpiritTime;
	bool spawnedBomb;
	float spawnBombDelayTime;
	public int bombCountPerShot = 3;

	private List<GameObject> spawnedCreeps = new List<GameObject>();
	public float SpawnCreepCooldown = 5f;
	float spawnCreepTime;
	public string CreepName;
	public int CreepCountMax = 5;
	public int tranformCreepCount = 3;
	public int currentDoppelgangerCount;

	protected Transform target;
	private MotherAttakType attackingType;
	public bool attacking;
	private Animator animator;
	private LifeUnit lifeUnit;
	private Renderer[] renderers;
	private float knockBackTime;
	private bool died;
	private static float floorY = 3f;

	private string[] throwSounds = new string[]
	{
		"Sounds/SFX/mother_throw_01",
		"Sounds/SFX/mother_throw_02",
		"Sounds/SFX/mother_throw_03",
	};

	// Use this for initialization
	void Start() {
		// The hand and blow timers start shorter than their cooldowns, so those attacks come
		// early: a HandAttackCooldown of 4 gives a first smash after 0.8 to 2 seconds.
		InitBossHealthBar();
		GameManager.instance.bossHealthBar.SetNextEvent(0f);

		lifeUnit = this.GetComponent<LifeUnit>();
		animator = GetComponentInChildren<Animator>();
		target = Character.instance.transform;
		renderers = GetComponentsInChildren<Renderer>();

		changeModeTime = Random.Range(ChangeModeCooldown[0], ChangeModeCooldown[1]);

		modesList = new List<int>() { 0, -1, 1 };
		for (int i = 0; i < missileCountPerShot; i++) {
			missileDelayIndexs.Add(i);
		}
		bombSpiritTime = BombSpiritCooldown;
		spawnCreepTime = SpawnCreepCooldown;
		dropBrickTime = DropBrickCooldown;
		handAttackTime = Random.Range(HandAttackCooldown / 5, HandAttackCooldown / 2);
		missileAttackTime = MissileAttackCooldown;
		blowAttackTime = Random.Range(BlowAttackCooldown / 3, BlowAttackCooldown / 2);

		// Needs lifeUnit and animator, so it must stay after the lookups above.
		SetMode(0);
	}

	private void CheckSpawnCreeps()
	{
		// Once the timer expires with CreepCountMax creeps alive, it stays expired and a spawn is
		// retried every frame until a creep's death callback frees a slot.
		if (spawnCreepTime > 0f) {
			spawnCreepTime -= Time.deltaTime;
		}
		else {
			//creep count
			if (spawnedCreeps.Count < CreepCountMax) {
				Vector3 pos = new Vector3(transform.position.x + Random.Range(-1f, 1f), floorY, 0f);

				GameObject doll = SpawnEnemy(CreepName, pos);
				spawnedCreeps.Add(doll);

				spawnCreepTime = SpawnCreepCooldown;
			}
		}
	}

	public virtual GameObject SpawnEnemy(string enemyName, Vector3 position)
	{
		if (enemyName == "VoodooDoll") {
			SoundManager.Play3dSound(gameObject, "Sounds/SFX/mother_doll_summon");
		}

		// The "Doppelganger" name check works because the spawned object is renamed to enemyName
		// below.
		System.Action<GameObject> callbackOnDie = delegate(GameObject creepObj) {
			if (creepObj.name == "Doppelganger") {
				currentDoppelgangerCount--;
			}
			spawnedCreeps.Remove(creepObj);
		};
		GameObject creepGo = Room.instance.SpawnEnemy(enemyName, position, callbackOnDie);
		creepGo.transform.parent = Room.instance.enemiesGroup;
		creepGo.transform.position = position;
		creepGo.name = enemyName;

		EnemyMovement move = creepGo.GetComponent<EnemyMovement>();
		if (move != null) {
			// Each creep picks a random starting direction of -1 or 1.
			move.isSpawner = true;
			if (Random.Range(0, 2) == 0)
				move.direction = -1;
			else
				move.direction = 1;
		}
		return creepGo;
	}

	private void InitHomingMissile(Vector3 pos, int index)
	{
		GameObject obj = Instantiate(homingMissilePref) as GameObject;
		obj.transform.parent = GameManager.instance.bulletsGroup;
		// Spreads shots by index - 1 units, so three bombs sit at -1, 0 and +1 from the hand.
		obj.transform.position = pos + Vector3.right * (index - 1);
		obj.GetComponent<Rocket>().target = Character.instance.transform;
		obj.GetComponent<Rocket>().prepareTime = 0f;
	}

	private void InitSpiritBomb(Vector3 pos, int index)
	{
		GameObject obj = Instantiate(spiritBombPref) as GameObject;
		obj.transform.parent = GameManager.instance.bulletsGroup;
		obj.transform.position = pos;
		obj.GetComponent<SpiritBomb>().liveTime = 25f;
		if (mode == 0) {
			// Horizontal speed is 7 + index * U(5,7), so index 0 flies at 7 and index 2 at 17 to
			// 21. In mode 0 it flies away from the throwing hand's side; in side modes it flies
			// away from the boss's side, e.g. leftwards from mode 1.
			obj.GetComponent<Rigidbody2D>().velocity = new Vector2(-handId * (7f + index * Random.Range(5f, 7f)), Random.Range(16f, 22f));
		}
		else {
			obj.GetComponent<Rigidbody2D>().velocity = new Vector2(-mode * (7f + index * Random.Range(5f, 7f)), Random.Range(16f, 22f));
		}
	}

	private void StartBombSpirit()
	{
		// Side modes always throw with hand 1; the centre picks either hand at random.
		if (mode == 0)
			handId = Random.Range(0, 2) == 0 ? 1 : -1;
		else
			handId = 1;
		SoundManager.Play3dSound(gameObject, throwSounds);
		attacking = true;
		attackingType = MotherAttakType.ThrowBomb;
		spawnedBomb = false;
		animator.SetInteger("handId", handId);
		animator.SetTrigger("attack");
		animator.SetInteger("attackId", (byte)attackingType);

		spawnBombDelayTime = 0.2f;
		Debug.Log("DROP BP,");
	}

	private void UpdateAttackingBomb()
	{
		AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);

		if (!spawnedBomb) {
			// The delay only starts counting in a charger state. Once it has dropped below 0.2 it
			// keeps counting in any state, so leaving the charger state early still lets the throw
			// happen.
			if (stateInfo.IsName("TM3_nem_trai_charger") || stateInfo.IsName("TM3_nem_phai_charger")) {
				spawnBombDelayTime -= Time.deltaTime;
			}
			else if (spawnBombDelayTime < 0.2f) {
				spawnBombDelayTime -= Time.deltaTime;
			}

			if (spawnBombDelayTime <= 0) {
				spawnedBomb = true;
				Vector3 spawnPos = GetHandTrigger("DamageTrigger", handId).position;
				for(int i = 0; i < bombCountPerShot; i++) {
					// A character higher than y 25 gets homing missiles instead of arcing bombs.
					if (Character.instance.transform.position.y < 25f)
						InitSpiritBomb(spawnPos, i);
					else
						InitHomingMissile(spawnPos, i);
				}
			}
		}

		// attacking is cleared only by reaching an end state, so the animator alone ends this
		// attack.
		if (stateInfo.IsName("TM3_nem_trai_end") || stateInfo.IsName("TM3_nem_phai_end")) {
			attacking = false;
		}
	}

	private void CheckBombSpiritAttack()
	{
		if (bombSpiritTime > 0f) {
			bombSpiritTime -= Time.deltaTime;
		}
		else {
			StartBombSpirit();
			bombSpiritTime = BombSpiritCooldown;
		}
	}

	private void StartDropBrick()
	{
		spawnedBrick = false;
		attacking = true;
		attackingType = MotherAttakType.Brick;
		animator.SetTrigger("attack");
		animator.SetInteger("attackId", (byte)attackingType);
	}

	private void UpdateAttackingBrick()
	{
		AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);

		// spawnedBrick makes the bricks spawn once per attack, on the first frame in the charger
		// state.
		if (!spawnedBrick && stateInfo.IsName("TM3_het_charger")) {
			spawnedBrick = true;
			GameManager.instance.StartDelay(0.6f, () =>
          	{
			        spawnBlickParticle.Play();
		   	});
			SpawnBricksDelay(10);
		}

		if (stateInfo.IsName("TM3_het_end")) {
			attacking = false;
			spawnBlickParticle.Stop();
		}
	}

	private void CheckDropBrickAttack()
	{
		if (dropBrickTime > 0f) {
			dropBrickTime -= Time.deltaTime;
		}
		else {
			StartDropBrick();
			dropBrickTime = DropBrickCooldown;
		}
	}

	private void SpawnBricksDelay(int count)
	{
		float startX = 5f;
		// The count is recomputed from room width: a 60-unit room gives floor(60/5) = 12 bricks,
		// spaced by deltaX = (60 - 10) / 12 ≈ 4.17 starting at x 5.
		count = Mathf.FloorToInt((Room.instance.roomData.width * Map.blockSize) / (startX));
		// Holds the animator's attack pose until a brick coroutine sets this back to -1.
		animator.SetFloat("attackEndTime", 1f);
		float x = startX;
		float step = 1f;
		float deltaX = ((Room.instance.roomData.width * Map.blockSize) - 2 * startX) / count;
		for(int i = 0; i < count; i++) {
			float y = 0f;
			Vector3 pos = new Vector3(x, y);
			StartCoroutine(SpawnBrick(pos, Random.Range(0f, 0.3f)));
			// Each step adds up to a third of deltaX of random jitter either way.
			x += step * deltaX + Random.Range(-0.33333334f, 0.33333334f) * deltaX;
		}
	}

	IEnumerator SpawnBrick(Vector3 pos, float delay)
	{
		yield return new WaitForSeconds(delay);

		GameObject obj = Instantiate(brickPref) as GameObject;
		// Pushed back 2 on z while it hangs, then brought 4 forward when dropped.
		obj.transform.position = pos + Vector3.forward * 2f;
		obj.transform.parent = GameManager.instance.bulletsGroup;

		// The wait is shortened by the first delay, so every brick drops 2.4 seconds after the
		// volley starts.
		yield return new WaitForSeconds(2.4f - delay);

		TweenPosition tw = obj.GetComponent<TweenPosition>(); 
		// The brick's own position tween is stopped so it cannot fight the drop.
		if (tw.enabled == true) {
			tw.enabled = false;
		}
		obj.GetComponent<MotherBrick>().StartDrop();
		obj.transform.position -= Vector3.forward * 4f;

		// Each brick releases the animator hold; the first one to drop ends it.
		animator.SetFloat("attackEndTime", -1f);
	}

	private void UpdateAttackingBlow()
	{
		AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
		// On the first frame of the loop state, sends two smoke clouds along the floor, one each
		// way, and stops the particles half a second later.
		if (!spawnedBlowDamage && stateInfo.IsName("TM3_thoi_loop")) {
			GameManager.instance.StartDelay(0.5f, () =>
			{
				blowParticle.Stop();
			});
			
			for (int i = -1; i <= 1; i += 2) {
				GameObject obj = Instantiate(blackSmoke) as GameObject;
				obj.transform.parent = GameManager.instance.bulletsGroup;
				obj.transform.position = new Vector3(transform.position.x, floorY, 0f);
				obj.GetComponent<BlackSmoke>().direction = i;
			}

			spawnedBlowDamage = true;
			blowAttackEndTime = Random.Range(BlowAttackEndTimes[0], BlowAttackEndTimes[1]);
		}

		// Counts down to just below zero, then stops; the animator reads the value every frame.
		if (blowAttackEndTime >= 0) {
			blowAttackEndTime -= Time.deltaTime;
		}
		animator.SetFloat("attackEndTime", blowAttackEndTime);
		if (stateInfo.IsName("TM3_thoi_end")) {
			attacking = false;
			// Hides the head hitbox shown in StartBlowAttack.
			headHitbox.gameObject.SetActive(false);
		}
	}

	private void StartBlowAttack()
	{
		attacking = true;
		attackingType = MotherAttakType.Blow;
		animator.SetTrigger("attack");
		animator.SetInteger("attackId", (byte)attackingType);
		spawnedBlowDamage = false;
		headHitbox = GetHeadTrigger("Hitbox");
		headHitbox.gameObject.SetActive(true);
		// The sound and particles wait 1.3 seconds, apparently to match the animation.
		GameManager.instance.StartDelay(1.3f, () =>
        {
            SoundManager.Play3dSound(gameObject, "Sounds/SFX/mother_blow");
            blowParticle.Play();
        });
	}

	private void CheckBlowAttack()
	{
		if (blowAttackTime > 0f) {
			blowAttackTime -= Time.deltaTime;
		}
		else {
			// The blow only fires while the target is at y 4 or lower; otherwise the check repeats
			// each frame.
			if (target.position.y <= 4.0f) {
				StartBlowAttack();
				blowAttackTime = BlowAttackCooldown;
			}
		}
	}

	private void CheckHandAttack()
	{
		if (handAttackTime > 0f) {
			handAttackTime -= Time.deltaTime;
			// During the cooldown after a smash, the boss eases back toward its resting spot at 6
			// × deltaTime per frame, until its x is within 0.2.
			if (repositionAffterHandAttack) {
				Vector3 oriPos = GetOriginPosition();
				if (Mathf.Abs(transform.position.x - oriPos.x) > 0.2f) {
					transform.localPosition = Vector3.Lerp(transform.localPosition, oriPos, 6f * Time.deltaTime);
				}
				else {
					repositionAffterHandAttack = false;
				}
			}
		}
		else {
			// Distance is taken in the XY plane only, so depth differences do not matter.
			Vector3 charPos = target.transform.position;
			charPos.z = 0f;
			Vector3 motherPos = transform.position;
			motherPos.z = 0f;
			float distance = Vector3.Distance(charPos, motherPos);
			if (distance <= handAttackRange) {
				StartHandAttack();
				handAttackTime = HandAttackCooldown;
			}
		}
	}

	private void StartHandAttack()
	{
		attacking = true;
		handAttackFollowSpeed = 10f;
		attackingType = MotherAttakType.Hand;

		float deltaX = target.position.x - transform.position.x;
		// With the target straight above (deltaX 0), the centre mode picks hand 1 and the side
		// modes hand -1.
		if (mode == 0)
			handId = deltaX >= 0 ? 1 : -1;
		else {
			handId = deltaX > 0 ? 1 : -1;
		}
		applyHandAttack = false;

		animator.SetTrigger("attack");
		animator.SetInteger("attackId", (byte)attackingType);
		animator.SetInteger("handId", handId);
		animator.SetBool("applyHandAttack", applyHandAttack);
		animator.SetInteger("modeId", mode);
	}

	private void UpdateAttackingHand()
	{
		AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
		if (!applyHandAttack) {
			// Aims 0.1 seconds ahead of the target using its horizontal velocity.
			float targetX = target.position.x + target.GetComponent<Rigidbody2D>().velocity.x * 0.1f;
			
			Vector3 handPos;
			// Offset from the body to the hitting hand: ±1.6 sideways in the centre, or 9.7 toward
			// the room in side modes.
			if (mode == 0)
				handPos = handId * handDistance * Vector3.right;
			else
				handPos = mode * 9.7f * Vector3.left;
			Vector3 originalHandPos = transform.position + handPos;
			// Moves the whole body so the hand's x closes in on the aim point. At speed 10 and 60
			// fps it covers about 16% of the gap per frame, and the speed grows by 20 per second.
			float x = Mathf.Lerp(originalHandPos.x, targetX, handAttackFollowSpeed * Time.deltaTime);
			originalHandPos.x = x;
			transform.position = originalHandPos - handPos;

			float distanceX = Mathf.Abs(targetX - originalHandPos.x);
			// The smash starts only when the hand is within 0.2 of the aim point and the animator
			// is in a charger state; otherwise the hand keeps following.
			if (distanceX < 0.2f) {
				bool condition = false;
				if (mode == 0)
					condition = stateInfo.IsName("TM3_dap_phai_charger") || stateInfo.IsName("TM3_dap_trai_charger");
				else
					condition = stateInfo.IsName("TM3_dap_Rside_charger") || stateInfo.IsName("TM3_dap_Lside_charger");
				if (condition) {
					SoundManager.Play3dSound(gameObject, "Sounds/SFX/mother_smash");
					applyHandAttack = true;
					animator.SetBool("applyHandAttack", applyHandAttack);
					handImpactDamageTrigger = GetHandTrigger("DamageTrigger", handId);
					// The hand object copies this target's position, so the collider switched on
					// here travels with the hand.
					handDamageTrigger = GetHandDamageTrigger(handId);
					handDamageTrigger.GetComponent<Collider2D>().enabled = true;
					handImpactDamageTrigger.localScale = Vector3.one;
				}
			}
			handAttackFollowSpeed += Time.deltaTime * 20f;
		}
		else {
			if (stateInfo.IsName("TM3_dap_trai") || stateInfo.IsName("TM3_dap_phai") || stateInfo.IsName("TM3_dap_Lside") || stateInfo.IsName("TM3_dap_Rside")) {
				// handAttakingEndTime is 0 at the start of each attack, so the impact fires once
				// on reaching the smash state. Setting it to a positive value stops a repeat.
				if (handAttakingEndTime <= 0f) {
					handDamageTrigger.GetComponent<Collider2D>().enabled = false;
					handImpactDamageTrigger.gameObject.SetActive(true);
					TweenScale tween = handImpactDamageTrigger.GetComponent<TweenScale>();
					tween.ResetToBeginning();
					tween.PlayForward();
					GameObject obj = Instantiate(handAttackImpack) as GameObject;
					obj.transform.parent = GameManager.instance.bulletsGroup;
					if (mode == 0)
						obj.transform.position = new Vector3(handImpactDamageTrigger.position.x - handId * 0.9f, floorY, 0f);
					else
						obj.transform.position = new Vector3(handImpactDamageTrigger.position.x, floorY, 0f);
					
					handAttakingEndTime = Random.Range(HandAttackEndTimes[0], HandAttackEndTimes[1]);
				}
			}
			handAttakingEndTime -= Time.deltaTime;
			animator.SetFloat("attackEndTime", handAttakingEndTime);
			if (stateInfo.IsName("TM3_dap_trai_end") || stateInfo.IsName("TM3_dap_phai_end") || stateInfo.IsName("TM3_dap_Lside_end") || stateInfo.IsName("TM3_dap_Rside_end")) {
				// Reset to zero so the next attack's impact check passes.
				handAttakingEndTime = 0;
				handHitbox.gameObject.SetActive(false);
				headHitbox.gameObject.SetActive(false);
				attacking = false;
				repositionAffterHandAttack = true;
			}
		}
	}

	public void OnHandeDamageTriggerTweenFinish()
	{
		// Runs after the impact scale tween. It hides the impact trigger and shows the hitting
		// hand's and the head's hitboxes until the smash ends.
		handImpactDamageTrigger.gameObject.SetActive(false);
		handHitbox = GetHandTrigger("Hitbox", handId);
		handHitbox.gameObject.SetActive(true);
		headHitbox = GetHeadTrigger("Hitbox");
		headHitbox.gameObject.SetActive(true);
	}

	private Transform GetHandTrigger(string type, int handId)
	{
		string handName = handId == 1 ? "LeftHand" : "RightHand";
		// Returns a child such as "LeftHand/DamageTrigger".
		return transform.FindChild(handName + "/" + type);
	}

	private Transform GetHandDamageTrigger(int handId)
	{
		string handName = handId == 1 ? "LeftHand" : "RightHand";
		// Update3DPosition copies its target's x and y onto the hand every frame, so the target it
		// returns is what drives the hand.
		return transform.FindChild(handName).GetComponent<Update3DPosition>().target;
	}

	private Transform GetHeadTrigger(string type)
	{
		return transform.FindChild("Head/" + type);
	}

	private void StartMissileAttack()
	{
		// Launch order is random: with three missiles, the slots get delays 0, 0.3 and 0.6 seconds
		// in shuffled order.
		missileDelayIndexs.Shuffle();
		for (int i = 0; i < missileCountPerShot; i++) {
			StartCoroutine(SpawnMissile(0.3f * missileDelayIndexs[i], i));
		}
	}

	IEnumerator SpawnMissile(float delay, int index)
	{
		yield return new WaitForSeconds(delay);
		GameObject obj = Instantiate(missilePref) as GameObject;
		obj.transform.parent = GameManager.instance.bulletsGroup;
		Vector3 pos = transform.position;
		// Fired from the boss's room edge: x 0 in mode -1 and the right edge otherwise.
		if (mode == -1)
			pos.x = 0;
		else
			pos.x = Room.instance.roomData.width * Map.blockSize;
		// If the character is more than 10 above the floor, the column starts 5 below them;
		// otherwise it starts at y 4.5. Each missile goes missileMarginY higher, ±0.5.
		if (Character.instance != null && Character.instance.transform.position.y - floorY > 10f) {
			pos.y = Character.instance.transform.position.y - 5f + index * missileMarginY + Random.Range(-0.5f, 0.5f);
		}
		else {
			pos.y = floorY + 1.5f + index * missileMarginY + Random.Range(-0.5f, 0.5f);
		}
		obj.transform.position = pos;
		// Z rotation 90 + 90 × mode: 0° from the left edge, 180° from the right.
		obj.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 90 + 90 * mode));
	}

	private void CheckMissileAttack()
	{
		if (missileAttackTime > 0f) {
			missileAttackTime -= Time.deltaTime;
		}
		else {
			StartMissileAttack();
			missileAttackTime = MissileAttackCooldown;
		}
	}

	protected void TransformCreeps()
	{
		// Converts creeps from the front of the list until it is empty or the Doppelganger cap is
		// reached. With a cap of 3, a count of 1 and 5 creeps, two are converted and three remain.
		while (spawnedCreeps.Count > 0 && currentDoppelgangerCount < tranformCreepCount) {
			GameObject creep = spawnedCreeps[0];
			if (creep != null) {
				creep.GetComponent<EnemyInstance>().SetDie();
				// Doppelgangers are not added to spawnedCreeps; their callback only lowers the
				// count.
				Room.instance.SpawnEnemy("Doppelganger", creep.transform.position, delegate(GameObject doppelgangerObj) {
					currentDoppelgangerCount--;
				});
				currentDoppelgangerCount++;
			}
			spawnedCreeps.RemoveAt(0);
		}
	}

	// Update is called once per frame
	void Update()
	{
		if (died)
			return;
		if (knockBackTime > 0f) {
			knockBackTime -= Time.deltaTime;
			// Flashes every 0.2 seconds from 0.6: red from 0.6 to 0.4, white to 0.2, red to 0,
			// then white.
			Color color = Mathf.FloorToInt(knockBackTime / 0.2f) % 2 == 1 ? Color.white : Color.red;
			SetColor(color);
			if (knockBackTime <= 0f) {
				SetColor(Color.white);
			}
		}

		// Keeps counting during attacks, so a change that came due mid-attack starts as soon as
		// the attack ends.
		changeModeTime -= Time.deltaTime;

		if (attacking) {
			if (attackingType == MotherAttakType.Hand) {
				UpdateAttackingHand();
			}
			else if (attackingType == MotherAttakType.Blow) {
				UpdateAttackingBlow();
			}
			else if (attackingType == MotherAttakType.Brick) {
				UpdateAttackingBrick();
			}
			else if (attackingType == MotherAttakType.ThrowBomb) {
				UpdateAttackingBomb();
			}
			return;
		}

		UpdateChangeMode();
		if (changingMode) {
			return;
		}

		// Each check may start an attack, and the later checks are then skipped this frame, so
		// earlier checks have priority. While an attack or mode change runs, none of these timers
		// advance.
		if (attacking)
			return;
		CheckHandAttack();
		if (attacking)
			return;
		CheckDropBrickAttack();
		if (attacking)
			return;
		CheckBombSpiritAttack();
		if (attacking)
			return;
		CheckSpawnCreeps();

		if (attacking)
			return;
		// Missiles only come from the sides, and the blow only from the centre.
		if (mode != 0) {
			CheckMissileAttack();
		}
		else {
			if (attacking)
				return;
			CheckBlowAttack();
		}
	}

	private void SetMode(int mode)
	{
		this.mode = mode;
		// The threshold is relative to current health, so each mode gets its own random damage
		// allowance.
		nextModeHealth = lifeUnit.health - Random.Range(ChangeModeDamage[0], ChangeModeDamage[1]);
		changeModeTime = Random.Range(ChangeModeCooldown[0], ChangeModeCooldown[1]);
		ApplyModeTransform();
	}

	private Vector3 GetOriginPosition()
	{
		Vector3 originPosition = Vector3.zero;
		// Resting x is W/2 + mode × (W/2 − 8), where W is room width; for W = 60 that is 8, 30 or
		// 52. Side modes sit deeper, at z -20.
		originPosition.x = Room.instance.roomData.width * Map.blockSize / 2f + mode * (Room.instance.roomData.width * Map.blockSize / 2f - changeModeDeltaX);
		originPosition.y = 0.5f;
		if (mode == 0)
			originPosition.z = -10f;
		else
			originPosition.z = -20f;
		return originPosition;
	}

	private void ApplyModeTransform()
	{
		Vector3 originPosition = Vector3.zero;
		// Entry starts 12 units past the room edge for side modes (for W = 60: -12 or 72), or 20
		// below the centre, then tweens to the resting spot.
		originPosition.x = Room.instance.roomData.width * Map.blockSize / 2f + mode * (Room.instance.roomData.width * Map.blockSize / 2f + (changeModeDeltaY - changeModeDeltaX));
		int delta = mode == 0 ? 1 : 0;
		originPosition.y = delta * -changeModeDeltaY;
		transform.position = originPosition;
		Vector3 toPosition = GetOriginPosition();

		TweenPosition tw = GetComponent<TweenPosition>();
		tw.from = originPosition;
		tw.to = toPosition;
		tw.ResetToBeginning();
		tw.PlayForward();

		// Y rotation is 180° in the centre, 270° in mode 1 and 90° in mode -1.
		animator.transform.localRotation = Quaternion.Euler(new Vector3(0f, mode * 90f + 180f, 0f));
		spawnBlickParticle.transform.localPosition = mode == 0 ? new Vector3(0f, 0f, -10) : new Vector3(-2.5f, 0, -10);
	}

	public void OnChangeModeFinish()
	{
		// Because the list holds each mode once, taking the entry after the current one, with
		// wraparound, always gives a different mode, in random order.
		if (moveOut) {
			modesList.Shuffle();
			int index = modesList.IndexOf(mode);
			int nextIndex = NGUIMath.RepeatIndex(index + 1, modesList.Count);
			SetMode(modesList[nextIndex]);
			moveOut = false;
		}
		else {
			changeModeTime = Random.Range(ChangeModeCooldown[0], ChangeModeCooldown[1]);
			changingMode = false;
		}
	}

	private void UpdateChangeMode()
	{
		if (changingMode)
			return;
		// Triggered by the timer running out or by health falling to the threshold, whichever
		// comes first.
		if (changeModeTime < 0f || lifeUnit.health <= nextModeHealth) {
			changingMode = true;
			animator.SetTrigger("changeMode");

			Vector3 fromPosition = transform.localPosition;
			Vector3 toPosition = fromPosition;
			// The centre sinks 20 down; side modes slide 20 outward past their own edge.
			if (mode == 0) {
				toPosition = fromPosition + Vector3.down * changeModeDeltaY;
			}
			else {
				toPosition = fromPosition + Vector3.right * mode * changeModeDeltaY;
			}

			TweenPosition tw = GetComponent<TweenPosition>();
			tw.from = fromPosition;
			tw.to = toPosition;
			tw.ResetToBeginning();
			tw.PlayForward();
			moveOut = true;

			// Creeps are converted as the boss leaves, with the Doppelganger cap applied.
			TransformCreeps();
		}
	}

	void SetColor(Color color)
	{
		foreach (Renderer render in renderers)
			render.material.color = color;
	}

	public void SetKnockBack()
	{
		// The red flash is counted down and animated in Update.
		knockBackTime = 0.6f;
		SetColor(Color.red);
	}

	public void SetDie()
	{
		StartCoroutine(SoundManager.instance.UpdateThemeMusic());
		QuestManager.instance.UpdateSideQuests("SlayTheMother", "boss", 1f);
		QuestManager.instance.UpdateActionHuntingBoss(mainBossName);
		SoundManager.Play3dSound(gameObject, "Sounds/SFX/mother_scream");

		SetColor(Color.white);
		// Stops Update from running any further timers or attacks.
		died = true;
		GameManager.instance.KillAllEnemies();
		animator.SetTrigger("die");
		// Sinks 13 units over 5 seconds on scaled time, then the boss is destroyed and the death
		// talk shown.
		TweenPosition effect = TweenPosition.Begin(gameObject, 5f, transform.localPosition + Vector3.down * 13f);
		effect.ignoreTimeScale = false;
		EventDelegate.Add(effect.onFinished, () =>
		{
			Destroy(gameObject);
            BossBase.ShowDiedTalk(mainBossName);
		});
    }


}
