/*
 * Shared boss behavior. On Awake it takes the boss level from the quest manager and pushes the
 * matching damage rate to every DamageScaler below it. It can also hook the boss health bar to its
 * LifeUnit. Death leads through a configured die talk, after which the escape room and position
 * become the start point and that room loads. The static helpers play a random battle talk or the
 * die talk from bossConfig, renaming speakers and updating achievements.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class BossBase : MonoBehaviour {

	public string mainBossName;
	public string[] nameList;
	public GameObject appearObject;

	public int bossLevel = 1;

	// Use this for initialization
	void Start () {
	
	}
	
	void Awake()
	{
		// Without a quest manager the level stays at the Inspector value, 1 by default.
		if (QuestManager.instance != null)
			bossLevel = QuestManager.instance.GetCurrentBossLevel ();

		UpdateDamageScaler ();
	}

	public virtual void SetKnockBack()
	{

	}

	public virtual void UpdateDamageScaler() {
		// Passing true includes inactive children, so scalers on disabled parts are set too.
		DamageScaler[] damageScalers = GetComponentsInChildren<DamageScaler>(true);
		foreach(DamageScaler damageScaler in damageScalers) {
			damageScaler.damageRate = ConfigManager.instance.GetBossDamageScaleByLevel (bossLevel);
		}
	}

	protected void InitBossHealthBar()
	{
		// The bar is switched on only when names are given; the LifeUnit is passed either way.
		if(nameList.Length > 0) {
			GameManager.instance.bossHealthBar.bossNames = nameList;
			GameManager.instance.bossHealthBar.gameObject.SetActive(true);
		}
		
		LifeUnit lifeUnit = GetComponent<LifeUnit>();
		GameManager.instance.bossHealthBar.UpdateLifeUnit (lifeUnit);
	}

	public virtual void SetDie() {
		StartCoroutine (ShowDiedTalke ());
	}

	IEnumerator ShowDiedTalke() {
		yield return new WaitForSeconds (3);
		JsonData meetTalkData = ConfigManager.bossConfig[mainBossName];
		CutSceneScreen.instance.PlayTalking(meetTalkData["dieTalk"], () => {
			Room.instance.roomData.escapeRoom.boss["destroyed"] = true;
			Map.instance.SetStartRoom(Room.instance.roomData.escapeRoom);
			Character.instance.SetStartPosition(Room.instance.roomData.escapePos);
			Map.instance.LoadNextRoom();
		});
	}

	public static void ShowRamdomBattleTalk(string bossName) {
		ShowRamdomBattleTalk (bossName, null);
	}

	public static void ShowRamdomBattleTalk(string bossName, string realName) {
		JsonData data = ConfigManager.bossConfig [bossName];
		JsonData battleData = data ["battleTalks"];

		// Integer Range excludes the upper bound, so the index runs from 0 to Count-1.
		int index = UnityEngine.Random.Range (0, battleData.Count);

		JsonData talks = battleData [index];

		if (realName != null) {
			// Entries spoken by bossName are relabelled to realName, written into the talk data
			// fetched from bossConfig.
			for (int i = 0; i < talks.Count; i ++) {
				JsonData talk = talks[i];
				if ((string)talk["npc"] == bossName)
					talk["npc"] = (JsonData)realName;
			}
		}

		CutSceneScreen.instance.PlayTalking(talks, null);
	}

	public static void ShowDiedTalk(string mainBossName)
	{
		JsonData talkData = ConfigManager.bossConfig [mainBossName]["dieTalk"];

		for (int i = 0; i < talkData.Count; i ++) {
			JsonData talk = talkData[i];
			// Speakers named after the boss get a "B" suffix; a changed name no longer matches, so
			// repeated calls do not stack suffixes.
			if((string)talk["npc"] == mainBossName)
				talk["npc"] = (JsonData)(mainBossName + "B");
		}


		CutSceneScreen.instance.PlayTalking(talkData, () => {

			// For a Base escape room the boss is not marked destroyed, and controls are locked
			// before the load.
			if (Room.instance.roomData.escapeRoom.name != "Base") {
			Room.instance.roomData.escapeRoom.boss["destroyed"] = true;
			Map.instance.SetStartRoom(Room.instance.roomData.escapeRoom);
			Character.instance.SetStartPosition(Room.instance.roomData.escapePos);
			Map.instance.LoadNextRoom();
			} else {
				CharController.instance.IncreaseLockControllerCount();
				Map.instance.SetStartRoom(Room.instance.roomData.escapeRoom);
				Character.instance.SetStartPosition(Room.instance.roomData.escapePos);
				Map.instance.LoadNextRoom();
			}
		});
		
		// These updates run right after the talk is started, not in its completion callback, and
		// each one only if it is listed in currentAchievements.
		if(ConfigManager.achievementsData ["currentAchievements"].ContainsKey ("BeatABossWithoutUsingOffhand")) {
			AchievementManager.instance.UpdateAchievement("BeatABossWithoutUsingOffhand", 1, 0);
		}
		
		if(ConfigManager.achievementsData ["currentAchievements"].ContainsKey ("BeatABossWithoutTakingDamage")) {
			AchievementManager.instance.UpdateAchievement("BeatABossWithoutTakingDamage", 1, 0);
		}
		
		if(ConfigManager.achievementsData ["currentAchievements"].ContainsKey ("KillThe1stBoss")) {
			AchievementManager.instance.UpdateAchievement("KillThe1stBoss", 1, 0);
		}

		if (ConfigManager.achievementsData ["currentAchievements"].ContainsKey ("CompleteFullGame") &&
			mainBossName.Contains("TheMother")) { 
			AchievementManager.instance.UpdateAchievement("CompleteFullGame", 1, 0);
		}
		
		// GetCurrentNight() < 50 accepts nights up to 49.
		if (ConfigManager.achievementsData ["currentAchievements"].ContainsKey ("CompleteTheGamesWithin49Nights") &&
			mainBossName.Contains("TheMother") && ConfigManager.GetCurrentNight() < 50) { 
			AchievementManager.instance.UpdateAchievement("CompleteTheGamesWithin49Nights", 1, 0);
		}
	}
}
