/*
 * Drives a boss built as a stack of shuffled body blocks between a fixed bottom piece and a top
 * piece chosen to match the highest block. StartDown leads into FallDown, which drops the pieces
 * one by one with landing feedback, and ActiveAllComponents then enables hitboxes and assigns
 * block levels. ChangeStatus lifts everything with FlyUp, reshuffles the blocks and drops them
 * again at a new x. While the tower is active, Update fires a random block's skill on a shared
 * timer. When a block dies it is removed and the blocks above drop, and each block's index stays
 * equal to its list position, which GetTopComponent relies on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using LitJson;

public class TheTower : BossBase {
	/// <summary>
	/// Vertical spacing between stacked body blocks; block i sits at i * 3.2 local units, so block
	/// 3 is at 9.6.
	/// </summary>
	public const float ComponentPositionMargin = 3.2f;

	public Texture textureMask;
	public Transform topGroup;

	private TowerBlock[] towerComponents;
	public List<TowerBlock> bodyComponents;
	public GameObject bodyGroup;

	public TowerComponent bottomComponent;
	public TowerComponent topComponent;

	public float animDelayTime = 1f;
	public float skillCooldown = 10f;

	/// <summary>
	/// Seconds left until the next block skill; drained in Update and reset by ActiveBlockSkill.
	/// </summary>
	private float time;
	private bool died;
	/// <summary>
	/// True only for the first FallDown, which keeps the spawn x instead of picking a random one.
	/// </summary>
	private bool firstTime = true;

	public bool actived = false;

	public SpawnDoor[] spawnDoors;

	void Awake () {
        // Gathers every TowerBlock under bodyGroup into bodyComponents and gives each a
        // back-reference to this tower; the player lock taken below is released by the callback in
        // PlayAppearTalk when the meet talk ends.
        towerComponents = bodyGroup.GetComponentsInChildren<TowerBlock>();
        foreach (var item in towerComponents)
        {
            bodyComponents.Add(item);
            item.tower = this;
        }
        bottomComponent.tower = this;
		
		spawnDoors = GetComponentsInChildren<SpawnDoor> ();

		//When The Tower spawned, we switch CharControll off.
		CharController.instance.IncreaseLockControllerCount ();
		CharController.instance.ClearInput ();
	}

	private bool playedMeetTalk = false;

	public void PlayAppearTalk() {
		// The talk is looked up by this GameObject's name, so the name must match a key in the
		// boss config.
		JsonData config = ConfigManager.bossConfig[name];
		CutSceneScreen.instance.PlayTalking(config ["meetTalk"], delegate {
			CharController.instance.DecreaseLockControllerCount();
		});
	}

	public GameObject DropBlowPref;
	/// <summary>
	/// Static divisor for the skill timer, shared by every tower; at 0.5 a 10 second cooldown runs
	/// out in 5 seconds.
	/// </summary>
	public static float cooldownReduction = 1;

	void Start () {
		foreach (var spawnDoor in spawnDoors) {
			spawnDoor.enemyLevel = bossLevel;		
		}

        ShuffleComponents();
        // The first skill fires after a random delay between half and all of the cooldown, e.g. 5
        // to 10 seconds for the default of 10.
        time = UnityEngine.Random.Range(skillCooldown / 2, skillCooldown);
		
		// Health Bar Config
		InitBossHealthBar();
		
		// Phai lam the nay vi Start ve Stage chua duoc khoi tao xong
		GameManager.instance.StartDelay(0.2f, StartDown);
	}

	void Update () {
		if (died) {
			return;
		}

		if (!actived) {
			return;
		}

		// The timer counts only while positive; the skill fires on the frame it crosses below
		// zero, and ActiveBlockSkill restarts it.
		if (time > 0) {
			time -= Time.deltaTime / cooldownReduction;
			if (time < 0) {
				ActiveBlockSkill();
			}
		}
	}

	private void ActiveBlockSkill() {
		time = skillCooldown;
		// Random.Range with int bounds excludes the upper bound, so any surviving block can be
		// picked.
		int index = UnityEngine.Random.Range(0, bodyComponents.Count);
        var block = bodyComponents[index];
        block.ActiveSkill();
	}

	private void UpdateComponentsPosition() {
		int index = 0;
		foreach (TowerComponent item in bodyComponents) {
			item.transform.localPosition = index * ComponentPositionMargin * Vector3.up;
			index++;
		}
	}

    /// <summary>
    /// Returns the block at index plus whichever direct neighbours exist; with five blocks, index 0
    /// gives blocks 0 and 1, and index 2 gives 1, 2 and 3.
    /// </summary>
    public System.Collections.Generic.List<TowerBlock> GetNearestBlock(int index)
    {
        var result = new System.Collections.Generic.List<TowerBlock>();
        if (index > 0)
            result.Add(bodyComponents[index - 1]);

        result.Add(bodyComponents[index]);

        if (index < (bodyComponents.Count - 1))
            result.Add(bodyComponents[index + 1]);

        return result;
    }

	/// <summary>
	/// Randomises block order, rewrites each block's index to its new list position, restacks the
	/// blocks, hides whichever top piece is showing and then selects the top piece for the new
	/// highest block.
	/// </summary>
	private void ShuffleComponents() {
		//Prepare random components
        bodyComponents.Shuffle();
       
        //Update index for each block
        for (int i = 0; i < bodyComponents.Count; i++)
        {
            bodyComponents[i].index = i;
        }
        
        UpdateComponentsPosition();
		
		if (topComponent != null) {
			topComponent.gameObject.SetActive(false);
        } else {
			// With no top piece chosen yet, every candidate under topGroup is hidden.
			for (int i = 0; i < topGroup.childCount; i++) {
                
				topGroup.GetChild(i).gameObject.SetActive(false);
			}
		}

        UpdateTopComponent();

	}

	private void UpdateTopComponent() {
		//Change TopComponent
        var lastComponent = bodyComponents[bodyComponents.Count - 1];
        // The top piece is the child of topGroup whose name equals the highest block's
        // componentName.
        GameObject gObj = topGroup.FindChild(lastComponent.componentName).gameObject;
        gObj.SetActive(true);
		topComponent = gObj.GetComponent<TowerComponent>();
		// The offset is measured against a five-block stack: five blocks give zero and four give
		// -3.2, so the top follows a shorter stack.
		topComponent.transform.localPosition = Vector3.zero + (bodyComponents.Count - 5) * Vector3.up * ComponentPositionMargin;
	}

	private void SetActiveHitboxs(bool active) {
		for (int i = 0 ; i < bodyComponents.Count ; i++) {
			bodyComponents[i].SetActiveHitBoxs(active);
		}
	}

	private void StartDown() {
		// Runs 0.2 s after Start: silences all pieces and hitboxes, moves the tower to y = 0 and z
		// = 0, then begins the drop.
		DeactiveAllComponents();
		transform.position = new Vector3(transform.position.x, 0, 0);
		SetActiveHitboxs(false);
        StartCoroutine(FallDown(animDelayTime));
	}

	//Method for bottom group
	private IEnumerator FallDown(float animDelayTime) {
		float randomX;
		
		if (firstTime) {
			randomX = transform.position.x;
			firstTime = false;
		} else {
			// Later drops land anywhere in the room, with a 10 unit margin on each side.
			randomX = UnityEngine.Random.Range(10f, Room.instance.roomData.width * Map.blockSize - 10f);
		}
		transform.position = new Vector3(randomX, 0, 0);

		bottomComponent.StartDown();
        int index = 0;
        
		// Blocks drop from bottom to top, one every animDelayTime. Each block's landing feedback
		// starts 0.67 s after its drop and is told how many blocks lie below it.
		foreach (TowerComponent component in bodyComponents) {
			float vibrateDelay = animDelayTime / 2;
			yield return new WaitForSeconds(animDelayTime);
			component.StartDown();
        
			StartCoroutine(PlayFeedbackDown(index, 0.67f));
            index++;
		}

		yield return new WaitForSeconds(animDelayTime);
        
		topComponent.StartDown();
        StartCoroutine(PlayFeedbackDown(index, 0.67f));
		// Components become active one second after the top piece starts falling.
		StartCoroutine(ActiveAllComponents(1));
	}

	//Method for Top group
	private IEnumerator FlyUp() {

		// Vibrates everything for one second, then lifts the top, then the blocks from highest to
		// lowest at half animDelayTime apart, then the bottom. After two seconds it reshuffles and
		// runs FallDown, which picks a new x.
		SetActiveHitboxs(false);
		bottomComponent.Vibrate();

		foreach (TowerComponent component in bodyComponents) {
			component.Vibrate();
		}

		topComponent.Vibrate();
		yield return new WaitForSeconds(1);

		topComponent.StartUp();
		float vibrateDelay = animDelayTime / 2;

		for (int i = bodyComponents.Count - 1 ; i >= 0 ; i--) {
			TowerComponent component = bodyComponents[i];
			if (component == null) {
				continue;
			}
			yield return new WaitForSeconds(vibrateDelay);
			component.StartUp();
		}

		yield return new WaitForSeconds(vibrateDelay);
		bottomComponent.StartUp();

		yield return new WaitForSeconds(2);
        ShuffleComponents();
		yield return StartCoroutine(FallDown(animDelayTime));
	}
    
    /// <summary>
    /// Spawns nothing while the player is locked, e.g. during the meet talk. The blow sits at
    /// height 2 + index * 3, so 2 for index 0 and 14 for index 4; its damage is scaled by the
    /// lowest block's damageRate, and it is destroyed after one second.
    /// </summary>
    private GameObject InitDropBlow (int index){//index: 0 -> 4
		if (CharController.instance != null && CharController.lockController)
			return null;
        
        GameObject dropBlow = (GameObject)Instantiate(DropBlowPref);    
        dropBlow.transform.parent = transform;
        dropBlow.transform.localScale = Vector3.one;                   
        dropBlow.transform.localPosition = Vector3.up * (2 + index*3.0f);
        
		dropBlow.GetComponentInChildren<DropBlow>().dmgTrigger.damage *= bodyComponents [0].damageRate;
        Destroy(dropBlow, 1.0f);
        return dropBlow;
    }
    
    IEnumerator PlayFeedbackDown(int currentIndex, float delay) {
		
        yield return new WaitForSeconds(delay);
        
		SoundManager.Play3dSound (gameObject, "Sounds/SFX/tower_drop", true);
        Debug.Log(currentIndex);
        //DropBlow when Tower down
        InitDropBlow(currentIndex);
        
        // The bottom piece and the currentIndex blocks already below the landing block all react
        // to the impact.
        bottomComponent.PlayFeedbackDown();
        for (int i = 0 ; i < currentIndex ; i++) {
            bodyComponents[i].PlayFeedbackDown();
        }

        //2nd sound
        yield return new WaitForSeconds(0.25f);

		SoundManager.Play3dSound (gameObject, "Sounds/SFX/tower_drop", true);
    }

	IEnumerator ActiveAllComponents(float delay) {
		yield return new WaitForSeconds(delay);
		// The meet talk plays only on the first activation, not after each reshuffle.
		if (!playedMeetTalk) {
			PlayAppearTalk ();
			playedMeetTalk = true;
		}
		actived = true;
		SetActiveHitboxs(true);
		// Level follows list position: first is Bottom, last is Top, the rest Mid. A single
		// remaining block gets Bottom because that branch is checked first.
		for (int i = 0 ; i < bodyComponents.Count ; i++) {
			if (i == 0) {
				bodyComponents[i].Active(TowerComponentLevel.Bottom); 
			} else if (i == bodyComponents.Count - 1) {
				bodyComponents[i].Active(TowerComponentLevel.Top);
			} else {
				bodyComponents[i].Active(TowerComponentLevel.Mid);
			}
		}
		topComponent.Active(TowerComponentLevel.Top);
		bottomComponent.Active(TowerComponentLevel.Bottom);
	}

	void DeactiveAllComponents() {
		actived = false;
		topComponent.Deactive();
		for (int i = 0 ; i < bodyComponents.Count ; i ++) {
			// Running block skills are stopped before the block is deactivated.
			if (bodyComponents[i].IsUsingSkill()) {
				bodyComponents[i].InactiveSkill();
			}
			bodyComponents[i].Deactive();
		}
		bottomComponent.Deactive();
	}

	public void ChangeStatus() {
		// Ignored unless the tower is standing and active, so a reshuffle cannot start during a
		// fall.
		if (!actived) {
			return;
		}
		DeactiveAllComponents();
		StartCoroutine(FlyUp());
	}

	/// <summary>
	/// After the dead block is destroyed, the stack is repaired. With one block left, only the top
	/// piece goes. If the highest block died, it is removed and a new top piece is picked for the
	/// new highest block and dropped. Otherwise each block above shifts its index down by one and
	/// falls, the top falls too, and only then is the dead block removed from the list.
	/// </summary>
	private IEnumerator SetBlockDie (TowerBlock diedBlock) {
        float disableTime = 2f;

        BossBase.ShowRamdomBattleTalk(mainBossName);

        // Evaluates to the full 2 seconds, which gives the explosion time to play before removal.
        yield return new WaitForSeconds(disableTime * 5 / 5);

		Destroy (diedBlock.gameObject);

		if (bodyComponents.Count == 1) {
            Destroy(topComponent.gameObject);
        } else {
			if (diedBlock == bodyComponents[bodyComponents.Count - 1]) {
				bodyComponents.RemoveAt (bodyComponents.Count - 1);
                Destroy(topComponent.gameObject);
                UpdateTopComponent();
                topComponent.StartDown();
            } else {
				int diedIndex = bodyComponents.IndexOf(diedBlock);
				for (int i = diedIndex + 1 ; i < bodyComponents.Count ; i++) {
					TowerBlock shouldMoveBlock = bodyComponents [i];
					shouldMoveBlock.index --;
					shouldMoveBlock.FallDown ();
				}
                topComponent.FallDown();
				bodyComponents.Remove (diedBlock);
			}
        }
    }

	public void OnBlockAttacked() {
		// Calls SetInvisible(0.2f) on every block's lifeUnit, so a hit on one block affects the
		// whole stack.
		foreach (TowerBlock block in bodyComponents) {
			block.lifeUnit.SetInvisible(0.2f);
		}
	}

	/// <summary>
	/// diedIndex is used as a list position; ShuffleComponents and SetBlockDie keep each block's
	/// index equal to its position.
	/// </summary>
	public void OnBlockDied (int diedIndex) {
		// The top piece belongs to the highest block, so it is deactivated along with it.
		if (diedIndex == bodyComponents.Count - 1) {
			topComponent.Deactive ();
		}
		var diedBlock = bodyComponents [diedIndex];

		diedBlock.Deactive ();
        diedBlock.GetComponentInChildren<PlayExplosionRenderer>().enabled = true;
        StartCoroutine (SetBlockDie (diedBlock));
	}

	/// <summary>
	/// Setting died stops the skill timer in Update; quests are credited, all enemies are killed
	/// and the death sequence starts.
	/// </summary>
	public override void SetDie() {
		StartCoroutine(SoundManager.instance.UpdateThemeMusic());
		died = true;
		QuestManager.instance.UpdateSideQuests ("SlayTheTower", "boss", 1);

        QuestManager.instance.UpdateActionHuntingBoss(mainBossName);
        // Die All Enemies
        GameManager.instance.KillAllEnemies();
		
		StartCoroutine (PlayAnimSwitch ());
	}

	protected IEnumerator PlayAnimSwitch () {
		// The bottom piece explodes two seconds after death, and the whole tower is destroyed two
		// seconds after that, followed by the died talk.
		yield return new WaitForSeconds(2);
        bottomComponent.GetComponent<PlayExplosionRenderer>().enabled = true;

        yield return new WaitForSeconds(2);
		Destroy (gameObject);

        BossBase.ShowDiedTalk(mainBossName);
    }

	/// <summary>
	/// Only the highest block owns the top piece; every other block gets null.
	/// </summary>
	public TowerComponent GetTopComponent (TowerBlock towerBlock) {
		if (towerBlock.index == bodyComponents.Count - 1) {
			return topComponent;
		}
		return null;
	}
}
