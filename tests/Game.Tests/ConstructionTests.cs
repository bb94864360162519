using System;
using LitJson;
using UnityEngine;
using Xunit;

public class ConstructionTests : NightTest
{
	static JsonData Save { get { return ConfigManager.InventoryPlayerConfig; } }

	static int Misc(string id) { return (int)Save["inventory"]["misc"][id]["quantity"]; }

	/// <summary>A night with the UI root, and the raid result prefab as it holds the parts its Show reads.</summary>
	void StartBase(int savedNight = 0)
	{
		StartNight(savedNight);
		UIScene.Build();
		GameObject go = Resources.Load<GameObject>("GUI/FormRaidResult");
		FormRaidResult form = go.AddComponent<FormRaidResult>();
		form.textBG = Add<UITexture>(go, "BG");
		form.twnAlpha_BG = form.textBG.gameObject.AddComponent<TweenAlpha>();
		form.title = Add<UILabel>(go, "Title");
		form.twnScale_Title = form.title.gameObject.AddComponent<TweenScale>();
		form.subTitle = Add<UILabel>(go, "Desc");
		form.aniLabel_Desc = form.subTitle.gameObject.AddComponent<AnimatedLabel>();
		form.listItems = Add<ListBase>(go, "Items");
		form.btn = Add<ButtonBase>(go, "NPC");
		form.btn.icon = Add<UISprite>(form.btn.gameObject, "Icon");
		form.btn.label = Add<UILabel>(form.btn.gameObject, "Label");
		form.aniLabel_NPC = form.btn.label.gameObject.AddComponent<AnimatedLabel>();
		form.twnScale_NPC = form.btn.gameObject.AddComponent<TweenScale>();
		form.twnAlpha_NPC = form.btn.gameObject.AddComponent<TweenAlpha>();
		form.twnScale_NPCcaptured = Add<UILabel>(form.btn.gameObject, "Captured").gameObject.AddComponent<TweenScale>();
		form.twnAlpha_NPCcaptured = form.twnScale_NPCcaptured.gameObject.AddComponent<TweenAlpha>();
		form.btnNext = UIScene.Button(go, "Jump");
		// The bring-back page that a key press turns to, and the groups it shows or hides.
		form.raidGroup = Add<UIWidget>(go, "Raid").gameObject;
		form.bringBackGroup = Add<UIWidget>(go, "BringBack").gameObject;
		form.bringBackGroup.SetActive(false);
		form.listBringBackItems = Add<ListBase>(form.bringBackGroup, "Items");
		form.lblEmptyBackpack = Add<UILabel>(form.bringBackGroup, "EmptyBackpack");
		form.nutStorageGroup = Child(form.bringBackGroup, "NutStorage");
		form.junkStorageGroup = Child(form.bringBackGroup, "JunkStorage");
		form.bringBackNPC = Add<ButtonBase>(form.bringBackGroup, "NPC");
	}

	/// <summary>
	/// What the base reaches as its night goes on past the raid result: the HUD's backpack view (its gold count
	/// animates from prefab parts not here), the base room (held) where the toys stand by their buildings, and
	/// what closing the result starts (GameManager.EnableQuestManager): the character (its Start sets the
	/// instance), the night's story board, the quest board, the music sources.
	/// </summary>
	static void NightGoesOn()
	{
		EquipmentTests.BackpackView();
		GameManager.instance.uIIngame.enabled = false;
		Room.instance = EconomyTest.Held<Room>("Base");
		Room.instance.npcsGroup = Child(Room.instance.gameObject, "NPCs").transform;
		foreach (string piece in new[] { "Queen", "Knight", "Rook", "Bishop" }) ConstructionManager.instance.listBuildingPos[piece] = Vector3.zero;
		Character.instance = CharController.instance.GetComponent<Character>();
		ScenePrefabs.NightBoard(GUIManager.instance.cutSceneScreen);
		ScenePrefabs.QuestBoard();
		ScenePrefabs.Music();
	}

	[Fact]
	public void AWorkshopIsPaidForThenBuiltAsItsHoursPass()
	{
		StartNight();
		JsonData con = Save["construction"];

		Assert.True(ConstructionManager.instance.StartBuilding("Workshop", "Production"));
		Assert.Equal(5, (int)Save["gold"]);
		Assert.Equal(1, Misc("Wood"));
		Assert.Equal("Workshop", (string)con["CurrentBuildingId"]);

		// Enabled as the base room does (Room.InitBaseRoom; its Init is in the resume test). Progress follows the
		// clock from StartBuildTime: a level-0 Workshop takes 1 hour in game, 60 s.
		GameManager.instance.constructionManager.enabled = true;
		con["StartBuildTime"] = DateTime.Now.AddSeconds(-30).ToString();
		StandIn.Frame();
		Assert.InRange(ConstructionManager.CurrentBuildingProgress, 0.5f, 0.55f);
		Assert.Equal(-1, (int)con["Production"]["Workshop"]["Level"]);
		con["StartBuildTime"] = DateTime.Now.AddSeconds(-60).ToString();
		StandIn.Frames(2);

		Assert.Equal(0, (int)con["Production"]["Workshop"]["Level"]);
		Assert.Equal("", (string)con["CurrentBuildingId"]);
		Assert.Equal("", ConstructionManager.CurrentBuildingId);
		AssertNoException();
	}

	[Fact]
	public void StartBuildingRefusesForWantOfNutsOrMaterialsOrAtTheLimitAndTakesNothing()
	{
		StartBase();
		Save["gold"] = 14;
		AssertRefused("Workshop", "Production", "insufficientNuts");
		Save["gold"] = 100;
		Save["inventory"]["misc"]["Wood"]["quantity"] = 0;
		AssertRefused("Workshop", "Production", "insufficientMaterials");
		Save["construction"]["Defensive"]["BoardUp"]["Count"] = 3;
		AssertRefused("BoardUp", "Defensive", "buildLimit");

		Assert.Equal(100, (int)Save["gold"]);
		Assert.Equal(1, Misc("Screw"));
		Assert.Equal("", (string)Save["construction"]["CurrentBuildingId"]);
		AssertNoException();
	}

	static void AssertRefused(string id, string type, string message)
	{
		Assert.False(ConstructionManager.instance.StartBuilding(id, type));
		Assert.Equal((string)ConfigManager.DescConfig["construction"][message], FormPopUp.instance.label.text);
	}

	[Fact]
	public void ABuildSavedInProgressResumesAtTheBaseFasterForWorkshopToysAndAddsADefenseThenClosingTheRaidResultEmptiesTheBackpack()
	{
		StartBase(2);
		JsonData con = Save["construction"];
		con["Production"]["Workshop"]["Level"] = 0;
		con["Production"]["Workshop"]["Toys"] = 2;
		con["CurrentBuildingId"] = "BoardUp";
		con["StartBuildTime"] = DateTime.Now.AddSeconds(-28).ToString();
		// A slot past the first night's cut-scene and basic tutorial.
		ConfigManager.SetEnableMainQuest();
		Save["guidedObjects"].Add("BasicMovement");
		Save["backpack"]["slots"].Add(JsonMapper.ToObject("{\"Wood\": {\"quantity\": 2}}"));
		Save["backpack"]["gold"] = 7;
		ConstructionManager manager = GameManager.instance.constructionManager;
		UnityEngine.Random.source = new Fixed(0.5);

		manager.enabled = true;
		manager.Init();
		// BoardUp takes half an hour, less 5 % for each Workshop toy: 27 s.
		Assert.Equal(0.45f, ConstructionManager.TotalBuildingTime, 4);
		// The night's 10 points give a raid chance of 20 %: a roll of 0.5 passes quietly and the points are kept.
		Assert.Equal((string)ConfigManager.DescConfig["raid"]["resultQuietTitle"], FormRaidResult.instance.title.text);
		Assert.Equal(10, con["RaidPool"].ToInt());
		StandIn.Frames(2);

		Assert.Equal(1, (int)con["Defensive"]["BoardUp"]["Count"]);
		Assert.Equal(0, (int)con["Production"]["Workshop"]["Level"]);

		// No room past the base was reached, so no trip distance is saved and nothing comes back from the storages.
		// Jump skips the animation, then turns to the bring-back page (a fade, then keys wait 1.25 s): the
		// backpack's nuts and Wood, the storages' groups hidden.
		NightGoesOn();
		FormRaidResult result = FormRaidResult.instance;
		int gold = (int)Save["gold"];
		Tap(KeyCode.Space);
		Tap(KeyCode.Space);
		StandIn.Run(2f);
		Assert.True(result.bringBackGroup.activeSelf && !result.raidGroup.activeSelf);
		Assert.Equal("+7", (string)result.listBringBackItems.data[0]["value"]);
		Assert.Equal("+2", (string)result.listBringBackItems.data[1]["value"]);
		Assert.False(result.nutStorageGroup.activeSelf || result.junkStorageGroup.activeSelf);
		// Jump again closes the form and empties the backpack into the inventory (the frame of the key: the quest
		// manager it enables starts on the next one, the quest tests' part).
		StandIn.Press(KeyCode.Space);
		StandIn.Frame();
		Assert.Equal(4, Misc("Wood"));
		Assert.Equal(gold + 7, (int)Save["gold"]);
		Assert.Equal(0, Save["backpack"]["slots"].Count);
		Assert.True(result == null);
		AssertNoException();
	}

	[Fact]
	public void ALostRaidTakesStorageGoldToysAndAFriendByItsSettingsBracket()
	{
		StartBase(3);
		Save["gold"] = 100;
		Save["inventory"]["misc"]["Wood"]["quantity"] = 10;
		Save["inventory"]["misc"]["Screw"]["quantity"] = 4;
		Save["construction"]["FreeToys"] = 3;
		Save["construction"]["RaidPool"] = 20;
		Save["quest"]["npcs"].Add("Pike");
		Save["quest"]["npcs"].Add("Buck");
		// A slot past the tutorials and the first raid's guide, not yet past its tutorial talk, which the talk box types out.
		Save["guidedObjects"].Add("BasicTut");
		Save["guidedObjects"].Add("FirstRaided");
		CutSceneScreen.instance = GUIManager.instance.cutSceneScreen;
		ScenePrefabs.Talks(CutSceneScreen.instance);
		ScenePrefabs.GoldCounter();
		UnityEngine.Random.source = new Fixed(0);

		// The base's night: 20 pooled points and the night's 10 give a raid chance of 60 %, won by the raiders
		// (80 % over a defense of 0). 30 points fall in the bracket from 20: storage lost 10 to 20 %, toys lost
		// 1 to 2, toy chance 50 %, friend chance 10 % less the free toys.
		GameManager.instance.constructionManager.Init();

		// 10 % of the 50 nuts' worth of storage is one Screw; 10 % of the gold.
		Assert.Equal(3, Misc("Screw"));
		Assert.Equal(10, Misc("Wood"));
		Assert.Equal(90, (int)Save["gold"]);
		Assert.Equal(2, Save["construction"]["FreeToys"].ToInt());
		Assert.Equal("Buck", (string)Save["construction"]["LostNPC"]);
		Assert.Equal(0, Save["construction"]["RaidPool"].ToInt());
		// The next raid event, a death (5 points), adds to the emptied pool.
		EventManager.instance.onPlayerDies();
		Assert.Equal(5, Save["construction"]["RaidPool"].ToInt());
		FormRaidResult result = FormRaidResult.instance;
		Assert.Equal((string)ConfigManager.DescConfig["raid"]["resultLoseTitle"], result.title.text);
		Assert.Equal(3, result.listItems.data.Count);
		Assert.True(result.btn.gameObject.activeSelf);
		StandIn.Run(3f);
		Assert.Equal((string)ConfigManager.cutSceneConfig["talkingDialogues"]["RaidTutorial_0"]["talks"][0]["content"], CutSceneScreen.instance.talkingDialogue.contentText.text);
		AssertNoException();
	}

	[Fact]
	public void ToysMoveBetweenTheFreePoolAndABuiltBuildingWithinItsLevelsToysAndThePool()
	{
		StartBase();
		JsonData con = Save["construction"];
		con["Production"]["Workshop"]["Level"] = 0;
		con["FreeToys"] = 2;
		ScreenBuild screen = OpenBuildScreen();
		// The Workshop toggled in the list, then opened with the select key.
		screen.RenderDetail("Workshop", "Production");
		Press(KeyCode.Space, screen);
		StandIn.Run(0.6f);

		// Map moves a toy in, up to the level's 1; Inventory takes it back, down to 0. A refused move leaves the
		// key to GUIManager.
		AssertToys(screen, KeyCode.M, true, 1, 1);
		AssertToys(screen, KeyCode.M, false, 1, 1);
		AssertToys(screen, KeyCode.Tab, true, 0, 2);
		AssertToys(screen, KeyCode.Tab, false, 0, 2);
		con["FreeToys"] = 0;
		AssertToys(screen, KeyCode.M, false, 0, 0);
		AssertNoException();
	}

	static void AssertToys(ScreenBuild screen, KeyCode key, bool moved, int toys, int free)
	{
		Assert.Equal(moved, Press(key, screen));
		Assert.Equal(toys, Save["construction"]["Production"]["Workshop"]["Toys"].ToInt());
		Assert.Equal(free, Save["construction"]["FreeToys"].ToInt());
	}

	/// <summary>Holds a key down for a frame and hands it to the screen, as GUIManager's Update does.</summary>
	static bool Press(KeyCode key, ScreenBuild screen)
	{
		StandIn.Press(key);
		StandIn.Frame();
		bool used = screen.OnKeyPressed();
		StandIn.Release(key);
		StandIn.Frame();
		return used;
	}

	/// <summary>The build screen as its prefab holds it, with the parts the toy moves read.</summary>
	static ScreenBuild OpenBuildScreen()
	{
		// The test hands the keys to the screen; the HUD's gold count animates from prefab parts not here.
		GUIManager.instance.enabled = false;
		GameManager.instance.uIIngame.enabled = false;
		// A refused move pulses its stat row, with the quest board's curve.
		GameObject hidden = new GameObject("QuestBoard");
		hidden.SetActive(false);
		GameManager.instance.questBoard = hidden.AddComponent<QuestBoard>();
		GameManager.instance.questBoard.questActionTree = hidden.AddComponent<QuestActionTree>();
		GameObject row = StandIn.NewPrefab("StatRow");
		row.AddComponent<ListItem>();

		GameObject go = Child(GUIManager.instance.screenContainer, "ScreenBuild");
		go.SetActive(false);
		ScreenBuild screen = go.AddComponent<ScreenBuild>();
		screen.listProduction = Add<ListBase>(go, "Production");
		screen.listDefensive = Add<ListBase>(go, "Defensive");
		screen.listTotalStats = StatList(go, row);
		screen.listStats = StatList(go, row);
		screen.listMats = Add<ListBase>(go, "Mats");
		screen.groupBuild = Child(go, "GroupBuild");
		screen.btnAdd = UIScene.Button(screen.groupBuild, "Map");
		screen.btnAdd.name = "ButtonAdd";
		screen.twBtnAdd = screen.btnAdd.twScale;
		screen.btnRemove = UIScene.Button(screen.groupBuild, "Inventory");
		screen.btnRemove.name = "ButtonRemove";
		screen.twBtnRemove = screen.btnRemove.twScale;
		screen.btnSelect = UIScene.Button(go, "Jump");
		screen.btnBuild = UIScene.Button(go, "Jump");
		screen.btnHelp = UIScene.Button(go, "Interact");
		screen.btnBack = UIScene.Button(go, "Technique");
		screen.btnCurrentBuilding = Add<ButtonBase>(go, "CurrentBuilding");
		screen.btnTitle = Add<ButtonBase>(go, "Title");
		screen.btnTitle.icon = Add<UISprite>(screen.btnTitle.gameObject, "Icon");
		screen.labelDesc = Add<UILabel>(go, "Desc");
		screen.labelMats = Add<UILabel>(go, "Mats");
		screen.bonusDefense = Add<UILabel>(Child(go, "BonusDefense"), "Label");
		screen.bonusToys = Add<UILabel>(Child(go, "BonusToys"), "Label");
		go.SetActive(true);
		// Opening waits for its panels' slide.
		StandIn.Run(0.6f);
		return screen;
	}

	static ListBase StatList(GameObject parent, GameObject row)
	{
		ListBase list = Add<ListBase>(parent, "Stats");
		list.itemPrefab = row;
		Add<UIGrid>(list.gameObject, "Grid");
		return list;
	}
}
