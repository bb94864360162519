using LitJson;
using UnityEngine;
using Xunit;

public class QuestTests : GameTest
{
	static JsonData main { get { return ConfigManager.instance.questData["main"]; } }
	static JsonData sideQuests { get { return ConfigManager.instance.questData["sideQuests"]; } }
	static GameObject pike { get { return GameManager.instance.GetNPC("Pike").gameObject; } }

	/// <summary>
	/// Starts the game with the slot (a new game unless saved) and the scene parts QuestManager's paths
	/// reach, holding only the references they read: the quest board (GameManager.questBoard) and its
	/// item prefabs, the cut-scene screen's talk, the player it locks (its Start hides it), the
	/// minimap, the tutorial manager StartGame adds, the npc group with Pike (hidden) and the base room.
	/// </summary>
	void StartQuests()
	{
		StartGame();
		LoadSlot();
		GameObject player = new GameObject("Character");
		player.AddComponent<CharController>();
		player.AddComponent<Character>();
		Child(player, "Model").AddComponent<SpriteRenderer>();
		GameManager.instance.blopShadowPref = StandIn.NewPrefab("BlopShadow");
		GameManager.instance.blopShadowPref.AddComponent<SpriteRenderer>();
		TutorialManager.instance = GameManager.instance.gameObject.AddComponent<TutorialManager>();
		CutSceneScreen.playedCutscene = true; // the intro played at boot
		ScenePrefabs.Talks(new GameObject("CutSceneScreen").AddComponent<CutSceneScreen>());
		GameManager.instance.keyGroup = new GameObject("KeyGroup").transform;
		new GameObject("MiniMap").AddComponent<MiniMap>();
		GameManager.instance.npc = new GameObject("npcGroup");
		GameManager.instance.npcGroup = GameManager.instance.npc.transform;
		GameObject npc = Child(GameManager.instance.npc, "Pike");
		npc.SetActive(false); // its status icons are UI
		npc.AddComponent<NPCBase>();
		npc.AddComponent<BoxCollider2D>();

		ScenePrefabs.QuestBoard();
		ConstructionManager.instance.ConstructionData = ConfigManager.InventoryPlayerConfig["construction"]; // as the base room's Init does
		EnterRoom("Base");
		StandIn.Frame();
	}

	/// <summary>
	/// The giver's interaction and the reward popup it opens (the GUI/QuestRewardBoard prefab): the
	/// NPC manager, the GUI manager and camera the popup reaches (their Awake only: their Start sets
	/// up screens and image effects the job does not read), the gold effect and the run's GameData.
	/// </summary>
	static void AddRewardScreen()
	{
		UIRoot root = GameManager.instance.uiRoot = new GameObject("UI Root").AddComponent<UIRoot>();
		new GameObject("Camera").AddComponent<Camera>().gameObject.AddComponent<CameraController>().enabled = false;
		GameObject guiObject = Child(root.gameObject, "GUIManager");
		guiObject.SetActive(false);
		GUIManager gui = guiObject.AddComponent<GUIManager>();
		gui.enabled = false;
		gui.rootSize = guiObject.AddComponent<UIWidget>();
		gui.uiCamera = guiObject.AddComponent<UICamera>();
		gui.miniMaps = new GameObject[] { guiObject };
		gui.screenContainer = guiObject;
		gui.uiRootBackground = new GameObject("UI Root Background");
		Child(gui.uiRootBackground, "BackgroundContainer").AddComponent<KeepPosition>();
		gui.screenFloorBackground = Child(gui.uiRootBackground, "FloorBG").AddComponent<UISprite>();
		gui.listMenuBackground = Child(gui.uiRootBackground, "BackgroundDim").AddComponent<UISprite>();
		guiObject.SetActive(true);
		new GameObject("NPCManager").AddComponent<NPCManager>();
		UIIngame.instance.goldLabel.gameObject.AddComponent<TweenNumericText>();
		UIIngame.instance.goldLabelPlusPrefab = StandIn.NewPrefab("GoldPlus");
		UIIngame.instance.goldLabelPlusPrefab.AddComponent<UILabel>();
		UIIngame.instance.goldLabelPlusPrefab.AddComponent<UpAndGone>();
		new GameData();
		QuestRewardGroup rewards = Resources.Load<GameObject>("GUI/QuestRewardBoard").AddComponent<QuestRewardGroup>();
		rewards.btnAccept = Child(rewards.gameObject, "Accept");
		rewards.lbDesc = Child(rewards.gameObject, "Desc").AddComponent<UILabel>();
		rewards.grid = Child(rewards.gameObject, "Grid").AddComponent<UIGrid>();
		ListItem item = StandIn.NewPrefab("RewardItem").AddComponent<ListItem>();
		item.topLabel = Child(item.gameObject, "TopLabel").AddComponent<UILabel>();
		item.icon = Child(item.gameObject, "Icon").AddComponent<UISprite>();
		GameObject toggle = Child(item.gameObject, "Toggle");
		Child(toggle, "Select");
		Child(toggle, "Deselect");
		rewards.itemPrefab = item.gameObject;
		StandIn.Frame();
	}

	/// <summary>The main quest runs as EnableQuestManager leaves it once the start cut-scene is over.</summary>
	static void EnableMainQuest()
	{
		if (!ConfigManager.IsEnabledMainQuest()) ConfigManager.SetEnableMainQuest();
		GameManager.instance.questManager.enabled = true;
		StandIn.Run(0.5f);
	}

	/// <summary>A room the map loads becomes the current one, and its Start tells the quests.</summary>
	static void EnterRoom(string name)
	{
		Room room = StandIn.NewPrefab(name).AddComponent<Room>();
		room.roomData = new RoomData(name);
		Room.instance = room;
		QuestManager.instance.UpdateMoveToRoomAction();
	}

	/// <summary>Jump runs the talk on screen to its end.</summary>
	static void EndTalk()
	{
		for (int i = 0; i < 6; i++) Tap(KeyCode.Space);
		Assert.False(CutSceneScreen.instance.dialogsGroup.activeSelf);
	}

	static void AssertStep(int index, int seq)
	{
		Assert.Equal(index, (int)main["index"]);
		Assert.Equal(seq, (int)main["seq"]);
	}

	[Fact]
	public void MainQuestOpensItsFirstSequenceAndMovesOnAsItsActionsComplete()
	{
		StartQuests();
		EnableMainQuest();
		QuestManager quests = QuestManager.instance;

		Assert.Same(ConfigManager.cutSceneConfig["talkingDialogues"]["Begin"]["talks"], CutSceneScreen.instance.talkingDialogue.talkingsData);
		quests.UpdateTalkAction("Begin");
		AssertStep(0, 0);
		CutSceneScreen.instance.PlayTalking("MeetBuck");
		EndTalk();
		AssertStep(0, 1);
		EnterRoom("Kitchen");
		AssertStep(0, 1);
		EnterRoom("LivingRoom");
		AssertStep(0, 2);
		quests.UpdateActionKillEnemy("Rat");
		quests.UpdateActionKillEnemy("FirstEnemy");
		AssertStep(0, 3);
		quests.UpdateActionCollection("Wood", 2);
		quests.UpdateActionCollection("Screw", 5);
		AssertStep(0, 3);
		quests.UpdateActionCollection("Wood", 5);
		AssertStep(1, -1);
		Assert.Equal("WhereIsTheOthers_display", (string)quests.mainQuestConfig["display"]);
		ConfigManager.applyDataChange();
		LoadSlot();
		AssertStep(1, -1);
		AssertNoException();
	}

	[Fact]
	public void ASavedStepReopensWithItsCountAndWithoutTheGiversTalk()
	{
		StartQuests();
		main["index"] = 0;
		main["seq"] = 3;
		main["collections"]["Wood"] = 1;
		EnableMainQuest();

		Assert.False(CutSceneScreen.instance.dialogsGroup.activeSelf);
		Assert.Equal(1, (int)main["collections"]["Wood"]);
		QuestManager.instance.UpdateActionKillEnemy("FirstEnemy");
		EnterRoom("LivingRoom");
		AssertStep(0, 3);
		QuestManager.instance.UpdateActionCollection("Wood", 1);
		AssertStep(1, -1);
		AssertNoException();
	}

	[Fact]
	public void AQuestWithAGiverOpensOnItsTalkAndTalkActionsCompleteThroughTheNPC()
	{
		StartQuests();
		main["index"] = 1;
		EnableMainQuest();
		QuestManager quests = QuestManager.instance;

		Assert.False(CutSceneScreen.instance.dialogsGroup.activeSelf);
		Assert.True(quests.IsReadyGiverQuest("WhereIsTheOthers"));
		quests.UpdateTalkAction("MeetBuck");
		AssertStep(1, -1);
		Assert.True(quests.OnInteractNPC(pike));
		EndTalk();
		AssertStep(1, 0);
		Assert.False(quests.OnInteractNPC(pike));
		ConstructionManager.instance.Build("Workshop", "Production");
		AssertStep(1, 1);
		Assert.True(quests.OnInteractNPC(pike));
		EndTalk();
		AssertStep(2, -1);
		AssertNoException();
	}

	[Fact]
	public void SideQuestCountsItsGoalAndIsFinishedAtTheGiver()
	{
		StartQuests();
		main["index"] = 1; // Pike's own quest is under way: talking to him is not its giver talk
		main["seq"] = 0;
		EnableMainQuest();
		QuestManager quests = QuestManager.instance;
		NPCBase giver = pike.GetComponent<NPCBase>();

		Assert.Equal("PikeRats", quests.GetSideQuests("Pike"));
		quests.AddSideQuest("PikeRats");
		Assert.Equal("", quests.GetSideQuests("Pike"));
		quests.UpdateSideQuests("Bat", "enemy", 1, "PlasticSword");
		quests.UpdateSideQuests("Rat", "enemy", 1, "PlasticSword");
		quests.UpdateSideQuests("Rat", "enemy", 1, "PlasticSword");
		Assert.Equal(1f, sideQuests["currentQuest"]["PikeRats"]["Rat"]["Quantity"].ToFloat());
		Assert.False(giver.isHaveCompletedQuest);
		quests.UpdateSideQuests("Rat", "enemy", 1, "PlasticSword");
		Assert.True(giver.isHaveCompletedQuest);
		Assert.Equal("PikeRats", giver.GetCompletedSideQuest());

		AddRewardScreen();
		NPCManager.instance.Interact(pike);
		StandIn.Run(1.1f);
		StandIn.Press(KeyCode.Space);
		StandIn.Frame();
		QuestRewardGroup.instance.OnKeyPressed(); // as GUIManager passes keys to the selected screen
		StandIn.Release(KeyCode.Space);
		StandIn.Run(3);
		Assert.True(QuestRewardGroup.instance == null);
		Assert.Equal(50, GameData.instance.playerData.gold);
		Assert.Equal(2, (int)ConfigManager.InventoryPlayerConfig["inventory"]["misc"]["Cloth"]["quantity"]);
		Assert.False(giver.isHaveCompletedQuest);
		Assert.Equal("PikeRats", (string)sideQuests["finishedQuest"][0]);
		Assert.Equal(0, sideQuests["currentQuest"].Count);
		quests.AddSideQuest("PikeRats");
		Assert.Equal(0, sideQuests["currentQuest"].Count);
		Assert.Equal("PikeBlade", quests.GetSideQuests("Pike"));
		AssertNoException();
	}

	[Fact]
	public void ACraftQuestForAnItemAlreadyOwnedIsDoneWhenAdded()
	{
		StartQuests();
		EnableMainQuest();
		ConfigManager.addToInventory(ConfigManager.InventoryPlayerConfig["inventory"], "IronSword");

		QuestManager.instance.AddSideQuest("PikeBlade");
		Assert.False(pike.GetComponent<NPCBase>().isHaveCompletedQuest);
		StandIn.Run(3.1f);
		Assert.Equal("PikeBlade", pike.GetComponent<NPCBase>().GetCompletedSideQuest());
		AssertNoException();
	}
}
