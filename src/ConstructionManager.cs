/*
 * Tracks one building job at a time, the raid score that builds up from gameplay events, the
 * nightly raid roll, the chess-piece toys shown around base buildings, and a quest to rescue an
 * NPC lost in a raid. All of it reads and writes the player's save section
 * ConfigManager.InventoryPlayerConfig["construction"]. Setting CurrentBuildingId loads that
 * building's data and config into static fields. StartBuilding spends materials and records a
 * start time, and Update turns elapsed real time into progress; at 1 it calls Build and resets
 * through CleanUp. Init subscribes handlers that change TotalRaidPoint and then calls
 * onNightPassed, which runs CheckRaid; a lost raid goes to Raid, which can write a LostNPC that
 * the per-frame quest check turns into a rescue. Awake must set instance before the static members
 * that use it run, and Init must create the chess lists before any chess method runs.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using System;

/// <summary>
/// Component whose last awakened copy is published through the static instance; most building state
/// is static, so it is shared no matter which copy calls it.
/// </summary>
public class ConstructionManager : MonoBehaviour {
    /// <summary>
    /// Set from stats.BuildTime of ConConfig each time CurrentBuildingId gets a non-empty id;
    /// zeroed by CleanUp.
    /// </summary>
    public static float BaseBuildingTime; // Base buildingtime
    /// <summary>
    /// Holds BaseBuildingTime after the workshop reduction from BaseTimeToTotalTime; Update divides
    /// it by RealTimeToIngame and multiplies by 3600 to get the real seconds a build takes.
    /// </summary>
    public static float TotalBuildingTime; // Ingame (TotalBuildingHour) * 60 * 60
    /// <summary>
    /// Only the Production branch of the CurrentBuildingId setter assigns this, from the player's
    /// save entry for the building.
    /// </summary>
    public static JsonData ConData; // Data in construction (ex. Bank or Fortress)
    /// <summary>
    /// For Production buildings this is the config of the level being built (current Level + 1);
    /// for Defensive buildings it is the building's single config entry.
    /// </summary>
    public static JsonData ConConfig; // Config in construction (ex. Bank or Fortress)
    /// <summary>
    /// Raid score held in memory. Init and CheckRaid load it from the saved RaidPool, and
    /// SaveRaidPoint writes it back.
    /// </summary>
    float _TotalRaidPoint;
    public float TotalRaidPoint
    {
        get { return _TotalRaidPoint; }
        set { _TotalRaidPoint = value; }
    }

    /// <summary>
    /// CleanUp writes this backing field directly. Going through the setter with an empty id would
    /// call instance.CleanUp again.
    /// </summary>
    static string _CurrentBuildingId = string.Empty; // Current builind id

    public static string CurrentBuildingId {
        get{
            return _CurrentBuildingId;
        }

        // A non-empty id loads the building's type, config, base and total time, and saved
        // progress. An empty or null id resets everything through instance.CleanUp, so instance
        // must already be set by Awake.
        set {
            _CurrentBuildingId = value;
            if (!string.IsNullOrEmpty(_CurrentBuildingId))
            {
                // An id listed under Production in the construction config is treated as
                // Production. Any other id is looked up under Defensive.
                if (ConfigManager.ConstructionConfig["Production"].ContainsKey(_CurrentBuildingId))
                {
                    CurrentConType = "Production";
                    ConData = ConfigManager.InventoryPlayerConfig["construction"][CurrentConType][_CurrentBuildingId];
                    // The level being built is one above the saved level. Example: saved Level -1
                    // (not built yet) gives n = 0, the first level's config; Level 2 gives 3. The
                    // clamp stops a saved level below -1 from making a negative index.
                    float n = ConData["Level"].ToFloat() + 1;
                    if (n < 0)
                    {
                        n = 0;
                    }
                    ConConfig = ConfigManager.ConstructionConfig[CurrentConType][_CurrentBuildingId][(int)n];
                }
                else
                {
                    CurrentConType = "Defensive";
                    ConConfig = ConfigManager.ConstructionConfig[CurrentConType][_CurrentBuildingId];
                }
                BaseBuildingTime = ConConfig["stats"]["BuildTime"].ToFloat();
                Debug.Log(_CurrentBuildingId + " : " + ConConfig.ToJson());
                // Must follow the BaseBuildingTime assignment, because UpdateBuildingTime derives
                // the total from it.
                UpdateBuildingTime();
                // Restores saved progress so a resumed build does not show 0. Update later
                // recomputes it from StartBuildTime.
                CurrentBuildingProgress = ConfigManager.InventoryPlayerConfig["construction"]["CurrentBuildingProgress"].ToFloat(); // Update build process
            } else {
                instance.CleanUp();
            }
        }
    }
    #region Defense

    #region DefenseSpecial
    // Recalculate defense garrison to total defense
    public static float GetGarrisonDefense(float baseDef)
    {
        // Multiplies the base by 1 + garrisonToys × GuardDefBonusPercent / 100. Example: base 200,
        // 4 garrison toys, 5 percent gives 200 + 200 × 0.2 = 240. Reads Settings_General through
        // instance, so Awake must have run.
        return baseDef + baseDef * (ConfigManager.InventoryPlayerConfig["construction"]["Production"]["Garrison"]["Toys"].ToFloat() * instance.Settings_General["GuardDefBonusPercent"].ToFloat() / 100f);
    }
    #endregion

    // Get total defense of all defensive buildings and toys
    public static float GetTotalDefense()
    {
        // Adds the Defense stat of every built Production building at its current level, plus each
        // Defensive building's Defense times how many are built. The garrison bonus is then
        // applied to the whole sum.
        float totalDefense = 0f;
        JsonData Production = ConfigManager.InventoryPlayerConfig["construction"]["Production"];
        JsonData Defensive = ConfigManager.InventoryPlayerConfig["construction"]["Defensive"];
        for (int i = 0; i < Production.Count; i++)
        {
            // Level below 0 means the building has not been built, so it adds no defense.
            int lv = Production[i]["Level"].ToInt(); // What level?
            if (lv < 0) {
                continue;
            }
            // Production[i] is read by position and its key by the same index, so both must refer
            // to the same entry.
            JsonData baseConfig = ConfigManager.GetConProductionConfig(Production.GetKeyByIndex(i), lv);
            float toy = Production[i]["Toys"].ToFloat(); // How much toys?
            totalDefense += baseConfig["stats"]["Defense"].ToFloat();
        }
        for (int i = 0; i < Defensive.Count; i++)
        {
            JsonData config = ConfigManager.GetConDefensiveConfig(Defensive.GetKeyByIndex(i));
            // Defensive buildings can be built several times, so their defense scales with Count.
            totalDefense += config["stats"]["Defense"].ToFloat() * Defensive[i]["Count"].ToFloat();
        }
        return GetGarrisonDefense(totalDefense);
    }

    #endregion

    #region Update Timer
    // Recalculate base time into total build time
    public static void UpdateBuildingTime()
    {
        // Must be called again whenever BaseBuildingTime or the workshop's toy count changes,
        // since the total is not recomputed by itself.
        TotalBuildingTime = BaseTimeToTotalTime(BaseBuildingTime);
    }
    #endregion

    public static float CurrentBuildingTime = -1;

    /// <summary>
    /// Fraction from 0 upward; Update finishes the build once it reaches 1.
    /// </summary>
    public static float CurrentBuildingProgress; // Current building progress
    /// <summary>
    /// Same JsonData as the save's construction section, assigned in Init. It stays null until
    /// then, which UpdateChessPieces checks.
    /// </summary>
    public JsonData ConstructionData; // All data in construction
    /// <summary>
    /// Result of GetBringBackData from the last CheckRaid; null when the save held no maxDistance.
    /// </summary>
    public JsonData BringBackData;
    public delegate void OnConstructionFinish(); // Delegate on construction finish
    /// <summary>
    /// Invoked by Update after Build has applied a finished building and before CleanUp.
    /// </summary>
    public OnConstructionFinish onConstructionFinish; // Delegate on construction finish

    public delegate void OnDefenseChanges(); // Delegate on defense changes
    /// <summary>
    /// Invoked after each finished building through _onConstructionFinish, since a new building can
    /// change total defense.
    /// </summary>
    public OnDefenseChanges onDefenseChanges; // Delegate on defense changes

    /// <summary>
    /// Assigned in Awake.
    /// </summary>
    public static ConstructionManager instance;

    public void ContinueBuilding()
    {
        // Reloads the build saved in the previous session. An empty saved id goes through the
        // setter to CleanUp instead.
        CurrentBuildingId = ConfigManager.InventoryPlayerConfig["construction"]["CurrentBuildingId"].ToString();
    }

    #region Chess
    /// <summary>
    /// Keys of listChess. Each must equal the matching ToyType name, because InitChessPiece looks
    /// lists up by toyType.ToString().
    /// </summary>
    string[] pieceNames = { "Pawn", "King", "Queen", "Knight", "Bishop", "Rook" };

    /// <summary>
    /// Cap on visible pieces for every type except Pawn; Pawns have their own cap of 10.
    /// </summary>
    int DISPLAY_NUMBER = 3; // Display number of pieces each building

    // Display Chess
    public void InitChessPiece(ToyType toyType, Vector3 pos, int count)
    {
        // Shows up to count pieces of one type at pos, reusing pooled objects first and spawning
        // only what the pool lacks, then hides the rest. Example: 5 Knights pooled and count 8
        // capped to 3 shows 3 and hides 2; Pawn count 12 with 4 pooled is capped to 10, so 4 are
        // re-shown and 6 spawned.
        if (count > DISPLAY_NUMBER && toyType != ToyType.Pawn)
        {
            count = DISPLAY_NUMBER;
        }
        if (count > 10 && toyType == ToyType.Pawn)
        {
            count = 10;
        }
        string chessName = toyType.ToString();
        GameObject _tmp = null;
        for (int i = 0; i < count; i++)
        {
            // SpawnChessPiece appends to the same list, so after a spawn the pool length grows
            // with i and later iterations keep spawning.
            if (i >= listChess[chessName].Count)
            {
                _tmp = SpawnChessPiece(toyType, pos);
            }
            else
            {
                _tmp = listChess[chessName][i];
                _tmp.SetActive(true);
            }
        }
        // Pieces beyond count stay pooled but inactive, so a later higher count can show them
        // again without spawning.
        for (int i = count; i < listChess[chessName].Count; i++)
        {
            listChess[chessName][i].SetActive(false);
        }
    }

    // Clear all chess
    public void ClearChess()
    {
        // Replaces each pool with an empty list. The old GameObjects are neither hidden nor
        // destroyed; they just leave the pool, so later displays spawn new pieces.
        for (int i = 0; i < pieceNames.Length; i++)
        {
            listChess[pieceNames[i]] = new List<GameObject>();
        }
    }

    // Spawn Chess for display in construction
    public GameObject SpawnChessPiece(ToyType toyType, Vector3 pos)
    {
        string pieceName = toyType.ToString();
        // Prefab path is "Enemies/Chess" plus the type name, so every ToyType shown needs a
        // matching prefab. Parenting to Room.instance requires a current room.
        GameObject prefab = (GameObject)Resources.Load("Enemies/Chess" + pieceName);
        GameObject chess = GameObject.Instantiate(prefab) as GameObject;
        chess.transform.parent = Room.instance.transform;
        chess.transform.position = pos;
        chess.name = "Chess" + pieceName;
        // Registering the piece in the pool is what lets InitChessPiece reuse or hide it later.
        listChess[pieceName].Add(chess);
        return chess;
    }

    public void UpdateChessPieces() {
        // Returns without effect until Init has assigned ConstructionData.
        if (ConstructionData == null) {
            return;
        }

        // Pawns stand for FreeToys at a fixed spot. Queen, Knight, Rook and Bishop stand for the
        // Garrison, JunkStorage, Workshop and NutStorage toy counts, so listBuildingPos must hold
        // those four keys. King is not displayed here.
        InitChessPiece(ToyType.Pawn, new Vector3(67, 8, 0), ConstructionData["FreeToys"].ToInt());
        InitChessPiece(ToyType.Queen, listBuildingPos["Queen"], ConstructionData["Production"]["Garrison"]["Toys"].ToInt());
        InitChessPiece(ToyType.Knight, listBuildingPos["Knight"], ConstructionData["Production"]["JunkStorage"]["Toys"].ToInt());
        InitChessPiece(ToyType.Rook, listBuildingPos["Rook"], ConstructionData["Production"]["Workshop"]["Toys"].ToInt());
        InitChessPiece(ToyType.Bishop, listBuildingPos["Bishop"], ConstructionData["Production"]["NutStorage"]["Toys"].ToInt());
    }

	// Update pieces position
    float MOVE_RANGE = 2f;
    /// <summary>
    /// Runs every frame from Update for each piece type that has both a home position and a pool.
    /// Example: home x 50 and a piece at x 53 is 3 to the right, more than 2, so it is told to move
    /// left.
    /// </summary>
    public void UpdatePiecesPosition() {
        for (int i = 0; i < pieceNames.Length; i++) {
            if (listBuildingPos.ContainsKey(pieceNames[i]) && listChess.ContainsKey(pieceNames[i])) {
                foreach(GameObject element in listChess[pieceNames[i]]) {
                    if (element != null) {
                        EnemyThinking _eThink = element.GetComponent<EnemyThinking>();
                        if (_eThink == null || _eThink.enemyMovement == null) {
                            // Stops checking the remaining pieces of this type as soon as one
                            // lacks the thinking or movement component.
                            break;
                        }
                        if (element.transform.position.x - listBuildingPos[pieceNames[i]].x > MOVE_RANGE) {
                            _eThink.enemyMovement.SetMoveLeft(true);
                        }
                        if (element.transform.position.x - listBuildingPos[pieceNames[i]].x < -MOVE_RANGE) {
                            _eThink.enemyMovement.SetMoveRight(true);
                        }

                        // A piece more than MOVE_RANGE / 2 below its home is told to move up.
                        if (element.transform.position.y - listBuildingPos[pieceNames[i]].y < -MOVE_RANGE/2) {
                            _eThink.enemyMovement.SetMoveUp(true);
                        }
                        // The flag is set only while the piece is more than MOVE_RANGE / 2 above
                        // home, and cleared otherwise.
                        if (element.transform.position.y - listBuildingPos[pieceNames[i]].y > MOVE_RANGE/2) {
                            _eThink.enemyMovement.ignoreTriggerFlatform = true;
                        } else {
                            _eThink.enemyMovement.ignoreTriggerFlatform = false;
                        }
                    }
                }
            }
        }
    }
    // Garrison position
    Vector3 garrisonPos = new Vector3(56, 12.5f, 0);
    #endregion

    #region QuestRescueNPC
    // Quest Rescure NPC
    public string RescuedNpcId;
    /// <summary>
    /// Id of the NPC to rescue, taken from the save's LostNPC by initQuest and cleared to null once
    /// rescued.
    /// </summary>
    string CurrentLostNpcId;
    /// <summary>
    /// The spawned NPC. It is hidden when the player leaves its room and re-shown on return.
    /// </summary>
    GameObject rescueNPC;
    GameObject rescueIcon;
    /// <summary>
    /// Arrow to the last remaining enemy. Created at most once, while it is still null.
    /// </summary>
    GameObject lastEnemyIndicator;
    /// <summary>
    /// Arrow to the NPC, removed when the player talks to it.
    /// </summary>
    GameObject npcIndicator;
    /// <summary>
    /// Enemy counter widget, created by OnInteractNPC.
    /// </summary>
    GameObject rescueEnemiesCount;
    /// <summary>
    /// True while the player is considered inside the lost NPC's room; drives the leave-room
    /// handling.
    /// </summary>
    bool isInRoom = false;
    GameObject questIcon;
    /// <summary>
    /// Room picked at random by initQuest; nulled when the NPC is rescued.
    /// </summary>
    public RoomData LostNpcRoomData;
    /// <summary>
    /// Keeps initQuest from picking a new room every frame. It is not saved, so a new session picks
    /// a room again.
    /// </summary>
    bool isQuestInitialized = false;
    bool questStarted = false; // Confirm that the quest was started
    float playAnimWorkTime;
    /// <summary>
    /// Called every frame from Update. It first starts the quest if the save holds a LostNPC, then
    /// spawns or re-shows the NPC on entering its room. Once the quest is started, it updates the
    /// enemy count and completes the rescue when no enemies remain.
    /// </summary>
    void CheckQuestRescureNPC()
    {

        initQuest();
        // Does nothing until initQuest has set an NPC id and the player is in the chosen room.
        if (!string.IsNullOrEmpty(CurrentLostNpcId) && Room.instance != null && Room.instance.roomData == LostNpcRoomData)
        {
            // First entry spawns the NPC and its arrow; later entries re-show what leaving the
            // room hid.
            if (rescueNPC == null || !rescueNPC.gameObject.activeSelf)
            {
                isInRoom = true;
                if (rescueNPC == null)
                {
                    bool _tmp;
                    Vector3 _tmpPos = Room.instance.GetRandomChessPosition(true, out _tmp, true);
                    rescueNPC = Room.instance.SpawnDefendNPC(CurrentLostNpcId, _tmpPos);
                    npcIndicator = ArrowIndicatorController.instance.AddArrowIndicatorByTarget(rescueNPC.transform, "goal", 250);
                    SoundManager.instance.OnPlayerMoveToRoom(Room.instance.name, true);
                }
                else
                {
                    rescueNPC.SetActive(true);
                    if (rescueEnemiesCount != null)
                    {
                        rescueEnemiesCount.SetActive(true);
                    }
                }

                // greeting
                if (!questStarted)
                {
                    JsonData greetingTalkList = ConfigManager.cutSceneConfig["DefendNPC"]["GreetingTalk"];
                    // Integer Random.Range excludes the upper bound, so the index is always valid
                    // for a non-empty GreetingTalk list.
                    string _talk = (string)greetingTalkList[UnityEngine.Random.Range(0, greetingTalkList.Count)];
                    CutSceneScreen.instance.ForcusCameraToTransform(_talk, rescueNPC.transform);
                    InteractiveObject _io = rescueNPC.GetComponent<InteractiveObject>();
                    _io.target = gameObject;
                    _io.functionName = "OnInteractNPC";
                }
            }
            if (questStarted && rescueEnemiesCount != null)
            {
                rescueEnemiesCount.GetComponent<ChallengeGoalsCount>().goalLabel.text = Room.instance.currentEnemyCount.ToString();

                // last enemy indicator
                if (Room.instance.enemiesGroup.GetComponentsInChildren<EnemyInstance>().Length == 1 && lastEnemyIndicator == null)
                {
                    lastEnemyIndicator = ArrowIndicatorController.instance.AddArrowIndicatorByTarget(Room.instance.enemiesGroup.GetComponentInChildren<EnemyInstance>().transform, "creep", 150);
                }

                // All enemies cleared: the NPC counts as rescued and becomes the backpack NPC.
                if (Room.instance.currentEnemyCount == 0)
                {
                    int _tmp1 = UnityEngine.Random.Range(0, ConfigManager.cutSceneConfig["DefendNPC"]["GoalTalk"].Count);
                    CutSceneScreen.instance.ShowTutorial(ConfigManager.cutSceneConfig["DefendNPC"]["GoalTalk"][_tmp1].ToString(), rescueNPC.gameObject.transform, 3f);
                    CameraController.instance.lockTargetCam = true;
                    CameraController.instance.targetCamPos = rescueNPC.transform.position;
                    // haved saved
                    ConfigManager.InventoryPlayerConfig["construction"]["LostNPC"] = string.Empty;
                    ConfigManager.savePlayerInventory();

                    LostNpcRoomData = null;
                    RescuedNpcId = CurrentLostNpcId;
                    CurrentLostNpcId = null;
                    ConfigManager.instance.backpackData["npc"] = RescuedNpcId;
                    Debug.Log("saved " + RescuedNpcId);
                    // The quest icon and counter are destroyed only after the animation finishes,
                    // through the callback.
                    QuestManager.instance.PlayAnimDie(rescueNPC.transform, () =>
                    {
                        Destroy(questIcon);
                        Destroy(rescueEnemiesCount);
                    });
                    SoundManager.instance.OnPlayerMoveToRoom(Room.instance.name, false);
                    // Resetting both flags lets a later raid's LostNPC start a new quest.
                    isQuestInitialized = false;
                    questStarted = false;
                }
            }
        }

        // leave room
        if (isInRoom && LostNpcRoomData != null && Room.instance.roomData != LostNpcRoomData)
        {
            isInRoom = false;
            if (Room.instance.roomData.name != "Base")
            {
                Debug.Log("leave room");
                if (rescueEnemiesCount != null)
                {
                    rescueEnemiesCount.SetActive(false);
                }
                if (rescueNPC != null)
                {
                    rescueNPC.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Ends the current attempt when the player dies. The NPC and counter are destroyed, but the
    /// NPC id, room and saved LostNPC stay set, so the next visit to the room spawns the NPC again
    /// with the greeting.
    /// </summary>
    public void RescueOnDie()
    {
        if (string.IsNullOrEmpty(CurrentLostNpcId))
        {
            return;
        }

        Destroy(rescueEnemiesCount);
        Destroy(rescueNPC);

        if (rescueEnemiesCount != null)
        {
            Destroy(rescueEnemiesCount);
        }
        if (rescueNPC != null)
        {
            Destroy(rescueNPC);
        }
        questStarted = false;
    }

    public void OnInteractNPC()
    {
        // Starts the quest only once, only after initQuest, and only while the NPC is shown.
        if (!questStarted && isQuestInitialized && rescueNPC != null && rescueNPC.activeSelf)
        {
            Debug.Log("interact DefendNPC");
            int _tmp = UnityEngine.Random.Range(0, ConfigManager.cutSceneConfig["DefendNPC"]["GoalTalk"].Count);
            CutSceneScreen.instance.ShowTutorial(ConfigManager.cutSceneConfig["DefendNPC"]["GoalTalk"][_tmp].ToString(), rescueNPC.gameObject.transform, 3f);
            questStarted = true;
            // The counter starts at the room's current enemy count; CheckQuestRescureNPC keeps it
            // updated.
            rescueEnemiesCount = GUIManager.instance.InitGoals(Room.instance.currentEnemyCount);
            rescueEnemiesCount.SetActive(true);
            if (rescueNPC != null)
            {
                rescueNPC.GetComponent<InteractiveObject>().OnTriggerExit2D(Character.instance.GetComponent<Collider2D>()); // Fix off & on light
                // Disabling the collider stops the player from triggering the interaction again.
                rescueNPC.GetComponent<Collider2D>().enabled = false;
            }
            Destroy(npcIndicator);
        }
    }

    /// <summary>
    /// Runs only while no quest is initialized and the save holds a non-empty LostNPC. It picks a
    /// room using the two lostRoomDistance config values, marks the room opened, shows it on the
    /// minimap, and adds an NPC icon plus a pulsing highlight.
    /// </summary>
    public void initQuest()
    {
        if (!isQuestInitialized && !string.IsNullOrEmpty(ConfigManager.InventoryPlayerConfig["construction"]["LostNPC"].ToString()))
        {
            isQuestInitialized = true;
            // spawn
            string _npcId = ConfigManager.InventoryPlayerConfig["construction"]["LostNPC"].ToString();
            LostNpcRoomData = Map.instance.GetRandomRoomFromBase((int)ConfigManager.ConstructionConfig["lostRoomDistance"][0], (int)ConfigManager.ConstructionConfig["lostRoomDistance"][1]);
            questIcon = GameManager.instance.CreateIconInMap(LostNpcRoomData, "npc_" + _npcId);
            Debug.Log("LOST ROOM " + LostNpcRoomData.name);
            CurrentLostNpcId = _npcId;
            LostNpcRoomData.openned = true;
            Map.instance.miniMap.GetRoomObjectByData(LostNpcRoomData).gameObject.SetActive(true);

            GameObject _cell = GameManager.instance.CreateIconInMap(LostNpcRoomData, "white_cell");
            UISprite _spr = _cell.GetComponent<UISprite>();
            // The highlight covers the room in map pixels less one. Example: a room 3 blocks wide
            // with blockSize 10 gives 29.
            _spr.SetDimensions(LostNpcRoomData.width * (int)Map.blockSize - 1, LostNpcRoomData.height * (int)Map.blockSize - 1);
            _spr.color = new Color(1f, 1f, 0f, 0.3f);
            TweenAlpha _t = _cell.AddComponent<TweenAlpha>();
            // Yellow highlight whose alpha swings between 0.4 and 0.2 every half second.
            _t.from = 0.4f;
            _t.to = 0.2f;
            _t.duration = 0.5f;
            _t.style = UITweener.Style.PingPong;
            // Parenting to the quest icon means destroying the icon on rescue also removes the
            // highlight.
            _cell.transform.parent = questIcon.transform;
        }
    }

    /// <summary>
    /// Only resets the flag. If LostNPC is still saved, the next frame's initQuest picks a new room
    /// and creates new icons.
    /// </summary>
    public void clearRescueQuest()
    {
        isQuestInitialized = false;
    }
    #endregion

    /// <summary>
    /// Returns false after a popup when the player cannot afford the building or, for Defensive
    /// ones, has hit the build limit. Otherwise it spends the materials and starts the timed build.
    /// Every material is checked before any is spent, so a failed check spends nothing. Example:
    /// cost {Nuts 50, Wood 3} with 40 gold fails at Nuts and nothing is deducted.
    /// </summary>
    public bool StartBuilding(string conId, string conType)
    {
        if (conType == "Production")
        {
            int lv = -1;
            JsonData _data = ConfigManager.InventoryPlayerConfig["construction"][conType][conId];
            lv = _data["Level"].ToInt();
            // The cost is that of the next level, Level + 1, the same level the CurrentBuildingId
            // setter loads.
            JsonData con = ConfigManager.GetConProductionConfig(conId, lv + 1);

            // Check Matterials
            for (int i = 0; i < con["materials"].Count; i++)
            {
                string key = con["materials"].GetKeyByIndex(i);
                int val = con["materials"][i].ToInt();
                // "Nuts" is paid from the save's gold; every other key is an item in inventory
                // misc.
                if (key == "Nuts")
                {
                    if (ConfigManager.InventoryPlayerConfig["gold"].ToInt() < val)
                    {
                        FormPopUp.show((string)ConfigManager.DescConfig["construction"]["insufficientNuts"], null, "cancel", null);
                        return false;
                    }
                }
                else
                {
                    // A material missing from the inventory counts as insufficient.
                    if (!ConfigManager.InventoryPlayerConfig["inventory"]["misc"].ContainsKey(key) ||
                        ConfigManager.InventoryPlayerConfig["inventory"]["misc"][key]["quantity"].ToInt() < val)
                    {
                        Debug.Log(key);
                        FormPopUp.show((string)ConfigManager.DescConfig["construction"]["insufficientMaterials"], null, "cancel", null);
                        return false;
                    }
                }
            }
            // Dec matterials
            for (int i = 0; i < con["materials"].Count; i++)
            {
                string key = con["materials"].GetKeyByIndex(i);
                int val = con["materials"][i].ToInt();
                if (key == "Nuts")
                {
                    GameManager.instance.SetBonusGold(-val);
                }
                else
                {
                    // Leaves the item entry in place even when its quantity reaches 0.
                    ConfigManager.InventoryPlayerConfig["inventory"]["misc"][key]["quantity"] = ConfigManager.InventoryPlayerConfig["inventory"]["misc"][key]["quantity"].ToInt() - val;
                }
            }
        }
#region DefensiveTower
        else // Defensive
        {
            int count = 0;
            JsonData _data = ConfigManager.InventoryPlayerConfig["construction"][conType][conId];
            count = _data["Count"].ToInt();
            JsonData con = ConfigManager.GetConDefensiveConfig(conId);
            int limit = con["stats"]["Limit"].ToInt();
            // A Defensive building cannot be built more times than its stats.Limit.
            if (count >= limit)
            {
                FormPopUp.show((string) ConfigManager.DescConfig["construction"]["buildLimit"], null, "cancel", null);
                return false;
            }

            // Check Matterials
            for (int i = 0; i < con["materials"].Count; i++)
            {
                string key = con["materials"].GetKeyByIndex(i);
                int val = con["materials"][i].ToInt();
                if (key == "Nuts")
                {
                    if (ConfigManager.InventoryPlayerConfig["gold"].ToInt() < val)
                    {
                        FormPopUp.show((string) ConfigManager.DescConfig["construction"]["insufficientNuts"], null, "cancel", null);
                        return false;
                    }
                }
                else
                {
                    if (!ConfigManager.InventoryPlayerConfig["inventory"]["misc"].ContainsKey(key) ||
                        ConfigManager.InventoryPlayerConfig["inventory"]["misc"][key]["quantity"].ToInt() < val)
                    {
                        FormPopUp.show((string) ConfigManager.DescConfig["construction"]["insufficientMaterials"], null, "cancel", null);
                        return false;
                    }
                }
            }
            // Dec matterials
            for (int i = 0; i < con["materials"].Count; i++)
            {
                string key = con["materials"].GetKeyByIndex(i);
                int val = con["materials"][i].ToInt();
                if (key == "Nuts")
                {
                    GameManager.instance.SetBonusGold(-val);
                }
                else
                {
                    ConfigManager.InventoryPlayerConfig["inventory"]["misc"][key]["quantity"] = ConfigManager.InventoryPlayerConfig["inventory"]["misc"][key]["quantity"].ToInt() - val;
                }
            }
        }
        #endregion
        
        // Progress must be saved as 0 before CurrentBuildingId is set, because the setter loads
        // CurrentBuildingProgress from the save.
        ConfigManager.InventoryPlayerConfig["construction"]["CurrentBuildingProgress"] = 0; // Start build
        // Update reads this back with DateTime.Parse to measure elapsed real time.
        ConfigManager.InventoryPlayerConfig["construction"]["StartBuildTime"] = DateTime.Now.ToString(); // Init time
        CurrentBuildingId = conId;
        // Saved so ContinueBuilding can resume the build in a later session.
        ConfigManager.InventoryPlayerConfig["construction"]["CurrentBuildingId"] = CurrentBuildingId; // Current build
        ConfigManager.savePlayerInventory();

        if (ConstructionVisual.instance != null)
        {
            ConstructionVisual.instance.Refresh();
        }

        return true;
    }

    public static string CurrentConType; // "Production" or "Defensive"

    /// <summary>
    /// Applies the workshop speed bonus. A Workshop level below 0 means it is not built, so the
    /// base time is returned unchanged.
    /// </summary>
    public static float BaseTimeToTotalTime(float baseTime)
    {
        if (ConfigManager.InventoryPlayerConfig["construction"]["Production"]["Workshop"]["Level"].ToFloat() < 0) {
            return baseTime;
        }
        // Each workshop unit removes BuilderSpeedBonusPercent percent of the base time. Example:
        // base 10, bonus 5, 3 units gives 10 - 10 * 0.15 = 8.5. The result never goes below
        // zero.
        return Mathf.Max(0f, baseTime - baseTime * (ConfigManager.ConstructionConfig["Settings"]["General"]["BuilderSpeedBonusPercent"].ToFloat() * ConfigManager.InventoryPlayerConfig["construction"]["Production"]["Workshop"]["Toys"].ToFloat() / 100f));
    }

    void Awake() {
        // Static state survives scene reloads, so it is reset before this copy becomes instance.
        CleanUp();
        instance = this;
    }

    /// <summary>
    /// Relies on CurrentBuildingId and CurrentConType still being set, so it must run before
    /// CleanUp in Update.
    /// </summary>
    void _onConstructionFinish(){
        Build(CurrentBuildingId, CurrentConType);
        if (onDefenseChanges != null)
        {
            onDefenseChanges();
        }
    }

    #region Configs
    /// <summary>
    /// These accessors read the construction config on every call; nothing is cached.
    /// </summary>
    public JsonData Settings_General{
        get{
            return ConfigManager.ConstructionConfig["Settings"]["General"];
        }
    }

    public JsonData Settings_RaidPoint{
        get{
            return ConfigManager.ConstructionConfig["Settings"]["RaidPoint"];
        }
    }

    public JsonData Settings_RaidResult{
        get{
            return ConfigManager.ConstructionConfig["Settings"]["RaidResult"];
        }
    }
    #endregion

    void Start() {
        // UpdateChessPieces runs one second later and does nothing if Init has not yet assigned
        // ConstructionData.
        GameManager.instance.StartDelay(1f, UpdateChessPieces);
    }

    /// <summary>
    /// Makes the one-time part of Init run only once.
    /// </summary>
    bool inited = false;

    /// <summary>
    /// Pool of displayed pieces per type name. Its lists are created in Init, and chess methods
    /// index it without checking.
    /// </summary>
    Dictionary<string, List<GameObject>> listChess = new Dictionary<string, List<GameObject>>();
    /// <summary>
    /// Home position for each piece type name. UpdateChessPieces requires Queen, Knight, Rook and
    /// Bishop entries, and UpdatePiecesPosition only moves types that have an entry.
    /// </summary>
    public Dictionary<string, Vector3> listBuildingPos = new Dictionary<string, Vector3>();

    /// <summary>
    /// Created on demand by SpawnToy when no container is assigned.
    /// </summary>
    public GameObject ToyContainer;

    /// <summary>
    /// The first call creates the chess pools, binds save data, resumes any build, subscribes the
    /// raid-point handlers and fires onNightPassed for other listeners. Every call, including the
    /// first, reloads the raid pool and runs onNightPassed, which can roll a raid.
    /// </summary>
    public void Init() {
        if (!inited) {
            for (int i = 0; i < pieceNames.Length; i++) {
                listChess[pieceNames[i]] = new List<GameObject>();
            }
            ConstructionData = ConfigManager.InventoryPlayerConfig["construction"];
            ContinueBuilding(); // Contine unfinished building
            EventManager.instance.onEnemySpawns += onEnemySpawns;
            EventManager.instance.onEnemyDies += onEnemyDies;
            EventManager.instance.onWallRiftSealed += onWallRiftSealed;
            EventManager.instance.onLightTurnedOn += onLightTurnedOn;
            EventManager.instance.onBreakableItemBroken += onBreakableItemBroken;
            EventManager.instance.onRatHoleActivated += onRatHoleActivated;
            EventManager.instance.onDoorOpened += onDoorOpened;
            EventManager.instance.onPlayerDies += onPlayerDies;

            // Invoked only when some listener is attached, because calling a null delegate would
            // throw.
            if (EventManager.instance.onNightPassed != null)
            {
                EventManager.instance.onNightPassed();
                Debug.Log("NIGHT PASSED <<<<<");
            }
            

            inited = true;
        }
        _TotalRaidPoint = ConstructionData["RaidPool"].ToFloat();
        onNightPassed();
    }

    /// <summary>
    /// Member names must match pieceNames and the "Enemies/Chess" prefab names.
    /// </summary>
    public enum ToyType
    {
        Pawn,
        Knight,
        Rook,
        Bishop,
        Queen,
        King
    }

    public void SpawnToy(ToyType toyType, string conName = null)
    {
        if (ToyContainer == null)
        {
            ToyContainer = new GameObject();
        }
        // The new piece is not added to listChess, so the chess display does not manage it.
        GameObject toy = ToyContainer.InstantiatePrefab(Resources.Load("Enemies/Chess" + toyType.ToString()) as GameObject);
    }

#region RAID
    /// <summary>
    /// Part of the raid's value loss that items could not cover. GetListLostItems sets it and Raid
    /// adds it to the nuts taken.
    /// </summary>
    public float extraLostGold;

    #region RaidHelper
    /// <summary>
    /// Runs only when the save holds maxDistance, and removes that key, so each value is used once.
    /// For each scavenger (NutStorage toy), and likewise each hunter (JunkStorage), it rolls a loss
    /// with chance maxDistance × LostChance percent and writes surviving counts straight into the
    /// save. Survivors bring back maxDistance × an integer Random.Range between toys × the config
    /// minimum and toys × maximum, exclusive of the top. Example: maxDistance 3, chance 5 gives 15
    /// percent per toy.
    /// </summary>
    JsonData GetBringBackData() {
        if (ConfigManager.InventoryPlayerConfig.ContainsKey("maxDistance"))
        {
            int maxDistance = ConfigManager.InventoryPlayerConfig["maxDistance"].ToInt();
            JsonData returnData = new JsonData();

            JsonData nutSubData = new JsonData();
            JsonData nutConfig = ConfigManager.InventoryPlayerConfig["construction"]["Production"]["NutStorage"];
            int nutToysCount = nutConfig["Toys"].ToInt();
            int lostNutToysCount = 0;
            if (nutToysCount > 0)
            {
                for (int i = 0; i < nutToysCount; i++)
                {
                    float rand = UnityEngine.Random.value;
                    if (rand < maxDistance * Settings_General["ScavengerLostChance"].ToFloat() / 100f) {
                        lostNutToysCount ++;
                    }
                }
                if (lostNutToysCount > 0)
                {
                    nutConfig["Toys"] = nutToysCount - lostNutToysCount;
                    nutSubData["LostToy"] = lostNutToysCount;
                }
                // Example: 4 surviving scavengers with ScavengerNutsPerNight [2, 5] roll 8 to 19,
                // times maxDistance. With no survivors the range is (0, 0), which returns 0, so no
                // coinCount is written.
                int _bringGold = maxDistance * UnityEngine.Random.Range(nutConfig["Toys"].ToInt() * Settings_General["ScavengerNutsPerNight"][0].ToInt(), nutConfig["Toys"].ToInt() * Settings_General["ScavengerNutsPerNight"][1].ToInt());
                if (_bringGold > 0)
                {
                    nutSubData["coinCount"] = _bringGold;
                }
                // A storage appears in the result only if it lost toys or brought something back.
                if (nutSubData.Count > 0)
                {
                    returnData["NutStorage"] = nutSubData;
                }
            }

            JsonData junkSubData = new JsonData();
            JsonData junkConfig = ConfigManager.InventoryPlayerConfig["construction"]["Production"]["JunkStorage"];
            int junkToysCount = junkConfig["Toys"].ToInt();
            int lostJunkToysCount = 0;
            if (junkToysCount > 0)
            {
                for (int i = 0; i < junkToysCount; i++)
                {
                    float rand = UnityEngine.Random.value;
                    if (rand < maxDistance * Settings_General["HunterLostChance"].ToFloat() / 100f) {
                        lostJunkToysCount ++;
                    }
                }
                if (lostJunkToysCount > 0)
                {
                    junkConfig["Toys"] = junkToysCount - lostJunkToysCount;
                    junkSubData["LostToy"] = lostJunkToysCount;
                }
                int _bringGold = maxDistance * UnityEngine.Random.Range(junkConfig["Toys"].ToInt() * Settings_General["HunterMatValuePerNight"][0].ToInt(), junkConfig["Toys"].ToInt() * Settings_General["HunterMatValuePerNight"][1].ToInt());
                if (_bringGold > 0)
                {
                    junkSubData["coinCount"] = _bringGold;
                }
                if (junkSubData.Count > 0)
                {
                    returnData["JunkStorage"] = junkSubData;
                }
            }
            ConfigManager.InventoryPlayerConfig.Remove("maxDistance");
            return returnData;
        }
        else
        {
            return null;
        }
    }
    
    /// <summary>
    /// Resolves one night. Night 1 never raids; otherwise it rolls whether a raid happens, then
    /// whether the raiders win, and saves the outcome.
    /// </summary>
    public void CheckRaid()
    {
        //night 1 no raid
        if (ConfigManager.InventoryPlayerConfig["night"].ToInt() == 1)
        {
            // Night 1 only clears NightPassedPoint and enables quests, and it returns without
            // saving.
            ConfigManager.InventoryPlayerConfig["construction"]["NightPassedPoint"] = 0;
            GameManager.instance.EnableQuestManager();
            return;
        }
        
        BringBackData = GetBringBackData();

        if (FormRaidResult.instance == null)
        {
            // Makes sure the result form exists, since both outcomes below call
            // FormRaidResult.instance.
            FormRaidResult _raidResult = GUIManager.instance.popupContainer.InstantiatePrefab(Resources.Load("GUI/FormRaidResult") as GameObject).GetComponent<FormRaidResult>();
        }

        // Update Night
        if (ConstructionData.ContainsKey("night"))
        {
            // Counts nights since the last raid in the construction section, separate from the
            // save's top-level night. The counter is reset to 0 after any raid.
            ConstructionData["night"] = (int)ConstructionData["night"] + 1;
        }
        else
        {
            ConstructionData["night"] = 1;
        }

		// Calculate the Raid Point
        float raidPoint = 0f;
        // Uses the stored RaidPool, not TotalRaidPoint, so in-memory points not yet saved are not
        // counted.
        raidPoint = ConstructionData["RaidPool"].ToFloat(); // Get stock
        // Each scavenger and hunter sent out adds ScavengerHunterSent points.
        raidPoint += ConstructionData["Production"]["NutStorage"]["Toys"].ToFloat() * Settings_RaidPoint["ScavengerHunterSent"].ToFloat()
            + ConstructionData["Production"]["JunkStorage"]["Toys"].ToFloat() * Settings_RaidPoint["ScavengerHunterSent"].ToFloat();
        raidPoint += ConfigManager.InventoryPlayerConfig["construction"]["NightPassedPoint"].ToFloat();
        // Chance in percent, capped at PointMax. Example: pool 40, 3 toys × 5 = 15,
        // NightPassedPoint 10 gives 65 points; weight 0.5 gives 32.5, and cap 30 leaves 30
        // percent.
        float raidChance = raidPoint * Settings_RaidPoint["PointWeight"].ToFloat(); // Percent
        int pointMax = (int)Settings_RaidPoint["PointMax"];
        if (raidChance > pointMax) {
            raidChance = pointMax;
        }

        // Check the Raid
        bool isRaid = raidPoint > 0 && UnityEngine.Random.value < raidChance / 100f;
        Debug.Log("Raid point " + raidPoint + " Night " + ConstructionData["night"]);
        Debug.Log("Defense - " + GetTotalDefense());
        int StartRaidNight = (int)Settings_General["StartRaidNight"];
        int currentNight = ConfigManager.GetCurrentNight();
        // Raids are possible only once the construction section has an "enabled" key or the
        // current night is at least StartRaidNight.
        bool firstRound = ConstructionData.ContainsKey("enabled") || currentNight >= StartRaidNight;
        if (!firstRound)
        {
            isRaid = false;
        }
        if (isRaid){
            float def = GetTotalDefense();
            Debug.Log(raidPoint/(int)ConstructionData["night"] + " - " + def);
            bool wonGame = false;
            float _winPercent = 0.1f;
            // Compares points per night since the last raid with total defense. Example: 65 points
            // over 5 nights is 13; against defense 10 the raiders win with chance 0.8, otherwise
            // 0.1. The divisor is at least 1 because the counter was just incremented.
            if (raidPoint/(int)ConstructionData["night"] > def){
                _winPercent = 0.8f;
            } else {
                _winPercent = 0.1f;
            }
            if (UnityEngine.Random.value < _winPercent)
            {
                wonGame = true;
            }
            // wonGame true means the raiders won: Raid applies losses and shows Lose. Otherwise
            // the raid was repelled and shows Win.
            if (wonGame){
                Raid(raidPoint, def);
            } else {
                FormRaidResult.instance.Show(FormRaidResult.ResultStatus.Win, raidPoint, def);
                Debug.Log("RAID DEFENDED");
                if (EventManager.instance.onRaidDefended != null)
                {
                    EventManager.instance.onRaidDefended();
                }
                
                GameManager.instance.StartDelay(2f, () => {
                    QuestManager.instance.UpdateSideQuests("SurviveRaid", "survive", 1);
                    if (ConfigManager.achievementsData["currentAchievements"].ContainsKey("SuccessfullyDefend10Times"))
                    {
                        AchievementManager.instance.UpdateAchievement("SuccessfullyDefend10Times", 1, 0);
                    }
                });
            }
            // After a raid of either outcome the pool and the nights counter start over.
            ConstructionData["RaidPool"] = 0;
            ConstructionData["night"] = 0;
        } else {
            // On a quiet night the pool keeps the whole raidPoint, including the toy and
            // night-passed additions, so it grows night after night.
            ConstructionData["RaidPool"] = raidPoint;
            FormRaidResult.instance.Show(FormRaidResult.ResultStatus.Quiet, raidPoint, 0);
        }
        // Keeps the in-memory score in step with the pool before saving.
        _TotalRaidPoint = ConstructionData["RaidPool"].ToFloat();
        ConfigManager.InventoryPlayerConfig["construction"]["NightPassedPoint"] = 0;

        ConfigManager.savePlayerInventory();
    }

    /// <summary>
    /// Settings_RaidResult is keyed by numeric thresholds; the tier used is the first whose next
    /// key is above raidPoint − defPoint, or the last when the difference exceeds its key. Example
    /// keys 0, 20, 50: a difference of 10 uses tier 0, 30 uses 20, and 70 uses 50. A difference
    /// exactly equal to the last key matches no tier, so nothing is lost.
    /// </summary>
    public void Raid(float raidPoint, float defPoint) {

        // Build Raid Result Dialog
        for (int i = 0; i < Settings_RaidResult.Count; i++)
        {
            if ((i < Settings_RaidResult.Count - 1 && (raidPoint - defPoint) < float.Parse(Settings_RaidResult.GetKeyByIndex(i+1))) ||
                (i >= Settings_RaidResult.Count - 1 && (raidPoint - defPoint) > float.Parse(Settings_RaidResult.GetKeyByIndex(i)))){
                // Float Random.Range includes both ends, so the storage loss percent can be either
                // configured bound.
                float storageLost = UnityEngine.Random.Range(Settings_RaidResult[i]["StorageLost"][0].ToFloat(), Settings_RaidResult[i]["StorageLost"][1].ToFloat());
                float toyLost = UnityEngine.Mathf.Floor(UnityEngine.Random.Range(Settings_RaidResult[i]["ToyLost"][0].ToFloat(), Settings_RaidResult[i]["ToyLost"][1].ToFloat()));
                float toyLostChance = Settings_RaidResult[i]["ToyLostChance"].ToFloat();
                float NpcLostChance = Settings_RaidResult[i]["NPCLostChance"].ToFloat();

                Dictionary<string, int> _lostItems = GetListLostItems(storageLost);
                int count = 0;
                foreach (var item in _lostItems)
                {
                    ConfigManager.removeFromInventory((JsonData)ConfigManager.InventoryPlayerConfig["inventory"], item.Key, "misc", item.Value);
                    count++;
                }

                // Nuts lost are storageLost percent of gold plus the value items could not cover,
                // rounded down and capped at current gold. Example: 200 gold, 10 percent, extra
                // 15.5 gives 35.
                float _lostGold = UnityEngine.Mathf.Floor(ConfigManager.InventoryPlayerConfig["gold"].ToFloat() * (storageLost / 100) + extraLostGold);

                if (_lostGold > ConfigManager.InventoryPlayerConfig["gold"].ToInt())
                {
                    _lostGold = ConfigManager.InventoryPlayerConfig["gold"].ToInt();
                }

                GameManager.instance.SetBonusGold(-(int)_lostGold);
                Debug.Log("RAID: GoldLost: " + _lostGold);
                if (_lostGold > 0)
                {
                    // GetListLostItems never returns "Nuts" or "Toys", so adding these keys cannot
                    // collide.
                    _lostItems.Add("Nuts", (int)_lostGold);
                }
                if (UnityEngine.Random.value < toyLostChance / 100)
                {
                    // Free toys lost are rolled with ToyLostChance and capped at the current
                    // FreeToys.
                    if (toyLost > ConfigManager.InventoryPlayerConfig["construction"]["FreeToys"].ToInt())
                    {
                        toyLost = ConfigManager.InventoryPlayerConfig["construction"]["FreeToys"].ToInt();
                    }
                    // Remove lost free toys
                    ConfigManager.InventoryPlayerConfig["construction"].AddOrSetFloat("FreeToys", -toyLost);
                }
                else
                {
                    toyLost = 0;
                }
                if (toyLost > 0)
                {
                    _lostItems.Add("Toys", (int)toyLost);
                }

                string lostNpcId = null;
                // Each remaining free toy lowers the NPC loss chance by one percentage point.
                // Example: NPCLostChance 30 with 10 free toys gives 20 percent. No new NPC is lost
                // while one is still missing.
                if (UnityEngine.Random.value < (NpcLostChance - ConfigManager.InventoryPlayerConfig["construction"]["FreeToys"].ToFloat()) / 100f && string.IsNullOrEmpty(ConfigManager.InventoryPlayerConfig["construction"]["LostNPC"].ToString()))
                {
                    string _currentNpcId = (string)ConfigManager.instance.backpackData["npc"];
                    List<int> slotList = new List<int>();
                    for (int npcSlot = 0; npcSlot < ConfigManager.instance.npcData.Count; npcSlot++)
                    {
                        string npcId = (string)ConfigManager.instance.npcData[npcSlot];
                        // The NPC in the backpack and "Pike" are never picked.
                        if (npcId != _currentNpcId && npcId != "Pike")
                        {
                            slotList.Add(npcSlot);
                        }
                    }

                    if (slotList.Count > 0)
                    {
                        int _random = slotList[UnityEngine.Random.Range(0, slotList.Count)];
                        lostNpcId = ConfigManager.instance.npcData[_random].ToString();
                        // Writing LostNPC is what makes initQuest start the rescue quest on a
                        // following frame.
                        ConfigManager.InventoryPlayerConfig["construction"]["LostNPC"] = lostNpcId; // UI lost
                    }
                }

                if (FormRaidResult.instance == null)
                {
                    FormRaidResult _raidResult = GUIManager.instance.popupContainer.InstantiatePrefab(Resources.Load("GUI/FormRaidResult") as GameObject).GetComponent<FormRaidResult>();
                }

                string popKey = "FirstRaided";
                // The first-raid guide talk plays once; its key is recorded in guidedObjects so it
                // does not repeat.
                if (!ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString(popKey))
                {
                    if (ConfigManager.DescConfig["guideObjects"].ContainsKey(popKey))
                    {
                        if (popKey != "testGuide")
                        {
                            ConfigManager.InventoryPlayerConfig["guidedObjects"].Add(popKey);
                        }
                        CutSceneScreen.instance.PlayTalking(ConfigManager.DescConfig["guideObjects"][popKey]["talks"], () =>
                        {
                        });
                    }
                }
                FormRaidResult.instance.Show(FormRaidResult.ResultStatus.Lose, raidPoint, defPoint, _lostItems, (int)_lostGold, (int)toyLost, lostNpcId);
                if (ConfigManager.achievementsData["currentAchievements"].ContainsKey("GotRaidedForThe1stTime"))
                {
                    AchievementManager.instance.UpdateAchievement("GotRaidedForThe1stTime", 1, 0);
                }
                // Only the first matching tier applies.
                break;
            }
        }
    }

    #region Lost Toys
    /// <summary>
    /// Rolls losses separately for scavengers (NutStorage) and hunters (JunkStorage), each with its
    /// LostChance percent. The loss count is drawn from the config range, with +1 making the
    /// integer maximum inclusive, and capped at the toys present. The popup text starts with ", ".
    /// Example: 2 scavengers and 1 hunter lost gives ", 2 Scavengers, 1 Hunter". The popup is shown
    /// even when nothing was lost and the text is empty.
    /// </summary>
    public void CheckScavengerHunterLost()
    {
        // Scavenger & Hunter
        int scavengerLost = 0;
        JsonData _scav = ConfigManager.InventoryPlayerConfig["construction"]["Production"]["NutStorage"];
        if (_scav["Toys"].ToInt() > 0 && UnityEngine.Random.value < Settings_General["ScavengerLostChance"].ToFloat() / 100f)
        {
            scavengerLost = UnityEngine.Random.Range(Settings_General["ScavengerLostCount"][0].ToInt(), Settings_General["ScavengerLostCount"][1].ToInt() + 1);
            if (scavengerLost > _scav["Toys"].ToInt())
            {
                scavengerLost = _scav["Toys"].ToInt();
            }
            _scav.AddOrSetFloat("Toys", -scavengerLost);
            Debug.Log("RAID: ScavengerLost: " + scavengerLost);
        }

        int hunterLost = 0;
        JsonData _hunt = ConfigManager.InventoryPlayerConfig["construction"]["Production"]["JunkStorage"];
        if (_hunt["Toys"].ToInt() > 0 && UnityEngine.Random.value < Settings_General["HunterLostChance"].ToFloat() / 100f)
        {
            hunterLost = UnityEngine.Random.Range(Settings_General["HunterLostCount"][0].ToInt(), Settings_General["HunterLostCount"][1].ToInt() + 1);
            if (hunterLost > _hunt["Toys"].ToInt())
            {
                hunterLost = _hunt["Toys"].ToInt();
            }
            _hunt.AddOrSetFloat("Toys", -hunterLost);
            Debug.Log("RAID: HunterLost: " + hunterLost);
        }
        string _result = string.Empty;
        if (scavengerLost > 0 || hunterLost > 0)
        {
            _result += (scavengerLost > 0 ? ", " + scavengerLost + " Scavenger" + (scavengerLost > 1 ? "s" : string.Empty) : string.Empty)
                 + (hunterLost > 0 ? ", " + hunterLost + " Hunter" + (hunterLost > 1 ? "s" : string.Empty) : string.Empty);
        }
        FormPopUp.show(_result, null, null, null);
    }

    // Total Storage
    public float GetTotalStorageValue()
    {
        float returnVal = 0f;
        JsonData backpackMisc = ConfigManager.InventoryPlayerConfig["inventory"]["misc"];
        foreach (string key in backpackMisc.Keys)
        {
            float price = ConfigManager.equipmentsConfig["misc"]["items"][key]["price"].ToFloat();
            int count = (int)backpackMisc[key]["quantity"];
            returnVal += price * count;
        }
        return returnVal;
    }

    // Total price of the lost items
    public float GetTotalStorageLostValue(float storageLostPercent)
    {
        return GetTotalStorageValue() * (storageLostPercent / 100f);
    }
    #endregion

    // Get list of special lost items
    public Dictionary<string, int> GetListLostItems(float storageLostPercent)
    {
        extraLostGold = 0f;
        float totalLost = GetTotalStorageLostValue(storageLostPercent); // Total price of the lost items
        List<string> itemKeys = new List<string>();
        for (int i = 0; i < ConfigManager.InventoryPlayerConfig["inventory"]["misc"].Count; i++)
        {
            itemKeys.Add(ConfigManager.InventoryPlayerConfig["inventory"]["misc"].GetKeyByIndex(i));
        }
        itemKeys.Shuffle();
        Dictionary<string, int> listLostItems = new Dictionary<string, int>();
        int maxKindLost = UnityEngine.Random.Range(3, 6);
        for (int i = 0; i < itemKeys.Count; i++)
        {
            string key = itemKeys[i];
            if (key.In("Toys", "Nuts"))
            {
                continue;
            }
            float price = ConfigManager.equipmentsConfig["misc"]["items"][key]["price"].ToFloat();
            JsonData backpackMisc = ConfigManager.InventoryPlayerConfig["inventory"]["misc"];
            int count = (int)backpackMisc[key]["quantity"];
            int maxLost = count;
            // Takes one unit at a time, subtracting its price, so at least one unit is taken even
            // if it costs more than the remaining budget. It stops when the budget drops below the
            // price or fewer than two thirds of the stock remain. Example: 6 in stock, price 10,
            // budget 100 takes 3, leaving 70.
            while (backpackMisc.ContainsKey(key) && count > 0)
            {
                totalLost -= price;
                if (!listLostItems.ContainsKey(key))
                {
                    listLostItems.Add(key, 1);
                }
                else
                {
                    listLostItems[key]++;
                }
                count--;
                if (totalLost < price || count < (maxLost * 2/3f))
                {
                    break;
                }
            }
            // Stops once the budget is used up or the kinds cap is reached.
            if (totalLost <= 0 || listLostItems.Count == maxKindLost)
            {
                break;
            }
        }
        if (totalLost > 0)
        {
            // Only a positive remainder becomes extra gold; overshoot from the last item is not
            // refunded.
            extraLostGold = totalLost;
        }
        return listLostItems;
    }
#endregion

#region CallBacks
    /// <summary>
    /// Writes TotalRaidPoint into the save's RaidPool as a double. With saveToFile false only the
    /// in-memory save data changes.
    /// </summary>
    public void SaveRaidPoint(bool saveToFile = true)
    {
        ConfigManager.InventoryPlayerConfig["construction"]["RaidPool"] = (double)TotalRaidPoint;
        if (saveToFile)
        {
            ConfigManager.savePlayerInventory();
        }
    }

    /// <summary>
    /// Runs WakeUpEvent, adds the night's raid points and calls CheckRaid. In the level editor it
    /// only re-enables the character and skips the raid.
    /// </summary>
    public void onNightPassed() {
        WakeUpEvent();
        if (GameManager.instance.levelEditor)
        {
            Character.instance.gameObject.SetActive(true);
            return;
        }

        // The NightPassed bonus goes to TotalRaidPoint only while NightPassedPoint is below
        // NightPassedLimit.
        if (ConfigManager.InventoryPlayerConfig["construction"]["NightPassedPoint"].ToFloat() < Settings_RaidPoint["NightPassedLimit"].ToFloat())
        {
            TotalRaidPoint += Settings_RaidPoint["NightPassed"].ToFloat();
        }
        ConfigManager.InventoryPlayerConfig["construction"].AddOrSetFloat("NightPassedPoint", Settings_RaidPoint["NightPassed"].ToFloat());
        CheckRaid();
    }

    void onHourPassed() {
        // Each handler below changes TotalRaidPoint by its config value and then saves the pool.
        TotalRaidPoint += Settings_RaidPoint["HourPassed"].ToFloat();
        SaveRaidPoint();
    }

    void onPlayerDies() {
        TotalRaidPoint += Settings_RaidPoint["PlayerDied"].ToFloat();
        SaveRaidPoint();
    }

    void onDoorOpened(RoomPortal roomPortal) {
        TotalRaidPoint += Settings_RaidPoint["DoorOpened"].ToFloat();
        SaveRaidPoint();
    }

    void onRatHoleActivated(RatHole ratHole) {
        TotalRaidPoint += Settings_RaidPoint["RatHoleActivated"].ToFloat();
        SaveRaidPoint();
    }

    void onBreakableItemBroken(BrokenItem brokenItem) {
        TotalRaidPoint += Settings_RaidPoint["BreakableBroke"].ToFloat();
        SaveRaidPoint();
    }

    void onLightTurnedOn(LightObject lightObject) {
        // Turning a light on adds LightTurnedOn points; a status of off subtracts the same amount.
        TotalRaidPoint += lightObject.status ? Settings_RaidPoint["LightTurnedOn"].ToFloat() : -Settings_RaidPoint["LightTurnedOn"].ToFloat();
        SaveRaidPoint();
    }

    void onWallRiftSealed(WallRift wallRift) {
        TotalRaidPoint += Settings_RaidPoint["WallRiftSealed"].ToFloat();
        SaveRaidPoint();
    }

    void onEnemyDies(LifeUnit lifeUnit) {
        // Takes back the EnemySpawn points added when the enemy spawned. Haunted objects and
        // bosses add extra points on top.
        TotalRaidPoint -= Settings_RaidPoint["EnemySpawn"].ToFloat();
        if (lifeUnit.GetComponent<HauntedObject>() != null) {
            TotalRaidPoint += Settings_RaidPoint["DarkCabinetDestroyed"].ToFloat();
        }
        // Bosses are recognized by their GameObject name being listed in BossNames.
        if (lifeUnit.gameObject.name.In(BossNames)) {
            TotalRaidPoint += Settings_RaidPoint["BossSlained"].ToFloat();
        }
        SaveRaidPoint();
    }

    public string[] BossNames = { "TheFortress", "TheHero", "TheTower", "TheAlbum", "TheTree", "TheDarkness", "TheMother2" };

    void onEnemySpawns(string enemyName) {
        TotalRaidPoint += Settings_RaidPoint["EnemySpawn"].ToFloat();
        SaveRaidPoint(false); // Save when received raid
    }
#endregion

    public void WakeUpEvent() {
        float _tempScav = ConfigManager.InventoryPlayerConfig["construction"]["Production"]["NutStorage"]["Toys"].ToFloat();
        // Rolls a nut amount between the ScavengerNutsPerNight bounds times the NutStorage toy
        // count, and a material value between the HunterMatValuePerNight bounds times the
        // JunkStorage toy count. Float Random.Range includes both ends.
        float _bringNut = UnityEngine.Random.Range(ConfigManager.ConstructionConfig["Settings"]["General"]["ScavengerNutsPerNight"][0].ToFloat() * _tempScav,
            ConfigManager.ConstructionConfig["Settings"]["General"]["ScavengerNutsPerNight"][1].ToFloat() * _tempScav);

        float _tempHunt = ConfigManager.InventoryPlayerConfig["construction"]["Production"]["JunkStorage"]["Toys"].ToFloat();
        float _bringMat = UnityEngine.Random.Range(ConfigManager.ConstructionConfig["Settings"]["General"]["HunterMatValuePerNight"][0].ToFloat() * _tempHunt,
            ConfigManager.ConstructionConfig["Settings"]["General"]["HunterMatValuePerNight"][1].ToFloat() * _tempHunt);
    }
#endregion

    /// <summary>
    /// Applies a finished build: Production raises Level by one (the first build takes -1 to 0),
    /// and Defensive raises Count by one. Materials were already spent in StartBuilding.
    /// </summary>
    public void Build(string conId, string conType) {
        Debug.Log(">>>> Build " + conId);
        if (conType == "Production")
        {
            int lv = -1;
            JsonData _data = ConfigManager.InventoryPlayerConfig["construction"][conType][conId];
            lv = _data["Level"].ToInt();
            _data["Level"] = lv + 1;

            // Saving...
            ConfigManager.savePlayerInventory();
        }
        else // Defensive
        {
            int count = 0;
            JsonData _data = ConfigManager.InventoryPlayerConfig["construction"][conType][conId];
            count = _data["Count"].ToInt();
            _data["Count"] = count + 1;

            // Saving...
            ConfigManager.savePlayerInventory();
        }
        QuestManager.instance.UpdateActionBuild(conId);
    }

    /// <summary>
    /// While a build is active, progress comes from real time since StartBuildTime. Once it reaches
    /// 1, the build is applied, listeners are notified, static state is reset and the saved build
    /// is cleared. The rescue quest and piece steering run every frame either way.
    /// </summary>
    void Update() {
        if (!string.IsNullOrEmpty(CurrentBuildingId)) // Is building something
        {
            if (CurrentBuildingProgress >= 1) { // Finished
                // Build must run before CleanUp, which clears the id and type it uses.
                _onConstructionFinish();
                if (onConstructionFinish != null)
                {
                    onConstructionFinish();
                }

                CleanUp();
                ConfigManager.InventoryPlayerConfig["construction"]["CurrentBuildingId"] = string.Empty; // Clear current build
                ConfigManager.InventoryPlayerConfig["construction"]["StartBuildTime"] = string.Empty; // Clear current build
                ConfigManager.savePlayerInventory();
                if (ConstructionVisual.instance != null)
                {
                    ConstructionVisual.instance.Refresh();
                }
            } else {
                if (ConfigManager.InventoryPlayerConfig["construction"].ContainsKey("StartBuildTime") && !string.IsNullOrEmpty(ConfigManager.InventoryPlayerConfig["construction"]["StartBuildTime"].ToString()))
                {
                    DateTime _startTime = DateTime.Parse(ConfigManager.InventoryPlayerConfig["construction"]["StartBuildTime"].ToString());
                    float _range = (float)((DateTime.Now - _startTime).TotalSeconds); // seconds
                    // Real seconds for the whole build. Example: TotalBuildingTime 8.5 with
                    // RealTimeToIngame 2 gives 4.25 hours, or 15300 seconds; 7650 seconds elapsed
                    // is progress 0.5.
                    float _total = TotalBuildingTime / ConfigManager.ConstructionConfig["Settings"]["General"]["RealTimeToIngame"].ToFloat() * 60 * 60; // seconds
                    CurrentBuildingProgress = _range / _total;
                    ConfigManager.InventoryPlayerConfig["construction"]["CurrentBuildingProgress"] = (double)CurrentBuildingProgress; // Update build process
                }
                else
                {
                    // With no recorded start time the build counts as done and finishes on the
                    // next frame.
                    CurrentBuildingProgress = 1;
                    ConfigManager.InventoryPlayerConfig["construction"]["CurrentBuildingProgress"] = (double)CurrentBuildingProgress; // Update build process
                }
            }
        }

        CheckQuestRescureNPC();
        UpdatePiecesPosition();
    }

    /// <summary>
    /// Resets only the static in-memory build state, writing the backing id field directly; the
    /// save is left for callers such as Update to clear.
    /// </summary>
    void CleanUp() {
        CurrentBuildingTime = -1;
        _CurrentBuildingId = string.Empty;
        CurrentConType = null;
        CurrentBuildingProgress = 0;
        BaseBuildingTime = 0;
        TotalBuildingTime = 0;
        ConData = null;
        ConConfig = null;
    }

	// Total number of buildings belong to level / production / defense
    public int GetTotalByType(string type) {
        int returnVal = 0;
        JsonData sectionData = ConfigManager.InventoryPlayerConfig["construction"][type];
        for (int i = 0; i < sectionData.Count; i++)
        {
            string key = sectionData.GetKeyByIndex(i);
            returnVal += sectionData[key]["Count"].ToInt();
        }
        return returnVal;
    }
}
