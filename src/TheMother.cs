/*
 * Runs a boss that patrols back and forth around one of several spawn points and, each frame in
 * Update, advances separate countdowns for ramming the player, firing an aimed missile, throwing
 * bombs and summoning creeps. Ramming, missiles and bombs start only while the status is WALK and
 * set it to STOP until their coroutine or timer sets WALK again. A timer, or enough damage, sets a
 * flag that starts a teleport: a scale tween shrinks the boss, OnTweenFinish moves it to another
 * spawn point and turns creeps into Doppelgangers, then the reversed tween plays. On death the
 * LifeUnit is destroyed, Update switches to a spiral fly-out, and the boss is then destroyed and a
 * new room is loaded for the next stage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;

public class TheMother : BossBase
{
	/// <summary>
	/// Largest horizontal distance from the current spawn point before UpdateMovement turns the
	/// boss around.
	/// </summary>
	public float WalkDistance = 12.0f;
	public float MoveSpeed = 5.0f;
	public float ChargeSpeed = 10.0f;
	public float ChargeDuration = 1.0f;
	public float ChargeCooldown = 5.0f;
	public float ShootMissileCooldown = 5.0f;
	public float MissileChargingTime = 2.0f;
	public float ShootMissileRange = 15.0f;
	public float MissileDamage = 25.0f;
	public float SpawnCreepCooldown = 5.0f;
	public int CreepCountMax = 5;
	public int tranformCreepCount = 1;
	public float DropBombCooldown = 5.0f;
	public int BombCountPerTime = 3;
	/// <summary>
	/// ChangeSpawnPosition picks among the entries other than the current one, so at least two are
	/// needed for a real move.
	/// </summary>
	public Vector3[] spawnPostions;
	/// <summary>
	/// Two-element [min, max] range in seconds for the timed teleport.
	/// </summary>
	public float[] ChangeSpawnPosTime;
	/// <summary>
	/// Two-element [min, max] range of damage taken before a knockback triggers a teleport.
	/// </summary>
	public float[] ChangeSpawnPosDamage;
	public Vector3 flyOutPosition;
	public Transform missileSpawnPos;
	public GameObject missilePref;
	public string CreepName;
	/// <summary>
	/// Raised in TransformCreeps and lowered by the death callback registered in SpawnEnemy.
	/// </summary>
	public int currentDoppelgangerCount = 0;
	public GameObject spiritBombPref;

	protected LifeUnit lifeUnit;
	public Animator animator;
	private float speed;
	protected int direction = 1;
	private TheMotherStatus status;
	private Vector3 spawnPosition;
	private int currentSpawnPosIndex;
	/// <summary>
	/// Time left in an active charge; chargeTime below is the cooldown before another charge can
	/// begin.
	/// </summary>
	private float chargingTime;
	private float chargeTime;
	private float shootMissileTime;
	/// <summary>
	/// Countdown from the missile trigger to the actual shot; also drives the animator parameter of
	/// the same name.
	/// </summary>
	private float missileChargingTime;
	private float dropBombTime;
	public float spawnCreepTime;
	List<GameObject> spawnedCreeps = new List<GameObject>();
	string[] throwSounds = new string[]{
		"Sounds/SFX/mother_throw_01",
		"Sounds/SFX/mother_throw_02",
		"Sounds/SFX/mother_throw_03"
	};
	string[] chargeSounds = new string[]{
		"Sounds/SFX/mother_bite_01",
		"Sounds/SFX/mother_bite_02"
	};
	private float changeSpawnPosTime;
	/// <summary>
	/// Health level at or below which SetKnockBack sets the teleport flag.
	/// </summary>
	protected float changeSpawnPosHealth;
	private bool changeSpawnPosFlag;
	private enum TheMotherStatus : byte
	{
		STOP,
		WALK,
		CHARGE
	}
	private GameObject particle_Teleport_from;
	private GameObject particle_Teleport_to;
	private TweenScale tweenScale;
	private bool teleporting = false;
	protected Transform target;
	protected bool flyingOut = false;
	protected float flyOutSpeed = 10.0f;
	float flyRadius = 2.0f;
	protected float currentAngle = 180;
	/// <summary>
	/// Angular speed of the fly-out spiral in degrees per second; it grows by 90 every second.
	/// </summary>
	float omg = 90f;
	float flyOutTime = 2.0f;
	/// <summary>
	/// Applied to every cached renderer each fly-out frame, so the boss fades while shrinking.
	/// </summary>
	float alpha = 1.0f;

	private Renderer[] renderers;
	private int transformedCount = 0;
	string[] switchSounds = new string[]{
		"Sounds/SFX/mother_switch_01",
		"Sounds/SFX/mother_switch_02",
		"Sounds/SFX/mother_switch_03"
	};
	private bool playTalk = false;

	public virtual void Start()
	{
		target = Character.instance.transform;
		animator = GetComponentInChildren<Animator>();
		lifeUnit = GetComponentInChildren<LifeUnit>();

		SetDirection(1);
		SetStatus(TheMotherStatus.WALK);
		SetSpawnposIndex(0);
		// Drawing each first timer from half to full cooldown staggers the first bomb, creep and
		// missile attacks.
		dropBombTime = Random.Range(DropBombCooldown / 2.0f, DropBombCooldown);
		spawnCreepTime = Random.Range(SpawnCreepCooldown / 2.0f, SpawnCreepCooldown);
		shootMissileTime = Random.Range(ShootMissileCooldown / 2.0f, ShootMissileCooldown);
		tweenScale = GetComponent<TweenScale>();
		// OnTweenFinish is called at the end of both the forward (shrink) and reverse (grow)
		// plays.
		EventDelegate.Add(tweenScale.onFinished, OnTweenFinish);

		particle_Teleport_from = gameObject.InstantiatePrefab(Prefabs.instance.particle_Enemy_Teleport, true, true);
		particle_Teleport_from.transform.parent = transform;
		particle_Teleport_from.SetSortingOrder(GUIManager.SORTING_ORDER_BULLET);
		particle_Teleport_from.SetActive(false);
		particle_Teleport_to = gameObject.InstantiatePrefab(Prefabs.instance.particle_Enemy_Teleport_to, true, true);
		particle_Teleport_to.transform.parent = transform;
		particle_Teleport_to.SetSortingOrder(GUIManager.SORTING_ORDER_BULLET);
		particle_Teleport_to.SetActive(false);

		renderers = GetComponentsInChildren<Renderer>();
		InitBossHealthBar();
		GameManager.instance.bossHealthBar.SetNextEvent(lifeUnit.healthMax);
		// Only the object named exactly "TheMother" locks player control; the callback in
		// PlayAppearTalk releases it.
		if (this.name == "TheMother")
		{
			CharController.instance.IncreaseLockControllerCount();
			CharController.instance.ClearInput();
		}
	}

	public void PlayAppearTalk(){
		//show boss model
		this.gameObject.SetActive(true);
		// The model first faces 180 degrees, then turns toward the current direction over 0.3
		// seconds.
		animator.transform.localRotation = Quaternion.Euler(new Vector3(0,180,0));
		float yAngle = 90 * direction;
		Quaternion targetRotation = Quaternion.Euler(0,yAngle,0);
		TweenRotation.Begin(animator.gameObject, 0.3f, targetRotation);

		JsonData bossConfig = ConfigManager.bossConfig[name];
		CutSceneScreen.instance.PlayTalking(bossConfig["meetTalk"],()=>{
			CharController.instance.DecreaseLockControllerCount();
		});
	}

	void SetSpawnposIndex(int index)
	{
		currentSpawnPosIndex = index;
		spawnPosition = spawnPostions[index];
		transform.position = spawnPosition;
		// Example: health 500 with a damage range of [80, 120] drawing 97.4 floors to 97, so the
		// threshold becomes 403.
		changeSpawnPosTime = Random.Range(ChangeSpawnPosTime[0], ChangeSpawnPosTime[1]);
		changeSpawnPosHealth = lifeUnit.health - Mathf.Floor(Random.Range(ChangeSpawnPosDamage[0], ChangeSpawnPosDamage[1]));
	}

	void ChangeSpawnPosition()
	{
		// Splits [0, 1) into equal slices, one for each spawn point other than the current one.
		// Example: three points with current index 1 gives a step of 0.5, so ran 0.3 picks index 0
		// and ran 0.7 picks index 2. If no slice is hit, position stays 0.
		float ran = Random.value;
		float value = 0;
		int position = 0;
		for (int i = 0; i < spawnPostions.Length; i++)
		{
			if (i == currentSpawnPosIndex)
				continue;
			value += 1.0f / ((spawnPostions.Length - 1) * 1.0f);
			if (ran < value)
			{
				position = i;
				break;
			}
		}

		SetSpawnposIndex(position);
		changeSpawnPosFlag = false;

		// Runs right after the move, so the Doppelgangers appear while the boss reappears
		// elsewhere.
		TransformCreeps();
	}

	protected void TransformCreeps()
	{
		// Takes the first listed creep, kills it and spawns a Doppelganger at its position. The
		// loop advances only when spawnedCreeps shrinks or the count reaches tranformCreepCount;
		// entries leave the list through the callback given to Room.instance.SpawnEnemy.
		while (spawnedCreeps.Count > 0 && currentDoppelgangerCount < tranformCreepCount)
		{
			GameObject creepObj = spawnedCreeps[0];
			if (creepObj != null)
			{
				creepObj.GetComponent<EnemyInstance>().SetDie();
				SpawnEnemy("Doppelganger", creepObj.transform.position);
				currentDoppelgangerCount++;
			}
		}
	}

	void OnTweenFinish()
	{
		// The end of the forward play means the boss is fully shrunk: move it, play the arrival
		// particles and grow it back.
		if (tweenScale.direction == AnimationOrTween.Direction.Forward)
		{
			ChangeSpawnPosition();
			tweenScale.PlayReverse();
			particle_Teleport_to.SetActive(true);
			particle_Teleport_to.GetComponent<ParticleSystem>().Play(true);
			particle_Teleport_from.SetActive(false);
		}
		
		if (tweenScale.direction == AnimationOrTween.Direction.Reverse)
		{
			teleporting = false;
		}
	}

	void SetStatus(TheMotherStatus status)
	{
		this.status = status;
		switch (status)
		{
			case TheMotherStatus.STOP:
				speed = 0;
				break;
			case TheMotherStatus.WALK:
				speed = MoveSpeed;
				break;
			case TheMotherStatus.CHARGE:
				speed = ChargeSpeed;
				break;
			default:
				break;
		}
	}

	void StartTeleport()
	{
		SoundManager.Play3dSound(gameObject, switchSounds, true, true, 1, false, true, 60, false);
		tweenScale.PlayForward();
		teleporting = true;

		particle_Teleport_from.SetActive(true);
		ParticleSystem particleSystem = particle_Teleport_from.GetComponent<ParticleSystem>();
		particleSystem.Play(true);
		particle_Teleport_to.SetActive(false);
	}

	/// <summary>
	/// Order matters: the intro talk check comes first, a missing lifeUnit means the boss is dead,
	/// and while teleporting every timer and attack is frozen.
	/// </summary>
	public virtual void Update()
	{
		// Runs once, only after room generation finishes, and only for the object named exactly
		// "TheMother"; the talk's end releases the lock taken in Start.
		if (playTalk == false && RoomGen.generateComplete == true && name == "TheMother")
		{
			playTalk = true;
			PlayAppearTalk();
		}
		if (lifeUnit == null)
		{
			if (flyingOut)
			{
				UpdateFlyOut();
			}
			return;
		}
		if (teleporting)
			return;
		// The flag stays set until ChangeSpawnPosition clears it, so a teleport waits until any
		// attack has returned the status to WALK.
		if (changeSpawnPosFlag && status == TheMotherStatus.WALK)
		{
			StartTeleport();
		}
		changeSpawnPosTime -= Time.deltaTime;
		if (changeSpawnPosTime < 0)
		{
			changeSpawnPosFlag = true;
		}
		UpdateMovement();
		UpdateCharger();
		UpdateMissileShooter();
		UpdateBombDroper();
		UpdateCreepSpawner();
	}

	protected void UpdateCreepSpawner()
	{
		// When the model is hidden the spawn is retried after 2 to 3 seconds. Otherwise the
		// cooldown restarts even if CreepCountMax blocked the spawn.
		if (spawnCreepTime >= 0)
		{
			spawnCreepTime -= Time.deltaTime;
			if (spawnCreepTime <= 0)
			{
				if (animator.gameObject.activeSelf)
				{
					if (spawnedCreeps.Count < CreepCountMax)
						StartCoroutine(StartSpawnCreep());
					spawnCreepTime = SpawnCreepCooldown;
				}
				else
				{
					spawnCreepTime = Random.Range(2.0f, 3.0f);
				}
			}
		}
	}

	IEnumerator StartSpawnCreep()
	{
		// Stands still for one second before the creep appears.
		SetStatus(TheMotherStatus.STOP);
		yield return new WaitForSeconds(1);

		// Example: a boss at x 10 facing right with a draw of 6 puts the creep at x 16, up to 5
		// units above or below. The height is then clamped into the room, between 0 and its height
		// in world units minus 1.
		Vector3 pos = transform.position + Vector3.right * direction * Random.Range(2.0f, 10.0f) + Vector3.up * Random.Range(-5.0f, 5.0f);
		if (pos.y < 0)
			pos.y = 0;
		pos.y = Mathf.Min(pos.y, Room.instance.roomData.height * Map.blockSize - 1);

		// Casts 1 unit upward against the default layer and the "Flatform" layer. On a hit, the
		// creep is lifted onto the top edge of that box collider.
		RaycastHit2D hit = Physics2D.Raycast(pos, Vector3.up, 1, 1 | (1 << LayerMask.NameToLayer("Flatform")));
		if (hit.collider != null)
		{
			var col = (BoxCollider2D)hit.collider;
			float topY = col.transform.position.y + col.offset.y + col.size.y / 2.0f;
			pos.y = topY;
		}

		SoundManager.Play3dSound(gameObject, "Sounds/SFX/mother_doll_summon", true, true, 1, false, true, 60, false);

		GameObject enemyObj = SpawnEnemy(CreepName, pos);
		spawnedCreeps.Add(enemyObj);

		yield return new WaitForSeconds(0.7f);
		SetStatus(TheMotherStatus.WALK);
	}

	public virtual GameObject SpawnEnemy(string enemyName, Vector3 position)
	{
		if (enemyName == "VoodooDoll")
		{
			SoundManager.Play3dSound(gameObject, "Sounds/SFX/mother_doll_summon", true, true, 1, false, true, 60, false);
		}
		// The callback lowers the Doppelganger count and removes the creep from spawnedCreeps.
		// Naming g after enemyName below is what makes the "Doppelganger" name check match.
		GameObject g = Room.instance.SpawnEnemy(enemyName, position, (creepObj) => {
			// when creep are killed, remove from list to prevent from transform when this mother die
			if (creepObj.name == "Doppelganger")
			{
				currentDoppelgangerCount--;
			}
			spawnedCreeps.Remove(creepObj);
		});
		g.transform.parent = Room.instance.enemiesGroup;
		g.transform.position = position;
		g.name = enemyName;
		var eMove = g.GetComponent<EnemyMovement>();
		if (eMove != null)
		{
			eMove.isSpawner = true;
			// Spawned walkers start in a random direction.
			if (Random.Range(0,2) == 0)
				eMove.direction = -1;
			else
				eMove.direction = 1;
		}

		return g;
	}

	protected void UpdateBombDroper()
	{
		if (dropBombTime > 0)
		{
			dropBombTime -= Time.deltaTime;
		}
		// Only starts from WALK; StartDropBombs sets STOP at once, so it won't start again the
		// next frame.
		if (status == TheMotherStatus.WALK && dropBombTime <= 0)
		{
			StartCoroutine(StartDropBombs());
			dropBombTime = DropBombCooldown;
		}
	}

	IEnumerator StartDropBombs()
	{
		SetStatus(TheMotherStatus.STOP);
		animator.SetTrigger("dropBomb");

		// Waits for the animator to reach the throw state, then half a second more, before the
		// bombs appear.
		while(!animator.GetCurrentAnimatorStateInfo(0).IsName("TM1_get_voodoo_doll"))
			yield return null;
		yield return new WaitForSeconds(0.5f);

		SoundManager.Play3dSound(gameObject, throwSounds, true, true, 1, false, true, 60, false);
		dropBombTime = DropBombCooldown;

		float roomWidth = Room.instance.roomData.width * Map.blockSize;
		float roomHeight = Room.instance.roomData.height * Map.blockSize;

		// The boss may have died during the waits; no bombs are thrown after death.
		if (lifeUnit == null)
			yield break;

		for(int i = 0; i < BombCountPerTime; i ++)
		{
			Vector3 pos = missileSpawnPos.position;
			InitSpiritBomb(pos, i);
		}

		yield return new WaitForSeconds(0.5f);
		SetStatus(TheMotherStatus.WALK);
	}

	void InitSpiritBomb(Vector3 pos, int index)
	{
		GameObject bombObj = GameObject.Instantiate(spiritBombPref) as GameObject;
		bombObj.transform.parent = GameManager.instance.bulletsGroup;
		bombObj.transform.position = pos;
		// Each bomb gets more horizontal speed than the one before. Example: index 0 moves at 7
		// units/s and index 2 with a draw of 6 at 19, so the bombs fan out in the facing
		// direction, all thrown upward at 16 to 22.
		bombObj.GetComponent<Rigidbody2D>().velocity = new Vector2(direction * (7 + index * Random.Range(5.0f,7.0f)), Random.Range(16.0f,22.0f));
	}

	protected void UpdateMissileShooter()
	{
		if (shootMissileTime > 0)
		{
			shootMissileTime -= Time.deltaTime;
		}
		if (missileChargingTime > 0)
		{
			missileChargingTime -= Time.deltaTime;
			// The missile fires on the frame the charge countdown crosses zero.
			if (missileChargingTime <= 0)
			{
				StartCoroutine(SpawnMissile());
			}
			animator.SetFloat("missileChargingTime", missileChargingTime);
		}
		if (status == TheMotherStatus.WALK && shootMissileTime <= 0)
		{
			if (IsTargetOnMissileRange())
				StartShootMissile();
		}
	}

	bool IsTargetOnMissileRange()
	{
		// Requires the target within ShootMissileRange, the aim angle within 30 degrees after
		// angles above 90 are folded to 180 minus the angle, and a horizontal gap of at least 5
		// units.
		float distance = Vector3.Distance(transform.position, target.transform.position);
		if (distance > ShootMissileRange)
			return false;
		float angle = GetAngleToTarget(target.position + Vector3.up);
		if (angle > 90)
			angle = 180 - angle;
		if (Mathf.Abs(angle) <= 30)
		{
			float dx = target.position.x - transform.position.x;
			if (Mathf.Abs(dx) >= 5)
				return true;
		}
		return false;
	}

	IEnumerator SpawnMissile()
	{
		float angle = GetAngleToTarget(target.position + Vector3.up);
		// Integer overload, so the jitter is a whole number of degrees from -3 to 2.
		angle += Random.Range(-3, 3);

		// The aim angle is fixed before this wait for the looping shoot state, so the shot goes
		// where the target was.
		while(!animator.GetCurrentAnimatorStateInfo(0).IsName("TM1_shoot_magic_missile_loop"))
			yield return null;

		if (lifeUnit == null)
			yield break;

		InitBullet(missileSpawnPos.position, angle);

		yield return new WaitForSeconds(0.2f);
		EndShootMissile();
	}

	protected Bullet InitBullet(Vector3 pos, float angle)
	{
		// Moves the spawn 3 units along negative z so the missile is placed in front of the boss.
		pos += Vector3.back * 3;
		GameObject missileObj = GameObject.Instantiate(missilePref) as GameObject;
		missileObj.transform.parent = GameManager.instance.bulletsGroup;
		Bullet missile = missileObj.GetComponent<Bullet>();
		missile.transform.position = pos;
		missile.teamId = lifeUnit.teamId;
		missile.parent = GameManager.instance.bulletsGroup;
		if (missile.speed == 0)
			missile.speed = 10;
		missile.damage = MissileDamage;
		// Positive angles aim downward and dx follows the facing. Example: angle 30 facing left
		// gives dx -0.87 and dy -0.5, down-left, with a sprite rotation of 30 + 180 = 210 degrees.
		float dy = -Mathf.Sin(angle * Mathf.Deg2Rad);
		float dx = Mathf.Cos(angle * Mathf.Deg2Rad) * direction;
		Vector3 rot = missile.transform.localRotation.eulerAngles;
		rot.z = -angle * direction;
		if (direction < 0)
			rot.z += 180;
		missile.transform.localRotation = Quaternion.Euler(rot);
		Vector3 velocity = new Vector3(dx, dy, 0).normalized * missile.speed;
		missile.SetVelocity(velocity);

		return missile;
	}

	protected float GetAngleToTarget(Vector3 targetPos)
	{
		Vector3 dPos = targetPos - missileSpawnPos.position;
		dPos.z = 0;
		// Vector3.Angle is unsigned (0 to 180). The cross-product test makes targets above the
		// facing line negative and targets below it positive, for either direction, which matches
		// the sign used in InitBullet.
		float angle = Vector3.Angle(GetCurrentDirection(), dPos);
		if (Vector3.Cross(GetCurrentDirection(), dPos).z * direction > 0)
		{
			angle = - angle;
		}
		return angle;
	}

	Vector3 GetCurrentDirection()
	{
		if (direction == 1)
			return Vector3.right;
		else
			return Vector3.left;
	}

	void StartShootMissile()
	{
		LookAtTarget();

		// The cooldown restarts as soon as the shot begins, not when it ends.
		shootMissileTime = ShootMissileCooldown;

		SetStatus(TheMotherStatus.STOP);
		animator.SetTrigger("shootMissile");
		missileChargingTime = MissileChargingTime;

		float yAngle = 90 * direction;
		float xAngle = GetAngleToTarget(target.transform.position + Vector3.up);
		Quaternion targetRotation = Quaternion.Euler(xAngle, yAngle, 0);
		float originXangle = animator.transform.localRotation.eulerAngles.x;
		// Tilts the model toward the aim at 540 degrees per second.
		float rotateDuration = Mathf.Abs(originXangle - xAngle) / 540.0f;
		TweenRotation.Begin(animator.gameObject, rotateDuration, targetRotation);
	}

	void EndShootMissile()
	{
		SetStatus(TheMotherStatus.WALK);
		// Sets the facing again so the model's aiming tilt tweens back to level.
		SetDirection(direction);
	}

	protected void UpdateCharger()
	{
		if (chargeTime > 0)
		{
			chargeTime -= Time.deltaTime;
		}
		if (chargingTime > 0)
		{
			chargingTime -= Time.deltaTime;
			if (chargingTime <= 0)
			{
				EndCharging();
			}
			animator.SetFloat("chargingTime", chargingTime);
		}
		if (status == TheMotherStatus.WALK && chargeTime <= 0)
		{
			float dy = target.transform.position.y - transform.position.y;
			float dx = target.transform.position.x - transform.position.x;
			// Rams only when the target is within 2 units vertically and 5 horizontally. Setting
			// status right away keeps the other updaters from starting an attack this frame.
			if (Mathf.Abs(dy) <= 2 && Mathf.Abs(dx) <= 5)
			{
				status = TheMotherStatus.STOP;
				LookAtTarget();
				StartCoroutine(StartCharging());
			}
		}
	}

	void LookAtTarget()
	{
		float dx = target.transform.position.x - transform.position.x;
		if (dx * direction < 0)
		{
			SetDirection(-direction);
		}
	}

	public IEnumerator StartCharging()
	{
		SetStatus(TheMotherStatus.STOP);
		animator.SetTrigger("attack");
		// A one-second windup. The cooldown below starts only once the charge itself begins.
		yield return new WaitForSeconds(1);

		SoundManager.Play3dSound(gameObject, chargeSounds, true, true, 1, false, true, 60, false);

		SetStatus(TheMotherStatus.CHARGE);
		chargingTime = ChargeDuration;
		chargeTime = ChargeCooldown;
		animator.SetFloat("chargingTime", chargingTime);
	}

	public void EndCharging()
	{
		SetStatus(TheMotherStatus.WALK);
		chargingTime = 0;
		animator.SetFloat("chargingTime", chargingTime);
	}

	protected void UpdateMovement()
	{
		// Example: with the spawn at x 0 and WalkDistance 12, the boss turns at x 12 when moving
		// right and at x -12 when moving left. A charge that reaches the limit ends there.
		transform.position += Vector3.right * direction * speed * Time.deltaTime;
		float dx = transform.position.x - spawnPosition.x;
		if (dx * direction >= WalkDistance)
		{
			SetDirection(-direction);
			if (chargingTime > 0)
			{
				EndCharging();
			}
		}
	}

	protected void SetDirection(int direction)
	{
		this.direction = direction;
		float yAngle = 90 * this.direction;
		Quaternion targetRotation = Quaternion.Euler(0,yAngle,0);
		float originYangle = animator.transform.localRotation.eulerAngles.y;
		// Example: turning from facing right (y 90) to left (-90) takes 180 / 540 = 0.33 seconds.
		float rotateDuration = Mathf.Abs(originYangle - yAngle) / 540.0f;
		TweenRotation.Begin(animator.gameObject, rotateDuration, targetRotation);
	}

	public override void SetKnockBack()
	{
		base.SetKnockBack();
		animator.SetTrigger("hit");
		// Damage-based teleport trigger; it is still carried out only in WALK.
		if (lifeUnit.health <= changeSpawnPosHealth)
		{
			changeSpawnPosFlag = true;
		}
	}

	public override void SetDie()
	{
		// Destroying the LifeUnit makes Update skip all attacks and makes the pending coroutines
		// stop at their lifeUnit checks.
		Destroy(lifeUnit);
		animator.SetTrigger("die");
		StartCoroutine(FlyOutTheWindow());
	}

	IEnumerator FlyOutTheWindow()
	{
		HitBox hitbox = GetComponentInChildren<HitBox>();
		if (hitbox != null)
		{
			hitbox.GetComponent<Collider2D>().enabled = false;
		}
		yield return new WaitForSeconds(1);
		ShowRamdomBattleTalk(mainBossName);
		yield return new WaitForSeconds(1);

		SoundManager.Play3dSound(gameObject, "Sounds/SFX/mother_scream", true, true, 1, false, true, 60, false);

		// A gravity-free body starts the fly-out; Update runs UpdateFlyOut from then on.
		gameObject.AddComponent<Rigidbody2D>().gravityScale = 0;
		flyingOut = true;
		GetComponent<Rigidbody2D>().velocity = new Vector2(flyOutSpeed, 0);
		currentAngle = direction == 1?0:180;
	}
	protected virtual void UpdateFlyOut()
	{
		flyOutTime -= Time.deltaTime;
		float angle = Vector3.Angle(GetComponent<Rigidbody2D>().velocity, flyOutPosition - transform.position);
		// Keeps spiraling while the two-second timer runs or while moving away from
		// flyOutPosition, but never past three seconds after the timer ends. Speed is radius times
		// angular speed in radians. Example: after one second, radius 4 and 180 degrees per second
		// give about 12.6 units/s.
		if((flyOutTime > 0 || Mathf.Abs(angle) > 90) && flyOutTime > -3){
			GetComponent<Rigidbody2D>().velocity = new Vector2(Mathf.Cos(currentAngle * Mathf.Deg2Rad),Mathf.Sin(currentAngle * Mathf.Deg2Rad)) * flyOutSpeed;
			currentAngle += omg * Time.deltaTime;
			flyRadius += 2.0f * Time.deltaTime;
			omg += 90 * Time.deltaTime;
			flyOutSpeed = flyRadius * omg * Mathf.Deg2Rad;
		}else{
			GetComponent<Rigidbody2D>().velocity = Vector2.zero;
			// Eases toward flyOutPosition. Within 2 units it shrinks by 0.4 and fades by 0.25 each
			// second while drifting up, and below scale 0.01 the boss is destroyed and the next
			// stage loads.
			transform.position = Vector3.Lerp(transform.position, flyOutPosition, flyOutSpeed / 3.0f * Time.deltaTime);
			float distance = Vector3.Distance(transform.position, flyOutPosition);
			if (distance <= 2)
			{
				Vector3 scale = transform.localScale;
				scale -= Vector3.one * 0.4f * Time.deltaTime;
				if (scale.x < 0.01f)
				{
					scale = Vector3.one * 0.01f;
					Destroy(gameObject);
					ChangeToNextStage("TheMother2");
				}
				transform.localScale = scale;
				alpha -= Time.deltaTime / 4.0f;
				transform.position += Vector3.up * 0.5f * Time.deltaTime;
			}
		}
		foreach(var renderer in renderers) {
			renderer.material.color = new Color (1, 1, 1, alpha);
		}

		float targetRotation = Mathf.Atan2(GetComponent<Rigidbody2D>().velocity.y, GetComponent<Rigidbody2D>().velocity.x) * Mathf.Rad2Deg;
		if (direction == -1)
			targetRotation += 180;
	}

	protected virtual void ChangeToNextStage(string nextBossName)
	{
		JsonData mapConfig = ConfigManager.GetMapNewConfig()["boss"];
		JsonData bossConfig = ConfigManager.GetBossRoomConfig(nextBossName);
		
		RoomData lastRoomData = Room.instance.roomData;
		// Builds the next boss room at the same map position, taking its size from the boss config
		// "size" pair and its escape data from the current room.
		RoomData nextRoomData = new RoomData(nextBossName + "Room");
		nextRoomData.isStatic = true;
		nextRoomData.posX = lastRoomData.posX;
		nextRoomData.posY = lastRoomData.posY;
		nextRoomData.width = ((JsonData)bossConfig["size"][0]).ToInt();
		nextRoomData.height = ((JsonData)bossConfig["size"][1]).ToInt();
		nextRoomData.escapePos = lastRoomData.escapePos;
		nextRoomData.escapeRoom = lastRoomData.escapeRoom;
		
		// Clears every remaining projectile before the new room loads.
		for (int i = 0; i < GameManager.instance.bulletsGroup.childCount; i ++)
		{
			Destroy(GameManager.instance.bulletsGroup.GetChild(i).gameObject);
		}

		Map.instance.SetStartRoom(nextRoomData);
		Map.instance.LoadNextRoom();
	}
}
