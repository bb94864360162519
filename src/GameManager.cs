/*
 * Runs a play session and serves as the hub that scene objects reach through the static
 * GameManager.instance. Awake publishes that instance and indexes the item prefabs by name.
 * StartGame builds the map, advances the night counter and seeds the per-activity chance counters
 * from config. SetCharacterBackToBase and RestartGame reset rooms, quests and keys between runs.
 * The remaining methods handle keys and gold (GameData and the ConfigManager backpack JSON), loot
 * choice and spawning, minimap icons, floating text, NPC visibility and delayed callbacks. Opening
 * the full minimap or the backpack sets Time.timeScale to 0, which stalls every scaled-time wait
 * until it is closed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using LitJson;

public class GameManager : MonoBehaviour
{
		/// <summary>
		/// Filled in Awake from itemPrefs, keyed by GameObject name, so a later prefab with the
		/// same name replaces an earlier one; CreateItem(pos, string) returns null for names
		/// missing here.
		/// </summary>
		private Dictionary<string, GameObject> itemPrefabsDic = new Dictionary<string, GameObject> ();
		public GameObject steamManagerPref;
		public Shader enemySpriteShader;
		public bool levelEditor = false;
		/// <summary>
		/// Order matters: CreateItem(pos, ItemEnum) reads element (enum value - 1), so ItemEnum 1
		/// maps to index 0.
		/// </summary>
		public GameObject[] itemPrefs;
		public GameObject goldUpPref;
		public GameObject damageUpPref;
		public GameObject blopShadowPref;
		/// <summary>
		/// Only SetKeyCount writes this; StartGame and RestartGame set it to 1, so the inspector
		/// value lasts only until a game starts.
		/// </summary>
		public int keyCount = 10;
		public int dropableKeyNumber = 1;
		public QuestManager questManager;
		public ConstructionManager constructionManager;
		public Character character;
		public QuestBoard questBoard;
		public Transform npcGroup;
		public Transform ratHoleGroup;
		public BossHealthBar bossHealthBar;
		private Dictionary<string, GameObject> npcs = new Dictionary<string, GameObject> ();
		public GameObject buckObject;
		/// <summary>
		/// Assigned at the end of Awake; many methods here read instance rather than this, so they
		/// need Awake to have run.
		/// </summary>
		public static GameManager instance;
		// camera shake
		public bool useCamShake = true;
		public MiniMap miniMap;
		public Transform keyGroup;
		public GameObject currentRoom;
		public Transform bulletsGroup;
		public Transform healthBarGroup;
		public UIRoot uiRoot;
		public UIIngame uIIngame;
		public GameObject largeMiniMap;
		public GameObject coinPref;
		public GameObject npc;

		public UILabel	keyCountText;
		public ParticleSystem keyCountUpParticle;
		public GameObject minimapContainer;
		public Transform smallMiniMapGroup;
		public Transform fullMiniMapGroup;
		/// <summary>
		/// Toggled by ShowMap and applied by UpdateShowingFullMiniMap; while true, ShowBackpack
		/// refuses to open.
		/// </summary>
		public bool showingFillMiniMap;
		public Prefabs prefabs;
		public Transform roomGUI;
		public Transform room;
		/// <summary>
		/// Emptied on every RestartGame.
		/// </summary>
		public List<RoomData> LightedRooms = new List<RoomData>();
		public bool powerStatus;
		/// <summary>
		/// UpdatePowersStatus ANDs the status of every entry here, so an empty list gives
		/// powerStatus true.
		/// </summary>
		private List<PowerObject> powers = new List<PowerObject>();
		private List<SwitchController> switchs = new List<SwitchController>();
		public List<LightObject> lights = new List<LightObject>();
		public static bool hiddedStartMenu = false;
		public GameObject mapIconPref;
		public GameObject mapLabelPref;
		/// <summary>
		/// Cache for GetObjetFromResources; a path that loads nothing is stored as null and
		/// returned as null on later calls without reloading.
		/// </summary>
		private Dictionary<string, GameObject> objectsFromResources = new Dictionary<string, GameObject>();
		public RoomData crSafeRoom;
		public RoomData crPassRoom;
		public RoomData[] safeRoomDatas = new RoomData[4];
		public RoomData[] passRoomDatas = new RoomData[4];
		public int crSafePassIndex = -1;
		public Transform bagPosition;
		public GameObject backpackFullyTextPref;
		public bool isUpgradeAvailable=false;

		/// <summary>
		/// InitCoins walks these entries in enumeration order and splits a count greedily, e.g. 17
		/// coins become one Coin10, one Coin5 and two Coin1.
		/// </summary>
		public static Dictionary<int, string> coinPrefabNames = new Dictionary<int, string>()
		{
				{10, "Prefabs/Misc/Coin10"},
				{5, "Prefabs/Misc/Coin5"},
				{1, "Prefabs/Misc/Coin1"}
		};

		/// <summary>
		/// Hides the cursor, creates the Prefabs holder from Resources, indexes itemPrefs, then
		/// publishes instance.
		/// </summary>
		private void Awake()
		{
				Cursor.visible = false;
				prefabs = gameObject.InstantiatePrefab<Prefabs>(Resources.Load<GameObject>("Prefabs/Prefabs"), true, true);
				foreach (GameObject itempref in itemPrefs) {
						itemPrefabsDic [itempref.name] = itempref;
				}
				instance = this;
		}

		// Use this for initialization
		private void Start()
		{
				// A SteamManager is created only when none exists; renaming the clone to the
				// prefab name drops Unity's "(Clone)" suffix.
				if (SteamManager.Instance == null) {
						var steamManager = Instantiate(steamManagerPref);
						steamManager.name = steamManagerPref.name;
						SteamManager.Instance = steamManager.GetComponent<SteamManager>();
				}
		}

		/// <summary>
		/// Coroutine that wires a fresh Map under this object's parent to the minimap and
		/// character, then marks Map.inited once those references are set.
		/// </summary>
		public	IEnumerator StartGame()
		{
				var mapPref = Resources.Load("Rooms/Map") as GameObject;
				GameObject mapObj = Instantiate(mapPref);
				mapObj.transform.parent = transform.parent;
				Map map = mapObj.GetComponent<Map>();
				Map.instance = map;

				map.miniMap = this.miniMap;
				map.character = this.character;

				Map.inited = true;
				// Night is advanced before the key count and chance counters are set; see
				// IncreaseNight for when it stays unchanged.
				IncreaseNight();
				GameData playerData = new GameData();
				SetKeyCount(1, false);

				// Defaults come from config and are cast to int; ResetActsChanceCount then copies
				// them into the live counters.
				actDefaultChanceCount["DiaryPage"] = (int)ConfigManager.activitiesConfig["ActivitiesRate"]["DiaryPape"];
				actDefaultChanceCount["WallRift"] = (int)ConfigManager.activitiesConfig["ActivitiesRate"]["WallRift"];
				actDefaultChanceCount["RatHole"] = (int)ConfigManager.activitiesConfig["ActivitiesRate"]["RatHole"];
				actDefaultChanceCount["SlotMachine"] = (int)ConfigManager.activitiesConfig["ActivitiesRate"]["SlotMachine"];
				actDefaultChanceCount["ChallengerChest"] = (int)ConfigManager.activitiesConfig["ActivitiesRate"]["ChallengerChest"];
				actDefaultChanceCount["FalseCircuits"] = (int)ConfigManager.activitiesConfig["ActivitiesRate"]["FalseCircuits"];
				actDefaultChanceCount["LockedContainer"] = (int)ConfigManager.activitiesConfig["ActivitiesRate"]["LockedContainer"];
				actDefaultChanceCount["ScarvagePoint"] = (int)ConfigManager.activitiesConfig["ActivitiesRate"]["ScarvagePoint"];
				actDefaultChanceCount["PowerStabilizer"] = (int)ConfigManager.activitiesConfig["ActivitiesRate"]["PowerStabilizer"];
				actDefaultChanceCount["TheCabinet"] = (int)ConfigManager.activitiesConfig["ActivitiesRate"]["TheCabinet"];
				actDefaultChanceCount["PossessedChest"] = (int)ConfigManager.activitiesConfig["ActivitiesRate"]["PossessedChest"];
				actDefaultChanceCount["MonstrousDrawer"] = (int)ConfigManager.activitiesConfig["ActivitiesRate"]["MonstrousDrawer"];
				actDefaultChanceCount["DarkRift"] = (int)ConfigManager.activitiesConfig["ActivitiesRate"]["DarkRift"];
				actDefaultChanceCount["FreePrisoner"] = (int)ConfigManager.activitiesConfig["ActivitiesRate"]["FreePrisoner"];

				ResetActsChanceCount();

				// Set after the copy, so it overrides the configured RatHole rate for this start.
				actChanceCount["RatHole"] = 1;

				// Achievements System
				AchievementManager.instance = gameObject.GetOrAddComponent<AchievementManager>();

				//Turutial
				TutorialManager.instance = gameObject.GetOrAddComponent<TutorialManager>();

				UIIngame.instance.gameObject.SetActive(true);
				UIIngame.instance.UpdateGold();
				// The coroutine finishes after a 0.01 s scaled-time wait, once the in-game UI is
				// active and shows the gold.
				yield return new WaitForSeconds(0.01f);

		}

		/// <summary>
		/// Same as the overload below with resetMap false, which keeps the map.
		/// </summary>
		public void SetCharacterBackToBase()
		{
				SetCharacterBackToBase(false);
		}

		/// <summary>
		/// All work runs inside the loading-screen callback: the start room is cleared and set to
		/// the base room, that room is loaded and the character is placed at its spawn point. Every
		/// inited room is then reset, and RestartGame runs last, after those resets.
		/// </summary>
		public void SetCharacterBackToBase(bool resetMap)
		{
				CutSceneScreen.instance.ShowLoading("Base", () => {
						Map.instance.startRoom = null;
						Map.instance.SetStartRoom(Map.instance.baseRoom);
						Map.instance.LoadNextRoom(false);
						Character.instance.SetStartPosition(Map.instance.spawnPosition);

						foreach (var roomData in Map.instance.initedRooms) {
								roomData.ResetFlatforms();
								roomData.ResetEnemies();
								roomData.ResetItems();
								roomData.ResetCoffer();
								roomData.ResetCoins();
								roomData.ResetActivities();
								roomData.ResetLights();
								roomData.reseted = true;
						}


						RestartGame(resetMap);
				});
		}

		/// <summary>
		/// Reads night from the player inventory config; once night is at least 1 it only grows
		/// while the main quest is enabled. E.g. 0 becomes 1 either way, and 3 stays 3 with the
		/// main quest off. It only changes the in-memory config; RestartGame saves it.
		/// </summary>
		private void IncreaseNight()
		{
				var night = (int)ConfigManager.InventoryPlayerConfig["night"];
				if (night >= 1 && !ConfigManager.IsEnabledMainQuest()) {
						return;
				}
				night = night + 1;
				ConfigManager.InventoryPlayerConfig["night"] = night;
		}

		/// <summary>
		/// Advances the night and saves at once, clears bullets and per-run state, then saves and
		/// applies the data again after every reset step. With resetMap, the rescue quest is also
		/// cleared and Map.Restart runs near the end.
		/// </summary>
		public void RestartGame(bool resetMap)
		{
				IncreaseNight();
				ConfigManager.savePlayerInventory();

				// Destroy takes effect at the end of the frame, so the children keep their indices
				// and a forward loop over childCount reaches each bullet.
				for (var i = 0; i < bulletsGroup.childCount; i++) {
						Destroy(bulletsGroup.GetChild(i).gameObject);
				}

				// RescueOnDie runs only when a ConstructionManager instance exists.
				if (ConstructionManager.instance != null) {
						ConstructionManager.instance.RescueOnDie();
				}
				if (resetMap) {
						ConstructionManager.instance.clearRescueQuest();
				}

				QuestManager.instance.Reset(resetMap);

				LightedRooms.Clear();
				if (bossHealthBar.gameObject.activeSelf) {
						bossHealthBar.gameObject.SetActive(false);
				}
				// Frees assets and managed memory after the run's objects are dropped.
				Resources.UnloadUnusedAssets();
				GC.Collect();

				SetKeyCount(1, false);
				SoundManager.instance.Restart();

				instance.questBoard.sideQuestGroup.firstTimeInit();
				// Chess pieces are cleared now and rebuilt one second later through StartDelay,
				// which counts scaled time.
				ConstructionManager.instance.ClearChess();
				instance.StartDelay(1, ConstructionManager.instance.UpdateChessPieces);
				// Forgets the per-item timestamps so backpack-full warnings can show again at
				// once.
				backpackFullWarningTimes.Clear();

				ConfigManager.savePlayerInventory();
				ConfigManager.applyDataChange();
				if (resetMap) {
						Map.instance.Restart();
				}

				TutorialManager.instance.FinishStep("backPack");

		}

		/// <summary>
		/// The credit prefab is parented under the GUIManager and its scale reset to one.
		/// OnComplete is assigned only when given, so otherwise the value set on the prefab stays.
		/// </summary>
		public void ShowCredit(System.Action OnComplete = null)
		{
				var res = Resources.Load("Prefabs/creditPref") as GameObject;
				var credit = Instantiate(res);
				credit.transform.parent = GUIManager.instance.transform;
				credit.transform.localScale = Vector3.one;
				if (OnComplete != null) {
						credit.GetComponent<Credit>().OnComplete = OnComplete;
				}
		}

		/// <summary>
		/// Same deferred-destroy loop as in RestartGame; bullets disappear at the end of the frame.
		/// </summary>
		public void ClearBulletGroup()
		{
				for (var i = 0; i < bulletsGroup.childCount; i++) {
						Destroy(bulletsGroup.GetChild(i).gameObject);
				}
		}

		/// <summary>
		/// Turns on the quest manager and shows the cut-scene screen so it can check its
		/// storyboard.
		/// </summary>
		public void EnableQuestManager()
		{
				instance.questManager.enabled = true;
				GUIManager.instance.cutSceneScreen.gameObject.SetActive(true);
				GUIManager.instance.cutSceneScreen.GetComponent<CutSceneScreen>().CheckStoryBoard();
		}

		#region ACTIVITIES
		/// <summary>
		/// Live per-activity counters keyed by activity name; actDefaultChanceCount holds the
		/// config baselines they are reset from.
		/// </summary>
		public Dictionary<string, int> actChanceCount = new Dictionary<string, int>();
		public Dictionary<string, int> actDefaultChanceCount = new Dictionary<string, int>();

		/// <summary>
		/// Copies each default into actChanceCount, adding missing keys and overwriting present
		/// ones; keys found only in actChanceCount keep their values.
		/// </summary>
		public void ResetActsChanceCount()
		{
				string[] keyStrings = new string[instance.actDefaultChanceCount.Count];
				instance.actDefaultChanceCount.Keys.CopyTo(keyStrings, 0);
				for (int i = 0; i < actDefaultChanceCount.Count; i++) {
						actChanceCount[keyStrings[i]] = actDefaultChanceCount[keyStrings[i]];
				}
		}

		/// <summary>
		/// Throws KeyNotFoundException when keyString has no default entry.
		/// </summary>
		public void ResetActChanceCount(string keyString)
		{
				actChanceCount[keyString] = actDefaultChanceCount[keyString];
		}
		#endregion
		/// <summary>
		/// Linear search using string equality; a null stringArray throws, and a null str matches
		/// only a null element.
		/// </summary>
		public bool CheckContainString(string[] stringArray, string str)
		{
				for (int i = 0; i < stringArray.Length; i++) {
						if (str == stringArray[i]) {
								return true;
						}
				}
				return false;

		}

		/// <summary>
		/// Reuses an existing child named iconName, so repeated calls don't duplicate the label.
		/// The two vectors in the position expression are identical, so the label always sits at
		/// the room object's local origin.
		/// </summary>
		public GameObject CreateLabelInMap(RoomData _roomData, string iconName)
		{
				var roomObj = instance.miniMap.GetRoomObjectByData(_roomData).transform;
				var child = roomObj.FindChild(iconName);
				GameObject icon = null;
				if (child != null) {
						icon = child.gameObject;
				} else {
						icon = Instantiate(mapLabelPref) as GameObject;
						icon.name = iconName;
						icon.transform.GetComponentInChildren<UILabel>().text = iconName;
						icon.transform.parent = roomObj;
						icon.transform.localScale = Vector3.one;
				}

				icon.transform.localPosition = new Vector3(_roomData.width / 2f, _roomData.height / 2) * Map.blockSize - new Vector3(_roomData.width / 2f, _roomData.height / 2) * Map.blockSize;
				return icon;
		}

		/// <summary>
		/// Makes a translucent white cell that covers the room's minimap rectangle minus one unit
		/// per axis; e.g. a 3x2 room with blockSize 10 gives 29x19. Because CreateIconInMap reuses
		/// the "white_cell" child, a second call resizes the same sprite.
		/// </summary>
		public GameObject AddRoomBackgroundMinimap(RoomData _roomData)
		{
				var roomObj = CreateIconInMap(_roomData, "white_cell");
				var sp = roomObj.GetComponent<UISprite>();
				sp.SetDimensions(_roomData.width * (int)Map.blockSize - 1, _roomData.height * (int)Map.blockSize - 1);
				sp.color = (new Color(1, 1, 1, 0.2f));

				return roomObj;

		}

		/// <summary>
		/// Passes the room centre, which the four-argument overload subtracts again, so the icon
		/// lands at the room object's origin.
		/// </summary>
		public GameObject CreateIconInMap(RoomData _roomData, string iconName)
		{
				return CreateIconInMap(_roomData, iconName, new Vector3(_roomData.width / 2f, _roomData.height / 2) * Map.blockSize);
		}

		public GameObject CreateIconInMap(RoomData _roomData, string iconName, Vector3 pos)
		{
				return CreateIconInMap(_roomData, null, iconName, pos);
		}

		/// <summary>
		/// pos is measured from the room's corner in minimap units. Subtracting half the room size
		/// makes it relative to the room object's centre: a 4x2 room with blockSize 10 and pos
		/// (10,5) gives (10,5) - (20,10) = (-10,-5).
		/// </summary>
		public GameObject CreateIconInMap(RoomData _roomData, string objName, string iconName, Vector3 pos)
		{
				var roomObj = instance.miniMap.GetRoomObjectByData(_roomData).transform;
				var child = roomObj.FindChild(iconName);
				GameObject icon = null;
				if (child != null) {
						icon = child.gameObject;
				} else {
						icon = Instantiate(mapIconPref) as GameObject;
						// The new icon is named objName when one is given; the sprite always uses
						// iconName.
						if (string.IsNullOrEmpty(objName)) {
								icon.name = iconName;
						} else {
								icon.name = objName;
						}
						icon.transform.GetComponentInChildren<UISprite>().spriteName = iconName;
						icon.transform.parent = roomObj;
						icon.transform.localScale = Vector3.one;
						// Icons in the room named Ventilation are created fully transparent.
						if (_roomData.name == "Ventilation") {
								icon.transform.GetComponent<UISprite>().alpha = 0;
						}
						// Sizing is applied only on creation: "npc_" icons get a fixed 30x30 and
						// others take their sprite's native size. A reused icon only gets its
						// position updated.
						if (iconName.Contains("npc_")) {
								icon.transform.GetComponent<UISprite>().SetDimensions(30, 30);
						} else {
								icon.transform.GetComponent<UISprite>().MakePixelPerfect();
						}
				}

				icon.transform.localPosition = pos - new Vector3(_roomData.width / 2f, _roomData.height / 2) * Map.blockSize;
				return icon;
		}

		/// <summary>
		/// Does nothing when no child named iconName exists; otherwise Destroy removes it at the
		/// end of the frame.
		/// </summary>
		public void DeleteIconInMap(RoomData _roomData, string iconName)
		{
				var roomObj = instance.miniMap.GetRoomObjectByData(_roomData).transform;
				var child = roomObj.FindChild(iconName);
				GameObject icon = null;
				if (child != null) {
						icon = child.gameObject;
						Destroy(icon);
				}
		}

		/// <summary>
		/// Adds count keys and plays the key particle.
		/// </summary>
		public void OnGetAKey(int count)
		{
				SetKeyCount(keyCount + count, true);
		}

		/// <summary>
		/// Returns false at zero without changing anything; a successful use lowers the count by
		/// one with no animation.
		/// </summary>
		public bool OnUseKey()
		{
				if (keyCount == 0) {
						return false;
				}
				SetKeyCount(keyCount - 1, false);
				return true;
		}

		/// <summary>
		/// The parameter shadows the field, so this.keyCount is the stored value; the label update
		/// is skipped when no label is assigned.
		/// </summary>
		public void SetKeyCount(int keyCount, bool playAnim)
		{
				this.keyCount = keyCount;
				if (keyCountText) {
						keyCountText.text = "" + this.keyCount;
				}
				if (playAnim) {
						keyCountUpParticle.gameObject.SetActive(true);
						keyCountUpParticle.Play(true);
				}
		}

		/// <summary>
		/// For each of the five slots, only the first item in that inventory slot is checked. The
		/// slot counts as upgradable when its upgrade config has levelCount, the item's level is
		/// below it and gold covers the cost; configs without levelCount never count. E.g. level 2
		/// of 5 costing 300 with 250 gold gives false for that slot. Any one qualifying slot makes
		/// the result true.
		/// </summary>
		public bool CheckUpgradeAvailable()
		{
				bool result=false;
				var craftableContainer = new string[5]{ "helmet", "armor", "gloves", "cloak", "boots" };
				foreach (var craft in craftableContainer) {
						if (ConfigManager.InventoryPlayerConfig["inventory"][craft].Count > 0) {
								var key = ConfigManager.InventoryPlayerConfig["inventory"][craft].GetKeyByIndex(0);
								var level = (int)ConfigManager.InventoryPlayerConfig["inventory"][craft][key]["level"];

								var item = ConfigManager.upgradesConfig[craft];
								JsonData data = new JsonData();
								data = item[key];
								data["itemId"] = key;
								data["itemType"] = craft;
								var price = ConfigManager.GetUpgradeCostById(craft, data, level);
								if (data.ContainsKey("levelCount")) {
										var levelCount = (int)data["levelCount"];
										if (level >= levelCount) {
												continue;
										} else {
										var usingGold = (int)ConfigManager.InventoryPlayerConfig["gold"];
										if (usingGold >= price) {
												result = true;
										}
										}
								}
						

					

				}
				}
				return result;
		}

		/// <summary>
		/// A loss larger than the held gold is clamped to the balance, so gold stops at zero: with
		/// 30 gold, -50 becomes -30. The clamped delta is passed to UpdateGold; gains are added
		/// unchanged.
		/// </summary>
		public void SetBonusGold(int gold)
		{
				if (gold < 0 && Mathf.Abs(gold) > GameData.instance.playerData.gold) {
						gold = -GameData.instance.playerData.gold;
				}

				GameData.instance.playerData.gold += gold;
				uIIngame.UpdateGold(gold);
		}

		/// <summary>
		/// Adds gold of either sign to the backpack JSON and refreshes the bag UI.
		/// </summary>
		public void AddGoldToBackpack(int gold)
		{
				var currentGold = (int)ConfigManager.instance.backpackData["gold"];
				currentGold += gold;
				ConfigManager.instance.backpackData["gold"] = currentGold;
				uIIngame.charBag.UpdateData();
		}

		/// <summary>
		/// Walks slot indices up to backpackSlotCount. All existing slots come first, and the first
		/// one holding itemId with a quantity other than 10 gets +1. At the first index past the
		/// existing slots, a new slot with quantity 1 is appended. Each slot is read by its first
		/// key only. E.g. with 4 slots and [A:10, B:3], adding A skips both slots and appends A:1
		/// at index 2. The result is false when all slots are taken and none can stack.
		/// </summary>
		public bool AddMaterialToBackpack(string itemId)
		{
				bool addSuccess = false;
				var slots = ConfigManager.instance.backpackData["slots"];
				JsonData slotData = null;

				for (int i = 0; i < ConfigManager.instance.backpackSlotCount; i++) {
						if (i >= slots.Count) {
								slotData = new JsonData();
								slotData[itemId] = new JsonData();
								slotData[itemId]["quantity"] = 1;
								slots.Add(slotData);
								addSuccess = true;
								break;
						} else {
								slotData = ConfigManager.instance.backpackData["slots"][i];
								var prevItemId = slotData.GetKeyByIndex(0);
								if (itemId == prevItemId) {
										var itemQua = (int)slotData[itemId]["quantity"];
										if (itemQua == 10) {
												continue;
										}
										itemQua++;
										slotData[itemId]["quantity"] = itemQua;
										addSuccess = true;
										break;
								}
						}
				}
				if (addSuccess) {
						uIIngame.charBag.UpdateData();
				}

				return addSuccess;
		}

		/// <summary>
		/// Spending more than is held changes nothing and returns false. Instead the gold label
		/// turns red and fades from 1 to 0.2 over 2 s; the fade ignores timeScale, so it plays
		/// while the game is paused. When it finishes, the tween is destroyed and the colour
		/// restored. Gains and affordable costs are applied in full, unlike SetBonusGold's
		/// clamping.
		/// </summary>
		public bool SetUseGold(int gold)
		{
				if (gold < 0 && Mathf.Abs(gold) > GameData.instance.playerData.gold) {
						uIIngame.goldLabel.color = Color.red;
						TweenAlpha twAlpha = TweenAlpha.Begin(uIIngame.goldLabel.gameObject, 2, 1);
						twAlpha.from = 1;
						twAlpha.to = 0.2f;
						twAlpha.ignoreTimeScale = true;
						twAlpha.duration = 2;
						twAlpha.animationCurve = instance.questBoard.questActionTree.animCurve;
						EventDelegate.Add(twAlpha.onFinished, () => {
								Destroy(twAlpha);
								uIIngame.goldLabel.color = uIIngame.defaultColor;
						});
						return false;
				}

				GameData.instance.playerData.gold += gold;
				uIIngame.UpdateGold();
				return true;
		}

		/// <summary>
		/// Same rule and red-fade feedback as SetUseGold, applied to the backpack gold in
		/// ConfigManager and the bag's gold label.
		/// </summary>
		public bool SetUseGoldInBackpack(int gold)
		{
				var currentGold = (int)ConfigManager.instance.backpackData["gold"];
				UILabel goldText = uIIngame.charBag.goldText;
				if (gold < 0 && Mathf.Abs(gold) > currentGold) {
						goldText.color = Color.red;
						TweenAlpha twAlpha = TweenAlpha.Begin(goldText.gameObject, 2, 1);
						twAlpha.from = 1;
						twAlpha.to = 0.2f;
						twAlpha.ignoreTimeScale = true;
						twAlpha.duration = 2;
						twAlpha.animationCurve = instance.questBoard.questActionTree.animCurve;
						EventDelegate.Add(twAlpha.onFinished, () => {
								Destroy(twAlpha);
								goldText.color = uIIngame.defaultColor;
						});
						return false;
				}

				currentGold += gold;
				ConfigManager.instance.backpackData["gold"] = currentGold;
				uIIngame.charBag.UpdateData(true);
				return true;
		}

		/// <summary>
		/// Picks an item that can still be gained for a category: a not-yet-owned backpack or
		/// necklace, or an item with a crafting recipe whose blueprint is not yet unlocked. The
		/// choice is random among those with the lowest star count. Returns null when no collection
		/// or no candidate is found.
		/// </summary>
		public string GetDropableItemId(string itemTypeId)
		{
				JsonData dropCollection = null;
				for (int i = 0; i < ConfigManager.equipmentsConfig.Count; i++) {
						var itemType = ConfigManager.equipmentsConfig.GetKeyByIndex(i);
						// An exact category key uses that category's item list; otherwise, on
						// reaching the "weapon" category, a weapon subtype id found in
						// WeaponsConfigByType selects that subtype's collection. The first match
						// stops the search.
						if (itemType == itemTypeId) {
								dropCollection = ConfigManager.equipmentsConfig[i]["items"];
								break;
						}

						if (itemType == "weapon" && ConfigManager.WeaponsConfigByType.ContainsKey(itemTypeId)) {
								dropCollection = ConfigManager.WeaponsConfigByType[itemTypeId];
								break;
						}
				}
				if (dropCollection == null) {
						Debug.LogError("CANNOT GET DROP COLLECTION");
						return null;
				}

				int starCount = 0;
				List<JsonData> validItems = new List<JsonData>();
				foreach (string itemId in dropCollection.Keys) {
						var canAdd = true;

						var itemConfig = ConfigManager.GetEquipmentConfig(itemId, null, false);
						var type = (string)itemConfig["type"];

						if (type.In("backpack", "necklace")) {
								canAdd = false;
						}

						// Craftable types need a recipe in craftingConfig; the empty branch drops
						// items already present in CraftablesConfig, and items without a recipe
						// are never added.
						if (canAdd) {
								if (ConfigManager.craftingConfig.ContainsKey(type) && ConfigManager.craftingConfig[type].ContainsKey(itemId)) {
										var canCraftTypeItems = ConfigManager.instance.CraftablesConfig[type];
										if (canCraftTypeItems.ContainsKey(itemId)) {

										} else {
												validItems.Add(itemConfig);
										}
								}

						} else {
								// Backpacks and necklaces come here and are offered only while the
								// player doesn't own them.
								if (ConfigManager.InventoryPlayerConfig["inventory"][type].ContainsKey(itemId)) {
										continue;
								} else {
										validItems.Add(itemConfig);
								}
						}

				}
				// Sorting by stars ascending puts the lowest tier first; the loop below takes that
				// leading run of equal stars.
				validItems.Sort((a, b) => {
						int x = (int)a["stars"];
						int y = (int)b["stars"];
						return x.CompareTo(y);
				});

				if (validItems.Count == 0) {
						return null;
				}

				int fromIndex = -1;
				int toIndex = -1;

				int currentStar = -1;

				int currentIndex = 0;
				foreach (var item in validItems) {
						int star = (int)item["stars"];

						if (fromIndex == -1) {
								fromIndex = currentIndex;
								toIndex = fromIndex;
								currentStar = star;
						} else {
								if (star == currentStar) {
										toIndex = currentIndex;
								} else {
										break;
								}
						}

						currentIndex++;
				}

				if (fromIndex >= 0) {
						// Integer Random.Range excludes the upper bound, hence toIndex + 1; e.g.
						// stars [1,1,2,3] give indices 0..1 and a pick of 0 or 1.
						currentIndex = UnityEngine.Random.Range(fromIndex, toIndex + 1);
						return (string)validItems[currentIndex]["itemId"];
				} else {
						return null;
				}
		}

		/// <summary>
		/// Shows the unlock card and updates the blueprint side quest and achievements. Unlike
		/// CreateItemCard, it leaves inventory and craftables unchanged and sets readyToClose false
		/// after opening the card.
		/// </summary>
		public ScrollDrop CreateVisualItemCard(string itemId, Transform fromTrans, bool isBlueprint)
		{
				var itemConfig = ConfigManager.GetEquipmentConfig(itemId, null, false);
				var type = (string)itemConfig["type"];

				// Load Scroll drop
				var resPref = Resources.Load<GameObject>("Prefabs/Coffers/ScrollDrop");
				var scrollObj = Instantiate(resPref);
				var scrolldrop = scrollObj.GetComponent<ScrollDrop>();
				scrolldrop.transform.parent = fromTrans;
				scrolldrop.transform.localPosition = Vector3.zero;
				scrolldrop.itemId = itemId;
				scrolldrop.isBlueprint = isBlueprint;

				var nameItem = ConfigManager.GetDisplayItemName(itemId);
				scrolldrop.label.text = string.Format((string)ConfigManager.DescConfig["blueprint"][isBlueprint ? "UnlockBlueprint" : "UnlockItem"], nameItem);
				scrolldrop.open();
				scrolldrop.readyToClose = false;

				if (isBlueprint) {
						QuestManager.instance.UpdateSideQuests(itemId + "Blueprint", "blueprint", 1);

						// Achievements update only while listed under currentAchievements; the
						// half check compares collected blueprints against half of the total.
						if (ConfigManager.achievementsData["currentAchievements"].ContainsKey("CollectHalfBlueprints") &&
								ConfigManager.instance.GetTotalCollectedBlueprint() >= ConfigManager.instance.GetTotalBlueprint() / 2) {
								AchievementManager.instance.UpdateAchievement("CollectHalfBlueprints", 1);
						}

						if (ConfigManager.achievementsData["currentAchievements"].ContainsKey("CollectAllBlueprints") &&
								ConfigManager.instance.GetTotalCollectedBlueprint() == ConfigManager.instance.GetTotalBlueprint()) {
								AchievementManager.instance.UpdateAchievement("CollectAllBlueprints", 1);
						}
				}

				return scrolldrop;
		}

		/// <summary>
		/// Grants and shows an item. Backpacks and necklaces go straight into the inventory and
		/// show the UnlockItem text. Every other type is unlocked as a blueprint, which is saved
		/// and flagged as new.
		/// </summary>
		public ScrollDrop CreateItemCard(string itemId, Transform fromTrans)
		{
				// Drop quest sword only once


				if (QuestManager.instance.mainQuestConfig != null && QuestManager.instance.mainQuestConfig.ContainsKey("display")
						&& QuestManager.instance.mainQuestConfig["display"].ToString().Contains("ArmYourself_display")
						&& ConfigManager.InventoryPlayerConfig != null
						&& !ConfigManager.InventoryPlayerConfig["inventory"]["weapon"].ContainsKey("IronSword")
						&& PseudoRandom.instance.GetRandomChange("Drop_IronSword", 50)) {
						itemId = "IronSword";
				}
				bool isBlueprint = true;
				var itemConfig = ConfigManager.GetEquipmentConfig(itemId, null, false);
				var type = (string)itemConfig["type"];

				// Add item to backpack if it's craftless		
				if (type.In("backpack", "necklace")) {

						isBlueprint = false;
						ConfigManager.addToInventory(ConfigManager.InventoryPlayerConfig["inventory"], itemId, type);

						if (!ConfigManager.instance.newItems.Contains(itemId)) {
								ConfigManager.instance.newItems.Add(itemId);
						}

				} else {
						// Add craft to craftable config
						JsonData subCraftableConfig = ConfigManager.instance.CraftablesConfig[type];
						// Stores an empty object under the item id, which marks the blueprint as
						// unlocked; an existing entry is replaced by {}.
						subCraftableConfig[itemId] = JsonMapper.ToObject("{}");

						if (type == "offhand") {
								string offhandTypeStr = (string)itemConfig["offhandType"];
								// Enum.Parse throws when offhandType isn't an OffhandEnum name;
								// byte values 6 through 15 count toward the "Spell" collect
								// action.
								OffhandEnum offhandType = (OffhandEnum)Enum.Parse(typeof(OffhandEnum), offhandTypeStr);
								if ((byte)offhandType >= 6 && (byte)offhandType <= 15) {
										QuestManager.instance.UpdateActionCollectOffhandCard("Spell", 1);
								}
						}

						// Saves the craftables at once; newBlueprints holds each id once.
						ConfigManager.saveCraftables();
						if (!ConfigManager.instance.newBlueprints.Contains(itemId)) {
								ConfigManager.instance.newBlueprints.Add(itemId);
						}
				}


				// Load Scroll drop
				var resPref = Resources.Load<GameObject>("Prefabs/Coffers/ScrollDrop");
				var scrollObj = Instantiate(resPref);
				var scrolldrop = scrollObj.GetComponent<ScrollDrop>();
				scrolldrop.transform.parent = fromTrans;
				scrolldrop.transform.localPosition = Vector3.zero;
				scrolldrop.itemId = itemId;
				scrolldrop.isBlueprint = isBlueprint;

				var nameItem = ConfigManager.GetDisplayItemName(itemId);
				scrolldrop.label.text = string.Format((string)ConfigManager.DescConfig["blueprint"][isBlueprint ? "UnlockBlueprint" : "UnlockItem"], nameItem);
				scrolldrop.open();

				// Unlike the visual card, readyToClose is left as the prefab sets it.
				if (isBlueprint) {
						QuestManager.instance.UpdateSideQuests(itemId + "Blueprint", "blueprint", 1);

						if (ConfigManager.achievementsData["currentAchievements"].ContainsKey("CollectHalfBlueprints") &&
								ConfigManager.instance.GetTotalCollectedBlueprint() >= ConfigManager.instance.GetTotalBlueprint() / 2) {
								AchievementManager.instance.UpdateAchievement("CollectHalfBlueprints", 1);
						}

						if (ConfigManager.achievementsData["currentAchievements"].ContainsKey("CollectAllBlueprints") &&
								ConfigManager.instance.GetTotalCollectedBlueprint() == ConfigManager.instance.GetTotalBlueprint()) {
								AchievementManager.instance.UpdateAchievement("CollectAllBlueprints", 1);
						}
				}

				return scrolldrop;
		}

		/// <summary>
		/// Chooses between a health drop, a mana drop or coins. The health and mana percentages
		/// each select a drop-rate band from brokenItemsConfig. A 0-100 roll against the cumulative
		/// thresholds picks the branch; e.g. HP rate 20 and MP rate 10 build {20, 30, 100}.
		/// </summary>
		public void CreateRandomItem(Vector3 pos)
		{
				int index = -1;

				//drop item base on hp %
				LifeUnit charLifeUnit = Character.instance.GetComponent<LifeUnit>();
				index = ExtensionMethods.GetIndexInRangeJson(100f * charLifeUnit.health / charLifeUnit.healthMax, ConfigManager.brokenItemsConfig["hp"]["dropRange"]);
				var dropRateHP = ConfigManager.brokenItemsConfig["hp"]["dropRate"][index].ToFloat();

				//drop item base on mp %
				index = ExtensionMethods.GetIndexInRangeJson(100f * charLifeUnit.mana / charLifeUnit.manaMax, ConfigManager.brokenItemsConfig["mp"]["dropRange"]);
				var dropRateMP = ConfigManager.brokenItemsConfig["mp"]["dropRate"][index].ToFloat();

				var dropRateNothing = 100 - (dropRateHP + dropRateMP);
				var dropTypeIndex = ExtensionMethods.GetIndexInRangeArray(UnityEngine.Random.value * 100, new float[3] { dropRateHP, dropRateMP + dropRateHP, 100 });
				float productCount = 0;
				int productIndex = -1;
				switch (dropTypeIndex) {
						case 0: 
								{
										// Walks the variation rates, subtracting each until the
										// roll falls under one; with rates [50,30,20], a roll of
										// 65 becomes 15 after the first and stops at index 1,
										// which spawns ItemEnum 6.
										var randValue = UnityEngine.Random.value * 100;
										for (productIndex = 0; productIndex < ConfigManager.brokenItemsConfig["hp"]["variationsRate"].Count; productIndex++) {
												if (randValue < ConfigManager.brokenItemsConfig["hp"]["variationsRate"][productIndex].ToFloat()) {
														break;
												} else {
														randValue -= ConfigManager.brokenItemsConfig["hp"]["variationsRate"][productIndex].ToFloat();
												}
										}
										productCount = ConfigManager.brokenItemsConfig["hp"]["variations"][productIndex].ToFloat();
										//drop item
										CreateItem(pos, (ItemEnum)(5 + productIndex));


										break;
								}
						case 1: 
								{
										var randValue = UnityEngine.Random.value * 100;
										for (productIndex = 0; productIndex < ConfigManager.brokenItemsConfig["mp"]["variationsRate"].Count; productIndex++) {
												if (randValue < ConfigManager.brokenItemsConfig["mp"]["variationsRate"][productIndex].ToFloat()) {
														break;
												} else {
														randValue -= ConfigManager.brokenItemsConfig["mp"]["variationsRate"][productIndex].ToFloat();
												}
										}
										productCount = ConfigManager.brokenItemsConfig["mp"]["variations"][productIndex].ToFloat();
										// Mana variations map to ItemEnum values starting at 2,
										// health ones to values starting at 5.
										CreateItem(pos, (ItemEnum)(2 + productIndex));

										break;
								}
						case 2:
								{
										// Boss rooms get no coin drop.
										if (Room.instance.isBossRoom) {
												return;
										}

										var coinPercent = ConfigManager.brokenItemsConfig["coin"]["objectRate"];
										var percent = UnityEngine.Random.Range(coinPercent[0].ToFloat(), coinPercent[1].ToFloat());

										// Count = (room level + 1) x a random percent between the
										// two objectRate bounds, with 0 raised to 1 and then
										// rounded up; level 2 and 1.4 give 4.2, so 5 coins before
										// the gold bonus.
										productCount = (room.GetComponent<Room>().roomData.level + 1) * percent;
										if (productCount == 0) {
												productCount = 1;
										}
										var numCoins = Mathf.CeilToInt(productCount);
										dropCoin(pos, numCoins);

										break;
								}
				}
		}


		/// <summary>
		/// Adds the equipment goldBonusPercent before spawning: 5 coins with 30% add
		/// Mathf.RoundToInt(1.5) = 2, so 7 coins.
		/// </summary>
		public void dropCoin(Vector3 pos, int coinCount = 1, float dropDur = 0, bool isLeastCount = true)
		{
				coinCount += Mathf.RoundToInt(coinCount * (Character.instance.characterEquiment.totalEquipmentStats["goldBonusPercent"].ToFloat() / 100));
				StartCoroutine(InitCoins(pos, coinCount, dropDur));
		}

		public void KillAllEnemies()
		{
				var eis = Room.instance.enemiesGroup.GetComponentsInChildren<EnemyInstance>();
				foreach (var ei in eis) {
						ei.SetDie();
				}
		}

		/// <summary>
		/// Coroutine that spawns coins one at a time with a random horizontal offset of up to 1
		/// unit.
		/// </summary>
		IEnumerator InitCoins(Vector3 pos, int coinCount = 1, float dropDur = 0, bool isLeastCount = true)
		{
				var crRoom = Room.instance.roomData;
				// Greedy split by coinPrefabNames, one coin every 0.05 s of scaled time. If the
				// current room has changed since the drop began, the remaining coins are skipped,
				// though their waits still pass.
				if (isLeastCount) {
						var remainingCoins = coinCount;
						foreach (var coinPair in coinPrefabNames) {
								if (remainingCoins >= coinPair.Key) {
										int currentCoins = Mathf.FloorToInt((float)remainingCoins / (float)coinPair.Key);
										remainingCoins -= currentCoins * coinPair.Key;

										var coinPref = Resources.Load<GameObject>(coinPair.Value);
										for (var i = 0; i < currentCoins; i++) {
												yield return new WaitForSeconds(0.05f);
												if (crRoom != Room.instance.roomData) {
														continue;
												}
												CreateItem(pos + Vector3.right * UnityEngine.Random.Range(-1f, 1f), coinPref);
										}
								}
						}
				} else {
						// Spawns coinCount ItemEnum 1 items spaced dropDur / coinCount apart; a
						// count of 0 runs no iteration, so that division is never evaluated.
						for (var i = 0; i < coinCount; i++) {
								CreateItem(pos + Vector3.right * UnityEngine.Random.Range(-1f, 1f), (ItemEnum)1);
								yield return new WaitForSeconds(dropDur / coinCount);
						}
				}
		}

		/// <summary>
		/// Parents the item to the current room's coins group and copies the prefab name to drop
		/// the "(Clone)" suffix.
		/// </summary>
		public GameObject CreateItem(Vector3 pos, GameObject itemPref)
		{
				GameObject itemObject = Instantiate(itemPref) as GameObject;
				itemObject.name = itemPref.name;
				itemObject.transform.parent = Room.instance.coinsGroup;
				itemObject.transform.position = pos;
				return itemObject;
		}

		/// <summary>
		/// Returns null for names not registered from itemPrefs.
		/// </summary>
		public GameObject CreateItem(Vector3 pos, string prefabName)
		{
				if (!itemPrefabsDic.ContainsKey(prefabName)) {
						return null;
				}
				var itemPref = itemPrefabsDic[prefabName];
				return CreateItem(pos, itemPref);
		}

		/// <summary>
		/// Reads itemPrefs[enum value - 1], so values below 1 or beyond the array throw.
		/// </summary>
		public GameObject CreateItem(Vector3 pos, ItemEnum item)
		{
				var itemPref = itemPrefs[(byte)item - 1];
				return CreateItem(pos, itemPref);

		}

		/// <summary>
		/// Only ids under equipmentsConfig misc items drop; the generic material prefab gets that
		/// item's sprite and id.
		/// </summary>
		public GameObject DropMaterial(Vector3 pos, string itemId)
		{
				if (!ConfigManager.equipmentsConfig["misc"]["items"].ContainsKey(itemId)) {
						return null;
				}
				var matObj = CreateItem(pos, Prefabs.instance.itemDrop_Material);

				var sp = matObj.GetComponent<SpriteRenderer>();
				sp.sprite = ConfigManager.AtlasMaterialSprites[itemId];

				var itemDrop = matObj.GetComponent<ItemDrop>();
				itemDrop.itemId = itemId;
				return matObj;
		}

		/// <summary>
		/// Converts a coin value into material drops, allowing 2 to 4 distinct item types
		/// (Random.Range's int upper bound 5 is excluded).
		/// </summary>
		public void DropMaterials(Vector3 pos, int remainingCoins, JsonData groupData)
		{
				List<string> itemIds = new List<string>();
				StartCoroutine(_DropMaterials(pos, remainingCoins, groupData, itemIds, UnityEngine.Random.Range(2, 5)));

		}

		/// <summary>
		/// Recursive coroutine: each step drops one affordable material, subtracts its price, waits
		/// 0.05 s and starts itself again while value remains. Once maxTypeCount distinct ids have
		/// dropped, only those ids stay eligible. When nothing fits, the remainder is dropped as
		/// coins. E.g. 25 coins with only A at 10 affordable: A, A, then 5 coins.
		/// </summary>
		protected IEnumerator _DropMaterials(Vector3 pos, int remainingCoins, JsonData groupData, List<string> itemIds, int maxTypeCount)
		{
				var validMats = JsonMapper.ToObject("{}");
				for (int i = 0; i < groupData.Count; i++) {
						var itemId = groupData.GetKeyByIndex(i);
						if (!ConfigManager.equipmentsConfig["misc"]["items"].ContainsKey(itemId)) {
								Debug.Log(itemId);
						}
						var currentPrice = ConfigManager.equipmentsConfig["misc"]["items"][itemId]["price"].ToFloat();
						if (itemIds.Count == maxTypeCount && !itemIds.Contains(itemId)) {
								continue;
						}

						if (currentPrice <= remainingCoins) {
								validMats[groupData.GetKeyByIndex(i)] = currentPrice;
						}
				}

				if (validMats.Count == 0) {
						GameManager.instance.dropCoin(pos + Vector3.up, remainingCoins, 1, true);
						yield break;
				}

				// validMats maps each affordable id to its price; the id is drawn from it by
				// ConfigManager.GetRandomItemInGroup.
				var dropItemId = ConfigManager.GetRandomItemInGroup(validMats);
				GameManager.instance.DropMaterial(pos + Vector3.up, dropItemId);
				remainingCoins -= validMats[dropItemId].ToInt();
				if (!itemIds.Contains(dropItemId)) {
						itemIds.Add(dropItemId);
				}
				yield return new WaitForSeconds(0.05f);
				if (remainingCoins > 0) {
						StartCoroutine(_DropMaterials(pos, remainingCoins, groupData, itemIds, maxTypeCount));
				}
		}

		/// <summary>
		/// The text starts at the converted screen point offset by healthBarGroup's position, rises
		/// 100 units and is destroyed after 1 s.
		/// </summary>
		public void CreateGoldUp(int gold, Vector3 position)
		{
				GameObject goldUpObj = Instantiate(goldUpPref) as GameObject;
				goldUpObj.transform.parent = roomGUI;
				goldUpObj.transform.localScale = Vector3.one;
				goldUpObj.GetComponentInChildren<UILabel>().text = "" + gold;

				position = WorldPosToNGUIPos(position);
				goldUpObj.GetComponent<TweenPosition>().from = position - healthBarGroup.transform.position;
				goldUpObj.GetComponent<TweenPosition>().to = position - healthBarGroup.transform.position + Vector3.up * 100;

				Destroy(goldUpObj, 1);
		}

		/// <summary>
		/// Shows the floored damage, e.g. 37.8 as "37", at double font size whenever critD is not
		/// exactly 1. It rises 50 units relative to roomGUI and is destroyed after 1.1 s.
		/// </summary>
		public void CreateDamageUp(float damage, float critD, Vector3 position, Color damageColor)
		{
				GameObject damageUpObj = Instantiate(damageUpPref) as GameObject;
				UILabel uiLabel = damageUpObj.GetComponentInChildren<UILabel>();
				damageUpObj.transform.parent = roomGUI;
				uiLabel.text = "" + Mathf.Floor(damage);
				damageUpObj.transform.localScale = Vector3.one;

				uiLabel.fontSize *= (critD == 1f ? 1 : 2);
				uiLabel.color = damageColor;

				position = WorldPosToNGUIPos(position + Vector3.up);
				var posTween = damageUpObj.GetComponent<TweenPosition>();
				posTween.from = position - roomGUI.transform.localPosition;
				posTween.to = position + Vector3.up * 50f - roomGUI.transform.localPosition;

				Destroy(damageUpObj, 1.1f);
		}


		/// <summary>
		/// Last time a backpack-full warning was shown for each item id.
		/// </summary>
		public Dictionary<string, float> backpackFullWarningTimes = new Dictionary<string, float>();

		/// <summary>
		/// Two throttles apply. No warning shows while the global backpackFullWarningDelay is
		/// positive; showing one sets it to 0.5 s. Each item also waits more than 3 s between
		/// warnings: shown at t=10, a call at 12 is dropped and one at 13.5 shows and updates the
		/// stamp. A call blocked by the global delay leaves the item's stamp unchanged.
		/// </summary>
		public void CreateBackpackFullyTextUp(string itemId, string str, Vector3 position, Color textColor)
		{
				if (backpackFullWarningDelay > 0) {
						return;
				}

				if (backpackFullWarningTimes.ContainsKey(itemId)) {
						var delay = Time.time - backpackFullWarningTimes[itemId];
						if (delay <= 3f) {
								return;
						} else {
								backpackFullWarningTimes[itemId] = Time.time;
						}
				} else {
						backpackFullWarningTimes.Add(itemId, Time.time);
				}

				GameObject textUpObj = Instantiate(backpackFullyTextPref) as GameObject;
				UILabel uiLabel = textUpObj.GetComponentInChildren<UILabel>();
				textUpObj.transform.parent = roomGUI;
				textUpObj.transform.localScale = Vector3.one;
				uiLabel.text = str;

				position = WorldPosToNGUIPos(position + Vector3.up);
				var posTween = textUpObj.GetComponent<TweenPosition>();
				posTween.from = position - roomGUI.transform.localPosition;
				posTween.to = position + Vector3.up * 50f - roomGUI.transform.localPosition;

				Destroy(textUpObj, 1.1f);
				backpackFullWarningDelay = 0.5f;
		}

		/// <summary>
		/// Like CreateDamageUp without crit scaling; deltaPos shifts the world point before
		/// conversion.
		/// </summary>
		public void CreateTextUp(string text, Vector3 position, Color textColor, Vector3 deltaPos)
		{
				GameObject textUpObj = Instantiate(damageUpPref) as GameObject;
				UILabel uiLabel = textUpObj.GetComponentInChildren<UILabel>();
				textUpObj.transform.parent = roomGUI;
				textUpObj.transform.localScale = Vector3.one;
				uiLabel.text = text;
				uiLabel.color = textColor;
				position = WorldPosToNGUIPos(position + Vector3.up + deltaPos);
				var posTween = textUpObj.GetComponent<TweenPosition>();
				posTween.from = position - roomGUI.transform.localPosition;
				posTween.to = position + Vector3.up * 50f - roomGUI.transform.localPosition;

				Destroy(textUpObj, 1.1f);

		}

		public void CreateTextUp(string text, Vector3 position, Color textColor)
		{
				CreateTextUp(text, position, textColor, Vector3.zero);
		}

		/// <summary>
		/// On quit, stops vibration and writes the player data.
		/// </summary>
		private void OnApplicationQuit()
		{
				SoundManager.instance.SetVibrate(false);
				ConfigManager.savePlayerInventory();
				ConfigManager.applyDataChange();
		}

		/// <summary>
		/// Toggles the full map only when the small minimap is visible, no screen, menu or popup is
		/// open, input isn't locked, the minimap isn't blocked and the quest manager is enabled.
		/// Returns true only when it toggled.
		/// </summary>
		public bool ShowMap()
		{
				if (minimapContainer.activeSelf && GUIManager.instance != null
						&& GUIManager.instance.currentScreen == null && !GUIManager.instance.listMenu.gameObject.activeSelf && !FormPopUp.instance.gameObject.activeSelf) {
						if (CharController.lockController || GUIManager.instance.isMinimapBlocked) {
								return false;
						}

						if (!questManager.enabled) {
								return false;
						}

						showingFillMiniMap = !showingFillMiniMap;

						UpdateShowingFullMiniMap();
						return true;
				}
				return false;
		}

		/// <summary>
		/// Refused while the full map is shown or in a room whose name contains "Base". Opening
		/// needs unlocked input and an unblocked minimap, but closing skips those checks so the bag
		/// can always be shut. An open bag pauses time and blocks the main menu and minimap.
		/// </summary>
		public bool ShowBackpack()
		{
				if (showingFillMiniMap || (Room.instance != null && Room.instance.roomData != null && Room.instance.roomData.name.Contains("Base"))) {
						return false;
				}
				var nextStatus = !uIIngame.charBag.slotsGroup.activeSelf;

				if (minimapContainer.activeSelf && GUIManager.instance != null
						&& GUIManager.instance.currentScreen == null && !GUIManager.instance.listMenu.gameObject.activeSelf && !FormPopUp.instance.gameObject.activeSelf) {

						if (nextStatus) {
								if (CharController.lockController || GUIManager.instance.isMinimapBlocked) {
										return false;
								}
						}

						Time.timeScale = nextStatus ? 0 : 1;
						uIIngame.charBag.ShowSlots(nextStatus);
						if (nextStatus) {
								SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/bag_open", false, true);
						} else {
								SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/bag_close", false, true);
						}
						if (nextStatus) {
								CameraController.instance.PlayDimEffect(false);
								GUIManager.instance.isMainMenuBlocked = true;
								GUIManager.instance.isMinimapBlocked = true;
								// First open adds the "Backpack" marker and starts tutorial steps
								// b1 and b2; the next close finishes them and adds "BackpackView".
								// Both branches require "BackpackView" absent, so the sequence
								// runs once.
								if (!ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString("BackpackView")
								   && TutorialManager.instance.listTut.ContainsKey("backPack")
								   && TutorialManager.instance.listTut["backPack"] != null) {
										ConfigManager.InventoryPlayerConfig["guidedObjects"].Add("Backpack");
										TutorialManager.instance.FinishStep("backPack");
										TutorialManager.instance.InitTutorial("b1");
										TutorialManager.instance.InitTutorial("b2");
								}
						} else {
								if (!ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString("BackpackView")
								   && ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString("Backpack")) {
										TutorialManager.instance.FinishStep("b1");
										TutorialManager.instance.FinishStep("b2");
										ConfigManager.InventoryPlayerConfig["guidedObjects"].Add("BackpackView");
								}
								CameraController.instance.PlayDimEffect(true);
								GUIManager.instance.isMainMenuBlocked = false;
								GUIManager.instance.isMinimapBlocked = false;
						}
						CharController.instance.ClearInput();
						return true;
				}
				return false;
		}

		/// <summary>
		/// Starting at 2 s suppresses backpack-full warnings for the first two seconds of play.
		/// </summary>
		public float backpackFullWarningDelay = 2f;
		/// <summary>
		/// Time.deltaTime is 0 while timeScale is 0, so the countdown stops while the bag or full
		/// map is open.
		/// </summary>
		void Update()
		{
				if (backpackFullWarningDelay > 0) {
						backpackFullWarningDelay -= Time.deltaTime;
				}
		}

		/// <summary>
		/// Applies showingFillMiniMap to time, bag visibility, the minimap's parent, clip region,
		/// depth and the position icon's tweens. keyGroup moves up 170 when the full map opens and
		/// down 170 when it closes, so calls must alternate states or the offset accumulates.
		/// </summary>
		public void UpdateShowingFullMiniMap()
		{
				Time.timeScale = showingFillMiniMap ? 0 : 1;
				if (Room.instance != null && Room.instance.roomData != null && Room.instance.roomData.name.Contains("Base")) {
						uIIngame.charBag.gameObject.SetActive(false);
				} else {
						uIIngame.charBag.gameObject.SetActive(!showingFillMiniMap);
				}
				fullMiniMapGroup.gameObject.SetActive(showingFillMiniMap);
				GUIManager.instance.miniMapDragHit.gameObject.SetActive(showingFillMiniMap);

				smallMiniMapGroup.gameObject.SetActive(!showingFillMiniMap);
				miniMap.transform.parent = showingFillMiniMap ? fullMiniMapGroup : smallMiniMapGroup;
				// Both branches give Vector3.zero.
				miniMap.transform.localPosition = showingFillMiniMap ? Vector3.down * 0 : Vector3.zero;
				miniMap.transform.FindChild("BlackSprite").gameObject.SetActive(!showingFillMiniMap);

				var sclipPanel = miniMap.GetComponent<UIPanel>();
				Vector4 baseClipRegion = sclipPanel.baseClipRegion;
				if (showingFillMiniMap) {
						TutorialManager.instance.FinishStep("1a", "1b");
						baseClipRegion = new Vector4(-3, 0, 1024, 768);

						sclipPanel.depth = 1;

						CameraController.instance.PlayDimEffect(false);

						keyGroup.localPosition += Vector3.up * 170;
						if (MiniMap.debugMap) {
								miniMap.UpdateDebug(true);
						}

						miniMap.positionIcon.GetComponent<TweenAlpha>().enabled = true;
						miniMap.positionIcon.GetComponent<TweenScale>().enabled = true;
				} else {
						baseClipRegion = new Vector4(-3, 7, 245, 159);
						sclipPanel.depth = 0;
						CameraController.instance.PlayDimEffect(true);
						keyGroup.localPosition -= Vector3.up * 170;
						if (MiniMap.debugMap) {
								miniMap.UpdateDebug(false);
						}
						miniMap.positionIcon.GetComponent<TweenAlpha>().enabled = false;
						miniMap.positionIcon.GetComponent<TweenScale>().enabled = false;

						miniMap.positionIcon.alpha = 1;
						miniMap.positionIcon.MakePixelPerfect();
				}
				sclipPanel.baseClipRegion = baseClipRegion;

				// The full map draws unclipped; the small map clips to the region set above.
				miniMap.GetComponent<UIPanel>().clipping = showingFillMiniMap ? UIDrawCall.Clipping.None : UIDrawCall.Clipping.AlphaClip;

				// Removing any SpringPosition and zeroing Draggable drops the drag offset from the
				// previous view.
				var spring = miniMap.GetComponentInChildren<SpringPosition>();
				if (spring != null) {
						Destroy(spring);
				}
				miniMap.transform.FindChild("Draggable").localPosition = Vector3.zero;


				CharController.instance.ClearInput();

				if (showingFillMiniMap) {
						questBoard.ShowQuestBoard();
				}

		}

		/*
		  * World Position to NGUI Position
		  */
		public static Vector3 WorldPosToNGUIPos(Vector3 pos)
		{
				// Converts to NGUI units by scaling both axes by manualHeight / Screen.height. On
				// a 1920x1080 screen with manualHeight 720, the point (960,540) becomes (640,360).
				// With PixelPerfect scaling the factor is 1. The origin is the screen's
				// bottom-left, so callers subtract their parent's offset.
				Vector2 screenPos = Camera.main.WorldToScreenPoint(pos);
				var manualHeight = instance.uiRoot.manualHeight;
				if (instance.uiRoot.scalingStyle == UIRoot.Scaling.PixelPerfect) {
						manualHeight = Screen.height;
				}
				float uiPosY = screenPos.y / Screen.height * manualHeight;
				float uiPosX = screenPos.x / Screen.height * manualHeight;
				return new Vector3(uiPosX, uiPosY, 0);
		}

		public Vector3 GetBagPosition()
		{
				// Takes the bag's screen point from the camera at index 3 of Camera.allCameras and
				// maps it back into world space through the main camera.
				var bagPos = Camera.allCameras[3].WorldToScreenPoint(uIIngame.charBag.transform.position);
				return Camera.main.ScreenToWorldPoint(bagPos);
		}

		/// <summary>
		/// Loads each path once and serves later calls from objectsFromResources.
		/// </summary>
		public GameObject GetObjetFromResources(string path)
		{
				if (objectsFromResources.ContainsKey(path)) {
				} else {
						var res = Resources.Load(path) as GameObject;
						objectsFromResources[path] = res;
				}

				return objectsFromResources[path];
		}

		public GameObject GetSlashObject(string name)
		{
				return GetObjetFromResources("Prefabs/Slash/" + name);
		}

		/// <summary>
		/// powerStatus is true only when every registered power is on. Each light then reapplies
		/// its own status.
		/// </summary>
		public void UpdatePowersStatus()
		{
				powerStatus = true;
				foreach (PowerObject pow in powers) {
						powerStatus = powerStatus && pow.status;
				}
				foreach (LightObject li in lights) {
						li.SetStatus(li.status);
				}
		}

		/// <summary>
		/// Registration lists accept duplicates; RemoveLight removes the first matching entry only.
		/// </summary>
		public void AddPower(PowerObject power)
		{
				powers.Add(power);
		}

		public void AddSwitch(SwitchController sw)
		{
				switchs.Add(sw);
		}

		public void AddLight(LightObject li)
		{
				lights.Add(li);
		}

		public void RemoveLight(LightObject li)
		{
				lights.Remove(li);
		}

		/// <summary>
		/// Counts registered lights whose status is false.
		/// </summary>
		public int GetNumberOfLightsOff()
		{
				int count = 0;
				for (int i = 0; i < instance.lights.Count; i++) {
						if (!(instance.lights[i].status)) {
								count++;
						}
				}
				return count;
		}

		/// <summary>
		/// Creates Buck once and reuses it. By default it is placed 20 units to the side of the
		/// character and 10 up: +20 when the character's x exceeds 5 x blockSize, otherwise -20.
		/// With near, the offset is (1, 2). Resetting done on each call makes the returned Buck
		/// reusable.
		/// </summary>
		public Buck ShowTheBuck(bool near)
		{
				if (buckObject == null) {
						var buckPref = Resources.Load("Prefabs/NPCs/Buck") as GameObject;
						buckObject = Instantiate(buckPref) as GameObject;
				}
				buckObject.transform.position = Character.instance.transform.position;
				float side = ((Character.instance.transform.position.x - (10 * Map.blockSize) / 2.0f) > 0) ? 1 : -1;
				side = side * 20;
				var y = 10f;
				if (near) {
						side = 1;
						y = 2f;
				} else {

				}

				buckObject.transform.position += new Vector3(side, y, 0);
				var buck = buckObject.GetComponent<Buck>();
				buck.done = false;
				return buck;
		}

		public Buck ShowTheBuck()
		{
				return ShowTheBuck(false);
		}

		/// <summary>
		/// Reuses a child with this name under parent or creates one from Resources, pointing its
		/// NPCBase target at the npc field. The NPC is then moved, shown and its old missing board
		/// destroyed. In the Base room, the NPC recorded as LostNPC is hidden and a MissingBoard
		/// takes its place.
		/// </summary>
		public GameObject ShowNPC(string name, Vector3 position, Transform parent)
		{
				GameObject npc;
				if (parent.transform.FindChild(name) == null) {
						GameObject npcPref = Resources.Load("Prefabs/NPCs/" + name) as GameObject;
						npc = Instantiate(npcPref) as GameObject;
						npc.name = name;
						npc.transform.parent = parent;
						npc.GetComponent<NPCBase>().target = this.npc;
				} else {
						npc = parent.transform.FindChild(name).gameObject;
				}

				NPCBase npcBase = npc.GetComponent<NPCBase>();
				npc.transform.position = position;
				npc.SetActive(true);
				if (npcBase.missingBoard != null) {
						Destroy(npcBase.missingBoard);
						npcBase.missingBoard = null;

				}
				if (Room.instance.name == "Base" && ConfigManager.InventoryPlayerConfig["construction"]["LostNPC"].ToString() == name) {
						npc.SetActive(false);
						var missingBoard = Resources.Load("Prefabs/NPCs/MissingBoard") as GameObject;
						var missingBoardObj = GameObject.Instantiate(missingBoard);
						missingBoardObj.name = name + "_Missing";
						missingBoardObj.transform.parent = parent;
						missingBoardObj.transform.position = position;
						var button = missingBoardObj.GetComponent<InteractiveObject>();
						button.displayName = (string)ConfigManager.DescConfig["raid"]["missingNPCLabel"];
						// The board calls back by method name, so functionName must match
						// OnInteractMissingBoard.
						button.target = this.gameObject;
						button.functionName = ("OnInteractMissingBoard");
						npcBase.missingBoard = missingBoardObj;
				} else {

				}
				return npc;
		}

		/// <summary>
		/// Shows the lost NPC's name and description for 2 s, anchored at Buck's center, so
		/// buckObject must already exist from ShowTheBuck.
		/// </summary>
		public void OnInteractMissingBoard()
		{
				var missingNPCName = ConfigManager.InventoryPlayerConfig["construction"]["LostNPC"].ToString();
				var desc = (string)ConfigManager.DescConfig["raid"]["interactMissingNPC"];
				CutSceneScreen.instance.ShowTutorial(ConfigManager.GetGUIString(missingNPCName) + " " + desc, buckObject.GetComponent<Buck>().center.transform, 2);
		}

		public GameObject ShowNPC(string name, Vector3 position)
		{
				return ShowNPC(name, position, npcGroup);
		}

		/// <summary>
		/// Activates the named child of the npc object, but hides it again when it is the LostNPC.
		/// Returns null when no such child exists.
		/// </summary>
		public GameObject ShowNPC(string name)
		{
				var npc = this.npc.transform.FindChild(name);
				if (npc != null) {
						npc.gameObject.SetActive(true);
						if (ConfigManager.InventoryPlayerConfig["construction"]["LostNPC"].ToString() == name) {
								npc.gameObject.SetActive(false);
								Debug.Log("Hide Lost NPC (1) " + name);

						}
				}
				return npc != null ? npc.gameObject : null;
		}

		public void HideNPC(string name)
		{
				var npc = this.npc.transform.FindChild(name);
				if (npc != null) {
						npc.gameObject.SetActive(false);
				}
		}

		/// <summary>
		/// Runs the action after delay seconds of scaled time, so it stalls while Time.timeScale is
		/// 0.
		/// </summary>
		public void StartDelay(float delay, System.Action action)
		{
				StartCoroutine(StartDelayIE(delay, action));
		}

		/// <summary>
		/// Counts Time.realtimeSinceStartup, so the delay keeps running while the game is paused.
		/// </summary>
		public void StartDelayRealtime(float delay, System.Action action)
		{
				StartCoroutine(StartDelayIERealtime(delay, action));
		}

		public void StartDelayRealtime(float delay, System.Action<string> action, string param)
		{
				StartCoroutine(StartDelayIERealtime(delay, action, param));
		}

		/// <summary>
		/// Polls real time once per frame, so it ends on the first frame after time seconds even
		/// when timeScale is 0.
		/// </summary>
		public static IEnumerator WaitForRealSeconds(float time)
		{
				float start = Time.realtimeSinceStartup;
				while (Time.realtimeSinceStartup < start + time) {
						yield return null;
				}
		}

		/// <summary>
		/// Returns null when the npc object has no child with that name.
		/// </summary>
		public Transform GetNPC(string name)
		{
				return npc.transform.FindChild(name);
		}

		/// <summary>
		/// A null action is allowed; the wait still passes.
		/// </summary>
		IEnumerator StartDelayIE(float delay, System.Action action)
		{
				yield return new WaitForSeconds(delay);
				if (action != null) {
						action();
				}
		}

		IEnumerator StartDelayIERealtime(float delay, System.Action action)
		{
				float start = Time.realtimeSinceStartup;
				while (Time.realtimeSinceStartup < start + delay) {
						yield return null;
				}

				if (action != null) {
						action();
				}
		}

		IEnumerator StartDelayIERealtime(float delay, System.Action<string> action, string param)
		{
				float start = Time.realtimeSinceStartup;
				while (Time.realtimeSinceStartup < start + delay) {
						yield return null;
				}

				if (action != null) {
						action.Invoke(param);
				}
		}
}
