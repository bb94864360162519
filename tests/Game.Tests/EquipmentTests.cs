using LitJson;
using UnityEngine;
using Xunit;

public class EquipmentTests : EconomyTest
{
	/// <summary>
	/// The player's Character as the scene holds it: Character, LifeUnit, Rigidbody2D, the model "Animation"
	/// (CharacterGenerator, Animator, "Weapon"/"Offhand" meshes), the ItemMagnet, CharacterEquipment;
	/// with the backpack view (held) it reads. Character.Start deactivates it and
	/// the night's start activates it again. The order of the Starts that follow is the project's
	/// Script Execution Order (not in the repo): the model comes first, so that its generator has read
	/// its config when the equipment first dresses the character. The item meshes
	/// Character/&lt;Slot&gt;_&lt;id&gt; are art: their blank prefabs get an empty mesh and no bones.
	/// </summary>
	internal static GameObject CharacterRig()
	{
		foreach (string mesh in new[] { "Weapon_PlasticSword", "Weapon_KitchenKnife", "Head_PaperHat", "Body_CardboardVest", "Body_TinVest", "Coat_Towel", "Hand_OvenMitts", "Foot_Slippers" }) {
			GameObject part = Resources.Load<GameObject>("Character/" + mesh);
			part.AddComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh();
			part.AddComponent<ElementBoneData>();
		}
		BackpackView();
		GameObject go = new GameObject("Character");
		go.AddComponent<Character>();
		go.AddComponent<LifeUnit>();
		go.AddComponent<Rigidbody2D>();
		go.AddComponent<BoxCollider2D>();
		GameObject model = Add<CharacterGenerator>(go, "Animation").gameObject;
		model.AddComponent<SkinnedMeshRenderer>().materials = new[] { new Material("") };
		model.AddComponent<Animator>();
		Add<SkinnedMeshRenderer>(model, "Weapon");
		Add<SkinnedMeshRenderer>(model, "Offhand");
		ItemMagnet magnet = Add<ItemMagnet>(go);
		magnet.box = magnet.gameObject.AddComponent<BoxCollider2D>();
		go.AddComponent<CharacterEquipment>();
		return go;
	}

	/// <summary>The HUD's backpack view (held) with the labels and grid its UpdateData reads.</summary>
	internal static void BackpackView()
	{
		GameObject go = Child(GameManager.instance.uIIngame.gameObject, "CharBag");
		go.SetActive(false);
		CharBagUI bag = go.AddComponent<CharBagUI>();
		bag.goldText = Add<UILabel>(bag.gameObject);
		bag.slotText = Add<UILabel>(bag.gameObject);
		bag.slotsGrid = Add<UIGrid>(bag.gameObject);
		bag.slotsGroup = bag.slotsGrid.gameObject;
		GameManager.instance.uIIngame.charBag = bag;
	}

	/// <summary>The character shown as after the night's start, with the main camera and the shadow it reads.</summary>
	static Character BuildCharacter()
	{
		GameManager.instance.blopShadowPref = Prefab<SpriteRenderer>("BlopShadow").gameObject;
		new GameObject("Main Camera").AddComponent<Camera>();
		CameraController.instance = Held<CameraController>("CameraController");
		GameObject go = CharacterRig();
		StandIn.Frame();
		go.SetActive(true);
		StandIn.Frame();
		return go.GetComponent<Character>();
	}

	/// <summary>
	/// Slots of the character wheel with the backgrounds and label their Awake reads, awake before
	/// the form (whose Awake already selects them) as the prefab's children are.
	/// </summary>
	static CharWheelButton[] Wheel(GameObject form, string name, int count)
	{
		GameObject group = new GameObject(name);
		CharWheelButton[] slots = new CharWheelButton[count];
		for (int i = 0; i < count; i++) {
			GameObject go = new GameObject("Slot");
			go.SetActive(false);
			go.transform.parent = group.transform;
			Add<UISprite>(go, "BackgroundNormal");
			Add<UISprite>(go, "BackgroundPressed");
			Add<UILabel>(go);
			slots[i] = go.AddComponent<CharWheelButton>();
			go.SetActive(true);
		}
		group.transform.parent = form.transform;
		return slots;
	}

	/// <summary>
	/// The character screen (ScreenCharacter with its FormCharacter) with the parts its code reads,
	/// opened as GUIManager.showScreen does (it makes lastSelectedGUIObjects).
	/// </summary>
	static FormCharacter OpenCharacterScreen()
	{
		GUIManager.instance.lastSelectedGUIObjects = new System.Collections.Generic.Dictionary<SCREEN, GUIObject>();
		GUIManager.instance.tooltipContainerScreen = Add<Transform>(GUIManager.instance.gameObject).gameObject;
		GUIManager.instance.screenContainer = Add<Transform>(GUIManager.instance.gameObject).gameObject;
		Transform goldGroup = Add<UIPanel>(GameManager.instance.uIIngame.gameObject, "GoldGroup").transform;
		Add<Transform>(goldGroup.gameObject, "GoldIcon");
		GameManager.instance.uIIngame.goldGroup = goldGroup;
		GameObject go = new GameObject("ScreenCharacter");
		go.SetActive(false);
		ScreenCharacter screen = go.AddComponent<ScreenCharacter>();
		screen.prefabTooltipBase = Card();
		FormCharacter form = Add<FormCharacter>(go, "FormCharacter");
		screen.formCharacter = form;
		GameObject f = form.gameObject;
		form.equipButtonSlots = Wheel(f, "Equipments", 10);
		form.upgradeButtonSlots = Wheel(f, "Upgrades", 5);
		form.equipmentsGroup = form.equipButtonSlots[0].transform.parent.gameObject;
		form.upgradesGroup = form.upgradeButtonSlots[0].transform.parent.gameObject;
		form.equipmentsTab = Add<Transform>(f, "EquipmentsTab").gameObject;
		form.upgradesTab = Add<Transform>(f, "UpgradesTab").gameObject;
		form.listInv = Add<ListBase>(f, "ListInv");
		form.listStat = Add<ListBase>(f, "ListStat");
		form.labelDamage = Add<UILabel>(f);
		form.labelHealth = Add<UILabel>(f);
		form.labelMana = Add<UILabel>(f);
		form.btnHelp = Button(f, "Interact");
		form.btnDetails = Button(f, "Attack");
		form.btnChangeAppearance = Button(f, "Attack");
		form.skillsGroup = Add<UIGrid>(f, "Skills").transform;
		for (int i = 0; i < 3; i++) {
			ButtonBase skill = Add<ButtonBase>(form.skillsGroup.gameObject, "Skill");
			Add<UISprite>(skill.gameObject, "SlotIcon");
			skill.gameObject.AddComponent<ParticleSystem>();
		}
		form.skillTip = Add<Transform>(f, "SkillTip").gameObject;
		form.changeEquipBtn = Add<Transform>(f, "ChangeEquip");
		UpgradeItemInfo info = Add<UpgradeItemInfo>(f, "UpgradeItemInfo");
		GameObject i0 = info.gameObject;
		i0.AddComponent<ParticleSystem>();
		info.icon = Add<UISprite>(i0);
		info.levelText = Add<UILabel>(i0);
		info.healthText = Add<UILabel>(i0);
		info.itemNameText = Add<UILabel>(i0);
		info.changeText = Add<UILabel>(i0);
		info.costText = Add<UILabel>(i0);
		info.costText.gameObject.AddComponent<TweenAlpha>();
		info.healthGroup = Add<Transform>(i0);
		info.costGroup = Add<Transform>(i0);
		info.skillsGroup = Add<Transform>(i0);
		info.upgradedIconGroup = Add<Transform>(i0);
		form.upgradeItemInfo = info;
		form.upgradeBtn = Add<UIWidget>(f, "UpgradeBtn");
		form.upgradeBtn.gameObject.AddComponent<TweenScale>();
		UpgradedIcon icon = Prefab<UpgradedIcon>("UpgradedIcon");
		icon.uiSprite = Add<UISprite>(icon.gameObject);
		form.upgradedIconPref = icon.gameObject;
		go.SetActive(true);
		StandIn.Frame();
		return form;
	}

	/// <summary>
	/// The Ward, an offhand the shipped config does not carry (its entry holds what Ward reads), owned
	/// and equipped; its mesh Character/Offhand_Ward (art); and its prefab Prefabs/ThrowWeapons/WardBullet:
	/// the WardBullet with its box and body, its eye, the model's animator and its two [min, max] timers.
	/// </summary>
	static void Ward()
	{
		ConfigManager.equipmentsConfig["offhand"]["items"]["Ward"] = JsonMapper.ToObject("{\"offhandType\": \"Ward\", \"animType\": \"throw\", \"useMana\": 10,"
			+ " \"skillRange\": 10.0, \"lifeTime\": 10.0, \"seeRange\": 8.0, \"shotTimeMin\": 1.0, \"shotTimeMax\": 2.0}");
		ConfigManager.addToInventory(inventory, "Ward");
		save["equipped"][5] = save["equippedVisual"][5] = "Ward";
		GameObject mesh = Resources.Load<GameObject>("Character/Offhand_Ward");
		mesh.AddComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh();
		mesh.AddComponent<ElementBoneData>();
		GameObject go = Resources.Load<GameObject>("Prefabs/ThrowWeapons/WardBullet");
		go.AddComponent<BoxCollider2D>();
		go.AddComponent<Rigidbody2D>();
		WardBullet ward = go.AddComponent<WardBullet>();
		ward.eyeTrans = Child(go, "Eye").transform;
		Add<Animator>(go, "Animation");
		ward.shotTimer = new float[2];
		ward.idleTimer = new float[] { 3, 5 };
	}

	/// <summary>
	/// The upgrade form (FormUpgrade, ScreenUpgrade's formCharacter, a prefab not written here), held,
	/// with the stat list and labels its showStats fills. Its refresh cannot run here: it reads each
	/// upgrade's skills as per-level lists, and the shipped upgrades config gives single numbers.
	/// </summary>
	static FormUpgrade UpgradeForm()
	{
		GameObject go = new GameObject("FormCharacter");
		go.SetActive(false);
		FormUpgrade form = go.AddComponent<FormUpgrade>();
		form.listStat = Add<ListBase>(go, "ListStat");
		form.labelDamage = Add<UILabel>(go);
		form.labelHealth = Add<UILabel>(go);
		form.labelMana = Add<UILabel>(go);
		return form;
	}

	static readonly string[] skillTutorials = { "FirstSkill", "glideTut", "dashTut", "doubleJumpTut" };

	/// <summary>Opens the Upgrades tab (Inventory key).</summary>
	static void UpgradesTab()
	{
		Tap(KeyCode.Tab);
	}

	/// <summary>Moves from the first upgrade slot down to the armour's, which shows its cost and whether it is affordable.</summary>
	static void SelectVest(FormCharacter form)
	{
		GUIManager.instance.selectedGUIObject = form.upgradeButtonSlots[0];
		GUIManager.instance.selectedGUIObject = form.upgradeButtonSlots[1];
	}

	/// <summary>The upgrade button takes two presses: the first shows the cost, the second buys.</summary>
	static void Buy()
	{
		Press(KeyCode.Space, GUIManager.instance.processKey);
		Press(KeyCode.Space, GUIManager.instance.processKey);
	}

	[Fact]
	public void EquippingAnOwnedWeaponChangesTheCharacterStats()
	{
		StartSlot(skillTutorials);
		Character character = BuildCharacter();
		FormCharacter form = OpenCharacterScreen();
		ConfigManager.addToInventory(inventory, "KitchenKnife");
		Assert.Equal(14, character.characterStats.damage);

		form._selectedButtonIndex = 0; // the weapon slot clicked (its setter then opens ScreenInventory)
		Assert.True(form.equip("KitchenKnife"));

		Assert.Equal("KitchenKnife", (string)save["equipped"][0]);
		Assert.Equal(16, character.characterStats.damage);
		Assert.Equal(15, character.characterStats.critC);
		Assert.Equal("[\"weapon\"]", save["UsedEquipmentType"].ToJson());
		Assert.Equal("[\"dagger\"]", save["UsedWeaponType"].ToJson());
		AssertNoException();
	}

	[Fact]
	public void AnItemNotOwnedFallsBackToTheLastOwnedOfItsType()
	{
		StartSlot(skillTutorials);
		Character character = BuildCharacter();
		FormCharacter form = OpenCharacterScreen();
		ConfigManager.addToInventory(inventory, "KitchenKnife");

		form._selectedButtonIndex = 0;
		form.equip("IronSword");

		Assert.Equal("KitchenKnife", (string)save["equipped"][0]);
		Assert.Equal(16, character.characterStats.damage);
		AssertNoException();
	}

	[Fact]
	public void UpgradingTheVestTakesItsCostAndRaisesItsLevel()
	{
		StartSlot(skillTutorials);
		Character character = BuildCharacter();
		FormCharacter form = OpenCharacterScreen();
		UpgradesTab();
		SelectVest(form);

		Buy();

		Assert.Equal(10, gold);
		Assert.Equal(2, (int)inventory["armor"]["CardboardVest"]["level"]);
		Assert.Equal(116, character.characterStats.health);
		AssertNoException();
	}

	[Fact]
	public void AtItsLastLevelTheVestBecomesTheNextOfItsChainWhoseLastLevelIsTheEnd()
	{
		StartSlot(skillTutorials);
		inventory["armor"]["CardboardVest"]["level"] = 2;
		save["gold"] = 10;
		Character character = BuildCharacter();
		FormCharacter form = OpenCharacterScreen();
		UpgradesTab();
		SelectVest(form);

		Buy();
		Assert.Equal(10, gold);
		Assert.Equal(2, (int)inventory["armor"]["CardboardVest"]["level"]);

		save["gold"] = 100;
		SelectVest(form);
		Buy();
		Assert.Equal(75, gold);
		Assert.Equal("{\"TinVest\":{\"level\":1}}", inventory["armor"].ToJson());
		Assert.Equal("TinVest", (string)save["equipped"][2]);
		Assert.Equal("TinVest", (string)save["equippedVisual"][2]);
		Assert.Equal(2, character.JumpCountMax);

		Buy();
		Assert.Equal(15, gold);
		save["gold"] = 100;
		SelectVest(form);
		Buy();
		Assert.Equal(100, gold);
		Assert.Equal(2, (int)inventory["armor"]["TinVest"]["level"]);
		AssertNoException();
	}

	[Fact]
	public void AWardPlacedFacingLeftFacesLeft()
	{
		StartGame();
		LoadSlot();
		Ward();
		ScenePrefabs.FightRoom("BedRoom");
		GameManager.instance.bulletsGroup = new GameObject("Bullets").transform;
		Character character = ScenePrefabs.Character();
		// The character turns left.
		StandIn.Press(KeyCode.LeftArrow);
		StandIn.Frame();
		StandIn.Release(KeyCode.LeftArrow);

		Tap(KeyCode.I); // Technique
		StandIn.Run(1);

		WardBullet ward = GameManager.instance.bulletsGroup.GetComponentInChildren<WardBullet>();
		Assert.Equal(-1, character.direction);
		Assert.Equal(-1, ward.direction);
		Assert.Equal(-1, ward.transform.localScale.x);
		AssertNoException();
	}

	[Fact]
	public void TheUpgradeFormListsTheCharactersStats()
	{
		StartSlot(skillTutorials);
		Character character = BuildCharacter();
		FormUpgrade form = UpgradeForm();

		form.showStats();

		// The starting kit's armour 0, critical chance 10, critical damage 160 and knock back 3.
		Assert.Equal(new[] { 0, 10, 160, 3 }, new[] { character.characterStats.armor, character.characterStats.critC, character.characterStats.critD, character.characterStats.knockB });
		Assert.Equal("[{\"label\":\"Armor\",\"value\":0},{\"label\":\"Critical Chance\",\"value\":10},"
			+ "{\"label\":\"Critical Damage\",\"value\":160},{\"label\":\"Knock Back\",\"value\":3}]", form.listStat.data?.ToJson());
		AssertNoException();
	}

	[Fact]
	public void AnUpgradeIsAvailableWhileAPieceBelowItsLastLevelIsAffordable()
	{
		StartSlot();
		Assert.True(GameManager.instance.CheckUpgradeAvailable());
		save["gold"] = 7;
		Assert.False(GameManager.instance.CheckUpgradeAvailable());
		save["gold"] = 100;
		// A piece at its last level does not undo an earlier piece's yes.
		inventory["boots"][0]["level"] = 3;
		Assert.True(GameManager.instance.CheckUpgradeAvailable());
		foreach (string type in new[] { "helmet", "armor", "gloves", "cloak", "boots" }) inventory[type][0]["level"] = 3;
		Assert.False(GameManager.instance.CheckUpgradeAvailable());
	}
}
