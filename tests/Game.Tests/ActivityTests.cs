using LitJson;
using UnityEngine;
using Xunit;

public class ActivityTests : NightTest
{
	/// <summary>A new slot's night in a bedroom, the character standing in it.</summary>
	static Room StartRoom()
	{
		LoadSlot();
		Room room = ScenePrefabs.ActivityRoom("BedRoom");
		ScenePrefabs.Stand(ScenePrefabs.Character());
		return room;
	}

	/// <summary>The character walks into the object's trigger.</summary>
	static void Enter(GameObject activity)
	{
		activity.SendMessage("OnTriggerEnter2D", Character.instance.GetComponent<Collider2D>());
		StandIn.Frame();
	}

	/// <summary>The character walks into the object's trigger and holds the interact key (E) for a time.</summary>
	static void Hold(GameObject activity, float seconds)
	{
		Enter(activity);
		StandIn.Press(KeyCode.E);
		StandIn.Run(seconds);
		StandIn.Release(KeyCode.E);
		StandIn.Frame();
	}

	[Fact]
	public void TheSlotMachineHeldOpenPausesTheGameSpaceBetsFiftyFromTheBackpackThreeHeadsDropAThousandNutsAndIClosesIt()
	{
		StartGame();
		Room room = StartRoom();
		Random.source = new Fixed(0); // every roll hits: three heads
		ScenePrefabs.SlotMachine();
		ScenePrefabs.Coin(10);
		ConfigManager.instance.backpackData["gold"] = 60;
		SlotMachine machine = room.SpawnActivity("SlotMachine", Vector3.right).GetComponent<SlotMachine>();
		StandIn.Frame();

		Hold(machine.gameObject, 1.1f);
		SlotMachineUI ui = machine.slotMachineUIObj.GetComponent<SlotMachineUI>();
		Assert.Equal(0, Time.timeScale);
		Tap(KeyCode.Space);
		Assert.Equal(10, (int)ConfigManager.instance.backpackData["gold"]);
		Assert.True(ui.spinning);
		for (int i = 0; i < 1200 && ui.spinning; i++) StandIn.Frame();
		Assert.False(ui.spinning);
		ListItem reward = Assert.Single(ui.slotsRewards.GetComponentsInChildren<ListItem>());
		Assert.Equal("Nuts", reward.icon.spriteName);
		Assert.Equal("1000", reward.label.text);

		// The coins fall once the screen is closed and the game runs again: a thousand in tens.
		Tap(KeyCode.I);
		Assert.True(ui == null);
		Assert.Equal(1, Time.timeScale);
		StandIn.Run(6);
		Assert.Equal(100, room.coinsGroup.childCount);
		Assert.Equal(10, room.coinsGroup.GetChild(99).GetComponent<Coin>().value);
		AssertNoException();
	}

	[Fact]
	public void ADiaryPageHeldReadsTheNextPageOfADiaryAndMovesItsCount()
	{
		StartGame();
		Room room = StartRoom();
		Random.source = new Fixed(0); // the first diary left: Mom's
		ScenePrefabs.DiaryPage(1);
		DiaryPaper paper = room.SpawnActivity("DiaryPage1", Vector3.right).GetComponent<DiaryPaper>();
		// A sprite of the HUD that hides while the screen is dimmed.
		UISprite hud = Add<UISprite>(UIIngame.instance.gameObject, "Hud");
		hud.gameObject.AddComponent<SpriteDimFX>();
		StandIn.Frame();

		Hold(paper.gameObject, 1.1f);
		DiaryPage page = paper.DiaryPageObj.GetComponent<DiaryPage>();
		Assert.Equal("The lights went out again tonight.", page.lbContent.text);
		Assert.Equal("- Mom   p.1 -", page.lbSignature.text);
		Assert.Equal(1, (int)ConfigManager.InventoryPlayerConfig["diary"]["DiaryMom"]);
		Assert.Equal(0, Time.timeScale);
		Assert.Equal(0, hud.alpha);

		Tap(KeyCode.I);
		Assert.True(page == null);
		Assert.Equal(1, Time.timeScale);
		Assert.Equal(1, hud.alpha);
		AssertNoException();
	}

	[Fact]
	public void AHeldActivityGivesBackOnlyItsOwnControllerLock()
	{
		StartGame();
		Room room = StartRoom();
		Random.source = new Fixed(0);
		ScenePrefabs.DiaryPage(1);
		DiaryPaper paper = room.SpawnActivity("DiaryPage1", Vector3.right).GetComponent<DiaryPaper>();
		StandIn.Frame();

		// A lock taken by another part (a talk) during the hold outlasts the hold's end and the page's removal.
		Enter(paper.gameObject);
		StandIn.Press(KeyCode.E);
		StandIn.Frame();
		CharController.instance.IncreaseLockControllerCount();
		StandIn.Run(1.1f);
		StandIn.Release(KeyCode.E);
		StandIn.Frame();
		Assert.True(paper.isInteracted);
		Assert.True(CharController.lockController);
		Object.Destroy(paper.gameObject);
		StandIn.Frame(); // removed at the frame's end, the lock read again the next
		StandIn.Frame();
		Assert.True(CharController.lockController);
		AssertNoException();
	}

	[Fact]
	public void EOpensTheRoomsChestWhichDropsItsCoinsAndABigChestWithEveryRollHittingUnlocksABlueprintNotYetHad()
	{
		StartGame();
		Room room = StartRoom();
		Random.source = new Fixed(0.99); // every chance misses: the rarer chest, coins rather than an item or materials
		ScenePrefabs.Coffers();
		ScenePrefabs.Coin(10);
		ScenePrefabs.Coin(1);
		ScenePrefabs.Spawns(room, "SpawnCoffer", Vector3.right);
		Coffer chest = room.cofferObject.GetComponent<Coffer>();
		Assert.Equal("BigChest", chest.name);
		StandIn.Frame();

		Enter(chest.gameObject);
		Tap(KeyCode.E);
		Assert.True(chest.openned);
		StandIn.Run(1);
		// The chest's coin count, 5 to 11, at its most: a ten and a one.
		Assert.Equal(new[] { 10, 1 }, System.Array.ConvertAll(room.coinsGroup.GetComponentsInChildren<Coin>(), c => c.value));

		// A second chest as a visited room puts its saved one back; the sword blueprint not yet had.
		Random.source = new Fixed(0);
		JsonData weapons = ConfigManager.InventoryPlayerConfig["craftables"]["weapon"];
		weapons.Remove("IronSword");
		ScenePrefabs.Spawns(room, "SpawnCoffer", "BigChest", Vector3.left);
		chest = room.cofferObject.GetComponent<Coffer>();
		StandIn.Frame();
		Enter(chest.gameObject);
		Tap(KeyCode.E);
		Assert.True(weapons.ContainsKey("IronSword"));
		Assert.Equal("IronSword", chest.GetComponentInChildren<ScrollDrop>().itemId);
		Assert.Equal(2, room.coinsGroup.childCount);
		AssertNoException();
	}

	[Fact]
	public void ABreakableBreaksOnThePlayersHitAndDropsCoins()
	{
		StartGame();
		Room room = StartRoom();
		Random.source = new Fixed(0.99); // every chance misses: no materials; with health and mana full, coins
		ScenePrefabs.BrokenItem("Box01");
		ScenePrefabs.Coin(1);
		GameObject box = (GameObject)ScenePrefabs.Spawns(room, "SpawnItem", "Box01", Vector3.right);
		StandIn.Frame();
		// A slash of the player's (its damage trigger, team 0).
		DamageTrigger hit = Add<DamageTrigger>(new GameObject("Slash"), "DamageTrigger");
		hit.gameObject.AddComponent<BoxCollider2D>();

		box.SendMessage("OnTriggerEnter2D", hit.GetComponent<Collider2D>());
		Assert.Equal(0, room.currentItemsCount); // one less left to break
		Assert.All(box.GetComponent<BrokenItem>().brokenTiles, t => Assert.True(t.gameObject.activeSelf));
		StandIn.Frame();
		Assert.Null(box.GetComponent<Collider2D>());
		StandIn.Run(0.5f);
		Assert.True(box == null);
		// A level-0 room's 0.5 to 1.5 coins per breakable, at its most: two ones.
		Assert.Equal(2, room.coinsGroup.childCount);
		AssertNoException();
	}

	[Fact]
	public void ABreakableBrokenWithHealthAndManaLowDropsTheManaItemItsRatesPick()
	{
		StartGame();
		Room room = StartRoom();
		// Each roll is 0.4: the material chance misses; with health and mana under 30 % (drop rates 30
		// and 25) it falls in mana's band, and mana's variation rates (60, 30, 10) pick the first battery.
		Random.source = new Fixed(0.4);
		LifeUnit life = Character.instance.GetComponent<LifeUnit>();
		life.health = life.healthMax / 5;
		life.mana = life.manaMax / 5;
		GameManager.instance.itemPrefs = new[] { StandIn.NewPrefab("Coin"), StandIn.NewPrefab("Battery0"), StandIn.NewPrefab("Battery1"), StandIn.NewPrefab("Battery2") };
		ScenePrefabs.BrokenItem("Box01");
		GameObject box = (GameObject)ScenePrefabs.Spawns(room, "SpawnItem", "Box01", Vector3.right);
		StandIn.Frame();
		DamageTrigger hit = Add<DamageTrigger>(new GameObject("Slash"), "DamageTrigger");
		hit.gameObject.AddComponent<BoxCollider2D>();

		box.SendMessage("OnTriggerEnter2D", hit.GetComponent<Collider2D>());
		StandIn.Run(0.5f);

		Assert.Equal("Battery0", Assert.Single(room.coinsGroup.GetComponentsInChildren<Transform>(), t => t != room.coinsGroup).name);
		AssertNoException();
	}
}
