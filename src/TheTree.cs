/*
 * Runs a tree boss whose face switches between two states. While OPEN, the face sits at one of
 * five positions, turns toward the player and, on randomized timers, blows the player back or
 * fires homing missiles. When its transform timer runs out, or once 500 HP are lost, it spawns
 * spores and plays a reverse scale tween whose end switches it to CLOSE. While CLOSE, the face is
 * hidden, seeds fall, and once no child of sporesGroup is active the face reappears at a new
 * position. The phase in crLevel, chosen from HP thresholds whenever the face is placed, scales
 * missile cooldowns, active spawners and spore count, and the attacking flag keeps blows and
 * missiles from overlapping.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using XInputDotNetPure;

/// <summary>
/// OPEN shows the face and hides spawnsGroup; CLOSE hides the face and shows spawnsGroup.
/// </summary>
public enum TheTreeStatus
{
	OPEN,
	CLOSE
}

public class TheTree : BossBase
{
	/// <summary>
	/// Phase 0 to 2, set in SetFacePosition from HPs. It indexes missileCooldowns, limits the
	/// active spawners and gives the spore count crLevel+1.
	/// </summary>
	[HideInInspector]
	int crLevel = 0;

	public Transform facePositions;
	public Transform sporePositions;
	public Transform spawnPositions;
	public Transform seedPositions;
	public Transform sporesGroup;
	public Transform spawnsGroup;
	public GameObject face;
	public GameObject sporePref;
	public LifeUnit treeLifeUnit;
	/// <summary>
	/// Health snapshot taken when the face is placed or hides; Update hides the face once 500 HP
	/// have been lost since this value.
	/// </summary>
	float startHP;

	TheTreeStatus status;
	public int randomNextIndex;
	/// <summary>
	/// Starts at -1, so the first random pick can be any of the five positions.
	/// </summary>
	int crFacePos = -1;
	static    int[]    INDEXS    =    new    int[]    {    0,    1,    2,    3,    4    };

	/// <summary>
	//missile
	/// </summary>
	public float[] missileTimer;
	float shotMissileTimer = 4f;
	public GameObject missilePref;
	public Transform[] missileSpawnPos;


	/// <summary>
	//Blow
	/// </summary>
	public float[] blowTimer;
	float blowTime = 4;
	public GameObject blowLeft;
	public GameObject blowRight;

	/// <summary>
	//flower
	/// </summary>
	public float[] flowerTimer;
	float flowerTime = 3;
	public GameObject flowerPref;

	/// <summary>
	//drop seed
	/// </summary>
	public float[] dropSeedsTimer;
	float dropSeedsTime = 5f;
	float seedDeltaTime = 0.2f;
	public GameObject seedPref;
	static    int[]    SPOREINDEXS    =    new    int[]    {    0,    1,    2,    3,    4,    5,    6,    7,    8,    9    };
	static    int[]    SPAWNINDEXS    =    new    int[]    {    0,    1,    2,    3,    4,    5,    6,    7,    8,    9    };
	static    int[]    SEEDINDEXS    =    new    int[]    {    0,    1,    2,    3,    4,    5,    6,    7,    8,    9,    10,    11,    12,    13,    14,    15,    16,    17,    18,    19    };
	/// <summary>
	/// Phase thresholds, highest first: health above 2000 is phase 0, above 1000 is phase 1, and
	/// above 0 is phase 2. SetKnockBack also uses them as battle talk points.
	/// </summary>
	static    int[]    HPs    =    new    int[]    {    2000,    1000,    0    };

	/// <summary>
	//Transforming
	/// </summary>
	TweenScale tweenScale;
	float transformTime = 2f;
	GameObject particle_Fade_in;
	GameObject particle_Fade_out;
	bool transforming;
	public float[] transformTimer;

	/// <summary>
	/// Idle2
	/// </summary>
	float[] idle2Timer = new float[]{ 5f, 10f };
	float idle2Time;
	Animator faceAnim;

	string[]	laughPaths	=	new	string[]
	{
		"Sounds/SFX/tree_laugh_1",	
		"Sounds/SFX/tree_laugh_2"
	};

	/// <summary>
	/// attacking
	/// </summary>
	bool attacking;
	public float damageRate;
	bool playTalk = false;
	public bool flowerHoldingCharacter;

	static    float[]    missileCooldowns    =    new    float[]    {    1f,    0.8f,    0.6f    };
	static	string[]	enemyNames	=	new	string[]	{	"Bug" ,	"WindUpFrog" ,	"Wisp"	};
	
	int	battleTalkIndex	=	0;
	
	void	Start()
	{
		// Each timer array holds a minimum and a maximum, and every countdown starts at a random
		// value in that range.
		shotMissileTimer = UnityEngine.Random.Range(missileTimer[0], missileTimer[1]);
		blowTime = UnityEngine.Random.Range(blowTimer[0], blowTimer[1]);
		flowerTime = UnityEngine.Random.Range(flowerTimer[0], flowerTimer[1]);
		dropSeedsTime = UnityEngine.Random.Range(dropSeedsTimer[0], dropSeedsTimer[1]);
		transformTime = UnityEngine.Random.Range(transformTimer[0], transformTimer[1]);
		idle2Time = UnityEngine.Random.Range(idle2Timer[0], idle2Timer[1]);

		faceAnim = face.transform.FindChild("Animation").GetComponent<Animator>();
		tweenScale = face.GetComponent<TweenScale>();
		EventDelegate.Add(tweenScale.onFinished, OnTweenFinish);

		particle_Fade_in = ExtensionMethods.InstantiatePrefab(this.gameObject, Prefabs.instance.particle_Enemy_Teleport, true, true);
		particle_Fade_in.transform.parent = this.transform;
		particle_Fade_in.SetSortingOrder(GUIManager.SORTING_ORDER_BULLET);//GUIManager.SORTING_ORDER_BULLET
		particle_Fade_in.SetActive(false);

		particle_Fade_out = ExtensionMethods.InstantiatePrefab(this.gameObject, Prefabs.instance.particle_Enemy_Teleport_to, true, true);
		particle_Fade_out.transform.parent = this.transform;
		particle_Fade_out.SetSortingOrder(GUIManager.SORTING_ORDER_BULLET);//GUIManager.SORTING_ORDER_BULLET
		particle_Fade_out.SetActive(false);

		SetFaceNextRandomPosition();
		SetStatus(TheTreeStatus.OPEN);
		randomNextIndex = GetRandomFacePositionIndex();

		InitBossHealthBar();

		//Disable Control
		CharController.instance.IncreaseLockControllerCount();
		CharController.instance.ClearInput();
		DamageScaler damageScaler = GetComponent<DamageScaler>();
		damageRate = damageScaler.damageRate;
		
		EnemySpawner[] spawners = GetComponentsInChildren<EnemySpawner>();
		foreach( EnemySpawner spawner in spawners )
		{
			spawner.enemyLevel = bossLevel;
		}
		
	}

	public void PlayAppearTalk()
	{
		JsonData	bossData	=	ConfigManager.bossConfig[ gameObject.name ];
		CutSceneScreen.instance.PlayTalking( bossData[ "meetTalk" ] , delegate {
			CharController.instance.DecreaseLockControllerCount();
			CameraController.instance.lockTargetCam = false;
		});
	}

	public void OnTweenFinish()
	{
		// A finished reverse tween means the face has shrunk away, so the boss closes and picks
		// where it will reappear. A finished forward tween turns the face collider back on.
		if(tweenScale.direction == AnimationOrTween.Direction.Reverse)
		{
			SetStatus(TheTreeStatus.CLOSE);
			randomNextIndex = GetRandomFacePositionIndex();
			transforming = false;
		}
		if(tweenScale.direction == AnimationOrTween.Direction.Forward)
		{
			transforming = false;
			face.GetComponent<Collider2D>().enabled = true;
		}
	}

	public void OnHide()
	{
		// Spawns crLevel+1 spores, one every 0.6 seconds; the face returns only after none is
		// active.
		StartCoroutine(SpawnSpores(crLevel+1));
		particle_Fade_in.SetActive(true);
		ParticleSystem	ps	=	particle_Fade_out.GetComponent<ParticleSystem>();
		ps.Play(true);
		tweenScale.PlayReverse();
	}

	public void Appear()
	{
		ArrowIndicatorController.instance.AddArrowIndicatorByTarget(face.transform, "creep", 100f, true);
		SoundManager.Play3dSound(face.gameObject, laughPaths, true, true, 1000f, false, true, 1000f, false);
		//apply FX/Sound when Appear 
		SetFacePosition(randomNextIndex);
		SetStatus(TheTreeStatus.OPEN);
		tweenScale.duration = 0.3f;
		tweenScale.enabled = true;
		tweenScale.PlayForward();
		transforming = true;
		face.GetComponent<Collider2D>().enabled = true;

		particle_Fade_out.SetActive(true);
		ParticleSystem	ps	=	particle_Fade_out.GetComponent<ParticleSystem>();
		ps.Play(true);
	}

	void UpdateIdle2Change()
	{
		idle2Time -= Time.deltaTime;
		// While attacking, the timer stays at or below zero, so idle2 fires on the first free
		// frame.
		if(idle2Time <= 0 && !attacking)
		{
			faceAnim.SetTrigger("idle2");
			idle2Time = UnityEngine.Random.Range(idle2Timer[0], idle2Timer[1]);
		}
	}

	void UpdateFaceDirection()
	{
		if(face.transform.position.x < Character.instance.transform.position.x)
		{
			face.transform.localScale = new Vector3(1, 1, 1);
		}
		else
		{
			face.transform.localScale = new Vector3(-1, 1, 1);
		}
	}

	void SetStatus(TheTreeStatus status)
	{
		this.status = status;
		if(status == TheTreeStatus.OPEN)
		{
			OnTheTreeOpen();
		}
		else
		{
			OnTheTreeClose();
		}
	}

	void OnTheTreeOpen()
	{
		SoundManager.Play3dSound(face.gameObject, "Sounds/SFX/tree_warp_in", true, true, 1f, false, true, 200f, false);
		face.gameObject.SetActive(true);
		spawnsGroup.gameObject.SetActive(false);
	}

	void OnTheTreeClose()
	{
		SoundManager.Play3dSound(face.gameObject, "Sounds/SFX/tree_warp_out", true, true, 1f, false, true, 200f, false);
		face.gameObject.SetActive(false);
		spawnsGroup.gameObject.SetActive(true);
	}

	/// <summary>
	/// Also reads health to choose the phase, taking the first threshold below it. Example: 1500 HP
	/// fails 2000 and passes 1000, so crLevel is 1 and the next bar event is 500 HP away. At 800 HP
	/// crLevel is 2 and the event is 0. If no threshold matches, crLevel keeps its old value.
	/// </summary>
	void SetFacePosition(int index)
	{
		crFacePos = index;
		startHP = treeLifeUnit.health;

		for(int i = 0 ; i < HPs.Length ; i++)
		{
			if(startHP > HPs[i])
			{
				{
					crLevel = i;
					if(HPs[i] > 0)
						GameManager.instance.bossHealthBar.SetNextEvent(startHP - HPs[i]);
					else
						GameManager.instance.bossHealthBar.SetNextEvent(0);
					break;
				}
			}
		}

		UpdateSpawnByLevel();
		face.transform.position = facePositions.GetChild(crFacePos).position;
		particle_Fade_in.transform.position = face.transform.position;
		particle_Fade_out.transform.position = face.transform.position;
	}

	void SetFaceNextRandomPosition()
	{
		int index = GetRandomFacePositionIndex();
		SetFacePosition(index);
	}

	int GetRandomFacePositionIndex()
	{
		// Removing the current index means the face never reappears where it just was.
		var INDEX	=	new List<int>(INDEXS);
		INDEX.Remove(crFacePos);
		var	index	=	INDEX[ UnityEngine.Random.Range( 0, INDEX.Count ) ];
		return index;
	}

	void UpdateBlowAttack()
	{
		blowTime -= Time.deltaTime;
		if(blowTime <= 0 && !attacking)
		{
			attacking = true;
			StartBlowAttack();
			blowTime = UnityEngine.Random.Range(blowTimer[0], blowTimer[1]);
		}
	}

	void StartBlowAttack()
	{
		// The blow lands only when the player is within 5 units vertically; otherwise attacking is
		// cleared at once and the blow is skipped.
		if(Mathf.Abs(Character.instance.transform.position.y - face.transform.position.y) < 5)
		{
			SoundManager.Play3dSound(face.gameObject, "Sounds/SFX/tree_blow", true, true, 1f, false, true, 100f, false);
			var	dPos	=	face.transform.position.x - Character.instance.transform.position.x;
			// dir points away from the face, +1 when the player is to the right. The player is
			// turned toward the tree, knocked back 10 along dir, and the matching gust prefab is
			// spawned.
			var	dir		=	dPos < 0 ? 1 : -1;
			
			Vector3	sc			=	Character.instance.animator.transform.localScale;
			sc.z				=	-dir;
			
			Character.instance.direction	=	-dir;
			Character.instance.animator.transform.localScale	=	sc;

			Character.instance.SetKnockBack(10, dir);
			if(dir < 0)
				Instantiate(blowLeft, face.transform.position, Quaternion.identity);
			else
				Instantiate(blowRight, face.transform.position, Quaternion.identity);
			StartCoroutine(BlowAttack(Character.instance.GetKnockbackTime()));
		}
		else
		{
			attacking = false;
		}
	}

	/// <summary>
	/// Locks player input for the knockback time, then releases it and clears attacking.
	/// </summary>
	IEnumerator BlowAttack(float duration)
	{
		Character.instance.animator.SetBool("blow", true);
		CharController.instance.IncreaseLockControllerCount();
		yield return new WaitForSeconds(duration);
		Character.instance.animator.SetBool("blow", false);
		CharController.instance.DecreaseLockControllerCount();
		attacking = false;
	}

	void UpdateFlowerAttack()
	{
		if(flowerHoldingCharacter)
			return;
		var	distance	=	Vector3.Distance(Character.instance.transform.position, face.transform.position);
		if(distance < 10 && !CharController.lockController && face.activeSelf)
		{
			// The flower timer runs four times faster while the player is within 10 units, free to
			// move, and the face is shown.
			flowerTime -= Time.deltaTime * 4;
		}
		else
		{
			flowerTime -= Time.deltaTime;
		}
		// The attack needs a grounded frame; until then the timer stays expired, so the flower
		// appears as soon as the player lands.
		if(flowerTime <= 0  && Character.instance.isGrounded)
		{
			Debug.Log("Flower Attack");
			StartFlowerAttack();
			flowerTime = UnityEngine.Random.Range(flowerTimer[0], flowerTimer[1]);
		}
	}

	void StartFlowerAttack()
	{
		var	pos	=	Character.instance.transform.position;
		SpawnFlower(pos);
	}

	GameObject	SpawnFlower( Vector3 pos )
	{
		GameObject flower = Instantiate (flowerPref) as GameObject;
		flower.transform.position = pos;
		if(flower.GetComponent<TheFlower>() != null)
		{
			flower.GetComponent<TheFlower>().parentTree = this;
		}
		flower.GetComponent<DamageScaler>().damageRate = damageRate;
		return	flower;
	}

	/// <summary>
	//missile magic
	/// </summary>
	void UpdateMissileShoter()
	{
		shotMissileTimer -= Time.deltaTime;
		if(shotMissileTimer <= 0 && !attacking)
		{
			attacking = true;
			faceAnim.SetTrigger("eyesAttack");
			StartCoroutine(ShotHomingMagicMissiles(1));
			// The next interval is shortened by phase: a roll of 5 seconds becomes 5, 4 or 3
			// seconds in phases 0, 1 and 2.
			shotMissileTimer = UnityEngine.Random.Range(missileTimer[0], missileTimer[1]) * missileCooldowns[crLevel];
		}
	}
	
    IEnumerator ShotHomingMagicMissiles(int count)
    {
		int i = 0;
		while( i < count )
		{
			SpawnMissile();
			yield return new WaitForSeconds(0.6f);
			i++;
		}
		// attacking stays set until 0.6 seconds after the last volley.
		attacking=false;
    }
	
	void SpawnMissile()
	{
		for(int i = 0 ; i < missileSpawnPos.Length ; i++)
		{
			GameObject magicMissile = Instantiate(missilePref) as GameObject;
			magicMissile.transform.parent = GameManager.instance.bulletsGroup;
			magicMissile.transform.position = missileSpawnPos[i].position;
			Rocket rocket = magicMissile.GetComponent<Rocket>();
			// The launch angle follows the face: a scale.x of 1 gives 0 degrees and -1 gives 180.
			rocket.SetStartAngle(90 - 90 * face.transform.localScale.x);
			rocket.prepareTime = 0;
			rocket.target = Character.instance.transform;
			rocket.damage *= damageRate;
		}
	}

	IEnumerator	SpawnSpores(	int count	)
	{
		// Shuffles the shared static array in place, so the first count entries are distinct
		// random spore positions.
		ExtensionMethods.Shuffle<int>( SPOREINDEXS );
		var	i	=	0;
		while(i < count)
		{
			SpawnSporeAt(SPOREINDEXS[i]);
			yield return new WaitForSeconds(0.6f);
			i++;
		}
	}

	void SpawnSporeAt( int index )
	{
		GameObject spore = Instantiate(sporePref) as GameObject;
		spore.transform.parent = sporesGroup;
		spore.transform.position = sporePositions.GetChild(index).position;
		spore.GetComponent<TheSpore>().theTree = this;
	}

	void UpdateSpawnByLevel()
	{
		for(int i = 0 ; i < spawnsGroup.childCount ; i++)
		{
			// Child i is active when i <= crLevel+1, so phase 0 enables two spawners and phase 2
			// enables four.
			if(i <= crLevel+1)
			{
				spawnsGroup.GetChild(i).gameObject.SetActive(true);
			}
			else
			{
				spawnsGroup.GetChild(i).gameObject.SetActive(false);
			}
		}
	}

	void UpdateDropSeeds()
	{
		dropSeedsTime -= Time.deltaTime;
		if(dropSeedsTime <= 0)
		{
			// Update calls this only in the CLOSE state, so seeds fall only while the face is
			// hidden.
			int	count	=	10;
			StartCoroutine(SpawnSeeds(count, seedDeltaTime));
			dropSeedsTime = UnityEngine.Random.Range(dropSeedsTimer[0], dropSeedsTimer[1]);
		}
	}
	
	/// <summary>
	/// Spawns count seeds, one every delay seconds; ten seeds at 0.2 seconds make a shower of about
	/// two seconds.
	/// </summary>
	IEnumerator	SpawnSeeds( int count, float delay )
	{
		ExtensionMethods.Shuffle<int>( SEEDINDEXS );
		var i	=	0;
		while(i < count)
		{
			SpawnSeed(seedPositions.GetChild(SPAWNINDEXS[i%10]).position);
			yield return new WaitForSeconds(delay);
			i++;
		}
	}
	
	void SpawnSeed( Vector3 pos )
	{
		GameObject seed = Instantiate(seedPref) as GameObject;
		seed.GetComponent<DamageTrigger>().damage	*=	damageRate;
		seed.transform.position = pos;
	}

	protected	IEnumerator	PlayBattleTalkDelay( float delay )
	{
		yield return new WaitForSeconds(delay);
		ShowRamdomBattleTalk( mainBossName );
	}

	void Update()
	{
		// Runs once after room generation: points the camera at the face and starts the meeting
		// talk.
		if(!playTalk && RoomGen.generateComplete)
		{
			playTalk = true;
			CharController.instance.DecreaseLockControllerCount();
			CameraController.instance.lockTargetCam = true;
			CameraController.instance.targetCamPos = face.transform.position;
			PlayAppearTalk();
		}
		// A dead tree stops all attacks and state changes, and SetDie runs the ending.
		if(treeLifeUnit.died)
		{
			return;
		}
		UpdateFlowerAttack();
		if(status == TheTreeStatus.OPEN)
		{
			UpdateFaceDirection();
			UpdateIdle2Change();
			UpdateBlowAttack();
			UpdateMissileShoter();
			transformTime -= Time.deltaTime;
			// startHP is reset before hiding, so the 500 HP count starts again from current
			// health.
			if(transformTime <= 0 || startHP - treeLifeUnit.health >= 500 )
			{
				startHP = treeLifeUnit.health;
				OnHide();
				transformTime = UnityEngine.Random.Range(transformTimer[0], transformTimer[1]);
			}
		}
		else
		{
			UpdateDropSeeds();
			int sporeCount = 0;
			// Zero active spores calls Appear, which sets OPEN, so this branch then stops running.
			for(int i = 0 ; i < sporesGroup.childCount ; i++)
			{
				if(sporesGroup.GetChild(i).gameObject.activeSelf)
				{
					sporeCount++;
				}
			}
			if(sporeCount == 0)
			{
				Appear();
			}
		}
	}

	public void SetKnockBack()
	{
		faceAnim.SetTrigger("getHit");
		// Each HPs threshold triggers one battle talk: on the first hit below 2000 HP, then below
		// 1000.
		if(treeLifeUnit != null && !treeLifeUnit.died && HPs.Length > battleTalkIndex && treeLifeUnit.health < HPs[battleTalkIndex])
		{
			StartCoroutine( PlayBattleTalkDelay( 0.2f ) );
			battleTalkIndex++;
		}
	}
	
	public void SetDie()
	{
		StartCoroutine( SoundManager.instance.UpdateThemeMusic("Base") );
		QuestManager.instance.UpdateSideQuests("SlayTheTree", "boss", 1 );
		QuestManager.instance.UpdateActionHuntingBoss( mainBossName );
		// Removing the hit box and collider stops further hits during the death sequence.
		Destroy(face.GetComponent<HitBox>());
		Destroy(face.GetComponent<BoxCollider2D>());
		GameManager.instance.KillAllEnemies();
		faceAnim.SetTrigger("die");
		StartCoroutine(PlayAnimSwith(0.3f));
	}
	
	/// <summary>
	/// The explosion renderer turns on after 0.3 seconds and runs for 2 seconds; then the face is
	/// hidden, and the died talk follows 0.5 seconds later.
	/// </summary>
	IEnumerator	PlayAnimSwith( float delay )
	{
		yield return new WaitForSeconds(delay);
		face.GetComponentInChildren<PlayExplosionRenderer>().enabled = true;
		yield return new WaitForSeconds(2f);
		Destroy(face.GetComponentInChildren<PlayExplosionRenderer>());
		face.gameObject.SetActive(false);
		yield return new WaitForSeconds(.5f);
		ShowDiedTalk( mainBossName );
	}
}

/// <summary>
/// Counts liveTime down from 30 and, once it reaches zero, calls SetSporeOpen on every later frame.
/// </summary>
public class TreeSpore : MonoBehaviour
{
	public TheTree theTree;
	public float liveTime = 30;
	void Start()
	{
	}

	void Update()
	{
		liveTime -= Time.deltaTime;
		if(liveTime <= 0)
		{
			SetSporeOpen();
		}
	}

	void SetSporeOpen()
	{
	}
}
