/*
 * Loads the game's JSON configuration tables from text resources into static fields, holds the
 * active save slot's player data in InventoryPlayerConfig, and answers lookups, weighted random
 * rolls and cost and stat formulas over them. Start loads the tables in a set order because later
 * steps read earlier ones: options before language, localized text before the weapon tables, and
 * animation frames before attack timings. Edits to player data only raise dataChanged.
 * applyDataChange later writes the slot as encrypted, compressed JSON to a local file or to Steam
 * remote storage. The slot loaders reverse those steps and can fall back to the shipped defaults.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using LitJson;
using System.IO;
using System.Globalization;

public class ConfigManager : MonoBehaviour {
	/// <summary>
	/// Number of save slots LoadGameSlotsData reads; each slot is stored under the file name plus
	/// "_" plus the slot index, e.g. inventoryPlayer_0 to inventoryPlayer_2.
	/// </summary>
	public const int GAME_SLOTS_COUNT = 3;
	/// <summary>
	/// LoadBlockVisualSprites also uses this as the exclusive upper bound of its sheet numbers, so
	/// sheets 1 through 9 of a block type are tried.
	/// </summary>
	public const int BackpackCountPerSlot = 10;

	/// <summary>
	/// Awake replaces this with the first line of history.txt when that file exists, or with a
	/// fixed default when it does not.
	/// </summary>
	public static string BUILD_NUMBER_VERSION = "0.2.4";
	/// <summary>
	/// Signature of the callback addToInventory raises when items reach the player's own inventory.
	/// </summary>
	public delegate void OnAddToInventoryPlayer(string itemId, string itemType);
	
	public UIAtlas keyAtlas;
	public UIAtlas blueprintAtlas;
	
	public static string[] roomNames = {"LivingRoom", "BabyRoom", "Base", "Corridor", "Garage", "BedRoom", "Garden", "Ventilation", "TeenRoom", "DiningRoom", "BathRoom"};

	/// <summary>
	/// Assigned in Start rather than Awake, so it is still unset while other objects run their
	/// Awake; static helpers here reach instance members such as questData, CraftablesConfig,
	/// newItems and PlayTimeStart through it.
	/// </summary>
	public static ConfigManager instance;
	
	public static float blockWidth;
	public static float blockHeight;
	
	/// <summary>
	/// The "map" node of Config/maps; GetMainRoomsConfig, GetExtraRoomsConfig and GetBossRoomConfig
	/// read its main, extra and boss children.
	/// </summary>
	static JsonData mapConfig;
	public static JsonData roomsConfig;
	public static JsonData enemiesConfig;
	public static JsonData bossesScaleConfig;
	public static JsonData enemyModifiersConfig;
	public static JsonData enemyLevelsConfig;
	public static JsonData upgradesConfig;
	public static JsonData upgradeSkillsConfig;
	/// <summary>
	/// Per cost kind ("upgrades", "crafting"), an array of multipliers indexed by a level or star
	/// index; read only through GetCostModifierValue.
	/// </summary>
	static JsonData costModifierConfig;
	/// <summary>
	/// Object definitions keyed by their "name" field; when two entries share a name, the later one
	/// replaces the earlier.
	/// </summary>
	static Dictionary<string, JsonData> objectsConfig;
	/// <summary>
	/// Per-room background tables, filled lazily by LoadBackgroundObjectsCOnfig the first time
	/// GetBackgroundObjectConfig asks for a room.
	/// </summary>
	static Dictionary<string, JsonData> backgroundObjectsConfigs;
	static JsonData characterConfig;
	public static JsonData equipmentsConfig;
	public static JsonData achievementsData;
	public static JsonData gameSlotsData;
	public static JsonData NPCConfig;
	public static JsonData InventoryNPCConfig;
	/// <summary>
	/// The loaded save of the active slot. The properties below and most inventory helpers read
	/// through it, and applyDataChange writes it back. applyDataChange returns early while it is
	/// null.
	/// </summary>
	public static JsonData InventoryPlayerConfig;
	public static JsonData hazardConfig;
	public static JsonData OptionsConfig;
	public static JsonData questsConfig;
	public static JsonData sideQuestsConfig;
	public static JsonData achievementsConfig;
	public static JsonData cutSceneConfig;
	public static JsonData bossConfig;

	public static JsonData MaterialDropRateConfig;
	public static JsonData diaryConfig;
	public static JsonData activitiesConfig;
	public static JsonData ConstructionConfig;
	public static JsonData challengeConfig;
	public static JsonData SoundsConfig;
	/// <summary>
	/// Holds only the standardPercentages array of Config/pseudoRandom; GetStartProcPseudoRandom
	/// reads its rows by 5-percent steps, using each row's percent and c.
	/// </summary>
	public static JsonData PseudoRandomConfig;
	/// <summary>
	/// Copied from the options in Start; 1 shows the controller navigation-map group and 0 the
	/// keyboard group.
	/// </summary>
	public static int controlType = 0;

	public static int controllerMode = 0;
	
	/// <summary>
	/// Slot index appended to the save file name by applyDataChange.
	/// </summary>
	public static int gameSlot = 0;
	/// <summary>
	/// Chooses between local files and Steam remote storage in LoadGameSlotsData, applyDataChange
	/// and DeleteData.
	/// </summary>
	public static bool usingLocalData = true;
	/// <summary>
	/// Dirty flag set by savePlayerInventory and its aliases and cleared by applyDataChange once
	/// the slot has been written.
	/// </summary>
	public static bool dataChanged = false;
	
	public static JsonData coffersConfig;
	public static JsonData skillDropConfig;
	public static JsonData brokenItemsConfig;
	public static JsonData gameProgressConfig;
	public static JsonData cameraConfig;
	public static JsonData craftingConfig;
	public static JsonData DescConfig;
	public static JsonData tipsConfig;
	
	public static float minSlashLifetime = 0.1f;

	/// <summary>
	/// Built in Start; maps each equipment slot type to a fixed name string.
	/// </summary>
	public static Dictionary<string, string> elementsNames = null;
	
	public float secondsPassedInThisHour = 0;

	/// <summary>
	/// Start of the play session; applyDataChange and GetGameStats add the minutes since this
	/// moment to the stored MinPlay value.
	/// </summary>
	public DateTime PlayTimeStart;

	public static JsonData guiStrings;

	/// <summary>
	/// Set in Awake from the PlayerPrefs key "oldData": true when that key is missing or stored as
	/// 0.
	/// </summary>
	static bool oldData = true;
	
	public int backpackSlotCount;
	/// <summary>
	/// Item ids that GetInvDataByType (newItems) and GetCraftablesDataByType (newBlueprints) mark
	/// with "isNew" in the card data they build.
	/// </summary>
	public List<string> newMaterials = new List<string>();
	public List<string> newBlueprints = new List<string>();
	public List<string> newItems = new List<string>();
	public string languageCode = string.Empty;

	public static bool isFirstGame = false;

	/// <summary>
	/// Slot indexes whose save text failed JSON parsing in LoadGameSlotsData; that method appends
	/// to this list and never clears it.
	/// </summary>
	public static List<int> GameDatasCorrupted = new List<int>();
	
	/// <summary>
	/// These properties read InventoryPlayerConfig on every access instead of caching, so they
	/// follow whichever slot is loaded at the moment of the call.
	/// </summary>
	public JsonData backpackData{
		get{
				return InventoryPlayerConfig["backpack"];
		}
	}
	
	public JsonData questData{
		get{
				return InventoryPlayerConfig["quest"];
		}
	}
	
	public JsonData npcData{
		get{
				return questData["npcs"];
		}
	}
	
	public JsonData CraftablesConfig{
		get{
				return InventoryPlayerConfig["craftables"];
		}
	}

	/// <summary>
	/// Built in LoadWeaponsConfig as weaponType -&gt; { itemId -&gt; item entry };
	/// GetObtainItemRateById counts weapons per type from it.
	/// </summary>
	public static JsonData WeaponsConfigByType;
	/// <summary>
	/// Same grouping for offhand items by offhandType, except that the spell types listed in
	/// LoadWeaponsConfig share one "Spell" group.
	/// </summary>
	public static JsonData OffhandConfigByType;

	/// <summary>
	/// Item id -&gt; decorated equipment entry, filled by GetEquipmentConfig; it holds the same
	/// objects that sit inside equipmentsConfig.
	/// </summary>
	public static Dictionary<string, JsonData> equipmentConfigCache;
	/// <summary>
	/// Loaded once by LoadRoomGenConfig; the null check there keeps later calls from reading the
	/// file again.
	/// </summary>
	public static JsonData RoomGenConfig = null;
	public static int minRoomWidth;
	public static int maxRoomWidth;
	public static int minRoomHeight = 3;
	public static int maxRoomHeight = 3;

	public static JsonData ObjectBlockConfigLogic;
	public static JsonData ObjectBlockConfigLogicTest;
	public static JsonData ObjectBlockConfigForeground;
	public const string BLOCK_COMMON_PATH = "Environments/Blocks/Common/";
	public const string BLOCK_EXTSHADE_PATH = "Environments/Blocks/ExtShade/";
	public const string BLOCK_LOGIC_PATH = "Environments/BlockLogic/";
	public const string BLOCK_LOGIC_PATH_TEST = "Environments/BlockLogicTest/";
	public const string BLOCK_FOREGROUND_PATH = "Environments/BlockForeground/";
	public const string BLOCK_VISUAL_PATH = "Environments/Blocks/";
	public const string BLOCK_VISUALPART_PATH = "Environments/BlockVisualPart/";
	public const int BLOCK_FLOOR_VAR_COUNT = 5;
	public const int BLOCK_BACKGROUND_VAR_COUNT = 4;
	/// <summary>
	/// Compiled defaults that LoadRoomGenConfig overwrites from Config/roomgen.
	/// </summary>
	public static float difficultyIncrementStartPercent = 50f;
	public static float difficultyIncrementPercentOnZero = 34f;
	public static float difficultyIncrementPerRoom = 0.9f;
	//Atlas
	public static Dictionary<string, object> blockVisualAtlasDic = new Dictionary<string, object>();
	public static Dictionary<string, Dictionary<string, Sprite>> blockVisualPartSprites = null;

	/// <summary>
	/// Invoked by addToInventory with the item id and type when items are added to the player's
	/// live inventory.
	/// </summary>
	public OnAddToInventoryPlayer onAddToInventoryPlayer;
	public Action OnPlayerEquipChange;

	/// <summary>
	/// Runs before any Start. It clears the equipped-item cache, replaces the PRD registry and the
	/// EventManager instance, and resolves the build number.
	/// </summary>
	void Awake(){
		equippedItemsDatas = null;
		PRD.PRDs = new Dictionary<string, PRD>();
		EventManager.instance = new EventManager();
		Aes aes = new Aes();
		oldData = PlayerPrefs.GetInt("oldData", 0) == 0;

		// Only the first line is used; an empty history.txt leaves BUILD_NUMBER_VERSION at its
		// compiled value.
		if(File.Exists("history.txt")){
			string[] history = File.ReadAllLines("history.txt");
			if(history != null && history.Length >0){
				BUILD_NUMBER_VERSION = history[0];
			}
		}else{
			BUILD_NUMBER_VERSION = "1.0";//fail history file, default build
		}
	}
	
	void Update () {

	}
	
	public static KeyCode resetSettingKeyKeyboard = KeyCode.Backspace;
	public static KeyCode resetSettingKeyJoystick = KeyCode.JoystickButton7;

	public static List<string> toolIds;

	// Use this for initialization
	void Start () {
		// Start loads every table from scratch and runs again from resetAllData, so each
		// assignment here must tolerate being repeated. instance is set first so that later
		// helpers can reach instance members.
		instance = this;
		equipmentConfigCache = new Dictionary<string, JsonData>();
		cameraConfig = loadConfig("cameraConfig");
		// Cleared on every Start, so vent cell mappings do not survive a data reset.
		VentCellMap = new Dictionary<RoomData, Dictionary<string, string>>();

		// Must be loaded before initBaseAttackTimeInfo, which walks its keys to build the weapon
		// attack timings.
		CodeNameToAnimNameConfig = loadConfig("CodeNameToAnimName");
		
		brokenItemsConfig = loadConfig("brokenItems");
		coffersConfig = loadConfig("coffers");
		skillDropConfig = loadConfig("skillDrop");
		NPCConfig = loadConfig("NPC");
		InventoryNPCConfig = loadConfig("inventoryNPC");
		InventoryPlayerConfig = null;

		if(ExtensionMethods.ContainsKey(InventoryPlayerConfig, "achievementsSaved")){
			achievementsData = InventoryPlayerConfig["achievementsSaved"];
		}else{
			achievementsData = loadConfig("achievementsSaved");
		}

		MaterialDropRateConfig = loadConfig("MaterialDropRate");
		AnimationConfig = loadConfig("animationConfig");
		// Overwrites the 30 fps default; every attack time is a frame count divided by this value.
		AnimFrameRate = AnimationConfig["frameRate"].ToFloat();
		// tempOptionConfig is the player's saved options (loadData creates that file from the
		// defaults on first run); oldOptionConfig is the shipped default, and their "version"
		// fields decide whether to migrate.
		JsonData tempOptionConfig = loadData("options");
		
		JsonData oldOptionConfig = loadConfig("options");
		// On a version mismatch the defaults are rebuilt and the player's controls, control type,
		// control mode and still-valid setting choices are carried over; otherwise the saved
		// options are used unchanged.
		if (!tempOptionConfig.ContainsKey("version") ||
		    tempOptionConfig["version"].ToString() != oldOptionConfig["version"].ToString()) {
			Debug.Log ("Reload Options");
			OptionsConfig = loadConfig("options");

			OptionsConfig["controls"] = tempOptionConfig["controls"];
			if(tempOptionConfig.ContainsKey("controlType") && OptionsConfig.ContainsKey("controlType"))
				OptionsConfig["controlType"] = tempOptionConfig["controlType"].ToInt();
			if(tempOptionConfig.ContainsKey("controlMode") && OptionsConfig.ContainsKey("controlMode"))
				OptionsConfig["controlMode"] = tempOptionConfig["controlMode"].ToInt();
			foreach (string keyName in OptionsConfig["settings"].Keys) {
				// A saved choice survives only if the setting still exists and its index fits the
				// new values list, e.g. a saved value of 3 against a list of 3 entries is dropped
				// and the default stays.
				if(tempOptionConfig["settings"].ContainsKey(keyName) && tempOptionConfig["settings"][keyName]["value"].ToInt() < OptionsConfig["settings"][keyName]["values"].Count)
					OptionsConfig["settings"][keyName]["value"] = tempOptionConfig["settings"][keyName]["value"].ToInt();
			}
			// Writing the migrated options back stores the new version, so the next launch takes
			// the else branch.
			saveData(OptionsConfig, "options");

		} else {
			OptionsConfig = loadData("options");
		}

		controlType = (int)OptionsConfig["controlType"];
		// Exactly one navigation-map group is shown for control types 0 and 1; any other value
		// hides both.
		GameManager.instance.uIIngame.navMapControllerGroup.SetActive(controlType==1);
		GameManager.instance.uIIngame.navMapKeyBoardGroup.SetActive(controlType==0);

		#region Language
		// Must follow the options block because LoadLanguage reads the Language setting from
		// OptionsConfig.
		LoadLanguage();

		if(string.IsNullOrEmpty(languageCode))
			languageCode = "EN";

		// Each localized table is picked by suffix, e.g. "diary_EN"; LoadWeaponsConfig below
		// depends on DescConfig loaded here.
		diaryConfig = loadConfig("diary_" + languageCode);
		cutSceneConfig = loadConfig("cutScene_" + languageCode);
		// Replaces the unlocalized NPCConfig loaded earlier in Start.
		NPCConfig = loadConfig("NPC_" + languageCode);
		DescConfig = loadConfig("desc_" + languageCode);
		guiStrings = loadConfig("guiStrings_" + languageCode);
		bossConfig = loadConfig("boss_" + languageCode);
		tipsConfig = loadConfig("tips_" + languageCode);
		#endregion

		ConstructionConfig = loadConfig("construction");
		SoundsConfig = loadConfig("sounds");
		craftingConfig = loadConfig("crafting");
		hazardConfig = loadConfig("hazard");
		costModifierConfig = loadConfig("costModifier");
		PseudoRandomConfig = loadConfig("pseudoRandom")["standardPercentages"];

		// Fills AnimFrames, which both init calls after it read to compute attack timings.
		buildCharacterAnimConfig("Brand");
		initBaseAttackTimeInfo();
		initBaseOffhandAttackTimeInfo();

		// Order matters: LoadObjectBlockConfig builds its lookup dictionaries straight after
		// loading, and LoadWeaponsConfig needs DescConfig and craftingConfig already loaded.
		LoadRoomGenConfig();
		LoadObjectsConfig();
		LoadEnemiesConfig();
		LoadMapConfig();
		LoadUpgradeConfig();
		LoadObjectBlockConfig();
		LoadCharacterConfig();
		LoadWeaponsConfig();
		LoadGameProgressConfig();
		LoadCutSceneConfig();

		// Each atlas becomes a dictionary keyed by sprite name; duplicate names inside one atlas
		// make AtlasTextureToSprites throw.
		AtlasWeaponSprites = AtlasTextureToSprites("GUI/Atlas/WeaponAtlas");
		AtlasMaterialSprites = AtlasTextureToSprites("GUI/Atlas/MaterialDropAtlas");
		AtlasBlueprintSprites = AtlasTextureToSprites("GUI/Atlas/BlueprintAtlas");

		elementsNames = new Dictionary<string, string>();
		elementsNames["weapon"] = "Weapon (Instance)";
		elementsNames["offhand"] = "Offhand (Instance)";
		elementsNames["helmet"] = "Head (Instance)";
		elementsNames["armor"] = "Body (Instance)";
		elementsNames["cloak"] = "Coat (Instance)";
		elementsNames["gloves"] = "Hand (Instance)";
		elementsNames["boots"] = "Foot (Instance)";

		PseudoRandom pseudoRandom = new PseudoRandom();
	}

	/// <summary>
	/// Grants CompleteFullGame when it is still listed in currentAchievements and TheMother is in
	/// huntedBosses; the 49-nights achievement also needs the current night below 50, so finishing
	/// on night 49 qualifies and night 50 does not.
	/// </summary>
	public void ReCheckFullGameAchievements(){
		JsonData bossesHunted = ConfigManager.instance.questData["main"]["huntedBosses"];

		Debug.Log(bossesHunted.ToJson());
		Debug.Log(achievementsData.ToJson());

		if(achievementsData["currentAchievements"].ContainsKey("CompleteFullGame") && bossesHunted.ContainsKey("TheMother")){
			AchievementManager.instance.UpdateAchievement("CompleteFullGame", 1, 0);
		}

		if(achievementsData["currentAchievements"].ContainsKey("CompleteTheGamesWithin49Nights") && bossesHunted.ContainsKey("TheMother") && GetCurrentNight() < 50){
			AchievementManager.instance.UpdateAchievement("CompleteTheGamesWithin49Nights", 1, 0);
		}
	}

	/// <summary>
	/// Rebuilds gameSlotsData as a JSON array with one entry per slot, in slot order. Defaults are
	/// not loaded, so a missing or emptied slot is stored as null. A slot whose text fails to parse
	/// is also null, and its index goes into GameDatasCorrupted.
	/// </summary>
	public void LoadGameSlotsData(){
		gameSlotsData = new JsonData();
		bool dataCorrupted;

		for (int i = 0; i < GAME_SLOTS_COUNT; i++) {
			JsonData tempDataConfig;
			if(usingLocalData){
				tempDataConfig = loadData("inventoryPlayer", i, false, out dataCorrupted);
			}else{
				tempDataConfig = LoadDataSteam("inventoryPlayer", i, false, out dataCorrupted);
			}
			
			gameSlotsData.Add(tempDataConfig);
			if(dataCorrupted)
				GameDatasCorrupted.Add(i);
		}

		for (int i =0; i < Steamworks.SteamRemoteStorage.GetFileCount(); i++) {
			int s = 0;
			string strFile = Steamworks.SteamRemoteStorage.GetFileNameAndSize(i,out s);
		}
	}

	void resetCloudSave(){
		for (int i =0; i < Steamworks.SteamRemoteStorage.GetFileCount(); i++) {
			int s = 0;
			Steamworks.SteamRemoteStorage.FileDelete(Steamworks.SteamRemoteStorage.GetFileNameAndSize(i, out s));
		}
	}

	/// <summary>
	/// The Language setting stores an index into its values list, e.g. value 1 with values
	/// ["EN","DE"] gives "DE"; this requires OptionsConfig to be loaded first.
	/// </summary>
	public void LoadLanguage(){
		int index = (int)OptionsConfig["settings"]["Language"]["value"];
		languageCode = (string)OptionsConfig["settings"]["Language"]["values"][index];
	}

	/// <summary>
	/// Loads the quest, side-quest, achievement, activity and challenge tables; the cutscene text
	/// itself is loaded per language in Start.
	/// </summary>
	private void LoadCutSceneConfig(){

		questsConfig = loadConfig("quests");
		sideQuestsConfig = loadConfig("sideQuests");
		achievementsConfig = loadConfig("achievements");
		activitiesConfig = loadConfig("activities");
		challengeConfig = loadConfig("challenge");
	}

	/// <summary>
	/// Clears the slot's entry in gameSlotsData, so LoadGameSlotsData must have run first, then
	/// removes or empties the stored file through DeleteData.
	/// </summary>
	public static void DeleteGameSlot(int slot) {
		gameSlotsData[slot] = null;
		DeleteData("inventoryPlayer", slot);
	}

	/// <summary>
	/// The gameProgress table supplies the enemies, rooms, levels and key sections read by the
	/// enemy-spawn helpers and GetKeySpawnConfig.
	/// </summary>
	private void LoadGameProgressConfig() {

		string jsonContent = ReadText.Read("Config/gameProgress");
		gameProgressConfig = JsonMapper.ToObject(jsonContent);
	}
	
	private void LoadCharacterConfig() {
		string jsonContent = ReadText.Read("Config/character");
		characterConfig = JsonMapper.ToObject(jsonContent);
	}
	
	/// <summary>
	/// Loads the equipment catalog and derives from it: per-category colors, localized special-stat
	/// names, and the by-type weapon and offhand groupings.
	/// </summary>
	private void LoadWeaponsConfig() {
		string jsonContent = ReadText.Read("Config/weapons");
		equipmentsConfig = JsonMapper.ToObject(jsonContent);

		itemColors = new Dictionary<string, Color>();
		itemColorsHex = new Dictionary<string, string>();
		// Each top-level category of the catalog gets its itemColor twice, as a parsed Color and
		// as the raw hex text used in markup.
		for (int i=0; i<equipmentsConfig.Count; i++) {
			itemColors.Add(equipmentsConfig.GetKeyByIndex(i), equipmentsConfig[i]["itemColor"].ToString().ToColor());
			itemColorsHex.Add(equipmentsConfig.GetKeyByIndex(i), equipmentsConfig[i]["itemColor"].ToString());
		}

		// DescConfig["stats"] must hold every name in specialStatNames, so this step depends on
		// the language tables loaded earlier in Start.
		specialStatNamesLocalized = new string[specialStatNames.Length];
		for (int i=0; i<specialStatNames.Length; i++) {
			specialStatNamesLocalized[i] = DescConfig["stats"][specialStatNames[i]].ToString();
		}

		// Example: a weapon "w1" with weaponType "sword" ends up at
		// WeaponsConfigByType["sword"]["w1"], pointing at the same entry object as the catalog.
		WeaponsConfigByType = JsonMapper.ToObject("{}");
		for (int i=0; i<equipmentsConfig["weapon"]["items"].Count; i++) {
			string weaponType = equipmentsConfig["weapon"]["items"][i]["weaponType"].ToString();
			if(!WeaponsConfigByType.ContainsKey(weaponType)){
				WeaponsConfigByType[weaponType] = JsonMapper.ToObject("{}");
			}
			WeaponsConfigByType[weaponType][equipmentsConfig["weapon"]["items"].GetKeyByIndex(i)] = equipmentsConfig["weapon"]["items"][i];
		}
		OffhandConfigByType = JsonMapper.ToObject("{}");
		for (int i=0; i<equipmentsConfig["offhand"]["items"].Count; i++) {
			string offHandType = equipmentsConfig["offhand"]["items"][i]["offhandType"].ToString();
			// These spell-like offhand types are merged into one "Spell" group; all other offhand
			// types get a group of their own.
			if(offHandType.In(new string[]{"Blast","Bolt","Shield","Freeze","Shockwave","Orb","Shadow,Ward","Blink","Ward","Shadow"})){
				offHandType = "Spell";
			}
			if(!OffhandConfigByType.ContainsKey(offHandType)){
				OffhandConfigByType[offHandType] = JsonMapper.ToObject("{}");
			}
			OffhandConfigByType[offHandType][equipmentsConfig["offhand"]["items"].GetKeyByIndex(i)] = equipmentsConfig["offhand"]["items"][i];
		}
	}

	/// <summary>
	/// Returns how many of a group are obtained (crCount) against how many exist (totalCount).
	/// itemTypeId is first matched against catalog categories. If none matches, it is treated as a
	/// weapon type.
	/// </summary>
	public static void GetObtainItemRateById(string itemTypeId, out int crCount, out int totalCount){
		crCount = 0;
		totalCount = 0;

		foreach (string type in equipmentsConfig.Keys) {
			if(type == itemTypeId){
				// Backpacks and necklaces count owned inventory cards against catalog items; other
				// categories count known blueprints against crafting entries.
				if(type.In (new string[]{"backpack","necklace"})){
					crCount = ConfigManager.InventoryPlayerConfig["inventory"][type].Count;
					totalCount = equipmentsConfig[type]["items"].Count;
				}else{
					crCount = ConfigManager.InventoryPlayerConfig["craftables"][type].Count;
					totalCount = ConfigManager.craftingConfig[type].Count;
				}
				return;
			}
		}

		//weapons
		JsonData typeItems = WeaponsConfigByType[itemTypeId];
		// Weapon-type path: every weapon of this type counts toward the total, and it counts as
		// obtained when its blueprint is among the player's weapon craftables.
		totalCount = typeItems.Count;
		crCount = 0;
		foreach (string w in typeItems.Keys) {
			if(ConfigManager.InventoryPlayerConfig["craftables"]["weapon"].ContainsKey(w)){
				crCount++;
			}
		}
	}
	
	private void LoadUpgradeConfig() {
		string jsonContent = ReadText.Read("Config/upgrades");
		JsonData upgradesConfig = LitJson.JsonMapper.ToObject(jsonContent);
		ConfigManager.upgradesConfig = upgradesConfig;
		ConfigManager.upgradeSkillsConfig = loadConfig("upgradeSkills");

	}

	/// <summary>
	/// Splits one file into four tables: per-enemy stats, modifiers, level data and the boss damage
	/// scale read by GetBossDamageScaleByLevel.
	/// </summary>
	private void LoadEnemiesConfig(){
		string jsonContent = ReadText.Read("Config/enemies");
		JsonData enemyConfig = LitJson.JsonMapper.ToObject(jsonContent);
		ConfigManager.enemiesConfig = enemyConfig["enemies"];
		ConfigManager.enemyModifiersConfig = enemyConfig["enemyModifiers"];
		ConfigManager.enemyLevelsConfig = enemyConfig["enemyLevels"];
		ConfigManager.bossesScaleConfig = enemyConfig["bossDamageScale"];
	}
	
	private void LoadObjectsConfig(){
		string jsonContent = ReadText.Read("Config/objects");
		JsonData jObjects = LitJson.JsonMapper.ToObject(jsonContent)["objects"];
		
		objectsConfig = new Dictionary<string, JsonData>();
		
		for(int i=0; i<jObjects.Count; i++){
			string name = (string)jObjects[i]["name"];
			objectsConfig[name] = jObjects[i];
		}
	}

	/// <summary>
	/// Reads Config/Rooms/&lt;name&gt; and keeps only its "background" node, storing it so that
	/// later requests for the same room skip the file read.
	/// </summary>
	static JsonData LoadBackgroundObjectsCOnfig(string name){
		if(backgroundObjectsConfigs == null){
			backgroundObjectsConfigs = new Dictionary<string, JsonData>();
		}

		string jsonContent = ReadText.Read("Config/Rooms/" + name);
		JsonData jObjects = LitJson.JsonMapper.ToObject(jsonContent)["background"];
		backgroundObjectsConfigs[name] = jObjects;
		return jObjects;
	}

	/// <summary>
	/// Keeps only the "map" node of maps, but the whole rooms file.
	/// </summary>
	private void LoadMapConfig(){
		string jsonContent = ReadText.Read("Config/maps");
		JsonData jMap = LitJson.JsonMapper.ToObject(jsonContent);
		ConfigManager.mapConfig = jMap["map"];
		jsonContent = ReadText.Read("Config/rooms");
		ConfigManager.roomsConfig = LitJson.JsonMapper.ToObject(jsonContent);
	}
	
	/// <summary>
	/// Both display-name helpers go through the GUI string table, so an id without a string shows
	/// the "Missing stringId" text instead.
	/// </summary>
	public static string GetDisplayItemName(string itemName){
		return GetGUIString(itemName);
	}
	
	public static string GetDisplayRoomName(string roomName){
		return GetGUIString(roomName);
	}
	
	/// <summary>
	/// Dictionary lookup, so an unknown name throws KeyNotFoundException instead of returning null.
	/// </summary>
	public static JsonData GetObjectConfig(string name){
		return objectsConfig[name];
	}
	/// <summary>
	/// Indexes RoomGenConfig by position, so type must be a valid position in that table.
	/// </summary>
	public static JsonData GetRoomConfig(int type){
		return RoomGenConfig[type];
	}

	public static JsonData GetEnemyConfig(string name){
		return enemiesConfig[name];
	}
	
	public static int GetEnemyBonusGold(string name){
		return (int)enemiesConfig[name]["goldBonus"];
	}

	public static JsonData GetMapNewConfig(){
		return mapConfig;
	}

	public static JsonData GetMainRoomsConfig(){
		return mapConfig["main"];
	}

	public static JsonData GetExtraRoomsConfig(){
		return mapConfig["extra"];
	}
	
	/// <summary>
	/// The main quest counts as enabled once its index is 0 or more; -1 means it has not started.
	/// </summary>
	public static bool IsEnabledMainQuest(){
		JsonData jData = instance.questData["main"];

		int index =(int) jData["index"];
		int seq = (int)jData["seq"];
		return index>-1;
	}
	
	/// <summary>
	/// Moves the main quest index to 0 and marks player data dirty; the sequence value is left as
	/// it is.
	/// </summary>
	public static void SetEnableMainQuest(){
		JsonData jData = instance.questData["main"];
		jData["index"] = 0;
		SaveQuestData();
	}
	
	/// <summary>
	/// Linear scan of the boss room list; returns the first entry whose "boss" matches, or null
	/// when none does.
	/// </summary>
	public static JsonData GetBossRoomConfig(string bossName){
		JsonData jData = GetMapNewConfig();
		JsonData bossesData = jData["boss"];
		
		for(int i=0; i<bossesData.Count; i++){
			if((string)bossesData[i]["boss"] == bossName)
				return bossesData[i];
		}
		
		return null;
	}
	
	public static JsonData GetUpgradesConfig(){
		return upgradesConfig;
	}
	
	/// <summary>
	/// Serves the cached background table for a room, loading it on the first request.
	/// </summary>
	public static JsonData GetBackgroundObjectConfig(string roomName){
		if(backgroundObjectsConfigs != null && backgroundObjectsConfigs.ContainsKey(roomName)){
			return backgroundObjectsConfigs[roomName];
		}else{
			return LoadBackgroundObjectsCOnfig(roomName);
		}
	}
	
	public static JsonData GetCharacterBaseStats(){
		return characterConfig["baseStats"];
	}

	/// <summary>
	/// Builds a new object holding the same keys as characterConfig's equipmentStats, so adding or
	/// removing keys on the result leaves that table's key set alone.
	/// </summary>
	public static JsonData GetEquipmentBaseStats(){
		JsonData newJson = new JsonData();
		JsonData equipmentStatsJson = characterConfig["equipmentStats"];
		for(int i = 0;i < equipmentStatsJson.Count;i ++)
		{
			string str = equipmentStatsJson.GetKeyByIndex(i);
			newJson[str] = equipmentStatsJson[str];
		}
		return newJson;
	}

	/// <summary>
	/// Returns the first catalog category, in config order, whose items contain the id, or null;
	/// GetItemType does the same search.
	/// </summary>
	public static string itemIdToType(string itemId){
		for(int i = 0;i < equipmentsConfig.Count;i ++)
		{
			if(equipmentsConfig[i]["items"].ContainsKey(itemId))
				return equipmentsConfig.GetKeyByIndex(i);
		}
		return null;
	}
	
	/// <summary>
	/// Returns the catalog entry for an item, decorated in place with defaults, type, itemId,
	/// crafting recipe, icon and localized label. The cache holds the decorated object.
	/// forceRefresh re-runs the decoration.
	/// </summary>
	public static JsonData GetEquipmentConfig(string name, string category = null, bool forceRefresh = false){

		if(string.IsNullOrEmpty(name))
			return null;
		
		//replacing configs with cache
		if(equipmentConfigCache == null)
			equipmentConfigCache = new Dictionary<string, JsonData>();
		
		// A cache hit refreshes only the label, so a language switch shows up; the category
		// argument is not checked against the cached entry.
		if(!forceRefresh && equipmentConfigCache.ContainsKey(name)){
			equipmentConfigCache[name]["label"] = GetGUIString(name);
			return equipmentConfigCache[name];
		}
		
		// With a category, only that category is searched; an id that is absent there yields null
		// even if another category has it.
		if(category != null){
			if(ConfigManager.equipmentsConfig.ContainsKey(category) && ConfigManager.equipmentsConfig[category]["items"].ContainsKey(name)){
				// Defaults fill only missing keys, e.g. default {price:10} and an item without
				// price gets price 10, while an item with price 25 keeps 25.
				for(int j=0; j<ConfigManager.equipmentsConfig[category]["default"].Count; j++){
					string defaultKey = ConfigManager.equipmentsConfig[category]["default"].GetKeyByIndex(j);
					if(!ConfigManager.equipmentsConfig[category]["items"][name].ContainsKey(defaultKey)){
						ConfigManager.equipmentsConfig[category]["items"][name][defaultKey] = ConfigManager.equipmentsConfig[category]["default"][j];
					}
				}
				// The cache stores the catalog object itself, so the decoration done after this
				// line is visible through the cache too.
				equipmentConfigCache[name] = ConfigManager.equipmentsConfig[category]["items"][name];
				ConfigManager.equipmentsConfig[category]["items"][name]["type"] = category;
				ConfigManager.equipmentsConfig[category]["items"][name]["itemId"] = name;
				// The crafting recipe is attached only when craftingConfig has a top-level key
				// equal to the item id.
				if(craftingConfig.ContainsKey(name))
					ConfigManager.equipmentsConfig[category]["items"][name]["crafting"] = craftingConfig[name];
				
				if(!ConfigManager.equipmentsConfig[category]["items"][name].ContainsKey("icon")){
					ConfigManager.equipmentsConfig[category]["items"][name]["icon"] = name;
				}

				// mainStat is dropped when it names a stat the item lacks, e.g. mainStat "attack"
				// on an item without an "attack" key, so card builders never read a missing stat.
				if(ConfigManager.equipmentsConfig[category]["items"][name].ContainsKey("mainStat") && !ConfigManager.equipmentsConfig[category]["items"][name].ContainsKey(ConfigManager.equipmentsConfig[category]["items"][name]["mainStat"].ToString())){
					ConfigManager.equipmentsConfig[category]["items"][name].Remove("mainStat");
				}
			
				ConfigManager.equipmentsConfig[category]["items"][name]["label"] = GetGUIString(name);
			
				return ConfigManager.equipmentsConfig[category]["items"][name];
			}
			
		}
		else{
			// Without a category, categories are scanned in config order and the first one
			// containing the id wins.
			for(int i=0; i<ConfigManager.equipmentsConfig.Count; i++){
				
				if(ConfigManager.equipmentsConfig[i]["items"].ContainsKey(name)){
					for(int j=0; j<ConfigManager.equipmentsConfig[i]["default"].Count; j++){
						string defaultKey = ConfigManager.equipmentsConfig[i]["default"].GetKeyByIndex(j);
						if(!ConfigManager.equipmentsConfig[i]["items"][name].ContainsKey(defaultKey)){
							ConfigManager.equipmentsConfig[i]["items"][name][defaultKey] = ConfigManager.equipmentsConfig[i]["default"][j];
						}
					}
					equipmentConfigCache[name] = ConfigManager.equipmentsConfig[i]["items"][name];
					ConfigManager.equipmentsConfig[i]["items"][name]["type"] = ConfigManager.equipmentsConfig.GetKeyByIndex(i);
					ConfigManager.equipmentsConfig[i]["items"][name]["itemId"] = name;
					if(craftingConfig.ContainsKey(name))
						ConfigManager.equipmentsConfig[i]["items"][name]["crafting"] = craftingConfig[name];
					
					if(!ConfigManager.equipmentsConfig[i]["items"][name].ContainsKey("icon")){
						ConfigManager.equipmentsConfig[i]["items"][name]["icon"] = name;
					}
					
					if(ConfigManager.equipmentsConfig[i]["items"][name].ContainsKey("mainStat") && !ConfigManager.equipmentsConfig[i]["items"][name].ContainsKey(ConfigManager.equipmentsConfig[i]["items"][name]["mainStat"].ToString())){
						ConfigManager.equipmentsConfig[i]["items"][name].Remove("mainStat");
					}
					
					ConfigManager.equipmentsConfig[i]["items"][name]["label"] = GetGUIString(name);
					
					return ConfigManager.equipmentsConfig[i]["items"][name];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// The file is read only on the first call, but Map's block measures and the difficulty values
	/// are reassigned from RoomGenConfig on every call.
	/// </summary>
	public static void LoadRoomGenConfig(){
		if(RoomGenConfig == null){
			string jsonContent = ReadText.Read("Config/roomgen");
			JsonData jRoomGen = JsonMapper.ToObject(jsonContent);
			RoomGenConfig = jRoomGen;
		}
		Map.blockSize = RoomGenConfig["blockSize"].ToFloat();
		Map.wallThickness = RoomGenConfig["wallThickness"].ToFloat();
		Map.floorThickness = RoomGenConfig["floorThickness"].ToFloat();
		Map.boundThickness = RoomGenConfig["boundThickness"].ToFloat();
		difficultyIncrementStartPercent = RoomGenConfig["difficultyIncrementStartPercent"].ToFloat();
		difficultyIncrementPercentOnZero = RoomGenConfig["difficultyIncrementPercentOnZero"].ToFloat();
		difficultyIncrementPerRoom = RoomGenConfig["difficultyIncrementPerRoom"].ToFloat();
	}

	/// <summary>
	/// True once LoadBlockVisualSprites has stored a type, even when that type had no sheets.
	/// </summary>
	public static bool IsLoadedVisualAtlas(string type){
		return blockVisualAtlasDic.ContainsKey(type);
	}

	/// <summary>
	/// Loads sprite sheets BlockVisualPart_&lt;type&gt;1, 2, ... and stops at the first number with
	/// no sprites. Each sprite is filed by part name and two-digit variant. Mask sprites get their
	/// own part key.
	/// </summary>
	public static void LoadBlockVisualSprites(string type){
		Dictionary<string, Dictionary<string, Sprite>> newTypeSprites = new Dictionary<string, Dictionary<string, Sprite>> ();
		for (int i = 1; i < ConfigManager.BackpackCountPerSlot; i++) {
			float t = Time.realtimeSinceStartup;
			Sprite[] sprites = Resources.LoadAll<Sprite> (BLOCK_VISUALPART_PATH + "BlockVisualPart_" + type + i);
			if(sprites.Length> 0){
				foreach(Sprite s in sprites){
					string partName = s.name;
					bool isMask = false;
					// Example: "wall_03_mask" loses "_mask" to give "wall_03", which is split into
					// part "wall" and variant "03" and stored under part key "wall_mask".
					if(partName.Contains("mask")){
						isMask = true;
						partName = partName.Replace("_mask", string.Empty);
					}
					
					string[] splits = partName.Split ('_');
					string mainPartName = splits[0];
					string variant = "01";
					if(isMask){
						mainPartName += "_mask";
					}
					
					// A sprite name without an underscore, e.g. "floor", is stored as variant
					// "01".
					if(splits.Length >1){
						variant =  splits[1];
					}
					
					if(!newTypeSprites.ContainsKey(mainPartName)){
						Dictionary<string, Sprite> newPartSprites = new Dictionary<string, Sprite>();
						newTypeSprites.Add(mainPartName, newPartSprites);
					}
					
					if(!newTypeSprites[mainPartName].ContainsKey(variant)){
						newTypeSprites[mainPartName].Add(variant, s);
					}else{
						// A later sheet with the same part and variant replaces the earlier
						// sprite.
						newTypeSprites[mainPartName][variant] = s;
					}
				}
			}else{
				break;
			}
		}
		// The entry is stored even when empty, so a type without sheets is not searched again.
		blockVisualAtlasDic[type] = newTypeSprites;
	}

	/// <summary>
	/// Loads the type lazily, then maps the zero-based variant to a two-digit, one-based key, e.g.
	/// 0 -&gt; "01" and 11 -&gt; "12"; it returns null for an unknown part or variant.
	/// </summary>
	public static Sprite GetBlockVisualSprite(string type, string partName, int variant){
		if(!blockVisualAtlasDic.ContainsKey(type)){
			LoadBlockVisualSprites(type);
		}
		Dictionary<string, Dictionary<string, Sprite>> typeSprites = blockVisualAtlasDic[type] as Dictionary<string, Dictionary<string, Sprite>>;
		if(!typeSprites.ContainsKey(partName)){
			return null;
		}

		string strVariant = string.Format("{0:00}", variant+1);
		if(!typeSprites[partName].ContainsKey(strVariant)){
			return null;
		}

		return typeSprites[partName][strVariant];
	}

	public static Sprite GetBlockVisualSprite(string type, string partName, out int variant){
		variant = 0;
		if(!blockVisualAtlasDic.ContainsKey(type)){
			LoadBlockVisualSprites(type);
		}
		Dictionary<string, Dictionary<string, Sprite>> typeSprites = blockVisualAtlasDic[type] as Dictionary<string, Dictionary<string, Sprite>>;
		if(!typeSprites.ContainsKey(partName)){
			return null;
		}

		// Picks a random zero-based variant below the part's variant count, e.g. 3 variants give 0
		// to 2, looked up as "01" to "03". If the variant names are not numbered consecutively
		// from "01", the key may be missing and null is returned with variant still set.
		variant = UnityEngine.Random.Range(0, typeSprites[partName].Count);
		string strVariant = string.Format("{0:00}", variant+1);
		if(!typeSprites[partName].ContainsKey(strVariant)){
			return null;
		}

		return typeSprites[partName][strVariant];
	}
	
	/// <summary>
	/// In map-testing mode the logic blocks come from the test table instead. The lookup
	/// dictionaries are rebuilt afterwards from whichever table was chosen.
	/// </summary>
	public static void LoadObjectBlockConfig(){
		ObjectBlockConfigLogic = ConfigManager.loadConfig("blocklogic")["blocks"];
		if(CheatManager.testingMap){
			Debug.Log("LOAD TEST BLOCK");
			ObjectBlockConfigLogic = ConfigManager.loadConfig("blocklogicTest")["blocks"];
		}
		ObjectBlockConfigForeground = ConfigManager.loadConfig("blockforeground")["blocks"];
		InitObjectBlockDicts();
		InitObjectBlockDictsForeground();
	}

	/// <summary>
	/// Reads Config/&lt;fileName&gt; as a text resource and parses it. Malformed JSON raises
	/// LitJson's JsonException, which the loadData variants catch to fall back to defaults.
	/// </summary>
	public static JsonData loadConfig(string fileName){
		string jsonContent = ReadText.Read("Config/" + fileName);
		return LitJson.JsonMapper.ToObject(jsonContent);
	}

	public static void addToInventory(JsonData inventoryData, string itemId){
		addToInventory( inventoryData,  itemId, null, 1);
	}

	public static void addToInventory(JsonData inventoryData, string itemId, string itemType){
		addToInventory( inventoryData,  itemId, itemType, 1);
	}
	
	/// <summary>
	/// The shorter overloads pass a null type, which is then read from the item's catalog entry,
	/// and a quantity of 1. Ownership rules depend on the entry's "countable" flag.
	/// </summary>
	public static void addToInventory(JsonData inventoryData, string itemId, string itemType, int quantity){

		JsonData itemConfig = GetEquipmentConfig(itemId, itemType);

		if(itemType == null)
		   itemType = itemConfig["type"].ToString();
	
		// This is a reference comparison, so quest updates and the add callback happen only for
		// the player's live inventory object. Both run before the duplicate check below, even when
		// that check ignores the item.
		if(inventoryData == InventoryPlayerConfig["inventory"]){
			if(itemType != "misc"){
				Debug.Log("RECEIVE : " + itemId + " x " + quantity + " - TYPE : " + itemType);
				QuestManager.instance.UpdateSideQuests(itemId, itemType, quantity, string.Empty);
			}
			if(instance.onAddToInventoryPlayer != null)
				instance.onAddToInventoryPlayer(itemId, itemType);
		}
		if(inventoryData[itemType].ContainsKey(itemId)){
			
			// A non-countable item already owned is ignored unless its stored quantity is 0 or
			// less; in that case the quantity is increased instead.
			if(!itemConfig["countable"].ToBool() && (!inventoryData[itemType][itemId].ContainsKey("quantity") || inventoryData[itemType][itemId]["quantity"].ToInt() > 0)){
				return;
			}else{
				// Countable items stack, e.g. 4 held plus 3 received gives 7.
				inventoryData[itemType][itemId]["quantity"] = inventoryData[itemType][itemId]["quantity"].ToInt() + quantity;
			}
		}else{
			// A new entry is an empty object; only countable items get a quantity, so
			// non-countable ownership is marked by the key alone.
			inventoryData[itemType][itemId] = JsonMapper.ToObject("{}");
			if(itemConfig["countable"].ToBool())
				inventoryData[itemType][itemId]["quantity"] = quantity;
		} 

		if(itemType == "weapon"){
			QuestManager.instance.UpdateActionObtainWeapon(itemId);
		}
		// This only marks the data dirty; the write happens in applyDataChange.
		savePlayerInventory();
	}
	
	/// <summary>
	/// Subtracts only when enough is held, e.g. 3 held minus 5 leaves 3, while 3 minus 3 removes
	/// the entry. An entry without a quantity is always removed. Unlike addToInventory, this does
	/// not set dataChanged.
	/// </summary>
	public static void removeFromInventory(JsonData inventoryData, string itemId, string itemType, int quantity = 1){
		if(inventoryData[itemType].ContainsKey(itemId)){
			JsonData inventoryItem = inventoryData[itemType][itemId];
			int itemQuantity = 0;
			if(inventoryItem.ContainsKey("quantity")){
				itemQuantity = (int)inventoryItem["quantity"];
			}
			
			if(itemQuantity >= quantity)
			   itemQuantity -= quantity;
			
			if(itemQuantity > 0){
				inventoryItem["quantity"] = itemQuantity;
			}else
				inventoryData[itemType].Remove(itemId);
		}
	}

	/// <summary>
	/// The category comes from the catalog, not the inventory, so the id must exist in
	/// equipmentsConfig.
	/// </summary>
	public bool CheckCollectedEquipment(string itemId){
		string itemType = GetItemType(itemId);
		
		return InventoryPlayerConfig["inventory"][itemType].ContainsKey(itemId);
	}

	public bool CheckCollectedBlueprint(string itemId){
		string itemType = GetItemType(itemId);
		return InventoryPlayerConfig["craftables"][itemType].ContainsKey(itemId);
	}

	/// <summary>
	/// Sums the blueprint count of every craftables category.
	/// </summary>
	public int GetTotalCollectedBlueprint(){
		int qty = 0;
		for(int i = 0; i < InventoryPlayerConfig["craftables"].Count; i++){
			string strType = InventoryPlayerConfig["craftables"].GetKeyByIndex(i);
			qty+= InventoryPlayerConfig["craftables"][strType].Count;
		}
		return qty;
	}
		
	/// <summary>
	/// Marks the active slot dirty; saveCraftables, SaveQuestData and SaveAchievementsData do the
	/// same. The actual write waits for applyDataChange.
	/// </summary>
	public static void savePlayerInventory(){
		dataChanged = true;
	}

	/// <summary>
	/// Writes the active slot when it is dirty. It saves the raid point, stamps the last play time,
	/// and adds this session's minutes to MinPlay. It then writes to local storage or to Steam.
	/// </summary>
	public static void applyDataChange(){
		if(!dataChanged)
			return;
		if(InventoryPlayerConfig == null)
			return;

		// The raid point is saved first so that whatever it stores into player data is part of
		// this write.
		if(ConstructionManager.instance != null){
			ConstructionManager.instance.SaveRaidPoint(true);
		}

		// Stored with DateTime.ToString, so the text follows the current culture's date format.
		InventoryPlayerConfig["lastTimePlay"] = DateTime.Now.ToString();

		if(InventoryPlayerConfig.ContainsKey("ProgressStats")){
			int mins = 0;
			// Example: session started 10:00, now 10:25, stored MinPlay 100 -> 125. Casting to int
			// drops partial minutes.
			mins = (int)(DateTime.Now - instance.PlayTimeStart).TotalMinutes;
			mins+= (int)InventoryPlayerConfig["ProgressStats"]["MinPlay"];
			InventoryPlayerConfig["ProgressStats"]["MinPlay"] = mins;
		}
		if(usingLocalData)
			saveData(InventoryPlayerConfig, "inventoryPlayer", gameSlot);
		else
			SaveDataSteam(InventoryPlayerConfig, "inventoryPlayer", gameSlot);

		// Cleared only after the write call returns; if the write throws, the flag stays set and
		// the next call tries again.
		dataChanged = false;
	}
	
	public static void saveCraftables(){
		savePlayerInventory();
	}

	public static void SaveQuestData(){
		savePlayerInventory();
	}

	public static void SaveAchievementsData(){
		savePlayerInventory();
	}

	/// <summary>
	/// Unslotted files such as options and crafting are stored as plain formatted JSON in
	/// persistentDataPath, with no encryption or compression.
	/// </summary>
	public static void saveData(JsonData jData, string fileName){
		string jsonString = jData.ToFormatedJson();
		System.IO.File.WriteAllText(Application.persistentDataPath + "/" + fileName, jsonString);
	}

	/// <summary>
	/// Locally the slot file is replaced by an empty file rather than deleted; the slot loaders
	/// treat empty content the same as a missing file.
	/// </summary>
	public static void DeleteData(string fileName, int slot){
		string fileNameWithSlot = fileName + "_" + slot;
		if(usingLocalData)
			File.WriteAllText(Application.persistentDataPath + "/" + fileNameWithSlot, "");
		else{
			if(SteamManager.Initialized){
				bool result = Steamworks.SteamRemoteStorage.FileDelete(fileNameWithSlot);
				Debug.Log("SAVE STEAM " + fileNameWithSlot + " " + result + " " + Steamworks.SteamRemoteStorage.GetFileTimestamp(fileNameWithSlot) + " " + DateTime.Now.ToFileTime());
			}
		}
	}

	/// <summary>
	/// Reads an unslotted JSON file. When the file is missing or unparsable, the shipped default is
	/// returned and written in its place. Empty content is handled by the check inside.
	/// </summary>
	public static JsonData loadData(string fileName){
		if(!System.IO.File.Exists(Application.persistentDataPath + "/" + fileName)){
			JsonData configData = loadConfig(fileName);
			saveData(configData, fileName);
			return configData;
		}else{
			// Only JsonException is caught, so I/O errors while reading still propagate to the
			// caller.
			try{
				StreamReader sr = new StreamReader(Application.persistentDataPath + "/" + fileName);
				string jsonString = sr.ReadToEnd();
				sr.Close();
				// An empty file (a write cut off) falls back to the defaults below.
				if(!string.IsNullOrEmpty(jsonString)){
					return LitJson.JsonMapper.ToObject(jsonString);
				}
			}catch(JsonException ex){
				
			}
			JsonData configData = loadConfig(fileName);
			saveData(configData, fileName);
			return configData;
		}
	}

	/// <summary>
	/// Formatted JSON is encrypted and then compressed before writing; loadData for slots undoes
	/// these steps in reverse order, so both sides must change together.
	/// </summary>
	public static void saveData(JsonData jData, string fileName, int slot){
		string fileNameWithSlot = fileName + "_" + slot;
		string jsonString = jData.ToFormatedJson();
		jsonString = Aes.instance.Encrypt(jsonString);
		byte[] array = ReadText.CompressString(jsonString);
		File.WriteAllBytes(Application.persistentDataPath + "/" + fileNameWithSlot, array);
		Debug.Log("SAVE " + fileNameWithSlot + " " + DateTime.Now.ToFileTime());
	}

	/// <summary>
	/// Produces the same bytes as the local save but sends them to Steam remote storage; nothing is
	/// written when Steam is not initialized.
	/// </summary>
	public static void SaveDataSteam(JsonData jData, string fileName, int slot){
		string fileNameWithSlot = fileName + "_" + slot;
		string jsonString = jData.ToFormatedJson();
		jsonString = Aes.instance.Encrypt(jsonString);

		byte[] array = ReadText.CompressString(jsonString);

		if(SteamManager.Initialized){
			bool result = Steamworks.SteamRemoteStorage.FileWrite(fileNameWithSlot, array, array.Length);
			Debug.Log("SAVE STEAM " + fileNameWithSlot + " " + result + " " + Steamworks.SteamRemoteStorage.GetFileTimestamp(fileNameWithSlot) + " " + array.Length);
		}
	}

	/// <summary>
	/// Steam counterpart of the slotted loadData. A missing or empty remote file gives null, or the
	/// defaults when loadDefault is set. Only a JsonException marks the data corrupted.
	/// </summary>
	public static JsonData LoadDataSteam(string fileName, int slot, bool loadDefault, out bool dataCorrupted){
		dataCorrupted = false;
		string fileNameWithSlot = fileName + "_" + slot;
		
		try{
			byte[] data = null;
			// Without an initialized Steam client it returns null and does not flag corruption.
			if(SteamManager.Initialized){
				string jsonString = string.Empty;
				if(Steamworks.SteamRemoteStorage.FileExists(fileNameWithSlot)){
					int cubData = Steamworks.SteamRemoteStorage.GetFileSize(fileNameWithSlot);
					data = new byte[cubData];
					Steamworks.SteamRemoteStorage.FileRead(fileNameWithSlot, data, cubData);
					jsonString = ReadText.DecompressString(data);
				}
				// A missing remote file leaves jsonString empty, so it takes the same path as an
				// emptied one.
				if(string.IsNullOrEmpty(jsonString)){
					if(!loadDefault)return null;

					JsonData configData = loadConfig(fileName);
					SaveDataSteam(configData, fileName, slot);
					return configData;
				}
				jsonString = Aes.instance.Decrypt(jsonString);
				return LitJson.JsonMapper.ToObject(jsonString);
			}else{
				return null;
			}
		}catch(JsonException ex){
			
		}
		
		// Reached only after a JsonException; with loadDefault the defaults also overwrite the bad
		// remote file.
		dataCorrupted = true;
		if(loadDefault){
			JsonData configData = loadConfig(fileName);
			SaveDataSteam(configData, fileName, slot);
			return configData;
		}else
			return null;
	}

	/// <summary>
	/// Local slot loader. A missing or empty file gives null unless loadDefaul is set, in which
	/// case the shipped default is returned and saved into the slot. Unparsable text sets
	/// dataCorrupted.
	/// </summary>
	public static JsonData loadData(string fileName, int slot, bool loadDefaul, out bool dataCorrupted){
		dataCorrupted = false;
		string fileNameWithSlot = fileName + "_" + slot;
		
		try{
			byte[] data = null;
			if(!System.IO.File.Exists(Application.persistentDataPath + "/" + fileNameWithSlot)){
				if(loadDefaul){
					JsonData configData = loadConfig(fileName);
					saveData(configData, fileName, slot);

					return configData;
				}else
					return null;
			}else{
				data = System.IO.File.ReadAllBytes(Application.persistentDataPath + "/" + fileNameWithSlot);
			}
			string jsonString = ReadText.DecompressString(data);
			// DeleteData leaves an empty file, which decompresses to an empty string and is
			// treated here like a missing slot.
			if(string.IsNullOrEmpty(jsonString)){
				if(!loadDefaul)return null;

				JsonData configData = loadConfig(fileName);
				saveData(configData, fileName, slot);
				return configData;
			}

			jsonString = Aes.instance.Decrypt(jsonString);
			return LitJson.JsonMapper.ToObject(jsonString);
		}catch(JsonException ex){
			
		}
		
		// Reached only after a JsonException; exceptions of other types from decompression or
		// decryption are not caught here.
		dataCorrupted = true;
		if(loadDefaul){
			JsonData configData = loadConfig(fileName);
			saveData(configData, fileName, slot);
			return configData;
		}else
			return null;
	}

	/// <summary>
	/// Looks the item up in the offhand category only and returns its offhandType.
	/// </summary>
	public string GetOffhandScriptByName(string offhandId){
		JsonData offhandConfig = GetEquipmentConfig(offhandId, "offhand");
		return offhandConfig["offhandType"].ToString();
	}

	/// <summary>
	/// Builds the list of tool ids once and then returns the same list, so later changes to the
	/// catalog are not reflected.
	/// </summary>
	public static List<string> GetToolIds(){
		if(toolIds != null)
			return toolIds;
		
		toolIds = new List<string>(); 
		for (int j=0; j<equipmentsConfig["tool"]["items"].Count; j++) {
			toolIds.Add(equipmentsConfig["tool"]["items"].GetKeyByIndex(j));
		}
		return toolIds;
	}

	/// <summary>
	/// Replaces player data, options and crafting with the shipped defaults, marks the slot dirty
	/// and writes the crafting file, then re-runs Start, which reloads every table.
	/// </summary>
	public static void resetAllData(){
		InventoryPlayerConfig = loadConfig("inventoryPlayer");
		OptionsConfig = loadConfig("options");
		craftingConfig = loadConfig("crafting");
		SaveQuestData();
		savePlayerInventory();
		saveCraftables();
		saveData(craftingConfig, "crafting");
		
		instance.Start();
	}

	/// <summary>
	/// Overwrites six inventory categories and all craftables with the cheat table and sets both
	/// gold values; it refreshes the gold display and equipment but does not set dataChanged.
	/// </summary>
	public static void loadCheatData(){
		JsonData cheatData = loadConfig("inventoryPlayerCheat");

		InventoryPlayerConfig["inventory"]["weapon"] = cheatData["inventory"]["weapon"];
		InventoryPlayerConfig["inventory"]["offhand"] = cheatData["inventory"]["offhand"];
		InventoryPlayerConfig["inventory"]["necklace"] = cheatData["inventory"]["necklace"];
		InventoryPlayerConfig["inventory"]["backpack"] = cheatData["inventory"]["backpack"];
		InventoryPlayerConfig["inventory"]["tool"] = cheatData["inventory"]["tool"];
		InventoryPlayerConfig["inventory"]["misc"] = cheatData["inventory"]["misc"];

		InventoryPlayerConfig["craftables"] = cheatData["craftables"];

		InventoryPlayerConfig["gold"] = 1000000;
		InventoryPlayerConfig["backpack"]["gold"] = 10000;
		UIIngame.instance.UpdateGold();
		Character.instance.characterEquiment.Updatequipments();
	}
	
	/// <summary>
	/// Returns the shared enemiesSpawn list, which the next call to this or either
	/// GetRandomEnemiesListOnRoom overload clears; callers that keep the names must copy them.
	/// </summary>
	public List<string> GetAllEnemiesList(){
		enemiesSpawn.Clear();
		JsonData tempRoomsEnemies = gameProgressConfig["enemies"];
		
		//setting enemyList to spawn in each room
		for (int i=0; i<tempRoomsEnemies.Count; i++) {
			string enemyName = (string)tempRoomsEnemies[i];
			enemiesSpawn.Add(enemyName);
		}

		return enemiesSpawn;
	}
	
	/// <summary>
	/// Pairs an enemy's position in gameProgress "enemies" (index) with the number the room's row
	/// gives it (value).
	/// </summary>
	struct EnemyStruct{
		public int value;
		public int index;
		
		public EnemyStruct(int index, int value){
			this.value = value;
			this.index = index;
		}
	}
	/// <summary>
	/// Scratch list reused by both GetRandomEnemiesListOnRoom overloads.
	/// </summary>
	List<EnemyStruct> enemyValuesTemp = new List<EnemyStruct>();
	List<string> enemiesSpawn = new List<string>();
	/// <summary>
	/// Reads the room's row of per-enemy values, sorts it in descending order, and keeps the first
	/// enemyCount names. Further names are added while their value equals the value of the last one
	/// kept.
	/// </summary>
	public List<string> GetRandomEnemiesListOnRoom(string roomName, int roomLevel, int roomWidth, int enemyCount){
		enemiesSpawn.Clear();
		
		JsonData tempRoomsEnemies = gameProgressConfig["enemies"];
		JsonData tempRoomEnemyCounts = gameProgressConfig["rooms"];
		JsonData currentRoomEnemyCounts = tempRoomEnemyCounts[roomName];
		
		enemyValuesTemp.Clear();
		for (int i=0; i<currentRoomEnemyCounts.Count; i++) {
			int enemyIndex = (int)currentRoomEnemyCounts[i];
			
			enemyValuesTemp.Add(new EnemyStruct(i, enemyIndex));
			
		}
		
		//to decrease enemy spawn rate, limit sort values to first found
		enemyValuesTemp.Sort (delegate(EnemyStruct v1, EnemyStruct v2) {
			// Negating the comparison sorts by value in descending order; List.Sort is not stable,
			// so enemies with equal values can come out in any order.
			return -v1.value.CompareTo(v2.value);
		});
		
		// Example: values [1,3,2,2] and enemyCount 2 sort to [3,2,2,1]; 3 and a 2 fill the quota,
		// previousValue becomes 2, the second 2 ties and is added, and 1 stops the loop, giving
		// three names.
		int previousValue = -1;
		for(int i=0; i<enemyValuesTemp.Count; i++){
			int enemyLevel = enemyValuesTemp[i].value;
			
			string enemyName = (string)tempRoomsEnemies[enemyValuesTemp[i].index];
			
			bool tempAllowed = false;
			if(enemiesSpawn.Count < enemyCount){
				tempAllowed=true;
				if(enemiesSpawn.Count==enemyCount-1){
					previousValue = enemyLevel;
				}
			}else{
				if(enemyLevel == previousValue){
					tempAllowed = true;
				}
			}
			
			if(tempAllowed){
				enemiesSpawn.Add(enemyName);
			}else{
				break;
			}
		}
		
		return enemiesSpawn;
	}

	/// <summary>
	/// Uses the first levels entry whose levelMax is at least roomLevel and returns a random level
	/// from enemyLevel[0] up to but not including enemyLevel[1]; it returns 0 when no entry
	/// matches.
	/// </summary>
	public static int GetRandomEnemyLevel(int roomLevel, out int enemyLevelMin, out int enemyLevelMax){
		enemyLevelMin = 0;
		enemyLevelMax = 0;
		
		JsonData levelConfig = gameProgressConfig["levels"];
		for(int i=0; i< levelConfig.Count; i++){
			JsonData config = levelConfig[i];
			int levelMax = (int)config["levelMax"];
			if(roomLevel <= levelMax){
				JsonData enemyLevel = config["enemyLevel"];
				enemyLevelMin = (int)enemyLevel[0];
				enemyLevelMax = (int)enemyLevel[1];
				return UnityEngine.Random.Range(enemyLevelMin, enemyLevelMax);
			}
		}

		return 0;
	}
	
	/// <summary>
	/// Like the other overload, but the enemy count is rolled from the matching levels entry and
	/// scaled by areaRate; if no entry matches, enemyCount stays 0.
	/// </summary>
	public List<string> GetRandomEnemiesListOnRoom(string roomName, int roomLevel, float areaRate,out int enemyCount, out int enemyLevelMin, out int enemyLevelMax){
		enemyCount = 0;
		enemyLevelMin = 0;
		enemyLevelMax = 0;
		enemiesSpawn.Clear();
		
		JsonData tempRoomsEnemies = gameProgressConfig["enemies"];
		
		JsonData levelConfig = gameProgressConfig["levels"];
		for(int i=0; i< levelConfig.Count; i++){
			JsonData config = levelConfig[i];
			int levelMax = (int)config["levelMax"];
			if(roomLevel <= levelMax){
				JsonData enemyCountLimit = config["enemyCount"];
				// Example: enemyCount [4,8] with areaRate 0.5 gives min 2 and max 4; truncation
				// happens after scaling.
				int min = (int)((int)enemyCountLimit[0]*areaRate);
				int max = (int)((int)enemyCountLimit[1]*areaRate);
				// The +1 makes the integer roll include max, so the example yields 2, 3 or 4.
				enemyCount = UnityEngine.Random.Range(min, max + 1);
				
				JsonData enemyLevel = config["enemyLevel"];
				enemyLevelMin = (int)enemyLevel[0];
				enemyLevelMax = (int)enemyLevel[1];
				break;
			}
		}
		
		JsonData tempRoomEnemyCounts = gameProgressConfig["rooms"];
		JsonData currentRoomEnemyCounts = tempRoomEnemyCounts[roomName];
		
		enemyValuesTemp.Clear();
		for (int i=0; i<currentRoomEnemyCounts.Count; i++) {
			int enemyIndex = (int)currentRoomEnemyCounts[i];
			
			enemyValuesTemp.Add(new EnemyStruct(i, enemyIndex));
			
		}
		
		//to decrease enemy spawn rate, limit sort values to first found
		enemyValuesTemp.Sort (delegate(EnemyStruct v1, EnemyStruct v2) {
			return -v1.value.CompareTo(v2.value);
		});
		
		int previousValue = -1;
		for(int i=0; i<enemyValuesTemp.Count; i++){
			int enemyLevel = enemyValuesTemp[i].value;
			
			string enemyName = (string)tempRoomsEnemies[enemyValuesTemp[i].index];
			
			bool tempAllowed = false;
			if(enemiesSpawn.Count < enemyCount){
				tempAllowed=true;
				if(enemiesSpawn.Count==enemyCount-1){
					previousValue = enemyLevel;
				}
			}else{
				if(enemyLevel == previousValue){
					tempAllowed = true;
				}
			}
			
			if(tempAllowed){
				enemiesSpawn.Add(enemyName);
			}else{
				break;
			}
		}
		
		return enemiesSpawn;
	}
	
	public static JsonData GetKeySpawnConfig(){
		return gameProgressConfig["key"];
	}
	
	/// <summary>
	/// Returns the raw catalog entry from the first category holding the id; it carries the
	/// GetEquipmentConfig decorations only if that method has already run for this item.
	/// </summary>
	public static JsonData GetItemConfigById(string id){
		foreach(string type in equipmentsConfig.Keys){
			JsonData typeData = equipmentsConfig[type]["items"];

			if(typeData.ContainsKey(id)){
				return typeData[id];
			}
		}

		return null;
	}
	
	/// <summary>
	/// Turns an array of item ids into item data at the same positions. Empty ids become null
	/// entries. Unknown ids become empty objects that carry only their itemId.
	/// </summary>
	public static JsonData ItemIdsToItemDatas(JsonData itemIds){		
		JsonData newItemData = JsonMapper.ToObject("[]");
		for (int i=0; i<itemIds.Count; i++) {
			if(string.IsNullOrEmpty(itemIds[i].ToString())){
				newItemData.Add(null);
			}else{
				JsonData currentData = GetEquipmentConfig(itemIds[i].ToString());
				if(currentData == null)
					currentData = new JsonData();
				newItemData.Add(currentData);
				// For known ids this writes onto the shared catalog entry, which already holds the
				// same itemId.
				newItemData[i]["itemId"] = itemIds[i];
			}
		}
		
		return newItemData;
	}

	/// <summary>
	/// Cache of item data for the equipped slots, reset in Awake and rebuilt on demand by
	/// refreshEquippedItemsDatas.
	/// </summary>
	public static JsonData equippedItemsDatas= null;

	public static Dictionary<string, string> ConfigToAnimNames = new Dictionary<string, string>{
		{"sword", "Sword"},
		{"dagger", "Knife"},
		{"polearm", "Spear"},
		{"chain", "Knife"}
	};

	public static void refreshEquippedItemsDatas(){
		equippedItemsDatas = ItemIdsToItemDatas(InventoryPlayerConfig["equipped"]);
	}

	/// <summary>
	/// Rebuilds the cache when it is empty or when asked, then returns the entry at the slot given
	/// by the EquipType enum, or null for an empty slot.
	/// </summary>
	public static JsonData GetEquippedItemOfType(string itemType, bool refreshData = false){
		if(equippedItemsDatas == null || refreshData)
			refreshEquippedItemsDatas();

		int index = GetEquipTypeIndex(itemType);
		if(index >= 0 && equippedItemsDatas[index] != null)
			return equippedItemsDatas[index];
		return null;
	}
	
	/// <summary>
	/// Enum.Parse is case-sensitive and throws ArgumentException for names that EquipType lacks.
	/// </summary>
	public static int GetEquipTypeIndex(string typeName){
		EquipType itemTypeData = (EquipType)Enum.Parse(typeof(EquipType), typeName);
		int itemTypeIndex = (int)itemTypeData;
		return itemTypeIndex;
	}
	
	/// <summary>
	/// Indexes every logic block name by its width and by its height and records the largest of
	/// each, so room building can ask for blocks of a given size.
	/// </summary>
	public static void InitObjectBlockDicts() {
		blockMaxWidth = 0;
		blockMaxHeight = 0;
		blockDict_width = new Dictionary<int, List<string>>();
		blockDict_height = new Dictionary<int, List<string>>();
		
		IDictionary jCol = ObjectBlockConfigLogic;
		foreach(string blockName in jCol.Keys){
			JsonData jData = jCol[blockName] as JsonData;
			
			int width = jData["width"].ToInt();
			int height = jData["height"].ToInt();

			if(width > blockMaxWidth){
				blockMaxWidth = width;
			}
			if(height > blockMaxHeight){
				blockMaxHeight = height;
			}
			
			if(!blockDict_width.ContainsKey(width)){
				List<string> blockNames = new List<string>();
				blockNames.Add(blockName);
				blockDict_width.Add(width, blockNames);
			}else{
				blockDict_width[width].Add(blockName);
			}
			
			if(!blockDict_height.ContainsKey(height)){
				List<string> blockNames = new List<string>();
				blockNames.Add(blockName);
				blockDict_height.Add(height, blockNames);
			}else{
				blockDict_height[height].Add(blockName);
			}
			
		}
	}

	/// <summary>
	/// Same indexing as InitObjectBlockDicts, for the foreground block table.
	/// </summary>
	public static void InitObjectBlockDictsForeground() {
		foregroundBlockMaxWidth = 0;
		foregroundBlockMaxHeight = 0;
		foregroundBlockDict_width = new Dictionary<int, List<string>>();
		foregroundBlockDict_height = new Dictionary<int, List<string>>();
		
		IDictionary jCol = ObjectBlockConfigForeground;
		foreach(string blockName in jCol.Keys){
			JsonData jData = jCol[blockName] as JsonData;
			
			int width = jData["width"].ToInt();
			int height = jData["height"].ToInt();
			
			if(width > foregroundBlockMaxWidth){
				foregroundBlockMaxWidth = width;
			}
			if(height > foregroundBlockMaxHeight){
				foregroundBlockMaxHeight = height;
			}
			
			if(!foregroundBlockDict_width.ContainsKey(width)){
				List<string> blockNames = new List<string>();
				blockNames.Add(blockName);
				foregroundBlockDict_width.Add(width, blockNames);
			}else{
				foregroundBlockDict_width[width].Add(blockName);
			}
			
			if(!foregroundBlockDict_height.ContainsKey(height)){
				List<string> blockNames = new List<string>();
				blockNames.Add(blockName);
				foregroundBlockDict_height.Add(height, blockNames);
			}else{
				foregroundBlockDict_height[height].Add(blockName);
			}
			
		}
	}

	/// <summary>
	/// Scans inventory categories in order and returns the first entry with this id, or null.
	/// </summary>
	public static JsonData GetPlayerInvItemData(string itemId){
		for (int i=0; i<InventoryPlayerConfig["inventory"].Count; i++) {
			if(InventoryPlayerConfig["inventory"][i].ContainsKey(itemId))
				return InventoryPlayerConfig["inventory"][i][itemId];
		}
		
		return null;
	}
	
	/// <summary>
	/// With a category only that category is searched; otherwise the first category holding the
	/// GUID wins.
	/// </summary>
	public static JsonData GetItemInstanceData(string instanceGUID, string category = null){
		if(category != null) {
			if(ItemInstancesConfig[category].ContainsKey(instanceGUID))
				return ItemInstancesConfig[category][instanceGUID];
		}
		else {
			for (int i=0; i<ItemInstancesConfig.Count; i++) {
				if(ItemInstancesConfig[i].ContainsKey(instanceGUID))
					return ItemInstancesConfig[i][instanceGUID];
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Maps the weapon's weaponType to a fixed attack id; types not listed here give 0.
	/// </summary>
	public static int weaponIdToAttackId(string weaponId){
		string weaponType = GetEquipmentConfig(weaponId, "weapon")["weaponType"].ToString();
		switch(weaponType){
		case "sword":
			return 2;
		case "dagger":
			return 22;
		case "polearm":
			return 42;
		case "chain":
			return 62;
		case "heavy":
			return 82;
		default:
			return 0;
		}
	}
	
	/// <summary>
	/// Both delays are looked up by weapon type in the weapon category's own timing tables, not per
	/// item.
	/// </summary>
	public static float GetWeaponInactiveDelayTime(string weaponType){
		return(float)equipmentsConfig["weapon"]["inactiveDelayTime"][weaponType].ToFloat();
	}
	
	public static float GetWeaponActiveDelayTime(string weaponType){
		return(float)equipmentsConfig["weapon"]["activeDelayTime"][weaponType].ToFloat();
	}

	public static JsonData AnimationConfig;
	/// <summary>
	/// The position of each type in this list is its slot index in the "equipped" array;
	/// GetEquippedItemIdOfType depends on this order.
	/// </summary>
	public static List<string> equipmentTypes = new List<string>{"weapon", "gloves","armor",  "helmet", "necklace", "offhand", "cloak", "boots","tool", "backpack", "misc"};
	public static JsonData CodeNameToAnimNameConfig;
	/// <summary>
	/// Animation name -&gt; frame count (end frame minus start frame), filled by
	/// buildCharacterAnimConfig.
	/// </summary>
	public static Dictionary<string, float> AnimFrames;
	public static float AnimFrameRate = 30f;
	/// <summary>
	/// Weapon type -&gt; computed attack timing, filled once per type and then served from this
	/// cache.
	/// </summary>
	public static Dictionary<string, AttackTimeInfo> BaseAttackTimeInfo = new Dictionary<string, AttackTimeInfo>();

	public static List<string> OffhandAnimTypes = new List<string>{"throw", "shoot", "mantra"};
	public static Dictionary<string, AttackTimeInfo> OffhandBaseAttackTimeInfo = new Dictionary<string, AttackTimeInfo>();

	/// <summary>
	/// Parses lines of the form "start-end name" separated by one space, e.g. "12-18
	/// BR_attack_stand_Sword_start" stores 6 frames for that name.
	/// </summary>
	public static void buildCharacterAnimConfig(string sourceName="Brand") {
		string content = ReadText.Read("Config/"+sourceName);
		AnimFrames = new Dictionary<string, float>();
		string[] lines = content.Split(new char[]{'\n'});
		for (int i=0; i<lines.Length; i++) {
			string[] tabs = lines[i].Split(new char[]{' '});
			// Lines that do not split into exactly two parts are ignored; a repeated animation
			// name makes Dictionary.Add throw.
			if(tabs.Length == 2){
				string[] tabFrames = tabs[0].Split(new char[]{'-'});
				AnimFrames.Add(tabs[1], float.Parse(tabFrames[1]) - float.Parse(tabFrames[0]));
			}
		}
	}
	/// <summary>
	/// Keys that GetStatDisplayData never lists as stats.
	/// </summary>
	public static string[] itemStatDisplayIgnore = new string[]{
		"type",
		"value",
		"label",
		"sellable",
		"icon",
		"active",
		"weaponType",
		"itemId",
		"catIndex",
		"countable",
		"price",
		"offhandType",
		"animType",
		"desc",
		"mainStat",
		"mainStat2",
		"socketTypes",
		"itemColor",
		"stars",
		"crafting",
		"cardType"};

	public static string DefaultDescriptionReplacement = "Describe this. Describe this. Describe this. Describe this. Describe this. Describe this. Describe this. Describe this. Describe this. Describe this. Describe this. Describe this. Describe this. Describe this. Describe this.";

	/// <summary>
	/// Precomputes a timing for every weapon code name in CodeNameToAnimNameConfig, so it needs
	/// both AnimFrames and AnimationConfig loaded.
	/// </summary>
	public static void initBaseAttackTimeInfo() {
		for (int i=0; i<CodeNameToAnimNameConfig.Count; i++) {
			string type = CodeNameToAnimNameConfig.GetKeyByIndex(i);
			GetWeaponBaseAttackTimeInfo(type);
		}
	}

	/// <summary>
	/// Combines the lengths of the start and end animations. Example: 6 start frames and 9 end
	/// frames at 30 fps give attackTime 0.5 seconds and startPercent 40. The percents come from
	/// AnimationConfig.
	/// </summary>
	public static AttackTimeInfo GetWeaponBaseAttackTimeInfo(string weaponType) {
		if(BaseAttackTimeInfo.ContainsKey(weaponType)){
			return BaseAttackTimeInfo[weaponType];
		}

		string weaponAnimType = CodeNameToAnimName(weaponType);
		float startFrame = AnimFrames["BR_attack_stand_"+weaponAnimType+"_start"];
		float endFrame = AnimFrames["BR_attack_stand_"+weaponAnimType+"_end"];
		
		AttackTimeInfo newInfo = new AttackTimeInfo();
		newInfo.weaponType = weaponType;
		newInfo.attackTime = (startFrame+endFrame)/AnimFrameRate;
		newInfo.startPercent = 100f*(startFrame/(startFrame + endFrame));
		newInfo.preparePercent = AnimationConfig["weapon"][weaponType]["attackStartPreparePercent"].ToFloat();
		newInfo.movementRestrictEndPercent = AnimationConfig["weapon"][weaponType]["movementRestrictEndPercent"].ToFloat();
		BaseAttackTimeInfo.Add(weaponType, newInfo);

		return newInfo;
	}

	public static void initBaseOffhandAttackTimeInfo() {
		for (int i=0; i<OffhandAnimTypes.Count; i++) {
			GetOffhandBaseAttackTimeInfo(OffhandAnimTypes[i]);
		}
	}

	/// <summary>
	/// Same computation as the weapon version, using the BR_offhand_stand_ animations and the
	/// offhand section of AnimationConfig.
	/// </summary>
	public static AttackTimeInfo GetOffhandBaseAttackTimeInfo(string animType) {
		if(OffhandBaseAttackTimeInfo.ContainsKey(animType)){
			return OffhandBaseAttackTimeInfo[animType];
		}
		
		float startFrame = AnimFrames["BR_offhand_stand_"+animType+"_start"];
		float endFrame = AnimFrames["BR_offhand_stand_"+animType+"_end"];
		
		AttackTimeInfo newInfo = new AttackTimeInfo();
		newInfo.weaponType = animType;
		newInfo.attackTime = (startFrame+endFrame)/AnimFrameRate;
		newInfo.startPercent = 100f*(startFrame/(startFrame + endFrame));
		newInfo.preparePercent = AnimationConfig["offhand"][animType]["attackStartPreparePercent"].ToFloat();
		newInfo.movementRestrictEndPercent = AnimationConfig["offhand"][animType]["movementRestrictEndPercent"].ToFloat();
		OffhandBaseAttackTimeInfo.Add(animType, newInfo);
		
		return newInfo;
	}

	public static string CodeNameToAnimName(string codeName){
		return CodeNameToAnimNameConfig[codeName].ToString();
	}
	
	/// <summary>
	/// Backing field for playerCatData; buildCatData replaces it whenever it runs on the live
	/// inventory.
	/// </summary>
	static JsonData _playerCatData = null;
	
	/// <summary>
	/// Built lazily from the player inventory on first read.
	/// </summary>
	public static JsonData playerCatData{
		get{
			if(_playerCatData == null){
				_playerCatData = buildCatData(InventoryPlayerConfig["inventory"]);
			}
			return _playerCatData;
		}
		set{
			_playerCatData = value;
		}
	}
	
	/// <summary>
	/// The return value is ignored because buildCatData stores its result in _playerCatData when
	/// given the live inventory.
	/// </summary>
	public static void refreshPlayerCatData(){
		buildCatData(InventoryPlayerConfig["inventory"]);
	}

	/// <summary>
	/// Groups the player's items of one type into card lists. Weapons are keyed by weaponType,
	/// offhands by cardType, and others by the type itself. Items are sorted by stars, ascending.
	/// An empty result still has one empty list under itemType.
	/// </summary>
	public static JsonData GetInvDataByType(string itemType){
		JsonData jRet = JsonMapper.ToObject("{}");
		JsonData itms = InventoryPlayerConfig["inventory"][itemType];
		
		List<string> tempKeys = new List<string>();
		foreach(string itemId in itms.Keys){
			tempKeys.Add(itemId);
		}

		// Every owned id must exist in the catalog category with a "stars" value, because the
		// comparison reads both items from there.
		tempKeys.Sort(delegate(string a, string b) {
			JsonData groupA = equipmentsConfig[itemType]["items"][a];
			int startA = (int)groupA["stars"];
			JsonData groupB = equipmentsConfig[itemType]["items"][b];
			int startB = (int)groupB["stars"];
			return startA.CompareTo(startB);
		});
		
		foreach(string itemId in tempKeys){
			JsonData itemData = GetEquipmentConfig(itemId, itemType);
			string catKey;
			if(itemType == "weapon"){
				catKey = itemData["weaponType"].ToString();
			}else if(itemType == "offhand"){
				catKey = itemData["cardType"].ToString();
			}else{
				catKey = itemType;
			}
			
			if(!jRet.ContainsKey(catKey)){
				jRet[catKey] = JsonMapper.ToObject("[]");
			}
			JsonData catData = GetInvCardDataById(itemId, itemType);
			catData["isNew"] = instance.newItems.Contains(itemId);
			jRet[catKey].Add(catData);
		}

		if(jRet.Count == 0)
			jRet[itemType] = JsonMapper.ToObject("[]");

		return jRet;
	}

	/// <summary>
	/// Builds blueprint cards for one type. Weapons and offhands are grouped by category, and every
	/// catalog category is present even with no known blueprints. Other types come back as a flat
	/// array.
	/// </summary>
	public static JsonData GetCraftablesDataByType(string itemType){
		JsonData jRet = new JsonData();

		JsonData itms = instance.CraftablesConfig[itemType];
		
		List<string> tempKeys = new List<string>();
		foreach(string itemId in itms.Keys){
			tempKeys.Add(itemId);
		}

		tempKeys.Sort(delegate(string a, string b) {
			JsonData groupA = equipmentsConfig[itemType]["items"][a];
			int startA = (int)groupA["stars"];
			JsonData groupB = equipmentsConfig[itemType]["items"][b];
			int startB = (int)groupB["stars"];
			return startA.CompareTo(startB);
		});
		
		foreach(string itemId in tempKeys){
			JsonData itemData = GetEquipmentConfig(itemId, itemType);
			
			string catKey = null;
			if(itemType == "weapon"){
				catKey = itemData["weaponType"].ToString();
			}else if(itemType == "offhand"){
				catKey = itemData["cardType"].ToString();
			}
			
			if(catKey != null && !jRet.ContainsKey(catKey)){
				jRet[catKey] = JsonMapper.ToObject("[]");
			}
			JsonData catData = GetInvCardDataById(itemId, itemType, true);
			catData["isNew"] = instance.newBlueprints.Contains(itemId);

			if(catKey != null){
				jRet[catKey].Add(catData);
			}else{
				jRet.Add(catData);
			}
		}

		// This pass only creates empty groups for weapon or offhand categories the player has no
		// blueprints for.
		if(itemType == "weapon" || itemType == "offhand"){
			JsonData allItms = equipmentsConfig[itemType]["items"];
			foreach(string itemId in allItms.Keys){
				JsonData itemData = GetEquipmentConfig(itemId, itemType);
				
				string catKey = null;
				if(itemType == "weapon"){
					catKey = itemData["weaponType"].ToString();
				}else if(itemType == "offhand"){
					catKey = itemData["cardType"].ToString();
				}
				
				if(catKey != null && !jRet.ContainsKey(catKey)){
					jRet[catKey] = JsonMapper.ToObject("[]");
				}
			}
		}else if(!jRet.IsArray){
			// An untyped JsonData that received no items becomes an empty array, so other types
			// always return an array.
			jRet = JsonMapper.ToObject("[]");
		}
		return jRet;
	}

	/// <summary>
	/// Builds one card from the catalog entry and, if owned, the inventory entry. The type passed
	/// in is only a search hint and is replaced by the entry's own type.
	/// </summary>
	public static JsonData GetInvCardDataById(string itemId, string itemType = null, bool isCraftInv = false){
		JsonData itemData = GetEquipmentConfig(itemId, itemType);
		itemType = itemData["type"].ToString();
		JsonData invData = InventoryPlayerConfig["inventory"][itemType].ContainsKey(itemId)?InventoryPlayerConfig["inventory"][itemType][itemId] : null;
		
		JsonData retData = new JsonData();
		retData["itemId"] = itemId;
		retData["type"] = itemType;
		if(isCraftInv)
			retData["isCraftInv"] = true;
		retData["label"] = GetDisplayItemName(itemId);
		
		if(invData != null && invData.ContainsKey("quantity")){
			retData["value"] = invData["quantity"].ToInt();
		}else{
			// Non-countable items show an empty value instead of a number.
			retData["value"] = string.Empty;
		}
		
		
		if(!itemData.ContainsKey("icon")){
			retData["icon"] = itemId;
		}else{
			retData["icon"] = itemData["icon"].ToString();
		}

		// All armor pieces share one card back; other types use "InvCardBack_" followed by the
		// type passed through ToUpperFirstLetter.
		if(itemType.In(new string[]{"helmet", "armor", "gloves", "boots"})){
			retData["backface"] = "InvCardBack_Armor";
		}else{
			retData["backface"] = "InvCardBack_" + itemType.ToUpperFirstLetter();
		}

		if(itemData.ContainsKey("useMana")){
			retData["useMana"] = itemData["useMana"];
		}
		if(itemData.ContainsKey("manaOverTime")){
			retData["manaOverTime"] = itemData["manaOverTime"];
		}
		
		string mainstat = string.Empty;
		// Main-stat fields are filled only when the named stat exists on the item, matching the
		// cleanup in GetEquipmentConfig.
		if(itemData.ContainsKey("mainStat") && itemData.ContainsKey(itemData["mainStat"].ToString())){
			mainstat = itemData["mainStat"].ToString();
			retData["mainStatName"] = mainstat;
			retData["mainStatValue"] = itemData[mainstat].ToString();
		}
		
		string mainstat2 = string.Empty;
		if(itemData.ContainsKey("mainStat2") && itemData.ContainsKey(itemData["mainStat2"].ToString())){
			mainstat2 = itemData["mainStat2"].ToString();
			retData["mainStat2Name"] = mainstat2;
			retData["mainStat2Value"] = itemData[mainstat2].ToString();
		}

		if(itemData.ContainsKey("skills")){
			retData["skills"] = itemData["skills"];
		}

		if(itemData.ContainsKey("stars")){
			retData["stars"] = itemData["stars"].ToInt();
		}
		
		return retData;
	}

	/// <summary>
	/// Turns a type -&gt; items table into type -&gt; card list. Types with no items map to null.
	/// With the live player inventory, items whose quantity is 0 or less are left out.
	/// </summary>
	public static JsonData buildCatData(JsonData rawData, bool isCraftableOnly = false){
		JsonData catData = null;
		
		if(rawData != null){
			bool isInvItem = (rawData == InventoryPlayerConfig["inventory"]);
			catData = new JsonData();
			for (int i=0; i<rawData.Count; i++) {
				string type = rawData.GetKeyByIndex(i);
				
				if(rawData[type] == null || rawData[type].Count==0){
					catData[type] = null;
				}else{
					catData[type] = JsonMapper.ToObject("[]");
					
					for (int j=0; j<rawData[type].Count; j++) {
						string itemId = rawData[type].GetKeyByIndex(j);
						if(isInvItem && InventoryPlayerConfig["inventory"][type][itemId].ContainsKey("quantity") && InventoryPlayerConfig["inventory"][type][itemId]["quantity"].ToInt() <=0)
							continue;
						
						JsonData invData = new JsonData();
						// The card is added before the catalog check, so an unknown item still
						// appears with only its itemId.
						catData[type].Add(invData);
						
						invData["itemId"] = itemId;
						
						JsonData itemData = GetEquipmentConfig(itemId, type);
						
						if(itemData == null)
							continue;
						
						invData["label"] = GetDisplayItemName(itemId);
						
						if(rawData[type][itemId].ContainsKey("quantity")){
							invData["value"] = rawData[type][itemId]["quantity"].ToInt();
						}else{
							invData["value"] = string.Empty;
						}
						
						
							if(!itemData.ContainsKey("icon")){
								invData["icon"] = itemId;
							}else{
								invData["icon"] = itemData["icon"].ToString();
							}
					}
				}
			}
			
			// Only a build from the live player inventory refreshes the playerCatData cache.
			if(isInvItem){
				_playerCatData = catData;
			}
		}
		
		return catData;
	}

	/// <summary>
	/// True when any craftables category holds the id.
	/// </summary>
	public static bool ItemIsCraftable(string itemId){
		for (int i = 0; i < instance.CraftablesConfig.Count; i++) {
			if(instance.CraftablesConfig[i].ContainsKey(itemId))
				return true;
		}
		return false;
	}

	/// <summary>
	/// Same shape as buildCatData but over the player's blueprints, with no quantity values and no
	/// skipping.
	/// </summary>
	public static JsonData buildCraftablesData(){
		JsonData inventoryData = instance.CraftablesConfig;
		JsonData catData = null;
		
		if(inventoryData != null){
			catData = new JsonData();
			for (int i=0; i<inventoryData.Count; i++) {
				string type = inventoryData.GetKeyByIndex(i);
				
				if(inventoryData[type] == null || inventoryData[type].Count==0){
					catData[type] = null;
				}else{
					catData[type] = JsonMapper.ToObject("[]");
					for (int j=0; j<inventoryData[type].Count; j++) {
						string itemId = inventoryData[type].GetKeyByIndex(j);
						
						JsonData invData = new JsonData();
						catData[type].Add(invData);
						
						invData["itemId"] = itemId;
						
						
						JsonData itemData = GetEquipmentConfig(itemId, type);
						invData["label"] = GetDisplayItemName(itemId);
						
						if(!itemData.ContainsKey("icon")){
							invData["icon"] = itemId;
						}else{
							invData["icon"] = itemData["icon"].ToString();
						}
					}
				}
			}
		}
		
		return catData;
	}
	
	/// <summary>
	/// Lists an item's stats as label/value pairs in key order. Ignored keys are skipped, and the
	/// label is localized when DescConfig has the stat.
	/// </summary>
	public static JsonData GetStatDisplayData(JsonData itemData, params string[] additionalIgnoredKeys){
		JsonData jRet = JsonMapper.ToObject("[]");
		
		for(int i=0; i<itemData.Count; i++){
			string itemKey = itemData.GetKeyByIndex(i);
			
			//check if value is zero
			if(itemData[i].IsInt && (int)itemData[i] == 0){
				// Only JSON integers equal to 0 are skipped; a stored 0.0 double is still listed.
				continue;
			}
			
			//other skipped fields
			if(itemKey.In(itemStatDisplayIgnore) || itemKey.In(additionalIgnoredKeys)){
				continue;
			}
			
			JsonData invData = new JsonData();

			//locale stat names to string
			invData["label"] = ExtensionMethods.ToUpperFirstLetterWithSpaces(itemKey);
			// The generated label from the key is kept only when DescConfig has no localized name
			// for the stat.
			if(DescConfig["stats"].ContainsKey(itemKey)){
				invData["label"] = DescConfig["stats"][itemKey].ToString();
			}
			invData["value"] = itemData[i].ToString();
			
			jRet.Add(invData);
		}
		
		return jRet;
	}

	/// <summary>
	/// Finds the recipe entry under sourceId whose itemId matches targetId; null entries in the
	/// list are skipped and null is returned when none matches.
	/// </summary>
	public static JsonData GetCraftingSubItemData(string sourceId, string targetId){
		if(craftingConfig.ContainsKey(sourceId)){
			for (int i = 0; i < craftingConfig[sourceId].Count; i++) {
				if(craftingConfig[sourceId][i] != null && 
				   craftingConfig[sourceId][i]["itemId"].ToString() == targetId){
					return craftingConfig[sourceId][i];
				}

			}
		}

		return null;
	}

	/// <summary>
	/// Same search as GetCraftingSubItemData, returning the position, or -1 when there is no match.
	/// </summary>
	public static int GetCraftingSubItemIndex(string sourceId, string targetId){
		if(craftingConfig.ContainsKey(sourceId)){
			for (int i = 0; i < craftingConfig[sourceId].Count; i++) {
				if(craftingConfig[sourceId][i] != null && 
				   craftingConfig[sourceId][i]["itemId"].ToString() == targetId){
					return i;
				}
			}
		}
		
		return -1;
	}

	public static bool IsCraftingCardExist(string itemType, string itemId){
		JsonData jIndividualCards = ConfigManager.InventoryPlayerConfig["inventory"];
		return jIndividualCards[itemType].ContainsKey(itemId);
	}

	public static Dictionary<string, Sprite> AtlasBlueprintSprites;
	public static Dictionary<string, Sprite> AtlasWeaponSprites;
	public static Dictionary<string, Sprite> AtlasMaterialSprites;

	/// <summary>
	/// Keys every sprite at the resource path by its name; Dictionary.Add throws on duplicate
	/// names.
	/// </summary>
	public static Dictionary<string, Sprite> AtlasTextureToSprites(string texturePath){
		Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
		Sprite[] un2D = Resources.LoadAll<Sprite>(texturePath);
		foreach(Sprite s in un2D){
			sprites.Add(s.name, s);
		}
		
		return sprites;
	}

	public static float[] EnemyMaterialDropRates = new float[]{0.6f, 0.3f, 0.1f};

	/// <summary>
	/// Cache of each group's summed weight, so repeated rolls on the same group skip the summing
	/// pass.
	/// </summary>
	public static Dictionary<JsonData, float> RandomItemGroupTotalChances = new Dictionary<JsonData, float>();

	public static Dictionary<string, Color> itemColors;
	public static Dictionary<string, string> itemColorsHex;
	public static string itemColorsHex_Blueprint = "61e1ff";
	public static string[] specialStatNames = new string[]{"absorbPercentPerHit", "goldBonusPercent", "vampirePercentPerHit", "reflectPercent", "glide", "doubleJump", "dash", "grapple", "dashCooldown", "magnetRange", "magnetRangePercent"};
	public static string[] specialStatNamesLocalized;
	
	/// <summary>
	/// Rolls a weighted pick among the keys of groupData, whose values are weights. Example: {a:30,
	/// b:70} sums to 100; a roll of 45 passes a at 30 and stops at b, where the running total 100
	/// is at least 45.
	/// </summary>
	public static string GetRandomItemInGroup(JsonData groupData){
		string groupItemId = null;
		//chance base *100
		float totalChance = 0;
		if(RandomItemGroupTotalChances.ContainsKey(groupData)){
			totalChance = RandomItemGroupTotalChances[groupData];
		}else{
			for (int j=0; j<groupData.Count; j++) {
				totalChance += groupData[j].ToFloat();
			}
			RandomItemGroupTotalChances.Add(groupData, totalChance);
		}
		
		
		//roll
		float chanceSelected = UnityEngine.Random.Range(0f, totalChance);
		// An empty group gives a total of 0, the loop never runs and null is returned.
		float chanceCount = 0f;
		for (int j=0; j<groupData.Count; j++) {
			chanceCount += groupData[j].ToFloat();
			if(chanceCount >= chanceSelected){
				groupItemId = groupData.GetKeyByIndex(j);
				break;
			}
		}
		return groupItemId;
	}

	/// <summary>
	/// Uniform pick among unknown blueprints, or null when every item is already known.
	/// </summary>
	public static string GetRandomUnknownBlueprint(){
		List<string> allMissing = GetUnknownBlueprints();
		if(allMissing.Count > 0)
			return allMissing[UnityEngine.Random.Range(0, allMissing.Count)];
		return null;
	}
	
	/// <summary>
	/// Lists every catalog item outside the misc category whose blueprint the player lacks,
	/// including items in categories the player has no craftables entry for.
	/// </summary>
	public static List<string> GetUnknownBlueprints(){
		List<string> allMissing = new List<string>();
		for(int j=0; j<equipmentsConfig.Count; j++){
			string type = equipmentsConfig.GetKeyByIndex(j);
			if(!type.In(new string[]{"misc"})){
				for(int k=0; k<equipmentsConfig[j]["items"].Count; k++){
					string itemId = equipmentsConfig[j]["items"].GetKeyByIndex(k);
					
					if(!instance.CraftablesConfig.ContainsKey(type) || !instance.CraftablesConfig[type].ContainsKey(itemId)){
						allMissing.Add(itemId);
					}
				}
			}
		}
		return allMissing;
	}
	
	/// <summary>
	/// Adds an empty blueprint entry, creating the category when needed. It does not set
	/// dataChanged, so callers must mark the slot dirty afterwards.
	/// </summary>
	public static void UnlockBlueprint(string itemId, string itemType = null, bool fullUnlock = false){
		if(itemType == null){
			JsonData itemData = GetEquipmentConfig(itemId);
			itemType = itemData["type"].ToString();
		}

		if(!instance.CraftablesConfig.ContainsKey(itemType)) 
			instance.CraftablesConfig[itemType] = JsonMapper.ToObject("{}");
		instance.CraftablesConfig[itemType][itemId] = JsonMapper.ToObject("{}");
	} 

	/// <summary>
	/// Damage is a quarter percent of max health per unit of downward speed, at least 5 and at most
	/// a tenth of max health. Example: velocityY -200 and healthMax 100 gives 50, capped to 10.
	/// With healthMax 30 the cap of 3 wins over the minimum.
	/// </summary>
	public float GetFallDamageByVelocityY(float velocityY, float fallDamageVelocityY, float healthMax){
		float damage = -velocityY/4/100 * healthMax;
		if(damage < 5) damage = 5;
		if(damage >= healthMax/10)
		   damage = healthMax/10;
		return damage;
	}

	/// <summary>
	/// Copies only the keys of src, each set to 0.0.
	/// </summary>
	static JsonData ZeroOutClone(JsonData src){
		JsonData jRet = new JsonData();
		for (int i = 0; i < src.Count; i++) {
			jRet[src.GetKeyByIndex(i)] = 0d;
		}
		return jRet;
	}
	#region Constructions
	/// <summary>
	/// Negative levels are read as level 0; production configs are arrays indexed by level.
	/// </summary>
	public static JsonData GetConProductionConfig(string constructionId, int constructionLevel){
		if(constructionLevel <0) constructionLevel = 0;
		return ConstructionConfig["Production"][constructionId][constructionLevel];
	}

	public static JsonData GetConDefensiveConfig(string constructionId){
		return ConstructionConfig["Defensive"][constructionId];
	}

	/// <summary>
	/// Any id not listed under Production is reported as Defensive, even when it is not in either
	/// table.
	/// </summary>
	public static string GetConTypeById(string conId){
		if(ConstructionConfig["Production"].ContainsKey(conId)) return "Production";
		return "Defensive";
	}
	#endregion

	/// <summary>
	/// "Nuts" is the gold counter. Other ids are looked up in the first inventory category that
	/// holds them. Non-countable items count as 1, and items not owned as 0.
	/// </summary>
	public static int GetItemQuantityInPlayerInv(string itemId){
		if(itemId == "Nuts")
			return InventoryPlayerConfig["gold"].ToInt();

		string itemType = null;
		JsonData playerInv = InventoryPlayerConfig["inventory"];
		for(int i = 0; i < playerInv.Count; i++){
			if(playerInv[i].ContainsKey(itemId)){
				itemType = playerInv.GetKeyByIndex(i);
				break;
			}
		}
		if(itemType == null)
			return 0;
		
		if(playerInv[itemType][itemId].ContainsKey("quantity")){
			return playerInv[itemType][itemId]["quantity"].ToInt();
		}else{
			return 1;
		}
	}




	/// <summary>
	/// Writes the night counter into player data without marking it dirty.
	/// </summary>
	public void SetCurrentNight(int night){
		InventoryPlayerConfig["night"] = night;
	}
	public static int GetCurrentNight(){
		return (int)InventoryPlayerConfig["night"];
	}

	/// <summary>
	/// Reads two hex digits per channel, e.g. "ff8000" gives r 1, g 128/255 and b 0; an eighth and
	/// ninth digit, as in "ff800080", set alpha, otherwise alpha stays 1.
	/// </summary>
	public static Color ParseColorStr(string hex){
		Color color = new Color(int.Parse(hex.Substring(0, 2), NumberStyles.HexNumber) / 255f, int.Parse(hex.Substring(2, 2), NumberStyles.HexNumber) / 255f, int.Parse(hex.Substring(4, 2), NumberStyles.HexNumber) / 255f);
		if(hex.Length > 6){
			color.a = int.Parse(hex.Substring(6, 2), NumberStyles.HexNumber) / 255f;
		}
		return color;
	}

	public static string GetItemType(string itemId){
		for(int i = 0; i < equipmentsConfig.Count; i++){
			if(equipmentsConfig[i]["items"].ContainsKey(itemId))
				return equipmentsConfig.GetKeyByIndex(i);
		}
		return null;
	}

	/// <summary>
	/// A missing id returns visible "Missing stringId" text rather than null, so gaps show up on
	/// screen.
	/// </summary>
	public static string GetGUIString(string stringId){
		if(guiStrings.ContainsKey(stringId)){
			return (string)guiStrings[stringId];
		}
		return "Missing stringId " + stringId;
	}

	/// <summary>
	/// Indexes past the end of the table are clamped to the last entry, e.g. multipliers [1, 1.2,
	/// 1.5] with level 5 give 1.5.
	/// </summary>
	static float GetCostModifierValue(string type, int itemLevel){
		JsonData modifiers = costModifierConfig[type];
		if(itemLevel >= modifiers.Count)
			itemLevel = modifiers.Count - 1;
		return modifiers[itemLevel].ToFloat();
	}

	/// <summary>
	/// The base cost for the level is multiplied by the "upgrades" modifier at the index that
	/// GetIndexByKey gives for the item within its upgrades category, then rounded down.
	/// </summary>
	public static int GetUpgradeCostById(string itemType, JsonData itemData, int level){
		int baseCost = GetUpgradeValueById(itemData, "upgradeCost", level);
		string itemId = (string)itemData["itemId"];
		int itemIndex = upgradesConfig[itemType].GetIndexByKey(itemId);
		float modifier = GetCostModifierValue("upgrades", itemIndex);
		return Mathf.FloorToInt(baseCost * modifier);
	}

	/// <summary>
	/// Example: a base of 150 Nuts for a 2-star item uses "crafting" modifier index 1; with a
	/// multiplier of 1.2 that gives 180.
	/// </summary>
	public static int GetCraftCostById(string itemType, string itemId){
		int baseCost = (int)craftingConfig[itemType][itemId]["Nuts"];
		int starIndex = (int)equipmentsConfig[itemType]["items"][itemId]["stars"] - 1;
		float modifier = GetCostModifierValue("crafting", starIndex);
		return Mathf.FloorToInt(baseCost * modifier);
	}

	/// <summary>
	/// Array values are indexed by a one-based level clamped to the last entry, e.g. [10,20,40]
	/// gives 20 for level 2 and 40 for level 7; a scalar value is returned for any level.
	/// </summary>
	public static int GetUpgradeValueById(JsonData itemData, string valueId, int level = 0){
		JsonData values = itemData[valueId];
		if(values.IsArray){
			int index = level - 1;
			if(index >= values.Count)
				index = values.Count - 1;
			return (int)values[index];
		}
		return (int)values;
	}

	/// <summary>
	/// Same one-based, clamped lookup as GetUpgradeValueById, over the skill's value list.
	/// </summary>
	public static float GetUpgradeSkillValue(string skillId, int level){
		JsonData values = upgradeSkillsConfig[skillId];
		int index = level - 1;
		if(index >= values.Count)
			index = values.Count - 1;
		return values[index].ToFloat();
	}
	
	/// <summary>
	/// Counts every recipe entry across all crafting sources.
	/// </summary>
	public int GetTotalBlueprint(){
		int countTotal = 0;
		for (int j=0; j<craftingConfig.Count; j++) {
			countTotal +=  craftingConfig[craftingConfig.GetKeyByIndex(j)].Count;
		}
		return countTotal;
	}
	
	/// <summary>
	/// Obtained cards are known blueprints plus owned necklaces and backpacks; GetTotalCard counts
	/// the matching totals.
	/// </summary>
	public int GetCurrentCard(){
		int curCard = 0;
		curCard += GetTotalCollectedBlueprint();
		curCard += InventoryPlayerConfig["inventory"]["necklace"].Count;
		curCard += InventoryPlayerConfig["inventory"]["backpack"].Count;
		return curCard;
	}
	
	public int GetTotalCard(){
		int totalCard = 0;
		totalCard += GetTotalBlueprint();
		totalCard += equipmentsConfig["necklace"]["items"].Count;
		totalCard += equipmentsConfig["backpack"]["items"].Count;
		return totalCard;
	}
	
	/// <summary>
	/// Finds the slot by the item type's position in equipmentTypes.
	/// </summary>
	public static string GetEquippedItemIdOfType(string itemType){
		return InventoryPlayerConfig["equipped"][equipmentTypes.IndexOf(itemType)].ToString();
	}
	/// <summary>
	/// Levels past the end of the damage list use its last entry.
	/// </summary>
	public int GetHazardDamageByLevel(string name, int level){
		JsonData hazardData = hazardConfig["DamageLevel"][name];
		if(level >= hazardData.Count)
			level = hazardData.Count - 1;
		return (int)hazardData[level];
	}
	
	/// <summary>
	/// Rolls a hazard level from the weight row for the room level, clamped to the last row.
	/// Example: weights [50,30,20] and a roll of 65 pass level 0 (65-50 leaves 15) and stop at
	/// level 1, since 15 is below 30.
	/// </summary>
	public int GetHazardLevelByRoomLevel(int roomLevel){
		JsonData ratesLevelData = hazardConfig["InputRate"];
		if(roomLevel >= ratesLevelData.Count)
			roomLevel = ratesLevelData.Count - 1;
		
		JsonData ratesForLevel = ratesLevelData[roomLevel];
		
		int totalRates = 0;
		for(int i=0; i<ratesForLevel.Count; i++){
			totalRates += (int)ratesForLevel[i];
		}
		
		int chanceRandom = UnityEngine.Random.Range(0, totalRates);
		int hLevel = 0;
		for(int i=0; i<ratesForLevel.Count; i++){
			if(chanceRandom < (int)ratesForLevel[i]){
				hLevel = i;
				break;
			}else{
				chanceRandom -= (int)ratesForLevel[i];
			}
		}
		return hLevel;
	}
	
	public int GetHazardDamageByRoomLevel(string name, int roomLevel){
		int level = GetHazardLevelByRoomLevel(roomLevel);
		return GetHazardDamageByLevel(name, level);
	}
	
	/// <summary>
	/// The level is rolled once per parent block and hazard name and then reused, so every hazard
	/// of that name in a block shares it; objects without a GameBlock parent get level 1.
	/// </summary>
	public int GetHazardLevel(Transform transform, string hazardName){
		GameBlock parentBlock = null;
		if(transform.parent!= null)
			parentBlock = transform.parent.GetComponent<GameBlock>();
		int hLevel = -1;
		if(parentBlock != null){
			if(parentBlock.hazardLevels.ContainsKey(hazardName)){
				hLevel = (int)parentBlock.hazardLevels[hazardName];
			}else{
				hLevel = GetHazardLevelByRoomLevel(Room.instance.roomData.level);
				parentBlock.hazardLevels.Add(hazardName, hLevel);
			}
		}else{
			hLevel = 1;
		}
		return hLevel;
	}
	
	/// <summary>
	/// One color per hazard level, so GetHazardColor accepts levels 0 to 2.
	/// </summary>
	public static Color[] hazardColors = {new Color(1f, 1f, 1f), new Color(1f, 0.45098039f, 0.45098039f), new Color(1f, 0f, 0f)};
	
	public Color GetHazardColor(int level){
		return hazardColors[level];
	}
	
	public bool IsHarzadFlatform(string name){
		return hazardConfig["DamageLevel"].ContainsKey(name);
	}
	
	/// <summary>
	/// Levels are one-based; a level past the end of the table uses its last scale.
	/// </summary>
	public float GetBossDamageScaleByLevel(int level){
		if(level-1 >= bossesScaleConfig.Count){
			return (float)(double)bossesScaleConfig[bossesScaleConfig.Count-1];
		}else{
			return (float)(double)bossesScaleConfig[level-1];
		}
		
	}
	
	#region PseudoRandom
	/// <summary>
	/// Interpolates c between the row at floor(percent/5) and the next row. Example: 37 gives row
	/// 7; if rows 7 and 8 hold (35, 0.10) and (40, 0.13), the result is 0.112. Inputs above 80 are
	/// treated as 80.
	/// </summary>
	public float GetStartProcPseudoRandom(float actualPercent){
		if(actualPercent > 80) actualPercent = 80;
		int index = (int)Mathf.Floor(actualPercent/5);
		float configPercent = (float)(double)PseudoRandomConfig[index]["percent"];
		float configC = (float)(double)PseudoRandomConfig[index]["c"];
		float retC;
		if(actualPercent > configPercent){
			float configPercentNext = (float)(double)PseudoRandomConfig[index+1]["percent"];
			float configCNext = (float)(double)PseudoRandomConfig[index+1]["c"];
			retC = configC + (configCNext - configC) * (actualPercent - configPercent) / (configPercentNext-configPercent);
		}else{
			retC = configC;
		}
		return retC;
	}
	#endregion
	
	/// <summary>
	/// Replaces the first {...} token in replaceText, and every identical copy of it, with
	/// replaceStr, e.g. "Kill {n} rats" with "5" becomes "Kill 5 rats".
	/// </summary>
	public string ReplaceText(string replaceStr, string replaceText){
		int start = replaceText.IndexOf("{",0);
		int end = replaceText.IndexOf("}",0);
		string strReplace = replaceText.Substring(start,end-start+1);
		replaceText = replaceText.Replace(strReplace,replaceStr);
		return replaceText;
	}
	
	/// <summary>
	/// Logs an error and returns the "Missing stringId" text when the quest string is absent.
	/// </summary>
	public string GetQuestString(string stringId){
		string ret="";
		if(DescConfig["quest"].ContainsKey(stringId)){
			ret = DescConfig["quest"][stringId].ToString();
		}else{
			ret = "Missing stringId "+stringId;
			Debug.LogError("Missing stringId " + stringId);
		}
		return ret;
	}

	/// <summary>
	/// Repeatedly replaces the first {code} token with its GUI string, e.g. "Find {Key}" becomes
	/// "Find " plus guiStrings["Key"].
	/// </summary>
	public static string ReplaceCodeName(string sourceStr){
		string result = sourceStr;
		int loopCount = 0;
		while(result.IndexOf("{", 0) >= 0){
			int start = result.IndexOf("{", 0);
			int end = result.IndexOf("}", 0);
			string codeName = result.Substring(start + 1, end - start - 1);
			Debug.Log(codeName);
			result = result.Remove(start, end - start + 1);
			Debug.Log(result);
			result = result.Insert(start, GetGUIString(codeName));
			loopCount++;
			// Stops after 1000 replacements, which bounds the loop when a GUI string itself
			// contains a brace.
			if(loopCount > 1000){
				Debug.Log("endless loop");
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Fills {…} tokens in order from names and repeats the last name when the list runs out, e.g.
	/// "{a} to {b} and {c}" with ["X","Y"] gives "X to Y and Y". With an empty list each token uses
	/// its GUI string.
	/// </summary>
	public static string ReplaceCodeNameByArray(string sourceStr, string[] names){
		string result = sourceStr;
		int loopCount = 0;
		int nameIndex = 0;
		while(result.IndexOf("{", 0) >= 0){
			int start = result.IndexOf("{", 0);
			int end = result.IndexOf("}", 0);
			string codeName = result.Substring(start + 1, end - start - 1);
			result = result.Remove(start, end - start + 1);
			if(nameIndex >= names.Length)
				nameIndex = names.Length - 1;
			result = result.Insert(start, nameIndex < 0 ? GetGUIString(codeName) : names[nameIndex]);
			nameIndex++;
			loopCount++;
			if(loopCount > 1000){
				Debug.Log("endless loop");
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns -1 when no duration is configured for the video.
	/// </summary>
	public static float GetVideoDuration(string videoName){
		float duration = -1f;
		if(activitiesConfig["VideoDuration"].ContainsKey(videoName)){
			duration = activitiesConfig["VideoDuration"][videoName].ToFloat();
		}
		return duration;
	}

	/// <summary>
	/// Returns 0 when no slot is loaded or the save has no ProgressStats; MinPlay also includes the
	/// current session's minutes.
	/// </summary>
	public static int GetGameStats(ProgressStats stat){
		if(InventoryPlayerConfig == null || !InventoryPlayerConfig.ContainsKey("ProgressStats"))
			return 0;

		int value = 0;
		switch(stat){
		case ProgressStats.MinPlay:
			value = (int)InventoryPlayerConfig["ProgressStats"]["MinPlay"];
			value += (int)(DateTime.Now - instance.PlayTimeStart).TotalMinutes;
			break;
		case ProgressStats.GameProgress:
			value = GetGameProgress();
			break;
		case ProgressStats.Night:
			value = (int)InventoryPlayerConfig["night"];
			break;
		case ProgressStats.Craft:
			value = (int)InventoryPlayerConfig["ProgressStats"]["Craft"];
			break;
		case ProgressStats.EnemyKilled:
			value = (int)InventoryPlayerConfig["ProgressStats"]["EnemyKilled"];
			break;
		case ProgressStats.Death:
			value = (int)InventoryPlayerConfig["ProgressStats"]["Death"];
			break;
		case ProgressStats.Nuts:
			value = (int)InventoryPlayerConfig["ProgressStats"]["Nuts"];
			break;
		case ProgressStats.Jump:
			value = (int)InventoryPlayerConfig["ProgressStats"]["Jump"];
			break;
		case ProgressStats.Door:
			value = (int)InventoryPlayerConfig["ProgressStats"]["Door"];
			break;
		case ProgressStats.Light:
			value = (int)InventoryPlayerConfig["ProgressStats"]["Light"];
			break;
		}
		return value;
	}

	/// <summary>
	/// A hunted TheMother3 means 100. Otherwise each finished quest adds 100/questCount and each
	/// step adds 100/(questCount*seqCount), using integer division. Example: 5 quests, 4 steps,
	/// quest 2 and step 3 give 40 + 15 = 55.
	/// </summary>
	public static int GetGameProgress(){
		int progress = 0;
		if(InventoryPlayerConfig["quest"]["main"]["huntedBosses"].ContainsKey("TheMother3") && (int)InventoryPlayerConfig["quest"]["main"]["huntedBosses"]["TheMother3"] == 1)
			return 100;

		int questIndex = (int)InventoryPlayerConfig["quest"]["main"]["index"];
		int questSeq = (int)InventoryPlayerConfig["quest"]["main"]["seq"];
		int questCount = questsConfig.Count;
		int seqCount = questsConfig[questIndex]["sequences"].Count;
		progress = questIndex * (100 / questCount) + questSeq * (100 / (questCount * seqCount));
		return progress;
	}

	/// <summary>
	/// Returns the visual item shown in the slot, and the actually equipped item through
	/// equippedItemId, from parallel arrays.
	/// </summary>
	public static string GetVisualItemIdByType(string itemType, out string equippedItemId){
		int slotIndex = GetItemSlotIndexByType(itemType);
		string visualItemId = (string)InventoryPlayerConfig["equippedVisual"][slotIndex];
		equippedItemId = (string)InventoryPlayerConfig["equipped"][slotIndex];
		return visualItemId;
	}

	/// <summary>
	/// Returns the slot indexes of the armor-type items, matching their positions in
	/// equipmentTypes; all other types give -1.
	/// </summary>
	public static int GetItemSlotIndexByType(string itemType){
		switch(itemType){
		case "helmet":
			return 3;
		case "armor":
			return 2;
		case "gloves":
			return 1;
		case "cloak":
			return 6;
		case "boots":
			return 7;
		default:
			return -1;
		}
	}
	
	#region Object Block
	/// <summary>
	/// Largest sizes and size indexes of logic blocks, rebuilt by InitObjectBlockDicts.
	/// </summary>
	public static int blockMaxWidth = 0;
	public static int blockMaxHeight = 0;
	public static Dictionary<int, List<string>> blockDict_width;
	public static Dictionary<int, List<string>> blockDict_height;
	public static Dictionary<string, List<string>> blockDict_posLevel;
	
	public static int foregroundBlockMaxWidth = 0;
	public static int foregroundBlockMaxHeight = 0;
	public static Dictionary<int, List<string>> foregroundBlockDict_width;
	public static Dictionary<int, List<string>> foregroundBlockDict_height;
	public static JsonData ItemInstancesConfig;
	#endregion
	
	/// <summary>
	/// Vent cell mapping per room, reset to an empty dictionary in Start.
	/// </summary>
	public static Dictionary<RoomData, Dictionary<string,string>> VentCellMap;
}
