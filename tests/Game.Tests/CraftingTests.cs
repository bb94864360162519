/*
 * Drives the workshop's crafting and material-sale screens through key presses, then checks the
 * save slot. OpenBlueprint and OpenMaterials build each screen on an inactive GameObject, wire the
 * fields its code reads, and only then activate it, so its enable logic runs with every part in
 * place. Reopen lets a test change gold or inventory between presses and have the screen rebuilt
 * from the new state. Each test starts a slot, arranges inventory, equipment or gold, sends a key
 * to the screen's or GUIManager's handler, and asserts on gold, inventory, equipment and progress
 * counts.
 */
using LitJson;
using UnityEngine;
using Xunit;

/// <summary>The workshop: crafting a blueprint (ScreenCraftingBlueprint) and selling materials (ScreenMaterials).</summary>
public class CraftingTests : EconomyTest
{
	/// <summary>The blueprint screen with the parts its code reads, opened on an item as ScreenCraftInv does.</summary>
	static ScreenCraftingBlueprint OpenBlueprint(string itemId)
	{
		// The object stays inactive while components are added and wired, so Unity defers the
		// screen's Awake and OnEnable until every field below is set.
		GameObject go = new GameObject("ScreenCraftingBlueprint");
		go.SetActive(false);
		ScreenCraftingBlueprint screen = go.AddComponent<ScreenCraftingBlueprint>();
		screen.targetCardContainer = Add<Transform>(go, "Target").gameObject;
		screen.equippedCardContainer = Add<Transform>(go, "Equipped").gameObject;
		screen.listContainer = Add<Transform>(go, "Lists").gameObject;
		screen.particleCraftSuccess = Add<ParticleSystem>(go);
		screen.labelMessage = Add<UILabel>(go, "Message");
		screen.twnScaleMessage = screen.labelMessage.gameObject.AddComponent<TweenScale>();
		screen.textureBG0 = Add<UITexture>(go, "BG0");
		screen.twnAlphaBG0 = screen.textureBG0.gameObject.AddComponent<TweenAlpha>();
		screen.twnPosCraft = go.AddComponent<TweenPosition>();
		screen.btnCraft = Button(go, "Attack");
		screen.btnHelp = Button(go, "Interact");
		screen.btnShowEquipped = Button(go, "Dash");
		screen.costLabel = Add<UILabel>(go, "Cost");
		screen.costLabel.gameObject.AddComponent<TweenAlpha>();
		screen.cardExistLabel = Add<UILabel>(go, "CardExist");
		screen.cardExistLabel.gameObject.AddComponent<TweenAlpha>();
		screen.lbNotice = Add<UILabel>(go, "Notice");
		screen.skillTip = Add<Transform>(go, "SkillTip").gameObject;
		screen.StatsCompareGroup = Add<UIGrid>(go, "StatsCompare").transform;
		screen.invCardPrefab = Card();
		// The list prefab gets a quantity label and a grid as its children before its GameObject
		// is handed to the screen.
		ListCraftMats list = Prefab<ListCraftMats>("ListCraftMats");
		list.labelQuantity = Add<UILabel>(list.gameObject);
		Add<UIGrid>(list.gameObject);
		screen.listPrefab = list.gameObject;
		screen.listItemInvCardMatsPrefab = Prefab<UIWidget>("InvCardMats").gameObject;
		screen.listItemInvCardMatsPrefab.AddComponent<ListItem>();
		// Both card list fields point at the same prefab, so either kind of list item is built
		// from the one object that holds a ListItem.
		screen.listItemInvCardPrefab = screen.listItemInvCardMatsPrefab;
		Reopen(screen, itemId);
		return screen;
	}

	/// <summary>
	/// Toggling the object off and on reruns the screen's disable and enable handlers before
	/// renderLists draws itemId, so edits to the save made between presses are read afresh.
	/// </summary>
	static void Reopen(ScreenCraftingBlueprint screen, string itemId)
	{
		screen.gameObject.SetActive(false);
		screen.gameObject.SetActive(true);
		screen.renderLists(itemId);
	}

	/// <summary>The sale screen with the parts its code reads; a slot prefab per owned material.</summary>
	static ScreenMaterials OpenMaterials()
	{
		GameObject go = new GameObject("ScreenMaterials");
		go.SetActive(false);
		ScreenMaterials screen = go.AddComponent<ScreenMaterials>();
		screen.grid = Add<UIGrid>(go, "Grid");
		ButtonBase slot = Prefab<ButtonBase>("MaterialSlot");
		slot.icon = Add<UISprite>(slot.gameObject);
		slot.label = Add<UILabel>(slot.gameObject);
		Add<Transform>(slot.gameObject, "NewSprite");
		screen.itemPref = slot.gameObject;
		screen.costText = Add<UILabel>(go);
		screen.tradeQuantityText = Add<UILabel>(go);
		screen.discardText = Add<UILabel>(go);
		screen.materialNameText = Add<UILabel>(go);
		screen.tradeBtn = Button(go, "Jump");
		screen.tradeGroup = Add<Transform>(go, "TradeGroup").gameObject;
		// Activated last, once the grid, slot prefab, labels and trade group are all assigned.
		go.SetActive(true);
		return screen;
	}

	[Fact]
	public void CraftingAKitchenKnifeTakesItsMaterialsAndNutsAndAddsIt()
	{
		StartSlot("Craft");
		ScreenCraftingBlueprint screen = OpenBlueprint("KitchenKnife");

		Press(KeyCode.J, screen.OnKeyPressed);

		Assert.Equal(10, gold);
		Assert.False(inventory["misc"].ContainsKey("Wood"));
		Assert.Equal(1, (int)inventory["misc"]["Screw"]["quantity"]);
		Assert.True(inventory["weapon"].ContainsKey("KitchenKnife"));
		Assert.Equal(1, (int)save["ProgressStats"]["Craft"]);
		AssertNoException();
	}

	[Fact]
	public void CraftIsRefusedWhileNutsOrMaterialsAreShortAndCostsTheRecipeByItsStars()
	{
		StartSlot("Craft");
		StartQuests();
		JsonData goal = Accept("PikeBlade");
		ScreenCraftingBlueprint screen = OpenBlueprint("IronSword");
		// The cost label reads 45 for this recipe, so with 20 nuts the first press is refused and
		// gold stays at 20.
		Assert.Equal("45", screen.costLabel.text);

		Press(KeyCode.J, screen.OnKeyPressed);
		Assert.Equal(20, gold);
		save["gold"] = 50;
		Reopen(screen, "IronSword");
		Press(KeyCode.J, screen.OnKeyPressed);

		// With 50 nuts the nut check passes, so this refusal comes from the materials, and gold,
		// Wood and the craft count all show that nothing was taken.
		Assert.Equal("Not enough materials.", screen.labelMessage.text);
		Assert.Equal(50, gold);
		Assert.Equal(2, (int)inventory["misc"]["Wood"]["quantity"]);
		Assert.False(inventory["weapon"].ContainsKey("IronSword"));
		Assert.Equal(0, (int)save["ProgressStats"]["Craft"]);

		ConfigManager.addToInventory(inventory, "Wood", "misc", 1);
		ConfigManager.addToInventory(inventory, "Screw", "misc", 1);
		Reopen(screen, "IronSword");
		Press(KeyCode.J, screen.OnKeyPressed);

		// 50 less the 45 cost leaves 5, the misc section is emptied, and the accepted goal's
		// CraftIronSword quantity falls to 0.
		Assert.Equal(5, gold);
		Assert.Equal(0, inventory["misc"].Count);
		Assert.True(inventory["weapon"].ContainsKey("IronSword"));
		Assert.Equal(0f, goal["CraftIronSword"]["Quantity"].ToFloat());
		AssertNoException();
	}

	[Fact]
	public void CraftingFromAnEquippedItemPutsTheNewItemInItsSlot()
	{
		StartSlot("Craft");
		ConfigManager.addToInventory(inventory, "Dart");
		ConfigManager.addToInventory(inventory, "Screw", "misc", 1);
		save["equipped"][5] = "Dart";
		save["gold"] = 30;
		ScreenCraftingBlueprint screen = OpenBlueprint("Bolt");

		Press(KeyCode.J, screen.OnKeyPressed);

		// Slot 5 held Dart; after the craft it names Bolt, the offhand section holds only Bolt,
		// and all 30 nuts are spent.
		Assert.Equal("Bolt", (string)save["equipped"][5]);
		Assert.Equal("{\"Bolt\":{}}", inventory["offhand"].ToJson());
		Assert.Equal(0, gold);
		AssertNoException();
	}

	[Fact]
	public void CraftingFromMaterialsOnlyLeavesTheEquipmentOfAnEarlierViewedBlueprintAlone()
	{
		StartSlot("Craft");
		ConfigManager.addToInventory(inventory, "Dart");
		save["equipped"][5] = "Dart";
		ScreenCraftingBlueprint screen = OpenBlueprint("Bolt");
		// Bolt is viewed first and the screen is then re-rendered on KitchenKnife; crafting must
		// follow the current blueprint only, so slot 5 keeps Dart.
		Reopen(screen, "KitchenKnife");

		Press(KeyCode.J, screen.OnKeyPressed);

		Assert.True(inventory["weapon"].ContainsKey("KitchenKnife"));
		Assert.Equal("Dart", (string)save["equipped"][5]);
		AssertNoException();
	}

	[Fact]
	public void SellingMaterialsPaysPriceTimesCountAndTakesThemFromTheInventory()
	{
		StartSlot("sellMaterial");
		ConfigManager.addToInventory(inventory, "Screw", "misc", 2);
		OpenMaterials();

		Tap(KeyCode.LeftShift);
		Tap(KeyCode.LeftShift);
		Press(KeyCode.Space, GUIManager.instance.processKey);
		// The first two sales raise gold to 20 and then to 26, and Wood is gone as a key from misc
		// rather than left at zero.
		Assert.Equal(20, gold);
		Press(KeyCode.Space, GUIManager.instance.processKey);
		Assert.Equal(26, gold);
		Assert.False(inventory["misc"].ContainsKey("Wood"));

		// After O, two more presses add 5 gold in all while the Screw count stays at 2.
		Tap(KeyCode.O);
		Press(KeyCode.Space, GUIManager.instance.processKey);
		Press(KeyCode.Space, GUIManager.instance.processKey);
		Assert.Equal(31, gold);
		Assert.Equal(2, (int)inventory["misc"]["Screw"]["quantity"]);
		AssertNoException();
	}
}
