using LitJson;
using UnityEngine;
using Xunit;

/// <summary>
/// Starts a night as choosing a slot does (GUIManager.OnContinueGameSelected runs GameManager.StartGame), and
/// puts UnityEngine.Random back to a plain source after each test.
/// </summary>
public abstract class NightTest : GameTest, System.IDisposable
{
	void System.IDisposable.Dispose()
	{
		Random.source = new System.Random();
		Dispose();
	}

	protected void StartNight(int savedNight = 0)
	{
		StartGame();
		LoadSlot();
		ConfigManager.InventoryPlayerConfig["night"] = savedNight;
		// Rooms/Map carries a Map; the house it builds in its Start is the map job's, so here it stays disabled.
		Resources.Load<GameObject>("Rooms/Map").AddComponent<Map>().enabled = false;
		GameManager.instance.StartCoroutine(GameManager.instance.StartGame());
	}

	/// <summary>A System.Random that always draws the same fraction (0: every chance hits, every range gives its least).</summary>
	protected class Fixed : System.Random
	{
		readonly double fraction;
		public Fixed(double fraction) { this.fraction = fraction; }
		public override int Next(int maxValue) { return (int)(fraction * maxValue); }
		public override double NextDouble() { return fraction; }
	}
}

public class NightTests : NightTest
{
	[Fact]
	public void ChoosingASlotLoadsTheBaseBehindTheLoadingScreenThenChecksTheNightsRaidAndStartsTheQuests()
	{
		StartGame();
		SaveSlotTests.OpenSlotScreen();
		ScenePrefabs.Night();
		CutSceneScreen screen = GUIManager.instance.cutSceneScreen;
		StandIn.Run(0.2f);

		Tap(KeyCode.Space);
		Assert.True(screen.loadingGroup.activeSelf && GUIManager.hotLock);
		StandIn.Run(3);

		GameManager gm = GameManager.instance;
		Assert.Contains("Base", PreloadSprites.loadedRooms);
		Assert.Equal(1, (int)ConfigManager.InventoryPlayerConfig["night"]);
		Assert.Equal(1, gm.keyCount);
		Assert.Equal(3, gm.actChanceCount["DiaryPage"]);
		Assert.Equal(8, gm.actChanceCount["DarkRift"]);
		Assert.Equal(1, gm.actChanceCount["RatHole"]);
		Assert.Equal(3, gm.actDefaultChanceCount["RatHole"]);
		Assert.Same(gm.GetComponent<AchievementManager>(), AchievementManager.instance);
		Assert.Same(gm.GetComponent<TutorialManager>(), TutorialManager.instance);
		// The base room built, its doors' portals placed, the loading screen gone and the keys free.
		Assert.Same(Map.instance.baseRoom, Room.instance.roomData);
		Assert.Equal(2, Room.instance.portals.Count);
		Assert.True(RoomGen.generateComplete && !screen.loadingGroup.activeSelf && !GUIManager.hotLock);
		// Night 1 has no raid; the quests start with the main quest's first giver talk.
		Assert.True(gm.constructionManager.enabled && FormRaidResult.instance == null);
		Assert.Equal(0, (int)ConfigManager.InventoryPlayerConfig["construction"]["NightPassedPoint"]);
		Assert.Equal(0, (int)ConfigManager.instance.questData["main"]["index"]);
		Assert.True(QuestManager.instance.enabled && screen.dialogsGroup.activeSelf && Character.instance.gameObject.activeSelf);
		Assert.Same(ConfigManager.cutSceneConfig["talkingDialogues"]["Begin"]["talks"], screen.talkingDialogue.talkingsData);
		AssertNoException();
	}

	[Fact]
	public void RestartingTheNightAdvancesItOnlyWithTheMainQuestOnAndSavesIt()
	{
		StartNight();
		GameManager gm = GameManager.instance;
		// What RestartGame reads of the scene: the bullets, the hidden boss bar, the quest board's side quests, the sounds.
		gm.bulletsGroup = new GameObject("Bullets").transform;
		GameObject hidden = new GameObject("Hidden");
		hidden.SetActive(false);
		gm.bossHealthBar = hidden.AddComponent<BossHealthBar>();
		gm.questBoard = hidden.AddComponent<QuestBoard>();
		gm.questBoard.sideQuestGroup = hidden.AddComponent<SideQuestGroupController>();
		new GameObject("SoundManager").AddComponent<SoundManager>().sfxGroup = new GameObject("Sfx").transform;
		gm.keyCount = 4;

		gm.RestartGame(false);
		Assert.Equal(1, (int)ConfigManager.InventoryPlayerConfig["night"]);
		ConfigManager.InventoryPlayerConfig["quest"]["main"]["index"] = 0;
		gm.RestartGame(false);

		bool corrupted;
		Assert.Equal(2, (int)ConfigManager.loadData("inventoryPlayer", 0, false, out corrupted)["night"]);
		Assert.Equal(1, gm.keyCount);
		AssertNoException();
	}

	[Fact]
	public void TheRosterTakesTheRoomsHeaviestEnemiesAndTheLevelBandOfTheRoom()
	{
		StartGame();
		int count, min, max;

		// BedRoom weighs Rat 2, Bat 1, Spider 3; room levels up to 100 take 1 enemy per area unit, enemy levels 1 to 2.
		Assert.Equal(new[] { "Spider", "Rat" }, ConfigManager.instance.GetRandomEnemiesListOnRoom("BedRoom", 5, 2f, out count, out min, out max));
		Assert.Equal(new[] { 2, 1, 2 }, new[] { count, min, max });
		Assert.Equal(1, ConfigManager.GetRandomEnemyLevel(5, out min, out max));
		Assert.Equal(0, ConfigManager.GetRandomEnemyLevel(1, out min, out max));
		// Entries tied with the last one taken come too.
		Assert.Equal(new[] { "Rat", "Bat", "Spider" }, ConfigManager.instance.GetRandomEnemiesListOnRoom("Garage", 5, 1, 1));
		// Past the last band's levelMax: no enemies.
		Assert.Empty(ConfigManager.instance.GetRandomEnemiesListOnRoom("LivingRoom", 101, 2f, out count, out min, out max));
		Assert.Equal(0, ConfigManager.GetRandomEnemyLevel(101, out min, out max));
	}

	[Fact]
	public void ADropIsALowestStarItemWhoseBlueprintOrItemIsNotYetHad()
	{
		StartGame();
		LoadSlot();
		GameManager gm = GameManager.instance;
		JsonData weapons = ConfigManager.InventoryPlayerConfig["craftables"]["weapon"];

		// Weapon blueprints all known, PlasticSword not craftable.
		Assert.Null(gm.GetDropableItemId("weapon"));
		weapons.Remove("KitchenKnife");
		weapons.Remove("IronSword");
		Assert.Equal("KitchenKnife", gm.GetDropableItemId("weapon"));
		// A weapon type draws from that type only.
		Assert.Equal("IronSword", gm.GetDropableItemId("sword"));
		Assert.Equal("SmallBag", gm.GetDropableItemId("backpack"));
		ConfigManager.InventoryPlayerConfig["inventory"]["backpack"]["SmallBag"] = new JsonData();
		Assert.Null(gm.GetDropableItemId("backpack"));
	}

	[Fact]
	public void APseudoRandomChanceRisesWithEachMissAndStartsOverOnAHit()
	{
		StartGame();
		Random.source = new Fixed(0.1);

		// At 25 % the table gives 0.08474 a try: a draw of 0.1 misses, hits at twice that, then starts over.
		Assert.False(PseudoRandom.instance.GetRandomChange("Drop", 25));
		Assert.True(PseudoRandom.instance.GetRandomChange("Drop", 25));
		Assert.False(PseudoRandom.instance.GetRandomChange("Drop", 25));
		// Between the rows for 25 % and 30 %; above 80 % the row for 80 %.
		Assert.Equal(0.10184f, ConfigManager.instance.GetStartProcPseudoRandom(27.5f), 5);
		Assert.Equal(0.75f, ConfigManager.instance.GetStartProcPseudoRandom(95f), 5);
	}
}
