/*
 * Tracks main-quest and side-quest progress held in LitJson trees and moves it forward from game
 * events. The main quest's position lives in questsData["main"] as "index" and "seq".
 * CheckMainQuests rebuilds a working copy of that quest's config, sets isOpen/isFinished flags on
 * it, and hands each open action to a per-type handler through OnOpenNewAction. Game events call
 * the public UpdateAction* methods, which walk the open actions with CheckCurrentOpenActions,
 * refresh "remaining" and call SetActionComplete; that in turn runs CheckSequenceFinished to move
 * to the next sequence or quest and save. Side quests live in currentQuestsData as goal entries
 * whose "Quantity" counts down, and Update polls timers, move actions and the special side quests
 * every frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class QuestManager : MonoBehaviour
{
	/// <summary>
	/// Key passed to PseudoRandom.GetRandomChange by every quest drop roll in this class.
	/// </summary>
	public const string DROP_MAT_QUEST = "Drop_Mat_Quest";
	
	/// <summary>
	/// Assigned in Awake, so other components can reach the manager before Start has run.
	/// </summary>
	public static QuestManager instance;
	/// <summary>
	/// Prefab cloned by CreateIconInMap for each minimap icon it makes.
	/// </summary>
	public Transform npcMiniIcon;
	
	/// <summary>
	/// Root quest save tree taken from ConfigManager.instance.questData; it holds the "main" node
	/// and the "sideQuests" node.
	/// </summary>
	private JsonData questsData;
	private	JsonData sideQuestsData;
	/// <summary>
	/// Side quests in progress: quest name mapped to a copy of that quest's Goal, where each goal
	/// entry has a "Quantity" that counts down toward zero and a "Type".
	/// </summary>
	private JsonData currentQuestsData;
	/// <summary>
	/// Array of finished side-quest names; AddSideQuest and GetSideQuests skip any name found here.
	/// </summary>
	private JsonData finishedQuestsData;
	/// <summary>
	/// Names of side quests added through AddSideQuest since Start, which resets it to an empty
	/// array.
	/// </summary>
	public 	JsonData newQuestData;
	/// <summary>
	/// The "main" node of questsData. "index" picks the current main quest and "seq" the open
	/// sequence, with -1 meaning the quest is not accepted yet. The node also holds the progress
	/// objects "collections", "buildings", "hunting", "huntedBosses" and "skills".
	/// </summary>
	public 	JsonData mainQuestData;
	/// <summary>
	/// Entry of mainQuestConfigTemp for the current quest. Its sequences and actions get isOpen,
	/// isFinished and remaining written into them at run time. It is null once index runs past the
	/// last configured quest.
	/// </summary>
	public 	JsonData mainQuestConfig;
	public	int mainQuestIndex;
	int 	mainQuestActionIndex;
	/// <summary>
	/// Set true when a SpawnBoss action opens and false when that action completes; bossCutScene
	/// carries the action's optional playCutScene id.
	/// </summary>
	public 	bool enableBoss;
	public 	string bossCutScene;

	/// <summary>
	/// Rooms chosen for open Rescue actions. rescuesData and rescueIcons gain one entry per rescue
	/// in the same order and are removed from by the same index in OnRescueChallengeComplete.
	/// </summary>
	public List<RoomData> rescueRooms = new List<RoomData>();
	/// <summary>
	/// Rooms kept by Reset(false), so UpdateActionRescue reuses them in their old order instead of
	/// choosing new random rooms.
	/// </summary>
	public List<RoomData> lastRescueRooms = new List<RoomData>();
	/// <summary>
	/// Entries with name, text, meetTalkId and optional savedTalkId, one per rescue that is not
	/// finished yet; Reset sets it to null and UpdateActionRescue recreates it.
	/// </summary>
	public JsonData rescuesData = new JsonData();
	public List<GameObject> rescueIcons = new List<GameObject>();
	/// <summary>
	/// Hunting and Clear actions whose target room is "current", mapped to the room they were
	/// opened in; kills count for them only while the player is in that room. Keys are compared by
	/// JsonData reference.
	/// </summary>
	Dictionary<JsonData, RoomData> huntingRooms = new Dictionary<JsonData, RoomData>();

	/// <summary>
	/// Run-time counters keyed by side-quest name; it holds the A Warriors Trials countdown in
	/// seconds and is recreated empty in every Start.
	/// </summary>
	public JsonData countData;
	/// <summary>
	/// The dictionaries below hold run-time side-quest objects keyed by quest name; each is emptied
	/// for a quest when that quest succeeds, fails or is abandoned.
	/// </summary>
	public Dictionary<string, RoomData> sideQuestRooms = new Dictionary<string, RoomData>();
	public Dictionary<string, GameObject> sideQuestIcons = new Dictionary<string, GameObject>();
	/// <summary>
	/// false means a room is chosen but the encounter has not begun, true means the fight is
	/// running; having no entry means no room is chosen yet.
	/// </summary>
	public Dictionary<string, bool> sideQuestStarteds = new Dictionary<string, bool>();
	public Dictionary<string, GameObject> protectNPCs = new Dictionary<string, GameObject>();
	public Dictionary<string, GameObject> sqIndicators = new Dictionary<string, GameObject>();
	public Dictionary<string, GameObject> sqClocks = new Dictionary<string, GameObject>();
	public Dictionary<string, GameObject> sqEnemiesCount = new Dictionary<string, GameObject>();

	/// <summary>
	/// Move action that has met its room conditions; Update keeps polling it until its moveDistance
	/// is also met.
	/// </summary>
	JsonData currentMoveAction;
	/// <summary>
	/// Set at the end of Start. OnEnable does nothing before then, and UpdateMainQuestConfig only
	/// auto-plays a giver talk while it is still false.
	/// </summary>
	bool started = false;
	/// <summary>
	/// Last total defense seen, so onDefenseChanges can report only the change.
	/// </summary>
	float currentDefense;
	/// <summary>
	/// Set by collection-type actions to tell other code a collecting goal is active;
	/// CheckMainQuests and OnOpenNewAction clear it first.
	/// </summary>
	public bool collecting;
	public string collectingType;

	/// <summary>
	/// Open Move action that has a time target; Update shows its countdown and expires it, and
	/// SetActionComplete clears it.
	/// </summary>
	public JsonData timerActionData;

	/// <summary>
	/// Component added from a sequence's "tutorial" type name; UpdateMainQuestConfig adds one only
	/// while this is null.
	/// </summary>
	public TutorialBase tutorialComponent;

	private void Awake()
	{
		// Last instance to wake wins, so only one QuestManager should exist in a scene.
		instance = this;
	}

	void Start ()
	{
		// The three side-quest nodes are cached here; other methods write into them in place,
		// which changes the shared quest save tree that SaveQuestData writes.
		questsData = ConfigManager.instance.questData;
		sideQuestsData = questsData ["sideQuests"];
		currentQuestsData = sideQuestsData ["currentQuest"];
		finishedQuestsData = sideQuestsData ["finishedQuest"];

		// Schedules delayed totals for Build-type side quests before anything else touches them.
		CheckBuildSideQuests ();
		newQuestData = JsonMapper.ToObject ("[]");
		// Puts every unfinished goal of this side quest back to its configured quantity at each
		// start, while goals already at zero or below keep their state.
		instance.resetSideQuest ("BusinessAcumen");

		// Runs while started is still false, so a quest whose giverTrigger is "Auto" can start its
		// giver talk here.
		CheckMainQuests ();
		// With a current main quest the board opens that quest; once all main quests are done only
		// the side-quest list is refreshed and shown.
		if(mainQuestConfig != null) {
			GameManager.instance.questBoard.OnNewQuestOpened(false);
		}else{
			GameManager.instance.questBoard.UpdateSideQuestData();
			GameManager.instance.questBoard.ShowQuestBoard();
		}

		started = true;
		// Checks any open Move action against the room the game starts in.
		UpdateMoveToRoomAction();

		CheckCurrentSideQuests();


		// From here on, finished constructions and defense changes are reported to the side
		// quests.
		ConstructionManager.instance.onConstructionFinish += onConstructionFinish;
		ConstructionManager.instance.onDefenseChanges += onDefenseChanges;
		// Baseline for onDefenseChanges, so the first change reports only the difference from now.
		currentDefense = ConstructionManager.GetTotalDefense();

		countData = new JsonData();
	}

	/// <summary>
	/// Runs again each time Reset's disable is undone; the first enable comes before Start and is
	/// skipped because Start does the same work.
	/// </summary>
	private void OnEnable() {
		if(!started) {
			return;
		}
		// An empty action tree on the board means its data was dropped, so the config copy is
		// rebuilt from scratch (isnewData true) and the board is refilled; otherwise the existing
		// copy is refreshed.
		if(GameManager.instance.questBoard.questActionTree.data == null) {
			CheckMainQuests(true);
			GameManager.instance.questBoard.UpdateQuestData();
			GameManager.instance.questBoard.UpdateSideQuestData();
			GameManager.instance.questBoard.ShowQuestBoard();
		}else {
			CheckMainQuests();
		}
	}	

	public void Reset(bool resetMap) {
		// Disabling here means the next enable goes through OnEnable and rebuilds the quest state.
		this.enabled = false;
		rescuesData = null;
		lastRescueRooms.Clear();
		// When the map is kept, the rooms of unfinished rescues are saved so the same rooms are
		// picked again.
		if(!resetMap) {
			foreach(RoomData rm in rescueRooms) {
				lastRescueRooms.Add(rm);
			}
		}
		rescueRooms.Clear();
		foreach(GameObject obj in rescueIcons) {
			Destroy(obj);
		}
		rescueIcons.Clear();

		// Open Rescue actions that are not finished only have the board reset; their rooms and
		// icons are rebuilt when the action opens again.
		CheckCurrentOpenActions("Rescue", delegate(JsonData actionData) {
			bool isFinished = actionData.ContainsKey("isFinished") && (bool)actionData["isFinished"];
			if(!isFinished) {
				GameManager.instance.questBoard.Reset();
			}
		});

		// For an unfinished ClearRoom action every child action is reopened as unfinished and its
		// "remaining" count is dropped, so the room must be cleared again.
		CheckCurrentOpenActions("ClearRoom", delegate(JsonData actionData) {
			bool isFinished = actionData.ContainsKey("isFinished") && (bool)actionData["isFinished"];
			if(!isFinished) {
				if(actionData.ContainsKey("actions")) {
					for(int index = 0; index < actionData["actions"].Count; index++) {
						actionData["actions"][index]["isFinished"] = (JsonData)false;
						if(actionData["actions"][index].ContainsKey("remaining")) {
							actionData["actions"][index].Remove("remaining");
						}
					}
				}
				GameManager.instance.questBoard.Reset();
			}
		});

		// Hunting and Clear actions tied to old rooms stop counting until they are opened in a
		// room again.
		if(huntingRooms.Count > 0) {
			huntingRooms.Clear();
		}
	}

	/// <summary>
	/// Reports one unit of the finished building id and its construction type to every matching
	/// side-quest goal.
	/// </summary>
	void onConstructionFinish() {

		Debug.Log("CONSTRUCTION FINISHED: " + ConstructionManager.CurrentBuildingId + " - type - " + ConstructionManager.CurrentConType);

		UpdateSideQuests(ConstructionManager.CurrentBuildingId, ConstructionManager.CurrentConType, 1, string.Empty);
		if(ConfigManager.achievementsData["currentAchievements"].ContainsKey("BuildThe1stEverStructures")) {
			AchievementManager.instance.UpdateAchievement("BuildThe1stEverStructures", 1);
		}
		
	}

	/// <summary>
	/// Sends the change in total defense, not the total. Example: currentDefense 40 and a new total
	/// of 55 send 15, which lowers a "totalDefense" goal by 15; a drop sends a negative value and
	/// raises the goal.
	/// </summary>
	void onDefenseChanges() {

		float value = ConstructionManager.GetTotalDefense() - currentDefense;

		currentDefense = ConstructionManager.GetTotalDefense();

		UpdateSideQuests("totalDefense", "Defense", value, string.Empty);

	}

	// Update is called once per frame
	void Update ()
	{
		// Timer check for a timed Move action. Example: startTime 10, Time.time 40 and target time
		// 25 give 30 seconds passed and remaining -5, so the timer expires.
		if(timerActionData != null) {
			GameManager.instance.questBoard.UpdateTimerValue(timerActionData);
			float startTime = Time.time - timerActionData["startTime"].ToFloat();
			float targetTime = timerActionData["target"]["time"].ToFloat();
			float remaining = targetTime - startTime;

			if(remaining <= 0) {
				// On expiry the boss portal loses its collider, its first child under the sprite
				// is destroyed and the sprite fades out over 0.5 s; the check on the collider
				// keeps this from running twice.
				BossRoomPortal portal = Room.instance.GetComponentInChildren<BossRoomPortal>();
				if(portal != null && portal.GetComponent<Collider2D>() != null) {
					Destroy(portal.GetComponent<Collider2D>());
					SpriteRenderer av = portal.GetComponentInChildren<SpriteRenderer>();
					Destroy(av.transform.GetChild(0).gameObject);
					TweenAlphaUnitySprite.Begin(av.gameObject, 0.5f, 0);
				}
				GameManager.instance.questBoard.ShowQuestBoard();
				timerActionData = null;
			}
		}
	
		// Keeps polling a Move action whose room conditions passed until the player is far enough
		// from the room centre.
		if(currentMoveAction != null) {
			UpdateMoveAction(currentMoveAction);
		}
		// These two side quests have their own per-frame logic and each returns at once when its
		// quest is not current.
		QuestQualityAssurance();
		QuestAWarriorsTrials();

		// Every current side quest whose QuestType is "DefendNPC" is driven each frame by
		// QuestDefend with its quest giver's name.
		if (currentQuestsData != null) {
			for (int i = 0; i < currentQuestsData.Count; i++) {
				string myKey2 = currentQuestsData.GetKeyByIndex (i);
				if(ConfigManager.sideQuestsConfig[myKey2]["QuestType"].ToString() == "DefendNPC") {
					QuestDefend(myKey2, ConfigManager.sideQuestsConfig[myKey2]["QuestGiver"].ToString());
				}
			}
		}

	}

	public void CheckMainQuests() {
		CheckMainQuests(false);
	}

	/// <summary>
	/// Deep copy of ConfigManager.questsConfig, so the run-time flags never touch the loaded
	/// config. It is kept across calls, so flags written on it persist until isnewData forces a
	/// fresh copy.
	/// </summary>
	JsonData mainQuestConfigTemp;

	public void CheckMainQuests(bool isnewData) {
		if (isnewData || mainQuestConfigTemp == null) {
			// The ToJson and ToObject round trip is what makes the copy independent of the source.
			mainQuestConfigTemp = JsonMapper.ToObject (ConfigManager.questsConfig.ToJson ());
		}

		// A fresh save has no "main" node; it starts at quest 0 with seq -1, meaning that quest is
		// not accepted yet.
		if (!questsData.ContainsKey ("main")) {
			mainQuestData = new JsonData ();
			mainQuestData ["index"] = 0;
			mainQuestData ["seq"] = -1;
			questsData ["main"] = mainQuestData;
			mainQuestIndex = 0;
		}
		mainQuestData = questsData ["main"];
		collecting = false;
		int newMainQuestIndex = (int)mainQuestData ["index"];
		// From quest index 2 on, construction is switched on every time the quests are checked.
		if(newMainQuestIndex >= 2 && ConstructionManager.instance != null) {
			ConstructionManager.instance.ConstructionData["enabled"] = true;
		}
		// An index past the last quest leaves mainQuestConfig null, and most main-quest methods
		// then do nothing.
		if (newMainQuestIndex >= 0 && newMainQuestIndex < ConfigManager.questsConfig.Count) {
			mainQuestConfig = mainQuestConfigTemp [newMainQuestIndex];
			int seq = (int)mainQuestData ["seq"];
			// A quest counts as open once it has been accepted, that is once seq is 0 or more.
			mainQuestConfig ["isOpen"] = seq >= 0;
			mainQuestIndex = newMainQuestIndex;
			UpdateMainQuestConfig (seq);
		} else {
			mainQuestConfig = null;
		}

		if(MiniMap.instances != null && MiniMap.instances.Length > 0) {
			MiniMap.instances[0].ShowBossRoomIcon();
		}
	}

	/// <summary>
	/// Rebuilds the flags from seq alone. Example with 3 sequences and seq 1: sequence 0 is open
	/// and finished, sequence 2 is closed and unfinished, and sequence 1 is opened below.
	/// </summary>
	void UpdateMainQuestConfig(int seq) {
		for (int i = 0; i < seq; i++) {
			mainQuestConfig ["sequences"] [i] ["isFinished"] = true;
			mainQuestConfig["sequences"][i]["isOpen"] = true;
		}
		for (int i = seq + 1; i < mainQuestConfig ["sequences"].Count; i++) {
			mainQuestConfig["sequences"][i]["isOpen"] = false;
			mainQuestConfig ["sequences"] [i] ["isFinished"] = false;
		}
		// The quest is not accepted yet. Before Start has finished, a quest whose giverTrigger is
		// "Auto" either plays the giver talk after 0.3 s or, with no giver set, is accepted at
		// once, because UpdateTalkAction accepts a null talk id when the quest has no giver.
		if (seq < 0) {
			if(mainQuestConfig.ContainsKey("giverTrigger") && (string)mainQuestConfig["giverTrigger"] == "Auto" && !started && (int)mainQuestData ["index"] >= 0) {
				if(mainQuestConfig.ContainsKey("giver")) {
					GameManager.instance.StartDelay(0.3f, delegate {
						string talkId = (string)mainQuestConfig["giver"];
						CutSceneScreen.instance.PlayTalking(talkId);
					});
				}else {
					UpdateTalkAction(null);
				}
			}
		} else {
			// The current sequence is always open and unfinished here; CheckSequenceFinished below
			// decides whether it is in fact done.
			mainQuestConfig ["sequences"] [seq] ["isOpen"] = true;
			mainQuestConfig ["sequences"] [seq] ["isFinished"] = false;
			JsonData seqData = mainQuestConfig ["sequences"] [seq];
			// The tutorial type is looked up by name with System.Type.GetType; a name that does
			// not resolve passes null to AddComponent.
			if(seqData.ContainsKey("tutorial") && tutorialComponent == null) {
				tutorialComponent = gameObject.AddComponent(System.Type.GetType((string)seqData["tutorial"])) as TutorialBase;
			}
			// A sequence with its own "type" is itself an action and is handed to the dispatcher
			// like one.
			if(seqData.ContainsKey("type")) {
				GameManager.instance.questBoard.OnQuestActionOpen(mainQuestConfig);
				OnOpenNewAction(seqData, 0);
			}
			// Child actions keep their saved isOpen flag, except the first one, which is always
			// opened; each open one is dispatched.
			if (seqData.ContainsKey ("actions")) {
				JsonData actions = seqData ["actions"];
				for (int i = 0; i < actions.Count; i++) {
					JsonData action = actions [i];
					if(!action.ContainsKey("isOpen")) {
						action["isOpen"] = false;
					}
					if(i == 0) {
						action["isOpen"] = true;
					}
					bool isOpen = (bool)action["isOpen"];
					if(isOpen) {
						GameManager.instance.questBoard.OnQuestActionOpen(seqData);
						OnOpenNewAction(action, i);
					}
				}
			}
			// May advance seq, which calls CheckMainQuests again and so comes back here for the
			// next sequence; this repeats until a sequence is not yet finished.
			CheckSequenceFinished ();
		}
	}

	/// <summary>
	/// Sends a newly opened action to its handler by "type". Types with no case here, such as Talk,
	/// Hunting or Clear, are driven by SetOpenAction or by the event methods instead.
	/// </summary>
	void OnOpenNewAction(JsonData actionData, int i) {
		collecting = false;
		string actionType = actionData ["type"].ToString ();
		switch (actionType) {
		case "RescueGroup":
			UpdateActionRescueGroup(actionData);
			break;
		case "Rescue":
			UpdateActionRescue(actionData);
			break;
		case "Move":
			UpdateMoveToRoomAction();
			break;
		case "Collection":
			UpdateActionCollection(actionData);
			break;
		case "Equipment":
			UpdateActionEquipment(actionData);
			break;
		case "ActiveSkill":
			UpdateActionActiveSkill(actionData);
			break;
		case "HuntingType":
			UpdateActionHuntingType(actionData);
			break;
		case "HuntingBoss":
			// A null boss name records nothing and only recounts the bosses already hunted.
			UpdateActionHuntingBoss(null);
			break;
		case "ObtainWeapon":
			UpdateActionObtainWeapon(actionData);
			break;
		case "CollectOffhandCard":
			UpdateActionCollectOffhandCard(actionData);
			break;
		// Only flags that a boss may spawn; the optional cut scene id is kept for whatever spawns
		// it.
		case "SpawnBoss":
			if(actionData.ContainsKey("playCutScene")) {
				bossCutScene = (string)actionData["playCutScene"];
			}else {
				bossCutScene = null;
			}
			enableBoss = true;
			break;
		case "Build":
			UpdateActionBuild(actionData);
			break;
		case "EquipmentTutorial":
			UpdateActionEquipmentTutorial(actionData);
			break;
		case "CraftingTutorial":
			UpdateActionCraftingTutorial(actionData);
			break;
		case "PlayCutScene":
			UpdateActionPlayCutScene(actionData);
			break;
		}
	}

	private void UpdateActionEquipmentTutorial(JsonData actionData) {
		Debug.Log("UpdateActionEquipmentTutorial " + actionData.ToFormatedJson());
		// Only a tutorial still at step 0 is started, so reopening the action does not restart a
		// tutorial already under way.
		if(tutorialComponent != null && tutorialComponent.step == 0) {
			tutorialComponent.StartTutorial();
		}
	}

	public void UpdateActionCraftingTutorial(JsonData actionData) {
		Debug.Log("UpdateActionCraftingTutorial " + actionData.ToFormatedJson());
		if(tutorialComponent != null && tutorialComponent.step == 0) {
			tutorialComponent.StartTutorial();
		}
	}

	/// <summary>
	/// Calls onComplete for every open action of the current sequence whose type matches, depth
	/// first, including the sequence itself when it has a type; a null or empty type matches all of
	/// them. The callback runs on matches, not on completion. Nothing happens when there is no
	/// quest or the quest is not accepted.
	/// </summary>
	public void CheckCurrentOpenActions(string actionType, System.Action<JsonData> onComplete) {
		if (mainQuestConfig == null)
			return;
		int seq = (int)mainQuestData ["seq"];
		if (seq < 0)
			return;
		JsonData seqData = mainQuestConfig ["sequences"] [seq];
		if (seqData.ContainsKey ("type")) {
			CheckCurrentOpenAction(seqData, actionType, onComplete);
		}else if(seqData.ContainsKey("actions")) {
			JsonData actions = mainQuestConfig ["sequences"] [seq] ["actions"];
			CheckCurrentOpenActions (actions, actionType, onComplete);
		}
	}

	public void SetCompleteAllOpeningActions() {

	}
	void CheckCurrentOpenActions(JsonData actionsData, string actionType, System.Action<JsonData> onComplete) {
		for (int i = 0; i < actionsData.Count; i++) {
			CheckCurrentOpenAction(actionsData[i], actionType, onComplete);
		}
	}

	/// <summary>
	/// Missing flags are written into the data as false, so later casts to bool do not fail. Child
	/// actions are only visited when their parent is open.
	/// </summary>
	void CheckCurrentOpenAction(JsonData actionData, string actionType, System.Action<JsonData> onComplete) {
		if(!actionData.ContainsKey("isOpen")) {
			actionData["isOpen"] = false;
		}
		if(!actionData.ContainsKey("isFinished")) {
			actionData["isFinished"] = false;
		}
		bool isOpen = (bool)actionData ["isOpen"];
		if (isOpen) {
			if (string.IsNullOrEmpty(actionType) || actionType == actionData["type"].ToString()) {
				onComplete(actionData);
			}
			if (actionData.ContainsKey ("actions")) {
				JsonData data = actionData ["actions"];
				if (data.Count > 0) {
					CheckCurrentOpenActions (data, actionType, onComplete);
				}
			}
		}
	}

	/// <summary>
	/// List form of the walk. It expects an accepted quest whose current sequence has an "actions"
	/// array, and actions that already carry isOpen.
	/// </summary>
	public void CheckCurrentOpenActions(List<string> actionTypes, System.Action<JsonData> onComplete) {
		int seq = (int)mainQuestData ["seq"];
		JsonData actions = mainQuestConfig ["sequences"] [seq] ["actions"];
				
		CheckCurrentOpenActions (actions, actionTypes, onComplete);
	}

	void CheckCurrentOpenActions(JsonData actionsData, List<string> actionTypes, System.Action<JsonData> onComplete) {
		for (int j = 0; j < actionsData.Count; j++) {
			JsonData action = actionsData [j];
			bool isOpen = (bool)action ["isOpen"];
			if (isOpen) {
				if (actionTypes.Contains(action["type"].ToString())) {
					onComplete(action);
				}

				if (action.ContainsKey ("actions")) {
					JsonData data = action ["actions"];
					if (data.Count > 0) {
						CheckCurrentOpenActions (data, actionTypes, onComplete);
					}
				}
			}
		}
	}

	/// <summary>
	/// Decides whether the current sequence is done and, if it is, moves on to the next sequence or
	/// to the next main quest.
	/// </summary>
	void CheckSequenceFinished ()
	{
		int seq = (int)mainQuestData ["seq"];
		if (seq < 0)
			return;
		JsonData seqData = mainQuestConfig ["sequences"] [seq];
		bool isFinished = false;
		// With child actions the sequence is done only when all of them are open and finished;
		// without them, its own isFinished flag decides.
		if (seqData.ContainsKey ("actions")) {
			JsonData actions = mainQuestConfig ["sequences"] [seq];
			isFinished = CheckActionFinished (actions);
		} else {
			isFinished = (bool)seqData ["isFinished"];
		}
		
		if (isFinished) {
			// A typed sequence found finished through its children still gets its type-specific
			// completion; isSeq true keeps SetActionComplete from calling back into this method.
			if(!((bool)seqData ["isFinished"]) && seqData.ContainsKey("type")) {
				SetActionComplete(seqData, true);
			}
			seqData ["isFinished"] = true;
			GameManager.instance.questBoard.OnQuestActionComplete(seqData);

			// Example with 3 sequences: finishing seq 2 makes seq 3, which equals the count, so
			// the quest index moves on and seq goes back to -1.
			seq++;
			if (seq == mainQuestConfig ["sequences"].Count) {
				//All sequence fihished;
				SetActiveNextMainQuest ();
			} else {
				mainQuestData ["seq"] = seq;
				mainQuestConfig ["sequences"] [seq] ["isOpen"] = true;
				GameManager.instance.questBoard.OnQuestActionOpen(mainQuestConfig);
			}
			// Inventory is saved first, then the config copy is rebuilt for the new index or seq,
			// and then the quest data is saved.
			ConfigManager.savePlayerInventory ();
			CheckMainQuests (false);
			ConfigManager.SaveQuestData ();
		}
	}

	/// <summary>
	/// Counts finished open actions and chains them: each finished action opens the next one.
	/// Example with 3 actions, the first two finished: action 2 is opened, the count is 2 of 3 and
	/// false is returned. An empty actions array counts as finished.
	/// </summary>
	bool CheckActionFinished(JsonData parentData) {
		JsonData actions = parentData ["actions"];
		bool isFinished = false;
		int finishedCount = 0;
		for (int i = 0; i < actions.Count; i++) {
			JsonData item = actions [i];
			if(!item.ContainsKey("isOpen")) {
				item["isOpen"] = false;
			}
			if(!item.ContainsKey("isFinished")) {
				item["isFinished"] = false;
			}
			bool isOpen = (bool)item ["isOpen"];
			if (isOpen) {
				bool itemIsFinished = (bool)item ["isFinished"];
				if (itemIsFinished) {
					if(i < actions.Count - 1) {
						JsonData nextAction = actions[i + 1];
						// SetOpenAction may run side effects such as spawning enemies or showing a
						// reward, so it is only called for an action that is not open yet.
						if(!nextAction.ContainsKey("isOpen") || ((bool)nextAction["isOpen"]) == false) {
							SetOpenAction(nextAction);
							GameManager.instance.questBoard.OnQuestActionOpen(parentData);
						}
					}
				} else {
					// A parent action is finished once all of its children are; completing it here
					// can itself call CheckSequenceFinished.
					if (item.ContainsKey ("actions") && item["actions"].Count > 0) {
						itemIsFinished = CheckActionFinished (item);
						if(itemIsFinished) {
							SetActionComplete(item);
						}
					}
				}
				if (itemIsFinished) {
					finishedCount ++;
				}
			}
		}

		// Closed actions never count, so every action must be open and finished for the parent to
		// be done.
		if (finishedCount == actions.Count) {
			isFinished = true;
		}

		return isFinished;
	}

	/// <summary>
	/// True only while questId is the current main quest and it is still waiting to be accepted
	/// (seq -1).
	/// </summary>
	public bool IsReadyGiverQuest(string questId) {

		int index = (int)mainQuestData["index"];
		string questKey = ConfigManager.questsConfig.GetKeyByIndex ((int)mainQuestData ["index"]);
		if (questKey == null)
			return false;
		if (questKey == questId) {
			int seq = (int)mainQuestData ["seq"];
			if (seq == -1) {
				return true;
			}
		}
		return false;

	}

	/// <summary>
	/// True for quests before the current index. A key that GetIndexByKey does not find is compared
	/// by whatever index it returns.
	/// </summary>
	public bool IsFinishMainQuest(string questId) {
		int index = ConfigManager.questsConfig.GetIndexByKey (questId);
		int questIndex = (int)mainQuestData ["index"];
		if (questIndex > index) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns -1 for later quests, the current seq for the current quest, and 10 for quests
	/// already passed.
	/// </summary>
	public int GetQuestSeq(string questId) {
		int index = ConfigManager.questsConfig.GetIndexByKey (questId);
		int questIndex = (int)mainQuestData ["index"];
		if (questIndex < index) {
			return -1;
		}else if(questIndex == index) {
			int seq = (int)mainQuestData["seq"];
			return seq;
		}
		return 10;
	}

	/// <summary>
	/// Shows the rewards in "target". The first callback completes the action; the second plays the
	/// optional cut scene and then the optional talk, or only the talk.
	/// </summary>
	public void UpdateActionReward(JsonData actionData) {
		JsonData rewards = actionData["target"];
		QuestRewardGroup.Show(rewards, false, delegate {
			Debug.Log("reward complete!");
			SetActionComplete(actionData);
		},
		delegate {
			string nextQuestTalkId = null;
			if(actionData.ContainsKey("talkId")) {
				nextQuestTalkId = (string)actionData["talkId"];
			}
			if(actionData.ContainsKey("playCutScene")) {
				string cutsceneId = (string)actionData["playCutScene"];
				CutSceneScreen.instance.PlayCutScene(cutsceneId, delegate {
					if(nextQuestTalkId != null) {
						CutSceneScreen.instance.PlayTalking(nextQuestTalkId);
					}
				});
			}else if(nextQuestTalkId != null) {
				CutSceneScreen.instance.PlayTalking(nextQuestTalkId);
			}
		});
	}

	/// <summary>
	/// The action completes as soon as the cut scene starts; it does not wait for it to end.
	/// </summary>
	public void UpdateActionPlayCutScene(JsonData actionData) {
		string cutsceneId = (string)actionData["target"];
		CutSceneScreen.instance.PlayCutScene(cutsceneId, null);
		SetActionComplete(actionData);
	}

	/// <summary>
	/// Remaining is the number of listed NPCs not yet in npcData. Example: 3 names with 1 rescued
	/// gives 2.
	/// </summary>
	void UpdateActionRescueGroup (JsonData actionData)
	{
		JsonData actionTarget = actionData ["target"];
		int rescuedCount = 0;
		int count = actionTarget["names"].Count;
		for(int i = 0; i < actionTarget["names"].Count; i++) {
			string npcName = actionTarget["names"][i].ToString();
			bool isFinished = ConfigManager.instance.npcData.ContainsString(npcName);
			if(isFinished) {
				rescuedCount ++;
			}
		}
		int remaining = count - rescuedCount;
		actionData["remaining"] = remaining;
		GameManager.instance.questBoard.UpdateRemainingValue(actionData);
	}

	public void UpdateActionRescue (JsonData actionData)
	{
		// rescuesData may have been set to null by Reset, so it is recreated on demand.
		if (rescuesData == null){
			rescuesData = new JsonData ();
		}
		if (rescueRooms == null) {
			rescueRooms = new List<RoomData> ();
		}
		JsonData actionTarget = actionData ["target"];
		string npcName = actionTarget ["name"].ToString ();
		// An NPC already in npcData counts as rescued, and no room or icon is made for it.
		bool isFinished = ConfigManager.instance.npcData.ContainsString(npcName);
		actionData["isFinished"] = isFinished;
		if (!isFinished) {
			RoomData roomData = null;
			// Rooms kept by Reset are reused first in their old order; otherwise a random room is
			// chosen within the "roomDistan" range, through one of two Map methods depending on
			// the NPC name.
			if(lastRescueRooms.Count > 0) {
				roomData = lastRescueRooms[0];
				rescueRooms.Add(roomData);
				lastRescueRooms.RemoveAt(0);
			}else if(npcName.Contains("Monger")) {
				roomData = Map.instance.AddRandomRoomToList((int)actionTarget["roomDistan"][0], (int)actionTarget["roomDistan"][1],rescueRooms, false);
			}else {
				roomData = Map.instance.AddRamdomRoomToList ((int)actionTarget ["roomDistan"] [0], (int)actionTarget ["roomDistan"] [1], rescueRooms);
			}
			JsonData rescue = new JsonData();
			rescue["name"] = npcName;
			rescue["text"] = actionTarget["text"];
			rescue["meetTalkId"] = actionTarget["meetTalkId"];
			if(actionTarget.ContainsKey("savedTalkId")) {
				rescue["savedTalkId"] = actionTarget["savedTalkId"];
			}
			rescuesData.Add(rescue);
			actionData["rescue"] = rescue;
			// The first child action of the rescue opens as soon as the rescue is placed; this
			// line expects the action to have an "actions" array.
			actionData["actions"][0]["isOpen"] = true;
			// The rescue room is revealed on the minimap and marked with a yellow cell whose alpha
			// pulses between 0.4 and 0.2, with the NPC icon placed under it.
			Map.instance.miniMap.GetRoomObjectByData(roomData).gameObject.SetActive(true);
			GameObject bg = GameManager.instance.CreateIconInMap(roomData, "white_cell");
			UISprite bgSprite = bg.GetComponent<UISprite>();
			bgSprite.SetDimensions(roomData.width * (int)Map.blockSize - 1, roomData.height * (int)Map.blockSize - 1);
			bgSprite.color = new Color(1, 1, 0, 0.3f);
			TweenAlpha tween = bg.AddComponent<TweenAlpha>();
			tween.from = 0.4f;
			tween.to = 0.2f;
			tween.duration = 0.5f;
			tween.style = UITweener.Style.PingPong;
			// Only the background is tracked; the NPC icon is its child and is destroyed with it.
			rescueIcons.Add(bg);
			GameObject icon = GameManager.instance.CreateIconInMap(roomData, "npc_" + npcName);
			icon.transform.parent = bg.transform;
		}
	}

	/// <summary>
	/// Counts collected offhand cards toward matching open actions. A value of zero or less counts
	/// as 1. The target count is lowered in the config copy itself. Example: count 3 and value 1
	/// leave 2, and the action completes when the count reaches exactly 0.
	/// </summary>
	public void UpdateActionCollectOffhandCard(string cardType, int value) {
		if(value <= 0) {
			value = 1;
		}

		CheckCurrentOpenActions ("CollectOffhandCard", delegate(JsonData actionData) {
			JsonData actionTarget = actionData ["target"];
			string targetCardType = actionTarget ["name"].ToString ();
			if (targetCardType == cardType) {
				int count = actionTarget["count"].ToInt();
				count -= value;

				actionTarget["count"] = count;
				actionData ["remaining"] = count;
				GameManager.instance.questBoard.UpdateRemainingValue(actionData);
				if(count == 0) {
					SetActionComplete(actionData);
					actionData.Remove("remaining");
				}
			}
		});
	}

	/// <summary>
	/// "remaining" is set only once, then one card is counted for each craftable offhand item the
	/// player already has. Calling this again on the same action lowers the stored count again.
	/// </summary>
	void UpdateActionCollectOffhandCard(JsonData actionData) {
		JsonData actionTarget = actionData ["target"];
		int count = actionTarget["count"].ToInt();
		if(!actionData.ContainsKey("remaining")) {
			actionData ["remaining"] = count;
			GameManager.instance.questBoard.UpdateRemainingValue(actionData);
		}
		JsonData offhandCraftable = ConfigManager.InventoryPlayerConfig["craftables"]["offhand"];
		var enumerator = (offhandCraftable as IDictionary).Keys as IEnumerable<string>;
		foreach (string key in enumerator) {
			JsonData itemType = ConfigManager.equipmentsConfig["offhand"]["items"][key];
			string cardType = (string)itemType["cardType"];
			UpdateActionCollectOffhandCard(cardType, 1);
		}

		collecting = true;
		collectingType = "card";
	}

	/// <summary>
	/// Offhand item keys of the given card type that the player has neither as a craftable nor in
	/// the inventory; an empty list means none are left to find.
	/// </summary>
	public List<string> GetOffhandCardListNeedCollect(string targetCardType) {
		List<string> result = new List<string>();
		JsonData offhandData = ConfigManager.equipmentsConfig["offhand"]["items"];
		foreach(string key in (offhandData as IDictionary).Keys) {
			JsonData item = offhandData[key];
			string cardType = (string)item["cardType"];
			if(cardType == targetCardType && !ConfigManager.InventoryPlayerConfig["craftables"]["offhand"].ContainsKey(key) && 
			   !ConfigManager.InventoryPlayerConfig["inventory"]["offhand"].ContainsKey(key)) {
				result.Add(key);
			}
		}
		return result;
	}

	/// <summary>
	/// Lowers the shared "collections" counter for the item by value (at least 1) and clamps it at
	/// 0. Example: 5 minus 2 leaves 3. A counter already at 0 is left alone, and reaching 0 lets
	/// the other overload complete the action.
	/// </summary>
	public void UpdateActionCollection(string itemId, int value) {
		if(value <= 0) {
			value = 1;
		}
		CheckCurrentOpenActions ("Collection", delegate(JsonData actionData) {
			JsonData actionTarget = actionData ["target"];
			string targetItemId = actionTarget ["name"].ToString ();
			if (targetItemId == itemId) {
				if(mainQuestData["collections"].ContainsKey(targetItemId)) {
					int count = mainQuestData["collections"][targetItemId].ToInt();
					if(count == 0) {
						return;
					}
					count -= value;
					if(count < 0) {
						count = 0;
					}
					mainQuestData["collections"][targetItemId] = count;
					actionData ["remaining"] = mainQuestData["collections"][targetItemId].ToInt();
					GameManager.instance.questBoard.UpdateRemainingValue(actionData);
					if(count == 0) {
						UpdateActionCollection(actionData);
					}
					// Saved at every change, so collection progress survives a quit.
					ConfigManager.SaveQuestData();
				}
			}
		});
	}

	/// <summary>
	/// Starts a collection goal, or completes it when its counter is already spent. The counter is
	/// created from the target count only the first time, so later openings keep the progress made.
	/// </summary>
	public void UpdateActionCollection(JsonData actionData) {
		JsonData actionTarget = actionData ["target"];
		string targetName = actionTarget ["name"].ToString ();
		// Only items listed under "misc" turn collecting on; other targets still get a counter.
		if(ConfigManager.equipmentsConfig["misc"]["items"].ContainsKey(targetName)) {
			collecting = true;
			collectingType = "misc";
		}
		if (mainQuestData["collections"].ContainsKey(targetName)) {
			if(mainQuestData["collections"][targetName].ToInt() <= 0) {
				mainQuestData["collections"][targetName] = 0;
				SetActionComplete(actionData);
			}
		}else {
			mainQuestData["collections"][targetName] = actionTarget["count"].ToInt();
		}
		int value = 0;
		if(mainQuestData["collections"].ContainsKey(targetName)) {
			value = mainQuestData["collections"][targetName].ToInt();
		}
		actionData ["remaining"] = value;
		GameManager.instance.questBoard.UpdateRemainingValue(actionData);
	}

	/// <summary>
	/// Walks the enemy's material list and, for the first material still needed whose roll
	/// succeeds, returns true with matId set. rate = base × (1 + (300 − price) / 60); example: base
	/// 0.1 and price 240 give 0.2, and price 360 gives 0. On false, matId keeps the last material
	/// it checked.
	/// </summary>
	public bool CanEnemyDropQuestCollectingMaterial(string enemyName, out string matId) {
		matId = null;
		if(ConfigManager.MaterialDropRateConfig["enemy"].ContainsKey(enemyName)) {
			JsonData enemyDropMaterials = ConfigManager.MaterialDropRateConfig ["enemy"] [enemyName];
			for (int i = 0; i < enemyDropMaterials.Count; i++) {
				JsonData itemDropData = enemyDropMaterials [i];
				if(itemDropData == null) continue;
				matId = (string)itemDropData;
				if(IsCollectingQuestMaterial(matId)) {
					float price = ConfigManager.equipmentsConfig["misc"]["items"][matId]["price"].ToFloat();
					float rate = (float)(double)ConfigManager.MaterialDropRateConfig["mainQuest"]["collection"] * (1 + (300 - price) / 60f);
					bool isSuccess = PseudoRandom.instance.GetRandomChange(DROP_MAT_QUEST, rate);
					if (isSuccess) {
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Picks one still-needed material at random and makes a single roll with the same price-scaled
	/// rate; with none needed it returns false and matId stays null.
	/// </summary>
	public bool CanChessDropQuestCollectingMaterial(out string matId) {
		JsonData collectingMaterials = mainQuestData ["collections"];
		List<string> list = new List<string> ();
		foreach (string key in (collectingMaterials as IDictionary).Keys) {
			if((int)collectingMaterials[key] > 0) {
				list.Add(key);
			}
		}
		matId = null;
		if (list.Count == 0)
			return false;
		
		matId = list [Random.Range (0, list.Count)];
		float price = ConfigManager.equipmentsConfig["misc"]["items"][matId]["price"].ToFloat();
		float rate = (float)(double)ConfigManager.MaterialDropRateConfig["mainQuest"]["collection"] * (1 + (300 - price) / 60f);
		bool isSuccess = PseudoRandom.instance.GetRandomChange(DROP_MAT_QUEST, rate);
		if (isSuccess) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// A single roll at the base collection rate, made only while "Spell" cards are still missing;
	/// on success the card with the fewest stars is returned.
	/// </summary>
	public bool CanChessDropOffhandCard(out string offhandId) {
		float rate = (float)(double)ConfigManager.MaterialDropRateConfig["mainQuest"]["collection"];
		offhandId = null;
		List<string> offhandList = GetOffhandCardListNeedCollect("Spell");
		string itemType = "offhand";
		if(offhandList.Count > 0) {
			bool isSuccess = PseudoRandom.instance.GetRandomChange(DROP_MAT_QUEST, rate);
			if (isSuccess) {
				offhandList.Sort (delegate(string a, string b) {
					JsonData itemAData = ConfigManager.equipmentsConfig[itemType]["items"][a];
					int aStars = (int)itemAData["stars"];
					JsonData itemBData = ConfigManager.equipmentsConfig[itemType]["items"][b];
					int bStars = (int)itemBData["stars"];
					return aStars.CompareTo(bStars);
					
				});
				offhandId = offhandList[0];
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A material counts as needed only while its collection counter is above 0.
	/// </summary>
	bool IsCollectingQuestMaterial(string matId) {
		JsonData collectingMaterials = mainQuestData ["collections"];
		return collectingMaterials.ContainsKey (matId) && (int)collectingMaterials [matId] > 0;
	}

	/// <summary>
	/// Rechecks open Build actions for the finished construction, but only once that building has
	/// an entry in "buildings". The board is refreshed before the recount and again inside it.
	/// </summary>
	public void UpdateActionBuild(string conId) {
		CheckCurrentOpenActions ("Build", delegate(JsonData actionData) {
			JsonData actionTarget = actionData ["target"];
			string targetConId = actionTarget ["name"].ToString ();
			if (targetConId == conId) {
				if(mainQuestData["buildings"].ContainsKey(targetConId)) {
					Debug.Log ("UpdateActionBuild conId " + conId + " targetName:" + targetConId);
					GameManager.instance.questBoard.UpdateRemainingValue(actionData);
					UpdateActionBuild(actionData);
					ConfigManager.SaveQuestData();
				}
			}
		});
	}

	/// <summary>
	/// Recomputes a Build goal from the current inventory rather than counting events, so it stays
	/// correct however the building was made.
	/// </summary>
	public void UpdateActionBuild(JsonData actionData) {
		Debug.Log("UpdateActionBuild " + actionData.ToFormatedJson());
		if(tutorialComponent != null && tutorialComponent.step == 0) {
			tutorialComponent.StartTutorial();
		}
		JsonData actionTarget = actionData ["target"];
		string targetName = actionTarget ["name"].ToString ();
		int result = 0;

		string conType = ConfigManager.GetConTypeById(targetName);

		mainQuestData["buildings"][targetName] = actionTarget["count"].ToInt();

		// Production buildings count by level plus one, so remaining = count − (Level + 1);
		// example: count 3 and Level 1 give 1. Other buildings count by "Count" under Defensive.
		// The result is not clamped, so it can go below 0.
		if(conType == "Production") {
			int remaining = actionTarget["count"].ToInt() - (ConfigManager.InventoryPlayerConfig["construction"]["Production"][targetName]["Level"].ToInt() + 1);
			if(remaining <= 0) {
				mainQuestData["buildings"][targetName] = 0;
				SetActionComplete(actionData);
			}
			result = remaining;
		}else {
			int remaining = actionTarget["count"].ToInt() - ConfigManager.InventoryPlayerConfig["construction"]["Defensive"][targetName]["Count"].ToInt();
			if(remaining <= 0) {
				mainQuestData["buildings"][targetName] = 0;
				SetActionComplete(actionData);
			}
			result = remaining;
		}

		actionData ["remaining"] = result;
		GameManager.instance.questBoard.UpdateRemainingValue(actionData);
	}

	/// <summary>
	/// Finished once the player's x is at least moveDistance from the room centre. Example: width 4
	/// and blockSize 10 put the centre at 20; a player at x 35 is 15 away.
	/// </summary>
	void UpdateMoveAction(JsonData actionData) {
		bool isFinished = true;
		if(actionData["target"].ContainsKey("moveDistance")) {
			float targetDistance = actionData["target"]["moveDistance"].ToFloat();
			float moveDistance = Mathf.Abs((Room.instance.roomData.width * Map.blockSize / 2) - Character.instance.transform.position.x);
			if(moveDistance < targetDistance) {
				isFinished = false;
			}
		}
		if(isFinished) {
			SetActionComplete(actionData);
			currentMoveAction = null;
		}
	}

	/// <summary>
	/// Dropping startTime makes the next UpdateMoveToRoomAction start the timer from the current
	/// time again.
	/// </summary>
	public void ResetTimeActions() {
		CheckCurrentOpenActions ("Move", delegate(JsonData actionData) {
			if(actionData["target"].ContainsKey("time") && actionData.ContainsKey("startTime")) {
				actionData.Remove("startTime");
			}
		});
	}

	public void UpdateMoveToBossRoomAction() {
		CheckCurrentOpenActions ("MoveBossRoom", delegate(JsonData actionData) {
			SetActionComplete(actionData);
		});
	}


	/// <summary>
	/// Checks each open Move action against the current room; nothing happens while no room is
	/// loaded.
	/// </summary>
	public void UpdateMoveToRoomAction() {
		CheckCurrentOpenActions ("Move", delegate(JsonData actionData) {
			if(Room.instance == null) return;
			bool isFinished = true;
			// A timed action starts its clock on first sight and becomes the one Update counts
			// down. While elapsed time is within the target the action can finish; once the time
			// passes it stays unfinished here, and Update's expiry handles it.
			if(actionData["target"].ContainsKey("time")) {
				if(!actionData.ContainsKey("startTime")) {
					actionData["startTime"] = Time.time;
				}
				float startTime = Time.time - actionData["startTime"].ToFloat();
				float targetTime = actionData["target"]["time"].ToFloat();
				if(startTime - targetTime > 0) {
					isFinished = false;
				}
				timerActionData = actionData;
			}
			// A named room must match exactly. A level range also rules out the room named "Base",
			// and the room's level must lie between the two bounds, both included.
			if(actionData["target"].ContainsKey("roomName") && actionData["target"]["roomName"].ToString() != Room.instance.roomData.name) {
				isFinished = false;
			}
			if(actionData["target"].ContainsKey("roomDistan")) {
				if(Room.instance.name == "Base") {
					isFinished = false;
				}
				JsonData roomDistan = actionData["target"]["roomDistan"];
				if(Room.instance == null || Room.instance.roomData.level < (int)roomDistan[0] || Room.instance.roomData.level > (int)roomDistan[1]) {
					isFinished = false;
				}
			}
			// Registered for polling before the distance check, so an action that only lacks
			// distance is finished later by Update.
			if(isFinished) {
				currentMoveAction = actionData;
			}
			if(actionData["target"].ContainsKey("moveDistance")) {
				float targetDistance = actionData["target"]["moveDistance"].ToFloat();
				float moveDistance = Mathf.Abs((Room.instance.roomData.width * Map.blockSize / 2) - Character.instance.transform.position.x);
				if(moveDistance < targetDistance) {
					isFinished = false;
				}
			}
			// Any action marked "notBoss" finishes in a room that is not a boss room, whatever the
			// other checks said.
			if(actionData["target"].ContainsKey("notBoss") && !Room.instance.isBossRoom) {
				isFinished = true;
				Debug.Log("passssssssssssss");
			}
			if(isFinished) {
				SetActionComplete(actionData);
			}
		});
	}

	/// <summary>
	/// First completes open Talk actions whose talkId equals id. If the quest is not accepted yet,
	/// a matching giver talk, or any talk when no giver is set, accepts it: seq becomes 0, the
	/// config is rebuilt, progress is saved and the board opens the quest.
	/// </summary>
	public void UpdateTalkAction (string id)
	{
		int seq = -1;
		if(mainQuestData != null) {
			seq = (int)mainQuestData ["index"];
		}
		// Checks the quest index; with no main data or an index past the last quest nothing
		// happens.
		if (seq < 0 || seq >= ConfigManager.questsConfig.Count)
			return;
		CheckCurrentOpenActions ("Talk", delegate(JsonData actionData) {
			JsonData actionTarget = actionData ["target"];
			string talkId = (string)actionTarget [("talkId")];
			if (talkId == id) {
				SetActionComplete(actionData);
			}
		});
		int _seq = (int)mainQuestData ["seq"];
		if (_seq < 0) {
			string talkId = null;
			if(mainQuestConfig.ContainsKey("giver")) {
				talkId = mainQuestConfig["giver"].ToString();
			}
			if(talkId == null || talkId == id) {
				mainQuestData ["seq"] = 0;
				CheckMainQuests ();
				ConfigManager.SaveQuestData ();
				if(mainQuestConfig != null) {
					GameManager.instance.questBoard.OnNewQuestOpened(true);
				}
			}
		}
	}

	/// <summary>
	/// Each boss is recorded once, so remaining = count − distinct bosses hunted. Example: count 3
	/// with 2 bosses recorded gives 1. The cut scene plays only on the call that completes the
	/// action.
	/// </summary>
	public void UpdateActionHuntingBoss(string bossName) {
		if(bossName != null && !mainQuestData["huntedBosses"].ContainsKey(bossName)) {
			mainQuestData["huntedBosses"][bossName] = (JsonData)1;
		}
		CheckCurrentOpenActions ("HuntingBoss", delegate(JsonData actionData) {
			JsonData actionTarget = actionData ["target"];
			int count = (int)actionTarget["count"];
			int currentCount = mainQuestData["huntedBosses"].Count;
			int remaining = count - currentCount;
			if(remaining <= 0) {
				SetActionComplete(actionData);
				if(actionData.ContainsKey("playCutScene")) {
					string cutscene = (string)actionData["playCutScene"];
					CutSceneScreen.instance.PlayCutScene(cutscene, null);
				}
			}
			if(remaining < 0) {
				remaining = 0;
			}
			actionData ["remaining"] = remaining;
			GameManager.instance.questBoard.UpdateRemainingValue(actionData);
		});
	}

	public bool IsHuntedBoss(string bossName) {
		return mainQuestData["huntedBosses"].ContainsKey(bossName);
	}

	/// <summary>
	/// Boss level is one more than the number of distinct bosses hunted.
	/// </summary>
	public int GetCurrentBossLevel() {
		return mainQuestData["huntedBosses"].Count + 1;
	}

	/// <summary>
	/// True exactly when 6 distinct bosses are recorded.
	/// </summary>
	public bool IsHuntingLastBoss() {
		return mainQuestData["huntedBosses"].Count == 6;
	}

	/// <summary>
	/// Handles one kill for the three kill-based action types in turn.
	/// </summary>
	public void UpdateActionKillEnemy(string enemyName) {
		CheckCurrentOpenActions("HuntingType", delegate(JsonData actionData) {
			// HuntingType counts distinct enemy names: only the first kill of a new name adds it
			// and recounts.
			if(!mainQuestData["hunting"].ContainsKey(enemyName)) {
				mainQuestData["hunting"][enemyName] = (JsonData)0;
				UpdateActionHuntingType(actionData);
			}
		});
		CheckCurrentOpenActions ("Hunting", delegate(JsonData actionData) {
			bool isContinue = true;
			// Actions tied to a room only count while the player is in the room they were opened
			// in; in any other room the kill is ignored.
			if(actionData["target"].ContainsKey("room")) {
				if(huntingRooms.ContainsKey(actionData) && huntingRooms[actionData] == Room.instance.roomData) {
					isContinue = true;
				}else {
					isContinue = false;
				}
			}
			if(!isContinue) return;
			string name = (string)actionData["target"]["name"];
			if(enemyName == name) {
				if(!mainQuestData.ContainsKey("hunting")) {
					mainQuestData["hunting"] = new JsonData();
				}
				if(!mainQuestData["hunting"].ContainsKey(enemyName)) {
					mainQuestData["hunting"][enemyName] = (JsonData)0;
				}
				// Per-name kill counter. Example: count 5 with 4 earlier kills makes 5 and
				// completes; remaining is clamped at 0.
				int hunted = mainQuestData["hunting"][enemyName].ToInt() + 1;
				mainQuestData["hunting"][enemyName] = (JsonData)hunted;
				int count = (int)actionData["target"]["count"];
				if(hunted >= count) {
					// The room entry is dropped first, and SetActionComplete then removes the name
					// from "hunting".
					huntingRooms.Remove(actionData);
					SetActionComplete(actionData);
				}
				int remaining = count - hunted;
				if(remaining < 0) {
					remaining = 0;
				}
				actionData ["remaining"] = remaining;
				GameManager.instance.questBoard.UpdateRemainingValue(actionData);
			}
		});
		CheckCurrentOpenActions ("Clear", delegate(JsonData actionData) {
			bool isContinue = true;
			if(actionData["target"].ContainsKey("room")) {
				if(huntingRooms.ContainsKey(actionData) && huntingRooms[actionData] == Room.instance.roomData) {
					isContinue = true;
				}else {
					isContinue = false;
				}
			}
			if(!isContinue) return;
			// Clear actions complete when the room has no enemies left; the remaining count shown
			// is the room's live enemy count.
			if(Room.instance.currentEnemyCount == 0) {
				huntingRooms.Remove(actionData);
				SetActionComplete(actionData);
			}
			actionData["remaining"] = Room.instance.currentEnemyCount;
			GameManager.instance.questBoard.UpdateRemainingValue(actionData);
		});
	}

	/// <summary>
	/// After enemies spawn, Clear actions pick up the room's new enemy count the same way a kill
	/// does.
	/// </summary>
	public void UpdateActionSpawnEnemy() {
		CheckCurrentOpenActions ("Clear", delegate(JsonData actionData) {
			bool isContinue = true;
			if(actionData["target"].ContainsKey("room")) {
				if(huntingRooms.ContainsKey(actionData) && huntingRooms[actionData] == Room.instance.roomData) {
					isContinue = true;
				}else {
					isContinue = false;
				}
			}
			if(!isContinue) return;
			if(Room.instance.currentEnemyCount == 0) {
				huntingRooms.Remove(actionData);
				SetActionComplete(actionData);
			}
			actionData["remaining"] = Room.instance.currentEnemyCount;
			GameManager.instance.questBoard.UpdateRemainingValue(actionData);
		});
	}

	/// <summary>
	/// Remaining = count − distinct enemy names in "hunting". That object is shared with Hunting
	/// actions, which also add names there.
	/// </summary>
	void UpdateActionHuntingType(JsonData actionData) {
		JsonData actionTarget = actionData ["target"];
		int count = actionTarget ["count"].ToInt();
		int hunted = mainQuestData ["hunting"].Count;
		int remaining = count - hunted;
		if(remaining < 0) {
			remaining = 0;
		}
		actionData ["remaining"] = remaining;
		GameManager.instance.questBoard.UpdateRemainingValue(actionData);
		if(remaining == 0) {
			SetActionComplete(actionData);
		}
		ConfigManager.SaveQuestData();
	}

	/// <summary>
	/// Stats are not computed yet, so the check waits for a later call.
	/// </summary>
	public void UpdateActionActiveSkill(JsonData actionData) {
		JsonData actionTarget = actionData ["target"];
		int count = actionTarget ["count"].ToInt();
		
		if(Character.instance.characterEquiment.totalEquipmentStats == null) {
			return;
		}

		// Starting remaining at count + 1 makes the first comparison differ, so the board is
		// updated and saved on the first check.
		if(!actionData.ContainsKey("remaining")) {
			actionData ["remaining"] = count + 1;
		}
		int remaining = (int)actionData["remaining"];

		JsonData skills = mainQuestData["skills"];
		int skillCount = 0;
		for(int i = 0; i < actionTarget["names"].Count; i++) {
			string targetSkillName = actionTarget["names"][i].ToString();
			int value = Character.instance.characterEquiment.totalEquipmentStats[targetSkillName].ToInt();
			// A skill counts once its equipment stat is above 0; after that it stays recorded in
			// "skills" even if the stat drops. Example: count 2 with one skill found gives
			// remaining 1.
			if(value > 0 && !skills.ContainsKey(targetSkillName)) {
				skills[targetSkillName] = value;
			}
			if(skills.ContainsKey(targetSkillName)) {
				skillCount ++;
			}
		}
		int remainingTarget = Mathf.Clamp(count - skillCount, 0, count);
		if(remaining != remainingTarget) {
			actionData ["remaining"] = remainingTarget;
			GameManager.instance.questBoard.UpdateRemainingValue(actionData);
			ConfigManager.SaveQuestData();
		}
		if(remainingTarget == 0) {
			// Completion removes the recorded skills, and "remaining" is dropped so a later
			// opening starts fresh.
			SetActionComplete(actionData);
			actionData.Remove("remaining");
		}
	}

	/// <summary>
	/// Counts inventory weapons whose key contains the target name, lowering a local copy of
	/// "remaining" and completing when it reaches exactly 0. The stored "remaining" is not written
	/// back, so each call starts again from the stored value.
	/// </summary>
	void UpdateActionObtainWeapon(JsonData actionData) {
		JsonData actionTarget = actionData ["target"];
		Debug.Log(actionData.ToJson());





		int count = actionTarget ["count"].ToInt();
		if(!actionData.ContainsKey("remaining")) {
			actionData ["remaining"] = count;
			GameManager.instance.questBoard.UpdateRemainingValue(actionData);
		}

		JsonData weapons = ConfigManager.InventoryPlayerConfig["inventory"]["weapon"];
		string targerWeapon = (string)actionTarget["name"];


		int remaining = (int)actionData["remaining"];
		for(int i = 0; i < weapons.Count; i++) {
			string key = weapons.GetKeyByIndex(i);
			if(key.Contains(targerWeapon)) {
				remaining --;
				GameManager.instance.questBoard.UpdateRemainingValue(actionData);
				if(remaining == 0) {
					SetActionComplete(actionData);
					actionData.Remove("remaining");
				}

			}
		}
	}

	/// <summary>
	/// Rechecks every open ObtainWeapon action against the current inventory.
	/// </summary>
	public void UpdateActionObtainWeapon(string itemId) {
		CheckCurrentOpenActions ("ObtainWeapon", delegate(JsonData actionData) {
			UpdateActionObtainWeapon(actionData);
		});
	}

	/// <summary>
	/// Completes when any equipped slot holds exactly the target equipment id.
	/// </summary>
	void UpdateActionEquipment(JsonData actionData) {
		string targetEquipmentId = actionData["target"]["name"].ToString();
		JsonData equipmentInventory = ConfigManager.InventoryPlayerConfig["equipped"];
		for(int type = 0; type < equipmentInventory.Count; type ++) {
			if(equipmentInventory[type].ToString() == targetEquipmentId) {
				SetActionComplete(actionData);
				return;
			}
		}
	}

	/// <summary>
	/// Called after equipment changes, since both equipped items and equipment stats may now meet a
	/// goal.
	/// </summary>
	public void UpdateActionEquipment() {
		CheckCurrentOpenActions ("Equipment", delegate(JsonData actionData) {
			UpdateActionEquipment(actionData);
		});
		CheckCurrentOpenActions ("ActiveSkill", delegate(JsonData actionData) {
			UpdateActionActiveSkill(actionData);
		});
	}

	/// <summary>
	/// Moves to the next main quest as not accepted; the caller saves and rebuilds the config.
	/// </summary>
	public void SetActiveNextMainQuest ()
	{
		GameManager.instance.questBoard.OnQuestCompleted(mainQuestConfig);
		int questIndex = (int)mainQuestData ["index"];
		questIndex ++;
		mainQuestData ["index"] = questIndex;
		mainQuestData ["seq"] = -1;
	}

	/// <summary>
	/// Skips the current sequence: any Rescue NPCs it names are added to npcData, seq or index
	/// moves on, progress is saved and the game goes back to the menu. It needs an accepted quest
	/// whose sequence has an "actions" array.
	/// </summary>
	public void CheatFinishQuest() {
		int index = (int)mainQuestData ["index"];
		int seq = (int)mainQuestData ["seq"];
		string questKey = ConfigManager.questsConfig.GetKeyByIndex ((int)mainQuestData ["index"]);
		Debug.Log (index + "-" + seq);

		JsonData mainQuestSeqConfig = mainQuestConfig ["sequences"] [seq];
		// Read from the loaded config rather than the working copy, so the rescue list is the
		// configured one.
		JsonData questSeqConfig = ConfigManager.questsConfig [questKey] ["sequences"] [seq];

		for (int i = 0; i < questSeqConfig["actions"].Count; i ++) {
			if(questSeqConfig["actions"][i]["type"].ToString() == "Rescue") {
				string newNpc = questSeqConfig["actions"][i]["target"]["name"].ToString();
				if(!ConfigManager.instance.npcData.ContainsString(newNpc)) {
					ConfigManager.instance.npcData.Add(newNpc);
				}
			}
		}

		seq += 1;
		if (seq == mainQuestConfig ["sequences"].Count) {
			//All sequence fihished;
			int questIndex = (int)mainQuestData ["index"];
			questIndex ++;
			mainQuestData ["index"] = questIndex;
			mainQuestData ["seq"] = -1;
		} else {
			mainQuestData ["seq"] = seq;
			mainQuestConfig ["sequences"] [seq] ["isOpen"] = true;
		}
		ConfigManager.savePlayerInventory ();

		ConfigManager.SaveQuestData ();
		GUIManager.instance.onAnswerQuitToMenu(true);
	}

	/// <summary>
	/// The timer is cleared only after completion, which may already have moved the sequence on.
	/// </summary>
	public void SetActionComplete(JsonData actionData) {
		SetActionComplete(actionData, false);
		if(actionData == timerActionData) {
			timerActionData = null;
		}
	}

	/// <summary>
	/// Marks the action finished and runs its type-specific effects; a second call on a finished
	/// action does nothing. isSeq true skips the sequence check and is used by
	/// CheckSequenceFinished itself.
	/// </summary>
	public void SetActionComplete (JsonData actionData, bool isSeq)
	{
		if (actionData.ContainsKey ("isFinished") && (bool)actionData ["isFinished"])
			return;
		actionData ["isFinished"] = true;
		string type = actionData ["type"].ToString ();
		if(type == "Rescue") {
			// The rescue's index in rescuesData is found by NPC name and falls back to 0 when the
			// name is not there; that index also selects the icon to remove.
			int npcIndex = 0;
			string npcName = (string)actionData["target"]["name"];
			for(int i = 0; i < rescuesData.Count; i++) {
				string _npcName = (string)rescuesData[i]["name"];
				if(_npcName == npcName) {
					npcIndex = i;
					break;
				}
			}
			OnRescueChallengeComplete(actionData["target"], npcIndex);
			if(!ConfigManager.instance.npcData.ContainsString(npcName)) {
				ConfigManager.instance.npcData.Add(npcName);
				ConfigManager.SaveQuestData();
			}
		}else if(type == "Hunting") {
			// The hunting counter is removed so a later Hunting action for the same enemy starts
			// from 0.
			string targetName = actionData["target"]["name"].ToString();
			if(mainQuestData["hunting"].ContainsKey(targetName)) {
				mainQuestData["hunting"].Remove(targetName);
			}
		}else if(type == "SpawnBoss") {
			enableBoss = false;
		}else if(type == "ActiveSkill") {
			for(int i = 0; i < actionData["target"]["names"].Count; i++) {
				string targetSkillName = actionData["target"]["names"][i].ToString();
				int value = Character.instance.characterEquiment.totalEquipmentStats[targetSkillName].ToInt();
				if(mainQuestData["skills"].ContainsKey(targetSkillName)) {
					mainQuestData["skills"].Remove(targetSkillName);
				}
			}
		}
		GameManager.instance.questBoard.OnQuestActionComplete(actionData);
		if(!isSeq) {
			CheckSequenceFinished ();	
		}
	}

	/// <summary>
	/// Opens an action once and runs its opening effects; an action already open is left alone.
	/// </summary>
	public void SetOpenAction (JsonData actionData)
	{
		if (actionData.ContainsKey ("isOpen") && (bool)actionData ["isOpen"])
			return;
		actionData ["isOpen"] = true;
		
		string type = actionData ["type"].ToString ();
		// Spawned enemies complete the action at once. An arrow points at the returned object,
		// offset by its collider height times 120.
		if(type == "SpawnEnemies") {
			GameObject boss = Room.instance.SpawnEnemiesByData(actionData["target"]);
			if(boss != null) {
				ArrowIndicatorController.instance.AddArrowIndicatorByTarget(boss.transform, "creep", boss.GetComponent<BoxCollider2D>().size.y * 120);
			}
			SetActionComplete(actionData);
		}else if(type == "Hunting") {
			// Only a "current" room ties the action to a room; the kill counter for the enemy
			// always restarts at 0, so remaining starts at count.
			if(actionData["target"]["room"].ToString() == "current") {
				huntingRooms.Add(actionData, Room.instance.roomData);
			}
			int count = actionData["target"]["count"].ToInt();
			string name = (string)actionData["target"]["name"];
			int current = 0;
			
			if(mainQuestData["hunting"].ContainsKey(name)) {
				mainQuestData["hunting"][name] = current;
			}else {
				mainQuestData["hunting"][name] = new JsonData(current);
			}
			actionData["remaining"] = count - current;
			GameManager.instance.questBoard.UpdateRemainingValue(actionData);
		}else if(type == "Clear") {
			// Clear actions only track and show enemies when tied to the current room.
			if(actionData["target"]["room"].ToString() == "current") {
				huntingRooms.Add(actionData, Room.instance.roomData);
				actionData ["remaining"] = Room.instance.currentEnemyCount;
				Debug.Log("enemy count " + Room.instance.currentEnemyCount);
				GameManager.instance.questBoard.UpdateRemainingValue(actionData);
			}
		}else if(type == "Reward") {
			UpdateActionReward(actionData);
		}else if(type == "PlayCutScene") {
			UpdateActionPlayCutScene(actionData);
		}
	}

	/// <summary>
	/// Sets each open Rescue action's meetTalkId to the NPC name followed by "Help".
	/// </summary>
	public void ResetRescueActions() {
		CheckCurrentOpenActions ("Rescue", delegate(JsonData actionData) {
			string npcName = (string)actionData["target"]["name"];
			actionData["meetTalkId"] = npcName + "Help";
		});
	}

	/// <summary>
	/// Handles talking to an NPC and returns true when the interaction was used by a main quest.
	/// </summary>
	public bool OnInteractNPC(GameObject npc) {
		bool result = false;
		string npcName = npc.name;
		// Meeting a rescue NPC removes its meet talk and text from the action.
		CheckCurrentOpenActions("Rescue" , delegate(JsonData actionData) {
			string rescueNpcName = (string)actionData["target"]["name"];
			if(npcName == rescueNpcName) {
				actionData.Remove("meetTalkId");
				actionData.Remove("text");
			}
		});
		// Outside the base, an NPC already rescued does nothing more here.
		if (Room.instance.roomData.name != "Base" && ConfigManager.instance.npcData.ContainsString (npc.name))
			return result;

		if (mainQuestData != null) {
			int index = (int)mainQuestData ["index"];
			
			if (index >= 0 && index < ConfigManager.questsConfig.Count) {
				int seq = (int)mainQuestData ["seq"];
				// The quest giver of a quest not yet accepted plays the giver talk; accepting
				// happens when that talk reaches UpdateTalkAction.
				if (seq == -1) {
					string npcQuest = (string)mainQuestConfig ["npc"];
					if (npcQuest == npcName) {
						string talkId = (string)mainQuestConfig ["giver"];
						CutSceneScreen.instance.PlayTalking(talkId);
						return true;
					}
				}
			}
		}
		// A Talk action for this NPC plays its talk and completes when the talk ends. An NPC not
		// yet in npcData also has its tutorial hint hidden and its collider turned off.
		CheckCurrentOpenActions ("Talk", delegate(JsonData actionData) {
			JsonData actionTarget = actionData ["target"];
			string talkNpcName = (string)actionTarget ["npcName"];
			if (npcName == talkNpcName) {
				string talkId = (string)actionTarget ["talkId"];
				CutSceneScreen.instance.PlayTalking(talkId, delegate {
					SetActionComplete(actionData);
				});
				bool isContain = false;
				
				isContain = ConfigManager.instance.npcData.ContainsString (npcName);
				if (!isContain){
					CutSceneScreen.instance.HideTutorial(npc.transform);
					if(npc != null) {
						npc.GetComponent<Collider2D>().enabled = false;
					}
				}
				result = true;
			}
		});
		return result;
	}

	/// <summary>
	/// With a target, a death particle is spawned at it, the target is destroyed at half the
	/// particle lifetime, and the camera lock is released and complete is called at five sixths of
	/// it. Example: lifetime 1.2 s destroys the target at 0.6 s and calls back at 1.0 s. With no
	/// target, complete is called at once.
	/// </summary>
	public void PlayAnimDie(Transform target, System.Action complete) {
		if(target == null) {
			complete();
		}else {
			GameObject hitParticle = (GameObject)Instantiate (Character.instance.prefabParticleDie);
			hitParticle.SetSortingOrder(GUIManager.SORTING_ORDER_BULLET);
			float duration = hitParticle.GetComponent<ParticleSystem>().startLifetime;
			Destroy (hitParticle, duration);
			hitParticle.transform.position = target.transform.position;
			Destroy(target.gameObject, duration / 2);
			GameManager.instance.StartDelay(duration * 5 / 6, delegate {
				CameraController.instance.lockTargetCam = false;
				if(complete != null) {
					complete();
				}
			});
		}
	}

	/// <summary>
	/// Plays the optional saved talk and then the death effect, while the camera locks onto the
	/// NPC. The rescue entry and its icon are removed at rescueIndex and the current room is
	/// removed from rescueRooms.
	/// </summary>
	void OnRescueChallengeComplete(JsonData rescueData, int rescueIndex) {
		string npcName = rescueData["name"].ToString();
		Transform target = Room.instance.npcsGroup.FindChild(npcName);
		if(rescueData.ContainsKey("savedTalkId")) {
			string talkId = rescueData["savedTalkId"].ToString();
			CutSceneScreen.instance.PlayTalking(talkId, delegate {
				PlayAnimDie(target, delegate {
				});
			});
		}else {
			PlayAnimDie(target, delegate {
			});
		}
		// The lock is set after PlayAnimDie is started; PlayAnimDie releases it later.
		CameraController.instance.lockTargetCam = true;
		if(target != null) {
			CameraController.instance.targetCamPos = target.transform.position;
		}
		
		rescuesData.RemoveAt (rescueIndex);
		rescueRooms.Remove (Room.instance.roomData);
		GameObject icon = rescueIcons [rescueIndex];
		rescueIcons.RemoveAt (rescueIndex);
		Destroy (icon);
		SoundManager.instance.OnPlayerMoveToRoom (Room.instance.name, false);
	}

	/// <summary>
	/// Returns the loaded config for the quest at that index, not the working copy with its
	/// run-time flags.
	/// </summary>
	public JsonData GetMainQuestConfig (int index)
	{
		string questKey = ConfigManager.questsConfig.GetKeyByIndex (index);
		JsonData questData = ConfigManager.questsConfig [questKey];
		return questData;
	}

	public void CheckSideQuests()
	{

		
	}

	/// <summary>
	/// A side quest is complete when every goal's Quantity is 0 or less, and an empty goal set
	/// counts as complete. Its giver under npcGroup is then flagged; this method never clears that
	/// flag.
	/// </summary>
	public void CheckCurrentSideQuests()
	{
		if(currentQuestsData != null)
		{
			for (int i = 0; i < currentQuestsData.Count; i++) 
			{
				JsonData currentQuest = currentQuestsData[currentQuestsData.GetKeyByIndex(i)];
				string key = currentQuestsData.GetKeyByIndex (i);

				bool isCompleteQuest = true;
				
				for (int j = 0; j < currentQuest.Count; j++) 
				{
					if(currentQuest[currentQuest.GetKeyByIndex(j)]["Quantity"].ToFloat() > 0)
					{
						isCompleteQuest = false;
					}
				}

				if(isCompleteQuest)
				{
					string npcGiver = ConfigManager.sideQuestsConfig[key]["QuestGiver"].ToString();
					Transform questNPC = GameManager.instance.npcGroup.FindChild(npcGiver);
					if(questNPC != null)
					{
						questNPC.GetComponent<NPCBase>().isHaveCompletedQuest = true;
						questNPC.GetComponent<NPCBase>().SetCompletedSideQuest(key);
					}
				}
			}
		}
	}


	/// <summary>
	/// Uses the same completion rule as CheckCurrentSideQuests and returns the names as a JSON
	/// array.
	/// </summary>
	public JsonData GetCompletedSideQuests () {
		JsonData completedQuests = JsonMapper.ToObject("[]");
		if(currentQuestsData != null)
		{
			for (int i = 0; i < currentQuestsData.Count; i++) 
			{
				JsonData currentQuest = currentQuestsData[currentQuestsData.GetKeyByIndex(i)];
				string key = currentQuestsData.GetKeyByIndex (i);
				
				bool isCompleteQuest = true;
				
				for (int j = 0; j < currentQuest.Count; j++) 
				{
					if(currentQuest[currentQuest.GetKeyByIndex(j)]["Quantity"].ToFloat() > 0)
					{
						isCompleteQuest = false;
					}
				}
				
				if(isCompleteQuest)
				{
					completedQuests.Add(key);
				}
			}
		}
		return completedQuests;
	}

	/// <summary>
	/// Sets goals to absolute totals: new Quantity = configured goal − amount, so sending the same
	/// total again does not count twice. Example: goal 5 and a production level of 2 (amount 3)
	/// leave 2.
	/// </summary>
	public void UpdateBuildSideQuests(string targetName, string type, float amount, string lastHit)
	{
		if (currentQuestsData == null) {
			Debug.Log ("null");
			return;
		}
		for (int i = 0; i < currentQuestsData.Count; i++) 
		{
			JsonData currentQuest = currentQuestsData[currentQuestsData.GetKeyByIndex(i)];
			JsonData currentQuestConfig = ConfigManager.sideQuestsConfig[currentQuestsData.GetKeyByIndex(i)];
			for (int j = 0; j < currentQuest.Count; j++) 
			{
				// A goal matches by its own key, by key + "Total", or as an "anything" or
				// "anythingTotal" goal whose Type equals type.
				if(currentQuest.GetKeyByIndex(j) == targetName || 
				   currentQuest.GetKeyByIndex(j) == targetName + "Total" ||
				   ((currentQuest.GetKeyByIndex(j) == "anything" || currentQuest.GetKeyByIndex(j) == "anythingTotal") && 
				    type == currentQuest[currentQuest.GetKeyByIndex(j)]["Type"].ToString()))
				{
					// Goals already at 0 or below are left alone.
					if(currentQuest[currentQuest.GetKeyByIndex(j)]["Quantity"].ToFloat() > 0)
					{
						// Counts when only a weapon condition is set and lastHit contains it, when
						// only a room condition is set and the player is in that room, or when
						// neither condition is set.
						if((lastHit.Contains(currentQuestConfig["WeaponCondition"].ToString()) && currentQuestConfig["RoomCondition"].ToString() == string.Empty) ||	
						   (Room.instance.roomData.name == currentQuestConfig["RoomCondition"].ToString() && currentQuestConfig["WeaponCondition"].ToString() == string.Empty) ||
						   (currentQuestConfig["RoomCondition"].ToString() == string.Empty && currentQuestConfig["WeaponCondition"].ToString() == string.Empty))
						{
							float currentQuantity = currentQuestConfig["Goal"][currentQuest.GetKeyByIndex(j)]["Quantity"].ToFloat();
							currentQuantity -= amount;
							currentQuest[currentQuest.GetKeyByIndex(j)]["Quantity"] = currentQuantity;
							// Each matching goal refreshes the board, rechecks completion and
							// saves.
							GameManager.instance.questBoard.sideQuestGroup.UpdateSideQuestListData();
							GameManager.instance.questBoard.ShowQuestBoard();
							CheckCurrentSideQuests();
							ConfigManager.SaveQuestData();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Like UpdateBuildSideQuests, but it lowers the stored Quantity by amount. Example: 5 minus 1
	/// leaves 4. The value is not clamped, so it can go below 0, which still counts as complete.
	/// </summary>
	public void UpdateSideQuests(string targetName, string type, float amount, string lastHit = "")
	{
		if (currentQuestsData == null) {
			Debug.Log ("null");
			return;
		}
		for (int i = 0; i < currentQuestsData.Count; i++) 
		{
			JsonData currentQuest = currentQuestsData[currentQuestsData.GetKeyByIndex(i)];
			JsonData currentQuestConfig = ConfigManager.sideQuestsConfig[currentQuestsData.GetKeyByIndex(i)];
			for (int j = 0; j < currentQuest.Count; j++) 
			{
				if(currentQuest.GetKeyByIndex(j) == targetName || 
				   currentQuest.GetKeyByIndex(j) == targetName + "Total" ||
				   ((currentQuest.GetKeyByIndex(j) == "anything" || currentQuest.GetKeyByIndex(j) == "anythingTotal") && 
				    type == currentQuest[currentQuest.GetKeyByIndex(j)]["Type"].ToString()))
				{
					if(currentQuest[currentQuest.GetKeyByIndex(j)]["Quantity"].ToFloat() > 0)
					{
						if((lastHit.Contains(currentQuestConfig["WeaponCondition"].ToString()) && currentQuestConfig["RoomCondition"].ToString() == string.Empty) ||	
						   (Room.instance.roomData.name == currentQuestConfig["RoomCondition"].ToString() && currentQuestConfig["WeaponCondition"].ToString() == string.Empty) ||
						   (currentQuestConfig["RoomCondition"].ToString() == string.Empty && currentQuestConfig["WeaponCondition"].ToString() == string.Empty))
						{
							float currentQuantity = currentQuest[currentQuest.GetKeyByIndex(j)]["Quantity"].ToFloat();
							currentQuantity -= amount;
							currentQuest[currentQuest.GetKeyByIndex(j)]["Quantity"] = currentQuantity;
							GameManager.instance.questBoard.sideQuestGroup.UpdateSideQuestListData();
							GameManager.instance.questBoard.ShowQuestBoard();
							CheckCurrentSideQuests();
							ConfigManager.SaveQuestData();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// For each Build-type side quest, schedules updates 3 realtime seconds later that set the
	/// goals to absolute totals from the current constructions, matched by building key, "Total"
	/// key, "totalDefense" or "Toys" key.
	/// </summary>
	public void CheckBuildSideQuests()
	{
		if(currentQuestsData == null)
		{
			return;
		}
		
		for (int i = 0; i < currentQuestsData.Count; i++) 
		{
			string key = currentQuestsData.GetKeyByIndex(i);
			JsonData currentQuestConfig = ConfigManager.sideQuestsConfig[key];
			
			if(currentQuestConfig["QuestType"].ToString().Contains("Build")) {
				// The goal is copied through a JSON round trip, so the delayed callbacks read keys
				// from a copy that later changes do not affect.
				JsonData _questGoal = JsonMapper.ToObject(currentQuestConfig["Goal"].ToJson());
				
				JsonData productionData = ConfigManager.InventoryPlayerConfig["construction"]["Production"];
				JsonData defensiveData = ConfigManager.InventoryPlayerConfig["construction"]["Defensive"];
				
				for (int j = 0; j < _questGoal.Count; j++) 
				{
					if (productionData.ContainsKey(_questGoal.GetKeyByIndex(j)))
					{
						// The loop index is copied into x because the delegate runs after the loop
						// has moved on.
						int x = j;
						GameManager.instance.StartDelayRealtime(3, delegate {
							Debug.Log( _questGoal.GetKeyByIndex(x) + " LEVEL " + productionData[_questGoal.GetKeyByIndex(x)]["Level"].ToInt() );
							UpdateBuildSideQuests( _questGoal.GetKeyByIndex(x), "Production", productionData[_questGoal.GetKeyByIndex(x)]["Level"].ToInt() + 1, string.Empty);
						});
					}
					
					if (_questGoal.GetKeyByIndex(j).Contains("Total"))
					{
						if(_questGoal.GetKeyByIndex(j).Contains("anything")) {
							GameManager.instance.StartDelayRealtime(3, delegate {
								Debug.Log( "anythingTotal" + " - " + ConstructionManager.instance.GetTotalByType("Defensive") );
								UpdateBuildSideQuests("anythingTotal", "Defensive", ConstructionManager.instance.GetTotalByType("Defensive"), string.Empty);	
							});
						}else {
							for (int k = 0; k < defensiveData.Count; k++) 
							{
								if(_questGoal.GetKeyByIndex(j).Contains(defensiveData.GetKeyByIndex(k))) {
									int k1 = k;
									GameManager.instance.StartDelayRealtime(3, delegate {
										Debug.Log( defensiveData.GetKeyByIndex(k1) + " - Count : " + defensiveData[defensiveData.GetKeyByIndex(k1)]["Count"].ToInt() );
										UpdateBuildSideQuests( defensiveData.GetKeyByIndex(k1), "Defensive", defensiveData[defensiveData.GetKeyByIndex(k1)]["Count"].ToInt(), string.Empty);	
									});
								}
							}
						}
					}

					// Resetting the baseline keeps onDefenseChanges from adding the same defense
					// on top of the total sent here.
					if(_questGoal.GetKeyByIndex(j) == "totalDefense") {
						currentDefense = ConstructionManager.GetTotalDefense();
						GameManager.instance.StartDelayRealtime(3, delegate {
							Debug.Log( "totalDefense : " + ConstructionManager.GetTotalDefense());
							UpdateBuildSideQuests("totalDefense", "Defense", ConstructionManager.GetTotalDefense(), string.Empty);
						});
					}

					if (_questGoal.GetKeyByIndex(j).Contains("Toys"))
					{
						for (int k = 0; k < productionData.Count; k++) 
						{
							if(_questGoal.GetKeyByIndex(j).Contains(productionData.GetKeyByIndex(k))) {
								int x = j;
								int k1 = k;
								GameManager.instance.StartDelayRealtime(3, delegate {
									Debug.Log( _questGoal.GetKeyByIndex(x) + " : " + productionData[productionData.GetKeyByIndex(k1)]["Toys"].ToInt() );
									UpdateBuildSideQuests( _questGoal.GetKeyByIndex(x), "Production", productionData[productionData.GetKeyByIndex(k1)]["Toys"].ToInt(), string.Empty);
								});
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Starts a configured side quest that is not finished, replacing any progress it already has
	/// with a fresh copy of its Goal. Progress already made is then credited through delayed
	/// UpdateSideQuests calls 3 realtime seconds later, one block per QuestType.
	/// </summary>
	public void AddSideQuest(string questName)
	{
		if(ConfigManager.sideQuestsConfig.ContainsKey(questName) && !finishedQuestsData.ContainsString(questName))
		{
			JsonData sideQuestData = ConfigManager.sideQuestsConfig[questName];
			JsonData _questGoal = JsonMapper.ToObject(sideQuestData["Goal"].ToJson());
			
			currentQuestsData[questName] = _questGoal;
			
			Debug.Log ("Quest " + questName + " is added");
			
			
			
			if(sideQuestData["QuestType"].ToString().Contains("BossHunt"))
			{
				JsonData hunterList = ConfigManager.instance.questData["main"]["huntedBosses"];
				
				for (int j = 0; j < _questGoal.Count; j++) 
				{
					string goalKey = _questGoal.GetKeyByIndex(j);
					string goalType = _questGoal[goalKey]["Type"].ToString();
					int goalQuantity = _questGoal[goalKey]["Quantity"].ToInt();

					// An "anything" boss goal is credited in full once at least 7 bosses are
					// recorded in huntedBosses.
					if ((goalKey) == "anything" && goalType == "boss")
					{
						if (hunterList.Count >= 7) 
						{
							GameManager.instance.StartDelayRealtime(3, delegate {
								UpdateSideQuests (goalKey, goalType, goalQuantity, string.Empty);
							});
						}
					}
					
					else 
					{
						// Other boss goals drop the first four characters of the key to get the
						// enemy name, so keys must be at least four characters long.
						string enemyName = goalKey.Substring(4, goalKey.Length - 4);
						
						if (hunterList.ContainsKey(enemyName))
						{
							GameManager.instance.StartDelayRealtime(3, delegate {
								UpdateSideQuests (goalKey, goalType, goalQuantity, string.Empty);
							});
						}
					}
				}
			}
			if(sideQuestData["QuestType"].ToString().Contains("Craft"))
			{
				for (int j = 0; j < _questGoal.Count; j++) 
				{
					string goalKey = _questGoal.GetKeyByIndex(j);
					string goalType = _questGoal[goalKey]["Type"].ToString();

					// "Craft" is stripped from the start of the key; for example "CraftSword"
					// checks "Sword".
					string itemID = goalKey.Substring("Craft".Length, goalKey.Length - "Craft".Length);
					if (ConfigManager.instance.CheckCollectedEquipment(itemID))
					{
						GameManager.instance.StartDelayRealtime(3, delegate {
							UpdateSideQuests(goalKey, goalType, 1, string.Empty);
						});
					}

				}
			}

			if(sideQuestData["QuestType"].ToString().Contains("ObtainEquipment"))
			{
				for (int j = 0; j < _questGoal.Count; j++) 
				{
					string goalKey = _questGoal.GetKeyByIndex(j);
					string goalType = _questGoal[goalKey]["Type"].ToString();
					if (ConfigManager.instance.CheckCollectedEquipment(goalKey))
					{
						GameManager.instance.StartDelayRealtime(3, delegate {
							UpdateSideQuests(goalKey, goalType, 1, string.Empty);
						});
					}
					
				}
			}
			if(sideQuestData["QuestType"].ToString().Contains("ObtainBlueprint"))
			{
				for (int j = 0; j < _questGoal.Count; j++)
				{
					string goalKey = _questGoal.GetKeyByIndex(j);
					string goalType = _questGoal[goalKey]["Type"].ToString();


					// An "anything" blueprint goal is lowered by the total number of blueprints
					// collected; other keys drop "Blueprint" and count 1 if that blueprint is
					// collected.
					if(goalKey.Contains("anything")) {
						GameManager.instance.StartDelayRealtime(3, delegate {
							UpdateSideQuests(goalKey, goalType, ConfigManager.instance.GetTotalCollectedBlueprint(), string.Empty);
						});
					}else {
						string itemID = goalKey;
						if (itemID.Contains("Blueprint"))
							itemID = goalKey.Replace("Blueprint", string.Empty);

						if (ConfigManager.instance.CheckCollectedBlueprint(itemID))
						{
							GameManager.instance.StartDelayRealtime(3, delegate {
								UpdateSideQuests(goalKey, goalType, 1, string.Empty);
							});
						}
					}
				}
			}
			// Same scan as CheckBuildSideQuests, but through UpdateSideQuests, so the totals are
			// subtracted from the fresh goal.
			if(sideQuestData["QuestType"].ToString().Contains("Build")) {
				JsonData productionData = ConfigManager.InventoryPlayerConfig["construction"]["Production"];
				JsonData defensiveData = ConfigManager.InventoryPlayerConfig["construction"]["Defensive"];
				
				for (int j = 0; j < _questGoal.Count; j++) 
				{
					if (productionData.ContainsKey(_questGoal.GetKeyByIndex(j)))
					{
						int x = j;
						GameManager.instance.StartDelayRealtime(3, delegate {
							Debug.Log( _questGoal.GetKeyByIndex(x) + " LEVEL " + productionData[_questGoal.GetKeyByIndex(x)]["Level"].ToInt() );
							UpdateSideQuests( _questGoal.GetKeyByIndex(x), "Production", productionData[_questGoal.GetKeyByIndex(x)]["Level"].ToInt() + 1, string.Empty);
						});
					}
					
					if (_questGoal.GetKeyByIndex(j).Contains("Total")) 
					{
						if(_questGoal.GetKeyByIndex(j).Contains("anything")) {
							GameManager.instance.StartDelayRealtime(3, delegate {
								Debug.Log( "anythingTotal" + " - " + ConstructionManager.instance.GetTotalByType("Defensive") );
								UpdateSideQuests("anythingTotal", "Defensive", ConstructionManager.instance.GetTotalByType("Defensive"), string.Empty);	
							});
						}else {
							for (int k = 0; k < defensiveData.Count; k++) 
							{
								if(_questGoal.GetKeyByIndex(j).Contains(defensiveData.GetKeyByIndex(k))) {
									int k1 = k;
									GameManager.instance.StartDelayRealtime(3, delegate {
										Debug.Log( defensiveData.GetKeyByIndex(k1) + " - Count : " + defensiveData[defensiveData.GetKeyByIndex(k1)]["Count"].ToInt() );
										UpdateSideQuests( defensiveData.GetKeyByIndex(k1), "Defensive", defensiveData[defensiveData.GetKeyByIndex(k1)]["Count"].ToInt(), string.Empty);	
									});
								}
							}
						}
					}

					if(_questGoal.GetKeyByIndex(j) == "totalDefense") {
						currentDefense = ConstructionManager.GetTotalDefense();
						GameManager.instance.StartDelayRealtime(3, delegate {
							Debug.Log( "totalDefense : " + ConstructionManager.GetTotalDefense());
							UpdateSideQuests("totalDefense", "Defense", ConstructionManager.GetTotalDefense(), string.Empty);
						});
					}

					if (_questGoal.GetKeyByIndex(j).Contains("Toys"))
					{
						for (int k = 0; k < productionData.Count; k++) 
						{
							if(_questGoal.GetKeyByIndex(j).Contains(productionData.GetKeyByIndex(k))) {
								int x = j;
								int k1 = k;
								GameManager.instance.StartDelayRealtime(3, delegate {
									Debug.Log( _questGoal.GetKeyByIndex(x) + " : " + productionData[productionData.GetKeyByIndex(k1)]["Toys"].ToInt() );
									UpdateSideQuests( _questGoal.GetKeyByIndex(x), "Production", productionData[productionData.GetKeyByIndex(k1)]["Toys"].ToInt(), string.Empty);
								});
							}
						}
					}
				}
			}
			
			// Diary goals run for every quest type. "DiaryPaper" is credited in full while the
			// diary is empty, and any "diary" goal whose key is not in the diary is credited in
			// full.
			for (int j = 0; j < _questGoal.Count; j++) 
			{
				string goalKey = _questGoal.GetKeyByIndex(j);
				int goalQuantity = _questGoal[goalKey]["Quantity"].ToInt();

				if(goalKey == "DiaryPaper" && ConfigManager.InventoryPlayerConfig["diary"].Count <= 0)
				{ 
					GameManager.instance.StartDelayRealtime(3, delegate {
						UpdateSideQuests (goalKey, "activity", goalQuantity, string.Empty);
					});
				}
				
				else if( _questGoal[goalKey]["Type"].ToString() == "diary" && !ConfigManager.InventoryPlayerConfig["diary"].ContainsKey(goalKey)) 
				{
					GameManager.instance.StartDelayRealtime(3, delegate {
						UpdateSideQuests (goalKey, "diary", goalQuantity, string.Empty);
					});
				}
			}
			
			
			if(sideQuestData["QuestType"].ToString().Contains("UpgradeItem"))
			{
				for (int j = 0; j < _questGoal.Count; j++) 
				{
					string goalKey = _questGoal.GetKeyByIndex(j);
					string goalType = _questGoal[goalKey]["Type"].ToString();
					// Credits an upgrade goal when the player's current item of that type is at or
					// past the target in the upgrade order.
					if ( CheckUpgradedItem(goalKey, goalType))
					{
						GameManager.instance.StartDelayRealtime(3, delegate {
							UpdateSideQuests(goalKey, goalType, 1, string.Empty);
						});
					}
				}
			}
			
			newQuestData.Add(questName);

			
			GameManager.instance.questBoard.sideQuestGroup.InitSideQuestObject(questName);
			GameManager.instance.questBoard.sideQuestGroup.UpdateSideQuestListData();
			GameManager.instance.questBoard.ShowQuestBoard();
			ConfigManager.SaveQuestData();
			
		}else {
			Debug.Log("No quest available");
		}
	}

	/// <summary>
	/// Drops a side quest's progress without marking it finished, so GetSideQuests can offer it
	/// again.
	/// </summary>
	public void RemoveSideQuest(string questName)
	{
		if(currentQuestsData.ContainsKey(questName))
		{
			Debug.Log (currentQuestsData.Count);
			(currentQuestsData as IDictionary).Remove(questName);
			ConfigManager.SaveQuestData();
			GameManager.instance.questBoard.sideQuestGroup.RemoveSideQuestObject(questName);
			GameManager.instance.questBoard.sideQuestGroup.UpdateSideQuestListData();
			GameManager.instance.questBoard.ShowQuestBoard();
			ConfigManager.SaveQuestData();
		}
	}

	/// <summary>
	/// Moves a current side quest to finished, clears its giver's completed flag, refreshes the
	/// board, saves and updates achievements. The giver must exist under npcGroup.
	/// </summary>
	public void FinishedSideQuest(string questName)
	{
		if(currentQuestsData.ContainsKey(questName))
		{
			string questgiver = ConfigManager.sideQuestsConfig[questName]["QuestGiver"].ToString();
			NPCBase npcFinishQuest = GameManager.instance.npcGroup.FindChild(questgiver).GetComponent<NPCBase>();
			npcFinishQuest.isHaveCompletedQuest = false;
			npcFinishQuest.SetCompletedSideQuest(string.Empty);


			Debug.Log (questName + " is Finished");
			finishedQuestsData.Add(questName);
			(currentQuestsData as IDictionary).Remove(questName);
			GameManager.instance.questBoard.sideQuestGroup.RemoveSideQuestObject(questName);
			GameManager.instance.questBoard.sideQuestGroup.UpdateSideQuestListData();
			GameManager.instance.questBoard.ShowQuestBoard();
			ConfigManager.SaveQuestData();

			// The first-quest achievement counts every finished side quest; each giver's "all
			// quests" achievement counts only when the quest's config has "LastQuest".
			if(ConfigManager.achievementsData["currentAchievements"].ContainsKey("CompleteThe1stSideQuest")) {
				AchievementManager.instance.UpdateAchievement("CompleteThe1stSideQuest", 1);
			}
			if(questgiver == "Monger" && ConfigManager.achievementsData["currentAchievements"].ContainsKey("CompleteAllMongersSideQuests")) {
				if(ConfigManager.sideQuestsConfig[questName].ContainsKey("LastQuest")) {
					AchievementManager.instance.UpdateAchievement("CompleteAllMongersSideQuests", 1);
				}
			}else if(questgiver == "Pike" && ConfigManager.achievementsData["currentAchievements"].ContainsKey("CompleteAllPikesSideQuests")) {
				if(ConfigManager.sideQuestsConfig[questName].ContainsKey("LastQuest")) {
					AchievementManager.instance.UpdateAchievement("CompleteAllPikesSideQuests", 1);
				}
			}else if(questgiver == "Grendel" && ConfigManager.achievementsData["currentAchievements"].ContainsKey("CompleteAllGrendelsSideQuests")) {
				if(ConfigManager.sideQuestsConfig[questName].ContainsKey("LastQuest")) {
					AchievementManager.instance.UpdateAchievement("CompleteAllGrendelsSideQuests", 1);
				}
			}else if(questgiver == "Archie" && ConfigManager.achievementsData["currentAchievements"].ContainsKey("CompleteAllArchiesSideQuests")) {
				if(ConfigManager.sideQuestsConfig[questName].ContainsKey("LastQuest")) {
					AchievementManager.instance.UpdateAchievement("CompleteAllArchiesSideQuests", 1);
				}
			}else if(questgiver == "Pat" && ConfigManager.achievementsData["currentAchievements"].ContainsKey("CompleteAllPatsSideQuests")) {
				if(ConfigManager.sideQuestsConfig[questName].ContainsKey("LastQuest")) {
					AchievementManager.instance.UpdateAchievement("CompleteAllPatsSideQuests", 1);
				}
			}else if(questgiver == "Smythe" && ConfigManager.achievementsData["currentAchievements"].ContainsKey("CompleteAllSmythesSideQuests")) {
				if(ConfigManager.sideQuestsConfig[questName].ContainsKey("LastQuest")) {
					AchievementManager.instance.UpdateAchievement("CompleteAllSmythesSideQuests", 1);
				}
			}else if(questgiver == "Mantle" && ConfigManager.achievementsData["currentAchievements"].ContainsKey("CompleteAllMantlesSideQuests")) {
				if(ConfigManager.sideQuestsConfig[questName].ContainsKey("LastQuest")) {
					AchievementManager.instance.UpdateAchievement("CompleteAllMantlesSideQuests", 1);
				}
			}else if(questgiver == "Curio" && ConfigManager.achievementsData["currentAchievements"].ContainsKey("CompleteAllCuriosSideQuests")) {
				if(ConfigManager.sideQuestsConfig[questName].ContainsKey("LastQuest")) {
					AchievementManager.instance.UpdateAchievement("CompleteAllCuriosSideQuests", 1);
				}
			}else if(questgiver == "Nina" && ConfigManager.achievementsData["currentAchievements"].ContainsKey("CompleteAllNinasSideQuests")) {
				if(ConfigManager.sideQuestsConfig[questName].ContainsKey("LastQuest")) {
					AchievementManager.instance.UpdateAchievement("CompleteAllNinasSideQuests", 1);
				}
			}else if(questgiver == "RonTheFierce" && ConfigManager.achievementsData["currentAchievements"].ContainsKey("CompleteAllRonsSideQuests")) {
				if(ConfigManager.sideQuestsConfig[questName].ContainsKey("LastQuest")) {
					AchievementManager.instance.UpdateAchievement("CompleteAllRonsSideQuests", 1);
				}
			}

			SoundManager.Play3dSound (gameObject, "Sounds/SFX/achieved", false, true, 1);
		}
	}

	/// <summary>
	/// Unlocked when the condition is empty or names a finished side quest; an unknown quest name
	/// gives false.
	/// </summary>
	public bool checkUnlockCondition(string questName)
	{
		if(ConfigManager.sideQuestsConfig.ContainsKey(questName))
		{
			JsonData sideQuestData = ConfigManager.sideQuestsConfig[questName];
			
			string unlockCondition = sideQuestData["UnlockCondition"].ToString();

			if(finishedQuestsData.ContainsString(unlockCondition) || unlockCondition == string.Empty)
			{
				return true;
			}
		}
		return false;
	}


	/// <summary>
	/// Only logs each configured side quest and whether it belongs to this giver and is not
	/// finished; nothing changes.
	/// </summary>
	public void ShowSideQuests(string npcName)
	{
		for (int i = 0; i < ConfigManager.sideQuestsConfig.Count; i++) 
		{
			JsonData sideQuests = ConfigManager.sideQuestsConfig[ConfigManager.sideQuestsConfig.GetKeyByIndex(i)];
			string sideQuestName = ConfigManager.sideQuestsConfig.GetKeyByIndex(i).ToString();
			Debug.Log (sideQuestName);
			if(sideQuests["QuestGiver"].ToString() == npcName && !finishedQuestsData.ContainsString(sideQuestName))
			{
				Debug.Log(sideQuests["DisplayName"]);
			}
			else
			{
				Debug.Log(sideQuestName + " is finished or isn't unlocked");
			}
		}
	}

	/// <summary>
	/// Returns the first side quest in config order from this giver that is neither current nor
	/// finished and is unlocked, or an empty string when there is none.
	/// </summary>
	public string GetSideQuests (string npcName) {
		for (int i = 0; i < ConfigManager.sideQuestsConfig.Count; i++) 
		{
			JsonData sideQuests = ConfigManager.sideQuestsConfig[ConfigManager.sideQuestsConfig.GetKeyByIndex(i)];
			string sideQuestName = ConfigManager.sideQuestsConfig.GetKeyByIndex(i).ToString();
			if(sideQuests["QuestGiver"].ToString() == npcName && !currentQuestsData.ContainsKey(sideQuestName) && 
			   !finishedQuestsData.ContainsString(sideQuestName) && checkUnlockCondition(sideQuestName))
			{
				return sideQuestName;
			}
		}

		return string.Empty;
	}

	public string GetDisplayName(string questName) {

		JsonData sideQuests = ConfigManager.DescConfig["sideQuest"][questName];
		return sideQuests["DisplayName"].ToString();
	}

	public void QuestReward(JsonData _rewardData)
	{

	}

	/// <summary>
	/// Only a "Coin" reward is granted here, as bonus gold; any other reward key is just logged.
	/// </summary>
	public void SideQuestReward(string questName)
	{
		JsonData sideQuestData = ConfigManager.sideQuestsConfig[questName];
		
		JsonData rewardData = sideQuestData["Reward"];
		
		for (int i=0; i<rewardData.Count; i++)
		{	
			string rewardKey =  rewardData.GetKeyByIndex(i);
			
			string rewardType = rewardData[rewardData.GetKeyByIndex(i)]["Type"].ToString();
			int amount = rewardData[rewardData.GetKeyByIndex(i)]["Quantity"].ToInt();
			
			
			if("Coin" == rewardKey)
			{
				GameManager.instance.SetBonusGold(amount);
			}

			else
			{
				Debug.Log ("Obtain " + rewardKey + " x " + amount);
			}
		}
	}

	/// <summary>
	/// Looks up the quest's talkID and returns that dialogue's talks from the cut-scene config.
	/// </summary>
	public JsonData GetQuestDialogues(string questName)
	{
		string talkID = ConfigManager.sideQuestsConfig[questName]["talkID"].ToString();
		Debug.Log(talkID);
		return ConfigManager.cutSceneConfig["talkingDialogues"][talkID]["talks"];
	}

	public JsonData GetCurrentQuestsData() {
		return currentQuestsData;
	}

	public JsonData GetFinishedQuestsData() {
		return finishedQuestsData;
	}

	/// <summary>
	/// Places the icon at the room centre in cells times 10. Example: posX 4, width 2, posY 0,
	/// height 2 give (50, 10, 0).
	/// </summary>
	public GameObject CreateIconInMap(RoomData _roomData, string iconName) {
		Transform icon = Instantiate(npcMiniIcon) as Transform;
		icon.GetComponentInChildren<UISprite>().spriteName = iconName;
		icon.parent = GUIManager.instance.miniMaps[0].transform.FindChild("Draggable").FindChild("RoomGroup").FindChild("IconGroup");
		icon.localScale = Vector3.one;
		icon.localPosition = new Vector3(_roomData.posX + _roomData.width / 2, _roomData.posY + _roomData.height / 2, 0) * 10;
		return icon.gameObject;
	}

	/// <summary>
	/// Runs every frame while the goal's Quantity is not 0. The first pass chooses a room, marks it
	/// on the minimap and hooks player death; later passes spawn the enemy when the player enters
	/// that room.
	/// </summary>
	public void QuestQualityAssurance()
	{
		if(currentQuestsData.ContainsKey("QualityAssurance"))
		{
			if(currentQuestsData["QualityAssurance"]["PrimeSpaceMarine"]["Quantity"].ToInt() != 0)
			{
				string key = "QualityAssurance";
				
				if(!sideQuestStarteds.ContainsKey(key))
				{
					sideQuestStarteds[key] = false;
					
					RoomData _roomData = new RoomData();
					
					// Asks the map for a "Garden" room with 3 as the second argument. A null
					// result is only logged, and the minimap lookup just below would then receive
					// null.
					_roomData = Map.instance.GetRoomByTypeFromBase("Garden", 3);
					
					if(_roomData == null)
					{
						Debug.Log("Cant Get RomData");
					}
					
					sideQuestRooms[key] = _roomData;
					UnityEngine.GameObject bg = null;
					Map.instance.miniMap.GetRoomObjectByData(sideQuestRooms[key]).gameObject.SetActive(true);
					sideQuestIcons[key] = GameManager.instance.CreateIconInMap(sideQuestRooms[key], "enemy_SpaceMarine");
					bg = GameManager.instance.CreateIconInMap(sideQuestRooms[key], "white_cell");
					UISprite bgSprite = bg.GetComponent<UISprite>();
					bgSprite.SetDimensions(sideQuestRooms[key].width * (int)Map.blockSize - 1, sideQuestRooms[key].height * (int)Map.blockSize - 1);
					bgSprite.color = new Color(1, 1, 0, 0.3f);
					TweenAlpha tween = bg.AddComponent<TweenAlpha>();
					tween.from = 0.4f;
					tween.to = 0.2f;
					tween.duration = 0.5f;
					tween.style = UITweener.Style.PingPong;
					bg.transform.parent = sideQuestIcons[key].transform;
					// On death a started encounter removes the quest and its markers; one not
					// started only forgets its room so it is chosen again. The handler is added
					// each time a room is chosen.
					Character.instance.onCharacterDie += delegate {
						if(sideQuestStarteds.ContainsKey(key)) {
							if(sideQuestStarteds[key] == true) {
								RemoveSideQuest(key);
								if(sideQuestIcons.ContainsKey(key) && sideQuestIcons[key] != null) {
									Destroy (sideQuestIcons[key].gameObject);
									sideQuestIcons.Remove(key);
								}
								if(sqIndicators.ContainsKey(key) && sqIndicators[key] != null) {
									Destroy (sqIndicators[key]);
									sqIndicators.Remove(key);
								}
								sideQuestRooms.Remove(key);
								sideQuestStarteds.Remove(key);
							}else {
								sideQuestStarteds.Remove(key);
							}
						}
					};
				}else if(sideQuestStarteds[key] == false)
				{
					if(Room.instance.roomData == sideQuestRooms[key]) 
					{
						if(!sideQuestStarteds[key])
						{
							if(!protectNPCs.ContainsKey(key)) {
								Debug.Log(key + " - found quest room");
								bool isOut;
								// This position is not used by the spawn below.
								Vector3 chessPosition = Room.instance.GetRandomChessPosition(true, out isOut,true);

								JsonData enemyData = new JsonData();
								enemyData["name"] = "PrimeSpaceMarine";
								enemyData["count"] = 1;
								GameObject obj = Room.instance.SpawnEnemiesByData(enemyData);
								// The encounter counts as started only when the spawn returned an
								// object; otherwise the next frame tries again.
								if(obj != null) {
									CutSceneScreen.instance.ForcusCameraToTransform(null, obj.transform);
									sideQuestStarteds[key] = true;
								}
								if(sideQuestIcons.ContainsKey(key) && sideQuestIcons[key] != null)
								{
									Destroy (sideQuestIcons[key].gameObject);
									sideQuestIcons.Remove(key);
								}
							}
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Runs every frame. The first pass starts a 300-second countdown and sets the goal to 7. While
	/// progress is between 1 and 6 the countdown runs and a clock shows it rounded up, for example
	/// 12.3 shows 13. When it passes 0 the goal goes back to 7 and the clock is removed.
	/// </summary>
	public void QuestAWarriorsTrials()
	{
		if(  currentQuestsData.ContainsKey("AWarriorsTrials"))
		{
			if(!countData.ContainsKey("AWarriorsTrials")) {
				countData["AWarriorsTrials"] = (JsonData)(5*60);
				currentQuestsData["AWarriorsTrials"]["anything"]["Quantity"] = (JsonData)(7);
				Debug.Log("init");
				GameManager.instance.questBoard.sideQuestGroup.UpdateSideQuestListData();
			}else {
				if(currentQuestsData["AWarriorsTrials"]["anything"]["Quantity"].ToInt() < 7 && currentQuestsData["AWarriorsTrials"]["anything"]["Quantity"].ToInt() > 0)
				{
					float count = countData["AWarriorsTrials"].ToFloat();
					count -= Time.deltaTime;
					countData["AWarriorsTrials"] = (JsonData)(count);
					if(!sqClocks.ContainsKey("AWarriorsTrials") || sqClocks["AWarriorsTrials"] == null) {
						sqClocks["AWarriorsTrials"] = GUIManager.instance.InitClock( (float)(5 * 60) );
						sqClocks["AWarriorsTrials"].SetActive(true);
					}
					sqClocks["AWarriorsTrials"].GetComponent<ChallengeClock>().clockLabel.text = "" + Mathf.Ceil(count);
					if(count < 0) {
						currentQuestsData["AWarriorsTrials"]["anything"]["Quantity"] = (JsonData)(7);
						if(sqClocks["AWarriorsTrials"] != null) {
							Destroy(sqClocks["AWarriorsTrials"]);
						}
						GameManager.instance.questBoard.sideQuestGroup.UpdateSideQuestListData();
						GameManager.instance.questBoard.ShowQuestBoard();
					}
				}else if(currentQuestsData["AWarriorsTrials"]["anything"]["Quantity"].ToInt() == 7) {
					countData["AWarriorsTrials"] = (JsonData)(5*60);
				}else if(currentQuestsData["AWarriorsTrials"]["anything"]["Quantity"].ToInt() == 0) {
					if(sqClocks["AWarriorsTrials"] != null) {
						Destroy(sqClocks["AWarriorsTrials"]);
					}
				}
			}
		}
	}

	/// <summary>
	/// Runs every frame for a DefendNPC quest until its Quantity is 0. The first pass chooses the
	/// room from DefendRoom and Distance, marks it and hooks player death. In the room the NPC is
	/// spawned and talking to it starts the fight. Clearing the room wins, and leaving it during
	/// the fight fails the quest.
	/// </summary>
	public void QuestDefend(string thisQuestName, string npcName)
	{
		if(currentQuestsData.ContainsKey(thisQuestName))
		{
			if(currentQuestsData[thisQuestName]["DefendNPC"]["Quantity"].ToInt() != 0)
			{
				if(!sideQuestStarteds.ContainsKey(thisQuestName))
				{
					sideQuestStarteds[thisQuestName] = false;
					
					RoomData _roomData = new RoomData();

					Debug.Log(ConfigManager.sideQuestsConfig[thisQuestName]["DefendRoom"].ToString());

					_roomData = Map.instance.GetRoomByTypeWithLevel(ConfigManager.sideQuestsConfig[thisQuestName]["DefendRoom"].ToString(), ConfigManager.sideQuestsConfig[thisQuestName]["Distance"].ToInt());
					
					if(_roomData == null)
					{
						Debug.Log("Cant Get RomData");
					}
					
					sideQuestRooms[thisQuestName] = _roomData;
					
					Map.instance.miniMap.GetRoomObjectByData(sideQuestRooms[thisQuestName]).gameObject.SetActive(true);
					sideQuestIcons[thisQuestName] = GameManager.instance.CreateIconInMap(sideQuestRooms[thisQuestName], "npc_" +  npcName);
					UnityEngine.GameObject bg = GameManager.instance.CreateIconInMap(sideQuestRooms[thisQuestName], "white_cell");
					UISprite bgSprite = bg.GetComponent<UISprite>();
					bgSprite.SetDimensions(sideQuestRooms[thisQuestName].width * (int)Map.blockSize - 1, sideQuestRooms[thisQuestName].height * (int)Map.blockSize - 1);
					bgSprite.color = new Color(1, 1, 0, 0.3f);
					TweenAlpha tween = bg.AddComponent<TweenAlpha>();
					tween.from = 0.4f;
					tween.to = 0.2f;
					tween.duration = 0.5f;
					tween.style = UITweener.Style.PingPong;
					bg.transform.parent = sideQuestIcons[thisQuestName].transform;
					// On death a running defense removes the quest and every object of it; one not
					// started only forgets its room.
					Character.instance.onCharacterDie += delegate {
						if(sideQuestStarteds.ContainsKey(thisQuestName)) {
							if(sideQuestStarteds[thisQuestName] == true) {
								RemoveSideQuest(thisQuestName);
								if(protectNPCs.ContainsKey(thisQuestName) && protectNPCs[thisQuestName] != null) {
									Destroy (protectNPCs[thisQuestName].gameObject);
									protectNPCs.Remove(thisQuestName);
								}
								if(sideQuestIcons.ContainsKey(thisQuestName) && sideQuestIcons[thisQuestName] != null) {
									Destroy (sideQuestIcons[thisQuestName].gameObject);
									sideQuestIcons.Remove(thisQuestName);
								}
								if(sqIndicators.ContainsKey(thisQuestName) && sqIndicators[thisQuestName] != null) {
									Destroy (sqIndicators[thisQuestName]);
									sqIndicators.Remove(thisQuestName);
								}
								if(sqClocks.ContainsKey(thisQuestName) && sqClocks[thisQuestName] != null) {
									Destroy (sqClocks[thisQuestName]);
									sqClocks.Remove(thisQuestName);
								}
								if(sqEnemiesCount.ContainsKey(thisQuestName) && sqEnemiesCount[thisQuestName] != null) {
									Destroy (sqEnemiesCount[thisQuestName]);
									sqEnemiesCount.Remove(thisQuestName);
								}
								sideQuestRooms.Remove(thisQuestName);
								sideQuestStarteds.Remove(thisQuestName);
								countData.Remove(thisQuestName);
							}else {
								sideQuestStarteds.Remove(thisQuestName);
							}
						}
					};
				}
				if(Room.instance.roomData == sideQuestRooms[thisQuestName])
				{
					// Spawns the NPC once per attempt at a random position with a random greeting;
					// talking to it calls StartDefendQuest.
					if(!sideQuestStarteds[thisQuestName] && !protectNPCs.ContainsKey(thisQuestName))
					{
						if(npcName != null && npcName != string.Empty) {
							Debug.Log(thisQuestName + " - found quest room");
							bool isOut;
							Vector3 chessPosition = Room.instance.GetRandomChessPosition(true, out isOut,true);
							protectNPCs[thisQuestName] = Room.instance.SpawnDefendNPC(npcName, chessPosition);
							JsonData templates = ConfigManager.cutSceneConfig["DefendNPC"]["GreetingTalk"];
							string templateKey = (string)templates[Random.Range(0, templates.Count)];
							CutSceneScreen.instance.ForcusCameraToTransform(templateKey, protectNPCs[thisQuestName].transform);
							NPCBase npc = protectNPCs[thisQuestName].GetComponent<NPCBase>();
							npc.onInteractNPC += delegate {
								StartDefendQuest(thisQuestName);
							};
						}
					}else if(protectNPCs[thisQuestName].activeSelf == false) {
						protectNPCs[thisQuestName].SetActive(true);
					}
					if(sideQuestStarteds[thisQuestName] && sqEnemiesCount[thisQuestName] != null) {
						sqEnemiesCount[thisQuestName].GetComponent<ChallengeGoalsCount>().goalLabel.text = Room.instance.currentEnemyCount.ToString();
						
						// Zero enemies is a win: success talk, camera lock, goal set to 0, then
						// the NPC's death effect and cleanup of all the quest's objects.
						if(Room.instance.currentEnemyCount == 0) {
							int id = Random.Range(0,ConfigManager.cutSceneConfig["DefendNPC"]["SuccessTalk"].Count);
							CutSceneScreen.instance.ShowTutorial(ConfigManager.cutSceneConfig["DefendNPC"]["SuccessTalk"][id].ToString(), 
							                                     protectNPCs[thisQuestName].gameObject.transform, 3);
							CameraController.instance.lockTargetCam = true;
							CameraController.instance.targetCamPos = protectNPCs[thisQuestName].transform.position;
							JsonData templates = ConfigManager.cutSceneConfig["DefendNPC"]["SuccessTalk"];
							string templateKey = (string)templates[Random.Range(0, templates.Count)];
							CutSceneScreen.instance.ForcusCameraToTransform(templateKey, protectNPCs[thisQuestName].transform);
							currentQuestsData[thisQuestName]["DefendNPC"]["Quantity"] = 0;
							
							GameManager.instance.questBoard.sideQuestGroup.UpdateSideQuestListData();
							GameManager.instance.questBoard.ShowQuestBoard();
							instance.PlayAnimDie(protectNPCs[thisQuestName].transform, delegate {
								if(protectNPCs.ContainsKey(thisQuestName) && protectNPCs[thisQuestName] != null) {
									Destroy (protectNPCs[thisQuestName].gameObject);
									protectNPCs.Remove(thisQuestName);
								}
								if(sideQuestIcons.ContainsKey(thisQuestName) && sideQuestIcons[thisQuestName] != null) {
									Destroy (sideQuestIcons[thisQuestName].gameObject);
									sideQuestIcons.Remove(thisQuestName);
								}
								if(sqIndicators.ContainsKey(thisQuestName) && sqIndicators[thisQuestName] != null) {
									Destroy (sqIndicators[thisQuestName]);
									sqIndicators.Remove(thisQuestName);
								}
								if(sqClocks.ContainsKey(thisQuestName) && sqClocks[thisQuestName] != null) {
									Destroy (sqClocks[thisQuestName]);
									sqClocks.Remove(thisQuestName);
								}
								if(sqEnemiesCount.ContainsKey(thisQuestName) && sqEnemiesCount[thisQuestName] != null) {
									Destroy (sqEnemiesCount[thisQuestName]);
									sqEnemiesCount.Remove(thisQuestName);
								}
								sideQuestRooms.Remove(thisQuestName);
								sideQuestStarteds.Remove(thisQuestName);
								countData.Remove(thisQuestName);
							});
							// Cleared at once so the win is not handled again while the death
							// effect plays.
							sideQuestStarteds[thisQuestName] = false;
						}
					}
				}
				else if(sideQuestStarteds[thisQuestName] == true)
				{
					Debug.Log("Left room");
					RemoveSideQuest(thisQuestName);
					if(protectNPCs.ContainsKey(thisQuestName) && protectNPCs[thisQuestName] != null) {
						Destroy (protectNPCs[thisQuestName].gameObject);
						protectNPCs.Remove(thisQuestName);
					}
					if(sideQuestIcons.ContainsKey(thisQuestName) && sideQuestIcons[thisQuestName] != null) {
						Destroy (sideQuestIcons[thisQuestName].gameObject);
						sideQuestIcons.Remove(thisQuestName);
					}
					if(sqIndicators.ContainsKey(thisQuestName) && sqIndicators[thisQuestName] != null) {
						Destroy (sqIndicators[thisQuestName]);
						sqIndicators.Remove(thisQuestName);
					}
					if(sqClocks.ContainsKey(thisQuestName) && sqClocks[thisQuestName] != null) {
						Destroy (sqClocks[thisQuestName]);
						sqClocks.Remove(thisQuestName);
					}
					if(sqEnemiesCount.ContainsKey(thisQuestName) && sqEnemiesCount[thisQuestName] != null) {
						Destroy (sqEnemiesCount[thisQuestName]);
						sqEnemiesCount.Remove(thisQuestName);
					}
					sideQuestRooms.Remove(thisQuestName);
					sideQuestStarteds.Remove(thisQuestName);
					countData.Remove(thisQuestName);
				}else if(protectNPCs.ContainsKey(thisQuestName) && protectNPCs[thisQuestName] != null) {
					protectNPCs[thisQuestName].SetActive(false);
				}
			}
			
		}
	}

	/// <summary>
	/// Starts the defense: goal talk, started flag, an enemy-count widget set to the current count,
	/// and EnemiesNumber enemies spawned.
	/// </summary>
	void StartDefendQuest(string questName) {
		Debug.Log( questName + " : interact DefendNPC" + protectNPCs[questName]);
		JsonData templates = ConfigManager.cutSceneConfig["DefendNPC"]["GoalTalk"];
		string templateKey = (string)templates[Random.Range(0, templates.Count)];
		CutSceneScreen.instance.ForcusCameraToTransform(templateKey, protectNPCs[questName].gameObject.transform);
		sideQuestStarteds[questName] = true;
		
		sqEnemiesCount[questName] = GUIManager.instance.InitGoals(Room.instance.currentEnemyCount);
		
		sqEnemiesCount[questName].SetActive(true);
		JsonData enemyData = new JsonData();
		enemyData["count"] = ConfigManager.sideQuestsConfig[questName]["EnemiesNumber"].ToInt();

		Room.instance.SpawnEnemiesByData(enemyData);

		if(protectNPCs[questName] != null) {
			// Forces a trigger exit and turns off the collider so the NPC cannot be interacted
			// with again during the fight.
			protectNPCs[questName].GetComponent<InteractiveObject>().OnTriggerExit2D(Character.instance.GetComponent<Collider2D>());
			protectNPCs[questName].GetComponent<Collider2D>().enabled = false;
		}
	}
	
	/// <summary>
	/// Puts every goal still above 0 back to its configured quantity; goals already completed keep
	/// their state.
	/// </summary>
	public void resetSideQuest(string questName)
	{
		if(currentQuestsData.ContainsKey(questName) )
		{
			Debug.Log("RESET " + questName);
			
			for (int i = 0; i < currentQuestsData[questName].Count; i++) 
			{
				string key = currentQuestsData[questName].GetKeyByIndex(i);
				if(currentQuestsData[questName][key]["Quantity"].ToInt() > 0)
				{
					currentQuestsData[questName][key]["Quantity"] = ConfigManager.sideQuestsConfig[questName]["Goal"][key]["Quantity"].ToInt();
				}
			}
		}
	}

	/// <summary>
	/// Compares the positions in upgradesConfig of the player's first inventory item of that type
	/// and of the target. Example: 3 against 2 gives true. It needs at least one item of that type
	/// in the inventory.
	/// </summary>
	bool CheckUpgradedItem(string itemId, string itemType)
	{
		string currentItemID = ConfigManager.InventoryPlayerConfig["inventory"][itemType].GetKeyByIndex(0);
		Debug.Log("CR : " + currentItemID + " - " + ConfigManager.upgradesConfig[itemType].GetIndexByKey(currentItemID));
		Debug.Log( itemId + " - " + ConfigManager.upgradesConfig[itemType].GetIndexByKey(itemId) );
		if(ConfigManager.upgradesConfig[itemType].GetIndexByKey(currentItemID) >= ConfigManager.upgradesConfig[itemType].GetIndexByKey(itemId))
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// True when any current side quest has a goal under exactly this key.
	/// </summary>
	public bool CheckContainGoal(string checkKey)
	{
		for (int i = 0; i < currentQuestsData.Count; i++) 
		{
			string key = currentQuestsData.GetKeyByIndex(i);
			JsonData questGoal = currentQuestsData[key];
			for (int j = 0; j < questGoal.Count; j++) 
			{
				if(checkKey == questGoal.GetKeyByIndex(j))
				{
					Debug.Log("CONTAINS " + checkKey);
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Saves quest progress on exit, so changes made since the last save are kept.
	/// </summary>
	void OnApplicationQuit() {
		ConfigManager.SaveQuestData ();
	}
}
