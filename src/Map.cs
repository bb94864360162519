/*
 * Builds a house map on an integer grid and decides which room is loaded into the scene. Restart
 * clears the previous layout and grows rooms breadth-first from a base room through a queue. It
 * then adds extra side rooms and ventilation ducts, assigns boss rooms, spawns the start room and
 * picks pass and safe rooms. Every room, duct and door is registered cell by cell in one
 * dictionary keyed by row and column, and every placement test reads that dictionary, so cells are
 * claimed as soon as an object is created. Rooms are also bucketed by distance from the base and
 * by level, and the public query methods draw from those buckets.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using System.Linq;

/// <summary>
/// Generation state lives in instance fields and is rebuilt by Restart, while the layout constants
/// are static and shared through the class name.
/// </summary>
public class Map : MonoBehaviour {
    private const int roomWidthMax = 12;

    // reference to character
    public Character character;
    public MiniMap miniMap;
    /// <summary>
    /// Set in Start before Restart runs, because CreateDoor and the boss placement both reach the
    /// map through it.
    /// </summary>
    public static Map instance;
    /// <summary>
    /// Becomes true in Start; nothing in this class sets it back.
    /// </summary>
    public static bool inited = false;

    /// <summary>
    /// Scene-space sizes shared through the class; inside this class only blockSize is read, when
    /// sizing the highlighted boss cell on the minimap.
    /// </summary>
    public static float floorThickness = 0.77f;
    public static float wallThickness = 1.5f;
    public static float blockSize = 10f;
    public static float boundThickness = 5f;

    /// <summary>
    /// InitMap turns half of maxWidth times ConfigManager.blockWidth into the signed horizontal
    /// limits rightMaxX and leftMaxX.
    /// </summary>
    public float maxWidth = 10f;
    float maxHeight = 300f;

    public int[] roomHeights;

    public int areaMax = 36;

    /// <summary>
    /// Incremented by CreateRoomData for every room, extra rooms and the base included, but not for
    /// ducts. CreateRoomsOnMap compares it with roomCountMax, and GetMainRoomSize stops picking
    /// types at random once it reaches 5.
    /// </summary>
    int roomCount;
    /// <summary>
    /// Once roomCount reaches this, rooms taken from the queue stop growing neighbours and only get
    /// doors to rooms already touching them.
    /// </summary>
    int roomCountMax = 100;

    /// <summary>
    /// Horizontal limits recomputed by InitMap on every restart.
    /// </summary>
    float rightMaxX;
    float leftMaxX;

    /// <summary>
    /// The generated hub room, or the editor room in level-editor mode; several lookups and the
    /// duct and filler checks exclude it.
    /// </summary>
    public RoomData baseRoom;
    /// <summary>
    /// Room that InitStartRoom and LoadNextRoom spawn; assign it through SetStartRoom.
    /// </summary>
    public RoomData startRoom;
    public DoorData startDoor;

    // dic stores all rooms. We can access room by indexs: (i, j)
    Dictionary<string, object> mapDics = new Dictionary<string, object>();

    // list of rooms generated on map
    List<RoomData> waitingRooms = new List<RoomData>();

    // list of rooms openning gates
    List<RoomData> mainRooms = new List<RoomData>();
    /// <summary>
    /// Rooms grouped by distanceFromBase. Only UpdateRoomDistance fills it, so the base room and
    /// ducts never appear here.
    /// </summary>
    public Dictionary<int, List<RoomData>> roomDistances = new Dictionary<int, List<RoomData>>();
    /// <summary>
    /// Rooms grouped by their level value, each room listed once; boss placement and the
    /// level-based lookups read it.
    /// </summary>
    public Dictionary<int, List<RoomData>> roomLevels = new Dictionary<int, List<RoomData>>();

    /// <summary>
    /// Character start position; SetStartRoom resets it when no start room is set, and
    /// SpawnRoomFromData copies the character's z into it.
    /// </summary>
    public Vector3 spawnPosition;

    /// <summary>
    /// Scene object of the room being shown; LoadNextRoom destroys it before spawning the next one.
    /// </summary>
    GameObject currentRoomObject;

    float margin = 1;

    float corridorWidth = 0f;
    /// <summary>
    /// Count of rooms created per type name; CompateRoomCount reads it so type selection leans
    /// toward the least used types.
    /// </summary>
    Dictionary<string, int> roomsCountCurrent = new Dictionary<string, int>();

    /// <summary>
    /// Minimap legend colour per room type as a hex string, parsed by ConfigManager.ParseColorStr;
    /// types without an entry get no legend icon.
    /// </summary>
    public Dictionary<string, string> roomColors = new Dictionary<string, string>();

    public string testRoomName;
    public int testRoomSizeIndex;
    public float lastDoorRelativeOffsetX;
    public float lastDoorRelativeOffsetY;
    /// <summary>
    /// Incremented once for every door made by CreateDoor.
    /// </summary>
    public int lockedDoorCount;
    public bool isStartDoorCount;

    /// <summary>
    /// Instance must be set before Restart, because generation creates doors through it. After the
    /// first layout is built, the map object is scaled to a tenth and deactivated; the generated
    /// data stays in its fields.
    /// </summary>
    void Start() {
        if (miniMap) {
            miniMap.map = this;
        }

        instance = this;
        inited = true;
        InitRoomColors();
        Restart();

        transform.localScale = Vector3.one * 0.1f;
        gameObject.SetActive(false);
    }

    public List<string> activitiesList = new List<string>();

    /// <summary>
    /// Cleared on every Restart.
    /// </summary>
    public List<RoomData> initedRooms = new List<RoomData>();

    /// <summary>
    /// Builds the minimap legend. Each room type in roomsConfig from index 1 on that has an entry
    /// in roomColors gets one icon, tinted with that colour and labelled with the display name.
    /// </summary>
    void InitRoomColors() {
        roomColors["Base"] = "ffffff";
        roomColors["LivingRoom"] = "FFA500";
        roomColors["Corridor"] = "FFFF00";
        roomColors["Garden"] = "00FF00";
        roomColors["BathRoom"] = "6666FF";
        roomColors["BedRoom"] = "D3FFCE";
        roomColors["BabyRoom"] = "FFC3A0";
        roomColors["DiningRoom"] = "FF0000";
        roomColors["Garage"] = "008080";
        roomColors["TeenRoom"] = "800080";
        roomColors["Ventilation"] = "ffffff";

        // init icons on minimap effects
        for (int i = 1; i < ConfigManager.roomsConfig.Count; i++) {
            string roomName = ConfigManager.roomsConfig.GetKeyByIndex(i);
            if (!roomColors.ContainsKey(roomName)) continue;
            GameObject go = UIIngame.instance.mapIconObj;
            // Index 1 reuses the template icon already in the UI. Every later index instantiates a
            // copy under the icon container and resets its local scale to one, since assigning
            // transform.parent keeps the world scale.
            if (i > 1) {
                go = (GameObject) GameObject.Instantiate(go);
                go.transform.parent = UIIngame.instance.mapIconContainer;
                go.transform.localScale = Vector3.one;
            }
            string colorStr = "ffffff";
            if (roomColors.ContainsKey(roomName)) {
                colorStr = roomColors[roomName];
            }
            Color color = ConfigManager.ParseColorStr(colorStr);
            go.transform.FindChild("icon_sprite").GetComponent<UISprite>().color = color;
            go.transform.FindChild("icon_label").GetComponent<UILabel>().text = ConfigManager.GetDisplayRoomName(roomName);
        }
    }

    // create the map start here
    public void Restart() {

        // The shown room and the minimap are reset first, because InitMap adds every new room,
        // duct and door to the minimap. startRoom is cleared so SetStartRoom takes its first-room
        // branch and resets spawnPosition. Pass and safe rooms are chosen only for generated maps,
        // not for the editor room.
        if (Room.instance != null) {
            Destroy(Room.instance.gameObject);
            Room.instance = null;
        }

        initedRooms.Clear();
        if (miniMap) {
            miniMap.Reset();
        }

        InitMap();
        startRoom = null;
        if (startRoom == null) {
            SetStartRoom(baseRoom);
        }
        InitStartRoom();

        if (!GameManager.instance.levelEditor) {
            GetSafePassRooms();
        }
    }

    /// <summary>
    /// Clears every generation collection and the room counter, so a new layout inherits no cells,
    /// buckets or type counts from the last one.
    /// </summary>
    void InitMap() {
        // clear all collections
        waitingRooms.Clear();
        mainRooms.Clear();
        mapDics.Clear();
        roomDistances.Clear();
        roomsCountCurrent.Clear();
        roomLevels.Clear();

        roomCount = 0;
        // Example: maxWidth 10 and a blockWidth of 2 give limits of 10 and -10.
        rightMaxX = maxWidth * ConfigManager.blockWidth / 2f;
        leftMaxX = -maxWidth * ConfigManager.blockWidth / 2f;


        // The level editor gets one static room of the editor's size at the origin instead of a
        // generated layout, and it becomes baseRoom so the rest of Restart starts there.
        if (GameManager.instance.levelEditor) {
            LevelEditor levelEditor = GameManager.instance.GetComponent<LevelEditor>();
            RoomData roomData = CreateRoomData("Editor", 0, 0, levelEditor.roomWidth, levelEditor.roomHeight);
            roomData.isStatic = true;
            baseRoom = roomData;
        } else {
            // create base room as hub for all others
            CreateBaseRoom();
            // Runs after the base room is queued, because CreateRoomsOnMap grows the layout
            // outward from whatever is in waitingRooms.
            CreateRoomsOnMap();
        }
    }

    /// <summary>
    /// Removes and destroys the quest icon at index on the first minimap; the icons after it each
    /// move down one index.
    /// </summary>
    public void RemoveNPcInMap(int index) {
        GameObject iconGo = MiniMap.instances[0].questIcons[index];
        MiniMap.instances[0].questIcons.RemoveAt(index);
        Destroy(iconGo);
    }

    /// <summary>
    /// Fixed layout: a 7x3 corridor at column 15 joined to the base room by a door at column 14.
    /// With the base 14 wide at column 0, column 14 is its right border.
    /// </summary>
    void InitTestRoom() {
        RoomData toRoom = CreateRoomData("Corridor", 15, 0, 7, 3);
        ConnectDoor(14, 0, baseRoom, toRoom);
    }

    /// <summary>
    /// Fixed layout: a duct leaves the base toward the left, drops to row -24 and turns right, with
    /// three rooms joined to it by doors. Path points are the corners, and CreateVentilationData
    /// fills a three-cell band along each leg.
    /// </summary>
    void InitTestVen() {
        List<Position> paths = new List<Position>();
        paths.Add(new Position(-2, 0));
        paths.Add(new Position(-4, 0));
        paths.Add(new Position(-4, -24));
        paths.Add(new Position(0, -24));

        RoomData roomData = CreateRoomData("LivingRoom", -9, 0, 4, 5);
        RoomData roomData1 = CreateRoomData("LivingRoom", -9, -4, 4, 3);
        RoomData roomData2 = CreateRoomData("LivingRoom", -7, -28, 5, 3);

        VentilationData v1 = ApplyVentilation(paths, -1, 0, -5, 0, baseRoom, roomData);
        ConnectDoor(-5, -2, roomData1, v1);
        ConnectDoor(-4, -25, roomData2, v1);
    }

    /// <summary>
    /// Places a door cell and adds the door to both rooms' door lists; from and to only record
    /// which side the door was created from.
    /// </summary>
    public DoorData ConnectDoor(int posX, int posY, RoomData from, RoomData to) {
        DoorData doorData = CreateDoor(posX, posY);
        doorData.from = from;
        doorData.to = to;
        from.AddDoor(doorData);
        to.AddDoor(doorData);
        return doorData;
    }

    /// <summary>
    /// Breadth-first growth. Each queued room either spawns neighbours or, once the room cap is
    /// reached, only gets doors to existing neighbours, and is then moved to mainRooms. Rooms
    /// created meanwhile are appended to waitingRooms, so the loop runs until no new rooms appear.
    /// After that come extra rooms around every main room, ducts around the new extra rooms, ducts
    /// around the main rooms, and finally boss assignment.
    /// </summary>
    void CreateRoomsOnMap() {
        int n = 0;
        while (waitingRooms.Count > 0) {
            RoomData roomRoot = waitingRooms[0];
            if (roomCount < roomCountMax) {
                CreateNextRoomData(roomRoot);
            } else {
                // Base and Garden rooms never receive filler doors.
                if (!(roomRoot.name == "Base" || roomRoot.name == "Garden")) {
                    CheckFillDoorTop(roomRoot);
                    CheckFillDoorBottom(roomRoot);
                    CheckFillDoorLeft(roomRoot);
                    CheckFillDoorRight(roomRoot);
                }
            }

            waitingRooms.RemoveAt(0);
            mainRooms.Add(roomRoot);
            n++;
            // Hard cap on iterations, so generation ends even if rooms keep being queued.
            if (n == 1000) {
                Debug.Log("Loix cai gi day roi");
                break;
            }
        }

        // Emptied so that only the rooms created by the extra-room pass below end up in
        // waitingRooms.
        waitingRooms.Clear();


        // Extra rooms are tried on all four sides of each main room. CreateRoomData puts the new
        // rooms into waitingRooms, not mainRooms, so this foreach can keep enumerating.
        foreach (RoomData roomData in mainRooms) {
            if (!(roomData.name == "Base" || roomData.name == "Garden")) {
                FillExtraRoomTop((RoomData) roomData);
                FillExtraRoomLeft((RoomData) roomData);
                FillExtraRoomRight((RoomData) roomData);
                FillExtraRoomBottom((RoomData) roomData);
            }
        }

        // Ducts for the extra rooms. ApplyVentilation creates ducts and doors without calling
        // CreateRoomData, so waitingRooms is not changed while it is enumerated.
        foreach (RoomData roomData in waitingRooms) {
            if (!(roomData.name == "Base" || roomData.name == "Garden")) {
                FillVentilationLeft(roomData);
                FillVentilationRight(roomData);
                FillVentilationTop(roomData);
            }
        }

        // Ducts for the main rooms run after those of the extra rooms, so the cells already
        // claimed by those ducts make the finish checks fail here.
        foreach (RoomData roomData in mainRooms) {
            if (!(roomData.name == "Base" || roomData.name == "Garden")) {
                FillVentilationLeft(roomData);
                FillVentilationRight(roomData);
                FillVentilationTop(roomData);
            }
        }

        mainRooms.Clear();

        // init boss
        JsonData bossRoomsConfig = ConfigManager.GetMapNewConfig()["boss"];
        // Only the first seven boss entries of the config are considered.
        int num = 7;
        JsonData bosses = ConfigManager.instance.questData["main"]["huntedBosses"];
        for (int i = 0; i < num; i++) {
            JsonData bossConfig = bossRoomsConfig[i];
            string bossName = bossConfig["name"].ToString();
            string bossName1 = bossName.Replace("Room", string.Empty);
            // A boss already listed as hunted in the main quest data is not placed again. The
            // match uses the boss name with 'Room' removed.
            if (bosses.ContainsKey(bossName1)) {
                continue;
            }

            // Int Random.Range excludes the upper bound, so a distance entry of [3, 6] yields 3, 4
            // or 5. The search then walks levels from that value up to 9.
            int distance = UnityEngine.Random.Range((int)bossConfig["distance"][0], (int)bossConfig["distance"][1]);
            JsonData fromRoomsConfig = bossConfig["fromRooms"];
            for (int j = distance; j < 10; j++) {
                if (roomLevels.ContainsKey(j)) {
                    List<RoomData> suitRooms = new List<RoomData>();
                    foreach (RoomData roomData in roomLevels[j]) {
                        // Candidates are rooms at this level that have no boss yet and whose type
                        // is listed in the boss's fromRooms.
                        if (roomData.bossRoom == null && fromRoomsConfig.ContainsString(roomData.name)) {
                            suitRooms.Add(roomData);
                        }
                    }

                    // maybe this distance can't generate room => skip
                    if (suitRooms.Count > 0) {
                        // The first level that has a candidate gets the boss and the search stops.
                        // A level with no candidates moves the search on to the next level, while
                        // a level missing from roomLevels ends the search with no boss placed.
                        RoomData roomData1 = suitRooms[UnityEngine.Random.Range(0, suitRooms.Count)];
                        roomData1.bossRoom = bossName;
                        if (bossName == "TheMotherRoom") {
                            // For this boss, once the main quest index is past 18, its room is
                            // revealed on the minimap. It gets a quest icon and a yellow cell the
                            // size of the room whose alpha pulses between 0.4 and 0.2.
                            if (ConfigManager.InventoryPlayerConfig != null && (int)ConfigManager.InventoryPlayerConfig["quest"]["main"]["index"] > 18) {
                                instance.miniMap.GetRoomObjectByData(roomData1).gameObject.SetActive(true);
                                GameObject iconGo = GameManager.instance.CreateIconInMap(roomData1, "Icon_MainQuest");

                                GameObject cellGo = GameManager.instance.CreateIconInMap(roomData1, "white_cell");
                                UISprite cellSprite = cellGo.GetComponent<UISprite>();
                                // Size in cells times blockSize, minus one: a 5x3 room gives a 49
                                // by 29 sprite.
                                cellSprite.SetDimensions(roomData1.width * (int)blockSize - 1, roomData1.height * (int)blockSize - 1);
                                cellSprite.color = new Color(1, 1, 0, 0.3f);
                                TweenAlpha tweenAlpha = cellGo.AddComponent<TweenAlpha>();
                                tweenAlpha.from = 0.4f;
                                tweenAlpha.to = 0.2f;
                                tweenAlpha.duration = 0.5f;
                                tweenAlpha.style = UITweener.Style.PingPong;
                                cellGo.transform.parent = iconGo.transform;
                            }
                        }
                        break;
                    }
                } else {
                    break;
                }
            }

            // Only the rolled starting distance is checked here, so this warning says nothing
            // about whether a deeper level received the boss.
            if (!roomLevels.ContainsKey(distance)) {
                Debug.LogWarning("Khong tim dc room distance " + bossConfig.ToJson());
            }
        }
    }

    // create next rooms by checking their area
    void CreateNextRoomData(RoomData roomRoot) {
        // Handles the four sides in the order top, right, left, bottom. On each side there is a 40
        // percent chance to try an extra room first. If that is not tried or does not fit, a main
        // room is tried on the same side. Garden rooms fail every extra-room attempt and are never
        // given main neighbours, so they spawn nothing.
        float percentChance = 40;

        int leftCount = 4;
        for (int i = 0; i < 4; i++) {

            bool shouldExtendRoom = Random.Range(0f, 100f) < percentChance; // extend horizontally or vertically
            if (shouldExtendRoom) {
                if (i == 0) {
                    shouldExtendRoom = FillExtraRoomTop(roomRoot);
                }
                if (i == 1) {
                    shouldExtendRoom = FillExtraRoomRight(roomRoot);
                }
                if (i == 2) {
                    shouldExtendRoom = FillExtraRoomLeft(roomRoot);
                }
                if (i == 3) {
                    shouldExtendRoom = FillExtraRoomBottom(roomRoot);
                }
            }

            if (!shouldExtendRoom) {
                if (i == 0) {
                    if (!(roomRoot.name == "Garden")) {
                        CreateMainRoomTop(roomRoot);
                    }
                } else if (i == 1) {
                    if (!(roomRoot.name == "Garden")) {
                        CreateMainRoomRight(roomRoot);
                    }
                } else if (i == 2) {
                    if (!(roomRoot.name == "Garden")) {
                        CreateMainRoomLeft(roomRoot);
                    }
                } else if (i == 3) {
                    if (!(roomRoot.name == "Garden")) {
                        CheckMainRoomBottom(roomRoot);
                    }
                }
            }

            leftCount--;
        }
    }

    /// <summary>
    /// Scratch list of matching config indexes shared by GetMainRoomSize and GetExtraRoomSize; each
    /// call clears it first.
    /// </summary>
    List<int> roomIndexs = new List<int>();

    /// <summary>
    /// Chooses a main room type and size for a neighbour at the given grid levels. A config entry
    /// is kept only when its optional inclusive x and y ranges contain the levels. x is compared as
    /// an absolute value, so left and right mirror each other. With no match, name is null and both
    /// sizes are 0, which the callers treat as placing nothing.
    /// </summary>
    void GetMainRoomSize(RoomData roomRoot, int xLevel, int yLevel, out int roomWidth, out int roomHeight, out string name) {
        // A negative vertical level is checked as level 0.
        if (yLevel < 0) {
            yLevel = 0;
        }
        name = null;
        xLevel = Mathf.Abs(xLevel);
        roomIndexs.Clear();
        JsonData mainConfig = ConfigManager.GetMainRoomsConfig();
        for (int i = 0; i < mainConfig.Count; i++) {
            string mainName = mainConfig[i]["name"].ToString();
            // A Garden root can only lead to the first Garden entry.
            if (roomRoot.name == "Garden") {
                if (mainConfig[i]["name"].ToString() == "Garden") {
                    roomIndexs.Add(i);
                    break;
                }
            } else {
                // chan van hoa tren duoi phai
                if (yLevel == roomRoot.yLevel - 1) {
                    // Going one level down from the root never yields a Garden.
                    if (mainConfig[i]["name"].ToString() == "Garden") {
                        continue;
                    }
                }

                if (mainConfig[i].ContainsKey("x")) {
                    // Example: an entry with x [1, 3] accepts xLevel -2, checked as 2, and rejects
                    // 4.
                    int xMin = (int)mainConfig[i]["x"][0];
                    int xMax = (int)mainConfig[i]["x"][1];
                    if (xMin > xLevel || xMax < xLevel) continue;
                }
                if (mainConfig[i].ContainsKey("y")) {
                    int yMin = (int)mainConfig[i]["y"][0];
                    int yMax = (int)mainConfig[i]["y"][1];
                    if (yMin > yLevel || yMax < yLevel) continue;
                }

                roomIndexs.Add(i);
            }
        }

        // random it
        if (roomIndexs.Count == 0) {
            name = null;
            roomWidth = 0;
            roomHeight = 0;
            return;
        }

        int configIndex = 0;
        // For the first five rooms the type is random among the matches. After that the match with
        // the fewest rooms created so far wins, which spreads the types evenly. List.Sort is not
        // stable, so ties can come out in any order.
        if (roomCount >= 5) {
            roomIndexs.Sort((int a, int b) => {
                return CompateRoomCount(mainConfig, a,  b);
            });

            if (roomRoot.name == "Base") {
                Debug.Log(roomIndexs.Count);
            }

            configIndex = roomIndexs[0];
        } else {
            configIndex = roomIndexs[UnityEngine.Random.Range(0, roomIndexs.Count)];
        }
        name = (string)mainConfig[configIndex]["name"];

        // Each entry lists its sizes as strings such as '5x3'; one is drawn at random and split by
        // ParseRoomSize.
        JsonData sizesConfig = mainConfig[configIndex]["size"];
        int sizeIndex = 0;
        sizeIndex = UnityEngine.Random.Range(0, sizesConfig.Count);

        string roomSize = (string)sizesConfig[sizeIndex];
        ParseRoomSize(roomSize, out roomWidth, out roomHeight);
    }

    /// <summary>
    /// Filters the extra-room config the same way as GetMainRoomSize, but with no level clamp, no
    /// Garden rules and no random phase: the least created matching type is always chosen. At least
    /// one entry has to match, because the first sorted index is read directly.
    /// </summary>
    void GetExtraRoomSize(out int roomWidth, int xLevel, int yLevel, out int roomHeight, out string name) {
        xLevel = Mathf.Abs(xLevel);
        roomIndexs.Clear();
        JsonData extraConfig = ConfigManager.GetExtraRoomsConfig();
        for (int i = 0; i < extraConfig.Count; i++) {
            if (extraConfig[i].ContainsKey("x")) {
                int xMin = (int)extraConfig[i]["x"][0];
                int xMax = (int)extraConfig[i]["x"][1];
                if (xMin > xLevel || xMax < xLevel) continue;
            }
            if (extraConfig[i].ContainsKey("y")) {
                int yMin = (int)extraConfig[i]["y"][0];
                int yMax = (int)extraConfig[i]["y"][1];
                if (yMin > yLevel || yMax < yLevel) continue;
            }

            string mainName = extraConfig[i]["name"].ToString();
            if (mainName == "BedRoom") {

            }
            roomIndexs.Add(i);
        }

        roomIndexs.Sort((int a, int b) => {
            return CompateRoomCount(extraConfig, a,  b);
        });

        int index = roomIndexs[0];

        string mapCode = string.Empty;
        name = (string)extraConfig[index]["name"];
        JsonData sizesConfig = extraConfig[index]["size"];
        int sizeIndex = 0;
        sizeIndex = UnityEngine.Random.Range(0, sizesConfig.Count);
        string roomSize = (string)sizesConfig[sizeIndex];
        ParseRoomSize(roomSize, out roomWidth, out roomHeight);
    }

    /// <summary>
    /// Sort comparison of config indexes by how many rooms of each type exist. A type never created
    /// counts as 0, so it sorts first.
    /// </summary>
    int CompateRoomCount(JsonData roomTypeConfig, int a, int b) {
        string nameTypeA = (string)roomTypeConfig[a]["name"];
        string nameTypeB = (string)roomTypeConfig[b]["name"];
        int countA = 0;
        int countB = 0;
        if (roomsCountCurrent.ContainsKey(nameTypeA)) {
            countA = roomsCountCurrent[nameTypeA];
        }
        if (roomsCountCurrent.ContainsKey(nameTypeB)) {
            countB = roomsCountCurrent[nameTypeB];
        }
        return countA.CompareTo(countB);
    }

    // create a ventilation room on 2 doors
    VentilationData ApplyVentilation(List<Position> paths, int doorX, int doorY, int secondDoorX, int secondDoorY, RoomData roomRoot, RoomData nextRoom) {
        // Builds a duct along paths and joins both ends with doors: one from roomRoot at (doorX,
        // doorY) and one from nextRoom at the second door cell. A short duct may then get extra
        // side doors, and the duct copies roomRoot's grid levels. The duct is not queued and gets
        // no distance bucket.
        VentilationData ventilationData = CreateVentilationData("Ventilation", paths);

        DoorData roomDoor = CreateDoor(doorX, doorY);
        roomDoor.from = roomRoot;
        roomDoor.to = ventilationData;
        roomRoot.AddDoor(roomDoor);
        ventilationData.AddDoor(roomDoor);

        DoorData secondDoor = CreateDoor(secondDoorX, secondDoorY);
        secondDoor.from = nextRoom;
        secondDoor.to = ventilationData;
        nextRoom.AddDoor(secondDoor);
        ventilationData.AddDoor(secondDoor);

        CheckFillDoorVentilation(ventilationData);

        ventilationData.xLevel = roomRoot.xLevel;
        ventilationData.yLevel = roomRoot.yLevel;

        return ventilationData;
    }

    // mini ventilation
    void FillVentilationLeft(RoomData roomRoot) {
        // Tries to run a duct out of the room's left border, starting on one of the room's main
        // layer rows; the first random row is overwritten. The duct heads left for up to length
        // cells. It can end straight at a room there, or turn at a corner and run up or down. If
        // that vertical leg stays open, it turns once more and runs back to the right.
        int xStart = roomRoot.posX - 1;
        int yStart = UnityEngine.Random.Range(roomRoot.posY + roomRoot.height / 2, roomRoot.posY + roomRoot.height);
        yStart = roomRoot.posY + roomRoot.mainLayerYList[Random.Range(0, roomRoot.mainLayerYList.Count)];
        int secondDoorX;
        int secondDoorY;
        RoomData nextRoom;
        bool roomFound = false;
        List<Position> path = new List<Position>();
        // Example: with length 6 and xStart -1, columns -2 to -6 are scanned; if nothing is hit,
        // the corner is placed halfway, at column -4.
        int length = Random.Range(4, 8);

        int loopY = xStart - 1;
        path.Add(new Position(loopY, yStart));
        int n = loopY;
        for (; n > xStart - length; n--) {
            object roomObject = GetRoomDataFromMap(yStart, n);
            if (roomObject != null) {
                // Steps back to the last free column before the obstacle.
                n++;

                if (roomObject is RoomData) {
                    RoomData r = roomObject as RoomData;
                    // A straight finish is tried only when at least two free cells lie before the
                    // obstacle. It is checked again from the first cell, and on success the duct
                    // is built and the method returns.
                    if ((loopY - n) >= 1) {
                        roomFound = CheckVentilationFinishLeft(path, loopY, yStart, out secondDoorX, out secondDoorY, out nextRoom);
                        if (roomFound) {
                            ApplyVentilation(path, xStart, yStart, secondDoorX, secondDoorY, roomRoot, nextRoom);
                            return;
                        }
                    }
                }

                break;
            }
        }

        // No obstacle within length, so the corner goes halfway out.
        if (n == xStart - length) {
            n = xStart - length / 2;
        }

        // A corner needs at least one free column between it and the start. The direction of the
        // vertical leg is picked at random, and the other direction is tried if the first fails.
        if (n + 1 < xStart) {
            path.Add(new Position(n, yStart));
            bool prefTop = UnityEngine.Random.Range(0, 2) == 0;
            int rollbackX;
            int rollbackY;
            if (prefTop) {
                roomFound = CheckVentilationFinishTop(path, n, yStart, out secondDoorX, out secondDoorY, out nextRoom);
                if (!roomFound) {
                    roomFound = CheckVentilationFinishBottom(path, n, yStart, out secondDoorX, out secondDoorY, out nextRoom);
                }
            } else {
                roomFound = CheckVentilationFinishBottom(path, n, yStart, out secondDoorX, out secondDoorY, out nextRoom);
                if (!roomFound) {
                    roomFound = CheckVentilationFinishTop(path, n, yStart, out secondDoorX, out secondDoorY, out nextRoom);
                }
            }

            if (roomFound) {
                ApplyVentilation(path, xStart, yStart, secondDoorX, secondDoorY, roomRoot, nextRoom);
            } else {
                // The finish checks return -1000 coordinates when the leg was blocked. Otherwise
                // they return the open end of the leg, which becomes a second corner for a run
                // back to the right.
                if (secondDoorX == -1000) {
                    return;
                }

                path.Add(new Position(secondDoorX, secondDoorY));
                roomFound = CheckVentilationFinishRight(path, secondDoorX, secondDoorY, out secondDoorX, out secondDoorY, out nextRoom);
                if (roomFound) {
                    ApplyVentilation(path, xStart, yStart, secondDoorX, secondDoorY, roomRoot, nextRoom);
                }
            }
        }
    }

    /// <summary>
    /// Mirror of FillVentilationLeft: starts at the right border column, heads right, may turn up
    /// or down, and may turn back left at the end of the vertical leg.
    /// </summary>
    void FillVentilationRight(RoomData roomRoot) {
        int xStart = roomRoot.posX + roomRoot.width;
        int yStart = UnityEngine.Random.Range(roomRoot.posY + roomRoot.height / 2, roomRoot.posY + roomRoot.height);
        yStart = roomRoot.posY + roomRoot.mainLayerYList[Random.Range(0, roomRoot.mainLayerYList.Count)];
        int secondDoorX;
        int secondDoorY;
        RoomData nextRoom;
        bool roomFound = false;
        List<Position> path = new List<Position>();
        int length = Random.Range(4, 8);
        int loopY = xStart + 1;
        path.Add(new Position(loopY, yStart));
        int n = loopY;
        for (; n < xStart + length; n++) {
            object roomObject = GetRoomDataFromMap(yStart, n);
            if (roomObject != null) {
                n--;

                if (roomObject is RoomData) {
                    RoomData r = roomObject as RoomData;
                    if ((n - loopY) >= 1) {
                        roomFound = CheckVentilationFinishRight(path, loopY, yStart, out secondDoorX, out secondDoorY, out nextRoom);
                        if (roomFound) {
                            ApplyVentilation(path, xStart, yStart, secondDoorX, secondDoorY, roomRoot, nextRoom);
                            return;
                        }
                    }
                }

                break;
            }
        }

        // Example: with xStart 14 and length 5, columns 15 to 18 are scanned; with no hit the
        // corner goes to column 16.
        if (n == xStart + length) {
            n = xStart + length / 2;
        }

        if ((n - 1) > xStart) {
            path.Add(new Position(n, yStart));
            bool prefTop = UnityEngine.Random.Range(0, 2) == 0;
            int rollbackX;
            int rollbackY;
            if (prefTop) {
                roomFound = CheckVentilationFinishTop(path, n, yStart, out secondDoorX, out secondDoorY, out nextRoom);
                if (!roomFound) {
                    roomFound = CheckVentilationFinishBottom(path, n, yStart, out secondDoorX, out secondDoorY, out nextRoom);
                }
            } else {
                roomFound = CheckVentilationFinishBottom(path, n, yStart, out secondDoorX, out secondDoorY, out nextRoom);
                if (!roomFound) {
                    roomFound = CheckVentilationFinishTop(path, n, yStart, out secondDoorX, out secondDoorY, out nextRoom);
                }
            }

            if (roomFound) {
                ApplyVentilation(path, xStart, yStart, secondDoorX, secondDoorY, roomRoot, nextRoom);
            } else {
                if (secondDoorX == -1000) {
                    return;
                }
                path.Add(new Position(secondDoorX, secondDoorY));
                roomFound = CheckVentilationFinishLeft(path, secondDoorX, secondDoorY, out secondDoorX, out secondDoorY, out nextRoom);
                if (roomFound) {
                    ApplyVentilation(path, xStart, yStart, secondDoorX, secondDoorY, roomRoot, nextRoom);
                }
            }
        }
    }

    /// <summary>
    /// Tries a straight duct upward from a random column of the room's top border. A room that
    /// already has any door on its top border is skipped. There is no corner here, so if nothing is
    /// hit within length, or the finish check fails, no duct is made.
    /// </summary>
    void FillVentilationTop(RoomData roomRoot) {
        int xStart = UnityEngine.Random.Range(roomRoot.posX, roomRoot.posX + roomRoot.width);
        int yStart = roomRoot.posY + roomRoot.height;

        for (int j = roomRoot.posX; j < roomRoot.posX + roomRoot.width; j++) {
            object roomObject = GetRoomDataFromMap(yStart, j);
            if (roomObject is DoorData) {
                return;
            }
        }

        int secondDoorX;
        int secondDoorY;
        RoomData nextRoom;
        bool roomFound = false;
        List<Position> path = new List<Position>();
        int length = Random.Range(4, 8);
        int loopY = yStart + 1;
        path.Add(new Position(xStart, loopY));
        for (int n = loopY; n < loopY + length; n++) {
            object roomObject = GetRoomDataFromMap(n, xStart);
            if (roomObject != null) {
                n--;

                if (roomObject is RoomData) {
                    RoomData r = roomObject as RoomData;
                    if ((n - loopY) >= 1) {
                        roomFound = CheckVentilationFinishTop(path, xStart, loopY, out secondDoorX, out secondDoorY, out nextRoom);
                        if (roomFound) {
                            ApplyVentilation(path, xStart, yStart, secondDoorX, secondDoorY, roomRoot, nextRoom);
                            return;
                        }
                    }
                }

                break;
            }
        }
    }

    /// <summary>
    /// Walks up to n cells, 5 to 9, above (startX, startY) to find a room to end a duct in. It
    /// succeeds only when the first claimed cell is the bottom border row of a non-static room that
    /// is not Base or Garden. That cell must be at least two steps away, with startX inside the
    /// room's columns. Any other first hit fails with -1000 coordinates. If every cell is empty, it
    /// fails but returns the open end of the leg, so the caller can turn there.
    /// </summary>
    bool CheckVentilationFinishTop(List<Position> paths, int startX, int startY, out int secondDoorX, out int secondDoorY, out RoomData nextRoom) {
        int n = UnityEngine.Random.Range(5, 10);
        nextRoom = null;
        for (int i = 1; i <= n; i++) {
            object roomObject = GetRoomDataFromMap(startY + i, startX);
            if (roomObject == null) continue;

            // Ducts are tested before rooms, because a duct is also a RoomData.
            if (roomObject is VentilationData) {
                secondDoorX = -1000; secondDoorY = -1000;
                return false;
            } else if (roomObject is RoomData) {
                RoomData r = roomObject as RoomData;
                if (i < 2 || r.isStatic) {
                    secondDoorX = -1000; secondDoorY = -1000;
                    return false;
                } else {
                    if (r.name == "Base" || r.name == "Garden") {
                        secondDoorX = -1000; secondDoorY = -1000;
                        return false;
                    }

                    // Example: startY 5 and a room at posY 10 put its border row 9 at i = 4; the
                    // door goes in row 9 and the path ends at row 8.
                    if ((r.posY - 1) == (startY + i)) {
                        if (startX >= r.posX && startX <= (r.posX + r.width - 1)) {
                            paths.Add(new Position(startX, startY + i - 1));

                            secondDoorX = startX;
                            secondDoorY = startY + i;
                            nextRoom = r;
                            return true;
                        } else {
                            secondDoorX = -1000; secondDoorY = -1000;
                            return false;
                        }
                    } else {
                        secondDoorX = -1000; secondDoorY = -1000;
                        return false;
                    }
                }
            } else {
                secondDoorX = -1000; secondDoorY = -1000;
                return false;
            }
        }

        secondDoorX = startX;
        secondDoorY = startY + n;
        return false;
    }

    /// <summary>
    /// Downward counterpart of CheckVentilationFinishTop. The hit cell must be the room's top
    /// border row, posY plus height, and a leg that would go below row 0 fails.
    /// </summary>
    bool CheckVentilationFinishBottom(List<Position> paths, int startX, int startY, out int secondDoorX, out int secondDoorY, out RoomData nextRoom) {
        int n = UnityEngine.Random.Range(5, 10);
        nextRoom = null;
        for (int i = 1; i <= n; i++) {
            if ((startY - i) < 0) {
                secondDoorX = -1000; secondDoorY = -1000;
                return false;
            }
            object roomObject = GetRoomDataFromMap(startY - i, startX);
            if (roomObject == null) continue;

            if (roomObject is VentilationData) {
                secondDoorX = -1000; secondDoorY = -1000;
                return false;
            } else if (roomObject is RoomData) {
                RoomData r = roomObject as RoomData;
                if (i < 2 || r.isStatic) {
                    secondDoorX = -1000; secondDoorY = -1000;
                    return false;
                } else {
                    if (r.name == "Base" || r.name == "Garden") {
                        secondDoorX = -1000; secondDoorY = -1000;
                        return false;
                    }

                    if ((r.posY + r.height) == (startY - i)) {
                        if (startX >= r.posX && startX <= (r.posX + r.width - 1)) {
                            paths.Add(new Position(startX, startY - i + 1));

                            secondDoorX = startX;
                            secondDoorY = startY - i;
                            nextRoom = r;
                            return true;
                        } else {
                            secondDoorX = -1000; secondDoorY = -1000;
                            return false;
                        }
                    } else {
                        secondDoorX = -1000; secondDoorY = -1000;
                        return false;
                    }
                }
            } else {
                secondDoorX = -1000; secondDoorY = -1000;
                return false;
            }
        }

        secondDoorX = startX;
        secondDoorY = startY - n;
        return false;
    }

    /// <summary>
    /// Leftward counterpart, with 7 to 9 steps and a minimum distance of three cells. The hit cell
    /// must be the room's right border column, and the room must accept a door there through
    /// CanAddDoor.
    /// </summary>
    bool CheckVentilationFinishLeft(List<Position> paths, int startX, int startY, out int secondDoorX, out int secondDoorY, out RoomData nextRoom) {
        int n = UnityEngine.Random.Range(7, 10);
        nextRoom = null;
        for (int i = 1; i <= n; i++) {
            object roomObject = GetRoomDataFromMap(startY, startX - i);
            if (roomObject == null) {
                continue;
            }

            if (roomObject is VentilationData) {
                secondDoorX = -1000; secondDoorY = -1000;
                return false;
            } else if (roomObject is RoomData) {
                RoomData r = roomObject as RoomData;
                if (i < 3 || r.isStatic) {
                    secondDoorX = -1000; secondDoorY = -1000;
                    return false;
                } else {
                    if (r.name == "Base" || r.name == "Garden") {
                        secondDoorX = -1000; secondDoorY = -1000;
                        return false;
                    }

                    if ((r.posX + r.width) == (startX - i) && r.CanAddDoor(startX - i + 1, startY)) {
                        paths.Add(new Position(startX - i + 1, startY));

                        secondDoorX = startX - i;
                        secondDoorY = startY;
                        nextRoom = r;
                        return true;
                    } else {
                        secondDoorX = -1000; secondDoorY = -1000;
                        return false;
                    }
                }
            } else {
                secondDoorX = -1000; secondDoorY = -1000;
                return false;
            }
        }

        secondDoorX = startX - n;
        secondDoorY = startY;
        return false;
    }

    /// <summary>
    /// Rightward counterpart. The hit cell must be the column just left of the room, and Base or
    /// Garden rooms are rejected before the distance and static checks.
    /// </summary>
    bool CheckVentilationFinishRight(List<Position> paths, int startX, int startY, out int secondDoorX, out int secondDoorY, out RoomData nextRoom) {
        int n = UnityEngine.Random.Range(7, 10);
        nextRoom = null;
        for (int i = 1; i <= n; i++) {
            object roomObject = GetRoomDataFromMap(startY, startX + i);
            if (roomObject == null) continue;

            if (roomObject is VentilationData) {
                secondDoorX = -1000; secondDoorY = -1000;
                return false;
            } else if (roomObject is RoomData) {
                RoomData r = roomObject as RoomData;
                if (r.name == "Base" || r.name == "Garden") {
                    secondDoorX = -1000; secondDoorY = -1000;
                    return false;
                }
                if (i < 3 || r.isStatic) {
                    secondDoorX = -1000; secondDoorY = -1000;
                    return false;
                } else {
                    if ((r.posX - 1) == (startX + i) && r.CanAddDoor(startX - i + 1, startY)) {
                        paths.Add(new Position(startX + i - 1, startY));

                        secondDoorX = startX + i;
                        secondDoorY = startY;
                        nextRoom = r;
                        return true;
                    } else {
                        secondDoorX = -1000; secondDoorY = -1000;
                        return false;
                    }
                }
            } else {
                secondDoorX = -1000; secondDoorY = -1000;
                return false;
            }
        }

        secondDoorX = startX + n;
        secondDoorY = startY;
        return false;
    }

    // create a room in left
    void CreateMainRoomLeft(RoomData roomRoot) {
        // Places a main room to the left, aligned with roomRoot's bottom row. The new room's right
        // border column is roomRoot's left border column, and the door sits in that shared column
        // on roomRoot's bottom row. If any footprint cell is taken, nothing is created.
        int xLevel = roomRoot.xLevel - 1;
        int yLevel = roomRoot.yLevel;
        int roomWidth = 0;
        int roomHeight = 0;
        string name;
        GetMainRoomSize(roomRoot, xLevel, yLevel, out roomWidth, out roomHeight, out name);
        if (name == null) return;

        int startY = roomRoot.posY;
        int endY = startY + roomHeight;
        // Example: a root at column 0 gives startX -2, so a 5-wide room spans columns -6 to -2 and
        // the door is at column -1.
        int startX = roomRoot.posX - 2;

        // The scan returns at the first claimed cell, so no partial room is made.
        for (int i = startX; i > (startX - roomWidth); i--) {
            bool shouldContinue = false;
            for (int j = startY; j < endY; j++) {
                if (GetRoomDataFromMap(j, i) != null) {
                    shouldContinue = true;
                    return;
                }
            }

            if (shouldContinue) break;
        }

        RoomData nextRoom = CreateRoomData(name, startX - roomWidth + 1, startY, roomWidth, roomHeight);
        DoorData nextDoor = CreateDoor(startX + 1, startY);

        nextDoor.from = roomRoot;
        nextDoor.to = nextRoom;
        roomRoot.AddDoor(nextDoor);
        nextRoom.AddDoor(nextDoor);
        nextRoom.xLevel = xLevel;
        nextRoom.yLevel = yLevel;
        UpdateRoomDistance(nextRoom, roomRoot);
    }

    /// <summary>
    /// Right-hand counterpart: the room starts two columns past the root's last column, and the
    /// door sits in the shared border column posX plus width.
    /// </summary>
    void CreateMainRoomRight(RoomData roomRoot) {
        int xLevel = roomRoot.xLevel + 1;
        int yLevel = roomRoot.yLevel;
        int roomWidth = 0;
        int roomHeight = 0;
        string name;
        GetMainRoomSize(roomRoot, xLevel, yLevel, out roomWidth, out roomHeight, out name);
        if (name == null) return;

        int startY = roomRoot.posY;
        int endY = startY + roomHeight;
        int startX = roomRoot.posX + roomRoot.width + 1;
        for (int i = startX; i < (startX + roomWidth); i++) {
            bool shouldContinue = false;
            for (int j = startY; j < endY; j++) {
                if (GetRoomDataFromMap(j, i) != null) {
                    shouldContinue = true;
                    return;
                }
            }

            if (shouldContinue) break;
        }
        RoomData nextRoom = CreateRoomData(name, startX, startY, roomWidth, roomHeight);
        DoorData nextDoor = CreateDoor(startX - 1, startY);

        nextDoor.from = roomRoot;
        nextDoor.to = nextRoom;
        roomRoot.AddDoor(nextDoor);
        nextRoom.AddDoor(nextDoor);
        nextRoom.xLevel = xLevel;
        nextRoom.yLevel = yLevel;
        UpdateRoomDistance(nextRoom, roomRoot);
    }

    /// <summary>
    /// Places a main room above roomRoot, never above the base room. As named here, yStart is the
    /// door column and xStart is the new room's bottom row, one above the root's top border. The
    /// free run of columns around the door at that height is measured, and the room is shifted at
    /// random within it so the door is never in one of its end columns.
    /// </summary>
    void CreateMainRoomTop(RoomData roomRoot) {
        int xLevel = roomRoot.xLevel;
        int yLevel = roomRoot.yLevel + 1;
        int roomWidth = 0;
        int roomHeight = 0;
        string name;
        GetMainRoomSize(roomRoot, xLevel, yLevel, out roomWidth, out roomHeight, out name);
        if (name == null) return;
        if (roomRoot == baseRoom) {
            return;
        }

        // The door column is drawn from posX + 1 to posX + width - 2, which keeps it off the
        // root's corner columns.
        int yStart = roomRoot.posX + UnityEngine.Random.Range(1, roomRoot.width - 1);
        int xStart = roomRoot.posY + roomRoot.height + 1;

        int slotCount = (int)(xStart / (roomHeight + 1));
        // On a hit, the bound moves to the column just past the obstacle, which also ends the
        // outer loop at its next check.
        int loopLeftX = yStart - roomWidth + 1 + 1;
        for (int j = yStart; j >= loopLeftX; j--) {
            bool shouldContinue = false;
            for (int k = xStart; k < (xStart + roomHeight); k++) {
                object roomObject = GetRoomDataFromMap(k, j);
                if (roomObject != null) {
                    loopLeftX = j + 1;
                    break;
                }
            }
            if (shouldContinue) break;
        }

        int loopRightX = yStart + roomWidth - 1 - 1;
        for (int j = yStart - 1; j <= loopRightX; j++) {
            bool shouldContinue = false;
            for (int k = xStart; k < (xStart + roomHeight); k++) {
                object roomObject = GetRoomDataFromMap(k, j);
                if (roomObject != null) {
                    loopRightX = j - 1;
                    break;
                }
            }
            if (shouldContinue) break;
        }

        // The room must fit between the two bounds.
        if (roomWidth > (loopRightX - loopLeftX + 1)) {
            return;
        }

        // Clamping each bound to within roomWidth - 2 of the door column keeps the door strictly
        // inside the new room. Example: door column 5 and width 4 leave x as 3 or 4, giving spans
        // 3 to 6 or 4 to 7.
        loopLeftX = loopLeftX < (yStart + 1 - roomWidth + 1) ? yStart + 1 - roomWidth + 1 : loopLeftX;
        loopRightX = loopRightX > (yStart - 1 + roomWidth - 1) ? yStart - 1 + roomWidth - 1 : loopRightX;
        int x = UnityEngine.Random.Range(loopLeftX, loopRightX - roomWidth + 1 + 1);


        RoomData nextRoom = CreateRoomData(name, x, xStart, roomWidth, roomHeight);
        // The door is in the root's top border row, which is also the new room's bottom border
        // row.
        DoorData nextDoor = CreateDoor(yStart, xStart - 1);

        nextDoor.from = roomRoot;
        nextDoor.to = nextRoom;
        roomRoot.AddDoor(nextDoor);
        nextRoom.AddDoor(nextDoor);
        nextRoom.xLevel = xLevel;
        nextRoom.yLevel = yLevel;
        UpdateRoomDistance(nextRoom, roomRoot);
    }

    /// <summary>
    /// Downward counterpart of CreateMainRoomTop. It is skipped for the base room, for levels below
    /// 0, and when the new room would start below grid row 0. The door sits in the root's bottom
    /// border row, posY - 1.
    /// </summary>
    void CheckMainRoomBottom(RoomData roomRoot) {
        if (roomRoot == baseRoom) {
            return;
        }

        int xLevel = roomRoot.xLevel;
        int yLevel = roomRoot.yLevel - 1;

        if (yLevel < 0) return;

        int roomWidth = 0;
        int roomHeight = 0;
        string name;
        GetMainRoomSize(roomRoot, xLevel, yLevel, out roomWidth, out roomHeight, out name);
        if (name == null) return;

        int yStart = roomRoot.posX + UnityEngine.Random.Range(1, roomRoot.width - 1);
        // Example: a root at posY 8 and a new room of height 3 put the new room at rows 4 to 6,
        // with its top border at row 7, shared with the root.
        int xStart = roomRoot.posY - roomHeight - 1;
        int slotCount = (int)(xStart / (roomHeight + 1));

        if (xStart < 0) return;

        int loopLeftX = yStart - roomWidth + 1 + 1;
        for (int j = yStart; j >= loopLeftX; j--) {
            bool shouldContinue = false;
            for (int k = xStart; k < (xStart + roomHeight); k++) {
                object roomObject = GetRoomDataFromMap(k, j);
                if (roomObject != null) {
                    loopLeftX = j + 1;
                    break;
                }
            }
            if (shouldContinue) break;
        }

        int loopRightX = yStart + roomWidth - 1 - 1;
        for (int j = yStart - 1; j <= loopRightX; j++) {
            bool shouldContinue = false;
            for (int k = xStart; k < (xStart + roomHeight); k++) {
                object roomObject = GetRoomDataFromMap(k, j);
                if (roomObject != null) {
                    loopRightX = j - 1;
                    break;
                }
            }
            if (shouldContinue) break;
        }

        if (roomWidth > (loopRightX - loopLeftX + 1)) {
            return;
        }

        loopLeftX = loopLeftX < (yStart + 1 - roomWidth + 1) ? yStart + 1 - roomWidth + 1 : loopLeftX;
        loopRightX = loopRightX > (yStart - 1 + roomWidth - 1) ? yStart - 1 + roomWidth - 1 : loopRightX;
        int x = UnityEngine.Random.Range(loopLeftX, loopRightX - roomWidth + 1 + 1);

        RoomData nextRoom = CreateRoomData(name, x, xStart, roomWidth, roomHeight);
        DoorData nextDoor = CreateDoor(yStart, xStart + roomHeight);

        nextDoor.from = roomRoot;
        nextDoor.to = nextRoom;
        roomRoot.AddDoor(nextDoor);
        nextRoom.AddDoor(nextDoor);
        nextRoom.xLevel = xLevel;
        nextRoom.yLevel = yLevel;
        UpdateRoomDistance(nextRoom, roomRoot);
    }

    /// <summary>
    /// Tries to attach an extra room on the left, aligned in turn with each of the root's main
    /// layer rows, and stops at the first that fits. The new room's right border column is the
    /// root's left border column, where the door goes. The new room then gets doors to any other
    /// neighbours that qualify. Returns whether a room was placed; Base and Garden roots always
    /// give false.
    /// </summary>
    bool FillExtraRoomLeft(RoomData roomRoot) {
        if (roomRoot.name == "Base" || roomRoot.name == "Garden") {
            return false;
        }
        int xLevel = roomRoot.xLevel - 1;
        int yLevel = roomRoot.yLevel;
        int roomWidth = 0;
        int roomHeight = 0;
        string name;
        GetExtraRoomSize(out roomWidth, xLevel, yLevel, out roomHeight, out name);

        // take y in main layer list (for Z index)
        foreach (int i in roomRoot.mainLayerYList) {
            int startY = i + roomRoot.posY;
            int endY = startY + roomHeight;
            int startX = roomRoot.posX - 1 - roomWidth;

            // Only the footprint has to be free. Border cells may already belong to other rooms,
            // which is how neighbouring rooms come to share a wall.
            if (CanPutRoomToMap(startX, startY, roomWidth, roomHeight)) {
                RoomData nextRoom = CreateRoomData(name, startX, startY, roomWidth, roomHeight);

                DoorData nextDoor = CreateDoor(startX + roomWidth, startY);
                nextDoor.from = roomRoot;
                nextDoor.to = nextRoom;
                roomRoot.AddDoor(nextDoor);
                nextRoom.AddDoor(nextDoor);
                nextRoom.xLevel = xLevel;
                nextRoom.yLevel = yLevel;
                UpdateRoomDistance(nextRoom, roomRoot);

                // current door for next door
                CheckFillDoorTop(nextRoom);
                CheckFillDoorBottom(nextRoom);
                CheckFillDoorLeft(nextRoom);
                CheckFillDoorRight(nextRoom);

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Right-hand counterpart: the room starts at posX + width + 1 and the door is at posX + width.
    /// </summary>
    bool FillExtraRoomRight(RoomData roomRoot) {
        if (roomRoot.name == "Base" || roomRoot.name == "Garden") {
            return false;
        }
        int xLevel = roomRoot.xLevel + 1;
        int yLevel = roomRoot.yLevel;
        int roomWidth = 0;
        int roomHeight = 0;
        string name;
        GetExtraRoomSize(out roomWidth, xLevel, yLevel, out roomHeight, out name);

        foreach (int i in roomRoot.mainLayerYList) {
            int startY = i + roomRoot.posY;
            int endY = startY + roomHeight;
            int startX = roomRoot.posX + roomRoot.width + 1;

            if (CanPutRoomToMap(startX, startY, roomWidth, roomHeight)) {
                RoomData nextRoom = CreateRoomData(name, startX, startY, roomWidth, roomHeight);

                DoorData nextDoor = CreateDoor(startX - 1, startY);
                nextDoor.from = roomRoot;
                nextDoor.to = nextRoom;
                roomRoot.AddDoor(nextDoor);
                nextRoom.AddDoor(nextDoor);
                nextRoom.xLevel = xLevel;
                nextRoom.yLevel = yLevel;
                UpdateRoomDistance(nextRoom, roomRoot);

                // current door for next door
                CheckFillDoorTop(nextRoom);
                CheckFillDoorBottom(nextRoom);
                CheckFillDoorLeft(nextRoom);
                CheckFillDoorRight(nextRoom);

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Tries an extra room above the root, moving its left column from posX to posX + width - 2
    /// until the footprint is free. The door goes in the root's top border row, at a random column
    /// where both rooms overlap; the upper bound of that range is excluded.
    /// </summary>
    bool FillExtraRoomTop(RoomData roomRoot) {
        if (roomRoot.name == "Base" || roomRoot.name == "Garden") {
            return false;
        }
        int xLevel = roomRoot.xLevel;
        int yLevel = roomRoot.yLevel + 1;
        int roomWidth = 0;
        int roomHeight = 0;
        string name;
        GetExtraRoomSize(out roomWidth, xLevel, yLevel, out roomHeight, out name);

        for (int j = roomRoot.posX; j < roomRoot.posX + roomRoot.width - 1; j++) {
            int startY = roomRoot.posY + roomRoot.height + 1;
            int startX = j;
            int endY = startX + roomWidth;

            if (CanPutRoomToMap(j, startY, roomWidth, roomHeight)) {
                RoomData nextRoom = CreateRoomData(name, j, startY, roomWidth, roomHeight);
                int cutMinX = startX + 1;
                int cutMaxX = startX + roomWidth - 1;
                if (cutMinX < roomRoot.posX) {
                    cutMinX = roomRoot.posX;
                }
                if (cutMaxX > roomRoot.posX + roomRoot.width - 1) {
                    cutMaxX = roomRoot.posX + roomRoot.width - 1;
                }
                // Example: a root at column 0 of width 6 and a 4-wide room at column 0 give the
                // range 1 to 3, so the door is at column 1 or 2.
                int nextDoorX = UnityEngine.Random.Range(cutMinX, cutMaxX);
                DoorData nextDoor = CreateDoor(nextDoorX, roomRoot.posY + roomRoot.height);

                nextDoor.from = roomRoot;
                nextDoor.to = nextRoom;
                roomRoot.AddDoor(nextDoor);
                nextRoom.AddDoor(nextDoor);
                nextRoom.xLevel = xLevel;
                nextRoom.yLevel = yLevel;
                UpdateRoomDistance(nextRoom, roomRoot);

                // current door for next door
                CheckFillDoorTop(nextRoom);
                CheckFillDoorBottom(nextRoom);
                CheckFillDoorLeft(nextRoom);
                CheckFillDoorRight(nextRoom);

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Downward counterpart of FillExtraRoomTop. It gives up when the room would start below row 0,
    /// and its door is in the root's bottom border row.
    /// </summary>
    bool FillExtraRoomBottom(RoomData roomRoot) {
        if (roomRoot.name == "Base" || roomRoot.name == "Garden") {
            return false;
        }
        int xLevel = roomRoot.xLevel;
        int yLevel = roomRoot.yLevel - 1;
        int roomWidth = 0;
        int roomHeight = 0;
        string name;
        GetExtraRoomSize(out roomWidth, xLevel, yLevel, out roomHeight, out name);

        int startXBot = roomRoot.posY - roomHeight - 1;

        if (startXBot < 0) return false;

        for (int j = roomRoot.posX; j < roomRoot.posX + roomRoot.width - 1; j++) {
            int startY = roomRoot.posY - roomHeight - 1;
            int startX = j;
            int endY = startY + roomHeight;

            if (CanPutRoomToMap(j, startY, roomWidth, roomHeight)) {
                RoomData nextRoom = CreateRoomData(name, j, startY, roomWidth, roomHeight);

                int cutMinX = startX + 1;
                int cutMaxX = startX + roomWidth - 1;
                if (cutMinX < roomRoot.posX) {
                    cutMinX = roomRoot.posX;
                }
                if (cutMaxX > roomRoot.posX + roomRoot.width - 1) {
                    cutMaxX = roomRoot.posX + roomRoot.width - 1;
                }
                int nextDoorX = UnityEngine.Random.Range(cutMinX, cutMaxX);
                DoorData nextDoor = CreateDoor(nextDoorX, roomRoot.posY - 1);

                nextDoor.from = roomRoot;
                nextDoor.to = nextRoom;
                roomRoot.AddDoor(nextDoor);
                nextRoom.AddDoor(nextDoor);
                nextRoom.xLevel = xLevel;
                nextRoom.yLevel = yLevel;
                UpdateRoomDistance(nextRoom, roomRoot);

                // current door for next door
                CheckFillDoorTop(nextRoom);
                CheckFillDoorBottom(nextRoom);
                CheckFillDoorLeft(nextRoom);
                CheckFillDoorRight(nextRoom);

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Distances follow the generation tree, not shortest paths: a room gets its parent's distance
    /// plus one even when a filler door reaches it in fewer steps.
    /// </summary>
    void UpdateRoomDistance(RoomData nextRoom, RoomData roomRoot) {
        nextRoom.distanceFromBase = roomRoot.distanceFromBase + 1;
        if (!roomDistances.ContainsKey(nextRoom.distanceFromBase)) {
            roomDistances.Add(nextRoom.distanceFromBase, new List<RoomData>());
        }

        roomDistances[nextRoom.distanceFromBase].Add(nextRoom);

        if (!roomLevels.ContainsKey(nextRoom.level)) {
            roomLevels.Add(nextRoom.level, new List<RoomData>());
        }
        if (!roomLevels[nextRoom.level].Contains(nextRoom)) {
            roomLevels[nextRoom.level].Add(nextRoom);
        }
    }

    /// <summary>
    /// True when no cell of the width-by-height footprint is claimed; the one-cell border ring is
    /// not checked.
    /// </summary>
    bool CanPutRoomToMap(int posX, int posY, int roomWidth, int roomHeight) {
        for (int i = posX; i < posX + roomWidth; i++) {
            for (int j = posY; j < posY + roomHeight; j++) {
                object roomData = GetRoomDataFromMap(j, i);
                if (roomData != null) {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Adds a door from roomRoot to each room sitting directly above it, meaning a room whose
    /// bottom row is y, so both share border row y - 1. The door column is random within the
    /// columns both rooms share, kept one in from every corner. A room that already has a bottom
    /// door is left alone.
    /// </summary>
    void CheckFillDoorTop(RoomData roomRoot) {
        int y = roomRoot.posY + roomRoot.height + 1;
        RoomData tempFromRoom = null;
        for (int i = roomRoot.posX; i < roomRoot.posX + roomRoot.width - 1; i++) {
            object roomData = GetRoomDataFromMap(y, i);

            // Consecutive cells of the same room are skipped. If that room is met again later, the
            // bottom door added on its first visit stops a second door.
            if (roomData != null && roomData is RoomData && roomData != tempFromRoom) {
                RoomData fromRoom = roomData as RoomData;
                tempFromRoom = fromRoom;

                if (IsCanFillTo(fromRoom)) {
                    if (fromRoom.posY == y) {
                        if (!IsHasDoorBottom(fromRoom)) {
                            // Example: a root at column 0 of width 8 and a neighbour at column 5
                            // of width 6 give the range 6 to 6, so the door is at column 6; if the
                            // ranges do not overlap, no door is made.
                            int doorCutMinX = fromRoom.posX + 1;
                            int doorCutMaxX = fromRoom.posX + fromRoom.width - 2;

                            if (doorCutMinX < roomRoot.posX + 1) {
                                doorCutMinX = roomRoot.posX + 1;
                            }
                            if (doorCutMaxX > roomRoot.posX + roomRoot.width - 2) {
                                doorCutMaxX = roomRoot.posX + roomRoot.width - 2;
                            }

                            if (doorCutMinX <= doorCutMaxX) {
                                int suitableDoorX = UnityEngine.Random.Range(doorCutMinX, doorCutMaxX + 1);

                                DoorData doorData = CreateDoor(suitableDoorX, y - 1);
                                doorData.from = roomRoot;
                                doorData.to = fromRoom;
                                roomRoot.AddDoor(doorData);
                                fromRoom.AddDoor(doorData);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same for rooms directly below: their top row must be posY - 2, and the door goes in
    /// roomRoot's bottom border row posY - 1, only if that room has no top door yet.
    /// </summary>
    void CheckFillDoorBottom(RoomData roomRoot) {
        int y = roomRoot.posY - 2;
        RoomData tempFromRoom = null;
        for (int i = roomRoot.posX; i < roomRoot.posX + roomRoot.width - 1; i++) {
            object roomData = GetRoomDataFromMap(y, i);

            if (roomData != null && roomData is RoomData && roomData != tempFromRoom) {
                RoomData fromRoom = roomData as RoomData;
                tempFromRoom = fromRoom;

                if (IsCanFillTo(fromRoom)) {
                    if ((fromRoom.posY + fromRoom.height - 1) == y) {
                        if (!IsHasDoorTop(fromRoom)) {
                            int doorCutMinX = fromRoom.posX + 1;
                            int doorCutMaxX = fromRoom.posX + fromRoom.width - 2;

                            if (doorCutMinX < roomRoot.posX + 1) {
                                doorCutMinX = roomRoot.posX + 1;
                            }
                            if (doorCutMaxX > roomRoot.posX + roomRoot.width - 2) {
                                doorCutMaxX = roomRoot.posX + roomRoot.width - 2;
                            }

                            if (doorCutMinX <= doorCutMaxX) {
                                int suitableDoorX = UnityEngine.Random.Range(doorCutMinX, doorCutMaxX + 1);
                                DoorData doorData = CreateDoor(suitableDoorX, y + 1);
                                doorData.from = roomRoot;
                                doorData.to = fromRoom;
                                roomRoot.AddDoor(doorData);
                                fromRoom.AddDoor(doorData);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// For each main layer row, joins roomRoot to a room on its left whose right border column is
    /// roomRoot's left border column, and puts the door in that shared column. A row whose border
    /// cell already holds a door is skipped.
    /// </summary>
    void CheckFillDoorLeft(RoomData roomRoot) {
        int x = roomRoot.posX - 1;
        foreach (int i in roomRoot.mainLayerYList) {
            int y = i + roomRoot.posY;
            object roomData = GetRoomDataFromMap(y, x);
            if (roomData != null && roomData is DoorData) {
                continue;
            }

            if (GetRoomDataFromMap(y, x - 1) is RoomData) {
                RoomData fromRoom = GetRoomDataFromMap(y, x - 1) as RoomData;
                if (!fromRoom.CanAddDoor(y, y)) continue;
                if (IsCanFillTo(fromRoom)) {
                    if (fromRoom.posX + fromRoom.width == x) {
                        DoorData doorData = CreateDoor(x, y);
                        doorData.from = roomRoot;
                        doorData.to = fromRoom;
                        roomRoot.AddDoor(doorData);
                        fromRoom.AddDoor(doorData);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Right-hand counterpart: the neighbour must start in the column right after roomRoot's border
    /// column.
    /// </summary>
    void CheckFillDoorRight(RoomData roomRoot) {
        int x = roomRoot.posX + roomRoot.width;
        int y = roomRoot.posY;
        foreach (int i in roomRoot.mainLayerYList) {
            y = i + roomRoot.posY;
            object roomData = GetRoomDataFromMap(y, x);
            if (roomData != null && roomData is DoorData) {
                continue;
            }

            if (GetRoomDataFromMap(y, x + 1) is RoomData) {
                RoomData fromRoom = GetRoomDataFromMap(y, x + 1) as RoomData;
                if (!fromRoom.CanAddDoor(x, y)) continue;

                if (IsCanFillTo(fromRoom)) {
                    if (fromRoom.posX == x + 1) {
                        DoorData doorData = CreateDoor(x, y);

                        doorData.from = roomRoot;
                        doorData.to = fromRoom;
                        roomRoot.AddDoor(doorData);
                        fromRoom.AddDoor(doorData);
                        if (fromRoom is VentilationData) {
                            Debug.Log(y + " " + roomRoot.mainLayerYList.Contains(i));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only ducts with at most three path points get extra doors. For each leg, one random cell
    /// along it is tested on each side. A non-static room whose border is the cell next to the duct
    /// there gets a door into the duct in that cell.
    /// </summary>
    void CheckFillDoorVentilation(VentilationData ventilationData) {
        int pathCount = 3;
        if (ventilationData.paths.Count <= pathCount) {
            for (int i = 1; i < ventilationData.paths.Count; i++) {

                Position currentPos = ventilationData.paths[i - 1];
                Position nextPos = ventilationData.paths[i];

                // Horizontal leg: the room above must start two rows up, the room below must have
                // its top border one row down, and the chosen column must lie within the room's
                // columns.
                if (currentPos.posY == nextPos.posY) {
                    int x = UnityEngine.Random.Range(Mathf.Min(currentPos.posX, nextPos.posX), Mathf.Max(currentPos.posX, nextPos.posX) + 1);
                    object roomObject = GetRoomDataFromMap(currentPos.posY + 1, x);

                    if (roomObject is RoomData) {
                        RoomData roomData = roomObject as RoomData;
                        if (!roomData.isStatic) {
                            int startXSide = roomData.posX;
                            int endXSide = startXSide + roomData.width;
                            int posYSide = roomData.posY;

                            if ((posYSide == (currentPos.posY + 2)) && (x >= startXSide && x <= (endXSide - 1))) {
                                DoorData doorData = CreateDoor(x, currentPos.posY + 1);
                                doorData.from = roomData;
                                doorData.to = ventilationData;
                                roomData.AddDoor(doorData);
                                ventilationData.AddDoor(doorData);
                            }
                        }
                    }

                    x = UnityEngine.Random.Range(Mathf.Min(currentPos.posX, nextPos.posX), Mathf.Max(currentPos.posX, nextPos.posX) + 1);
                    roomObject = GetRoomDataFromMap(currentPos.posY - 1, x);
                    if (roomObject is RoomData) {
                        RoomData roomData = roomObject as RoomData;
                        if (!roomData.isStatic) {
                            int startXSide = roomData.posX;
                            int endXSide = startXSide + roomData.width;
                            int posYSide = roomData.posY;

                            if (((posYSide + roomData.height) == (currentPos.posY - 1)) && (x >= startXSide && x <= (endXSide - 1))) {
                                DoorData doorData = CreateDoor(x, currentPos.posY - 1);
                                doorData.from = roomData;
                                doorData.to = ventilationData;
                                roomData.AddDoor(doorData);
                                ventilationData.AddDoor(doorData);
                            }
                        }
                    }
                }


                // Vertical leg: the room on the left must have its right border one column left of
                // the leg, and the room on the right must start two columns right of it.
                if (currentPos.posX == nextPos.posX) {
                    int y = UnityEngine.Random.Range(Mathf.Min(currentPos.posY, nextPos.posY), Mathf.Max(currentPos.posY, nextPos.posY) + 1);
                    object roomObject = GetRoomDataFromMap(y, currentPos.posX - 1);
                    if (roomObject is RoomData) {
                        RoomData roomData = roomObject as RoomData;
                        if (!roomData.isStatic) {
                            int posXSide = roomData.posX + roomData.width;

                            if ((posXSide == (currentPos.posX - 1) && roomData.CanAddDoor(0, y))) {
                                DoorData doorData = CreateDoor(currentPos.posX - 1, y);
                                doorData.from = roomData;
                                doorData.to = ventilationData;
                                roomData.AddDoor(doorData);
                                ventilationData.AddDoor(doorData);
                            }
                        }
                    }

                    y = UnityEngine.Random.Range(Mathf.Min(currentPos.posY, nextPos.posY), Mathf.Max(currentPos.posY, nextPos.posY) + 1);
                    roomObject = GetRoomDataFromMap(y, currentPos.posX + 1);
                    if (roomObject is RoomData) {
                        RoomData roomData = roomObject as RoomData;
                        if (!roomData.isStatic) {
                            int posXSide = roomData.posX;

                            if ((posXSide - 1 == (currentPos.posX + 1) && roomData.CanAddDoor(0, y))) {
                                DoorData doorData = CreateDoor(currentPos.posX + 1, y);
                                doorData.from = roomData;
                                doorData.to = ventilationData;
                                roomData.AddDoor(doorData);
                                ventilationData.AddDoor(doorData);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Decides which rooms the filler-door checks may join; Base and Garden are always refused.
    /// </summary>
    bool IsCanFillTo(RoomData toRoom) {
        if (toRoom.name == "Base" || toRoom.name == "Garden") {
            return false;
        }
        return true;
    }

    // create a room type base room or similar ...
    RoomData CreateRoomData(string name, int posX, int posY, int width, int height) {
        // Creates a room, counts its type, and claims its footprint plus a one-cell border ring.
        // Cells that are already claimed keep their owner, so two touching rooms share a border
        // that stays with the earlier one. The room is then queued in waitingRooms, shown on the
        // minimap, and given its horizontal layer rows unless it is static or a duct.
        RoomData roomData = new RoomData(name);
        if (roomsCountCurrent.ContainsKey(name)) {
            roomsCountCurrent[name] = roomsCountCurrent[name] + 1;
        } else {
            roomsCountCurrent[name] = 1;
        }

        roomData.posX = posX;
        roomData.posY = posY;
        roomData.width = width;
        roomData.height = height;
        if (!GameManager.instance.levelEditor) {
            // Outside the editor, the background variant is random in [0, blockCount) and the
            // floor variant is read from the per-type generation config.
            roomData.backgroundVar = UnityEngine.Random.Range(0, ConfigManager.RoomGenConfig["rooms"][name]["blockCount"].ToInt());
            roomData.floorVar = ConfigManager.RoomGenConfig["rooms"][name]["floorVar"].ToInt();
        }

        // Example: a 3x2 room at (0, 0) claims columns -1 to 3 and rows -1 to 2.
        for (int i = posX - 1; i < posX + width + 1; i++) {
            for (int j = posY - 1; j < posY + height + 1; j++) {
                if (GetRoomDataFromMap(j, i) == null) {
                    SetRoomDataToMap(j, i, roomData);
                }
            }
        }

        roomCount++;
        waitingRooms.Add(roomData);
        // add room to minimap
        AddRoomToMinimaps(roomData, posX, posY);
        if (!roomData.isStatic && !(roomData is VentilationData)) {
            roomData.InitHorizontalLayerY();
        }

        #region test boss room
        // With boss testing on, every room created gets the boss whose index is stored in
        // PlayerPrefs under bossId, defaulting to 0.
        if (CheatManager.testingBosses) {
            JsonData bossRoomsConfig = ConfigManager.GetMapNewConfig()["boss"];
            int currentBossRoomId = PlayerPrefs.GetInt("bossId", 0);
            JsonData bossConfig = bossRoomsConfig[currentBossRoomId];
            string bossName = bossConfig["name"].ToString();
            roomData.bossRoom = bossName;
        }
        #endregion

        return roomData;
    }

    // create a ventilation on 2 doors
    VentilationData CreateVentilationData(string name, List<Position> paths) {
        // Builds a duct from its corner points, anchored at the first point. A three-cell-wide
        // band is claimed around each leg, reaching one cell past both ends, and cells that are
        // already claimed are kept. The duct is added to the minimap but not to waitingRooms or
        // roomCount.
        VentilationData roomData = new VentilationData(name);
        roomData.paths = paths; // !!! important to check if there is a corridor can path throuth this.
        roomData.posX = paths[0].posX;
        roomData.posY = paths[0].posY;

        for (int i = 0; i < paths.Count; i++) {
            if (i > 0) {
                Position currentPos = paths[i - 1];
                Position nextPos = paths[i];
                if (currentPos.posX == nextPos.posX) {
                    // Vertical leg: columns posX - 1 to posX + 1, with rows walked from one before
                    // the start to one past the end, in the leg's direction.
                    for (int k = currentPos.posX - 1; k <= currentPos.posX + 1; k++) {
                        if (nextPos.posY >= currentPos.posY) {
                            for (int j = (currentPos.posY - 1); j <= (nextPos.posY + 1); j++) {
                                if (GetRoomDataFromMap(j, k) == null) {
                                    SetRoomDataToMap(j, k, roomData);
                                }
                            }
                        } else {
                            for (int j = (currentPos.posY + 1); j >= (nextPos.posY - 1); j--) {
                                if (GetRoomDataFromMap(j, k) == null) {
                                    SetRoomDataToMap(j, k, roomData);
                                }
                            }
                        }
                    }
                } else {
                    // Example: a leg from (-2, 0) to (-4, 0) claims rows -1 to 1 across columns -1
                    // to -5.
                    for (int k = currentPos.posY - 1; k <= currentPos.posY + 1; k++) {
                        if (nextPos.posX >= currentPos.posX) {
                            for (int j = (currentPos.posX - 1); j <= (nextPos.posX + 1); j++) {
                                if (GetRoomDataFromMap(k, j) == null) {
                                    SetRoomDataToMap(k, j, roomData);
                                }
                            }
                        } else {
                            for (int j = (currentPos.posX + 1); j >= (nextPos.posX - 1); j--) {
                                if (GetRoomDataFromMap(k, j) == null) {
                                    SetRoomDataToMap(k, j, roomData);
                                }
                            }
                        }
                    }
                }
            }
        }

        AddVentilationToMinimaps(roomData);

        return roomData;
    }

    /// <summary>
    /// Registers a door in its cell and replaces whatever claimed it, usually a room's border cell.
    /// GetRoomDataFromMap then returns the door there, which is how the door and duct checks find
    /// existing doors.
    /// </summary>
    DoorData CreateDoor(int posX, int posY) {
        DoorData doorData = new DoorData();
        doorData.posX = posX;
        doorData.posY = posY;
        SetRoomDataToMap(posY, posX, doorData);
        AddDoorToMinimaps(doorData, posX, posY);
        instance.lockedDoorCount++;
        return doorData;
    }

    void AddRoomToMinimaps(RoomData roomData, int x, int y) {
        miniMap.AddRoom(roomData, x, y);
    }

    void AddVentilationToMinimaps(VentilationData roomData) {
        miniMap.AddVentilation(roomData);
    }

    void AddDoorToMinimaps(DoorData doorData, int x, int y) {
        miniMap.AddDoor(doorData, x, y);
    }

    /// <summary>
    /// Base room: 14 wide and 3 high at the origin, static.
    /// </summary>
    void CreateBaseRoom() {
        baseRoom = CreateRoomData("Base", 0, 0, 14, 3);
        baseRoom.isStatic = true;
        waitingRooms.Add(baseRoom);
    }

    RoomData CreateStaticRoom(string name, int posX, int posY, int width, int height) {
        RoomData roomData = CreateRoomData(name, posX, posY, width, height);
        roomData.isStatic = true;
        return roomData;
    }

    /// <summary>
    /// Sets the room that InitStartRoom and LoadNextRoom spawn. With no previous start room, the
    /// spawn position is reset. When the room being left is Base, health and mana are refilled. The
    /// minimap is hidden for static rooms other than Base.
    /// </summary>
    public void SetStartRoom(RoomData roomData) {
        GameManager.instance.ClearBulletGroup();
        if (startRoom == null) {
            spawnPosition = new Vector3(66.2f, 7, 0);
        } else {
            if (startRoom.name == "Base") {
                character.lifeUnit.SetMana(character.lifeUnit.manaMax);
                character.lifeUnit.SetHealth(character.lifeUnit.healthMax);
            }
        }
        startRoom = roomData;

        bool isHideMinimap = roomData.isStatic && roomData.name != "Base";
        GameManager.instance.minimapContainer.SetActive(!isHideMinimap);

    }

    // load a next room
    public void LoadNextRoom(bool saveOldData) {
        // Saves the room being left unless it is a boss room, then destroys its scene object and
        // spawns startRoom, so SetStartRoom must be called first. A room that is not yet inited is
        // saved even when saveOldData is false.
        if (!Room.instance.isBossRoom) {
            if (saveOldData || !Room.instance.roomData.inited) {
                // save old room data. but boss room we don't....
                Room.instance.roomData.Save();
            }
        }

        // destroy current room
        Destroy(currentRoomObject);

        SpawnRoomFromData(startRoom);

        #region achive
        // Entering a room not yet inited advances one achievement, and every load advances the
        // door-opening one, each only while it is active.
        if (ConfigManager.achievementsData["currentAchievements"].ContainsKey("Go5RoomFromBaseWithoutKillingAnyone")) {
            if (!startRoom.inited) {
                AchievementManager.instance.UpdateAchievement("Go5RoomFromBaseWithoutKillingAnyone", 1);
            }
        }
        if (ConfigManager.achievementsData["currentAchievements"].ContainsKey("Open100Doors")) {
            AchievementManager.instance.UpdateAchievement("Open100Doors", 1);
        }
        #endregion
    }

    public void LoadNextRoom() {
        LoadNextRoom(true);
    }

    // create the first room when start game
    public void InitStartRoom() {
        // instantiate room background
        SpawnRoomFromData(startRoom);
        // The character is placed only after the room exists.
        character.SetStartPosition(spawnPosition);
    }

    /// <summary>
    /// Yields until an asynchronous load of the same room prefab completes.
    /// </summary>
    IEnumerator LoadRoomAsync(RoomData roomData) {
        ResourceRequest resRequest = Resources.LoadAsync("Rooms/Room");
        yield return resRequest;
    }

    /// <summary>
    /// Instantiates the room prefab sized to the room's cells and marks the room opened. The rest
    /// reveals the room and its doors on the minimap. When the minimap has no object for the room,
    /// the method returns before the doors, the spawn z and the background.
    /// </summary>
    void SpawnRoomFromData(RoomData roomData) {
        GameObject room = Resources.Load("Rooms/Room") as GameObject;
        currentRoomObject = (GameObject)Instantiate(room);
        Room roomComp = currentRoomObject.GetComponent<Room>();
        roomComp.size = new Vector2((float)roomData.width, (float)roomData.height);
        roomComp.roomData = roomData;

        roomData.openned = true;

        GameObject roomGo = miniMap.GetRoomObjectByData(roomData);
        if (roomGo == null) {
            return;
        }
        roomGo.SetActive(true);

        // open gates
        foreach (DoorData door in roomData.doors) {
            GameObject doorRecord = miniMap.GetDoorObjectFromData(door);
            doorRecord.SetActive(true);
        }

        spawnPosition.z = character.transform.localPosition.z;

        // The minimap background is added only while the room is not yet inited.
        if (!roomData.inited) {
            GameManager.instance.AddRoomBackgroundMinimap(roomData);
        }
    }

    // dic stores all rooms. We can access by index: (i,j)

    void SetRoomDataToMap(int i, int j, object roomData) {
        // Keys are 'row col' strings; an existing entry is overwritten.
        mapDics[i + " " + j] = roomData;
    }

    /// <summary>
    /// Returns the room, duct or door claiming a cell, or null. The first argument is the row (y)
    /// and the second the column (x).
    /// </summary>
    public object GetRoomDataFromMap(int i, int j) {
        string posStr = i + " " + j;
        if (mapDics.ContainsKey(posStr)) {
            return mapDics[i + " " + j];
        } else {
            return null;
        }
    }


    /// <summary>
    /// Tests the footprint only; cells of the border ring return false.
    /// </summary>
    public bool IsCellInRoom(int row, int col, RoomData roomData) {
        if (row >= roomData.posY && row < roomData.posY + roomData.height) {
            if (col >= roomData.posX && col < roomData.posX + roomData.width) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True as soon as any door lies in the row below the room, posY - 1.
    /// </summary>
    bool IsHasDoorBottom(RoomData roomData) {
        int doorCountOnBottomSide = 0;
        foreach (DoorData doorData in roomData.doors) {
            if (doorData.posY == roomData.posY - 1) {
                doorCountOnBottomSide++;
                if (doorCountOnBottomSide == 1) {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// True as soon as any door lies in the row above the room, posY + height.
    /// </summary>
    bool IsHasDoorTop(RoomData roomData) {
        int doorCountOnTopSide = 0;
        foreach (DoorData doorData in roomData.doors) {
            if (doorData.posY == (roomData.posY + roomData.height)) {
                doorCountOnTopSide++;
                if (doorCountOnTopSide == 1) {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// True as soon as any door lies in column posX + width.
    /// </summary>
    bool IsHasDoorRight(RoomData roomData) {
        int doorCountOnRightSide = 0;
        foreach (DoorData doorData in roomData.doors) {
            if (doorData.posX == (roomData.posX + roomData.width)) {
                doorCountOnRightSide++;
                if (doorCountOnRightSide == 1) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// True as soon as any door lies in column posX - 1.
    /// </summary>
    bool IsHasDoorLeft(RoomData roomData) {
        int doorCountOnLeftSide = 0;
        foreach (DoorData doorData in roomData.doors) {
            if (doorData.posX == (roomData.posX - 1)) {
                doorCountOnLeftSide++;
                if (doorCountOnLeftSide == 1) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Example: '5x3' gives width 5 and height 3. A string without 'x' or with non-numeric parts
    /// throws.
    /// </summary>
    void ParseRoomSize(string str, out int width, out int height) {
        string[] components = str.Split('x');
        width = int.Parse(components[0]);
        height = int.Parse(components[1]);
    }

    ResourceRequest resRequest;

    #region update
    /// <summary>
    /// Logs the progress of resRequest while a load is pending.
    /// </summary>
    void Update() {
        if (resRequest != null && !resRequest.isDone) {
            Debug.Log(resRequest.progress);
        }
    }
    #endregion

    /// <summary>
    /// Takes a 'row col' key and uses the dictionary indexer, so a key that is not in the map
    /// throws. Rooms and ducts are returned; doors give null.
    /// </summary>
    public RoomData GetRoomDataByPosition(string posStr) {
        object roomObject = mapDics[posStr];
        if (roomObject != null) {
            if (roomObject is RoomData || roomObject is VentilationData) {
                return roomObject as RoomData;
            }
        }
        return null;
    }

    /// <summary>
    /// The distance is drawn from min up to max - 1; returns null when no room has that distance.
    /// </summary>
    public RoomData GetRandomRoomFromBase(int min, int max) {
        int distance = UnityEngine.Random.Range(min, max);

        if (roomDistances.ContainsKey(distance)) {
            int randomlyRoomIndex = UnityEngine.Random.Range(0, roomDistances[distance].Count);
            return roomDistances[distance][randomlyRoomIndex];
        }

        return null;
    }

    /// <summary>
    /// Clamps the drawn distance to between 1 and the number of distance buckets. Example: min 3
    /// and max 20 with 8 buckets give at most 8.
    /// </summary>
    public RoomData GetRandomRoomByDistance(int min, int max) {
        int distance = UnityEngine.Random.Range(min, max);
        if (distance <= 0) {
            distance = 1;
        }
        if (distance > roomDistances.Count) {
            distance = roomDistances.Count;
        }

        if (roomDistances.ContainsKey(distance)) {
            int randomlyRoomIndex = UnityEngine.Random.Range(0, roomDistances[distance].Count);
            return roomDistances[distance][randomlyRoomIndex];
        }

        return null;
    }

    /// <summary>
    /// Searches outward from level. At each step it uses level + step if that level exists,
    /// otherwise level - step, and returns the first room of roomType there; an empty or null
    /// roomType matches any room. The list at level + step is shuffled before the search. Without a
    /// match, a random room from any distance is returned.
    /// </summary>
    public RoomData GetRoomByTypeWithLevel(string roomType, int level) {
        for (int appendLevel = 0; appendLevel < roomLevels.Count; appendLevel++) {
            if (roomLevels.ContainsKey(level + appendLevel)) {
                List<RoomData> rooms = roomLevels[level + appendLevel];
                rooms.Shuffle<RoomData>();
                for (int j = 0; j < rooms.Count; j++) {
                    if (rooms[j].name == roomType || string.IsNullOrEmpty(roomType)) {
                        return rooms[j];
                    }
                }
            } else if (roomLevels.ContainsKey(level - appendLevel)) {
                List<RoomData> rooms = roomLevels[level - appendLevel];
                for (int j = 0; j < rooms.Count; j++) {
                    if (rooms[j].name == roomType || string.IsNullOrEmpty(roomType)) {
                        Debug.Log(rooms[j].name + " - " + roomType);
                        Debug.Log(rooms[j].level);
                        return rooms[j];
                    }
                }
            }
        }

        // If no matching type is found, a random room is taken from distance 1 up to Count.
        RoomData randomRoom = GetRandomRoomFromBase(1, roomDistances.Count + 1);
        Debug.Log("CAN'T GET ROOM BY TYPE. GET RAMDOMLY");
        Debug.Log(randomRoom.name);
        Debug.Log(randomRoom.level);
        return randomRoom;
    }

    /// <summary>
    /// Same outward search, over distances from the base.
    /// </summary>
    public RoomData GetRoomByTypeFromBase(string roomType, int distance) {
        for (int appendDis = 0; appendDis < roomDistances.Count; appendDis++) {
            if (roomDistances.ContainsKey(distance + appendDis)) {
                List<RoomData> rooms = roomDistances[distance + appendDis];
                rooms.Shuffle<RoomData>();
                for (int i = 0; i < rooms.Count; i++) {
                    if (rooms[i].name == roomType || roomType == string.Empty || roomType == null) {
                        return rooms[i];
                    }
                }
            } else if (roomDistances.ContainsKey(distance - appendDis)) {
                List<RoomData> rooms = roomDistances[distance - appendDis];
                for (int i = 0; i < rooms.Count; i++) {
                    if (rooms[i].name == roomType || roomType == string.Empty || roomType == null) {
                        Debug.Log(rooms[i].name + " - " + roomType);
                        Debug.Log(rooms[i].distanceFromBase);
                        return rooms[i];
                    }
                }
            }
        }

        RoomData randomRoom = GetRandomRoomFromBase(1, roomDistances.Count + 1);
        Debug.Log("CAN'T GET ROOM BY TYPE. GET RAMDOMLY");
        Debug.Log(randomRoom.name);
        Debug.Log(randomRoom.distanceFromBase);
        return randomRoom;
    }

    /// <summary>
    /// Breadth-first walk from rootRoom that follows the to side of each door. It collects up to
    /// count rooms that are not inited and expands them in the order found. It stops early once
    /// every collected room has been expanded.
    /// </summary>
    public List<RoomData> GetUninitedRoomsFromARoom(RoomData rootRoom, int count) {
        List<RoomData> uninitedRooms = new List<RoomData>();

        RoomData currentRoom = rootRoom;
        int currentIndex = uninitedRooms.Count;
        int getCount = 0;
        while (getCount < count) {
            for (int i = 0; i < currentRoom.doors.Count; i++) {
                if (!currentRoom.doors[i].to.inited && !uninitedRooms.Contains(currentRoom.doors[i].to) && currentRoom.doors[i].to != rootRoom && getCount < count) {
                    uninitedRooms.Add(currentRoom.doors[i].to);
                    getCount++;
                }
            }

            if (currentIndex >= uninitedRooms.Count) {
                break;
            }
            currentRoom = uninitedRooms[currentIndex];
            currentIndex++;
        }

        return uninitedRooms;
    }

    /// <summary>
    /// All rooms at distances min to max inclusive, shuffled, then cut down to count by removing
    /// from the end.
    /// </summary>
    public List<RoomData> GetRandomRoomsFromBase(int min, int max, int count) {
        List<RoomData> result = new List<RoomData>();

        for (int distance = min; distance <= max; distance++) {
            if (roomDistances.ContainsKey(distance)) {
                result.AddRange(roomDistances[distance]);
            }
        }

        result.Shuffle<RoomData>();
        while (result.Count > count) {
            result.RemoveAt(result.Count - 1);
        }

        return result;
    }

    /// <summary>
    /// Picks four pass rooms: two at distance 4 and two at distance 7, each pair at roughly
    /// opposite angles around the origin. It then picks a safe room next to each. Both distance
    /// buckets must exist, and every pass room needs a neighbour other than the base room and
    /// ducts.
    /// </summary>
    void GetSafePassRooms() {
        List<RoomData> sortedRoomDataList = new List<RoomData>();
        List<float> angleList = new List<float>();

        List<RoomData> sortedRoomDataList1 = new List<RoomData>();
        List<float> angleList1 = new List<float>();

        GetSortedAngleRoomData(4, sortedRoomDataList, angleList);
        GetSortedAngleRoomData(7, sortedRoomDataList1, angleList1);

        int i1 = Random.Range(0, sortedRoomDataList.Count);
        int i2 = Random.Range(0, sortedRoomDataList1.Count);

        GameManager.instance.passRoomDatas[0] = sortedRoomDataList[i1];
        // Example: with 10 rooms sorted by angle and i1 = 3, the second pick is index (5 + 3) % 10
        // = 8, half the ring further round.
        GameManager.instance.passRoomDatas[1] = sortedRoomDataList[(int)Mathf.Floor(sortedRoomDataList.Count / 2 + i1) % sortedRoomDataList.Count];
        GameManager.instance.passRoomDatas[2] = sortedRoomDataList1[i2];
        GameManager.instance.passRoomDatas[3] = sortedRoomDataList1[(int)Mathf.Floor(sortedRoomDataList1.Count / 2 + i2) % sortedRoomDataList1.Count];
        for (int i = 0; i < GameManager.instance.passRoomDatas.Length; i++) {
            GameManager.instance.safeRoomDatas[i] = GetRandomSurroundRoom(GameManager.instance.passRoomDatas[i], 1);
        }
    }

    /// <summary>
    /// Breadth-first over doors in both directions, up to distance steps. It collects rooms other
    /// than rootRoom, the base room and anything whose name contains 'Ventilation', then returns
    /// one of them at random.
    /// </summary>
    RoomData GetRandomSurroundRoom(RoomData rootRoom, int distance) {
        List<RoomData> surroundRoomDatas = new List<RoomData>();

        int currentDistance = 0;
        RoomData currentRoom = rootRoom;
        Dictionary<int, List<RoomData>> currentRooms = new Dictionary<int, List<RoomData>>();
        for (int i = 0; i < distance + 1; i++) {
            currentRooms[i] = new List<RoomData>();
        }

        currentRooms[currentDistance].Add(rootRoom);
        int currentIndex = surroundRoomDatas.Count;
        while (currentDistance < distance) {
            for (int i = 0; i < currentRooms[currentDistance].Count; i++) {
                for (int j = 0; j < currentRooms[currentDistance][i].doors.Count; j++) {
                    RoomData toCheck;
                    if (currentRooms[currentDistance][i].doors[j].from == currentRooms[currentDistance][i]) {
                        toCheck = currentRooms[currentDistance][i].doors[j].to;
                    } else {
                        toCheck = currentRooms[currentDistance][i].doors[j].from;
                    }

                    if (!surroundRoomDatas.Contains(toCheck) && toCheck != rootRoom && toCheck != baseRoom && !toCheck.name.Contains("Ventilation")) {
                        surroundRoomDatas.Add(toCheck);
                        currentRooms[currentDistance + 1].Add(toCheck);
                    }
                }
            }

            currentDistance++;
        }

        return surroundRoomDatas[Random.Range(0, surroundRoomDatas.Count)];
    }

    /// <summary>
    /// Inserts each room at this distance into two parallel lists kept sorted by the whole-degree
    /// angle of the room's position from the positive x axis. A room with negative posY maps to 180
    /// to 360 degrees, and equal angles keep their arrival order.
    /// </summary>
    void GetSortedAngleRoomData(int dist, List<RoomData> sortedRoomDataList, List<float> angleList) {
        for (int i = 0; i < instance.roomDistances[dist].Count; i++) {
            float angle = Vector3.Angle(Vector3.right, new Vector3(instance.roomDistances[dist][i].posX, instance.roomDistances[dist][i].posY, 0));
            if (instance.roomDistances[dist][i].posY < 0) angle = 360 - angle;
            angle = Mathf.Floor(angle);

            if (angleList.Count == 0) {
                angleList.Add(angle);
                sortedRoomDataList.Add(instance.roomDistances[dist][i]);
            } else {
                for (int j = 0; j < angleList.Count; j++) {
                    if (angle < angleList[j]) {
                        angleList.Insert(j, angle);
                        sortedRoomDataList.Insert(j, instance.roomDistances[dist][i]);
                        break;
                    } else if (j == angleList.Count - 1) {
                        angleList.Add(angle);
                        sortedRoomDataList.Add(instance.roomDistances[dist][i]);
                        break;
                    }
                }
            }
        }
    }

    float ANGLE_RANGE = 45;

    /// <summary>
    /// Picks a random room with a level, or a distance when byRoomLevel is false, from min to max
    /// inclusive, and appends it to currentList. It skips rooms already in currentList, the current
    /// room and the lost NPC room. When none qualify, it retries levels max + 1 to max + 3, always
    /// by level. It returns null once no level above max exists, which ends the recursion.
    /// </summary>
    public RoomData AddRandomRoomToList(int min, int max, List<RoomData> currentList, bool byRoomLevel = true) {
        RoomData roomData = null;
        List<RoomData> availableRooms = new List<RoomData>();
        for (int i = min; i <= max; i++) {
            if (byRoomLevel) {
                if (roomLevels.ContainsKey(i)) {
                    availableRooms.AddRange(roomLevels[i]);
                }
            } else {
                if (roomDistances.ContainsKey(i)) {
                    availableRooms.AddRange(roomDistances[i]);
                }
            }
        }

        foreach (RoomData rd in currentList) {
            if (availableRooms.Contains(rd)) {
                availableRooms.Remove(rd);
            }
        }

        if (Room.instance != null) {
            if (availableRooms.Contains(Room.instance.roomData)) {
                availableRooms.Remove(Room.instance.roomData);
            }
        }

        if (ConstructionManager.instance.LostNpcRoomData != null) {
            availableRooms.Remove(ConstructionManager.instance.LostNpcRoomData);
        }

        if (availableRooms.Count > 0) {
            roomData = availableRooms[Random.Range(0, availableRooms.Count)];
            currentList.Add(roomData);
        } else {
            if (!roomLevels.Keys.Any(k => k > max)) {
                return null;
            }
            return AddRamdomRoomToList(max + 1, max + 3, currentList);
        }

        return roomData;
    }

    /// <summary>
    /// Level-based shorthand, also used by the retry in AddRandomRoomToList.
    /// </summary>
    public RoomData AddRamdomRoomToList(int min, int max, List<RoomData> currentList) {
        return AddRandomRoomToList(min, max, currentList, true);
    }

    /// <summary>
    /// Shows the room and all its doors on the minimap, and counts one scout for the side quest
    /// named 'Scout' followed by the room type.
    /// </summary>
    public void revealRoom(RoomData roomData) {
        GameManager.instance.miniMap.GetRoomObjectByData(roomData).SetActive(true);
        for (int i = 0; i < roomData.doors.Count; i++) {
            GameManager.instance.miniMap.GetDoorObjectFromData(roomData.doors[i]).SetActive(true);
        }
        QuestManager.instance.UpdateSideQuests("Scout" + roomData.name, "scout", 1);
    }
}
