/*
 * Builds a room's scene objects from its RoomData and the JSON room and block configs. On Start it
 * fills shared static caches and then either gives a static room its portals or starts the
 * generate coroutine. The coroutine first lays background tiles, walls, floors and the surrounding
 * shade; for ventilation rooms it instead walks the path points to lay duct pieces and edge
 * colliders. It then reloads saved flatforms for rooms already initialised, or generates
 * foreground, portals and logic blocks for new ones. Logic blocks are chosen by size fit,
 * positionLevel rules and a difficulty budget, and are recorded in blocksMap or ventilationBlocks
 * so later placement skips occupied cells. loadBlockVisualParts then themes each placed block and
 * turns its marker children into chest, key, enemy and activity spawns.
 */
using System;
using System.Globalization;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using LitJson;

public class RoomGen : MonoBehaviour {

	/// <summary>
	/// Sorting order given to each portal's "Model" sprite in generatePortals.
	/// </summary>
	public const int SORTORDER_DOOR = -50;
	/// <summary>
	/// Offset added to every sprite of a static flatform, and the base for the sorting order of
	/// generated flatform sprites, so blocks draw behind most other sprites.
	/// </summary>
	public const int SORTORDER_BLOCK = -500;

	/// <summary>
	/// Static copies of Map.blockSize, taken when the class is first used; they turn a cell's row
	/// and column into a local position.
	/// </summary>
	public static float cellWidth = Map.blockSize;
	public static float cellHeight = Map.blockSize;
    public GameObject fogSquarePref;
	/// <summary>
	/// Owner of each cell in a normal room, indexed [row, col]. A non-null entry makes
	/// IsCanPutBlockToPosition reject that cell. generate reallocates it before blocks are placed.
	/// </summary>
	public GameBlock[,] blocksMap;

    public Room room;
    public List<ObjectBlock> doorObjectBlocks = new List<ObjectBlock>();
	/// <summary>
	/// World positions taken from "Chess" marker children in loadBlockVisualParts, each shifted by
	/// (1, -2) before the marker is destroyed.
	/// </summary>
	public List<Vector3> chessPositions = new List<Vector3>();
	public List<Vector3> keyPositions = new List<Vector3>();

    /// <summary>
    /// Copied from room.roomData.name in Start and used as the key into RoomGenConfig["rooms"] when
    /// building blocks and choosing themes.
    /// </summary>
    public string roomId;
	public int roomHeight;
	public int roomWidth;
    /// <summary>
    /// String grid [row, col] for the room. generatePortals writes "Door" one cell inward from each
    /// door, and RegisterCells writes block ids. The ladder, DarkRift and space-search helpers read
    /// "Door" and null from it.
    /// </summary>
    public string[,] cells;
	/// <summary>
	/// Foreground occupancy grid, [row, col]; GenerateForeground fills every cell a foreground
	/// block covers with that block's id.
	/// </summary>
	public string[,] foregroundCells;
	
	public List<ObjectBlock> blocks;
	public List<ObjectBlock> foregroundBlocks;

    /// <summary>
    /// Static flag, so it is shared by every room; generate sets it to true when it starts.
    /// </summary>
    public static bool generating = false;

    /// <summary>
    /// Static backing field, so every RoomGen reads the same value; generate clears it on entry and
    /// sets it after OnGenerateComplete has run.
    /// </summary>
    private static bool _generateCom = false;
    public static bool generateComplete
    {
        get { return _generateCom; }
        set { _generateCom = value; }
    }

    public Transform blockContainer;
	public Transform foregroundBlockContainer;

	/// <summary>
	/// Invoked at the end of generate with no null check there, so it must be assigned before the
	/// coroutine gets that far; Start checks for null only on the path where no generation happens.
	/// </summary>
	public System.Action OnGenerateComplete;

	/// <summary>
	/// Parent for background blocks, wall and floor pieces, surround shade and vent walls.
	/// </summary>
	public Transform backgroundContainer;
	public List<ObjectBlock> backgroundBlocks;
	public string[,] bgCells;

	/// <summary>
	/// Scale on block difficulty in PutBlockInListToPosition. A block is admitted only while
	/// difficulty * 0.5 &lt;= currentDifficulty, and the same half difficulty is charged to the
	/// budget.
	/// </summary>
	private static float blockDifficultRate = 0.5f;
    /// <summary>
    /// Difficulty budget for logic block placement. Each placed block adds maxDifficulty / 4 and
    /// subtracts its (scaled) difficulty, so the budget drifts down as harder blocks are placed.
    /// </summary>
    private float _currentDifficulty = 0;
    public float currentDifficulty
    {
        get { return _currentDifficulty; }
        set
        {
            // Clamped to [0, maxDifficulty], so maxDifficulty must be set first, as generate does.
            // Example: with maxDifficulty 8, setting 10 stores 8 and setting -3 stores 0.
            _currentDifficulty = Mathf.Clamp(value, 0f, maxDifficulty);
        }
    }

    public float maxDifficulty = 0;

    /// <summary>
    /// Logic blocks allowed in this room, rebuilt on every generate call. PutBlockInListToPosition
    /// removes a block, or its whole "(" group, once placed, so in the layered normal room
    /// placement each entry is used at most once per generation.
    /// </summary>
    private List<JsonData> roomTypeBlocksList = new List<JsonData>();
	private List<JsonData> roomTypeForegroundBlocksList = new List<JsonData>();
	public List<string> usedBlockIds;
    public List<string> foregroundUsedBlockIds;

    /// <summary>
    /// Shared by every RoomGen and built once in Start from ConfigManager.ObjectBlockConfigLogic.
    /// The entries are the same JsonData objects as in the config, so the "name" and "value"
    /// written onto them are visible everywhere.
    /// </summary>
    public static List<JsonData> allBlocksList;
	public static List<string> allBlockNames;
	/// <summary>
	/// Weight for the roulette pick in PutBlockInListToPosition: (difficulty + priorityValue + 1) *
	/// width * height. Example: difficulty 2, priorityValue 0.5 on a 2x1 block gives 3.5 * 2 = 7.
	/// The +1 keeps a zero-difficulty, zero-priority block above zero weight.
	/// </summary>
	private float GetBlockValue(JsonData data) {
		float priorityValue = (float)(double)data["priorityValue"];
		int width = (int)data["width"];
		int height = (int)data["height"];
		int difficulty = (int)data["difficulty"];
		return (difficulty + priorityValue + 1) * width * height;
	}
	/// <summary>
	/// Duct cells of a ventilation room, keyed "x y" in map coordinates. A key holding null is a
	/// free duct cell, and a key holding a GameBlock is taken; a missing key is not part of the
	/// duct and so never accepts a block.
	/// </summary>
	private Dictionary<string, GameBlock> ventilationBlocks = new Dictionary<string, GameBlock>();

    /// <summary>
    /// Running top, bottom, left and right colliders for ventilation ducts. createBounds grows
    /// these instead of making new ones, so a straight run of duct cells shares one collider per
    /// edge; generate nulls the side entries at a turn to start fresh ones.
    /// </summary>
    public Dictionary<string, BoxCollider2D> currentCols = new Dictionary<string, BoxCollider2D>();
    public GameBlock[,] gameBlocksMap;

    /// <summary>
    /// Shade sprites keyed by sprite name, loaded once and shared by all rooms;
    /// RoomGenConfig["extShade"] maps a position key to one of these names.
    /// </summary>
    private static Dictionary<string, Sprite> surroundShadeSprites;

    /// <summary>
    /// JSON array of { posX, doorType } entries appended by addDoor; created lazily on the first
    /// call.
    /// </summary>
    public JsonData additionalDoors = null;

    private int ladderHighMin = 1;
    private int ladderHighMax = 4;
    /// <summary>
    /// Ladder spacing, in cells: the first ladder starts at least marginLeft from column 0, later
    /// ladders follow at least marginMin after the previous one, and a ladder may sit anywhere in a
    /// window marginMin wide, but never in the last marginRight columns.
    /// </summary>
    private int marginLeft = 1;
    private int marginRight = 1;
    private int marginMin = 4;
    private int marginMax = 6;
	/// <summary>
	/// Index into room.roomData.mainLayerYList of the layer PutBottomBlocksToNormalRoom is
	/// currently filling; reset to 0 before each fill.
	/// </summary>
	private int crMainLayerIndex = 0;
	/// <summary>
	/// Groups of logic blocks whose id contains "(", keyed by the text before the "("; filled by
	/// GetBlocksCanPutInPosition and used by PutBlockInListToPosition to drop every member once one
	/// of them is placed.
	/// </summary>
	private Dictionary<string,List<JsonData>> twenBlocksDic = new Dictionary<string, List<JsonData>> ();

    /// <summary>
    /// The shade atlas and the logic block list are static, loaded once and shared by every room.
    /// Each generation then filters the blocks allowed for its name and writes a weight "value" onto the
    /// shared data.
    /// </summary>
    void Start()
    {
        float time = Time.realtimeSinceStartup;
        // Sprites are stored by name because addSurroundBackgroundBlock looks them up through the
        // names given in the extShade config.
        if (surroundShadeSprites == null)
        {
            surroundShadeSprites = new Dictionary<string, Sprite>();
            Sprite[] extShadeSprites = Resources.LoadAll<Sprite>("Environments/Blocks/ExtShade/Surround_Shade_Atlas");
            foreach (Sprite sprite in extShadeSprites)
            {
                surroundShadeSprites[sprite.name] = sprite;
            }
        }

        // Room must be on the same GameObject; its roomData supplies the id and the grid size used
        // by every later step.
        room = GetComponent<Room>();
        roomId = room.roomData.name;
        roomWidth = room.roomData.width;
        roomHeight = room.roomData.height;
		// Runs for the first RoomGen only. Each config entry gets its key stamped as "name",
		// because block ids are later read from "name" when blocks are added.
		if (allBlocksList == null) {
			allBlocksList = new List<JsonData> ();
            IEnumerable<string> keys = ((IDictionary)ConfigManager.ObjectBlockConfigLogic).Keys as IEnumerable<string>;
			allBlockNames = new List<string>(keys);
			foreach (string blockName in allBlockNames) {
				allBlocksList.Add (ConfigManager.ObjectBlockConfigLogic [blockName]);
				ConfigManager.ObjectBlockConfigLogic [blockName] ["name"] = blockName;
			}
		}
        // Sized [height, width], to match the [row, col] indexing used by the other grids.
        gameBlocksMap = new GameBlock[room.roomData.height, room.roomData.width];
        
		// Done before the static check, so static rooms also get their foreground candidate list.
		InitForgroundBlockList ();
        // Static rooms get no generated blocks. Only a GameObject named "Base" gets portals here;
        // the test uses the GameObject name, not roomData.name.
        if (room.roomData.isStatic) {
			if (name == "Base") {
				generatePortals ();
			} else if (room.isBossRoom) {

			}
            
            return;
        }
        // The Garden scrolling backdrop is added before generation and parented to the background
        // container.
        if (room.roomData.name == "Garden") {
            GameObject garden = Resources.Load("Environments/Blocks/Garden/ScrollBG") as GameObject;
            GameObject gardenGo = Instantiate(garden);
            gardenGo.transform.parent = backgroundContainer;
        }
        // Activities are rolled before generation because loadBlockVisualParts spawns only
        // activities already in Map.instance.activitiesList. Without a RoomGenConfig nothing is
        // generated and completion is reported at once.
        if(ConfigManager.RoomGenConfig != null)
        {
            UpdateActivitiesList();
            StartCoroutine(generate());
        }
        else if(OnGenerateComplete != null)
        {
            OnGenerateComplete();
        }
        // Logs an error for a room already initialised but with no startItems.
        if (room.roomData.inited && room.roomData.startItems == null) {
			Debug.LogError ("error");
		}
	}

    /// <summary>
    /// Keeps the foreground blocks whose allowedRooms contains this room's name. Each config
    /// entry's key is stamped as its "name", which GenerateForeground uses as the block id.
    /// </summary>
    void InitForgroundBlockList() {
        IEnumerable<string> keys = ((IDictionary)ConfigManager.ObjectBlockConfigForeground).Keys as IEnumerable<string>;
        foreach (string key in keys) {
            JsonData data = ConfigManager.ObjectBlockConfigForeground[key];
            data["name"] = key;
            if (data["allowedRooms"].ContainsString(room.roomData.name)) {
                roomTypeForegroundBlocksList.Add(data);
            }
        }
    }

    /// <summary>
    /// Recreates the foreground prefabs saved in roomData.foregrounds, each entry holding an "id"
    /// (the prefab name under Environments/BlockForeground/) and an "x,y" position. Does nothing
    /// when foregrounds is null or not an array.
    /// </summary>
    void LoadSavedForeground() {
        if (room.roomData.foregrounds != null && room.roomData.foregrounds.IsArray) {
            for (int i = 0; i < room.roomData.foregrounds.Count; i++) {
                JsonData fg = room.roomData.foregrounds[i];
                string id = (string)fg["id"];
                GameObject go = foregroundBlockContainer.gameObject.InstantiatePrefab(Resources.Load<GameObject>("Environments/BlockForeground/" + id), true, true);
                go.transform.localPosition = ParsePosition((string)fg["position"]);
                go.name = id;
            }
        }
    }

    /// <summary>
    /// Rebuilds an already initialised room from roomData.blocks instead of placing blocks at
    /// random. Each saved block becomes an empty parent under room.flatformGroup, and each of its
    /// flatforms is loaded by id, positioned from its "x,y" string and given back its saved
    /// component data.
    /// </summary>
    void LoadFlatformsFromData() {
        LoadSavedForeground();

        string flatformInputDir = "Environments/Input/";
		JsonData blocks = room.roomData.blocks;
		for (int i = 0; i < blocks.Count; i++) {
			JsonData bData = blocks[i];
			GameObject bGo = new GameObject();
			bGo.transform.parent = room.flatformGroup;
			bGo.name = (string)bData["id"];
			bGo.transform.localPosition = ParsePosition ((string)bData ["position"]);

			JsonData flatforms = bData ["flatforms"];
			if (flatforms.IsArray) {
				for (int j = 0; j < flatforms.Count; j++) {
                    JsonData fData = bData["flatforms"][j];

                    string fId = (string)fData["id"];

                    // The folder is chosen from the id: an id containing "Static" is loaded from
                    // Input/Static/, otherwise one containing "BgObject" from Input/Decoration/,
                    // and any other id from Input/ itself. "Static" is tested first.
                    bool isStaticPrefab = fId.Contains("Static");

                    string prefabPath = flatformInputDir + fId;
                    if (isStaticPrefab) {
                        prefabPath = flatformInputDir + "Static/" + fId;
                    } else if (fId.Contains("BgObject")) {
                        prefabPath = flatformInputDir + "Decoration/" + fId;
                    }
                    GameObject fPref = Resources.Load<GameObject>(prefabPath);
                    // Logs the flatform id, the parent block name and the path tried, to help find
                    // the missing resource.
                    if (fPref == null) {
                        Debug.LogError("Missing Input Static, need check library " + fId +" in block" + bGo.name +" "+prefabPath);
                    }
					GameObject fGo = (GameObject)GameObject.Instantiate (fPref);

					fGo.transform.parent = bGo.transform;
					fGo.transform.localPosition = ParsePosition ((string)fData ["position"]);
					fGo.name = fId;

					// Each component present on the prefab is handed the sub-object of the saved
					// data that matches it (dynamicFlatform, dynamicObject, wallGun, hiddenSpike,
					// lampLight, switchController).
					if (fGo.GetComponent<DynamicFlatform> () != null) {
						DynamicFlatform df = fGo.GetComponent<DynamicFlatform> ();
						df.data = fData ["dynamicFlatform"];
					}
                    if (fGo.GetComponent<DynamicObject>() != null) {
                        DynamicObject df = fGo.GetComponent<DynamicObject>();
                        df.data = fData["dynamicObject"];
                    }

                    // A "hazard" key adds a FlatformBase carrying the saved hazard data.
                    if (fData.ContainsKey("hazard")) {
                        FlatformBase flatformBase = fGo.AddComponent<FlatformBase>();
                        flatformBase.hazardData = fData["hazard"];
                    }
                    if (fGo.GetComponent<WallGun>() != null) {
                        WallGun wg = fGo.GetComponent<WallGun>();
                        wg.SetData(fData["wallGun"]);
                    }
                    if (fGo.GetComponent<HiddenSpike>() != null) {
                        HiddenSpike hs = fGo.GetComponent<HiddenSpike>();
                        hs.SetData(fData["hiddenSpike"]);
                    }
                    if (fGo.GetComponent<LampLight>() != null) {
                        LampLight ld = fGo.GetComponent<LampLight>();
                        ld.SetData(fData["lampLight"]);
                    }
                    if (fGo.GetComponent<SwitchController>() != null) {
                        SwitchController sc = fGo.GetComponent<SwitchController>();
                        sc.SetData(fData["switchController"]);
                    }

                    // Every sprite of a static flatform is moved by SORTORDER_BLOCK, tracking the
                    // lowest and highest result. Non-sprite renderers then go one below the
                    // lowest, or relative to the lowest or highest through BlockCustomSortOrder.
                    // Example: sprites at 0 and 10 become -500 and -490; a plain mesh gets -501; a
                    // "Largest" custom order with Offset 2 gets -488.
                    if (isStaticPrefab) {
                        int minDepth = 9999;
                        int maxDepth = -9999 + SORTORDER_BLOCK;
                        SpriteRenderer[] srs = fGo.GetComponentsInChildren<SpriteRenderer>();
                        if (srs != null) {
                            for (int j2 = 0; j2 < srs.Length; j2++) {
                                SpriteRenderer sPartRenderer = srs[j2];
                                sPartRenderer.sortingOrder += SORTORDER_BLOCK;
                                if (srs[j2].sortingOrder < minDepth) {
                                    minDepth = srs[j2].sortingOrder;
                                }
                                if (srs[j2].sortingOrder > maxDepth) {
                                    maxDepth = srs[j2].sortingOrder;
                                }
                            }
                        }

                        // GetComponentsInChildren<Renderer> also returns the SpriteRenderers
                        // handled above, so those are skipped by the SpriteRenderer check inside
                        // the loop.
                        Renderer[] meshRs = fGo.GetComponentsInChildren<Renderer>(); 
                        if (meshRs != null) {
                            for (int j2 = 0; j2 < meshRs.Length; j2++) {
                                if (meshRs[j2].gameObject.GetComponent<SpriteRenderer>() == null) {
                                    var customOderObj = meshRs[j2].gameObject.GetComponent<BlockCustomSortOrder>();
                                    if (customOderObj == null) {
                                        meshRs[j2].sortingOrder = minDepth - 1;
                                    } else {
                                        if (customOderObj.CompareTo == BlockCustomSortOrder.BlockSortCompareOrder.Smallest) {
                                            meshRs[j2].sortingOrder = minDepth + customOderObj.Offset;
                                        } else {
                                            meshRs[j2].sortingOrder = maxDepth + customOderObj.Offset;
                                        }
                                    }
                                   
                                }
                            }
                        }
                    }

                    // Non-static flatforms have their sprite rebuilt from the saved theme, part
                    // name and variant. FlipFlatform parts put the renderer on
                    // rotateRoot/FlatformVisual, so the visual turns with the part.
                    if (!isStaticPrefab) {
                        if (fData.ContainsKey("visual")) {
                            JsonData visual = fData["visual"];
                            string tType = (string)visual["themeType"];
                            string pName = (string)visual["partName"];
                            int variant = (int)visual["variant"];
                            Sprite visualSprite = ConfigManager.GetBlockVisualSprite(tType, pName, variant);
                            SpriteRenderer sr = null;
                            if (pName.Contains("FlipFlatform")) {
                                sr = fGo.transform.FindChild("rotateRoot").FindChild("FlatformVisual").gameObject.AddComponent<SpriteRenderer>();
                            } else {
                                sr = fGo.AddComponent<SpriteRenderer>();
                            }

                            sr.sprite = visualSprite;
                            sr.sortingOrder = (int)visual["sortingOrder"];
                        }
                    }
				}
			}

		}
	}

    /// <summary>
    /// Parses "x,y" with the invariant culture, so a saved "3.5,-2" reads as (3.5, -2, 0) under any
    /// locale. Parts after the second are ignored, and fewer than two parts throws.
    /// </summary>
    Vector3 ParsePosition(string str) {
		string[] arr = str.Split (','); 
		Vector3 v = new Vector3 (float.Parse (arr [0], CultureInfo.InvariantCulture), float.Parse (arr [1], CultureInfo.InvariantCulture), 0);
		return v;
	}

	void Update() {
    }

	/// <summary>
	/// Appends { posX, doorType } to additionalDoors; the first Add turns the new JsonData into an
	/// array.
	/// </summary>
	public void addDoor(int posX, int doorType) {
		if (additionalDoors == null) {
			additionalDoors = new JsonData ();
		}

		JsonData newDoor = new JsonData ();
		newDoor ["posX"] = posX;
		newDoor ["doorType"] = doorType;

		additionalDoors.Add (newDoor);
	}

	/// <summary>
	/// Classifies a cell against the room for door placement. Rows at or below 0 give "LB" (col
	/// &lt; 0), "B" (col inside) or "RB"; inside rows give "L" (col &lt;= 0), "C" or "R"; any row
	/// at or above roomHeight gives "T". Example in a 5-wide room: (0, -1) is "LB", (0, 5) is "RB",
	/// (2, 0) is "L".
	/// </summary>
	public string getPosKeyDoor(int row, int col) {

        if (row <= 0) {
            if (col < 0)
                return "LB";

            if (col < roomWidth)
                return "B";

            return "RB";
        }

        if (row < roomHeight) {
            if (col <= 0)
                return "L";

            if (col < roomWidth)
                return "C";

            return "R";
        }

        return "T";
    }

    /// <summary>
    /// Maps a cell to its background tile key. With forDoor false, the first and last column and
    /// row become edges and corners; with forDoor true only cells outside the room do. Example in a
    /// 4x3 room: (0,0) BL, (0,2) B, (0,3) BR, (1,0) L, (1,3) R, (2,0) TL, (2,3) TR. customRoomData
    /// supplies another room's size when its cells are classified.
    /// </summary>
    public string getPosKey(int row, int col, bool forDoor = false, RoomData customRoomData = null) {
        int w = roomWidth;
        int h = roomHeight;
        if (customRoomData != null) {
            w = customRoomData.width;
            h = customRoomData.height;
        }

        if (row <= 0) {
            if (col < (forDoor ? 0 : 1))
                return "BL";

            if (col < (w - (forDoor ? 0 : 1)))
                return "B";
            
            return "BR";
        }

        if (row < (h - (forDoor ? 0 : 1))) {
            if (col <= 0)
                return "L";
            
            if (col < (w - (forDoor ? 0 : 1)))
                return "C";
            
            return "R";
        }

        if (col < (forDoor ? 0 : 1))
            return "TL";

        if (col < (w - (forDoor ? 0 : 1)))
            return "T";
        
        return "TR";
    }

    /// <summary>
    /// Maps a cell outside the room to its surround shade key. Rows below 0 use the bottom keys,
    /// rows 0 to roomHeight-1 use left or right by the sign of col, and rows above use the top
    /// keys. Example in a 4x3 room: (-2,0) BL, (-2,2) B, (0,-2) BL, (1,5) R, (2,-2) TL, (4,1) T.
    /// </summary>
    public string getPosKeyExt(int row, int col) {
        if (row < 0) {
            if (col < 1)
                return "BL";

            if (col < (roomWidth - 1))
                return "B";
            
            return "BR";
        }

        if (row == 0) {
            if (col < 0)
                return "BL";
            
            return "BR";
        }

        if (row < (roomHeight - 1)) {
            if (col < 0)
                return "L";
            
            return "R";
        }

        if (row == (roomHeight - 1)) {
            if (col < 0)
                return "TL";
            
            return "TR";
        }

        if (col < 1)
            return "TL";

        if (col < (roomWidth - 1))
            return "T";
        
        return "TR";
    }

    /// <summary>
    /// Floor variants 3 to 5 are carpet, and every other value, including 1 and 2, is wood.
    /// </summary>
    public static FlatformMaterial FloorVarToFlatformMat(int floorVar) {
        switch (floorVar) {
            case 1:
            case 2:
                return FlatformMaterial.wood;
            case 3:
            case 4:
            case 5:
                return FlatformMaterial.carpet;
            default:
                return FlatformMaterial.wood;
        }
    }

    /// <summary>
    /// Makes one edge collider under room.bounds on layer 8. The name "Bound" is what
    /// UpdateCharPositionWhenMoveToRoom tests to tell edge colliders from other flatforms.
    /// </summary>
    private BoxCollider2D createBound(float width, float height) {
        GameObject boundGo = new GameObject();
		boundGo.layer = 8;
		boundGo.name = "Bound";

        boundGo.transform.parent = room.bounds;
        BoxCollider2D boundCol = boundGo.AddComponent<BoxCollider2D>();

        boundCol.size = new Vector2(width, height);
        
        return boundCol;
    }

    /// <summary>
    /// Adds the requested edges ("T", "B", "L", "R") of one cell at pos. If currentCols is non-null
    /// it is the dictionary used and changed, so results carry over between calls. An edge already
    /// present grows by the cell size, and its offset shifts half a block toward the new cell.
    /// Example: a top collider 10 wide with offset.x 5, extended to the right, becomes 20 wide with
    /// offset.x 10. The half-block shift assumes a width of Map.blockSize, which every caller
    /// passes.
    /// </summary>
    private Dictionary<string, BoxCollider2D> createBounds(Vector3 pos, float width, float height, string edges = "TBLR") {
        Dictionary<string, BoxCollider2D> boundCols = null;
        if (currentCols != null) {
            boundCols = currentCols;
        } else {
            boundCols = new Dictionary<string, BoxCollider2D>();
            boundCols.Add("T", null);
			boundCols.Add("B", null);
			boundCols.Add("L", null);
			boundCols.Add("R", null);
        }

        if (edges.Contains("T")) {
			if (boundCols["T"] != null) {
				boundCols["T"].size = new Vector2(boundCols["T"].size.x + width, boundCols["T"].size.y);
				boundCols["T"].offset = new Vector2(boundCols["T"].offset.x - Map.blockSize * (boundCols["T"].transform.localPosition.x < pos.x ? -0.5f : 0.5f), boundCols["T"].offset.y);
			} else {
				BoxCollider2D newBound = createBound(width, Map.boundThickness);
	            newBound.transform.localPosition = pos;
	            boundCols["T"] = newBound;

	            // A new top collider is Map.boundThickness tall and sits just above the cell:
	            // offset (width/2, height + thickness/2) from pos.
	            newBound.offset = new Vector2(newBound.size.x * 0.5f, height + newBound.size.y * 0.5f);
			}
        }

        if (edges.Contains("B")) {
			if (boundCols["B"] != null) {
				boundCols["B"].size = new Vector2(boundCols["B"].size.x + width, boundCols["B"].size.y);
				boundCols["B"].offset = new Vector2(boundCols["B"].offset.x - Map.blockSize * (boundCols["B"].transform.localPosition.x < pos.x ? -0.5f : 0.5f), boundCols["B"].offset.y);
			} else {
				BoxCollider2D newBound = createBound(width, Map.boundThickness);
	            newBound.transform.localPosition = pos;
	            boundCols["B"] = newBound;

	            // The bottom collider's negative offset.y is what UpdateCharPositionWhenMoveToRoom
	            // uses to accept a "Bound" hit as a floor.
	            newBound.offset = new Vector2(newBound.size.x * 0.5f, -newBound.size.y * 0.5f);
			}
        }

        if (edges.Contains("L")) {
			if (boundCols["L"] != null) {
				boundCols["L"].size = new Vector2(boundCols["L"].size.x, boundCols["L"].size.y + height);
				boundCols["L"].offset = new Vector2(boundCols["L"].offset.x, boundCols["L"].offset.y - Map.blockSize * (boundCols["L"].transform.localPosition.y < pos.y ? -0.5f : 0.5f));
			} else {
				BoxCollider2D newBound = createBound(Map.boundThickness, height);
	            newBound.transform.localPosition = pos;
	            boundCols["L"] = newBound;

	            newBound.offset = new Vector3(-Map.boundThickness * 0.5f, height * 0.5f);
			}
        }

        if (edges.Contains("R")) {
			if (boundCols["R"] != null) {
				boundCols["R"].size = new Vector2(boundCols["R"].size.x, boundCols["R"].size.y + height);
				boundCols["R"].offset = new Vector2(boundCols["R"].offset.x, boundCols["R"].offset.y - Map.blockSize * (boundCols["R"].transform.localPosition.y < pos.y ? -0.5f : 0.5f));
			} else {
				BoxCollider2D newBound = createBound(Map.boundThickness, height);
	            newBound.transform.localPosition = pos;
	            boundCols["R"] = newBound;

	            newBound.offset = new Vector3(width + Map.boundThickness * 0.5f, height * 0.5f);
			}
        }


		// Every collider in the dictionary, not only the ones touched in this call, gets a
		// FlatformBase. Its material is metal when this GameObject is named "Ventilation", and
		// otherwise comes from the room's floorVar.
		if (boundCols != null && boundCols.Values.Count > 0) {
			foreach (BoxCollider2D boundBox in boundCols.Values) {
                if (boundBox == null)
                    continue;

                FlatformBase boundFlatformBase = boundBox.gameObject.GetOrAddComponent<FlatformBase>();
                
                if (name == "Ventilation")
                        boundFlatformBase.fMat = FlatformMaterial.metal;
                else
					boundFlatformBase.fMat = FloorVarToFlatformMat(room.roomData.floorVar);
			}
		}


        return boundCols;
    }

    /// <summary>
    /// Mirrors every letter of an edge or corner key, for example "TL" to "BR". Any other key,
    /// including "C", "H" and "V", gives null.
    /// </summary>
    private string getOppositeKey(string posKey) {
        switch (posKey) {
            case "L":
                return "R";
            case "R":
                return "L";
            case "T":
                return "B";
            case "B":
                return "T";
            case "TL":
                return "BR";
            case "TR":
                return "BL";
            case "BL":
                return "TR";
            case "BR":
                return "TL";
            default:
                return null;
        }
    }

    /// <summary>
    /// Creates one RoomPortal per door and records where each door sits. Normal rooms mark the cell
    /// just inside the door as "Door" in cells, and ventilation rooms mark the adjacent duct
    /// CellData. The block placers later read these marks to put door blocks in those cells.
    /// </summary>
    public void generatePortals() {

        // Null for normal rooms, which picks the branch below.
        VentilationData ventilation = room.roomData as VentilationData; 

        room.portals = new List<RoomPortal>();
        foreach (DoorData dData in room.roomData.doors) {
            float posX = (dData.posX - room.roomData.posX) * Map.blockSize;
            float posY = (dData.posY - room.roomData.posY) * Map.blockSize;
            string doorPosKey = null;
            bool requireGhosDoor = false;

            if (ventilation == null) {

                // Positions are divided by 10 before classifying. The door key becomes the portal
                // prefab key and portal direction.
                doorPosKey = getPosKeyDoor((int)posY / 10, (int)posX / 10);
                
                // A bottom corner key is reduced to its side letter ("LB" to "L") when the
                // neighbour is a ventilation room or lies at a different posY; otherwise the
                // corner portal is kept.
                if (doorPosKey.In("LB", "RB")) {
                    if ((dData.from is VentilationData) || (dData.to is VentilationData)) {
                        doorPosKey = doorPosKey.Substring(0, 1);
                    } else {
                        RoomData nextRoomData = (dData.to == room.roomData) ? dData.from : dData.to;
                        if (dData.posY != nextRoomData.posY) {
                            doorPosKey = doorPosKey.Substring(0, 1);
                        }
                    }

                    requireGhosDoor = true;
                }
                
                // Static rooms reach here without generate having allocated cells, so it is
                // created on demand.
                if (cells == null)
                    cells = new string[roomHeight, roomWidth];
                int colPlusMargin = 0;
                int rowPlusMargin = 0;
                // The mark moves one cell inward from the door's side. Example: a key starting
                // with "L" at column -1 marks column 0; one starting with "T" at row roomHeight
                // marks row roomHeight - 1. Keys starting with "C" are not moved.
                switch (doorPosKey.Substring(0, 1)) {
                    case "L":
                        colPlusMargin = 1;
                        break;
                    case "R":
                        colPlusMargin = -1;
                        break;
                    case "B":
                        rowPlusMargin = 1;
                        break;
                    case "T":
                        rowPlusMargin = -1;
                        break;
                }

                cells[(int)posY / 10 + rowPlusMargin, (int)posX / 10 + colPlusMargin] = "Door";

                
            } else {
                // Finds the first duct cell orthogonally next to the door. The key names the
                // door's side of that cell: a cell to the right of the door gives "L", and one
                // above gives "B".
                requireGhosDoor = true;
                int index = -1;
                for (int i = 0; i < room.roomData.cells.Count; i++) {
                    if (room.roomData.cells[i].posY == dData.posY && Mathf.Abs(room.roomData.cells[i].posX - dData.posX) == 1) {
                        index = i;
                        doorPosKey = (room.roomData.cells[i].posX > dData.posX) ? "L" : "R";
                        break;
                    }
                    if (room.roomData.cells[i].posX == dData.posX && Mathf.Abs(room.roomData.cells[i].posY - dData.posY) == 1) {
                        index = i;
                        doorPosKey = (room.roomData.cells[i].posY > dData.posY) ? "B" : "T";
                        break;
                    }
                }
                if (index >= 0) {
                    room.roomData.cells[index].blockId = "Door";
                }
            }

            // The prefab comes from RoomGenConfig["portals"][key], and the portal is re-parented
            // under this room.
            RoomPortal roomPortal = addPortal(doorPosKey);
            roomPortal.transform.parent = transform;
            GameObject portalGo = roomPortal.gameObject;
            // The name ends with the key and the position divided by 10, so portals in one room
            // get distinct names.
            portalGo.name += "__" + doorPosKey + "_" + posX / 10 + "_" + posY / 10;
            roomPortal.transform.localPosition = new Vector3(posX, posY, 0);
            roomPortal.doorData = dData;
            // The next room is whichever end of the door is not this room.
            roomPortal.nextRoom = dData.from == room.roomData ? dData.to : dData.from;

            room.portals.Add(roomPortal);
            roomPortal.openGUIPref = room.portalOpenGUIPref;

            // Expects a child named "Model" with a SpriteRenderer; it is put at SORTORDER_DOOR.
            SpriteRenderer sr = roomPortal.transform.Find("Model").GetComponent<SpriteRenderer>();

            sr.sortingOrder = SORTORDER_DOOR;

            // Only the first child carrying SpriteTiling is destroyed.
            SpriteTiling st = null;
            for (int i = 0; i < roomPortal.transform.childCount; i++) {
                st = roomPortal.transform.GetChild(i).GetComponent<SpriteTiling>();
                if (st != null) {
                    Destroy(st.gameObject);
                    break;
                }
            }
        }
    }

	/// <summary>
	/// Places the character on entering the room. After a rat hole it uses the map spawn position
	/// and clears the flag; that check sits inside the loop, so it runs only if the room has a
	/// portal. Otherwise it starts from the portal matching Map.instance.startDoor plus its
	/// collider offset. It then adds the offset saved from the previous door and steps inward: 2.4
	/// down through a top door, and 0.5 toward the room through a side door.
	/// </summary>
	void UpdateCharPositionWhenMoveToRoom() {
		for (int i = 0; i < room.portals.Count; i++) {
            if (GameManager.instance.ratHoleGroup.GetComponent<RatHoleGroup>().usingRatHole) {
                Map.instance.character.SetStartPosition(Map.instance.spawnPosition);
                GameManager.instance.ratHoleGroup.GetComponent<RatHoleGroup>().usingRatHole = false;
                break;
            }

			if (room.portals[i].doorData == Map.instance.startDoor) {
				string doorDirection = room.portals[i].doorDirection.Substring(0, 1);
                float colPlus = 0;
                float rowPlus = 0;
                Vector3 newPosition = room.portals[i].transform.position + new Vector3(room.portals[i].GetComponent<BoxCollider2D>().offset.x + colPlus, room.portals[i].GetComponent<BoxCollider2D>().offset.y + rowPlus);

				if (doorDirection.In("T", "B")) {
					newPosition += new Vector3(Map.instance.lastDoorRelativeOffsetX, 0);

                    newPosition += Vector3.up * (doorDirection == "T" ? -2.4f : 0);
				}
				if (doorDirection.In("L", "R")) {
					newPosition += new Vector3(0, Map.instance.lastDoorRelativeOffsetY);

                    newPosition += Vector3.right * (doorDirection == "L" ? 1 : -1) * 0.5f;
				}

				// The saved door offsets apply to one entry only, so they are cleared once used.
				Map.instance.lastDoorRelativeOffsetX = 0;
				Map.instance.lastDoorRelativeOffsetY = 0;

                // Looks up to 2.5 units upward for a flatform above the start point. A "Bound" hit
                // counts only when its offset.y is negative, which only bottom edge colliders
                // have. For a top door the character goes 2 below the hit collider's underside;
                // otherwise it stands on the collider's top.
                int flatformLayerMask = 1 << LayerMask.NameToLayer("Flatform");
                RaycastHit2D hitFlatform = Physics2D.Raycast(newPosition, Vector2.up, 2.5f, flatformLayerMask);
                if (hitFlatform.collider != null) {
                    bool standOnFlatform = true;
                    if (hitFlatform.collider.name == "Bound") {
                        if (hitFlatform.collider.GetComponent<BoxCollider2D>().offset.y >= 0) {
                            standOnFlatform = false;
                        }
                    }
                    if (standOnFlatform) {
                        BoxCollider2D boundBox = (BoxCollider2D)hitFlatform.collider;
                        if (room.portals[i].doorDirection == "T") {
                            float epY = boundBox.transform.position.y + boundBox.offset.y - boundBox.size.y / 2;
                            newPosition.y = epY - 2;
                        } else {
                            float val = boundBox.transform.position.y + boundBox.offset.y + boundBox.size.y / 2;
                            newPosition.y = val;
                        }
                    }
                }
                Map.instance.character.SetStartPosition(newPosition);
                break;
			}
		}
	}

    /// <summary>
    /// A non-zero row lays a full row of surround tiles across the room width; otherwise a non-zero
    /// col lays a full column along its height. Both zero does nothing. generate uses rows -2 and
    /// roomHeight+1 and columns -2 and roomWidth+1.
    /// </summary>
    public void generateSurroundBackground(int row = 0, int col = 0, float rowOffset = 0, float colOffset = 0) {
        if (row != 0) {
            for (col = 0; col < roomWidth; col++) {
                addSurroundBackgroundBlock(row, col, rowOffset, colOffset);
            }
        } else if (col != 0) {
			for (row = 0; row < roomHeight; row++) {
				addSurroundBackgroundBlock(row, col, rowOffset, colOffset);
			}
        }
    }

    /// <summary>
    /// Adds one shade tile outside the room. It is offset from the cell grid by the scaled row or
    /// column offset, adjusted by the wall thickness. Its sprite comes from the getPosKeyExt key
    /// through the extShade config, at sorting order 4000. If the same map cell belongs to a
    /// neighbouring room, that room's background, walls and floor are drawn there too.
    /// </summary>
    private void addSurroundBackgroundBlock(int row, int col, float rowOffset, float colOffset) {
        int posY = row + room.roomData.posY;
        int posX = col + room.roomData.posX;
        Vector3 pos = new Vector3(
            (posX - room.roomData.posX) * Map.blockSize + (colOffset != 0 ? (colOffset * Map.blockSize).PlusAbsolute(-Map.wallThickness) : 0),
            (posY - room.roomData.posY) * Map.blockSize + (rowOffset != 0 ? (rowOffset * Map.blockSize).PlusAbsolute(-Map.wallThickness) : 0),
            0
            );
        GameObject shadeGo = new GameObject();
        shadeGo.transform.parent = backgroundContainer;
        shadeGo.transform.localPosition = pos;

        string shadeCell = getPosKeyExt(row, col);

        shadeGo.name = "Shade_" + shadeCell;
        SpriteRenderer shadeSr = shadeGo.AddComponent<SpriteRenderer>();
        shadeSr.sprite = surroundShadeSprites[(string)ConfigManager.RoomGenConfig["extShade"][shadeCell]];
        shadeSr.sortingOrder = 4000;


        // The map cell's owner decides the branch. Nothing more is drawn when it has no RoomData
        // or the cell lies outside that room.
        object roomDataObj = Map.instance.GetRoomDataFromMap(posY, posX);

        RoomData roomData = null;
        VentilationData ventilateData = roomDataObj as VentilationData;

        if (ventilateData == null) {
            roomData = roomDataObj as RoomData;
            if (roomData == null)
                return;

            if (!Map.instance.IsCellInRoom(posY, posX, roomData)) {
                return;
            }

            // The cell is converted to the neighbour's own row and column, so its tile key comes
            // from the neighbour's size and config.
            int cRow = posY - roomData.posY;
            int cCol = posX - roomData.posX;

            JsonData roomConfig = ConfigManager.RoomGenConfig["rooms"][roomData.name];

            string cPosKey = getPosKey(cRow, cCol, false, roomData);
            ObjectBlock bgBlock = addBgBlock(roomConfig["backgroundBlocks"][cPosKey].ToString(), roomData);

            // Fog color children are switched off on neighbour tiles, so only this room's own fog
            // applies.
            for (int bGoIndx = 0; bGoIndx < bgBlock.transform.childCount; bGoIndx++) {
                Transform child = bgBlock.transform.GetChild(bGoIndx);
                if (child.name.Contains("FogColor")){
                    child.gameObject.SetActive(false);
                }
            }

            float offy = 0;
       
            // Neighbour tiles above this room are raised by Map.floorThickness.
            if (row >= room.roomData.height) {
                offy = Map.floorThickness;
            }

            bgBlock.transform.localPosition = pos + Vector3.up * offy;

            // Walls use the neighbour's key, and a floor is added only for the neighbour's bottom
            // row.
            addWallBlock(cPosKey, cRow, cCol, roomData);
            if (cRow <= 0)
                addFloorBlock(cCol, roomData);
        }else{
            // A ventilation neighbour is drawn only on cells in its path map, using the piece key
            // stored for that cell.
            Dictionary<string, string> cellMap = GetVentCellMap(ventilateData);
            JsonData roomConfig = ConfigManager.RoomGenConfig["rooms"][ventilateData.name];
            if (!cellMap.ContainsKey(posY+"_"+posX)) {
                return;
            }

            string cPosKey = cellMap[posY + "_" + posX];
            ObjectBlock bgBlock = addBgBlock(roomConfig["backgroundBlocks"][cPosKey].ToString(), ventilateData);
            Transform fogChild = bgBlock.transform.Find("FogColor");
            if (fogChild != null) {
                fogChild.gameObject.SetActive(false);
            }
            bgBlock.transform.localPosition = pos;
            // Straight "V" and "H" ducts get no walls. Other pieces get walls shifted one block
            // minus the wall thickness back toward this room. The shift depends on which side of
            // the room the cell lies.
            if (!cPosKey.In("V", "H")) {
                float offX = 0;
                float offY = 0;
              
                if (row >= room.roomData.height) {
                    offY = Map.wallThickness - Map.blockSize;
                }
                if (row < 0) {
                    offY = Map.blockSize - Map.wallThickness;
                }
                if (col >= room.roomData.width) {
                    offX = Map.wallThickness - Map.blockSize;
                }
                if (col < 0) {
                    offX = Map.blockSize - Map.wallThickness;
                }

                string cellStr = string.Empty;
                // isRemote makes addWallBlockVent return early for two-letter corner keys, so on
                // this path only the single letters of cellStr produce wall objects. Example: an
                // end piece "T" gives getSolidSides("B") = "TLR", which is three walls.
                if (cPosKey.In("TL", "TR", "BL", "BR")) {
                    string opositeKey = getOppositeKey(cPosKey);
                    addWallBlockVent(opositeKey, posY, posX, null, offY, offX, true);
                    cellStr = opositeKey;
                } else {
                    cellStr = getSolidSides(getOppositeKey(cPosKey));
                    switch (cPosKey) {
                        case "T":
                            addWallBlockVent("TL", posY, posX, null, offY, offX, true);
                            addWallBlockVent("TR", posY, posX, null, offY, offX, true);
                            break;
                        case "B":
                            addWallBlockVent("BL", posY, posX, null, offY, offX, true);
                            addWallBlockVent("BR", posY, posX, null, offY, offX, true);
                            break;
                        case "L":
                            addWallBlockVent("TL", posY, posX, null, offY, offX, true);
                            addWallBlockVent("BL", posY, posX, null, offY, offX, true);
                            break;
                        case "R":
                            addWallBlockVent("TR", posY, posX, null, offY, offX, true);
                            addWallBlockVent("BR", posY, posX, null, offY, offX, true);
                            break;
                    }
                }

                foreach (char c in cellStr) {
                    addWallBlockVent(c.ToString(), posY, posX, null, offY, offX, true);
                }
            }
        }
    }

    /// <summary>
    /// Builds, once per ventilation and then from ConfigManager.VentCellMap, a map from "posY_posX"
    /// to each duct cell's piece key. The first path point gets its key toward the next point and
    /// the last point its key toward the previous one. Cells between points get "H" or "V", and
    /// inner points get a two-letter turn key. Returns null for normal rooms. A path that visits
    /// one cell twice would repeat a key, which Dictionary.Add rejects.
    /// </summary>
    public static Dictionary<string, string> GetVentCellMap(RoomData roomData) {
        VentilationData ventilation = roomData as VentilationData;
        if (ventilation == null) {
            return null;
        }

        if (ConfigManager.VentCellMap.ContainsKey(ventilation)) {
            return ConfigManager.VentCellMap[ventilation];
        }

        Dictionary<string, string> ventCellMap = new Dictionary<string, string>();

        for (int i = 0; i < ventilation.paths.Count; i++) {
            if (i == 0) {
                ventCellMap.Add(ventilation.paths[i].posY + "_" + ventilation.paths[i].posX, ventilation.getRelativePosKey(i, i + 1));
            }else if (ventilation.paths[i].posX != ventilation.paths[i - 1].posX) {
                // The straight cells come before the end point of the run. Example: points at x 0
                // and x 3 on one row add "H" at x 1 and x 2, then the turn or end key at x 3.
                int diff = Mathf.Abs(ventilation.paths[i - 1].posX - ventilation.paths[i].posX);

                for (int j = diff - 1; j >= 0; j--) {
                    if (j == 0) {
                        if (i == ventilation.paths.Count - 1) {
                            ventCellMap.Add(ventilation.paths[i].posY + "_" + ventilation.paths[i].posX, ventilation.getRelativePosKey(i, i - 1));
                        }else {
                            string pos0 = ventilation.getRelativePosKey(i - 1, i);
                            string pos1 = ventilation.getRelativePosKey(i + 1, i);
                            string value = null;
                            // The T or B letter goes first: "T" + "L" and "L" + "T" both give
                            // "TL".
                            if (pos0.In("T", "B")) {
                                value = pos0 + pos1;
                            } else {
                                value = pos1 + pos0;
                            }
                            ventCellMap.Add(ventilation.paths[i].posY + "_" + ventilation.paths[i].posX, value);
                        }
                    } else {
                        ventCellMap.Add(ventilation.paths[i].posY + "_" + (ventilation.paths[i].posX + (ventilation.paths[i].posX > ventilation.paths[i - 1].posX ? -j : j)), "H");
                    }
                }

            } else if (ventilation.paths[i].posY != ventilation.paths[i - 1].posY) {
                int diff = Mathf.Abs(ventilation.paths[i - 1].posY - ventilation.paths[i].posY);

                for (int j = diff - 1; j >= 0; j--) {
                    if (j == 0) {
                        if (i == ventilation.paths.Count - 1) {
                            ventCellMap.Add(ventilation.paths[i].posY + "_" + ventilation.paths[i].posX, ventilation.getRelativePosKey(i, i-1));
                        } else {
                            string pos0 = ventilation.getRelativePosKey(i - 1, i);
                            string pos1 = ventilation.getRelativePosKey(i + 1, i);
                            string value = null;
                            if (pos0.In("T", "B")) {
                                value = pos0 + pos1;
                            } else {
                                value = pos1 + pos0;
                            }
                            ventCellMap.Add(ventilation.paths[i].posY + "_" + ventilation.paths[i].posX, value);
                        }
                    } else {
                        ventCellMap.Add((ventilation.paths[i].posY + (ventilation.paths[i].posY > ventilation.paths[i - 1].posY ? -j : j)) + "_" + ventilation.paths[i].posX, "V");
                    }
                }
            }
        }

        ConfigManager.VentCellMap.Add(ventilation, ventCellMap);

        return ventCellMap;
    }

    /// <summary>
    /// Draws the outer walls of one duct cell built in generate, with isRemote false, so corner
    /// pieces are kept here. A corner piece gets the opposite corner, and an end piece the two
    /// corners on its key side. Then for each solid edge it adds a wall and looks two cells past
    /// that edge. If a normal room lies there, it draws that room's background tile pulled back
    /// toward the duct, with a shade sprite.
    /// </summary>
    public void addSurroundBackgroundBlockVent(CellData cellData) {
        if (cellData.posKey.In("TL", "TR", "BL", "BR")) {
            string opositeKey = getOppositeKey(cellData.posKey);
            addWallBlockVent(opositeKey, cellData.posY, cellData.posX, null, 0, 0);
        }
        switch (cellData.posKey) {
            case "T":
                addWallBlockVent("TL", cellData.posY, cellData.posX, null, 0, 0);
                addWallBlockVent("TR", cellData.posY, cellData.posX, null, 0, 0);
                break;
            case "B":
                addWallBlockVent("BL", cellData.posY, cellData.posX, null, 0, 0);
                addWallBlockVent("BR", cellData.posY, cellData.posX, null, 0, 0);
                break;
            case "L":
                addWallBlockVent("TL", cellData.posY, cellData.posX, null, 0, 0);
                addWallBlockVent("BL", cellData.posY, cellData.posX, null, 0, 0);
                break;
            case "R":
                addWallBlockVent("TR", cellData.posY, cellData.posX, null, 0, 0);
                addWallBlockVent("BR", cellData.posY, cellData.posX, null, 0, 0);
                break;
        }

        for (int i = 0; i < cellData.solidEdges.Length; i++) {
            // Row y->posY, Col x-> posX
            int posY = cellData.posY;
            int posX = cellData.posX;
            int w = 0;
            int h = 0;
            string str = cellData.solidEdges[i].ToString();
            addWallBlockVent(str, cellData.posY, cellData.posX, null, 0, 0);
            switch (str) {
			// Moves two cells past the edge; w or h records the direction back toward the duct for
			// the position offset below.
			case "T":
				posY += 2;
				h = -1;
                    break;
                case "B":
				posY -= 2;
				h = 1;
                    break;
                case "L":
				posX -= 2;
				w = 1;
                    break;
                case "R":
				posX += 2;
				w = -1;
                    break;
            }

            object roomDataObj = Map.instance.GetRoomDataFromMap(posY, posX);

            RoomData roomData = null;
            VentilationData ventRoomData = roomDataObj as VentilationData;

            if (ventRoomData == null) {
                roomData = roomDataObj as RoomData;
                if (roomData == null)
                    continue;

                if (!Map.instance.IsCellInRoom(posY, posX, roomData)) {
                    continue;
                }

                List<string> list = new List<string>();
                string posKey = str;
                // The shade key adds the neighbouring solid sides. Example: edge "L" on a cell
                // whose solid edges include "T" and "B" gives "LTB"; with only "T" it gives "TL".
                switch (str) {
                    case "T":
                        if (cellData.solidEdges.Contains("L")) {
                            posKey += "L";
                        }
                        if (cellData.solidEdges.Contains("R")) {
                            posKey += "R";
                        }
                        break;
                    case "B":
                        if (cellData.solidEdges.Contains("L")) {
                            posKey += "L";
                        }
                        if (cellData.solidEdges.Contains("R")) {
                            posKey += "R";
                        }
                        break;
                    case "L":
                        if (cellData.solidEdges.Contains("T") && cellData.solidEdges.Contains("B")) {
                            posKey = "LTB";
                        } else if (cellData.solidEdges.Contains("T")) {
                            posKey = "TL";
                        } else if (cellData.solidEdges.Contains("B")) {
                            posKey = "BL";
                        }
                        break;
                    case "R":
                        if (cellData.solidEdges.Contains("T") && cellData.solidEdges.Contains("B")) {
                            posKey = "RTB";
                        } else if (cellData.solidEdges.Contains("T")) {
                            posKey = "TR";
                        } else if (cellData.solidEdges.Contains("B")) {
                            posKey = "BR";
                        }
                        break;
                }

                if (list.Count == 0) {
                    list.Add(str);
                }

                int cRow = posY - roomData.posY;
                int cCol = posX - roomData.posX;

                JsonData roomConfig = ConfigManager.RoomGenConfig["rooms"][roomData.name];
                ObjectBlock bgBlock = addBgBlock(roomConfig["backgroundBlocks"][getPosKey(cRow, cCol, false, roomData)].ToString(), roomData);

                bgBlock.transform.localPosition = new Vector3(
                (posX - room.roomData.posX) * Map.blockSize + (w != 0 ? (w * Map.blockSize).PlusAbsolute(-Map.wallThickness) : 0),
                (posY - room.roomData.posY) * Map.blockSize + (h != 0 ? (h * Map.blockSize).PlusAbsolute(-Map.wallThickness) : 0),
                0
                );

                SpriteRenderer shadeSr = bgBlock.gameObject.AddComponent<SpriteRenderer>();
                shadeSr.sprite = surroundShadeSprites[(string)ConfigManager.RoomGenConfig["extShade"][posKey]];
            }

        }
    }

	/// <summary>
	/// Places a block by id at a cell and loads its visuals, but does not write it into cells or
	/// blocksMap, so later placement does not see it.
	/// </summary>
	public void addBlockTest(string blockId, int row, int col){
		ObjectBlock block = addBlock(blockId, room.roomData);
		block.transform.localPosition = new Vector3(col * cellWidth, row * cellHeight, 0);
		block.cellPosition[0] = row;
		block.cellPosition[1] = col;
		block.name = blockId;
		loadBlockVisualParts(block);
	}

    /// <summary>
    /// Clears a width x height rectangle from startPoint (posX = column, posY = row) in both cells
    /// and blocksMap. No bounds check is made, so the rectangle must lie inside the grid.
    /// </summary>
    public void UnregisterCells(Position startPoint, int width, int height) {
        for (int row = startPoint.posY; row < startPoint.posY + height; row++) {
            for (int col = startPoint.posX; col < startPoint.posX + width; col++) {
                cells[row, col] = null;
                blocksMap[row, col] = null;
            }
        }
    }

    /// <summary>
    /// Fills the same rectangle with blockId and gameBlock; the bounds rule of UnregisterCells
    /// applies here too.
    /// </summary>
    public void RegisterCells(Position startPoint, int width, int height, string blockId, GameBlock gameBlock) {
        for (int row = startPoint.posY; row < startPoint.posY + height; row++) {
            for (int col = startPoint.posX; col < startPoint.posX + width; col++) {
                cells[row, col] = blockId;
                blocksMap[row, col] = gameBlock;
            }
        }
    }

	/// <summary>
	/// Coroutine that builds the whole room in stages, yielding a short wait between them to spread
	/// the work over frames. It runs the shell (background, walls, surround or duct), then the fog,
	/// then the saved or generated content. It ends by placing the character and signalling
	/// completion.
	/// </summary>
	public IEnumerator generate() {
        generating = true;
        generateComplete = false;
        Dictionary<string, int> difCount = new Dictionary<string, int>();
		usedBlockIds = new List<string>();
		// Filters the shared block list by allowedRooms and writes each kept block's weight into
		// its shared "value", which PutBlockInListToPosition reads.
		roomTypeBlocksList.Clear();
		foreach (JsonData data in allBlocksList) {
			if (data ["allowedRooms"].ContainsString (room.roomData.name)) {
				data ["value"] = GetBlockValue (data);
				roomTypeBlocksList.Add (data);
			}
		}

        VentilationData vd = room.roomData as VentilationData;

        // createBounds indexes all four keys, so they must exist before any duct is built.
        if (currentCols == null)
            currentCols = new Dictionary<string, BoxCollider2D>();
        if (!currentCols.ContainsKey("T"))
            currentCols.Add("T", null);
        if (!currentCols.ContainsKey("B"))
            currentCols.Add("B", null);
        if (!currentCols.ContainsKey("L"))
            currentCols.Add("L", null);
        if (!currentCols.ContainsKey("R"))
            currentCols.Add("R", null);

		// Destroys the logic blocks from an earlier run of this component before building again.
		if (blocks != null && blocks.Count > 0) {
			for (int i = 0; i < blocks.Count; i++) {
				Destroy (blocks [i].gameObject);
			}
		}

		// Add bg block
		JsonData roomJsonData = ConfigManager.RoomGenConfig ["rooms"] [this.roomId];

        yield return new WaitForSeconds(0.01f);
        // normal room gen
        if (vd == null) {
            // Normal rooms get one background tile per cell keyed by getPosKey, a floor piece
            // under every bottom-row key, and wall pieces for every non-centre cell.
            for (int row = 0; row < roomHeight; row++) {
                for (int col = 0; col < roomWidth; col++) {
                    string posKey = getPosKey(row, col);
                    ObjectBlock bgBlock = addBgBlock(roomJsonData["backgroundBlocks"][posKey].ToString(), room.roomData);

                    bgBlock.transform.localPosition = new Vector3(col * cellWidth, row * cellHeight, 0);

                    if (posKey.Contains("B"))
                        addFloorBlock(col);
                    if (posKey != "C")
                        addWallBlock(posKey, row, col);
                }
            }

            // The surround rows and columns sit two cells outside the room. The row below is
            // offset upward by 1 - floorThickness / blockSize of a block, and the other three are
            // pulled one block back toward the room.
            generateSurroundBackground(-2, 0, 1 - (Map.floorThickness) / Map.blockSize);
            generateSurroundBackground((roomHeight + 1), 0, -1);
            generateSurroundBackground(0, -2, 0, 1);
            generateSurroundBackground(0, (roomWidth + 1), 0, -1);

            
        } else { // Ventilation gen
            // Ventilation rooms rebuild their cell list and edge colliders from the path. Each
            // cell gets a background piece, a CellData whose solidEdges are the sides left closed,
            // colliders on those edges, and outer walls. incr prefixes names in build order.
            vd.cells = new List<CellData>();

            for (int j = 0; j < room.bounds.childCount; j++) {
                Destroy(room.bounds.GetChild(j).gameObject);
            }
			int incr = 0;
            for (int i = 0; i < vd.paths.Count; i++) {
                if (i == 0) {
                    string posKey = vd.getRelativePosKey(i, i + 1);
                    ObjectBlock bgBlock = addBgBlock(roomJsonData["backgroundBlocks"][posKey].ToString(), room.roomData);
                    bgBlock.transform.localPosition = new Vector3((vd.paths[i].posX - room.roomData.posX) * Map.blockSize, (vd.paths[i].posY - room.roomData.posY) * Map.blockSize, 0);
					bgBlock.name = incr+"___" + bgBlock.name;
					CellData cellData = new CellData {
                        posKey = posKey,
                        index = vd.cells.Count,
						posX = vd.paths[i].posX,
						posY = vd.paths[i].posY,
						solidEdges = ("TBLR").ReplaceIn(getOppositeKey(posKey), string.Empty),
                    };
                    vd.cells.Add(cellData);
					incr++;
					// The first cell stores the returned dictionary in currentCols. Later cells
					// use createBounds only for its changes to that shared dictionary.
					currentCols = createBounds(bgBlock.transform.localPosition, Map.blockSize, Map.blockSize, ("TBLR").ReplaceIn(getOppositeKey(posKey), string.Empty));
                    addSurroundBackgroundBlockVent(cellData);

                } else {
                    if (vd.paths[i].posX != vd.paths[i - 1].posX) {
                        int cellCount = Mathf.Abs(vd.paths[i - 1].posX - vd.paths[i].posX);

                        for (int j = cellCount - 1; j >= 0; j--) {
                            if (j == 0) {
                                if (i == vd.paths.Count - 1) {
                                    string posKey = vd.getRelativePosKey(i, i - 1);
                                    ObjectBlock bgBlock = addBgBlock(roomJsonData["backgroundBlocks"][posKey].ToString(), room.roomData);
                                    bgBlock.transform.localPosition = new Vector3((vd.paths[i].posX - room.roomData.posX) * Map.blockSize, (vd.paths[i].posY - room.roomData.posY) * Map.blockSize, 0);
									bgBlock.name = incr+"___" + bgBlock.name;
									CellData cellData = new CellData {
                                        posKey = posKey,
                                        index = vd.cells.Count,
                                        posX = vd.paths[i].posX,
                                        posY = vd.paths[i].posY,
										solidEdges = ("TBLR").ReplaceIn(getOppositeKey(posKey), string.Empty),
                                    };
                                    vd.cells.Add(cellData);
                                    incr++;
                                    // At the end of a horizontal run, the left and right colliders
                                    // are cleared so the end or turn piece starts its own instead
                                    // of stretching an earlier one.
                                    currentCols["L"] = null;
                                    currentCols["R"] = null;
                                    createBounds(bgBlock.transform.localPosition, Map.blockSize, Map.blockSize, ("TBLR").ReplaceIn(getOppositeKey(posKey), string.Empty));
                                    addSurroundBackgroundBlockVent(cellData);
                                } else {
                                    string posKey0 = vd.getRelativePosKey(i - 1, i);
                                    string posKey1 = vd.getRelativePosKey(i + 1, i);
                                    string posKey = null;
                                    if (posKey0.In("T", "B")) {
                                        posKey = posKey0 + posKey1;
                                    } else {
                                        posKey = posKey1 + posKey0;
                                    }
                                    ObjectBlock bgBlock = addBgBlock(roomJsonData["backgroundBlocks"][posKey].ToString(), room.roomData);
                                    bgBlock.transform.localPosition = new Vector3((vd.paths[i].posX - room.roomData.posX) * Map.blockSize, (vd.paths[i].posY - room.roomData.posY) * Map.blockSize, 0);
									bgBlock.name = incr+"___" + bgBlock.name;
									CellData cellData = new CellData {
                                        posKey = posKey,
                                        index = vd.cells.Count,
                                        posX = vd.paths[i].posX,
                                        posY = vd.paths[i].posY,
                                        solidEdges = ("TBLR").ReplaceIn(posKey, string.Empty),
                                        isCorner = true
                                    };
                                    vd.cells.Add(cellData);
                                    incr++;
                                    currentCols["L"] = null;
                                    currentCols["R"] = null;
                                    createBounds(bgBlock.transform.localPosition, Map.blockSize, Map.blockSize, ("TBLR").ReplaceIn(posKey, string.Empty));
                                    addSurroundBackgroundBlockVent(cellData);
                                }

                            } else {
                                string posKey = "H";
                                ObjectBlock bgBlock = addBgBlock(roomJsonData["backgroundBlocks"][posKey].ToString(), room.roomData);
                                // Straight cells step back from the run's end point by j. Example:
                                // points at x 2 and x 5 place "H" at x 3 and x 4 (j = 2, 1) before
                                // the end piece at x 5.
                                bgBlock.transform.localPosition = new Vector3((vd.paths[i].posX - room.roomData.posX + (vd.paths[i].posX > vd.paths[i - 1].posX ? -j : j)) * Map.blockSize, (vd.paths[i].posY - room.roomData.posY) * Map.blockSize, 0);
								bgBlock.name = incr+"___" + bgBlock.name;
								CellData cellData = new CellData {
                                    posKey = posKey,
                                    index = vd.cells.Count,
                                    posX = vd.paths[i].posX + (vd.paths[i].posX > vd.paths[i - 1].posX ? -j : j),
                                    posY = vd.paths[i].posY,
									solidEdges = "TB",
                                };
                                vd.cells.Add(cellData);
                                incr++;
                                createBounds(bgBlock.transform.localPosition, Map.blockSize, Map.blockSize, "TB");
                                addSurroundBackgroundBlockVent(cellData);
                            }
                        }
                    } else if (vd.paths[i].posY != vd.paths[i - 1].posY) {
                        int cellCount = Mathf.Abs(vd.paths[i - 1].posY - vd.paths[i].posY);

                        for (int j = cellCount - 1; j >= 0; j--) {
                            if (j == 0) {
                                if (i == vd.paths.Count - 1) {
                                    string posKey = vd.getRelativePosKey(i, i - 1);
                                    ObjectBlock bgBlock = addBgBlock(roomJsonData["backgroundBlocks"][posKey].ToString(), room.roomData);
                                    bgBlock.transform.localPosition = new Vector3((vd.paths[i].posX - room.roomData.posX) * Map.blockSize, (vd.paths[i].posY - room.roomData.posY) * Map.blockSize, 0);
									bgBlock.name = incr+"___" + bgBlock.name;
									CellData cellData = new CellData {
                                        posKey = posKey,
                                        index = vd.cells.Count,
                                        posX = vd.paths[i].posX,
                                        posY = vd.paths[i].posY,
										solidEdges = ("TBLR").ReplaceIn(getOppositeKey(posKey), string.Empty),
                                    };
                                    vd.cells.Add(cellData);
                                    incr++;
                                    // Vertical runs mirror the horizontal case: top and bottom
                                    // colliders are cleared at run ends, and the straight cells
                                    // get "V" with left and right edges.
                                    currentCols["T"] = null;
                                    currentCols["B"] = null;
                                    createBounds(bgBlock.transform.localPosition, Map.blockSize, Map.blockSize, ("TBLR").ReplaceIn(getOppositeKey(posKey), string.Empty));
                                    addSurroundBackgroundBlockVent(cellData);
                                } else {
                                    string posKey0 = vd.getRelativePosKey(i - 1, i);
                                    string posKey1 = vd.getRelativePosKey(i + 1, i);
                                    string posKey = null;
                                    if (posKey0.In("T", "B")) {
                                        posKey = posKey0 + posKey1;
                                    } else {
                                        posKey = posKey1 + posKey0;
                                    }
                                    ObjectBlock bgBlock = addBgBlock(roomJsonData["backgroundBlocks"][posKey].ToString(), room.roomData);
                                    bgBlock.transform.localPosition = new Vector3((vd.paths[i].posX - room.roomData.posX) * Map.blockSize, (vd.paths[i].posY - room.roomData.posY) * Map.blockSize, 0);
									bgBlock.name = incr+"___" + bgBlock.name;
									CellData cellData = new CellData {
                                        posKey = posKey,
                                        index = vd.cells.Count,
                                        posX = vd.paths[i].posX,
                                        posY = vd.paths[i].posY,
                                        solidEdges = ("TBLR").ReplaceIn(posKey, string.Empty),
                                        isCorner = true
                                    };
                                    vd.cells.Add(cellData);
                                    incr++;
                                    currentCols["T"] = null;
                                    currentCols["B"] = null;
                                    createBounds(bgBlock.transform.localPosition, Map.blockSize, Map.blockSize, ("TBLR").ReplaceIn(posKey, string.Empty));
                                    addSurroundBackgroundBlockVent(cellData);
                                }
                            } else {
                                string posKey = "V";
                                ObjectBlock bgBlock = addBgBlock(roomJsonData["backgroundBlocks"][posKey].ToString(), room.roomData);
                                bgBlock.transform.localPosition = new Vector3((vd.paths[i].posX - room.roomData.posX) * Map.blockSize, (vd.paths[i].posY - room.roomData.posY + (vd.paths[i].posY > vd.paths[i - 1].posY ? -j : j)) * Map.blockSize, 0);
								bgBlock.name = incr+"___" + bgBlock.name;
								CellData cellData = new CellData {
                                    posKey = posKey,
                                    index = vd.cells.Count,
                                    posX = vd.paths[i].posX,
                                    posY = vd.paths[i].posY + (vd.paths[i].posY > vd.paths[i - 1].posY ? -j : j),
									solidEdges = "LR",
                                };
                                vd.cells.Add(cellData);
                                incr++;
                                createBounds(bgBlock.transform.localPosition, Map.blockSize, Map.blockSize, "LR");
                                addSurroundBackgroundBlockVent(cellData);
                            }
                        }
                    }
                }
            }
        }

        yield return new WaitForSeconds(0.01f);
        // Normal rooms get a fog square centred on and scaled to the room. Its color is the
        // config's RGB divided by 255 with alpha 50/255, looked up by the GameObject name. Garden
        // draws it at sorting order 3000.
        if (!(room.roomData is VentilationData)) {
            GameObject obj = Instantiate(fogSquarePref);
            obj.transform.parent = room.backgroundLayer;
            obj.transform.position = new Vector3(room.roomData.width * Map.blockSize / 2f, room.roomData.height * Map.blockSize / 2f, -4);
            obj.transform.localScale = new Vector3(room.roomData.width * Map.blockSize / 1f, room.roomData.height * Map.blockSize / 1f, 1);
            SpriteRenderer spriteRenderer = obj.GetComponent<SpriteRenderer>();
            JsonData cfg = ConfigManager.RoomGenConfig["rooms"][name]["color"];
            Color color = new Color(cfg[0].ToFloat() / 255, cfg[1].ToFloat() / 255, cfg[2].ToFloat() / 255, 50f / 255);
            spriteRenderer.color = color;

            if (name == "Garden") {
                spriteRenderer.sortingOrder = 3000;
            }

        }
        yield return new WaitForSeconds(0.01f);
        // Fresh grids are made here, before generatePortals, so the "Door" marks it writes survive
        // into block placement.
        cells = new string[roomHeight, roomWidth];
        blocksMap = new GameBlock[roomHeight, roomWidth];
        blocks = new List<ObjectBlock>();
        // Initialised rooms reload their saved flatforms. New rooms generate foreground, then
        // portals, then a difficulty budget drawn uniformly in [0, maxDifficulty] before logic
        // blocks are placed.
        if (room.roomData.inited) {
            LoadFlatformsFromData();
            generatePortals();
        } else {
            GenerateForeground();
            yield return new WaitForSeconds(0.01f);
            generatePortals();
            yield return new WaitForSeconds(0.01f);
            maxDifficulty = room.roomData.maxDifficulty;
            currentDifficulty = UnityEngine.Random.Range(0f, maxDifficulty);
            if (vd == null) {
                InitLogicBlocksInNormalRoom();
            } else {
                InitLogicBlocksInVentilation();
            }
        }
        // The character is placed after colliders and blocks exist, because it raycasts against
        // them.
        UpdateCharPositionWhenMoveToRoom();
        yield return new WaitForSeconds(0.01f);
		OnGenerateComplete();
        generateComplete = true;
        
        // On the room next to the base, while the main quest index is 1, a guide prompt is shown
        // after a 0.5 second delay.
        if (Room.instance.roomData.distanceFromBase == 1 && ConfigManager.InventoryPlayerConfig["quest"]["main"]["index"].ToInt() == 1) {
            GameManager.instance.StartDelay(0.5f, () => {
                Buck.instance.ObjectGuide("WheresTheOthers");
            });
        }
	}

    /// <summary>
    /// Scans the room row by row from the bottom-left. At each free cell it gathers foreground
    /// blocks whose size fits and whose positionLevel rules pass, shuffles them and takes the first
    /// id not yet used. If all are used, the last one shuffled is reused. The block's whole
    /// footprint is then marked in foregroundCells.
    /// </summary>
    public void GenerateForeground() {
        foregroundCells = new string[roomHeight, roomWidth];
        foregroundUsedBlockIds = new List<string>();
        foregroundBlocks = new List<ObjectBlock>();
        for (int row = 0; row < roomHeight; row++) {
            for (int col = 0; col < roomWidth; col++) {
                if (foregroundCells[row, col] != null)
                    continue;

                string blockId = null;
                List<JsonData> canPutForegroundBlocks = GetForegroundBlocksCanPutInPosition(roomTypeForegroundBlocksList, col, row);

                int i = 0;
                int loopCounter = 0;
                // A removal is followed by i-- and then i++, so the index stays on the element
                // that moved into place. The 1000-step counter stops the scan as a safeguard.
                while (i < canPutForegroundBlocks.Count) {
                    JsonData bData = canPutForegroundBlocks[i];

                    bool canPut = IsCanPutPositionLevel(bData, col, row, false);
                    
                    if (!canPut) {
                        canPutForegroundBlocks.RemoveAt(i);
                        i--;
                    }

                    i++;
                    loopCounter++;
                    if (loopCounter == 1000) {
                        Debug.LogError("Loop forever");
                        break;
                    }
                }

                if (canPutForegroundBlocks.Count == 0) {
                    continue;
                }


                canPutForegroundBlocks.Shuffle();

                for (int j = 0; j < canPutForegroundBlocks.Count; j++) {
                    JsonData blockData = canPutForegroundBlocks[j];
                    blockId = (string)blockData["name"];

                    if (!foregroundUsedBlockIds.Contains(blockId)) {
                        break;
                    }
                }

                if (blockId == null)
                    continue;

                foregroundUsedBlockIds.Add(blockId);

                ObjectBlock block = addForegroundBlock(blockId, room.roomData);
                block.transform.localPosition = new Vector3(col * cellWidth, row * cellHeight, 0);
                block.cellPosition[0] = row;
                block.cellPosition[1] = col;
                block.name = blockId;

                // The footprint uses the width and height that addForegroundBlock read from the
                // foreground config.
                for (int frow = row; frow < row + block.height; frow++) {
                    for (int fcol = col; fcol < col + block.width; fcol++) {
                        foregroundCells[frow, fcol] = block.blockId;
                    }
                }
                
                foregroundBlocks.Add(block);

            }
        }
        
    }

    /// <summary>
    /// Returns the blocks from blockList that physically fit at (x, y). Fit depends only on size at
    /// a given cell, so the result is cached per "width height" key, and equal-sized blocks are
    /// tested once. In ventilation rooms only blocks one cell wide or tall are tried, and each
    /// covered cell must be a free key in ventilationBlocks.
    /// </summary>
    private List<JsonData> GetForegroundBlocksCanPutInPosition(List<JsonData> blockList, int x, int y) {
        Dictionary<string, bool> blockSizeCanput = new Dictionary<string, bool>();
        List<JsonData> canPutBlocks = new List<JsonData>();
        foreach (JsonData blockData in blockList) {
            bool canPut = false;
            int width = (int)blockData["width"];
            int height = (int)blockData["height"];
            string sizeKey = width + " " + height;
            if (blockSizeCanput.ContainsKey(sizeKey)) {
                canPut = blockSizeCanput[sizeKey];
            } else {
                if (room.roomData is VentilationData) {
                    if (width > 1 && height > 1) {
                        canPut = false;
                    } else {
                        canPut = true;
                        for (int tx = x; tx < x + width; tx++) {
                            for (int ty = y; ty < y + height; ty++) {
                                string key = tx + " " + ty;
                                if (!ventilationBlocks.ContainsKey(key) || ventilationBlocks[key] != null) {
                                    canPut = false;
                                    break;
                                }
                            }
                        }
                    }
                } else {
                    canPut = IsCanPutForegroundBlockToPosition(x, y, width, height);
                }
                blockSizeCanput[sizeKey] = canPut;
            }

            if (canPut) {
                canPutBlocks.Add(blockData);
            }
        }
        return canPutBlocks;
    }
    /// <summary>
    /// True only if the whole footprint lies inside the room and every covered foregroundCells
    /// entry is null.
    /// </summary>
    bool IsCanPutForegroundBlockToPosition(int x, int y, int width, int height) {
        for (int row = y; row < y + height; row++) {
            for (int col = x; col < x + width; col++) {
                if (row < 0 || row >= room.roomData.height || col < 0 || col >= room.roomData.width) {
                    return false;
                }
                if (foregroundCells[row, col] != null) {
                    return false;
                }
            }
        }
        return true;
    }

	/// <summary>
	/// Themes a placed block and resolves its marker children. One theme is drawn at random from
	/// the room's config. Every collider or FlipFlatform child gets that theme's sprite, with one
	/// variant per child name so matching parts of the block look alike. Chest, breakable, key,
	/// enemy and activity markers are then replaced by recorded positions or spawned objects.
	/// isForced replaces sprites that already exist.
	/// </summary>
	public void loadBlockVisualParts(ObjectBlock block, bool isForced = false) {
		Dictionary<string, int> sizeHasVariant = new Dictionary<string, int>();

		string[] themeTypes = ConfigManager.RoomGenConfig["rooms"][roomId]["themes"].ToArrayString();
		string themeType = themeTypes[UnityEngine.Random.Range(0, themeTypes.Length)];
        block.blockThemeType = themeType;
		for (int i = 0; i < block.transform.childCount; i++) {
			Transform child = block.transform.GetChild(i);
			string childName = child.gameObject.name;
			Sprite sprite = null;

			// Ghost dynamic flatforms get the "Ghost" prefix, so the sprite lookup below uses
			// their ghost art.
			if (child.GetComponent<DynamicFlatform>() != null && child.GetComponent<DynamicFlatform>().isGhost && !childName.Contains("Ghost")) {
				childName = "Ghost" + childName;
			}
            // Static flatform children follow the same sorting rule as in LoadFlatformsFromData
            // and get no new sprite.
            if (childName.Contains("FlatformStatic")) {
                int minDepth = 9999;
                int maxDepth = -9999 + SORTORDER_BLOCK;
                SpriteRenderer[] srs = child.gameObject.GetComponentsInChildren<SpriteRenderer>();
                if (srs != null) {
                    for (int j = 0; j < srs.Length; j++) {
                        SpriteRenderer sPartRenderer = srs[j];
                        sPartRenderer.sortingOrder += SORTORDER_BLOCK;
                        if (srs[j].sortingOrder < minDepth) {
                            minDepth = srs[j].sortingOrder;
                        }
                        if (srs[j].sortingOrder > maxDepth) {
                            maxDepth = srs[j].sortingOrder;
                        }
                    }
                }

                Renderer[] meshRs = child.gameObject.GetComponentsInChildren<Renderer>(); 
                if (meshRs != null) {
                    for (int j = 0; j < meshRs.Length; j++) {
                        if (meshRs[j].gameObject.GetComponent<SpriteRenderer>() == null) {
                            var customOderObj = meshRs[j].gameObject.GetComponent<BlockCustomSortOrder>();
                            if (customOderObj == null) {
                                meshRs[j].sortingOrder = minDepth - 1;
                            } else {
                                if (customOderObj.CompareTo == BlockCustomSortOrder.BlockSortCompareOrder.Smallest) {
                                    meshRs[j].sortingOrder = minDepth + customOderObj.Offset;
                                } else {
                                    meshRs[j].sortingOrder = maxDepth + customOderObj.Offset;
                                }
                            }
                        }
                    }
                }
            } else if (child.gameObject.GetComponent<Collider2D>() != null || child.gameObject.name.Contains("FlipFlatform")) {
				int variant = 0;
				if (sizeHasVariant.ContainsKey(childName)) {
					variant = sizeHasVariant [childName];
					sprite = ConfigManager.GetBlockVisualSprite (themeType, childName, variant);
				} else {
					sprite = ConfigManager.GetBlockVisualSprite (themeType, childName, out variant);
					sizeHasVariant.Add (childName, variant);
				}

                if (child.gameObject.GetComponent<SpriteRenderer>() == null || isForced) {
                    FlatformBase fb;
                    if (childName.Contains("FlipFlatform")) {
                        fb = child.FindChild("rotateRoot").FindChild("FlatformVisual").gameObject.GetOrAddComponent<FlatformBase>();
                    } else {
                        fb = child.gameObject.GetOrAddComponent<FlatformBase>();
                        fb.themeType = themeType;
                        fb.pathName = childName;
                        fb.variable = variant;
                    }

                    // Material follows the theme: A, B, C and E are wood and D is metal; any other
                    // theme keeps the material FlatformBase already had.
                    switch (themeType) {
                        case "A":
                        case "B":
                        case "C":
                        case "E":
                            fb.fMat = FlatformMaterial.wood;
                            break;
                        case "D":
                            fb.fMat = FlatformMaterial.metal;
                            break;
                    }

                    SpriteRenderer sr;

                    if (child.gameObject.GetComponent<SpriteRenderer>() != null) {
						sr = child.gameObject.GetComponent<SpriteRenderer>();
                    } else if (childName.Contains("FlipFlatform")) {
                        sr = child.FindChild("rotateRoot").FindChild("FlatformVisual").gameObject.AddComponent<SpriteRenderer>();
                    } else { 
						sr = child.gameObject.AddComponent<SpriteRenderer>();
					}

					DynamicFlatform df = sr.gameObject.GetComponent<DynamicFlatform> ();
					// Breakable flatforms keep the path of their sprite, built as the theme folder
					// plus the child name plus "_0" and the variant + 1.
					if (df != null && df.type == FlatformType.Breakabe) {
						df.spritePath = "Environments/BlockVisualPart/Standalone/" + themeType + "/" + childName + "_0" + (variant + 1);
					}

                    sr.sprite = sprite;
					// Sprites higher in the world get higher orders. Example: a sprite at y 12.3
					// and 2 units tall gets -500 + 14 = -486. Damage triggers are forced to order
					// 1.
					sr.sortingOrder = SORTORDER_BLOCK + (int)(sr.transform.position.y + (sr.bounds.max.y - sr.bounds.min.y));
					if(sr.gameObject.GetComponent<DamageTrigger>() != null)
						sr.sortingOrder = 1;

                    SpriteRenderer[] childSrs = sr.gameObject.GetComponentsInChildren<SpriteRenderer>();
                    for (int j = 0; j < childSrs.Length; j++) {
                        // Child sprites named "square", other than the main renderer, are hidden.
                        if (childSrs[j] != sr && childSrs[j].name.Contains("square")) {
                            childSrs[j].gameObject.SetActive(false);
                        }
                    }
				}
			}

            // Markers are flattened to z 0 first, so the positions recorded from them lie in the
            // play plane.
            Transform t = child.transform;
            Vector3 pos = t.position;
            pos.z = 0;
            t.position = pos;
            // Chest, breakable and key markers become positions shifted by a fixed offset. Destroy
            // takes effect at the end of the frame, so t can still be read by the activity loop
            // below.
            if (childName.Contains("Chess")) {
				chessPositions.Add(t.position + new Vector3(1, -2));
				Destroy(t.gameObject);
			} else if (childName.Contains("Breakable")) {
				room.roomData.breakableItemPositions.Add(t.position + new Vector3(0.5f, -1));
				Destroy(t.gameObject);
			} else if (childName.Contains("Key")) {
				keyPositions.Add(t.position + new Vector3(1, -2));
				Destroy(t.gameObject);
			} else if (childName.Contains("Enemy")) {
				// The enemy spawner's settings are written into a JSON entry on roomData. Its
				// position is stored as an invariant-culture "x,y" string, the form ParsePosition
				// reads.
				EnemySpawnerObject esp = t.GetComponent<EnemySpawnerObject>();
				JsonData espData = new JsonData();
				espData["attacking"] = (int)esp.attacking;
				espData["movement"] = (int)esp.movement;
				espData["spawned"] = esp.spawned;
                if (esp.names.Length > 0) {
                    espData["names"] = new JsonData();
                    foreach (var str in esp.names) {
                        espData["names"].Add(str);
                    }
                }
				espData["position"] = esp.transform.position.x.ToString(CultureInfo.InvariantCulture) + "," + esp.transform.position.y.ToString(CultureInfo.InvariantCulture);
                room.roomData.enemyPositions.Add(espData);
				Destroy(t.gameObject);
			}
			// A child whose name contains an activity name, and is not a static flatform, is an
			// activity marker and is destroyed in every case. The activity spawns only once the
			// main quest index is above 0, the activity is in Map.instance.activitiesList and its
			// minDiff is within maxDifficulty. Otherwise, past that index, a static prefab is put
			// in its place, trying the room-specific one before the generic one.
			for (int actIndex = 0; actIndex < Room.instance.inputActivities.Length; actIndex++) {
				if (childName.Contains(Room.instance.inputActivities [actIndex]) && !childName.Contains("FlatformStatic")) {
					if ((int)ConfigManager.instance.questData ["main"] ["index"] > 0) {
						if (Map.instance.activitiesList.Contains (Room.instance.inputActivities [actIndex]) && ConfigManager.activitiesConfig [Room.instance.inputActivities [actIndex]] ["minDiff"].ToFloat() <= maxDifficulty) {
                            GameObject go;
                            bool spawned = true;
                            if (Room.instance.inputActivities[actIndex].Contains("DarkRift")) {
                                // Disable RiftDark at door
                                bool haveDoor = false;
                                // A DarkRift is not spawned when any cell of the block's bottom
                                // row is marked "Door".
                                for (int _col = block.cellPosition[1]; _col < block.cellPosition[1] + block.width; _col++) {
                                    int _row = block.cellPosition[0];
                                    if (cells[_row, _col] == "Door") {
                                        haveDoor = true;
                                        break;
                                    }
                                }
                                if (!haveDoor) {
                                    go = Room.instance.SpawnActivity(Room.instance.inputActivities[actIndex], t.position, true);
                                } else {
                                    spawned = false;
                                }
                            } else if (Room.instance.inputActivities[actIndex].Contains("DarkRift") ||
                                        Room.instance.inputActivities[actIndex].Contains("ScarvagePoint") ||
                                        Room.instance.inputActivities[actIndex].Contains("LockedContainer") ||
                                        Room.instance.inputActivities[actIndex].Contains("RatHole")) {
                                // disable RathHole in Garden
                                if (Room.instance.inputActivities[actIndex].Contains("RatHole") && roomId == "Garden") {
                                    spawned = false;
                                } else {
                                    go = Room.instance.SpawnActivity(Room.instance.inputActivities[actIndex], t.position, true);
                                }
                            } else if (Room.instance.inputActivities[actIndex].Contains("FalseCircuit")) {
                                if (QuestManager.instance.GetCurrentQuestsData().ContainsKey("FalsePositives")) {
                                    Room.instance.SpawnActivity(Room.instance.inputActivities[actIndex], t.position);

                                } else {
                                    spawned = false;
                                }
                            } else {
                                Room.instance.SpawnActivity(Room.instance.inputActivities[actIndex], t.position);
                            }
                            // Once spawned, the activity's chance counter is reset and it leaves
                            // activitiesList, so it is not spawned again until
                            // UpdateActivitiesList picks it once more.
                            if (spawned) {
						        GameManager.instance.ResetActChanceCount(Room.instance.inputActivities[actIndex]);
						        Map.instance.activitiesList.Remove(Room.instance.inputActivities[actIndex]);
                            }
						} else {
							string fileName = "FlatformStatic_" + childName+"_"+room.roomData.name;
							GameObject pref = Resources.Load ("Environments/Input/Static/" + "FlatformStatic_" + childName + "_" + room.roomData.name) as GameObject;
							if (pref == null) {
								pref = Resources.Load ("Environments/Input/Static/" + "FlatformStatic_" + childName) as GameObject;
								fileName = "FlatformStatic_" + childName;
							}
							if (pref != null) {
								GameObject newGo = Instantiate(pref);
								newGo.transform.parent = block.transform;
								newGo.transform.position = t.position;
								newGo.name = fileName;
							}
						}
					}
					Destroy (t.gameObject);
				}
			}
		}
    }

    /// <summary>
    /// Rolls each activity whose counter is not negative: Random.Range(0, value) is 0 with chance
    /// 1/value, and 0 or 1 always gives 0. A hit adds the activity to Map.instance.activitiesList
    /// and sets the counter to -1; a miss decreases it. Example: 3 gives a 1/3 chance, then 2 gives
    /// 1/2, then 1 is certain. Keys are copied first because the dictionary is written inside the
    /// loop.
    /// </summary>
    private void UpdateActivitiesList() {
        string[] chanceCountKeys = new string[GameManager.instance.actChanceCount.Count];
        GameManager.instance.actChanceCount.Keys.CopyTo(chanceCountKeys, 0);
        for (int i = 0; i < GameManager.instance.actChanceCount.Count; i++) {
            int value = GameManager.instance.actChanceCount[chanceCountKeys[i]];
            if (value >= 0) {
                int outcome = UnityEngine.Random.Range(0, value);
                if (outcome == 0) {
                    Map.instance.activitiesList.Add(chanceCountKeys[i]);
                    value = -1;
                    GameManager.instance.actChanceCount[chanceCountKeys[i]] = value;
                } else {
                    value -= 1;
                    GameManager.instance.actChanceCount[chanceCountKeys[i]] = value;
                }
            }
        }
    }

    /// <summary>
    /// Returns "TBLR" without the given side. Example: "B" gives "TLR".
    /// </summary>
    public string getSolidSides(string primSide) {
		return ("TBLR").Replace(primSide, string.Empty);
	}

	/// <summary>
	/// Returns the sides of "TBLR" missing from solidSides. Example: "TB" gives "LR".
	/// </summary>
	public string getOpenSides(string solidSides) {
		string str = string.Empty;
		foreach (char c in ("TBLR")) {
			if (!solidSides.Contains (c.ToString ())) {
				str += c.ToString ();
			}
		}
		return str;
	}

	/// <summary>
	/// Finds how far a block could reach from a start cell. The search is capped at the configured
	/// maximum block size and the room edge. The width limit shrinks at the first occupied column,
	/// and the height limit at the first occupied row above the start. A "Door" in the start cell
	/// itself is ignored. The returned values are exclusive column and row bounds, not sizes.
	/// Example: start (2, 0) with cells[0, 4] taken gives a column limit of 4.
	/// </summary>
	public Position getTopRightLimit(int startCol, int startRow) {
		int limitWidth = (startCol + ConfigManager.blockMaxWidth < roomWidth) ? startCol + ConfigManager.blockMaxWidth : roomWidth;
		int limitHeight = (startRow + ConfigManager.blockMaxHeight < roomHeight) ? startRow + ConfigManager.blockMaxHeight : roomHeight;
		for (int row = startRow; row < limitHeight; row++) {
			for (int col = startCol; col < limitWidth; col++) {
				if (cells [row, col] != null) {
					if (row != startRow || col != startCol || (row == startRow && col == startCol && cells[row, col] != "Door")) {
						if (limitHeight > row && row > startRow) {
							limitHeight = row;
							break;
						}
						if (limitWidth > col) {
							limitWidth = col;
						}
					}
				}
			}
		}

		return new Position(limitWidth, limitHeight);
	}

    /// <summary>
    /// Same search over foregroundCells, using the foreground size caps.
    /// </summary>
    public Position getTopRightLimitForeground(int startCol, int startRow) {
        int limitWidth = (startCol + ConfigManager.foregroundBlockMaxWidth < roomWidth) ? startCol + ConfigManager.foregroundBlockMaxWidth : roomWidth;
        int limitHeight = (startRow + ConfigManager.foregroundBlockMaxHeight < roomHeight) ? startRow + ConfigManager.foregroundBlockMaxHeight : roomHeight;
        for (int row = startRow; row < limitHeight; row++) {
            for (int col = startCol; col < limitWidth; col++) {
                if (foregroundCells[row, col] != null) {
                    if (row != startRow || col != startCol || (row == startRow && col == startCol && foregroundCells[row, col] != "Door")) {
                        if (limitHeight > row && row > startRow) {
                            limitHeight = row;
                            break;
                        }
                        if (limitWidth > col) {
                            limitWidth = col;
                        }
                    }
                }
            }
        }

        return new Position(limitWidth, limitHeight);
    }

    /// <summary>
    /// Checks only the bottom row: true if blockW cells from col are inside the room and all null
    /// in cells.
    /// </summary>
    public bool isEnoughSpaceAt(int col, int blockW) {
		if (col + blockW > roomWidth)
			return false;
		bool isEnough = true;
		for (int c = col; c < blockW+col; c++) {
			if (cells[0, c] != null) {
				isEnough = false;
				break;
			}
		}
		return isEnough;
	}

	// return col
	public int getFittableCol(int blockW) {
		// Picks a random free bottom-row run at least blockW wide, then a random start inside it
		// that leaves room for the block. Example: run [2, 7] with blockW 3 draws from Range(2,
		// 5), so 2 to 4. Returns -1 when no run is wide enough.
		int fitCol = -1;
		List<int[]> remainingSpaces = getRemainingSpaces(blockW);
		if (remainingSpaces.Count > 0) {
			int[] _data = remainingSpaces [UnityEngine.Random.Range (0, remainingSpaces.Count)];
			fitCol = UnityEngine.Random.Range (_data [0], _data [1] + 1 - blockW);
		}
		return fitCol;
	}

	/// <summary>
	/// Returns the first rowData entry whose configured logic block fits within width x height, or
	/// null when none does.
	/// </summary>
	public JsonData getBlockIdDataWithSize(int width, int height, List<JsonData> rowData) {
		JsonData resultData = null;
		for (int i=0; i<rowData.Count; i++) {
			if ((int)ConfigManager.ObjectBlockConfigLogic [rowData [i] ["id"].ToString ()] ["width"] <= width && (int)ConfigManager.ObjectBlockConfigLogic [rowData [i] ["id"].ToString ()] ["height"] <= height) {
				resultData = rowData [i];
				break;
			}
		}
		return resultData;
	}

	/// <summary>
	/// Loads the portal prefab named by RoomGenConfig["portals"][key], adds a RoomPortal and
	/// records the key as its door direction.
	/// </summary>
	public RoomPortal addPortal(string portalPosKey) {
        
        string portalPrefabId = ConfigManager.RoomGenConfig["portals"][portalPosKey].ToString();
        GameObject portalObject = (GameObject)GameObject.Instantiate(Resources.Load("Environments/Blocks/Portal/" + portalPrefabId));
        RoomPortal roomPortal = portalObject.AddComponent<RoomPortal>();
        roomPortal.name = portalPrefabId;
        roomPortal.doorDirection = portalPosKey;
		
		return roomPortal;
	}

    /// <summary>
    /// Builds a logic block through ObjectBlock.getBlockById and parents it to blockContainer.
    /// Returns null when the id gives no block. A "square0x0" child, if present, is destroyed.
    /// </summary>
    public ObjectBlock addBlock(string blockId, RoomData roomData) {
        ObjectBlock objBlock = ObjectBlock.getBlockById(blockId, roomData, true, string.Empty);

        if (objBlock == null)
            return null;

        objBlock.transform.parent = blockContainer;
        objBlock.transform.localScale = Vector3.one;
        Transform customTrans = objBlock.transform.Find("square0x0");
        if (customTrans != null)
            Destroy(customTrans.gameObject);

        return objBlock;
    }

	/// <summary>
	/// Width and height are copied from the foreground config, because GenerateForeground marks the
	/// footprint from them.
	/// </summary>
	public ObjectBlock addForegroundBlock(string blockId, RoomData roomData) {
		ObjectBlock objBlock = ObjectBlock.getForegroundBlockById (blockId, roomData);
		objBlock.transform.parent = foregroundBlockContainer;
		objBlock.transform.localScale = Vector3.one;

		JsonData blockData = ConfigManager.ObjectBlockConfigForeground [blockId];
		objBlock.width = blockData ["width"].ToInt ();
		objBlock.height = blockData ["height"].ToInt ();
		return objBlock;
	}

    /// <summary>
    /// Places one ventilation wall piece "WV_" + posKey, converting map coordinates to this room's
    /// local grid. With isRemote set, corner keys and pieces on this room's own boundary side are
    /// skipped. So are vertical side pieces left or right of the room, and horizontal pieces above
    /// or below it.
    /// </summary>
    public GameObject addWallBlockVent(string posKey, int row, int col, RoomData roomData = null, float offsetY = 0, float offsetX = 0, bool isRemote = false) {
        if (roomData == null) {
            roomData = room.roomData;
        }
        int startW = col - roomData.posX;
        int startH = row - roomData.posY;

        if (isRemote) {
            if (posKey.In("TR", "BR", "TL", "BL"))
                return null;
            if (startW == (room.roomData.width - 1) && posKey.In("R", "T", "B", "TR", "BR")) {
                return null;
            }
            if (startW == 0 && posKey.In("L", "T", "B", "TL", "BL")) {
                return null;
            }
            if (startH == (room.roomData.height - 1) && posKey.In("T", "L", "R", "TL", "TR")) {
                return null;
            }
            if (startH == 0 && posKey.In("B", "L", "R", "BL", "BR")) {
                return null;
            }
            if (startW < 0 || startW >= room.roomData.width) {
                if (posKey.In("L", "R"))
                    return null;
            }
            if (startH < 0 || startH >= room.roomData.height) {
                if (posKey.In("T", "B"))
                    return null;
            }
        }

        GameObject wallObject = (GameObject)GameObject.Instantiate(Resources.Load("Environments/Blocks/Common/WV_" + posKey));
        wallObject.transform.parent = backgroundContainer;
        wallObject.transform.localPosition = new Vector3(startW * Map.blockSize + offsetX, startH * Map.blockSize + offsetY, 0);
        wallObject.name = "WV_" + posKey;
        SpriteRenderer sr = wallObject.GetComponentInChildren<SpriteRenderer> ();
        return wallObject;
	}

    /// <summary>
    /// Places wall piece "W_" + posKey. For this room's own cells it always places one. For a
    /// neighbour's cell, only corner keys pass unless isRecursive, and pieces on this room's edge
    /// are skipped; pieces outside are offset toward the room. A key longer than one letter also
    /// places each letter's piece, so "BL" gives W_BL, W_B and W_L.
    /// </summary>
    public GameObject addWallBlock(string posKey, int row, int col, RoomData roomData = null, bool isRecursive = false) {
        if (roomData == null) {
            roomData = room.roomData;
        }

        int startH = row;
        int startW = col;
        float offsetY = 0;
		float offsetX = 0;

        if (roomData != room.roomData) {

            if (!isRecursive && !posKey.In("BR", "BL", "TR", "TL")) {
                return null;
            }

            startH = row + (roomData.posY - room.roomData.posY);
            startW = col + (roomData.posX - room.roomData.posX);

            // Check to not add block out of roomData's edge
            if (startW == (room.roomData.width - 1) && posKey.In("BR", "TR")) {
                return null;
            }
            if (startW == 0 && posKey.In("BL", "TL")) {
                return null;
            }
            if (startH == (room.roomData.height - 1) && posKey.In("TR", "TL")) {
                return null;
            }
            if (startH == 0 && posKey.In("BR", "BL")) {
                return null;
            }

            if (startH >= room.roomData.height) {
                if (posKey == "B")
                    return null;

                // Neighbour pieces above this room are lowered by 7 plus the floor thickness;
                // those below are raised by the same amount.
                offsetY = -7 - Map.floorThickness;
            }
            if (startH < 0) {
                if (posKey == "T")
                    return null;
                
                offsetY = 7+ Map.floorThickness;
            }
            if (startW >= room.roomData.width) {
                if (posKey == "L")
                    return null;
                
                offsetX = Map.wallThickness - Map.blockSize;
            }
            if (startW < 0) {
                if (posKey == "R")
                    return null;
                
                offsetX = Map.blockSize - Map.wallThickness;
            }
        }

        GameObject wallObject = (GameObject)GameObject.Instantiate(Resources.Load("Environments/Blocks/Common/W_" + posKey));
        wallObject.transform.parent = backgroundContainer;
        wallObject.transform.localPosition = new Vector3(startW * Map.blockSize + offsetX, startH * Map.blockSize + offsetY, 0);
        wallObject.name = "W_" + posKey;
        SpriteRenderer sr = wallObject.GetComponentInChildren<SpriteRenderer> ();

        if (posKey.Length > 1) {
            for (int i = 0; i < posKey.Length; i++) {
                addWallBlock(posKey[i].ToString(), row, col, roomData, true);
            }
        }

		return wallObject;
	}

    /// <summary>
    /// Places a floor piece from floor_0{floorVar}, using F_BL in column 0, F_BR in the roomData's
    /// last column and F_B elsewhere. Example: floorVar 2 at column 0 loads "Common/floor_02/F_BL".
    /// A neighbour's floor is shifted into this room's frame, and none is placed beside this room's
    /// own bottom row.
    /// </summary>
    public GameObject addFloorBlock(int col, RoomData roomData = null) {
        if (roomData == null) {
            roomData = room.roomData;
        }

        int startW = col;
        int startH = 0;

        if (roomData != room.roomData) {
            startW = col + (roomData.posX - room.roomData.posX);
            startH = roomData.posY - room.roomData.posY;
        }

        float offsetY = 0;
		float offsetX = 0;

        if (startH >= room.roomData.height) {
            offsetY = -7 - Map.floorThickness;
        }

        if (startW >= room.roomData.width && startH == 0)
            return null;

        if (startW < 0 && startH == 0)
            return null;


        string themeStr = "floor_0" + roomData.floorVar;
        
        string floorStr = "F_B";
        if (col == 0) {
            floorStr = "F_BL";
        } else if (col == roomData.width - 1) {
            floorStr = "F_BR";
        }

        GameObject wallObject = (GameObject)GameObject.Instantiate(Resources.Load("Environments/Blocks/Common/" + themeStr + "/" + floorStr));
        wallObject.transform.parent = backgroundContainer;
        wallObject.transform.localPosition = new Vector3(startW * Map.blockSize + offsetX, startH * Map.blockSize + offsetY, 0);
        wallObject.name = themeStr +" "+ floorStr;
        SpriteRenderer sr = wallObject.GetComponentInChildren<SpriteRenderer> ();

        return wallObject;
    }

    /// <summary>
    /// Background blocks are looked up under "BG_" plus the room's backgroundVar.
    /// </summary>
    public ObjectBlock addBgBlock(string blockId, RoomData roomData) {
        string block_bgPath = "BG_" + roomData.backgroundVar + "/";
        ObjectBlock objBlock = ObjectBlock.getBlockById(blockId, roomData, false, block_bgPath);
        objBlock.transform.parent = backgroundContainer;
        objBlock.transform.localScale = Vector3.one;
        SpriteRenderer[] srs = objBlock.transform.GetComponentsInChildren<SpriteRenderer>();
	    return objBlock;
    }

	/// <summary>
	/// Finds runs of free bottom-row cells at least minWidth long, each given as an inclusive
	/// [start, end] pair. Example: row ". . X . . ." with minWidth 2 gives [0, 1] and [3, 5].
	/// Returns null while cells is unset.
	/// </summary>
	public List<int[]> getRemainingSpaces(int minWidth = 0) {
		if (cells == null || cells.Length == 0) {
			return null;
		}
		List<int[]> _topIndexes = new List<int[]>();
		int remainingStart = -1;
		int remainingEnd = -1;
		for (int col = 0; col < roomWidth; col++) {
			if (cells [0, col] == null && remainingStart < 0)
				remainingStart = col;
			if (cells [0, col] != null || col >= roomWidth - 1) {
				if (remainingStart >= 0) {
					if (cells [0, col] != null)
						remainingEnd = col - 1;
					else
						remainingEnd = col;
					if (remainingEnd - remainingStart + 1 >= minWidth) {
						_topIndexes.Add (new int[2]);
						_topIndexes [_topIndexes.Count - 1] [0] = remainingStart;
						_topIndexes [_topIndexes.Count - 1] [1] = remainingEnd;
					}
					remainingStart = -1;
					remainingEnd = -1;
				}
			}
		}
		return _topIndexes;
    }

    /////////////////////////////
    #region Generate logic block
    private void InitLogicBlocksInVentilation() {
        // Every duct cell is seeded as a free "x y" key. Door blocks are placed before normal
        // ones, so they claim their cells first.
        foreach (CellData cellData in (room.roomData as VentilationData).cells) {
            ventilationBlocks[cellData.posX + " " + cellData.posY] = null;
        }
        InitDoorBlocksInVentilation();
		InitNormalBlocksInVentilation ();
	}
	private void InitNormalBlocksInVentilation() {
		// Fills each straight path segment cell by cell, with the budget reset to its maximum. The
		// two points are ordered so the loops run upward. The loop named row walks x and the one
		// named col walks y, matching AddBlock's (x, y).
		currentDifficulty = maxDifficulty;
		VentilationData ventData = (VentilationData)room.roomData;
		for (int i = 0; i < ventData.paths.Count - 1; i++) {
			float x = ventData.paths[i+1].posX - ventData.paths[i].posX;
			float y = ventData.paths[i+1].posY - ventData.paths[i].posY;
			Position minP = ((x + y > 0) ? ventData.paths[i] : ventData.paths[i+1]);
			Position maxP = ((x + y > 0) ? ventData.paths[i+1] : ventData.paths[i]);
			for (int row = minP.posX; row <= maxP.posX; row++)
			{
				for (int col = minP.posY; col <= maxP.posY; col++)
				{
					if (ventilationBlocks[row + " " + col] == null)
					{
						List<JsonData> canPutBlocks = GetBlocksCanPutInPosition(roomTypeBlocksList, row, col);
						int _i = 0;
						int loopCounter = 0;
						while (_i < canPutBlocks.Count)
						{
							JsonData bData = canPutBlocks[_i];
							bool canPut = true;
							int difficulty = (int)bData["difficulty"];
							// Blocks harder than the whole budget are dropped here, with no 0.5
							// scale.
							if (difficulty > currentDifficulty)
								canPut = false;
							if (!canPut)
							{
								canPutBlocks.Remove(bData);
							}
							else
								_i++;
							loopCounter++;
							if (loopCounter == 1000)
							{
								Debug.LogError("Loop forever");
								break;
							}
						}
						if (canPutBlocks.Count > 0)
						{
							canPutBlocks.Sort(delegate (JsonData a, JsonData b) {
								int aDif = (int)a["difficulty"];
								int bDif = (int)b["difficulty"];
								return aDif.CompareTo(bDif);
							});
							// Candidates are sorted by difficulty, and the pick skips the easiest
							// third. Example: 9 candidates draw from Range(3, 9), so index 3 to 8.
							// The budget then moves by maxDifficulty / 4 minus the block's
							// difficulty; blocks are not removed from the list, so they can
							// repeat.
							int index = UnityEngine.Random.Range(canPutBlocks.Count / 3, canPutBlocks.Count);
							JsonData canPutBlock = canPutBlocks[index];
							AddBlock((string)canPutBlock["name"], row, col);
							int blockDif = (int)canPutBlock["difficulty"];
							currentDifficulty += (maxDifficulty / 4 - blockDif);
						}
						else
						{
							Debug.LogError("Not enough normal block for this room type " + room.roomData.name);
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Each duct cell marked "Door" by generatePortals gets a random door-capable block that fits,
	/// and the cell's blockId becomes that block's id. When nothing fits, the mark is cleared and
	/// the cell is left for the normal pass.
	/// </summary>
	private void InitDoorBlocksInVentilation() {
		List<JsonData> doorPosBlocks = new List<JsonData>();

		foreach (JsonData blockData in roomTypeBlocksList) {
			if((bool)blockData["positionLevel"]["door"]) {
				doorPosBlocks.Add(blockData);
			}
		}
		List<CellData> listDoor = new List<CellData>();
		VentilationData ventData = (VentilationData)room.roomData;
		foreach (CellData cellData in ventData.cells) {
			if (cellData.blockId == "Door")
			{
				cellData.blockId = null;
				List<JsonData> canPutBlocks = GetBlocksCanPutInPosition(doorPosBlocks, cellData.posX, cellData.posY);
				if (canPutBlocks.Count == 0)
				{
					continue;
				}
				JsonData bData = canPutBlocks[UnityEngine.Random.Range(0, canPutBlocks.Count)];
				string blockId = (string)bData["name"];
				AddBlock(blockId, cellData.posX, cellData.posY);
				cellData.blockId = blockId;
			}
		}
	}
	/// <summary>
	/// True when the two cells are orthogonal neighbours. Example: (3, 4) and (3, 5) give 1.
	/// </summary>
	private bool IsDoorBlockPos(int x, int y, int doorX, int doorY) {
		return Mathf.Abs(x - doorX) + Mathf.Abs(y - doorY) == 1;
	}

	private void InitLogicBlocksInNormalRoom() {
		crMainLayerIndex = 0;
		PutBottomBlocksToNormalRoom(null);
	}

	/// <summary>
	/// Fills main layer crMainLayerIndex and then calls itself for the next layer. Below the top
	/// layer it picks ladder columns and places connector blocks on them. It grows ladder chains up
	/// to the row under the next layer, adds door blocks on the top layer, and fills every free
	/// cell left in the row. It then reads which ladders reached the row under the next layer and
	/// puts one connector above each run.
	/// </summary>
	private void PutBottomBlocksToNormalRoom(List<int> ladderXPos) {
		bool isMainLayerSky = false;
		List<int> mainLayerYList = room.roomData.mainLayerYList;
		if (crMainLayerIndex == mainLayerYList.Count - 1)
		{
			isMainLayerSky = true;
		}
		// Each layer is one row number, y, taken from roomData.mainLayerYList.
		int y = mainLayerYList[crMainLayerIndex];

		if (crMainLayerIndex < mainLayerYList.Count - 1) {
			ladderXPos = GetListLadderX (ladderXPos);
		}

		foreach (var ladderX in ladderXPos)
		{
			if (blocksMap[y, ladderX] == null)
			{
				List<JsonData> canPutBlocks = GetBlocksCanPutInPosition(roomTypeBlocksList, ladderX, y);
				PutBlockInListToPosition(canPutBlocks, ladderX, y, false, false, true);
			}

			if (crMainLayerIndex < mainLayerYList.Count - 1)
			{
				// The chain may climb only as high as the row just under the next main layer.
				PutLadderBlocksFromPosition(ladderX, y + 1, mainLayerYList[crMainLayerIndex + 1] - 1, 0);
			}
		}

		//put Door
		if (isMainLayerSky)
		{
			// Door cells get door blocks before the ordinary fill can take them.
			for (int col = 0; col < room.roomData.width; col++)
			{
				GameBlock block = blocksMap[y, col];
				if (block == null)
				{
					bool isDoor = cells[y, col] == "Door";
					if (isDoor)
					{
						List<JsonData> canPutBlocks = GetBlocksCanPutInPosition(roomTypeBlocksList, col, y);

						PutBlockInListToPosition(canPutBlocks, col, y, true, false, false);
					}
				}
			}
		}

		//normal blocks
		for (int col = 0; col < room.roomData.width; col++)
		{
			GameBlock block = blocksMap[y, col];
			if (block == null)
			{
				List<JsonData> canPutBlocks = GetBlocksCanPutInPosition(roomTypeBlocksList, col, y);

				PutBlockInListToPosition(canPutBlocks, col, y, false, false, false);
			}
		}

		if (crMainLayerIndex == mainLayerYList.Count - 1)
		{
			return;
		}

		//Find next layer ladder pos
		int endLayerY = mainLayerYList[crMainLayerIndex + 1] - 1;
		int startLadderX = 0;
		int endLadderX = 0;
		ladderXPos.Clear();
		for (int col = 0; col < room.roomData.width; col++)
		{
			GameBlock blockInEndLayer = blocksMap[endLayerY, col];
			// startLadderX holds the first column of the current run of ladder blocks, with 0
			// meaning no open run. A random column from each run is kept as the next layer's
			// connector position.
			if (blockInEndLayer != null && blockInEndLayer.ladder)
			{
					if (startLadderX == 0)
					{
						startLadderX = col;
						endLadderX = col;
					}
					else
						endLadderX = col;
			}
			else
			{
				if (startLadderX != 0)
				{
					int ladderPos = UnityEngine.Random.Range(startLadderX, endLadderX + 1);
					ladderXPos.Add(ladderPos);
					startLadderX = 0;
				}
			}

			// A run still open at the last column is closed here.
			if (col == room.roomData.width - 1 && startLadderX != 0)
			{
				int ladderPos = UnityEngine.Random.Range(startLadderX, endLadderX + 1);
				ladderXPos.Add(ladderPos);
				startLadderX = 0;
			}
		}

		foreach (var ladderX in ladderXPos)
		{
			List<JsonData> canPutBlocks = GetBlocksCanPutInPosition(roomTypeBlocksList, ladderX, endLayerY + 1);
			bool isDoor = false;
			// A connector on the room's top row also needs a door-capable block when that cell is
			// marked "Door".
			if(endLayerY + 1 == room.roomData.height - 1)
			{
				isDoor = cells[endLayerY + 1, ladderX] == "Door";
			}
			
			PutBlockInListToPosition(canPutBlocks, ladderX, endLayerY + 1, isDoor, false, true);
		}

		ladderXPos.Clear();
		crMainLayerIndex++;
		if (crMainLayerIndex < mainLayerYList.Count)
		{
			PutBottomBlocksToNormalRoom(ladderXPos);
		}

	}

	/// <summary>
	/// Returns a random next ladder column after x: the window starts marginLeft after column 0, or
	/// marginMin after any other x. It is marginMin wide and clipped to width - 1 - marginRight.
	/// Returns -1 when the window is empty. Example, width 12: x 0 gives 1 to 5, and x 3 gives 7 to
	/// 10.
	/// </summary>
	private int GetNextLadderX(int x) {
		int nextLadderMinPos = 0;
		if (x == 0) {
			nextLadderMinPos = x + marginLeft;
		} else {
			nextLadderMinPos = x + marginMin;
		}
		int nextLadderMaxPos = nextLadderMinPos + marginMin; 
		nextLadderMaxPos = Mathf.Min (nextLadderMaxPos, room.roomData.width - 1 - marginRight);

		if (nextLadderMinPos > nextLadderMaxPos) {
			return -1;
		}

		x = UnityEngine.Random.Range (nextLadderMinPos, nextLadderMaxPos + 1);

		return x;
	}

	/// <summary>
	/// Steps across the room with the same window rule until it runs past the right margin, reusing
	/// posXs when given. Example, width 12: the first pick lands in 1 to 5, say 4, and the next in
	/// 8 to 10, say 9; the next window would start at 13, so the result is [4, 9].
	/// </summary>
	private List<int> GetListLadderX(List<int> posXs) {
		if (posXs == null) {
			posXs = new List<int>();
		} else {
			posXs.Clear();
		}

		int x = 0;
		while (x < room.roomData.width) {
			int nextLadderMinPos = 0;
			if (x == 0) {
				nextLadderMinPos = x + marginLeft;
			} else {
				nextLadderMinPos = x + marginMin;
			}
			int nextLadderMaxPos = nextLadderMinPos + marginMin; 
			nextLadderMaxPos = Mathf.Min (nextLadderMaxPos, room.roomData.width - 1 - marginRight);

			if (nextLadderMinPos > nextLadderMaxPos) {
				break;
			}

			x = UnityEngine.Random.Range (nextLadderMinPos, nextLadderMaxPos + 1);
			if (!posXs.Contains (x)) {
				posXs.Add(x);
			}
		}

		return posXs;
	}

	/// <summary>
	/// Like GetListLadderX, but it grows a ladder chain at each column and steps on from the
	/// chain's rightmost column, so a wide chain pushes the next ladder right.
	/// </summary>
	private void PutLadderBlocksFromY(int y, int maxY) {
		int x = 0;
		while (x < room.roomData.width)
		{
			int nextLadderMinPos = 0;
			if (x == 0) {
				nextLadderMinPos = x + marginLeft;
			} else {
				nextLadderMinPos = x + marginMin;
			}
			int nextLadderMaxPos = nextLadderMinPos + marginMin; 
			nextLadderMaxPos = Mathf.Min (nextLadderMaxPos, room.roomData.width - 1 - marginRight);

			if (nextLadderMinPos > nextLadderMaxPos)
			{
				break;
			}

			x = UnityEngine.Random.Range(nextLadderMinPos, nextLadderMaxPos + 1);
			int maxLadderX = x;
			maxLadderX = PutLadderBlocksFromPosition (x, y, maxY, maxLadderX);
			x = maxLadderX;
		}
	}
	/// <summary>
	/// Stacks ladder blocks upward from (x, y) until the cell is taken, no ladder block fits within
	/// the box from x to the right wall and up to maxY, or y passes maxY. Each block lifts y by its
	/// height, and the next x is drawn from [x, x + width - 2]. The rightmost column reached is
	/// returned. Example: a 2x3 block at (4, 1) moves y to 4, keeps x at 4 and reports column 5.
	/// </summary>
	private int PutLadderBlocksFromPosition(int x, int y, int maxY,int maxLadderX)
	{
		GameBlock block = blocksMap[y, x];
		JsonData spawnBlock = null;
		if (block == null)
		{
			List<JsonData> canPutBlocks = GetBlocksCanPutInPosition(roomTypeBlocksList, x, y, x, y, room.roomData.width - 1, maxY);
			spawnBlock = PutBlockInListToPosition(canPutBlocks, x, y, false, true, false);
			if (spawnBlock == null) {
				return maxLadderX;
			}

			int blockW = (int)spawnBlock["width"];
			int blockH = (int)spawnBlock["height"];
			y += blockH;
			x = UnityEngine.Random.Range (x, x + blockW - 1);
			maxLadderX = Mathf.Max (maxLadderX, x + blockW - 1);
			if (y > maxY) {
				return maxLadderX;
			}
			maxLadderX = PutLadderBlocksFromPosition(x, y, maxY, maxLadderX);
		}
		return maxLadderX;
	}

	/// <summary>
	/// Weighted pick. Candidates that pass the scaled difficulty test and the positionLevel rules
	/// stay, and their "value" weights are summed. A uniform point in that sum then selects a
	/// block. Example: weights 7 and 3, with a random value of 0.65, give 6.5, which lands in the
	/// first block. The list passed in is edited in place. Returns the chosen data, or null after
	/// logging.
	/// </summary>
	private LitJson.JsonData PutBlockInListToPosition(List<JsonData> canPutBlocks, int x , int y, bool isDoor,bool isLadder, bool isConnector) {
		JsonData resultBlockData = null;
		int loopCounter = 0;
		int i = 0;

		string sameBlockId = null;
		double equalSum = 0;
		while (i < canPutBlocks.Count)
		{
			JsonData bData = canPutBlocks[i];
			bool canPut = true;
			int difficulty = (int)bData["difficulty"];
			if (difficulty * blockDifficultRate > currentDifficulty)
				canPut = false;
			canPut = canPut && IsCanPutPositionLevel(bData, x, y, isDoor, isLadder, isConnector);

			if (!canPut) {
				canPutBlocks.Remove(bData);
			}else {
				double value = bData["value"].ToFloat();
				equalSum += (value);
				i++;
			}

			loopCounter++;
			if (loopCounter == 1000)
			{
				Debug.LogError("Loop forever");
				break;
			}
		}
		if (canPutBlocks.Count > 0)
		{
			JsonData finalBlock = null;

			double randVal = UnityEngine.Random.value * equalSum;
			double finalSum = 0;
			foreach (JsonData bData in canPutBlocks) {
				double value = bData["value"].ToFloat();
				finalSum += value;
				if (randVal < finalSum) {
					finalBlock = bData;
					break;
				}
			}
			AddBlock((string)finalBlock["name"], x, y);
			int blockDif = (int)finalBlock["difficulty"];

			resultBlockData = finalBlock;

			// The budget grows by a quarter of the maximum less half the block's difficulty, and
			// the setter clamps it.
			currentDifficulty += (maxDifficulty/4 - blockDif * blockDifficultRate);

			// Placing a grouped block removes every member of its "(" group from
			// roomTypeBlocksList, so no variant of it is placed again in this generation.
			string id = (string)finalBlock["id"];
			string key = id.Split(new char[] { '(' })[0].Trim();
			if (twenBlocksDic.ContainsKey(key)) {
				foreach (var bData in twenBlocksDic[key]) {
					roomTypeBlocksList.Remove(bData);
				}
			} else {
				roomTypeBlocksList.Remove(finalBlock);
			}
		}
		else
		{
			Debug.LogError ("Not enough normal block for this room type " + room.roomData.name + " pos: " + x + " " + y + " difficulty" + currentDifficulty);
		}
		return resultBlockData;
	}

	/// <summary>
	/// Fills every free cell row by row, with the budget reset to its maximum. Blocks harder than
	/// the budget are dropped. The bottom row sorts by priorityValue and other rows by (difficulty
	/// + 1) * width * height, and the pick skips the lowest third. Used blocks leave the list.
	/// Stops at the first cell where no size fits.
	/// </summary>
	private void InitNormalBlocksInNormalRoom()
	{
		currentDifficulty = maxDifficulty;
		for (int row = 0; row < room.roomData.height; row++)
		{
			for (int col = 0; col < room.roomData.width; col++)
			{
				GameBlock block = blocksMap[row, col];
				if (block == null)
				{
					bool isFirstLayer = row == 0;
					List<JsonData> canPutBlocks = GetBlocksCanPutInPosition(roomTypeBlocksList, col, row);
					if (canPutBlocks.Count == 0)
					{
						Debug.LogError("Not enough normal block for this room type: " + room.roomData.name + "at this position: " + col + " " + row);
						return;
					}
					int i = 0;
					int loopCounter = 0;
					while (i < canPutBlocks.Count)
					{
						JsonData bData = canPutBlocks[i];
						bool canPut = true;
						int difficulty = (int)bData["difficulty"];
						if (difficulty > currentDifficulty)
							canPut = false;
						canPut = canPut && IsCanPutPositionLevel(bData, col, row, false);
						if (!canPut)
						{
							canPutBlocks.Remove(bData);
						}
						else
							i++;
						loopCounter++;
						if (loopCounter == 1000)
						{
							Debug.LogError("Loop forever");
							break;
						}
					}


					if (canPutBlocks.Count > 0)
					{
						if (isFirstLayer) {
							canPutBlocks.Sort(delegate (JsonData a, JsonData b) {
								float aDif = (float)(double)a["priorityValue"];
								float bDif = (float)(double)b["priorityValue"];
								return aDif.CompareTo(bDif);
							});
						} else {
							canPutBlocks.Sort(delegate (JsonData a, JsonData b) {
								int aWidth = (int)a["width"];
								int aHeight = (int)a["height"];
								int bWidth = (int)b["width"];
								int bHeight = (int)b["height"];
								int aDif = (int)a["difficulty"];
								int bDif = (int)b["difficulty"];
								return ((aDif + 1) * aWidth * aHeight).CompareTo((bDif + 1) * bWidth * bHeight);
							});
						}
						int index = UnityEngine.Random.Range(canPutBlocks.Count / 3, canPutBlocks.Count);
						JsonData data = null;
						data = canPutBlocks[index];
						AddBlock((string)data["name"], col, row);

						int blockDif = (int)data["difficulty"];
						currentDifficulty += (maxDifficulty/4 - blockDif);
						roomTypeBlocksList.Remove(data);
					}
					else
					{
						Debug.LogError("Not enough normal block for this room type " + room.roomData.name + " pos: " + col + " " + row + " difficulty" + currentDifficulty);
					}
				}
			}
		}
	}

    /// <summary>
    /// Checks a block's positionLevel flags against a slot. Connector and ladder flags must match
    /// the slot both ways, and a door slot needs the door flag. For door and connector slots only
    /// the bottom flag counts, and it must match whether y is row 0. Otherwise each flag that is
    /// set demands its place: top reaching the top row, bottom on row 0, left at column 0, right
    /// reaching the last column, "all" strictly inside on one axis, center strictly inside on both.
    /// </summary>
    private bool IsCanPutPositionLevel(JsonData blockData, int x, int y, bool isDoor, bool isLadder, bool isConnector) {
        int width = (int)blockData["width"];
        int height = (int)blockData["height"];
        bool canPut = true;
        bool isBottom = y == 0;
        bool isTop = y + height - 1 == room.roomData.height - 1;
        bool isLeft = x == 0;
        bool isRight = x + width - 1 == room.roomData.width - 1;
        // Example: in an 8x5 room a 2x1 block at (0, 0) is bottom and left, but not inside either
        // axis, so a block flagged "all" fails there.
        bool isBoth = (x > 0 && x + width - 1 < room.roomData.width - 1) || (y > 0 && y + height - 1 < room.roomData.height - 1);
        bool isCenter = x > 0 && x + width - 1 < room.roomData.width - 1 && y > 0 && y + height - 1 < room.roomData.height - 1;
		bool canPositionDoor = (bool)blockData ["positionLevel"] ["door"];
		bool canPositionTop = (bool)blockData ["positionLevel"] ["top"];
		bool canPositionBottom = (bool)blockData ["positionLevel"] ["bottom"];
		bool canPositionLeft = (bool)blockData ["positionLevel"] ["left"];
		bool canPositionRight = (bool)blockData ["positionLevel"] ["right"];
		bool canPositionAll = (bool)blockData ["positionLevel"] ["all"];
		bool canPositionCenter = (bool)blockData ["positionLevel"] ["center"];
		bool canPositionLadder = blockData ["positionLevel"].ContainsKey("ladder") && (bool)blockData["positionLevel"]["ladder"];
		bool canPositionConnector = blockData ["positionLevel"].ContainsKey("connector") && (bool)blockData["positionLevel"]["connector"];

		if (isConnector && !canPositionConnector) {
			canPut = false;
		}
		if (!isConnector && canPositionConnector) {
			canPut = false;
		}
		if (isDoor && !canPositionDoor) {
			canPut = false;
		}
		if (canPositionLadder && !isLadder) {
			canPut = false;
		}
		if (isLadder && !canPositionLadder) {
			canPut = false;
		}
		if ((canPositionConnector && isConnector) || isDoor) {
			if (isBottom && !canPositionBottom) {
				canPut = false;
			}

			if (!isBottom && canPositionBottom) {
				canPut = false;
			}
			return canPut;
		}
        if (canPositionTop && !isTop) {
            canPut = false;
        }

        if (canPositionBottom && !isBottom) {
            canPut = false;
        }

        if (canPositionLeft && !isLeft) {
            canPut = false;
        }

        if (canPositionRight && !isRight) {
            canPut = false;
        }

        if (canPositionAll && !isBoth) {
            canPut = false;
        }

        if (canPositionCenter && !isCenter) {
            canPut = false;
        }
        return canPut;
    }

    /// <summary>
    /// Shortcut for a slot that is neither ladder nor connector.
    /// </summary>
    private bool IsCanPutPositionLevel(JsonData blockData, int x, int y, bool isDoor) {
		return IsCanPutPositionLevel (blockData , x,  y,  isDoor, false, false);
    }

    /// <summary>
    /// Puts a door-capable block on each door's cell, clamping a door one step outside the room
    /// onto the edge cell (-1 to 0, width to width - 1). Blocks already used for an earlier door
    /// are dropped while more than one candidate is left. The loop counter carries on from the
    /// filter loop above.
    /// </summary>
    private void InitDoorBlocksInNormalRoom() {
        List<JsonData> doorPosBlocks = new List<JsonData>();

        foreach (JsonData blockData in roomTypeBlocksList) {
            if (ExtensionMethods.ContainsKey(blockData["positionLevel"], "door") && (bool)blockData["positionLevel"]["door"]) {
                doorPosBlocks.Add(blockData);
            }
        }

        List<JsonData> listDoor = new List<JsonData>();
        if (doorPosBlocks.Count == 0) {
            Debug.LogError("Not enough door block for this room type " + room.roomData.name);
        }
        foreach (DoorData dData in room.roomData.doors) {
            int cdx = dData.posX - room.roomData.posX;
            int cdy = dData.posY - room.roomData.posY;

            if (cdx == -1) {
                cdx = 0;
            }

            if (cdx == room.roomData.width) {
                cdx = room.roomData.width - 1;
            }

            if (cdy == -1) {
                cdy = 0;
            }

            if (cdy == room.roomData.height) {
                cdy = room.roomData.height - 1;
            }

            if (blocksMap[cdy, cdx] == null) {
                List<JsonData> canPutBlocks = GetBlocksCanPutInPosition(doorPosBlocks, cdx, cdy);

                int i = 0;
                int loopCounter = 0;
                while (i < canPutBlocks.Count) {
                    JsonData bData = canPutBlocks[i];

                    bool canPut = true;
                    canPut = canPut && IsCanPutPositionLevel(bData, cdx, cdy, true);

                    if (!canPut) {
                        canPutBlocks.Remove(bData);
                        i--;
                    }
                    i++;
                    loopCounter++;
                    if (loopCounter == 1000) {
                        Debug.LogError("Loop forever");
                        break;
                    }
                }
				if (canPutBlocks.Count == 0)
				{
					Debug.LogError("Not enough door block at BOTTOM for this room type " + room.roomData.name);
					continue;
				}

				canPutBlocks.Shuffle();

				for (i = 0; i < canPutBlocks.Count; i++)
				{
					JsonData bData = canPutBlocks[i];
					if (listDoor.Contains(bData) && canPutBlocks.Count > 1)
					{
						canPutBlocks.Remove(bData);
						i--;
					}
					loopCounter++;
					if (loopCounter == 1000)
					{
						Debug.LogError("Loop forever");
						break;
					}
				}


                JsonData data = canPutBlocks[UnityEngine.Random.Range(0, canPutBlocks.Count)];

				AddBlock((string)data["name"], cdx, cdy);
				listDoor.Add(data);
			}
        }
    }

    /// <summary>
    /// Uses the whole room as the allowed box.
    /// </summary>
    private List<JsonData> GetBlocksCanPutInPosition(List<JsonData> blockList, int x, int y) {
        return GetBlocksCanPutInPosition(blockList, x, y, 0, 0, room.roomData.width - 1, room.roomData.height - 1);
    }
    /// <summary>
    /// Returns the blocks that fit at (x, y) within the box, with the fit cached per size as in the
    /// foreground version. Grouped ids (containing "(") also go into twenBlocksDic. A run of
    /// matching group members is cut down to one random member when a different candidate follows.
    /// Example: A, G(1), G(2), G(3), B becomes A, one G, B.
    /// </summary>
    private List<JsonData> GetBlocksCanPutInPosition(List<JsonData> blockList, int x, int y, int minX, int minY, int maxX, int maxY) {
        Dictionary<string, bool> blockSizeCanput = new Dictionary<string, bool>();
        List<JsonData> canPutBlocks = new List<JsonData>();

		//Random blocks with key
		string matchKey = null;
		int isEqualBlockStartIndex = 0;
		int isEqualBlockCount = 0;
        foreach (JsonData blockData in blockList) {
            bool canPut = false;
            int width = (int)blockData["width"];
            int height = (int)blockData["height"];
            string sizeKey = width + " " + height;
            if (blockSizeCanput.ContainsKey(sizeKey)) {
                canPut = blockSizeCanput[sizeKey];
            } else {
                if (room.roomData is VentilationData) {
                    if (width > 1 && height > 1) {
                        canPut = false;
                    } else {
                        canPut = true;
                        for (int tx = x; tx < x + width; tx++) {
                            for (int ty = y; ty < y + height; ty++) {
                                string key = tx + " " + ty;
                                if (!ventilationBlocks.ContainsKey(key) || ventilationBlocks[key] != null) {
                                    canPut = false;
                                    break;
                                }
                            }
                        }
                    }
                } else {
                    canPut = IsCanPutBlockToPosition(x, y, width, height, minX, minY, maxX, maxY);
                }
                blockSizeCanput[sizeKey] = canPut;
            }
            if (canPut)
            {
                bool isContinue = false;
                string id = (string)blockData["id"];
                if (id.Contains("("))
                {
                    if (matchKey != null)
                    {
                        if (id.Contains(matchKey))
                        {
                            isEqualBlockCount += 1;
                        }
                        else
                        {
                            isContinue = true;
                        }
                    }
                    else
                    {
                        matchKey = id.Split(new char[] { '(' })[0].Trim();
                        isEqualBlockStartIndex = canPutBlocks.Count;
                    }
                    string groupKey = id.Split(new char[] { '(' })[0].Trim();
                    if (!twenBlocksDic.ContainsKey(groupKey))
                    {
                        twenBlocksDic.Add(groupKey, new List<JsonData>());
                    }
                    if (!twenBlocksDic[groupKey].Contains(blockData))
                    {
                        twenBlocksDic[groupKey].Add(blockData);
                    }
                }
                else
                {
                    if (matchKey != null)
                    {
                        isContinue = true;
                    }
                }
                if (isContinue)
                {
                    if (isEqualBlockCount > 0)
                    {
                        // chosenIndex counts within the run, and removal goes from the end
                        // backward so the earlier indexes stay valid.
                        int chosenIndex = UnityEngine.Random.Range(0, isEqualBlockCount + 1);
                        for (int i = isEqualBlockCount; i >= 0; i--)
                        {
                            if (i != chosenIndex)
                            {
                                canPutBlocks.RemoveAt(i + (isEqualBlockStartIndex));
                            }
                        }
                    }
                    isEqualBlockCount = 0;
                    matchKey = null;
                    if (id.Contains("("))
                    {
                        matchKey = id.Split(new char[] { '(' })[0].Trim();
                        isEqualBlockStartIndex = canPutBlocks.Count;
                    }
                    canPutBlocks.Add(blockData);
                }
                else
                {
                    canPutBlocks.Add(blockData);
                }
            }
        }
        return canPutBlocks;
    }

    private bool IsCanPutBlockToPosition(int x, int y, int width, int height) {
        return IsCanPutBlockToPosition(x, y, width, height, 0, 0, room.roomData.width - 1, room.roomData.height - 1);
    }
    /// <summary>
    /// True only if every cell of the footprint lies within [minX, maxX] x [minY, maxY], inclusive,
    /// and is empty in blocksMap. The bounds test comes before the array read.
    /// </summary>
    private bool IsCanPutBlockToPosition(int x, int y, int width, int height, int minX, int minY, int maxX, int maxY) {
        for (int row = y; row < y + height; row++) {
			for (int col = x; col < x + width; col++) {
				if (row < minY || row > maxY || col < minX || col > maxX) {
					return false;
				}
                if (blocksMap[row, col] != null) {
                    return false;
                }
			}
        }
        return true;
    }

    private bool IsCanPutBlockToPosition(int x, int y, int width, int height, VentilationData ventilation) {
        
        // Counts cells from the start of ventilation.cells while each is free and inside the
        // footprint, stopping at the first that is not. Returns true when that count equals width
        // * height.
        int total = width * height;
        int count = 0;
        foreach (CellData cell in ventilation.cells) {
            bool sPoint = false;
            if (cell.blockId == null && cell.posX >= x && cell.posX <= x + width - 1 && cell.posY >= y && cell.posY <= y + height - 1) {
                sPoint = true;
            }

            if (sPoint) {
                count++;
            } else {
                break;
            }
        }
        if (count == total)
            return true;

        return false;
    }

    // blockid, x, y
    private void AddBlock(string blockId, int x, int y) {
        // x and y are grid positions, scaled by Map.blockSize. In ventilation rooms they are map
        // coordinates, so the room origin is taken off the position, and the footprint is recorded
        // in ventilationBlocks. Normal rooms record it in blocksMap. cellPosition is stored as
        // [row, col].
        ObjectBlock block = addBlock(blockId, room.roomData);
        block.transform.localPosition = new Vector3(x, y, 0) * Map.blockSize;
        block.cellPosition[0] = y;
		block.cellPosition[1] = x;

        if (room.roomData is VentilationData) {
            VentilationData ventilation  = (VentilationData)room.roomData;
            block.transform.localPosition -= new Vector3(ventilation.posX, ventilation.posY, 0) * Map.blockSize;

            for (int row = y; row < y + block.height; row++) {
                for (int col = x; col < x + block.width; col++) {
                    ventilationBlocks[col + " " + row] = block.GetComponent<GameBlock>();
                }
            }
        } else {
            for (int row = y; row < y + block.height; row++) {
                for (int col = x; col < x + block.width; col++) {
                    blocksMap[row, col] = block.GetComponent<GameBlock>();
                }
            }
        }
        
        loadBlockVisualParts(block);
    }

	private void AddBlockCheat(string blockId, int x, int y) {
		// Same placement as AddBlock, but nothing is recorded in blocksMap or ventilationBlocks,
		// so later fitting does not see this block.
		ObjectBlock block = addBlock(blockId, room.roomData);
		block.transform.localPosition = new Vector3(x, y, 0) * Map.blockSize;
		block.cellPosition[0] = y;
		block.cellPosition[1] = x;

		loadBlockVisualParts(block);
	}
    #endregion
}
