using LitJson;
using UnityEngine;
using Xunit;

/// <summary>
/// The game started as the start does, a new slot loaded, and what the night's start
/// (GameManager.StartGame) adds for these jobs: GameData, AchievementManager, TutorialManager.
/// The scene objects the screens read (GUIManager, SoundManager, the room) need the whole UI root,
/// the audio and the room generation to start, which belong to other jobs: they stand inactive
/// here, with their instance set as their Awake/Start would set it.
/// Tutorials: a new slot has seen none, and a screen's first opening starts one from the prefab
/// GUI/Tutorial/TutPref (art: a TutorialItem with its bubble). The tests give the slot the flags the
/// game writes into guidedObjects once it has shown them.
/// </summary>
public abstract class EconomyTest : GameTest
{
	protected static JsonData save { get { return ConfigManager.InventoryPlayerConfig; } }
	protected static JsonData inventory { get { return save["inventory"]; } }
	protected static int gold { get { return (int)save["gold"]; } }

	protected void StartSlot(params string[] seenTutorials)
	{
		StartGame();
		LoadSlot();
		foreach (string flag in seenTutorials) save["guidedObjects"].Add(flag);
		new GameData();
		GameObject manager = GameManager.instance.gameObject;
		AchievementManager.instance = manager.AddComponent<AchievementManager>();
		TutorialManager.instance = manager.AddComponent<TutorialManager>();
		GUIManager.instance = Held<GUIManager>("GUIManager");
		SoundManager.instance = Held<SoundManager>("SoundManager");
		SoundManager.instance.sfxGroup = SoundManager.instance.transform;
		Room.instance = Held<Room>("Room");
		Room.instance.roomData = new RoomData("Base");
		Room.instance.roomGen = Room.instance.gameObject.AddComponent<RoomGen>();
		Room.instance.roomGen.roomId = "Base";
	}

	/// <summary>
	/// Starts the QuestManager as the night's start does (EnableQuestManager), with the parts of the
	/// scene its Start reads: a minimap, the quest board.
	/// </summary>
	internal static void StartQuests()
	{
		GameManager.instance.keyGroup = Add<Transform>(GameManager.instance.uIIngame.gameObject, "KeyGroup");
		Add<UIPanel>(GameManager.instance.uIIngame.gameObject, "MiniMap").gameObject.AddComponent<MiniMap>();
		ScenePrefabs.QuestBoard();
		GameManager.instance.npcGroup = new GameObject("npcGroup").transform;
		StandIn.Frame();
		GameManager.instance.questManager.enabled = true;
		StandIn.Frame();
	}


	/// <summary>A side quest accepted: its goal copied into the slot's current quests, as AddSideQuest does.</summary>
	internal static JsonData Accept(string quest)
	{
		JsonData goal = JsonMapper.ToObject(ConfigManager.sideQuestsConfig[quest]["Goal"].ToJson());
		QuestManager.instance.GetCurrentQuestsData()[quest] = goal;
		return goal;
	}

	internal static T Held<T>(string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		return go.AddComponent<T>();
	}

	protected static T Prefab<T>(string name) where T : Component
	{
		return StandIn.NewPrefab(name).AddComponent<T>();
	}

	/// <summary>A key prompt with the parts its Start reads.</summary>
	protected static CustomButton Button(GameObject parent, string key)
	{
		if (CustomButton.buttonImagePref == null) Resources.Load<GameObject>("GUI/ButtonImage").AddComponent<UISprite>();
		CustomButton button = Add<CustomButton>(parent, "Button");
		GameObject go = button.gameObject;
		button.twScale = go.AddComponent<TweenScale>();
		button.circleSprite = Add<UISprite>(go);
		button.shadowSprite = Add<UISprite>(go);
		button.keyCodeLabel = Add<UILabel>(go);
		button.actionLabel = Add<UILabel>(go);
		button.buttonName = key;
		return button;
	}

	/// <summary>An item card (the code asks the prefab for its TooltipBase).</summary>
	protected static GameObject Card()
	{
		TooltipBase card = Prefab<TooltipBase>("InvCard");
		card.gameObject.AddComponent<UIPanel>();
		card.labelLabel = Add<UILabel>(card.gameObject);
		card.labelDesc = Add<UILabel>(card.gameObject);
		return card.gameObject;
	}

	/// <summary>Holds a key down for a frame and calls what reads it then (GUIManager calls these on a key).</summary>
	protected static void Press(KeyCode key, System.Func<bool> handler)
	{
		StandIn.Press(key);
		StandIn.Frame();
		handler();
		StandIn.Release(key);
		StandIn.Frame();
	}
}

public class InventoryTests : EconomyTest
{
	[Fact]
	public void AddingAndRemovingChangeTheSlotsInventoryAndThePlayersAdditionsAreAnnounced()
	{
		StartSlot();
		string added = "";
		ConfigManager.instance.onAddToInventoryPlayer += (id, type) => added += id + ":" + type + " ";

		ConfigManager.addToInventory(inventory, "KitchenKnife");
		ConfigManager.addToInventory(inventory, "Wood", "misc", 3);
		ConfigManager.removeFromInventory(inventory, "Screw", "misc");

		Assert.Equal("KitchenKnife:weapon Wood:misc ", added);
		Assert.Equal("{}", inventory["weapon"]["KitchenKnife"].ToJson());
		Assert.Equal(5, (int)inventory["misc"]["Wood"]["quantity"]);
		Assert.False(inventory["misc"].ContainsKey("Screw"));
		AssertNoException();
	}

	[Fact]
	public void AHeldItemIsNotAddedTwiceARemovalPastTheStackIsRefusedAndAnItemWithoutCountGoesAtOnce()
	{
		StartSlot();

		ConfigManager.addToInventory(inventory, "PlasticSword", "weapon", 3);
		ConfigManager.removeFromInventory(inventory, "Wood", "misc", 3);
		Assert.Equal("{}", inventory["weapon"]["PlasticSword"].ToJson());
		Assert.Equal(2, (int)inventory["misc"]["Wood"]["quantity"]);

		ConfigManager.removeFromInventory(inventory, "PlasticSword", "weapon", 3);
		Assert.False(inventory["weapon"].ContainsKey("PlasticSword"));
		AssertNoException();
	}

	[Fact]
	public void ThePlayersEquipmentCountsTowardsSideQuestsButMaterialsDoNot()
	{
		StartSlot();
		StartQuests();
		// A side quest for an offhand and a material, which the shipped quests do not ask for.
		ConfigManager.sideQuestsConfig["Kit"] = JsonMapper.ToObject("{\"QuestGiver\": \"Monger\", \"WeaponCondition\": \"\", \"RoomCondition\": \"\","
			+ " \"Goal\": {\"Dart\": {\"Type\": \"offhand\", \"Quantity\": 1}, \"Cloth\": {\"Type\": \"material\", \"Quantity\": 2}}}");
		JsonData goal = Accept("Kit");

		ConfigManager.addToInventory(inventory, "Cloth", "misc", 2);
		ConfigManager.addToInventory(inventory, "Dart");

		Assert.Equal(0f, goal["Dart"]["Quantity"].ToFloat());
		Assert.Equal(2f, goal["Cloth"]["Quantity"].ToFloat());
		AssertNoException();
	}
}
