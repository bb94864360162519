/*
 * Builds and fills one game room when its GameObject starts. The branch depends on the room: the
 * base room, an editor room, a static boss room loaded from a prefab, or a generated room. For
 * generated rooms it hands size and containers to the RoomGen on the same object and subscribes
 * population steps to RoomGen.OnGenerateComplete. These run in subscription order: NPCs, enemies,
 * activities, items and key, lights, boss portal, decorations. Steps share spawn-point pools
 * (roomGen.chessPositions, roomData.breakableItemPositions, roomData.enemyPositions) and consume
 * picks from them, so earlier steps choose first. Rooms whose roomData is marked inited are
 * rebuilt from saved JSON rather than rolled again.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The prefab and Transform fields are assigned in the scene or prefab. Spawn methods parent new
/// objects under the matching group Transform. InitBoundColliders and createHole expect bounds to
/// have children named Left, Bottom, Right and Top.
/// </summary>
public class Room : MonoBehaviour {
    private const float FLOOR_X = 0;

    public Transform backgroundLayer;
    public Transform foregroundLayer;
    /// <summary>
    /// Set in Start to the room that started last. Several methods read instance.roomData, which
    /// equals roomData whenever this room is that latest one.
    /// </summary>
    public static Room instance;
    public GameObject cofferPref;
    public GameObject itemPref;
    public GameObject portalPref;
    public GameObject bossRoomPortalPref;
    public GameObject portalOpenGUIPref;
    public GameObject circleLightPref;
    public GameObject lampLightPref;

    public GameObject switchPref;

    public List<SwitchController> switchControllers;

    /// <summary>
    /// Activity names that both activity loops in InitActivities pass over without spawning. They
    /// are matched through GameManager.CheckContainString against entries of
    /// Map.instance.activitiesList.
    /// </summary>
    public string[] inputActivities = new string[]{ "TheCabinet","MonstrousDrawer","PossessedChest","FreePrisoner","LockedContainer","PowerStabilizer","ScarvagePoint","DarkRift","RatHole","WallRift","FalseCircuits"};

    /// <summary>
    /// Prefab names under Prefabs/BrokenItems. SpawnItem(Vector3) picks from them uniformly when a
    /// fresh room places breakable items.
    /// </summary>
    public static string[] items = new string[] { "Block01", "Block02", "Block03", "Bottle01", "Bottle02", "Bottle03", "Box01", "Box02", "Box03", "Can01", "Can02", "Can03", "Cup01", "Cup02", "Cup03", "Milk01", "Milk02", "Milk03", "Pill01", "Pill02", "Pill03" };

    public static string[] coffers = new string[] { "CofferPaper", "CofferPlastic", "CofferWooden", "CofferIron", "CofferSteel", "CofferSilver", "CofferGolden" };

    public Transform enemiesGroup;
    public Transform itemsGroup;
    public Transform coinsGroup;

    public Transform npcsGroup;
    public Transform bgsGroup;

    public Transform lightsGroup;
    public Transform switchsGroup;
    public Transform activitiesGroup;

    public GameObject cofferObject;

    public GameObject mainLightPref;

    public RoomData roomData;

    /// <summary>
    /// Room config id passed to ConfigManager.GetRoomConfig in InitRoom.
    /// </summary>
    public int type;

    /// <summary>
    /// Static and only ever set to false, so once the first base-room load has preloaded enemies,
    /// every later base room in the same run skips that loop.
    /// </summary>
    static bool firstTimeInitBase = true;

    public int currentEnemyCount
    {
        get { return _currentEnemyCount; }
        set { _currentEnemyCount = value; }
    }
    /// <summary>
    /// Incremented by every successful SpawnEnemy call, including the inactive preload copies made
    /// in InitBaseRoom. Decremented when UpdateSpawnPosition destroys an enemy. CheckSpawnKey reads
    /// it to decide whether enemies can carry the key.
    /// </summary>
    private int _currentEnemyCount;
    /// <summary>
    /// 1 while the room holds an unopened coffer, 0 otherwise. InitItems sets it before
    /// CheckSpawnKey reads it.
    /// </summary>
    private int chessCount;
    /// <summary>
    /// Breakable items placed in the current InitItems run. Zero removes the item weight from the
    /// key roll.
    /// </summary>
    private int itemCount;

    /// <summary>
    /// Incremented by every SpawnItem call and not reset by this class, so it totals the items
    /// spawned over this component's life.
    /// </summary>
    public int currentItemsCount;

    /// <summary>
    /// World-space room size: width and height in blocks times Map.blockSize. InitBoundColliders
    /// and createHole read it, so it must be set before they run.
    /// </summary>
    public Vector2 size;

    public bool isBossRoom = false;

    public Transform bounds;

    public Transform flatformGroup;

    public bool clearEnemies;

    public List<RoomPortal> portals;

    public RoomGen roomGen;

    /// <summary>
    /// Pool of sorting orders freed by OnEnemyDie. GetCurrentEnemySortingOrder takes from its front
    /// before growing enemyShortingOrderIndex.
    /// </summary>
    public List<int> enemySortingOrderIndexs = new List<int>();
    public int enemyShortingOrderIndex = 0;

    /// <summary>
    /// Start-list indexes of saved enemies that are still alive. InitEnemies rebuilds it so dead
    /// start enemies can be told apart from living ones.
    /// </summary>
    List<int> aliveEnemyIndexs = new List<int>();

    List<DynamicFlatform> ghostFlatforms = null;

    ObjectBlock[,] fillLight;

    /// <summary>
    /// Runs once when the room object starts. For the base room, editor rooms build synchronously;
    /// otherwise InitBaseRoom starts as a coroutine. InitBoundColliders can still run right after
    /// it, because the coroutine sets size before its first yield. Static rooms other than Base
    /// become boss rooms, and other rooms go through InitRoom, whose population work waits for
    /// RoomGen. Shared UI, quests, music and the base's boss doors are updated afterwards for every
    /// room kind.
    /// </summary>
    void Start() {
        instance = this;
        roomGen = GetComponent<RoomGen>();
        name = instance.roomData.name;
        // Fills enemyLevelMin and enemyLevelMax from the room level. GetRandomEnemyLevel and
        // SpawnEnemy depend on them, so this comes before any spawning.
        ConfigManager.GetRandomEnemyLevel(roomData.level, out enemyLevelMin, out enemyLevelMax);
        if (roomData == Map.instance.baseRoom) {
            if (GameManager.instance.levelEditor) {
                InitEditorRoom();
                InitPortals();
            } else {
                StartCoroutine(InitBaseRoom());
            }
            InitBoundColliders();
            if (GameManager.instance.npc != null)
                GameManager.instance.npc.SetActive(true);
            // A rescued NPC id is shown once on return to base, then cleared so the next visit
            // does not show it again.
            if (!string.IsNullOrEmpty(ConstructionManager.instance.RescuedNpcId))
            {
                GameManager.instance.ShowNPC(ConstructionManager.instance.RescuedNpcId);
                ConstructionManager.instance.RescuedNpcId = null;
                Debug.Log("Re-show rescued NPC");
            }
        } else {
            if (roomData.isStatic) {
                // A static room named Base gets none of the static-room setup.
                if (name != "Base") {
                    isBossRoom = true;
                    StartCoroutine(InitStaticRoom());
                }
            } else {
                InitRoom();
            }
            if (GameManager.instance.npc != null)
                GameManager.instance.npc.SetActive(false);
        }
        GameManager.instance.room = transform;
        GameManager.instance.ratHoleGroup.GetComponent<RatHoleGroup>().UpdateRatHole();
        UIIngame.instance.ShowRoomName();
        if (!UIIngame.instance.healthGroup.gameObject.activeSelf) {
            UIIngame.instance.healthGroup.gameObject.SetActive(true);
        }

        // The gold panel shows only in the room named Base, and the bag only in non-static rooms.
        UIIngame.instance.goldGroup.gameObject.SetActive(roomData.name == "Base");
        UIIngame.instance.charBag.gameObject.SetActive(!roomData.isStatic);

        QuestManager.instance.UpdateMoveToRoomAction();

        if (!GameManager.instance.levelEditor) {
            UpdateMusics();
        }

        Character.instance.ClearEnemiesFollowing();
        
        // The parent of the first boss door is activated. Each door then shows only if its
        // bossName is a key in the saved huntedBosses map of the main quest.
        if (name == "Base") {
            var listPortals = GetComponentsInChildren<BossRoomPortal>(true);
            if (listPortals.Length > 0) {
                listPortals[0].transform.parent.gameObject.SetActive(true);
                foreach (var bossDoor in listPortals) {
                    bossDoor.gameObject.SetActive(
                            ConfigManager.InventoryPlayerConfig["quest"]["main"]["huntedBosses"].ContainsKey(bossDoor.bossName)
                        );
                }
            }
        }
    }

    /// <summary>
    /// Music changes are reported for every room except the one named Base.
    /// </summary>
    void UpdateMusics() {
        if (roomData.name == "Base")
            return;
        SoundManager.instance.OnPlayerMoveToRoom(roomData.name);
    }

    /// <summary>
    /// Loads the boss-room prefab named after roomData.name, then sets size, bounds and portals and
    /// waits for UpdateBossRoomData. The static RoomGen.generating and generateComplete flags
    /// bracket the whole load; generateComplete turns true only after a further 0.1 s wait.
    /// </summary>
    System.Collections.IEnumerator InitStaticRoom() {
        RoomGen.generating = true;
        RoomGen.generateComplete = false;
        yield return new WaitForEndOfFrame();
        GameObject pref = Resources.Load("Environments/Blocks/BossRoom/" + roomData.name) as GameObject;
        yield return new WaitForEndOfFrame();
        GameObject obj = Instantiate(pref);
        obj.transform.parent = transform;
        size = new Vector2(roomData.width * Map.blockSize, roomData.height * Map.blockSize);
        // This room keeps its computed width but uses a fixed height of 31 world units for its
        // bounds.
        if (name == "TheAlbumRoom") {
            size.y = 31;
        }
        InitBoundColliders();
        InitPortals();
        // Passes the room name, from which UpdateBossRoomData derives the boss name.
        yield return StartCoroutine(UpdateBossRoomData(name));
        yield return new WaitForSeconds(0.1f);
        RoomGen.generateComplete = true;
    }

    /// <summary>
    /// Coroutine that builds the base. It instantiates the base prefab and sets size before the
    /// first yield, then creates the construction visuals and records four building positions. On
    /// the first base load it also preloads enemies. It ends by enabling and initializing
    /// ConstructionManager.
    /// </summary>
    System.Collections.IEnumerator InitBaseRoom() {
        RoomGen.generating = true;
        RoomGen.generateComplete = false;
        GameObject pref = Resources.Load("Environments/Blocks/Base/Base") as GameObject;
        GameObject obj = Instantiate(pref);
        obj.transform.parent = transform;
        size = new Vector2(roomData.width * Map.blockSize, roomData.height * Map.blockSize);
        yield return new WaitForEndOfFrame();
        gameObject.InstantiatePrefab<ConstructionVisual>((GameObject)Resources.Load("Prefabs/Construction"), true, true);
        ConstructionVisual.instance.Refresh();
        // Each key takes the position of the first object in its ConstructionVisual list, so every
        // list needs at least one element after Refresh.
        ConstructionManager.instance.listBuildingPos["Queen"] = ConstructionVisual.instance.Garrison[0].transform.position;
        ConstructionManager.instance.listBuildingPos["Knight"] = ConstructionVisual.instance.JunkStorage[0].transform.position;
        ConstructionManager.instance.listBuildingPos["Rook"] = ConstructionVisual.instance.Workshop[0].transform.position;
        ConstructionManager.instance.listBuildingPos["Bishop"] = ConstructionVisual.instance.NutStorage[0].transform.position;

        //Create enemies
        yield return new WaitForEndOfFrame();
        // One frame per enemy: each name in the gameProgress enemies list is spawned inactive at
        // the origin, and if it has EnemyAttacking its bullets are preloaded. SpawnEnemy still
        // adds each successful spawn to currentEnemyCount.
        if (firstTimeInitBase) {
            JsonData enemiesConfig = ConfigManager.gameProgressConfig["enemies"];
            for (int i=0; i<enemiesConfig.Count; i++) {
                string enemy = (string)enemiesConfig[i];
                var enemyObject = SpawnEnemy(enemy, Vector3.zero);
                enemyObject.gameObject.SetActive(false);
                var attacking = enemyObject.GetComponent<EnemyAttacking>();
                if (attacking != null) {
                    attacking.PreloadBullets();
                }
                yield return new WaitForEndOfFrame();
            }
            
            firstTimeInitBase = false;
        }
        
        RoomGen.generateComplete = true;
        GameManager.instance.constructionManager.enabled = true;
        GameManager.instance.constructionManager.Init();
    }

    /// <summary>
    /// Editor variant of the base: loads the editor block prefab under the room and sets size. It
    /// has no coroutine and no construction setup.
    /// </summary>
    void InitEditorRoom() {
        GameObject pref = Resources.Load("Environments/Blocks/Base/Editor") as GameObject;
        GameObject obj = Instantiate(pref);
        obj.transform.parent = transform;
        size = new Vector2(roomData.width * Map.blockSize, roomData.height * Map.blockSize);
    }

    /// <summary>
    /// Configures the RoomGen on this object with the room's dimensions and containers, builds the
    /// bounds and subscribes the population steps. Multicast delegates call handlers in
    /// subscription order, so CheckQuests and InitEnemies run before InitItems. That order lets
    /// CheckSpawnKey see the final enemy count.
    /// </summary>
    void InitRoom()
    {
        JsonData roomCfg = ConfigManager.GetRoomConfig(type);

        size = new Vector2(roomData.width * Map.blockSize, roomData.height * Map.blockSize);
        roomGen = gameObject.GetComponent<RoomGen>();
        roomGen.room = this;
        roomGen.backgroundContainer = backgroundLayer;
        roomGen.blockContainer = flatformGroup;
        roomGen.foregroundBlockContainer = foregroundLayer;
        roomGen.roomId = roomData.name;
        roomGen.roomWidth = roomData.width;
        roomGen.roomHeight = roomData.height;
        InitBoundColliders();

        GameManager.instance.currentRoom = gameObject;


        int night = ConfigManager.GetCurrentNight();
        roomGen.OnGenerateComplete += CheckQuests;
        roomGen.OnGenerateComplete += InitEnemies;
        // Activities are placed only once the current night number is above 5.
        if (night > 5) {
            roomGen.OnGenerateComplete += InitActivities;
        }
        roomGen.OnGenerateComplete += InitItems;
        // Ventilation rooms get no lights. Neither they nor the room named Garden get decorations.
        if (!(roomData is VentilationData)) {
            roomGen.OnGenerateComplete += SpawnLights;
        }
        roomGen.OnGenerateComplete += CheckBossRoom;
        if (!(roomData is VentilationData) && roomData.name != "Garden") {
            roomGen.OnGenerateComplete += SpawnBgObjects;
        }
        
        // Keeps the deepest distance reached: a stored 4 and a room at distance 6 store 6. A
        // missing key is created with this room's distance.
        if (!ConfigManager.InventoryPlayerConfig.ContainsKey("maxDistance") || roomData.distanceFromBase > ConfigManager.InventoryPlayerConfig["maxDistance"].ToInt()) {
            ConfigManager.InventoryPlayerConfig["maxDistance"] = roomData.distanceFromBase;
        }
    }

    /// <summary>
    /// For rooms that list a bossRoom, places a BossRoomPortal when quest state allows and updates
    /// the map icon. Then, for rooms that are not boss rooms, records the room name for the
    /// visit-every-room achievement.
    /// </summary>
    void CheckBossRoom() {
        if (roomData.bossRoom != null) {
            // The boss name is the bossRoom string with every occurrence of Room removed.
            string bossName = roomData.bossRoom.Replace("Room", string.Empty);
            Vector3 bossPos = Vector3.zero;
            var destroyed = false;
            var level = 1;
            // With no saved boss entry, the portal takes a position from the shared chess pool,
            // falling back to breakable positions. Otherwise it reuses the saved position, and the
            // mere presence of a destroyed key marks the boss as beaten.
            if (roomData.boss == null) {
                bool isFull;
                bossPos = GetRandomChessPosition(true, out isFull, true);
            } else {
                bossPos = ParsePosition((string)roomData.boss["position"]);
                if (roomData.boss.ContainsKey("destroyed")) {
                    destroyed = true;
                }
            }

            // A beaten boss always gets its portal back. Otherwise bosses need enableBoss. Any
            // boss but TheMother shows while not yet hunted, at the current boss level. TheMother
            // shows only while the last boss is being hunted, at level 1. The testing flag
            // overrides all of this.
            var canPlaceBoss = false;
            if (destroyed) {
                canPlaceBoss = true;
            } else if (QuestManager.instance != null && QuestManager.instance.enableBoss) {
                if (bossName != "TheMother" && !QuestManager.instance.IsHuntedBoss(bossName)) {
                    canPlaceBoss = true;
                    level =  QuestManager.instance.GetCurrentBossLevel();
                }
                if (bossName == "TheMother" && QuestManager.instance.IsHuntingLastBoss()) {
                    canPlaceBoss = true;
                    level = 1;
                }
            }

            if (CheatManager.testingBosses) {
                canPlaceBoss = true;
            }

            if (!canPlaceBoss)
                return;

            //Create portal to boss room
            var bp = Instantiate(bossRoomPortalPref);
            bp.transform.parent = transform;
            bp.transform.localPosition = bossPos;
            bp.name = "BossRoomPortal";
            BossRoomPortal bossRoomPortal = bp.GetComponent<BossRoomPortal>();
            bossRoomPortal.bossLevel = level;
            bossRoomPortal.destroyed = destroyed;
            // Undefeated bosses get a map icon at the portal, and a beaten boss loses it. A beaten
            // TheMother also locks control, shows the credits after 2 s, and when they finish
            // unlocks control and sends the character back to base.
            if (!destroyed) {
                GameManager.instance.CreateIconInMap(instance.roomData, "Icon_Boss", bp.transform.position);
            } else {
                GameManager.instance.DeleteIconInMap(instance.roomData, "Icon_Boss");
                if (bossName == "TheMother") {
                    CharController.instance.IncreaseLockControllerCount();
                    GameManager.instance.StartDelay(2f, () => {
                        GameManager.instance.ShowCredit(delegate () {
                            CharController.instance.DecreaseLockControllerCount();
                            GameManager.instance.SetCharacterBackToBase(true);
                        });
                    });
                }
            }
            if (bossRoomPortal == null)
                bossRoomPortal = bp.AddComponent<BossRoomPortal>();
            bossRoomPortal.bossName = bossName;
        }

        // Only the room name is recorded, so rooms sharing a name count once. The saved list's
        // size is passed as progress, and achievement data is saved only when a new name is added.
        if (!isBossRoom && ConfigManager.achievementsData["currentAchievements"].ContainsKey("VisitEveryTypeOfRoom")){ 
            if (roomData.name!="Base")
            {
                if (!ConfigManager.InventoryPlayerConfig["VisitedRoomType"].ContainsString(roomData.name))
                {
                    ConfigManager.InventoryPlayerConfig["VisitedRoomType"].Add(roomData.name);
                    ConfigManager.SaveAchievementsData();
                }
                int numberOfUnvisitedRoomsInWorld = ConfigManager.InventoryPlayerConfig["VisitedRoomType"].Count;
                AchievementManager.instance.UpdateAchievement("VisitEveryTypeOfRoom", 1, numberOfUnvisitedRoomsInWorld);
            }
        }
    }

    /// <summary>
    /// Coroutine run after the boss-room prefab loads. It places the character and boss from
    /// bossConfig, then preloads enemy and bullet prefabs spread across frames. Finally it arms two
    /// boss achievements and reports the move to the quest system.
    /// </summary>
    IEnumerator UpdateBossRoomData(string roomName) {
        yield return new WaitForEndOfFrame();

        // Drops the last four characters of the room name, so TheAlbumRoom gives TheAlbum. The
        // room name must therefore carry that four-character suffix.
        string bossName = roomName.Substring(0, roomName.Length - 4);
        JsonData meetTalkData = ConfigManager.bossConfig[bossName];

        JsonData charPosData = meetTalkData["charPosition"];
        Vector3 charPos = new Vector3((int)charPosData[0], (int)charPosData[1]);
        // The start position is centred horizontally in the room and offset by charPosition. A
        // 20-block room with blockSize 2 and an offset of (3,1) gives (23,1).
        Vector3 startPos = new Vector3(roomData.width * Map.blockSize / 2f, 0, 0) + charPos;
        Character.instance.SetStartPosition(startPos);

        if (meetTalkData.ContainsKey("charDirection")) {
            Character.instance.SetDirection((int)meetTalkData["charDirection"]);
        }

        JsonData posData = meetTalkData["position"];
        Vector3 pos = new Vector3((int)posData[0], (int)posData[1]);
        // The boss position comes straight from config as integers and is assigned as the boss's
        // world position.
        GameObject bossObj = SpawnBoss(bossName, pos);

        //preload enemy
        SpawnDoor[] enemySpawners = bossObj.GetComponentsInChildren<SpawnDoor>(true);
        // Each spawner's enemiesName entries are preloaded one per frame, then its single
        // enemyName.
        foreach (SpawnDoor enemySpanwer in enemySpawners) {
            foreach (string enemyName in enemySpanwer.enemiesName) {
                PreloadEnemeyAsset(enemyName);
                yield return new WaitForEndOfFrame();
            }
            PreloadEnemeyAsset(enemySpanwer.enemyName);
        }

        //preload bullet
        yield return new WaitForEndOfFrame();
        // Every GameObject in the boss's resource folder except the boss prefab itself is handed
        // to EnemyAttacking as a bullet prefab, one per frame.
        UnityEngine.Object[] objects = Resources.LoadAll("Enemies/Bosses/" + bossName);
        foreach (UnityEngine.Object o in objects) {
            if (o is GameObject && o.name != bossName) {
                EnemyAttacking.InitPreloadBullet((GameObject)o);
            }
            yield return new WaitForEndOfFrame();
        }

        //achievement
        if (ConfigManager.achievementsData["currentAchievements"].ContainsKey("BeatABossWithoutUsingOffhand")) {
            // Each of these is set to true when the boss room loads, provided it is among the
            // current achievements.
            AchievementManager.instance.SetAchievementStatus("BeatABossWithoutUsingOffhand", true);
        }
        if (ConfigManager.achievementsData["currentAchievements"].ContainsKey("BeatABossWithoutTakingDamage")) {
            AchievementManager.instance.SetAchievementStatus("BeatABossWithoutTakingDamage", true);
        }

        QuestManager.instance.UpdateMoveToBossRoomAction();
    }

    /// <summary>
    /// Places NPCs. If the room has saved NPC entries, all are respawned and the method returns.
    /// Otherwise, a room in QuestManager.rescueRooms gets its rescue NPC spawned at a chess
    /// position, and the camera focuses on it with a random UnlockTalk line.
    /// </summary>
    void CheckQuests() {
        // npc rescued 
        if (roomData.npcs!=null && roomData.npcs.IsArray) { 
                for (int i=0; i<roomData.npcs.Count; i++) {
                    JsonData npc = roomData.npcs[i];
                    string npcName = (string)npc["name"];
                    Vector3 pos = ParsePosition((string)npc["position"]);

                    GameObject npcObj = SpawnNPC(npcName, pos);
                    // rescueRooms and rescuesData are parallel lists: the room's index in one
                    // selects its data in the other. An index of -1 passes null rescue data.
                    int index = QuestManager.instance.rescueRooms.IndexOf(roomData);
                    JsonData rescueData = index >= 0 ? QuestManager.instance.rescuesData[index] : null;
                    UpdateNpcStatus(npcObj, rescueData);
                    // In a reset rescue room, every saved NPC also triggers the camera focus.
                    if (roomData.reseted && QuestManager.instance.rescueRooms != null && QuestManager.instance.rescueRooms.Contains(roomData)) {
                        //forcus
                        JsonData cutSceneTalkIds = ConfigManager.cutSceneConfig["DefendNPC"]["UnlockTalk"];
                        // Random.Range with int bounds excludes the upper bound, so any index from
                        // 0 to Count-1 can be picked.
                        string talkId = (string)cutSceneTalkIds[UnityEngine.Random.Range(0, cutSceneTalkIds.Count)];
                        CutSceneScreen.instance.ForcusCameraToTransform(talkId, npcObj.transform);
                    }
                }
                return;
        }

        //else, update rescue npc
        if (QuestManager.instance.rescueRooms != null && QuestManager.instance.rescueRooms.Contains(roomData)) {

            int index = QuestManager.instance.rescueRooms.IndexOf(roomData);
            JsonData rescueData = QuestManager.instance.rescuesData[index];
            string npcName = (string)rescueData["name"];
            bool isFull;
            Vector3 pos = GetRandomChessPosition(true, out isFull, true);
            
            GameObject npcObj = SpawnNPC(npcName, pos);
            NPCBase npc = npcObj.GetComponent<NPCBase>();

            UpdateNpcStatus(npcObj, rescueData);

            //forcus
            JsonData cutSceneTalkIds = ConfigManager.cutSceneConfig["DefendNPC"]["UnlockTalk"];
            string talkId = (string)cutSceneTalkIds[UnityEngine.Random.Range(0, cutSceneTalkIds.Count)];
            CutSceneScreen.instance.ForcusCameraToTransform(talkId, npcObj.transform);

        }

    }

    /// <summary>
    /// Spawns through GameManager under npcsGroup and renames the object to npcName, which
    /// UpdateNpcStatus compares with the rescue target. Its InteractiveObject is pointed at
    /// QuestManager with the function name OnInteractNPC.
    /// </summary>
    public GameObject SpawnNPC(string npcName, Vector3 pos) {

        GameObject npcObj = GameManager.instance.ShowNPC(npcName, pos, npcsGroup);
        npcObj.name = npcName;

        InteractiveObject io = npcObj.GetComponent<InteractiveObject>();
        io.target = QuestManager.instance.gameObject;
        io.functionName = "OnInteractNPC";
        return npcObj;
    }

    /// <summary>
    /// Loads Prefabs/NPCs/&lt;name&gt; and places it at pos without a parent. Logs a warning and
    /// returns null when no prefab is found.
    /// </summary>
    public GameObject SpawnDefendNPC(string npcName, Vector3 pos) {
        GameObject source = Resources.Load("Prefabs/NPCs/" + npcName) as GameObject;
        if (source == null) {
            Debug.LogWarning("[!] Cannot load: " + npcName);
            return null;
        }
        GameObject obj = Instantiate(source);
        obj.name = npcName;
        obj.transform.position = pos;

        return obj;
    }

    /// <summary>
    /// The NPC starts non-interactable. For each open Rescue action whose target name equals the
    /// NPC's object name, the collider is re-enabled only when the target has meetTalkId, and the
    /// room music is switched with the room name and true.
    /// </summary>
    void UpdateNpcStatus(GameObject npcObj, JsonData rescueData) {
        npcObj.GetComponent<Collider2D>().enabled = false;
        QuestManager.instance.CheckCurrentOpenActions("Rescue", delegate (JsonData actionData) {
            string npcName = (string)actionData["target"]["name"];
            if (npcObj.name == npcName) {
                if (actionData["target"].ContainsKey("meetTalkId")) {
                    string meetTalkId = (string)actionData["target"]["text"];
                    npcObj.GetComponent<Collider2D>().enabled = true;
                }
                SoundManager.instance.OnPlayerMoveToRoom(name, true);
            }
        });
    }

    /// <summary>
    /// Decorates the room. First it scatters dirt sprites on the background layer cell by cell. It
    /// then either places the saved decoration list or, for a room without one, fills empty cells
    /// with decoration prefabs that fit without overlapping solid layers, using each prefab at most
    /// once.
    /// </summary>
    void SpawnBgObjects() {
        //Floor petal
        var dirtyBgs = Resources.LoadAll<Sprite>("Environments/Common/DirtyBgAtlas");
        float t1 = Time.realtimeSinceStartup;
        for (int i = 0; i < roomData.height; i++) {
            for (int j = 0; j < roomData.width; j++) {
                float rand = UnityEngine.Random.Range(0, 1);
                if (rand < 0.5) {
                    GameObject bgObj = new GameObject();
                    bgObj.transform.parent = backgroundLayer;
                    var spr = bgObj.AddComponent<SpriteRenderer>();
                    // Each sprite gets a random atlas frame, a scale from 1 to 2, a random
                    // rotation and a jitter of up to half a block around the cell centre. Its
                    // sortingOrder of -1500 keeps it behind decorations at -1000.
                    spr.sprite = dirtyBgs[UnityEngine.Random.Range(0, dirtyBgs.Length)];
                    bgObj.transform.localScale = UnityEngine.Random.Range(1f, 2f) * Vector3.one;
                    bgObj.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, UnityEngine.Random.Range(0, 360)));
                    bgObj.transform.position = new Vector3((j + 0.5f) * Map.blockSize, (i + 0.5f) * Map.blockSize, 0);
                    bgObj.transform.position += new Vector3(UnityEngine.Random.Range(-Map.blockSize / 2f, Map.blockSize / 2f), UnityEngine.Random.Range(-Map.blockSize / 2f, Map.blockSize / 2f), 0);
                    spr.sortingOrder = -1500;
                }
            }
        }

        var decorations = Resources.LoadAll<GameObject>("Environments/Input/Decoration");
        var decoDicts = new Dictionary<string, List<GameObject>>();
        // Groups decoration prefabs by the second underscore-separated part of their name, which
        // must be a size such as 3x2 in world units. Every prefab name therefore needs at least
        // one underscore.
        for (int i = decorations.Length - 1; i >= 0; --i) {
            var deco = decorations[i];
            var name = deco.name;
            var datas = name.Split('_');
            var sizeStr = datas[1];
            if (!decoDicts.ContainsKey(sizeStr)) {
                decoDicts[sizeStr] = new List<GameObject>();
            }
            decoDicts[sizeStr].Add(deco);
        }

        // A non-null bgs that is not an array places nothing and also skips the auto spawn.
        if (roomData.bgs != null) {
            if (roomData.bgs.IsArray) {
                for (int i = 0; i < roomData.bgs.Count; i++) {
                    JsonData bg = roomData.bgs[i];
                    string bgName = (string)bg["name"];
                    Vector3 pos = ParsePosition((string)bg["position"]);
                    GameObject source = Resources.Load<GameObject>("Environments/Input/Decoration/" + bgName);
                    GameObject obj = Instantiate(source);
                    obj.name = bgName;
                    obj.transform.position = pos;
                    obj.transform.parent = bgsGroup;
                    SpriteRenderer[] sprites = obj.GetComponentsInChildren<SpriteRenderer>(true);
                    foreach (SpriteRenderer spr in sprites) {
                        spr.sortingOrder = -1000;
                    }
                }
            }
        } else {
            //Auto spawn decoration
            int layerMask = 1 << LayerMask.NameToLayer("Flatform") |
                1 << LayerMask.NameToLayer("FlatformTrigger") |
                1 << LayerMask.NameToLayer("RoomBounder") |
                1 << LayerMask.NameToLayer("Bg");
            // Only cells with no block in roomGen.blocksMap are tried, and blocksMap is indexed
            // [y, x].
            for (int y=0; y<roomData.height; y++) {
                for (int x=0; x<roomData.width; x++) {
                    if (roomGen.blocksMap[y, x] != null)
                        continue;


                    int maxRetryCount = 0;
                    string spawnedSizeStr = null;
                    var spawnedIndex = -1;
                    // Size groups are tried in dictionary order. Each draws a random origin
                    // between 0.2 and 1.0 of the cell on each axis and an area of its size in
                    // world units, e.g. 3x2 from (10.4,6.9) to (13.4,8.9). An area is skipped if
                    // it passes the room edge minus 1, or if it touches a Flatform,
                    // FlatformTrigger, RoomBounder or Bg collider.
                    foreach (string sizeStr in decoDicts.Keys) {
                        GameBlock gb = roomGen.blocksMap[y, x];
                        var xf = (x + 0.2f + UnityEngine.Random.value * 0.8f) * Map.blockSize;
                        var yf = (y + 0.2f + UnityEngine.Random.value * 0.8f) * Map.blockSize;
                        Vector2 from = new Vector2(xf, yf);
                        var sizeOpts = sizeStr.Split('x');
                        var widthStr = sizeOpts[0];
                        var heightStr = sizeOpts[1];
                        var width = int.Parse(widthStr);
                        var height = int.Parse(heightStr);

                        Vector2 to = from + new Vector2(width, height);
                        if (to.x > roomData.width*Map.blockSize-1 || to.y > roomData.height*Map.blockSize-1)
                            continue;
                        Collider2D col = Physics2D.OverlapArea(from, to, layerMask);
                        if (col == null) {
                            var index = UnityEngine.Random.Range(0, decoDicts[sizeStr].Count);
                            GameObject bgObject = Instantiate(decoDicts[sizeStr][index]);
                            bgObject.name = decoDicts[sizeStr][index].name;
                            bgObject.transform.position = from;
                            bgObject.transform.parent = bgsGroup;
                            SpriteRenderer[] sprites = bgObject.GetComponentsInChildren<SpriteRenderer>(true);
                            foreach (SpriteRenderer spr in sprites) {
                                spr.sortingOrder = -1000;
                            }
                            spawnedSizeStr = sizeStr;
                            spawnedIndex = index;
                            break;
                        }
                        maxRetryCount++;
                    }
                    // The chosen prefab is removed from its group and an empty group is dropped,
                    // so no prefab repeats. This happens after the foreach over Keys has ended, so
                    // the dictionary is not modified during enumeration.
                    if (spawnedSizeStr != null) {
                        decoDicts[spawnedSizeStr].RemoveAt(spawnedIndex);
                        if (decoDicts[spawnedSizeStr].Count == 0)
                            decoDicts.Remove(spawnedSizeStr);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Places one main light and one switch per gap between consecutive main-layer heights, but
    /// only when a Switch_&lt;room name&gt; prefab exists. It then turns every light on at start if
    /// the room is in GameManager.LightedRooms.
    /// </summary>
    void SpawnLights() {
        //find directly
        var layerMask = 1 << LayerMask.NameToLayer("Flatform");
        var layerMask2= 1 << LayerMask.NameToLayer("FlatformTrigger");
        string path = "Activities/Switchs/Switch_" + roomData.name;
        switchPref = Resources.Load<GameObject>(path);
        // Without a switch prefab, the method returns before creating any light, so the
        // lighted-room handling below is skipped too.
        if (switchPref == null) {
            return;
        }
        // For layers y0 and y in blocks, the light sits at block y+1 and spans y-y0+1 blocks. For
        // example, y0 = 3 and y = 9 give a 7-block light at block 10, with its switch 4.5 blocks
        // up. Layers at height 0 or below get nothing.
        for (var i=1; i<roomData.mainLayerYList.Count; ++i) {
            var y = roomData.mainLayerYList[i];
            if (y>0) {
                var y0 = roomData.mainLayerYList[i - 1];
                //Add main light
                LightObject mainLight = SpawnLightObject(y, y - y0 + 1);
                var switchPos = new Vector3(0, (y0 + 1.5f) * Map.blockSize, 0);
                // The switch goes at x = 1 or at the room width minus 1, with equal chance.
                int rand = UnityEngine.Random.Range(0, 2);
                if (rand==0) {
                    switchPos.x = 1;
                } else {
                    switchPos.x = roomData.width * Map.blockSize - 1;
                }
                GameObject switchObj = Instantiate(switchPref);
                switchObj.name = "Main_" + y0;
                switchObj.transform.position = switchPos;
                switchObj.transform.parent = switchsGroup;
                SwitchController switchController = switchObj.GetComponent<SwitchController>();
                switchController.targetObjs.Add(mainLight.gameObject);


                // Saved switch positions and statuses and saved light statuses are read at index
                // i-1, the number of the layer pair.
                if (roomData.switchs != null && roomData.switchs.IsArray) {
                    JsonData switchData = roomData.switchs[i-1];
                    Vector3 pos = ParsePosition((string)switchData["position"]);
                    switchObj.transform.position = pos;
                    switchController.status = (bool)switchData["status"];
                }
                if (roomData.lights!=null && roomData.lights.IsArray) {
                    JsonData lightData = roomData.lights[i - 1];
                    bool lightStatus = (bool)lightData["status"];
                    mainLight.startStatus = lightStatus;
                }
            }
        }

        switchControllers = new List<SwitchController>();
        Vector3[] subLights = new Vector3[] {
            new Vector3(roomData.width*Map.blockSize-1, 20),
            new Vector3(1, 20)
        };
        // A room listed in LightedRooms has every light start on and is then removed from the
        // list, so this applies once per listing.
        var status = GameManager.instance.LightedRooms.Contains(roomData);
        if (status == true) {
            for (int i = 0; i < lightsGroup.childCount; i++) {
                // This returns the LightObject under the i-th child of the group.
                var light = lightsGroup.GetChild(i).GetComponentInChildren<LightObject>();
                light.startStatus = true;
                Debug.Log(light.name);
            }
            GameManager.instance.LightedRooms.Remove(roomData);
        }
    }

    /// <summary>
    /// Builds a three-point L-shaped line relative to the lamp and parents it to the switch. A lamp
    /// at (0,0) with the switch at (3,5) gives (0,0),(3,0),(3,5); a switch at (3,-5) gives
    /// (0,0),(0,-5),(3,-5).
    /// </summary>
    private void CreateLampLine(LampLight lampLight, GameObject switchObj) {
        GameObject lineObj = Instantiate(lampLight.lampLinePref);
        lineObj.transform.position = lampLight.transform.position;
        LampLine lampLine = lineObj.GetComponent<LampLine>();
        lampLine.positions.Clear();
        lampLine.positions.Add(Vector3.zero);
        if (switchObj.transform.position.y > lampLight.transform.position.y) {
            lampLine.positions.Add(new Vector3(switchObj.transform.position.x - lampLight.transform.position.x, 0));
        } else {
            lampLine.positions.Add(new Vector3(0, switchObj.transform.position.y - lampLight.transform.position.y));
        }
        lampLine.positions.Add(switchObj.transform.position - lampLight.transform.position);
        lineObj.transform.parent = switchObj.transform;
    }

    /// <summary>
    /// Searches for a free switch spot 10 to 19 units left or right of the lamp. Right-hand
    /// candidates are raised by 10, all are clamped below the room top, and they are tried in
    /// shuffled order. For each candidate inside the side margins, it box-casts down up to 20 units
    /// (not below 0.5) and turns the hits into free gaps. It returns a random height within a
    /// random gap, or Vector3.zero when no candidate yields a gap.
    /// </summary>
    private Vector3 GetSwitchPosForLamp(Vector3 position) {
        float each = 1f;
        float min = 10;
        float max = 20;
        int layerMask = 1 << LayerMask.NameToLayer("Flatform") |
            1 << LayerMask.NameToLayer("FlatformTrigger") |
            1 << LayerMask.NameToLayer("Bg");
        List<Vector3> checkPositions = new List<Vector3>();
        for (int i=0; i<(max-min)/each; i++) {
            //Check positions
            //Right
            Vector3 right = position + Vector3.right * (min + i * each) + Vector3.up * max / 2;
            right = new Vector3(right.x, Math.Min(right.y, roomData.height * Map.blockSize - 0.5f));
            checkPositions.Add(right);
            //Left
            Vector3 left = position + Vector3.left * (min + i * each);
            left = new Vector3(left.x, Math.Min(left.y, roomData.height * Map.blockSize - 0.5f));
            checkPositions.Add(left);
        }
        checkPositions.Shuffle();
        foreach (Vector3 pos in checkPositions) {
            if (pos.x < Map.blockSize || pos.x > roomData.width * Map.blockSize-Map.blockSize) {
                continue;
            }
            Vector3 bottom = pos + Vector3.up * -1 * max;
            bottom = new Vector3(bottom.x, Math.Max(bottom.y, 0.5f));

            RaycastHit2D[] hits = Physics2D.BoxCastAll(new Vector2(pos.x, pos.y) + new Vector2(-0.5f, 0.5f), Vector2.one, 0, -Vector2.up, pos.y - bottom.y, layerMask);
            List<Vector3> validFlatformHeitghs = new List<Vector3>();
            // The list alternates gap top and gap bottom, starting from the candidate. A hit whose
            // top is at or above the current top is ignored, and a gap of 1 or less is dropped.
            // Each hit's bottom opens the next gap.
            validFlatformHeitghs.Add(pos);
            for (int i=0; i<hits.Length; i++) {
                var col = hits[i].collider;
                BoxCollider2D box = (BoxCollider2D)col;
                float topY = GetTopY(box);
                if (topY >= validFlatformHeitghs[validFlatformHeitghs.Count-1].y)
                    continue;
                if (validFlatformHeitghs[validFlatformHeitghs.Count - 1].y - topY> 1) { 
                    validFlatformHeitghs.Add(new Vector3(pos.x, topY));
                }
                else {
                    validFlatformHeitghs.RemoveAt(validFlatformHeitghs.Count - 1);
                }
                float bottomY = GetBottomY(box);
                validFlatformHeitghs.Add(new Vector3(pos.x, bottomY));
            }
            // Example: candidate y = 15, floor clamp 0.5, and one hit spanning 7 to 8 give
            // [15,8,7,0.5], i.e. the pairs (15,8) and (7,0.5). Picking pair 0 yields a y between
            // 8.5 and 14.5.
            if (validFlatformHeitghs[validFlatformHeitghs.Count - 1].y - bottom.y > 1) { 
                validFlatformHeitghs.Add(new Vector3(pos.x, bottom.y));
            } else {
                validFlatformHeitghs.RemoveAt(validFlatformHeitghs.Count - 1);
            }
            if (validFlatformHeitghs.Count > 0) {
                int index = UnityEngine.Random.Range(0, validFlatformHeitghs.Count/2);
                Vector3 top = validFlatformHeitghs[index*2];
                Vector3 bot = validFlatformHeitghs[index * 2 + 1];
                return new Vector3(top.x, UnityEngine.Random.Range(bot.y+0.5f, top.y-0.5f));
            }
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Creates a main light centred on the room width at block height y+1. Its sizeMin is the full
    /// room width and its length is the given number of blocks. Settings are applied before it is
    /// returned.
    /// </summary>
    LightObject SpawnLightObject(float y, int length) {
        GameObject source = mainLightPref;
        GameObject obj = Instantiate(source);
        obj.transform.parent = lightsGroup;
        obj.name = "main_" + y;

        LightObject lightController = obj.GetComponent<LightObject>();
        obj.transform.position = new Vector3((roomData.width / 2f) * Map.blockSize, (y+1) * Map.blockSize, 0);
        lightController.sizeMin = roomData.width * Map.blockSize;
        lightController.length = length * Map.blockSize;
        lightController.ApplyLightSettings();

        return lightController;
    }

    /// <summary>
    /// Places Key01 at a random key-hanger position from RoomGen and tags it Key; the position
    /// stays in the list. Returns false when RoomGen found no positions.
    /// </summary>
    bool SpawnKey() {
        if (roomGen.keyPositions.Count > 0) {
            int i = UnityEngine.Random.Range(0, roomGen.keyPositions.Count);
            Vector3 position = roomGen.keyPositions[i];
            GameObject keyPref = Resources.Load<GameObject>("Prefabs/BrokenItems/Key01");
            GameObject itemObj = Instantiate(keyPref);
            itemObj.name = "Key01";
            itemObj.tag = "Key";
            itemObj.transform.parent = itemsGroup;
            Vector2 iSize = itemObj.GetComponentInChildren<BoxCollider2D>().size;
            BrokenItem brokenItem = itemObj.GetComponent<BrokenItem>();
            brokenItem.itemType = ItemEnum.Key;
            itemObj.transform.position = position;
            return true;
        }
        return false;
    }

    /// <summary>
    /// For an inited room, rebuilds saved items, coins and coffer, and re-rolls the key on reset. A
    /// fresh room instead rolls a coffer, fills about half of the breakable positions, rolls the
    /// key and saves the result as start items.
    /// </summary>
    void InitItems() {
        itemCount = 0;
        if (roomData.inited) {
            JsonData itemDatas = null;
            // Current items take priority over startItems, which hold what the fresh room first
            // saved.
            if (roomData.items!=null) {
                itemDatas = roomData.items;
            } else {
                itemDatas = roomData.startItems;
            }
            if (itemDatas.IsArray) {
                for (int i = 0; i < itemDatas.Count; i++) {
                    JsonData itemData = itemDatas[i];
                    string itemName = (string)itemData["name"];
                    Vector3 pos = ParsePosition((string)itemData["position"]);
                    GameObject itemObj = SpawnItem(itemName, pos);
                    BrokenItem brokenItem = itemObj.GetComponent<BrokenItem>();
                    // The saved integer type is narrowed to a byte before becoming an ItemEnum.
                    brokenItem.itemType = (ItemEnum)(byte)(int)itemData["type"];
                    itemCount++;
                }
            }
            if (roomData.coins != null && roomData.coins.IsArray) {
                for (int i = 0; i < roomData.coins.Count; i++) {
                    JsonData coinData = roomData.coins[i];
                    string coinName = (string)coinData["name"];
                    Vector3 pos = ParsePosition((string)coinData["position"]);

                    GameObject coinObj = null;
                    // Entries whose name contains Material are recreated with DropMaterial from
                    // their itemId; the others go through CreateItem by name. Either way, an
                    // attached Item component is marked inited.
                    if (coinName.Contains("Material")) {
                        string itemId = (string)coinData["itemId"];
                        coinObj = GameManager.instance.DropMaterial(
                            pos,
                            itemId
                        );
                    } else {
                        coinObj = GameManager.instance.CreateItem(pos, coinName);
                    }

                    if (coinObj != null) {
                        Item itemCtrl = coinObj.GetComponent<Item>();
                        if (itemCtrl != null) {
                            itemCtrl.inited = true;
                        }
                    }
                }
            }
            if (roomData.coffer != null) {
                JsonData cofferData = roomData.coffer;
                string cofferName = (string)cofferData["name"];
                Vector3 pos = ParsePosition((string)cofferData["position"]);
                // The string overload places the coffer at the saved position as is, without the
                // collider adjustment the random variant applies.
                SpawnCoffer(cofferName, pos);
                Coffer coffer = cofferObject.GetComponent<Coffer>();
                coffer.openned = (bool)cofferData["openned"];
                if (coffer.openned) {
                    chessCount = 0;
                } else {
                    chessCount = 1;
                }
            }
            if (roomData.reseted) {
                CheckSpawnKey();
            }
        } else {
            bool isFull;
            // The coffer takes a chess position and falls back to breakable positions once the
            // chess pool is used up.
            Vector3 pos = GetRandomChessPosition(true, out isFull, true);
            if (SpawnCoffer(pos)) {
                chessCount = 1;
            } else {
                Debug.Log("CAN'T SPAWN CHESS");
            }
            
            int ranP;
            // Each breakable position gets an item when an integer roll from 0 to 99 is below 50,
            // a 50 percent chance.
            if (roomData.breakableItemPositions.Count > 0) {
                foreach (Vector3 breakablePos in roomData.breakableItemPositions) {
                    ranP = UnityEngine.Random.Range(0, 100);
                    if (ranP < 50) {
                        SpawnItem(breakablePos);
                        itemCount++;
                    }
                }
            }

            // Runs after the items and, because InitEnemies was subscribed earlier, after the
            // enemies, so both counts are current. SaveStartItems then stores the result for later
            // visits.
            CheckSpawnKey();
            roomData.SaveStartItems();
        }
    }

    /// <summary>
    /// Clears the key-source counters. With a spawnRate percent chance it sets totalKey to 1 and
    /// picks one source by weight, in the order key hanger, chess, enemy, item. The weight of any
    /// source the room lacks is zeroed first.
    /// </summary>
    void CheckSpawnKey() {
        roomData.spawnByEnemyCount = 0;
        roomData.spawnByChessCount = 0;
        roomData.spawnByItemCount = 0;
        roomData.spawnByHangerCount = 0;
        JsonData cfgData = ConfigManager.GetKeySpawnConfig();
        int spawnRate = (int)cfgData["spawnRate"];
        if ((int)(UnityEngine.Random.value*100) < spawnRate) {
            roomData.totalKey = 1;
            int typeRate = 0;
            bool spawned = false;
            int enemyRate = (int)cfgData["typeRate"]["enemy"];
            int chessRate = (int)cfgData["typeRate"]["chess"];
            int itemRate = (int)cfgData["typeRate"]["item"];
            int rateFromKeyHanger = (int)cfgData["typeRate"]["keyHanger"];

            if (currentEnemyCount == 0) {
                enemyRate = 0;
            }
            if (chessCount == 0) {
                chessRate = 0;
            }
            if (itemCount == 0) {
                itemRate = 0;
            }
            if (roomGen.keyPositions.Count == 0) {
                rateFromKeyHanger = 0;
            }
            // Weighted pick example: hanger 10, chess 20, enemy 30 and item 40 give a roll from 0
            // to 99; a roll of 25 passes hanger's 10 and lands under 30, so the chess counter
            // becomes 1. Ventilation rooms skip the hanger, and a roll in its band falls through
            // to chess because the running sum only grows. If every weight is zero the roll is 0,
            // nothing matches, and an error is logged.
            int totalMaxRate = enemyRate + chessRate + itemRate + rateFromKeyHanger;
            float ranRate = (float)UnityEngine.Random.Range(0, totalMaxRate);
            float result = 0;
            if (!spawned) {
                result += rateFromKeyHanger;
                if (ranRate < result && !(roomData is VentilationData)) {
                    SpawnKey();
                    spawned = true;
                }
            }
            if (!spawned) {
                result += chessRate;
                if (ranRate < result) {
                    roomData.spawnByChessCount = 1;
                    spawned = true;
                }
            }
            if (!spawned) { 
                result += enemyRate;
                if (ranRate < result) {
                    roomData.spawnByEnemyCount = 1;
                    spawned = true;
                }
            }
            if (!spawned) {
                result += itemRate;
                if (ranRate < result) {
                    roomData.spawnByItemCount = 1;
                    spawned = true;
                }
            }

            if (!spawned) {
                Debug.LogError("Can not spawn key");
            } else {
                typeRate = 1;
            }

        }
    }

    /// <summary>
    /// Returns the larger absolute value of xLevel and yLevel: xLevel -3 and yLevel 2 give 3.
    /// </summary>
    public int GetRoomDistance() {
        return Mathf.Max(Mathf.Abs( roomData.xLevel), Mathf.Abs(roomData.yLevel));
    }

    /// <summary>
    /// Chooses a coffer type by room level and weighted config, instantiates it under the room and
    /// rests its collider on position. Returns false when the level exceeds every roomRange entry
    /// or no weight band holds the roll.
    /// </summary>
    private bool SpawnCoffer(Vector3 position) {
        string coffer = null;

        int roomDistance = 0;
        int roomRateIndex = -1;
        JsonData roomRange = ConfigManager.coffersConfig["roomRange"];
        // Scans for the first roomRange entry at or above the level: ranges 5, 10, 20 and level 7
        // give index 1. That index selects each coffer's roomRate column.
        for (int i = 0; i < roomRange.Count; i++) {
            if (roomData.level <= (int)roomRange[i]) {
                roomRateIndex = i;
                break;
            }
        }

        if (roomRateIndex < 0) {
            Debug.Log("!! Cannot find roomRateIndex. RoomDistance: " + roomDistance);
            return false;
        }

        // Each coffer's weight is divided by the total to form consecutive bands. Weights 2, 1, 1
        // give [0,0.5), [0.5,0.75) and [0.75,1), so a roll of 0.6 picks the second coffer. Its key
        // in the coffers object is the prefab name.
        float pointer = UnityEngine.Random.value;
        float current = 0f;
        float maxTotal = 0f;

        for(int j=0; j<ConfigManager.coffersConfig["coffers"].Count; j++) {
            maxTotal += ConfigManager.coffersConfig["coffers"][j]["roomRate"][roomRateIndex].ToFloat();
        }

        for (int i=0; i<ConfigManager.coffersConfig["coffers"].Count; i++) {
            float rateChange = ConfigManager.coffersConfig["coffers"][i]["roomRate"][roomRateIndex].ToFloat() / maxTotal;

            if (pointer >=current && pointer < current + rateChange) {
                coffer = ConfigManager.coffersConfig["coffers"].GetKeyByIndex(i);
                break;
            }
            current += rateChange;
        }

        if (coffer==null) {
            Debug.Log("!! No drop chance. Pointer: " + pointer 
                + "; Range: [" + roomRange[0] + "," + roomRange[1] + "]");
            return false;
        }

        string path = "Prefabs/Coffers/" + coffer;
        cofferObject = Instantiate(Resources.Load<GameObject>(path));
        cofferObject.name = coffer;
        cofferObject.transform.parent = transform;

        BoxCollider2D col = cofferObject.GetComponent<BoxCollider2D>();
        // Shifts the object so the collider's bottom sits on position.y. A size.y of 2 and
        // offset.y of 0.3 put the object at y+0.7 and the collider centre at y+1.
        float y = position.y + col.size.y / 2 - col.offset.y;
        float x = position.x;

        cofferObject.transform.position = new Vector3(x, y, 0);

        return true;
    }

    /// <summary>
    /// Restores a saved coffer by name at the exact saved position and returns true; it also sets
    /// cofferObject, which InitItems then reads.
    /// </summary>
    private bool SpawnCoffer(string cofferShortName, Vector3 position) {
        string path = "Prefabs/Coffers/" + cofferShortName;
        cofferObject = Instantiate(Resources.Load<GameObject>(path));
        cofferObject.name = cofferShortName;
        cofferObject.transform.parent = transform;

        BoxCollider2D col = cofferObject.GetComponent<BoxCollider2D>();
        cofferObject.transform.position = position;

        return true;
    }

    private GameObject SpawnItem(Vector3 pos) {
        string item = items[UnityEngine.Random.Range(0, items.Length)];
        return SpawnItem(item, pos);
    }

    /// <summary>
    /// Uses the same bottom alignment as SpawnCoffer, with the item's first child BoxCollider2D
    /// resting on pos.y. Each call adds one to currentItemsCount.
    /// </summary>
    private GameObject SpawnItem(string itemShortName, Vector3 pos) {
        string path = "Prefabs/BrokenItems/" + itemShortName;
        GameObject itemObj = Instantiate(Resources.Load<GameObject>(path));
        itemObj.name = itemShortName;
        itemObj.transform.parent = itemsGroup;
        BoxCollider2D col = itemObj.GetComponentInChildren<BoxCollider2D>();
        Vector2 iSize = col.size;
        float y = pos.y + col.size.y / 2 - col.offset.y;
        float x = pos.x;

        itemObj.transform.position = new Vector3(x, y, 0);
        currentItemsCount++;
        return itemObj;
    }

    /// <summary>
    /// Spawns count enemies. All share the given name, or each is drawn uniformly from a random
    /// list sized by room distance and a third of the larger room dimension. UpdateSpawnPosition
    /// then places each one. Returns the enemy only when count is 1, otherwise null.
    /// </summary>
    public GameObject SpawnEnemiesByData(JsonData spawnData) {
        int count = (int)spawnData["count"];
        int distance = Mathf.Max(Mathf.Abs(roomData.xLevel), Mathf.Abs(roomData.yLevel));
        List<string> enemiesList = new List<string>();
        if (spawnData.ContainsKey("name")) {
            for (int i = 0; i < count; i++) {
                enemiesList.Add(spawnData["name"].ToString());
            }
        } else { 
            enemiesList = ConfigManager.instance.GetRandomEnemiesListOnRoom(roomData.name, distance, Mathf.Max(roomData.width/3, roomData.height/3), count);
        }
        GameObject newEnemyObj = null;

        List<Collider2D> listCanPutFlatforms = GetListFlatformsCanPutEnemy();
        for (int i = 0; i < count; i++) {
            string enemyName = enemiesList[UnityEngine.Random.Range(0, enemiesList.Count)];
            GameObject enemyObj = SpawnEnemy(enemyName, Vector3.zero);
            if (enemyObj != null) {
                UpdateSpawnPosition(enemyObj, roomData.enemyPositions, listCanPutFlatforms);
                newEnemyObj = enemyObj;
            }
        }

        if (count == 1) {
            return newEnemyObj;
        }
        return null;
    }

    /// <summary>
    /// For a room with saved activities, restores each one's state, then may add one pending
    /// ChallengerChest. A fresh room instead spawns pending entries from the shared Map
    /// activitiesList at chess positions. It then places the Safe or SafePassword assigned to this
    /// room.
    /// </summary>
    void InitActivities() {
        int count = 0;
        int loopCount = 0;

        if (roomData.activities != null) {
            // A saved activities value that is not an array ends the method without placing
            // anything.
            if (!roomData.activities.IsArray) return;
            for (int i = 0; i < roomData.activities.Count; i++) {
                JsonData activityData = roomData.activities[i];
                string activityName = (string)activityData["name"];

                Vector3 pos = ParsePosition((string)activityData["position"]);
                GameObject activity = SpawnActivity(activityName, pos, false);

                // Saved state is restored by kind. DarkRift only logs its position. Objects with
                // LifeUnit restore HauntedObject.isClosed and, when open, their health. Everything
                // else restores InteractObject.isInteracted.
                if (activityName.Contains("DarkRift")) {
                    Debug.Log("DarkRift pos : " + pos);
                } else if (activity.GetComponent<LifeUnit>() != null) {
                    activity.GetComponent<HauntedObject>().isClosed = (bool)activityData["isClosed"];
                    if (!activity.GetComponent<HauntedObject>().isClosed) {
                        activity.GetComponent<LifeUnit>().SetHealth((float)(double)activityData["health"]);
                    }
                } else {
                    activity.GetComponent<InteractObject>().isInteracted = (bool)activityData["isInteracted"];
                    // A Safe or SafePassword stays active only in the room recorded in crSafeRoom
                    // or crPassRoom, and the first room seen is recorded. In any other room it is
                    // moved under activitiesGroup and hidden.
                    if (activityName == "Safe") {
                        if (GameManager.instance.crSafeRoom == null || GameManager.instance.crSafeRoom == roomData) {
                            activity.SetActive(true);
                            GameManager.instance.crSafeRoom = roomData;
                        } else {
                            Debug.Log("HIDE SAFE");
                            activity.transform.parent = activitiesGroup;
                            activity.SetActive(false);
                        }
                    }
                    if (activityName == "SafePassword") {
                        if (GameManager.instance.crPassRoom == null || GameManager.instance.crPassRoom == roomData) {
                            activity.SetActive(true);
                            GameManager.instance.crPassRoom = roomData;
                        } else {
                            Debug.Log("HIDE PASS");
                            activity.transform.parent = activitiesGroup;
                            activity.SetActive(false);
                        }
                    }
                    if (activity.GetComponent<DiaryPaper>() != null) {
                        activity.GetComponent<DiaryPaper>().pageData = activityData["pageData"];
                    }
                }
            }

            // A saved room can add at most one ChallengerChest. Entries matching inputActivities
            // are passed over. The first ChallengerChest with a free chess position outside
            // ventilation rooms is spawned and removed from the list, and the loop stops.
            // loopCount caps the loop at 1000 passes.
            while (count < Map.instance.activitiesList.Count) {
                if (GameManager.instance.CheckContainString(inputActivities, Map.instance.activitiesList[count])) {
                    count++;
                } else {
                    if (Map.instance.activitiesList[count].Contains("ChallengerChest") && !instance.roomData.name.Contains("Ventilation")) {
                        bool isDoorFull;
                        Vector3 position = GetRandomChessPosition(true, out isDoorFull);
                        if (!isDoorFull) {
                            string type = Map.instance.activitiesList[count];
                            GameObject activity = SpawnActivity(type, position, false);
                            Debug.Log("SPAWN : " + type);
                            GameManager.instance.ResetActChanceCount(type);
                            Map.instance.activitiesList.RemoveAt(count);
                            break;
                        }
                    }
                    count++;
                }
                loopCount++;
                if (loopCount == 1000) {
                    Debug.LogError("Loop forever");
                    break;
                }
            }

            return;
        }

        Debug.Log("BREAKABLE COUNT : " + roomData.breakableItemPositions.Count);
        Debug.Log("CHESS COUNT : " + roomGen.chessPositions.Count);

        count = 0;
        loopCount = 0;
        // An entry either stays in the list, with count moving on, or is spawned and removed, with
        // count unchanged because the next entry shifts into its place. For [A, X, B], where X
        // matches inputActivities and positions are free, A and B spawn and [X] remains.
        while (count < Map.instance.activitiesList.Count) {
            if (GameManager.instance.CheckContainString(inputActivities, Map.instance.activitiesList[count])) {
                count++;
            } else if (Map.instance.activitiesList[count].Contains("ChallengerChest")) {
                if (!instance.roomData.name.Contains("Ventilation")) {
                    bool isDoorFull;
                    Vector3 position = GetRandomChessPosition(true, out isDoorFull);
                    if (!isDoorFull) {
                        GameObject activity = SpawnActivity(Map.instance.activitiesList[count], position, false);
                        Debug.Log("SPAWN : " + Map.instance.activitiesList[count]);
                        GameManager.instance.ResetActChanceCount(Map.instance.activitiesList[count]);
                        Map.instance.activitiesList.RemoveAt(count);
                    } else {
                        Debug.Log("isFULL - CANT SPAWN : " + Map.instance.activitiesList[count]);
                        count++;
                    }
                } else {
                    count++;
                }
            } else if (Map.instance.activitiesList[count].Contains("DiaryPage")) {
                if (ConfigManager.InventoryPlayerConfig["diary"].Count > 0) {
                    // DiaryPage entries spawn only while the saved diary list is non-empty, as
                    // DiaryPage1 to DiaryPage5 chosen at random. The chance counter is reset under
                    // the unsuffixed name.
                    int ran = UnityEngine.Random.Range(1, 6);
                    bool isDoorFull;
                    Vector3 position = GetRandomChessPosition(true, out isDoorFull);
                    if (!isDoorFull) {
                        GameObject activity = SpawnActivity(Map.instance.activitiesList[count] + ran, position, false);
                        GameManager.instance.ResetActChanceCount(Map.instance.activitiesList[count]);
                        Map.instance.activitiesList.RemoveAt(count);
                    } else {
                        Debug.Log("isFULL - CANT SPAWN : " + Map.instance.activitiesList[count]);
                        count++;
                    }
                } else {
                    Debug.Log("All diaries are read");
                    count++;
                }
            } else {
                bool isDoorFull;

                Vector3 position = GetRandomChessPosition(true, out isDoorFull);
                if (!isDoorFull) {
                    GameObject activity = SpawnActivity(Map.instance.activitiesList[count], position, false);
                    GameManager.instance.ResetActChanceCount(Map.instance.activitiesList[count]);
                    Map.instance.activitiesList.RemoveAt(count);
                } else {
                    Debug.Log("isFULL - CANT SPAWN : " + Map.instance.activitiesList[count]);
                    count++;
                }
            }
            loopCount++;
            if (loopCount == 1000) {
                Debug.LogError("Loop forever");
                break;
            }
        }

        //Safe & SafePassword
        for (int i = 0; i < GameManager.instance.safeRoomDatas.Length; i++) {
            // safeRoomDatas and passRoomDatas are paired by index. Whichever room of a pair is
            // visited first sets both crSafeRoom and crPassRoom, and later the object stays active
            // only in the recorded room. SafePassword is placed one unit above its position, and
            // isFullChessPos records whether positions ran out.
            var safeData = GameManager.instance.safeRoomDatas[i];
            if (roomData == safeData) {
                Debug.Log("Spawn SAFE");
                bool isDoorFull;
                Vector3 position = GetRandomChessPosition(true, out isDoorFull, true);
                roomData.isFullChessPos = isDoorFull;
                if (!isDoorFull) {
                    GameObject activity = SpawnActivity("Safe", position, false);
                    if (GameManager.instance.crSafeRoom == null) {
                        GameManager.instance.crSafeRoom = roomData;
                        GameManager.instance.crPassRoom = GameManager.instance.passRoomDatas[i];
                    } else if (GameManager.instance.crSafeRoom == roomData) {
                        activity.SetActive(true);
                    } else {
                        activity.transform.parent = activitiesGroup;
                        activity.SetActive(false);
                        Debug.Log("HIDE SAFE");
                    }
                } else {
                    Debug.Log("CAN'T SPAWN SAFE");
                }
            } else if (instance.roomData == GameManager.instance.passRoomDatas[i]) {
                Debug.Log("Spawn PASS");
                bool isDoorFull;
                Vector3 position = GetRandomChessPosition(true, out isDoorFull, true);
                roomData.isFullChessPos = isDoorFull;
                if (!isDoorFull) {
                    GameObject activity = SpawnActivity("SafePassword", position + Vector3.up, false);
                    if (GameManager.instance.crPassRoom == null) {
                        GameManager.instance.crPassRoom = roomData;
                        GameManager.instance.crSafeRoom = GameManager.instance.safeRoomDatas[i];
                    } else if (GameManager.instance.crPassRoom == roomData) {
                        activity.SetActive(true);
                    } else {
                        activity.transform.parent = activitiesGroup;
                        activity.SetActive(false);
                        Debug.Log("HIDE PASSCODE");
                    }
                } else {
                    Debug.Log("CAN'T SPAWN PASS");
                }

            }
        }
    }

    /// <summary>
    /// Splits the bottom bound into two colliders around a gap of HOLE_WIDTH centred on pos.x; the
    /// Bottom object must carry exactly one BoxCollider2D beforehand. Offsets are relative to the
    /// collider centre at size.x/2. With size.x 20, pos.x 8 and width 2, the parts span 0 to 7 and
    /// 9 to 20 in room x.
    /// </summary>
    public void createHole(Vector3 pos, float HOLE_WIDTH) {
        bounds.FindChild("Bottom").gameObject.AddComponent<BoxCollider2D>();
        BoxCollider2D[] cols = bounds.FindChild("Bottom").GetComponents<BoxCollider2D>();
        cols[0].size = new Vector2(pos.x - HOLE_WIDTH / 2, 1);
        cols[0].offset = new Vector2(cols[0].size.x / 2 - size.x / 2, 0);
        cols[1].size = new Vector2(size.x - pos.x - HOLE_WIDTH / 2, 1);
        cols[1].offset = new Vector2(pos.x + HOLE_WIDTH / 2 + cols[1].size.x / 2 - size.x / 2, 0);
    }

    //Region: INIT ENEMIES
    EnemyInstance InitEnemyByData(JsonData enemyData) {
        // Respawns one saved enemy at its saved position with its saved health, its coin total if
        // present, its levelTypeName and its index. The index ties it back to
        // roomData.startEnemies.
        string enemyName = (string)enemyData["name"];
        Vector3 pos = ParsePosition((string)enemyData["position"]);

        float health = (float)(double)enemyData["health"];
        int index = (int)enemyData["index"];
        GameObject obj = SpawnEnemy(enemyName, pos);
        obj.GetComponent<LifeUnit>().SetHealth(health);

        CoinCollector c = obj.GetComponentInChildren<CoinCollector>();
        if (c != null) {
            if (enemyData.ContainsKey("coinCollector")){
                c.totalCoin = (int)enemyData["coinCollector"];
            }
        }

        EnemyInstance ei = obj.GetComponent<EnemyInstance>();
        ei.levelTypeName = (string)enemyData["levelTypeName"];
        ei.index = index;

        return ei;
    }

    /// <summary>
    /// Inited rooms with saved enemies get them back, plus start enemies that are not alive and
    /// died at least 600 seconds of Time.time ago. Otherwise a random list is rolled and spawned,
    /// then sorted and moved onto enemyPositions or flatforms. The result is saved as the start
    /// enemies.
    /// </summary>
    void InitEnemies() {
        if (roomData.inited && roomData.enemies != null) {
            JsonData enemyDatas = null;

            enemyDatas = roomData.enemies;

            aliveEnemyIndexs.Clear();

            if (enemyDatas.IsArray) {
                for (int i = 0; i < enemyDatas.Count; i++) {
                    JsonData enemyData = enemyDatas[i];
                    EnemyInstance ei = InitEnemyByData(enemyData);
                    // Only non-negative indexes are recorded, each naming a slot in startEnemies.
                    if (ei.index >= 0) {
                        aliveEnemyIndexs.Add(ei.index);
                    }
                }
            }

            if (roomData.startEnemies != null && roomData.startEnemies.IsArray) {
                for (int i = 0; i < roomData.startEnemies.Count; i++) {
                    if (!aliveEnemyIndexs.Contains(i)) {
                        JsonData enemyData = roomData.startEnemies[i];
                        // A start enemy that is not alive and has no diedTime is not respawned.
                        // One that died at 100 s returns on any load at or after 700 s.
                        if (enemyData.ContainsKey("diedTime")) {
                            float time = (float)enemyData["diedTime"].ToFloat();
                            if (Time.time - time >= 600f) {
                                EnemyInstance ei = InitEnemyByData(enemyData);
                            }
                        }
                    }
                }
            }

        } else {
            // Room level and the area in cells divided by 9 go to the config lookup, which returns
            // the list along with count, max and min.
            int avgDis = roomData.level;
            int count, maxEnemy, minEnemy;
            List<string> enemiesList = ConfigManager.instance.GetRandomEnemiesListOnRoom(roomData.name, avgDis, roomData.width * roomData.height / 9f, out count, out maxEnemy, out minEnemy);
            bool firstTimeEnemy = false;
            int mainQuestIndex = (int)QuestManager.instance.mainQuestData["index"];
            int mainQuestSeq = (int)QuestManager.instance.mainQuestData["seq"];
            // At main-quest index 0, step 2, the roll is replaced by a single FirstEnemy. Input is
            // locked, and after 1 s time freezes for the FirstEnemy talk. The enemy is placed 4
            // times GetDirection units from the character at y 0.
            if (mainQuestIndex == 0 && mainQuestSeq == 2) {
                firstTimeEnemy = true;
                count = 1;
                enemiesList = new List<string>() { "FirstEnemy" };
                CharController.instance.ClearInput();
                CharController.instance.IncreaseLockControllerCount();
                GameManager.instance.StartDelay(1f, delegate {
                    Time.timeScale = 0;
                    CutSceneScreen.instance.PlayTalking("FirstEnemy");
                });
            }  else if (GameManager.instance.levelEditor) {
                count = 20;
                enemiesList = ConfigManager.instance.GetAllEnemiesList();
            }
            float minDistance = 3;
            List<GameObject> spawnedList = new List<GameObject>();
            for (int i = 0; i < count; i++) {
                // The initial x is random with a 3-unit margin on each side, at y 0. Except in the
                // first-enemy case, UpdateSpawnPosition replaces it below.
                float x = UnityEngine.Random.Range(minDistance, roomData.width * Map.blockSize - minDistance);
                Vector3 pos = Vector3.zero;
                pos.x = x;
                string enemyName = enemiesList[i];
                GameObject obj = SpawnEnemy(enemyName, pos);
                if (obj != null) {
                    if (firstTimeEnemy){
                        float enemyX = Character.instance.transform.position.x + 4 * Character.instance.GetDirection();
                        obj.transform.position = new Vector3(enemyX, 0, 0);
                    }
                    spawnedList.Add(obj); 
                    EnemyInstance ei = obj.GetComponent<EnemyInstance>();
                    // Index i links the enemy to its start slot, where OnEnemyDie later writes
                    // diedTime.
                    ei.index = i;
                }
            }

            if (!firstTimeEnemy) {
                // Campers sort first; the rest sort by collider width, widest first, so they claim
                // matching enemyPositions before narrower ones. Widths 2 and 1 compare as
                // 1.CompareTo(2) = -1, putting the width-2 enemy ahead.
                spawnedList.Sort(delegate (GameObject a, GameObject b) {
                    EnemyMovement em1 = a.GetComponent<EnemyMovement>();
                    EnemyAttacking ew1 = a.GetComponent<EnemyAttacking>();

                    EnemyMovement em2 = b.GetComponent<EnemyMovement>();
                    EnemyAttacking ew2 = b.GetComponent<EnemyAttacking>();

                    if (em1.isCamper) {
                        return -1;
                    }
                    if (em2.isCamper) {
                        return 1;
                    }

                    Vector2 ww1 = ((BoxCollider2D)b.GetComponent<Collider2D>()).size;
                    return ww1.x.CompareTo(((BoxCollider2D)a.GetComponent<Collider2D>()).size.x);
                });
                // Candidate flatforms are gathered once and shared by every enemy in the list.
                List<Collider2D> listCanPutFlatforms = GetListFlatformsCanPutEnemy();
                Debug.Log("ENEMY COUNT : " + spawnedList.Count);
                foreach (GameObject enemyObj in spawnedList) {
                    UpdateSpawnPosition(enemyObj, roomData.enemyPositions, listCanPutFlatforms);
                }
            }

            roomData.SaveStartEnemies();
        }
    }

    /// <summary>
    /// Returns FlatformTrigger colliders inside the room rectangle that carry a FlatformBase with
    /// no roomData. Vertical, Horizontal and DropSpike dynamic flatforms are excluded, as is
    /// anything overlapping a 10-by-10 box centred on the character.
    /// </summary>
    List<Collider2D> GetListFlatformsCanPutEnemy() {
        int layerMask = 1 << LayerMask.NameToLayer("FlatformTrigger");
        Vector3 characterPos = Character.instance.transform.position;
        // MinX, minY, maxX, maxY
        Collider2D[] flatforms = Physics2D.OverlapAreaAll(Vector2.zero, new Vector2(roomData.width * Map.blockSize, roomData.height * Map.blockSize), layerMask);
        Collider2D[] inCharacterArea = Physics2D.OverlapAreaAll(new Vector2(characterPos.x - 5f, characterPos.y - 5f), new Vector2(characterPos.x + 5f, characterPos.y + 5f), layerMask);
        List<Collider2D> listCanPutFlatforms = new List<Collider2D>();
        for (int i = 0; i < flatforms.Length; i++) {
            Transform colObj = flatforms[i].transform;
            FlatformBase flatform = colObj.GetComponent<FlatformBase>();
            DynamicFlatform dynFlatform = colObj.GetComponent<DynamicFlatform>();

            // Ignore last level flatforms
            if (flatform == null) {
                continue;
            }

            if (flatform.roomData != null) {
                continue;
            }

            if (dynFlatform != null && (dynFlatform.type == FlatformType.Vertical ||
                dynFlatform.type == FlatformType.Horizontal ||
                dynFlatform.type == FlatformType.DropSpike)) {
                continue;
            }

            bool nearCharacter = false;
            foreach (Collider2D col in inCharacterArea) {
                if (col == flatforms[i]) {
                    nearCharacter = true;
                    break;
                }
            }
            if (nearCharacter) {
                continue;
            }
            listCanPutFlatforms.Add(flatforms[i]);
        }

        return listCanPutFlatforms;
    }
    // END REGION INIT ENEMIES

    int enemyLevelMin = 0;
    int enemyLevelMax;
    /// <summary>
    /// The integer Random.Range excludes the maximum: min 2 and max 5 give 2, 3 or 4. Equal bounds
    /// return min.
    /// </summary>
    public int GetRandomEnemyLevel() {
        return UnityEngine.Random.Range(enemyLevelMin, enemyLevelMax);
    }

    // Talking Controller
    IEnumerator ShowTalking(float delay) {
        // Waits the delay in scaled time, then freezes time and plays the FirstEnemy talk.
        yield return new WaitForSeconds(delay);
        Time.timeScale = 0;
        CutSceneScreen.instance.PlayTalking("FirstEnemy");
    }

    /// <summary>
    /// Classifies the enemy's movement and attack from its component flags. It then moves the enemy
    /// to a random matching entry of roomData.enemyPositions. It falls back to a random allowed
    /// flatform when no entry matches or the chosen spot is within 10 units of the character.
    /// </summary>
    private void UpdateSpawnPosition(GameObject enemyObj, List<JsonData> enemySpawnerObjects, List<Collider2D> listCanPutFlatforms) {
        EnemyMovement enemyMovement = enemyObj.GetComponent<EnemyMovement>();
        EnemyAttacking enemyAttacking = enemyObj.GetComponent<EnemyAttacking>();

        EnemyMovementEnum movement = EnemyMovementEnum.Jump_Teleporter;
        EnemyAttackingEnum attack = EnemyAttackingEnum.Charger;
        // An enemy without EnemyMovement is destroyed and taken off currentEnemyCount.
        if (enemyMovement == null) {
            Destroy(enemyObj);
            Debug.Log("enemy destroyed because have not movement");
            currentEnemyCount--;
            return;
        }
        // Later flags override earlier ones. A pacer that is also a flyer counts as Flyer, a
        // shooter that lunges counts as Ranger, and Exploder, then Emiter, override any other
        // attack type.
        if (enemyMovement.isCamper) {
            movement = EnemyMovementEnum.Camper;
        }
        if (enemyMovement.isPacer) {
            movement = EnemyMovementEnum.Pacer;
        }
        if (enemyMovement.isFlyer) {
            movement = EnemyMovementEnum.Flyer;
        }
        if (enemyAttacking.isCharger) {
            attack = EnemyAttackingEnum.Charger;
        }
        if (enemyAttacking.isLunger) {
            attack = EnemyAttackingEnum.Lunger;
        }
        if (enemyAttacking.isTumbler) {
            attack = EnemyAttackingEnum.Tumbler;
        }
        if (enemyAttacking.isShooter && !enemyAttacking.isLunger) {
            attack = EnemyAttackingEnum.Shooter;
        }
        if (enemyAttacking.isShooter && enemyAttacking.isLunger) {
            attack = EnemyAttackingEnum.Ranger;
        }
        if (enemyAttacking.isExploder) {
            attack = EnemyAttackingEnum.Exploder;
        }
        if (enemyAttacking.isEmitter) {
            attack = EnemyAttackingEnum.Emiter;
        }

        List<JsonData> matchForInstanceList = new List<JsonData>();
        // Each position entry is matched as follows. An entry with a names list matches by object
        // name only. Otherwise a Camper entry matches Camper enemies, and movement 0 with
        // attacking 0 matches anything. Failing that, nonzero movement and attacking fields must
        // equal the enemy's values, with zero meaning any.
        foreach (JsonData data in roomData.enemyPositions) {
            bool isMatchForInstance = false;
            if (data.ContainsKey("names")) {
                JsonData names = data["names"];
                for (int i = 0; i < names.Count; i++) {
                    string name = (string)names[i];
                    if (name == enemyObj.name) {
                        isMatchForInstance = true;
                        break;
                    }
                }
            } 
            else if (movement == EnemyMovementEnum.Camper && (int)data["movement"] == (int)EnemyMovementEnum.Camper) {
                isMatchForInstance = true;
            } else if ((int)data["movement"] == 0 && (int)data["attacking"] == 0) {
                isMatchForInstance = true;
            } else {
                if ((int)data["movement"] == 0 && ((int)data["attacking"] != 0 &&
                    (int)data["attacking"] == (int)attack)) {
                    isMatchForInstance = true;
                }
                if ((int)data["attacking"] == 0 && ((int)data["movement"] != 0 &&
                    (int)data["movement"] == (int)movement)) {
                    isMatchForInstance = true;
                }
                if ((int)data["attacking"] != 0 && ((int)data["movement"] != 0 &&
                    (int)data["movement"] == (int)movement && (int)data["attacking"] == (int)attack)) {
                    isMatchForInstance = true;
                }
            }
            if (isMatchForInstance) {
                matchForInstanceList.Add(data);
            }
        }
        
        bool isHasPosition = false;
        // A chosen entry is consumed even when its spot is rejected: it leaves enemyPositions and
        // its spawned count rises. A spot within 10 units of the character falls through to the
        // flatform fallback.
        if (matchForInstanceList.Count > 0) {
            int i = UnityEngine.Random.Range(0, matchForInstanceList.Count);
            Vector3 pos = ParsePosition((string)matchForInstanceList[i]["position"]);
            enemyObj.transform.position = ParsePosition((string)matchForInstanceList[i]["position"]);
            roomData.enemyPositions.Remove(matchForInstanceList[i]);
            matchForInstanceList[i]["spawned"] = (int)matchForInstanceList[i]["spawned"] + 1;
            float dis = Vector3.Distance(enemyObj.transform.position, Character.instance.transform.position);
            isHasPosition = true;
            if (dis <= 10) {
                isHasPosition = false;
            }
        }
        if (!isHasPosition) {
            Vector3 pos = Vector3.zero;

            // Fallback: a random allowed flatform, with x at least 0.5 inside each end of its
            // collider width measured from its transform x, and y 0.1 above its top. With no
            // flatform, x is random and y is 3.
            if (listCanPutFlatforms.Count > 0) {
                Collider2D box2D = listCanPutFlatforms[UnityEngine.Random.Range(0, listCanPutFlatforms.Count)];
                BoxCollider2D flatformCol = (BoxCollider2D)box2D;
                pos = new Vector3(UnityEngine.Random.Range(0.5f, flatformCol.size.x - 0.5f) + flatformCol.transform.position.x, GetTopY(flatformCol) + 0.1f, 0);
            } else {
                pos = new Vector3(UnityEngine.Random.Range(1f, roomData.width * Map.blockSize-1), 3, 0);
                Debug.Log("Not Enough Enemy Positions");
            }
            enemyObj.transform.position = pos;
        }
    }

    public GameObject SpawnEnemy(string enemyName, Vector3 position, Action<GameObject> OnDie) {
        return SpawnEnemy(enemyName, position, 0, -1, OnDie);
    }

    public GameObject SpawnEnemy(string enemyName, Vector3 position) {
        return SpawnEnemy(enemyName, position, 0, -1, null);
    }

    /// <summary>
    /// Loads Enemies/&lt;name&gt;, rejecting prefabs without a Collider2D, and spawns it under
    /// enemiesGroup. It counts the enemy, raises onEnemySpawns, and sets level, death callback and
    /// sorting order. Level -1 means random in generated rooms and 0 in static ones. Other levels
    /// pick a random levelTypeName from that row of enemyLevelsConfig, clamped to the last row: 5
    /// rows and level 7 use row 4.
    /// </summary>
    public GameObject SpawnEnemy(string enemyName, Vector3 position, float health, int level, Action<GameObject> OnDie = null) {
        GameObject enemySource = Resources.Load("Enemies/" + enemyName) as GameObject;
        if (enemySource == null) {
            Debug.LogError("Missiong enemy prefab " + enemyName);
            return null;
        }
        if (enemySource.GetComponent<Collider2D>() == null) {
            Debug.LogError("Missiong enemy component " + enemyName);
            return null;
        }

        GameObject obj = Instantiate(enemySource);
        obj.transform.parent = enemiesGroup;
        obj.transform.position = position;
        obj.name = enemyName;

        ++currentEnemyCount;
        if (EventManager.instance.onEnemySpawns != null) {
            EventManager.instance.onEnemySpawns(enemyName);
        }
        EnemyInstance ei = obj.GetComponent<EnemyInstance>();
        if (ei != null) {
            ei.oldHealth = health;
            if (level == -1) {
                if (!roomData.isStatic) {
                    ei.level = GetRandomEnemyLevel();
                } else {
                    ei.level = 0;
                }
            } else {
                JsonData levelCfg = ConfigManager.enemyLevelsConfig[level < ConfigManager.enemyLevelsConfig.Count ? level : ConfigManager.enemyLevelsConfig.Count - 1];
                string levelTypeName = (string)levelCfg[UnityEngine.Random.Range(0, levelCfg.Count)];
                ei.levelTypeName = levelTypeName;
                ei.level = level;
            }
            ei.OnDie = OnDie;
            ei.sortingOrder = GetCurrentEnemySortingOrder();
        }
		
		// The quest update runs for every successful spawn, including enemies without an
		// EnemyInstance.
		QuestManager.instance.UpdateActionSpawnEnemy();
        return obj;
    }

    /// <summary>
    /// Hands out freed orders first, oldest first. After 0, 1 and 2 are given and the enemy holding
    /// 1 dies, the next spawn gets 1 and the one after gets 3.
    /// </summary>
    int GetCurrentEnemySortingOrder() {
        int value = 0;
        if (enemySortingOrderIndexs.Count == 0) {
            value = enemyShortingOrderIndex;
            enemyShortingOrderIndex++;
        } else {
            value = enemySortingOrderIndexs[0];
            enemySortingOrderIndexs.RemoveAt(0);
        }
        return value;
    }

    /// <summary>
    /// Returns the order to the pool and, for start enemies, stamps Time.time as diedTime, which
    /// InitEnemies compares against the 600-second respawn delay.
    /// </summary>
    public void OnEnemyDie(EnemyInstance eInstance) {
        enemySortingOrderIndexs.Add(eInstance.sortingOrder);
        if (eInstance.index>=0) {
            roomData.startEnemies[eInstance.index]["diedTime"] = Time.time;
        }
    }

    /// <summary>
    /// Loads the prefab through Resources ahead of the fight; the returned object is not kept.
    /// </summary>
    public void PreloadEnemeyAsset(string enemyName) {
        GameObject enemySource = Resources.Load("Enemies/" + enemyName) as GameObject;
        Debug.Log("pre load enemnmy " + enemyName);
    }

    /// <summary>
    /// With haveRoomType, the room name is appended, so RatHole becomes RatHole_&lt;room name&gt;.
    /// The object is left without a parent and active. Returns null when no prefab exists.
    /// </summary>
    public GameObject SpawnActivity(string activityName, Vector3 position, bool haveRoomType = false) {
        if (haveRoomType)
        {
            activityName = activityName + "_"+roomData.name;
        }
        GameObject activitySource = Resources.Load("Activities/" + activityName) as GameObject;
        if (activitySource == null) {
            Debug.LogError("Missing activity prefab " + activityName);
            return null;
        }
        GameObject obj = Instantiate(activitySource);
        obj.transform.position = position;
        obj.name = activityName;
        return obj;
    }

    /// <summary>
    /// Like SpawnEnemy but loads from Enemies/Bosses, with no counting, level or sorting order.
    /// Returns null when the prefab is missing.
    /// </summary>
    public GameObject SpawnBoss(string bossName, Vector3 position) {
        GameObject bossSource = Resources.Load("Enemies/Bosses/" + bossName) as GameObject;
        if (bossSource == null) {
            Debug.LogError("Missiong enemy prefab " + bossName);
            return null;
        }
        GameObject obj = Instantiate(bossSource);
        obj.transform.parent = enemiesGroup;
        obj.transform.position = position;
        obj.name = bossName;
        return obj;
    }
    // Portals
    void InitPortals() {
        // Each door's offset from the room in map cells decides how it is handled. Doors above or
        // below are registered with RoomGen as top (1) or bottom (0) doors, and only doors on the
        // same row get a portal object. A room at posX 10 and a door at posX 12 put the portal at
        // local x of 2 blocks; negative x is clamped to 0.
        portals = new List<RoomPortal>();
        foreach (DoorData door in roomData.doors) {
            int x = door.posX - roomData.posX;
            int y = door.posY - roomData.posY;

            if (roomGen) {
                if (y > 0) {
                    roomGen.addDoor(x, 1);
                }
                if (y < 0) {
                    roomGen.addDoor(x, 0);
                }
            }

            if (y != 0) {
                continue;
            }

            GameObject portalObj = null;
            if (portalObj == null) {
                portalObj = Instantiate(portalPref);
            }
            portalObj.transform.parent = transform;
            float posX = (door.posX - roomData.posX) * Map.blockSize;
            if (posX<0) {
                posX = 0;
            }

            float posY = (door.posY - roomData.posY) * Map.blockSize;
            portalObj.transform.localPosition = new Vector3(posX, posY, 0);
            portalObj.name = "Portal";
            RoomPortal portal = portalObj.GetComponent<RoomPortal>();
            if (portal == null) {
                portal = portalObj.AddComponent<RoomPortal>();
            }
            portal.doorData = door;
            // nextRoom is whichever end of the door is not this room.
            portal.nextRoom = door.from == roomData ? door.to : door.from;
            portals.Add(portal);
        }
    }

    /// <summary>
    /// Gives an existing portal the open-GUI prefab.
    /// </summary>
    private void InitExistPortal(RoomPortal portal) {
        portal.openGUIPref = portalOpenGUIPref;
    }

    /// <summary>
    /// Sizes four 1-unit-thick colliders so each lies just outside the rectangle from (0,0) to
    /// size. They are registered in roomGen.currentCols as L, B, R and T, and each gets a
    /// FlatformBase with the room's floor material. Dictionary.Add throws on a repeated key, so
    /// this must run once per RoomGen. Ventilation rooms skip it.
    /// </summary>
    private void InitBoundColliders() {
        if (roomData is VentilationData) {
            return;
        }
        BoxCollider2D leftC = bounds.FindChild("Left").GetComponent<BoxCollider2D>();
        leftC.size = new Vector2(1, size.y);
        leftC.transform.position = new Vector3(-leftC.size.x/2, leftC.size.y/2, 0);
        roomGen.currentCols.Add("L", leftC);

        BoxCollider2D bottomC = bounds.FindChild("Bottom").GetComponent<BoxCollider2D>();
        bottomC.size = new Vector2(size.x, 1);
        bottomC.transform.position = new Vector3(bottomC.size.x / 2, -bottomC.size.y / 2, 0);
        roomGen.currentCols.Add("B", bottomC);

        BoxCollider2D rightC = bounds.FindChild("Right").GetComponent<BoxCollider2D>();
        rightC.size = new Vector2(1, size.y);
        rightC.transform.position = new Vector3(rightC.size.x / 2 + size.x, rightC.size.y/2, 0);
        roomGen.currentCols.Add("R", rightC);

        BoxCollider2D topC = bounds.FindChild("Top").GetComponent<BoxCollider2D>();
        topC.size = new Vector2(size.x, 1);
        // The top collider's x uses the bottom width, which equals size.x, so both are centred on
        // the room.
        topC.transform.position = new Vector3(bottomC.size.x / 2, size.y+topC.size.y/2, 0);
        roomGen.currentCols.Add("T", topC);

        foreach (BoxCollider2D col in roomGen.currentCols.Values) {
            FlatformBase flatform = col.gameObject.GetOrAddComponent<FlatformBase>();
            flatform.fMat = RoomGen.FloorVarToFlatformMat(roomData.floorVar);
        }
    }

    /// <summary>
    /// Expects "w h" separated by one space; anything else gives Vector2.zero. float.Parse here
    /// uses the current culture.
    /// </summary>
    Vector2 ParseSize(string sizeStr) {
        string[] arr = sizeStr.Split(' ');
        if (arr.Length != 2) {
            return Vector2.zero;
        }
        return new Vector2(float.Parse(arr[0]), float.Parse(arr[1]));
    }

    /// <summary>
    /// Parts after the second are ignored.
    /// </summary>
    Vector3 ParsePosition(string str) {
        string original = str;
        string[] arr = original.Split(',');

        // Expects "x,y", for example "12.5,3". z is always 0, and float.Parse uses the invariant
        // culture.
        return new Vector3(float.Parse(arr[0], CultureInfo.InvariantCulture), float.Parse(arr[1], CultureInfo.InvariantCulture), 0);
    }

    void Update() {

    }

    /// <summary>
    /// Counts the lights currently on among every LightObject under lightsGroup, including nested
    /// ones.
    /// </summary>
    public int GetLightsOn() {
        int count = 0;
        foreach (LightObject light in lightsGroup.GetComponentsInChildren<LightObject>()) {
            if (light.status) {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Calls SetStatus with true as the second argument only on lights whose status differs.
    /// </summary>
    public void SetAllLightsStatus(bool status) {
        foreach (LightObject light in lightsGroup.GetComponentsInChildren<LightObject>()) {
            if (light.status != status) {
                light.SetStatus(status, true);
            }
        }
    }

    /// <summary>
    /// These edge helpers combine transform position, collider offset and half the size; transform
    /// scale and rotation are not applied.
    /// </summary>
    float GetTopY(BoxCollider2D box2D) {
        return box2D.transform.position.y + box2D.offset.y + box2D.size.y / 2;
    }

    float GetBottomY(BoxCollider2D box2D) {
        return box2D.transform.position.y + box2D.offset.y - box2D.size.y / 2;
    }

    float GetLeftX(BoxCollider2D box2D) {
        return box2D.transform.position.x + box2D.offset.x - box2D.size.x / 2;
    }

    float GetRightX(BoxCollider2D box2D) {
        return box2D.transform.position.x + box2D.offset.x + box2D.size.x / 2;
    }

    public Vector3 GetCenter(BoxCollider2D box2D) {
        return box2D.transform.position + new Vector3(box2D.offset.x, box2D.offset.y);
    }

    /// <summary>
    /// Returns a random breakable position, or Vector3.zero when none remain. With needRemove, it
    /// removes the pick unless it is the last one, so this method never empties the list.
    /// </summary>
    public Vector3 GetRandomBreakablePositionInRoom(bool needRemove) {
        if (roomData.breakableItemPositions.Count == 0) {
            return Vector3.zero;
        }
        int index = UnityEngine.Random.Range(0, roomData.breakableItemPositions.Count);
        Vector3 position = roomData.breakableItemPositions[index];
        if (needRemove && roomData.breakableItemPositions.Count>1) {
            roomData.breakableItemPositions.RemoveAt(index);
        }
        return position;
    }

    /// <summary>
    /// isFull is true when the list size did not change, meaning it held 0 or 1 entries or
    /// needRemove was false.
    /// </summary>
    public Vector3 GetRandomBreakablePositionInRoom(bool needRemove, out bool isFull) {
        int count = roomData.breakableItemPositions.Count;
        Vector3 position = GetRandomBreakablePositionInRoom(needRemove);
        isFull = roomData.breakableItemPositions.Count == count;
        if (isFull) {
            Debug.Log("FULL BREAKABLE POS!");
        }
        return position;
    }

    /// <summary>
    /// Draws from RoomGen's chess positions with the same keep-the-last rule. An empty pool falls
    /// back to a breakable position and removes it.
    /// </summary>
    public Vector3 GetRandomChessPosition(bool needRemove) {
        
        if (roomGen.chessPositions.Count == 0) {
            return GetRandomBreakablePositionInRoom(true);
        }
        int index = UnityEngine.Random.Range(0, roomGen.chessPositions.Count);
        Vector3 position = roomGen.chessPositions[index];
        if (needRemove && roomGen.chessPositions.Count>1) {
            roomGen.chessPositions.RemoveAt(index);
        }
        return position;
    }

    /// <summary>
    /// isFull is true when the chess pool did not shrink. Three positions leave 2 and give false; a
    /// single position is returned but kept, giving true.
    /// </summary>
    public Vector3 GetRandomChessPosition(bool needRemove, out bool isFull) {
        int count = roomGen.chessPositions.Count;
        Vector3 position = GetRandomChessPosition(needRemove);
        isFull = roomGen.chessPositions.Count == count;
        return position;
    }

    /// <summary>
    /// When the chess pool did not shrink, a breakable position is drawn instead, and isFull then
    /// reports whether that pool shrank.
    /// </summary>
    public Vector3 GetRandomChessPosition(bool needRemove, out bool isFull, bool getFromBreakable) {
        int count = roomGen.chessPositions.Count;
        Vector3 position = GetRandomChessPosition(needRemove);
        isFull = roomGen.chessPositions.Count == count;
        if (isFull) {
            position = GetRandomBreakablePositionInRoom(true, out isFull);
        }
        return position;
    }

    void OnDisable() {
    }

    void OnDestroy() {
    }
}
