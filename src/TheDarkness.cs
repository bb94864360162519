/*
 * Runs a boss fight that alternates between a visible phase and a split phase. While visible, a
 * shared acting flag keeps missile volleys, hand grabs and the hide move from overlapping. A
 * once-per-second health tick burns the boss for each lit room light, or heals it when no light is
 * lit. When the hide timer expires, the boss bursts into SPLIT_COUNT parts that fly to shuffled
 * room positions and each spawn an enemy. The boss keeps healing while hidden and reappears once
 * every spawned enemy has reported back. The current level, taken from health on each
 * reappearance, scales missile count and spawn-door numbers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class TheDarkness : BossBase {
	public float DMG_PER_SECOND;
	public float HEAL_PER_SECOND;
	public int SPLIT_COUNT = 3;
	private int partsCount;
	private int splitCount = 0;

	public float[] missileTimer;
	public GameObject missilePref;
	public Transform missileSpawnPos;

	public float[] handAttackTimer;
	public GameObject handPref;

	public float[] transformTimer;

	/// <summary>
	/// Health thresholds for levels 0..2, read by UpdateCurrentLevel: the first entry that health
	/// exceeds gives the level.
	/// </summary>
	private int[] HPs = new int[] { 1800, 1000, 0 };
	private string[] enemyNames = new string[] { "TribalMask", 
												"ElfArcher", 
												"NinjaMini", 
												"SpaceMarine", 
												"Demon",
												"Eagle" };
	private string[] enemySpawnNames = new string[] { "Creeper",
													"Spitter",
													"Crawler",
													"Flyer",
													"Stalker" };
	/// <summary>
	/// Indices into the room's enemyPositions children. The array is shuffled before each split, so
	/// the first SPLIT_COUNT entries pick the parts' destinations.
	/// </summary>
	private int[] enemyPositions = new int[] { 0,1,2,3,4,5,6,7,8,9,10 };


	/// <summary>
	/// Per spawn-door enemy counts, indexed by crLevel.
	/// </summary>
	private Dictionary<string, int[]> enemiesNumber = new Dictionary<string, int[]>();
	//status
	private float transformTime;
	private float missileTime = 4;
	private float handAttackTime = 3;
	private float[] idle2Timer = new float[] { 15, 25 };
	private float idle2Time;
	private bool knockBacking;
	private float knockBackTime = 1;
	private float showTutorialTime = 10;

	private List<TDSplitPart> tdParts = new List<TDSplitPart>();

	private float blinkTime;
	private LifeUnit tdLifeUnit;
	private TheDarknessRoom tdRoom;
	private TheDarknessStatus status;
	private int crLevel;
	public Animator tdAnim;
	/// <summary>
	/// Set by whichever attack or move starts, and cleared when it ends. The other timers wait
	/// while it is set.
	/// </summary>
	private bool acting;
	private bool handFinding;
	/// <summary>
	/// True from the hide move until every split part has exploded. While true, Update only watches
	/// splitCount.
	/// </summary>
	private bool splitting;

	public GameObject diePref;
	public GameObject splitPref;
	public GameObject explore1Pref;
	public GameObject explore2Pref;
	private float updateHealthTime;
	private AudioSource burnSound;
	private AudioSource healSound;
	private SpriteRenderer[] sprites;
	public float damageRate;
	private int battleTalkIndex;

	private bool playTalk;

	// Use this for initialization
	void Start () {
		// Subscribes to every light in the room. The handler currently does nothing.
		tdRoom = Room.instance.GetComponentInChildren<TheDarknessRoom>();
		foreach (TheDarknessLight light in tdRoom.lightGroupTrans.GetComponentsInChildren<TheDarknessLight>()) {
			light.onTurnOn += onTurnLightOn;
		}
		
		tdAnim = transform.FindChild("Animation").GetComponent<Animator>();

		// Each timer array holds a [min, max] range for Random.Range.
		transformTime = Random.Range(transformTimer[0], transformTimer[1]);
		handAttackTime = Random.Range(handAttackTimer[0], handAttackTimer[1]);
		missileTime = Random.Range(missileTimer[0], missileTimer[1]);
		idle2Time = Random.Range(idle2Timer[0], idle2Timer[1]);

		enemiesNumber["Creeper"] = new int[] { 5, 8, 12 };
		enemiesNumber["Spitter"] = new int[] { 2, 2, 3 };
		enemiesNumber["Crawler"] = new int[] { 1, 2, 3 };
		enemiesNumber["Flyer"] = new int[] { 1, 2, 3 };
		enemiesNumber["Stalker"] = new int[] { 1, 1, 2 };

		transform.position = new Vector3(50, 12, 0);
		tdLifeUnit = GetComponent<LifeUnit>();
		SetStatus(TheDarknessStatus.VISIBLE);
		crLevel = 0;
		InitBossHealthBar();

		// Player input stays locked from here until the appear talk finishes in PlayAppearTalk.
		CharController.instance.IncreaseLockControllerCount();
		CharController.instance.ClearInput();
		sprites = GetComponentsInChildren<SpriteRenderer>(true);

		DamageScaler DamageScaler = GetComponent<DamageScaler>();
		damageRate = DamageScaler.damageRate;
	}

	public void PlayAppearTalk() {
		JsonData config = ConfigManager.bossConfig[name];
        CutSceneScreen.instance.PlayTalking(config["meetTalk"], delegate() {
                          
            CharController.instance.DecreaseLockControllerCount();
        });
    }

	void onTurnLightOn(){

	}

	public enum TheDarknessStatus
	{
		INVISIBLE,
		VISIBLE,
	}

	/// <summary>
	/// Entering VISIBLE recomputes the level and spawn counts. INVISIBLE has no entry work.
	/// </summary>
	void SetStatus(TheDarknessStatus status) {
		this.status = status;
		if(status == TheDarknessStatus.VISIBLE) {
			OnTheDarknessVisible();
		} else {
			OnTheDarknessInvisible();
		}
	}

	void OnTheDarknessVisible() {
		UpdateCurrentLevel();
		UpdateSpawnNumber();
	}

	void OnTheDarknessInvisible() {

	}

	void UpdateIdle2Change() {
		idle2Time -= Time.deltaTime;
		if(idle2Time <= 0) {
			tdAnim.SetTrigger("idle2");
			idle2Time = Random.Range(idle2Timer[0], idle2Timer[1]);
		}
	}

	/// <summary>
	/// Example: health 2000 gives level 0, 1500 gives 1, and 500 gives 2. At health 0 no entry
	/// matches, so crLevel keeps its previous value.
	/// </summary>
	void UpdateCurrentLevel() {
		for(int i=0; i<HPs.Length; i++) {
			if(tdLifeUnit.health > HPs[i]) {
				crLevel = i;
				Debug.Log("LEVEL "+crLevel);
				break;
			}
		}
	}

	/// <summary>
	/// Each child of enemySpawns must be named after an entry of enemySpawnNames and carry a
	/// SpawnDoor. Example: at level 2 the Creeper door gets 12.
	/// </summary>
	void UpdateSpawnNumber() {
		for(int i=0; i<enemySpawnNames.Length; i++) {
			SpawnDoor spawnDoor = tdRoom.enemySpawns.FindChild(enemySpawnNames[i]).GetComponent<SpawnDoor>();
			spawnDoor.spawnNumber = enemiesNumber[enemySpawnNames[i]][crLevel];
			spawnDoor.enemyLevel = bossLevel;
		}
	}

	IEnumerator Disappear() {
		tdAnim.SetTrigger("die");
		// Shuffling here gives each split a new enemy order and new destinations.
		enemyNames.Shuffle();
		enemyPositions.Shuffle();

		splitting = true;
		StartCoroutine(SplitParts(SPLIT_COUNT));
		// Safe to set after starting SplitParts, because that coroutine waits 0.75 s before using
		// it.
		partsCount = SPLIT_COUNT;
		yield return new WaitForSeconds(0.75f);
		SpawnSplashExpl(explore1Pref, transform.position, 2f);
		for(int i=0; i<tdRoom.lightGroupTrans.childCount; i++) {
			SpawnSplashExpl(explore2Pref, tdRoom.lightGroupTrans.GetChild(i).position + Vector3.up * 2, 2f);
			// Each light gets an explosion and a bolt that starts at the boss.
			SpawnBolt(tdRoom.lightGroupTrans.GetChild(i).position + Vector3.up * 2, transform);
		}

		// Unlit lights mean the next visible phase begins with the boss healing.
		tdRoom.AllLightsDown();
	}

	void SpawnSplashExpl(GameObject explPref, Vector3 pos ,float lifeTime) {
		GameObject obj = (GameObject)GameObject.Instantiate(explPref);
		obj.transform.parent = GameManager.instance.bulletsGroup;
		obj.transform.position = pos;
		obj.transform.localScale = Vector3.one;
		SoundManager.Play3dSound(obj, SoundManager.instance.EXPLOSION_SOUNDS);
		Destroy(obj, lifeTime);
	}

	void OnHide() {
		SoundManager.Play3dSound(gameObject, "Sounds/SFX/darkness_explode");
		// Claims acting so no attack starts during the hide sequence.
		acting = true;
		StartCoroutine(Disappear());
	}

	void OnAppear() {
		tdAnim.SetTrigger("appear");
		SetStatus(TheDarknessStatus.VISIBLE);
	}

	void UpdateFaceDirection() {
		if(transform.position.x < Character.instance.transform.position.x) { 
			transform.localScale = new Vector3(1, 1, 1);
		} else {
			transform.localScale = new Vector3(-1, 1, 1);
		}
	}

	void UpdateMissileShoter() {
		missileTime -= Time.deltaTime;
		// The timer keeps running below zero until acting is free, then a volley fires and the
		// timer is redrawn.
		if(missileTime <= 0 && !acting) {
			acting = true;
			tdAnim.SetTrigger("missileAttack");
			// Missile count grows with the level: one at level 0, three at level 2.
			StartCoroutine(ShotHomingMagicMissiles(crLevel+1));
			missileTime = Random.Range(missileTimer[0], missileTimer[1]);
		}
	}

	IEnumerator ShotHomingMagicMissiles(int count) {
		yield return new WaitForSeconds(0.5f);

		for(int i=0; i<count; i++) {
			// The offset uses integer division: count 3 gives offsets -1, 0, 1, while count 2
			// gives 0, 1.
			SpawnMissile(missileSpawnPos.position + Vector3.right * (i-(count - 1)/2));
		}

		yield return new WaitForSeconds(1f);
		acting = false;
	}

	void SpawnMissile(Vector3 pos) {
		GameObject obj = (GameObject)GameObject.Instantiate(missilePref);
		obj.transform.parent = GameManager.instance.bulletsGroup;
		// Subtracting pos.z puts the missile at z 0.
		obj.transform.position = pos + Vector3.back * pos.z;
		float d = Character.instance.transform.position.x - transform.position.x;
		Rocket missileBehaviour = obj.GetComponent<Rocket>();
		// Starts the missile at 0 degrees (rightward) when the character is to the right, and at
		// 180 degrees when to the left.
		missileBehaviour.SetStartAngle(90 - 90  * Mathf.Abs(d)/d);
		missileBehaviour.prepareTime = 0.2f;
		missileBehaviour.lockTargetDistance = 3f;
		missileBehaviour.target = Character.instance.transform;
		missileBehaviour.damage *= damageRate;
	}

	void UpdateHandAttack() {
		handAttackTime -= Time.deltaTime;

		if(handAttackTime <= 0) {
			// Once handFinding is true, this branch is re-entered every frame until the character
			// lands. During the 1 s search the boss is acting but not yet finding, so the search
			// is not restarted.
			if (!acting || handFinding ) {
				acting = true;
				if (!handFinding) {
					tdAnim.SetTrigger("handAttack");
					StartCoroutine(StartHandFinding());
				}
				// The hand is only placed when the character is on the ground, so the timer is
				// redrawn only after a hand has actually spawned.
				if(Character.instance.isGrounded && handFinding) {
				//spawn hand
					StartCoroutine(StartHandAttack());
					handAttackTime = Random.Range(handAttackTimer[0], handAttackTimer[1]);
				} 
			}
		}
	}

	IEnumerator StartHandFinding() {
		yield return new WaitForSeconds(1);
		handFinding = true;
	}

	IEnumerator StartHandAttack() {
		GameObject obj = SpawnHand(Character.instance.transform.position);
		// Clearing handFinding stops UpdateHandAttack from spawning another hand while acting
		// stays set.
		handFinding = false;
		yield return new WaitForSeconds(obj.GetComponent<TheDarknessHand>().duration 
			+ obj.GetComponent<TheDarknessHand>().delayTime);
		// acting is released only after the hand's delay and hold time have both elapsed.
		acting = false;
	}

	GameObject SpawnHand(Vector3 pos) {
		GameObject obj = (GameObject)GameObject.Instantiate(handPref);
		obj.transform.position = pos;
		// Parenting to the boss is required: TheDarknessHand looks up TheDarkness on its parent to
		// trigger handRelease.
		obj.transform.parent = transform;
		// Pushes only the visual child 15 units toward the camera, leaving the hand root and its
		// triggers at pos.
		obj.transform.FindChild("Animation").position = pos + Vector3.back * 15f;

		DamageTrigger[] damageTriggers = obj.GetComponentsInChildren<DamageTrigger>(true);
		foreach (DamageTrigger trigger in damageTriggers)
		{
			trigger.damage *= damageRate;
		}

		return obj;
	}

	IEnumerator SplitParts(int count) {
		yield return new WaitForSeconds(0.75f);

		// Each part is offset sideways and its angle fanned by 5 to 10 degrees per slot around a
		// random near-vertical angle.
		float angle = Random.Range(75, 105);
		for(int i=0; i<count; i++) {
			SpawnSplitPart(missileSpawnPos.position + Vector3.right * (i-(count - 1)/2),
				angle - Random.Range(5,10) * (i-(count - 1)/2),
				tdRoom.enemyPositions.GetChild(enemyPositions[i]));
		}
	}

	/// <summary>
	/// Single-argument variant: chases the character, locks at distance 3 and spawns nothing on
	/// finish.
	/// </summary>
	void SpawnSplitPart(Vector3 pos) {
		GameObject obj = (GameObject)GameObject.Instantiate(splitPref);
		obj.transform.parent = transform;
		obj.transform.position = pos + Vector3.back * pos.z;
		float d = Character.instance.transform.position.x - transform.position.x;
		obj.GetComponent<TDSplitPart>().SetStartAngle(Random.Range(75, 105));
		obj.GetComponent<TDSplitPart>().prepareTime = 0.5f;
		obj.GetComponent<TDSplitPart>().lockTargetDistance = 3f;
		obj.GetComponent<TDSplitPart>().target = Character.instance.transform;
	}

	void SpawnSplitPart(Vector3 pos, float angle, Transform target) {
		GameObject obj = (GameObject)GameObject.Instantiate(splitPref);
		obj.transform.parent = transform;
		obj.transform.position = pos + Vector3.back * pos.z;
		float d = Character.instance.transform.position.x - transform.position.x;
		obj.GetComponent<TDSplitPart>().SetStartAngle(angle);
		obj.GetComponent<TDSplitPart>().prepareTime = 1f;
		// A lock distance of 0 makes the part steer all the way in and explode at its destination
		// point.
		obj.GetComponent<TDSplitPart>().lockTargetDistance = 0f;
		obj.GetComponent<TDSplitPart>().target = target;
		// Runs when a part explodes. It spawns the next enemy from the shuffled enemyNames at the
		// destination and counts the explosion in splitCount.
		obj.GetComponent<TDSplitPart>().onFinish = () => {
			GameObject gameObject = Room.instance.SpawnEnemy(enemyNames[splitCount], 
				target.position, 
				delegate(GameObject enemyObj) {
					// The callback given to SpawnEnemy lowers the count the boss waits on before
					// reappearing, and postpones the kill prompt by 10 s.
					partsCount--;
					showTutorialTime = 10;
				});
			EnemyInstance enemy = gameObject.GetComponent<EnemyInstance>();	
			enemy.colorTint = 0;

			JsonData config = ConfigManager.GetEnemyConfig(enemy.name); 
			JsonData levelsConfig = ConfigManager.enemyLevelsConfig[bossLevel];
			// Picks a random level-type name from the boss level's list.
			string level = (string) levelsConfig[Random.Range(0, levelsConfig.Count)];
			enemy.levelTypeName = level;

			enemy.damageScale = damageRate;
			splitCount ++;
		};
	}

	void SpawnBolt(Vector3 targetPos, Transform parrent) {
		GameObject tfBulletPref = Resources.Load<GameObject>("Enemies/Bosses/TheDarkness/BoltBullet");
		GameObject obj = (GameObject)GameObject.Instantiate(tfBulletPref);
		obj.transform.parent = GameManager.instance.bulletsGroup;
		obj.transform.parent = parrent;
		obj.transform.localPosition = Vector3.zero;
		TheFortressBoltBullet bullet = obj.GetComponent<TheFortressBoltBullet>();
		bullet.targetPos = targetPos;
		DamageTrigger triggerDamage = obj.GetComponentInChildren<DamageTrigger>();
		triggerDamage.damage *= GetComponent<DamageScaler>().damageRate;
		triggerDamage.teamId = 1;
	}

	void SetColor(Color color) {
		foreach (SpriteRenderer sprite in sprites)
		{
			sprite.color = color;
		}
	}

	// Update is called once per frame
	void Update () {

		// The appear talk plays once, on the first frame after room generation completes.
		if (!playTalk && RoomGen.generateComplete)
		{
			playTalk = true;
			PlayAppearTalk();
		}

		if(knockBacking) {
			knockBackTime -= Time.deltaTime;
			if(knockBackTime <= 0) {
				knockBacking = false;
			}
		}

		if (blinkTime > 0)
		{
			blinkTime -= Time.deltaTime;
			if (blinkTime <= 0)
			{
				// While knockback lasts, the sprites alternate red and white every 0.1 s. After it
				// ends, one more expiry restores white.
				if (knockBacking) 
				{
					blinkTime = 0.1f;
					if (sprites[0].color == Color.white)
					{
						SetColor(Color.red);
					}
					else
					{
						SetColor(Color.white);
					}				
				}
				else 
				{
					SetColor(Color.white);
				}		
			}
		}

		if(showTutorialTime > 0) {
			showTutorialTime -= Time.deltaTime;
		}

		if (updateHealthTime > 0)
			updateHealthTime -= Time.deltaTime;

		if(!splitting) {
			if(status == TheDarknessStatus.VISIBLE) {
				UpdateMissileShoter();
				UpdateHandAttack();

				// Health changes at most once per second, so DMG_PER_SECOND and HEAL_PER_SECOND
				// are per-tick amounts.
				if (updateHealthTime <= 0)
				{
					if(tdRoom.GetNumberOfFixedLights() > 0)
					{
						// The heal loop started by UpdateHeal is stopped as soon as a light is
						// lit.
						if (healSound != null) {
							healSound.Stop();
							Destroy(healSound.gameObject);
						} 
						if(tdLifeUnit.health > 0 )
							if(tdRoom.GetNumberOfFixedLights() > 0)
						{
							// The burn loop starts only on the switch into taking damage, not on
							// every tick.
							if(!tdAnim.GetBool("takingDmg"))
							{
								tdAnim.SetBool("takingDmg", true);	
								burnSound = SoundManager.Play3dSound(gameObject, "Sounds/SFX/darkness_burn_loop", true, true, 0.2f, true, false, 60f, false);

							}
							// Damage scales with lit lights, e.g. 3 lights at 10 per second deal
							// 30 this tick.
							tdLifeUnit.OnAttacked(DMG_PER_SECOND * (int)this.tdRoom.GetNumberOfFixedLights());
							knockBacking = true;
							knockBackTime = 1;

							if (blinkTime <= 0)
							{
								blinkTime = 0.1f;
							}
							
							GameManager.instance.CreateTextUp(""+DMG_PER_SECOND * this.tdRoom.GetNumberOfFixedLights(), transform.position, Color.white);

							if (tdLifeUnit.health <= 0) {
								StartCoroutine(SoundManager.instance.UpdateThemeMusic("Base"));
								acting = true;
								GameManager.instance.KillAllEnemies();
								StartCoroutine(Die());
							} else if (tdLifeUnit.health < tdLifeUnit.healthMax * (1f - (battleTalkIndex + 1) / 4f)) {
								ShowRamdomBattleTalk(mainBossName);
								battleTalkIndex ++;
							}
						}
					} else {
						UpdateHeal();
					}
					updateHealthTime = 1;
				}

				transformTime -= Time.deltaTime;
				// Hiding waits for any running attack to finish.
				if(transformTime <= 0 && !acting) {
					OnHide();
					transformTime = Random.Range(transformTimer[0], transformTimer[1]);
				}		
			} else {
				
				if (updateHealthTime <= 0) {
					UpdateHeal();
					updateHealthTime = 1;
				}

				
				// With every spawned enemy accounted for, the boss reappears. The large tutorial
				// time keeps the kill prompt from showing.
				if(partsCount <= 0) {
					OnAppear();
					showTutorialTime = 2000;
				} else if(showTutorialTime <= 0) {
					// Otherwise, the remaining count is shown every 20 s, or 10 s after the last
					// report.
					string str = string.Format((string) ConfigManager.DescConfig["boss"]["TheDarknessKillEnemies"], partsCount);
					CutSceneScreen.instance.ShowTutorial(str, GameManager.instance.buckObject.transform, 2);
					showTutorialTime = 20;
				}
			}
		} else {
			// Leaves the split phase only after every part has exploded. splitCount resets so the
			// next split starts at enemyNames[0].
			if(splitCount >= SPLIT_COUNT) {
				splitCount = 0;
				SetStatus(TheDarknessStatus.INVISIBLE);
				acting = false;
				splitting = false;
			} 
		}
	}

	void UpdateHeal() {
		if(tdLifeUnit.health < tdLifeUnit.healthMax) {
			// On the first heal after taking damage, the animation state changes and the burn
			// sound is swapped for the repair loop.
			if(tdAnim.GetBool("takingDmg"))
			{
				tdAnim.SetBool("takingDmg", false);
				healSound = SoundManager.Play3dSound(gameObject, "Sounds/SFX/darkness_repair", true, true, 1f, true, false, 60f, false);

				if (burnSound != null) {
					burnSound.Stop();
					Destroy(burnSound.gameObject);
				} 
			}

			tdLifeUnit.IncreaseHealth(HEAL_PER_SECOND); 
			GameManager.instance.CreateTextUp("+"+HEAL_PER_SECOND, transform.position, Color.green);				
		}
	}

	void SetKnockBack(){

	}

	void SetDie() {

	}

	IEnumerator Die(){
		tdAnim.SetTrigger("die");
		// Enemies are cleared again here, after the clear done by the caller.
		GameManager.instance.KillAllEnemies();
		QuestManager.instance.UpdateSideQuests("SlayTheDarkness", "boss", 1, string.Empty);
		QuestManager.instance.UpdateActionHuntingBoss(mainBossName);
		gameObject.GetComponentInChildren<PlayExplosionRenderer>().enabled = true;
		yield return new WaitForSeconds(2);
		Destroy(gameObject.GetComponentInChildren<PlayExplosionRenderer>());
		yield return new WaitForSeconds(0.5f);
		// Clears the grabbed pose in case the boss dies while a hand holds the character.
		Character.instance.animator.SetBool("fall2", false);

		Destroy(gameObject);

		ShowDiedTalk(mainBossName);
	}

	int getHitCount = 0;
	void OnTriggerEnter2D(Collider2D collider2D)
	{
		
		DamageTrigger damageTrigger = collider2D.GetComponent<DamageTrigger>();
		if (damageTrigger != null && damageTrigger.teamId == 0) {
			getHitCount ++;
			// Every third hit from team 0 triggers a check: if the boss is visible with no light
			// lit, a prompt to turn on the lights is shown.
			if (getHitCount >=3 ) {
				if (status == TheDarknessStatus.VISIBLE && tdRoom.GetNumberOfFixedLights() == 0)
				{
					CutSceneScreen.instance.ShowTutorial(
						(string) ConfigManager.DescConfig["boss"]["TheDarknessTurnLight"], 
						GameManager.instance.buckObject.transform, 
						4
					);
				}
				getHitCount = 0;
			}
		}
	}
}
