/*
 * Runs a locked chest that picks one of eight challenges at random and unlocks only when the
 * player completes it. Each frame while the chest is locked, Update dispatches on the chosen name
 * to a challenge method. Each method builds the ChallengeUI banner on its first call, then checks
 * its win and fail conditions every frame. A win shows a complete notice, removes the banner and
 * clears isLocked, which stops the dispatch. A failure shows a fail notice and calls
 * removeChallenge, which sets challengeFail so the checks stop while the chest stays locked;
 * OnLocked picks its dialogue from that flag.
 */
using UnityEngine;

public class ChallengerChest : Coffer
{
	/// <summary>
	/// Set in Start, so it refers to the most recently started chest.
	/// </summary>
	public static ChallengerChest instance;
	public GameObject ChallengeUIPref;
	public ChallengeUI challengeUI;
	private GameObject iconTrans;
	/// <summary>
	/// Each entry must match a case label in Update and a key in the ConfigManager challenge
	/// tables; Start picks an index into this array.
	/// </summary>
	private string[] ChallengesName = new string[]{"DefeatAll", "ReachTimer", "Mayhem", "LitEmUp",  "TheFloorIsLava", "ShadowsAlly", "NoDamage", "NoAttack"};
	private int index;
	private bool challengeStarted = false;
	private bool challengeFail = false;
	private float maxTime;
	private float remainTime;
	/// <summary>
	/// The room this chest started in; once Room.instance.roomData no longer matches it, Update
	/// removes the chest.
	/// </summary>
	private RoomData thisRoomData;
	/// <summary>
	/// NoDamage and NoAttack treat these as fail triggers; this class never sets them to true.
	/// </summary>
	public bool takeDmg = false;
	public bool dealDmg = false;
	private GameObject chestIndicator;
	private GameObject lastIndicator;
	public GameObject completeNoticePref;
	public GameObject failNoticePref;
	private GameObject completeNoticeObj;
	public GameObject failNoticeObj;

	public override void Start() {
		ChallengerChest.instance = this;
		base.Start();
		this.isLocked = true;
		this.thisRoomData = Room.instance.roomData;
		// Random.Range with int bounds excludes the maximum, so index runs from 0 to 7.
		this.index = Random.Range(0, this.ChallengesName.Length);
	}

	/// <summary>
	/// Creates the banner under the in-game UI root. Each challenge method calls this once, before
	/// filling in the banner's text and counters.
	/// </summary>
	private GameObject InitChallengeUI() {
		GameObject instance = (GameObject)GameObject.Instantiate(this.ChallengeUIPref);
		this.challengeUI = instance.GetComponent<ChallengeUI>();
		instance.transform.parent = UIIngame.instance.transform;
		instance.transform.localPosition = Vector3.zero;
		instance.transform.localScale = Vector3.one;
		return instance;
	}

	public override void Update() {
		// GameObject.Destroy takes effect at the end of the frame, so the rest of this Update
		// still runs. removeChallenge also sets challengeFail, which stops the challenge checks.
		if(this.thisRoomData != Room.instance.roomData) {
			if(this.failNoticeObj != null)
				GameObject.Destroy(this.failNoticeObj);
			GameObject.Destroy(this.gameObject);
			this.removeChallenge();
		}
		base.Update();
		// Runs every frame while the chest is locked, including after a failure; after a failure
		// the challenge methods skip their checks only because challengeFail is set.
		if(this.isLocked) {
			switch(this.ChallengesName[this.index]) {
				case "DefeatAll":
					this.DefeatAll();
					break;
				case "ReachTimer":
					this.ReachTimer();
					break;
				case "Mayhem":
					this.Mayhem();
					break;
				case "LitEmUp":
					this.LitEmUp();
					break;
				case "TheFloorIsLava":
					this.TheFloorIsLava();
					break;
				case "ShadowsAlly":
					this.ShadowsAlly();
					break;
				case "NoDamage":
					this.NoDamage();
					break;
				case "NoAttack":
					this.NoAttack();
					break;
			}
		}
	}

	private void DefeatAll() {
		if(!this.challengeStarted) {
			InitChallengeUI();
			Debug.Log("Challenge : " + this.ChallengesName[this.index]);
			// The time budget is the summed max health of the room's enemies times timeRate: three
			// enemies with 100 health each at timeRate 0.2 give 60 seconds. maxTime starts at its
			// default of 0 and is only added to here.
			for(int i=0; i<Room.instance.currentEnemyCount; i++) {
				this.maxTime += Room.instance.enemiesGroup.GetChild(i).GetComponent<LifeUnit>().healthMax * ConfigManager.challengeConfig[this.ChallengesName[this.index]]["timeRate"].ToFloat();
			}
			this.remainTime = this.maxTime;
			this.challengeUI.challengeName.text = ConfigManager.DescConfig["challenge"][this.ChallengesName[this.index]]["displayName"].ToString();
			this.challengeUI.description = ConfigManager.DescConfig["challenge"][this.ChallengesName[this.index]]["description"].ToString();
			this.challengeUI.InitGoals(Room.instance.enemiesGroup.childCount);
			this.challengeUI.InitClock(this.maxTime);
			this.challengeStarted = true;
		} if(!this.challengeFail) {
			// Ceil rounds the displayed time up, so 12.3 seconds left shows as 13.
			this.challengeUI.challengeClock.clockLabel.text = Mathf.Ceil(this.remainTime).ToString();
			this.challengeUI.challengeGoals.goalLabel.text = Room.instance.currentEnemyCount.ToString();
			this.remainTime -= Time.deltaTime; // create left time
			// When exactly one enemy remains, an arrow is added to it once; the lastIndicator
			// check stops it from being added again each frame.
			if(Room.instance.enemiesGroup.GetComponentsInChildren<EnemyInstance>().Length == 1 && this.lastIndicator == null)
				this.lastIndicator = ArrowIndicatorController.instance.AddArrowIndicatorByTarget(Room.instance.enemiesGroup.GetComponentInChildren<EnemyInstance>().transform,"creep",150f,true);
			// Winning clears isLocked, so Update stops calling this method from the next frame on.
			if(Room.instance.currentEnemyCount == 0) {// complete challenge
				this.completeNoticeObj = this.CompleteNotice();
				GameObject.Destroy(this.challengeUI.gameObject);
				this.isLocked = false;
				this.chestIndicator = ArrowIndicatorController.instance.AddArrowIndicatorByTarget(this.transform,"goal",125f,true);
			} if(this.remainTime <= 0) {// challenge fail
				this.failNoticeObj = FailNotice();
				this.removeChallenge();
			}
		}
	}

	private void ReachTimer() {
		if(!this.challengeStarted) {
			InitChallengeUI();
			Debug.Log("Challenge : " + this.ChallengesName[this.index]);
			// The budget scales with room size: a width of 20 at timeRateWidth 0.5 plus a height
			// of 10 at timeRateHeight 1 gives 20 seconds.
			this.maxTime = this.thisRoomData.width*ConfigManager.challengeConfig[this.ChallengesName[this.index]]["timeRateWidth"].ToFloat() + this.thisRoomData.height*ConfigManager.challengeConfig[this.ChallengesName[this.index]]["timeRateHeight"].ToFloat();
			this.remainTime = this.maxTime;
			this.challengeUI.challengeName.text = ConfigManager.DescConfig["challenge"][this.ChallengesName[this.index]]["displayName"].ToString();
			this.challengeUI.description = ConfigManager.DescConfig["challenge"][this.ChallengesName[this.index]]["description"].ToString();
			this.challengeUI.InitClock(this.maxTime);
			this.challengeStarted = true;
			this.chestIndicator = ArrowIndicatorController.instance.AddArrowIndicatorByTarget(this.transform,"goal",125f,true);
		} if(!this.challengeFail) {
			this.challengeUI.challengeClock.clockLabel.text = Mathf.Ceil(this.remainTime).ToString();
			if(!this.challengeStarted)
				return;
			this.remainTime -= Time.deltaTime;
			// Winning means getting within 2 units of the chest before the clock reaches 0.
			if(Vector3.Distance(this.transform.position,Character.instance.transform.position) < 2f) {
				this.completeNoticeObj = this.CompleteNotice();
				this.isLocked = false;
				GameObject.Destroy(this.challengeUI.gameObject);
			} if(this.remainTime <= 0) {
				this.failNoticeObj = FailNotice();
				Debug.Log("Challenge fail!!");
				this.removeChallenge();
			}
		}
	}

	private void Mayhem() {
		// With no breakable items the goal could never be counted, so the chest and its challenge
		// are removed.
		if(Room.instance.itemsGroup.childCount == 0) {
			GameObject.Destroy(this.gameObject);
			this.removeChallenge();
			return;
		} if(!this.challengeStarted) {
			InitChallengeUI();
			Debug.Log("Challenge : " + this.ChallengesName[this.index]);
			// Each breakable item adds one timeRate: 8 items at timeRate 4 give 32 seconds.
			this.maxTime = Room.instance.itemsGroup.childCount*ConfigManager.challengeConfig[this.ChallengesName[this.index]]["timeRate"].ToFloat();
			this.remainTime = this.maxTime;
			this.challengeUI.challengeName.text = ConfigManager.DescConfig["challenge"][this.ChallengesName[this.index]]["displayName"].ToString();
			this.challengeUI.description = ConfigManager.DescConfig["challenge"][this.ChallengesName[this.index]]["description"].ToString();
			this.challengeUI.InitGoals(Room.instance.itemsGroup.childCount);
			this.challengeUI.InitClock(this.maxTime);
			this.challengeStarted = true;
		} if(!this.challengeFail) {
			this.challengeUI.challengeClock.clockLabel.text = Mathf.Ceil(this.remainTime).ToString();
			this.challengeUI.challengeGoals.goalLabel.text = Room.instance.currentItemsCount.ToString();
			if(!this.challengeStarted)
				return;
			this.remainTime -= Time.deltaTime;
			// Marks the last remaining breakable once, in the same way DefeatAll marks the last
			// enemy.
			if(Room.instance.itemsGroup.GetComponentsInChildren<BrokenItem>().Length == 1 && this.lastIndicator == null)
				this.lastIndicator = ArrowIndicatorController.instance.AddArrowIndicatorByTarget(Room.instance.itemsGroup.GetComponentInChildren<BrokenItem>().transform,"breakable",150f);
			if(Room.instance.currentItemsCount == 0) {
				this.chestIndicator = ArrowIndicatorController.instance.AddArrowIndicatorByTarget(this.transform,"goal",125f,true);
				this.completeNoticeObj = this.CompleteNotice();
				this.isLocked = false;
				GameObject.Destroy(this.challengeUI.gameObject);
			} if(this.remainTime <= 0) {
				this.failNoticeObj = FailNotice();
				this.removeChallenge();
			}
		}
	}

	private void LitEmUp() {
		// A room with no lights can't host this challenge, so the chest removes itself instead.
		if(Room.instance.lightsGroup.childCount == 0) {
			GameObject.Destroy(this.gameObject);
			this.removeChallenge();
			return;
		} if(!this.challengeStarted) {
			InitChallengeUI();
			Debug.Log("Challenge : " + this.ChallengesName[this.index]);
			this.maxTime = Room.instance.lightsGroup.childCount*ConfigManager.challengeConfig[this.ChallengesName[this.index]]["timeRate"].ToFloat();
			this.remainTime = this.maxTime;
			this.challengeUI.challengeName.text = ConfigManager.DescConfig["challenge"][this.ChallengesName[this.index]]["displayName"].ToString();
			this.challengeUI.description = ConfigManager.DescConfig["challenge"][this.ChallengesName[this.index]]["description"].ToString();
			this.challengeUI.InitGoals(Room.instance.lightsGroup.childCount);
			this.challengeUI.InitClock(this.maxTime);
			this.challengeStarted = true;
		} if(!this.challengeFail) {
			this.challengeUI.challengeClock.clockLabel.text = Mathf.Ceil(this.remainTime).ToString();
			// The counter shows how many lights are still off: 6 lights with 2 on shows 4.
			this.challengeUI.challengeGoals.goalLabel.text = (Room.instance.lightsGroup.childCount-Room.instance.GetLightsOn()).ToString();
			if(!this.challengeStarted)
				return;
			this.remainTime -= Time.deltaTime;
			// Wins only once every light in the group is on.
			if(Room.instance.GetLightsOn() == Room.instance.lightsGroup.childCount) {
				this.chestIndicator = ArrowIndicatorController.instance.AddArrowIndicatorByTarget(this.transform,"goal",125f,true);
				this.completeNoticeObj = this.CompleteNotice();
				this.isLocked = false;
				GameObject.Destroy(this.challengeUI.gameObject);
			} if(this.remainTime <= 0) {
				this.failNoticeObj = FailNotice();
				this.removeChallenge();
			}
		}
	}

	private void TheFloorIsLava() {
		// maxTime is 0 only until this block sets it to 5, so the banner is built once. Those 5
		// seconds are a grace period, not a limit, and no clock or goal counter is created.
		if(this.maxTime == 0 && !this.challengeStarted) {
			InitChallengeUI();
			Debug.Log("Challenge : " + this.ChallengesName[this.index]);
			this.maxTime = 5;
			this.remainTime = this.maxTime;
			this.challengeUI.challengeName.text = ConfigManager.DescConfig["challenge"][this.ChallengesName[this.index]]["displayName"].ToString();
			this.challengeUI.description = ConfigManager.DescConfig["challenge"][this.ChallengesName[this.index]]["description"].ToString();
		} if(!this.challengeFail) {
			// The height check only counts after the grace period sets challengeStarted, so
			// dropping below y 0.5 during the first 5 seconds does not fail.
			if(Character.instance.transform.position.y < 0.5f && this.challengeStarted) {
				Debug.Log("Challenge fail!!");
				this.failNoticeObj = FailNotice();
				this.removeChallenge();
			} if(Vector3.Distance(this.transform.position,Character.instance.transform.position) < 2f) {
				Debug.Log("Reach the Chest");
				this.completeNoticeObj = this.CompleteNotice();
				this.isLocked = false;
				GameObject.Destroy(this.challengeUI.gameObject);
			} if(this.challengeStarted)
				return;
			// Counts down the grace period; once it reaches 0, challengeStarted is set and the
			// early return above skips this countdown from then on.
			this.remainTime -= Time.deltaTime;
			if(this.remainTime <= 0) {
				Debug.Log("Challenge Start");
				this.challengeStarted = true;
				this.chestIndicator = ArrowIndicatorController.instance.AddArrowIndicatorByTarget(this.transform,"goal",125f,true);
			}
		}
	}

	private void ShadowsAlly() {
		if(!this.challengeStarted) {
			InitChallengeUI();
			Debug.Log("Challenge : " + this.ChallengesName[this.index]);
			// Every light is switched off at the start, so the room begins in a passing state and
			// any light turned on afterwards fails the challenge.
			foreach(LightObject item in Room.instance.lightsGroup.GetComponentsInChildren<LightObject>()) {
				item.SetStatus(false);
			}
			this.challengeUI.challengeName.text = ConfigManager.DescConfig["challenge"][this.ChallengesName[this.index]]["displayName"].ToString();
			this.challengeUI.description = ConfigManager.DescConfig["challenge"][this.ChallengesName[this.index]]["description"].ToString();
			this.challengeStarted = true;
			this.chestIndicator = ArrowIndicatorController.instance.AddArrowIndicatorByTarget(this.transform,"goal",125f,true);
		} if(!this.challengeFail) {
			if(Room.instance.GetLightsOn() > 0) {
					Debug.Log("Challenge fail!!");
					this.failNoticeObj = FailNotice();
				this.removeChallenge();
			} if(Vector3.Distance(this.transform.position,Character.instance.transform.position) < 2f) {
				Debug.Log("Reach the Chest");
				this.completeNoticeObj = CompleteNotice();
				this.isLocked = false;
				GameObject.Destroy(this.challengeUI.gameObject);
			}
		}
	}

	private void NoDamage() {
		if(!this.challengeStarted) {
			InitChallengeUI();
			Debug.Log("Challenge : " + this.ChallengesName[this.index]);
			this.challengeUI.challengeName.text = ConfigManager.DescConfig["challenge"][this.ChallengesName[this.index]]["displayName"].ToString();
			this.challengeUI.description = ConfigManager.DescConfig["challenge"][this.ChallengesName[this.index]]["description"].ToString();
			this.challengeStarted = true;
			this.chestIndicator = ArrowIndicatorController.instance.AddArrowIndicatorByTarget(this.transform,"goal",125f,true);
		} if(!this.challengeFail) {
			// takeDmg is a public flag set outside this class; a true value seen on any frame
			// fails the challenge.
			if(this.takeDmg) {
				Debug.Log("Challenge fail!!");
				this.failNoticeObj = FailNotice();
				this.removeChallenge();
			} if(Vector3.Distance(this.transform.position,Character.instance.transform.position) < 2f) {
				Debug.Log("Reach the Chest");
				this.completeNoticeObj = CompleteNotice();
				this.isLocked = false;
				GameObject.Destroy(this.challengeUI.gameObject);
			}
		}
	}

	private void NoAttack() {
		if(!this.challengeStarted) {
			InitChallengeUI();
			Debug.Log("Challenge : " + this.ChallengesName[this.index]);
			this.challengeUI.challengeName.text = ConfigManager.DescConfig["challenge"][this.ChallengesName[this.index]]["displayName"].ToString();
			this.challengeUI.description = ConfigManager.DescConfig["challenge"][this.ChallengesName[this.index]]["description"].ToString();
			this.challengeStarted = true;
			this.chestIndicator = ArrowIndicatorController.instance.AddArrowIndicatorByTarget(this.transform,"goal",125f,true);
		} if(!this.challengeFail) {
			// Same rule as NoDamage, driven by dealDmg.
			if(this.dealDmg) {
				Debug.Log("Challenge fail!!");
				this.failNoticeObj = FailNotice();
				this.removeChallenge();
			} if(Vector3.Distance(this.transform.position,Character.instance.transform.position) < 2f) {
				Debug.Log("Reach the Chest");
				this.completeNoticeObj = CompleteNotice();
				this.isLocked = false;
				GameObject.Destroy(this.challengeUI.gameObject);
			}
		}
	}

	/// <summary>
	/// Counts toward the failed-challenges achievement only when the current achievement set
	/// contains it. It then places the fail notice under the bottom anchor, 1000 units down, and
	/// plays the fail sound. Only the room-change branch of Update destroys the returned object.
	/// </summary>
	private GameObject FailNotice() {
		Debug.Log("Challenge fail!!");
		if(ConfigManager.achievementsData["currentAchievements"].ContainsKey("Fail3ChallengesInOnePlayThrough")) AchievementManager.instance.UpdateAchievement("Fail3ChallengesInOnePlayThrough",1);
		GameObject instance = (GameObject)GameObject.Instantiate(this.failNoticePref);
		instance.transform.parent = UIIngame.instance.bottom;
		instance.transform.localPosition = Vector3.down * 1000f;
		instance.transform.localScale = Vector3.one;
		SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/challenge_fail", false, true);
		return instance;
	}

	/// <summary>
	/// Placed like the fail notice; the returned object is destroyed with the chest in OnDestroy.
	/// </summary>
	private GameObject CompleteNotice() {
		Debug.Log("Challenge complete!!");
		GameObject instance = (GameObject)GameObject.Instantiate(this.completeNoticePref);
		instance.transform.parent = UIIngame.instance.bottom;
		instance.transform.localPosition = Vector3.down * 1000f;
		instance.transform.localScale = Vector3.one;
		SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/challenge_win", false, true);
		return instance;
	}

	/// <summary>
	/// Used both for failure and for tearing down the challenge when the chest is removed. Each
	/// object is destroyed only if it still exists, so repeated calls only set the flag again.
	/// </summary>
	public void removeChallenge() {
		if(this.challengeUI != null) GameObject.Destroy(this.challengeUI.gameObject);
		if(this.lastIndicator != null) GameObject.Destroy(this.lastIndicator);
		if(this.chestIndicator != null) GameObject.Destroy(this.chestIndicator);
		if(!this.challengeFail) this.challengeFail = true;
	}

	/// <summary>
	/// The banner can still exist if the chest is destroyed mid-challenge, and the complete notice
	/// lives only as long as the chest.
	/// </summary>
	void OnDestroy() {
		if(this.completeNoticeObj != null) GameObject.Destroy(this.completeNoticeObj);
		if(this.challengeUI != null) GameObject.Destroy(this.challengeUI.gameObject);
	}

	public override void OnOpenObject(bool interact) {
		base.OnOpenObject(interact);
		Debug.Log("Interacted " + this.name);
		if(ConfigManager.achievementsData["currentAchievements"].ContainsKey("Open30ChallengeChests")) AchievementManager.instance.UpdateAchievement("Open30ChallengeChests",1);
		// The goal arrow is no longer needed once the chest is opened.
		if(this.chestIndicator != null) GameObject.Destroy(this.chestIndicator.gameObject);
	}

	public override void OnLocked() {
		base.OnLocked();
		// Random.Range with int bounds excludes Count, so any line in the list can be picked; the
		// line is shown at Buck's position for 3 seconds.
		if(this.challengeFail)
			CutSceneScreen.instance.ShowTutorial(ConfigManager.DescConfig["challenge"]["ChallengeFailTalks"][Random.Range(0,ConfigManager.DescConfig["challenge"]["ChallengeFailTalks"].Count)].ToString(),Buck.instance.transform,3f);
		else
			CutSceneScreen.instance.ShowTutorial(ConfigManager.DescConfig["challenge"]["ChallengingTalks"][Random.Range(0,ConfigManager.DescConfig["challenge"]["ChallengingTalks"].Count)].ToString(),Buck.instance.transform,3f);
	}

}
