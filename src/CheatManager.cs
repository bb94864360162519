using UnityEngine;
using LitJson;


/// <summary>
/// Debug hotkeys. The static flags are read elsewhere, and instance is set in Start.
/// </summary>
public class CheatManager : MonoBehaviour
{
    public static CheatManager instance;
    public static bool debugMusic = true;
    public static bool testingMap = false;
    public static bool stopForTest = false;
    public static bool testingBosses = false;
    public static bool checkingBlocks = false;
    public static int testingBossIndex = 0;
    
    public GameObject instructionGroup;
    private string[] bosses = new string[] { "TheFortress", "TheAlbum", "TheDarkness", "TheTree", "TheHero", "TheTower" };
    private GameManager gameManager;
    private GameObject allBossDoor;
    public GameObject textPref;

    public GameObject achievementsBoardPref;
    private UILabel achievementLabel1;
    private UILabel achievementLabel2;

    void Start()
    {
        instance = this;
        instructionGroup.SetActive(false);
        gameManager = GameManager.instance;
    }
    void Update()
    {
        //等待房间生成完成
        if (!RoomGen.generateComplete)
            return;

        //指令
        if (Input.GetKeyDown(KeyCode.F1))
        {
            instructionGroup.gameObject.SetActive(!instructionGroup.activeSelf);
        }

        //调整时间流速
        if (Input.GetKeyDown(KeyCode.F2))
        {
            // Cycles 1 → 0.2 → 3 → 1. The exact compare works because 0.2f is the same literal
            // assigned above. Going back to 1 also resets the ChallengerChest chance count to 1.
            if (Time.timeScale == 1)
                Time.timeScale = 0.2f;
            else if(Time.timeScale == 0.2f)
                Time.timeScale = 3f;
            else
            {
                GameManager.instance.actDefaultChanceCount["ChallengerChest"] = 1;
                GameManager.instance.ResetActChanceCount("ChallengerChest");
                Time.timeScale = 1f;
            }
        }

        //改几个重要数值
        if (Input.GetKeyDown(KeyCode.F3))
        {
            gameManager.SetKeyCount(gameManager.keyCount + 100,true);
            Character.instance.lifeUnit.SetHealthMax(1000000);
            Character.instance.lifeUnit.SetHealth(Character.instance.lifeUnit.healthMax);
            Character.instance.lifeUnit.SetManaMax(1000);
            Character.instance.lifeUnit.SetMana(Character.instance.lifeUnit.healthMax);
            Character.instance.JumpCountMax = 20;
            Character.instance.DashCountMax = 3;
            Character.instance.characterEquiment.totalEquipmentStats["grapple"] = 1;
            ConfigManager.instance.backpackData["gold"] = 10000;
        }
        
        //重置玩家数据
        if (Input.GetKeyDown(KeyCode.F4))
        {
            Debug.Log("USING CHEAT INVENTORY");
            // Cheat data is saved right away so it survives a reload.
            ConfigManager.loadCheatData();
            ConfigManager.savePlayerInventory();
        }

        //调试地图
        if (Input.GetKeyDown(KeyCode.F5))
        {
            MiniMap.debugMap = !MiniMap.debugMap;
        }

        //杀怪
        if (Input.GetKeyDown(KeyCode.F6))
        {
            // Only enemies under the current room are killed.
            EnemyInstance[] ei = Room.instance.GetComponentsInChildren<EnemyInstance>();
            foreach (EnemyInstance e in ei)
                e.SetDie();
        }

        //跳过当前房间
        if (Input.GetKeyDown(KeyCode.Keypad8))
        {
            // Keypad 8 takes a door on the top edge (posY + height). Keypad 6 uses the right edge
            // (posX + width), 4 the left (posX - 1) and 2 the bottom (posY - 1). A door links from
            // and to, so the target is whichever end is not the current room.
            for (int i = 0; i < Room.instance.roomData.doors.Count; i++)
            {
                if (Room.instance.roomData.doors[i].posY == Room.instance.roomData.posY + Room.instance.roomData.height)
                {
                    RoomData targetRoom;
                    if (Room.instance.roomData.doors[i].from == Room.instance.roomData)
                        targetRoom = Room.instance.roomData.doors[i].to;
                    else
                        targetRoom = Room.instance.roomData.doors[i].from;

                    Map.instance.SetStartRoom(targetRoom);
                    Character.instance.SetStartPosition(new Vector3(1, 0, 0));
                    Map.instance.LoadNextRoom();
                }
            }
        } 
        if (Input.GetKeyDown(KeyCode.Keypad6))
        {
            for (int i = 0; i < Room.instance.roomData.doors.Count; i++)
            {
                if (Room.instance.roomData.doors[i].posX == Room.instance.roomData.posX + Room.instance.roomData.width)
                {
                    RoomData targetRoom;
                    if (Room.instance.roomData.doors[i].from == Room.instance.roomData)
                        targetRoom = Room.instance.roomData.doors[i].to;
                    else
                        targetRoom = Room.instance.roomData.doors[i].from;

                    Map.instance.SetStartRoom(targetRoom);
                    Character.instance.SetStartPosition(new Vector3(1, 0, 0));
                    Map.instance.LoadNextRoom();
                }
            }
        }
        if (Input.GetKeyDown(KeyCode.Keypad4))
        {
            for (int i = 0; i < Room.instance.roomData.doors.Count; i++)
            {
                if (Room.instance.roomData.doors[i].posX == Room.instance.roomData.posX - 1)
                {
                    RoomData targetRoom;
                    if (Room.instance.roomData.doors[i].from == Room.instance.roomData)
                        targetRoom = Room.instance.roomData.doors[i].to;
                    else
                        targetRoom = Room.instance.roomData.doors[i].from;

                    Map.instance.SetStartRoom(targetRoom);
                    Character.instance.SetStartPosition(new Vector3(1, 0, 0));
                    Map.instance.LoadNextRoom();
                }
            }
        }
        if (Input.GetKeyDown(KeyCode.Keypad2))
        {
            for (int i = 0; i < Room.instance.roomData.doors.Count; i++)
            {
                if (Room.instance.roomData.doors[i].posY == Room.instance.roomData.posY - 1)
                {
                    RoomData targetRoom;
                    if (Room.instance.roomData.doors[i].from == Room.instance.roomData)
                        targetRoom = Room.instance.roomData.doors[i].to;
                    else
                        targetRoom = Room.instance.roomData.doors[i].from;

                    Map.instance.SetStartRoom(targetRoom);
                    Character.instance.SetStartPosition(new Vector3(1, 0, 0));
                    Map.instance.LoadNextRoom();
                }
            }
        }

        //测试credit
        if (Input.GetKeyDown(KeyCode.K))
        {
            GameManager.instance.ShowCredit(null);
        }

        //全蒐集
        if (Input.GetKeyDown(KeyCode.F7))
        {
            if (QuestManager.instance.mainQuestConfig != null)
            {
                // Runs once per open "Collection" action. Five items and five materials of the
                // target name are spawned 3 units above the player.
                QuestManager.instance.CheckCurrentOpenActions("Collection", actionData => {
                    string id = (string)actionData["target"]["name"];
                    Debug.Log(actionData["target"]["count"] +" "+ id);
                    int requeue = (int)actionData["target"]["count"];

                    for (int i = 0; i < 5; i++)
                    {
                        GameManager.instance.CreateItem(Character.instance.transform.position + Vector3.up * 3, id);
                        GameManager.instance.DropMaterial(Character.instance.transform.position + Vector3.up * 3, id);
                    }
                });
            }
        }

        //切换角色攻击力
        if (Input.GetKeyDown(KeyCode.F8))
        {
            // Toggles between two values. With damage 40, one press gives 3960 and the next gives
            // 40 again. Off-hand damage does the same around 500.
            Character.instance.characterStats.damage = 4000 - Character.instance.characterStats.damage;
            Character.instance.characterStats.offhandDamage = 500 - Character.instance.characterStats.offhandDamage;
        }

        //未完成的挑战进度Board
        if (Input.GetKeyDown(KeyCode.F9))
        {
            // Boards are created on first press, one at x -700 and one at x +380. Afterwards both
            // follow the visibility of the first label.
            if (achievementLabel1 == null || achievementLabel2 == null)
            {
                GameObject g;
                g = Instantiate(achievementsBoardPref) as GameObject;
                g.transform.parent = transform;
                g.transform.localScale = Vector3.one;
                g.transform.localPosition = Vector3.left * 700;
                achievementLabel1 = g.GetComponent<UILabel>();

                GameObject g1;
                g1 = Instantiate(achievementsBoardPref) as GameObject;
                g1.transform.parent = transform;
                g1.transform.localScale = Vector3.one;
                g1.transform.localPosition = Vector3.right * 380;
                achievementLabel2 = g1.GetComponent<UILabel>();
            }
            bool show = achievementLabel1.gameObject.activeSelf;
            achievementLabel1.gameObject.SetActive(!show);
            achievementLabel2.gameObject.SetActive(!show);
            UpdateAchivementsBoard();
        }

        //显示block
        if (Input.GetKeyDown(KeyCode.F10))
        {
            checkingBlocks = !checkingBlocks;
            for (int i = 0; i < Room.instance.flatformGroup.childCount; i++)
            {
                Transform f = Room.instance.flatformGroup.GetChild(i);
                Transform c = f.FindChild("Text");
                if (c == null)
                {
                    GameObject go = Instantiate(textPref) as GameObject;
                    go.name = "Text";
                    // The label shows the block's name without "(Clone)" and sits one unit above
                    // it.
                    go.GetComponent<TextMesh>().text = f.name.Replace("(Clone)", string.Empty);
                    go.transform.parent = GameManager.instance.bulletsGroup;
                    c = go.transform;
                    c.transform.position = f.position + Vector3.up;
                }
                c.gameObject.SetActive(checkingBlocks);

            }
        }

        //送shield和skill
        if (Input.GetKeyDown(KeyCode.F12))
        {
            // F12 also toggles stopForTest further down, so one press does both.
            ConfigManager.addToInventory(ConfigManager.InventoryPlayerConfig["inventory"], "Shield");
            ConfigManager.addToInventory(ConfigManager.InventoryPlayerConfig["inventory"], "Bolt");
            ConfigManager.addToInventory(ConfigManager.InventoryPlayerConfig["inventory"], "Blink");
        }

        //测试BossChall
        if (Input.GetKeyDown(KeyCode.F11))
        {
            testingBosses = !testingBosses;
            Debug.Log(testingBosses);
            FormPopUp.show(ConfigManager.DescConfig["system"]["EndNight"].ToString(), "YES", "NO", GUIManager.instance.onAnswerEndNight);
        }
        // Boss index comes from the first character typed this frame, '0' to '6'. It is only read
        // while boss testing is on. It is saved to PlayerPrefs so it persists.
        if (testingBosses && Input.inputString.Length > 0 && '0' <= Input.inputString[0] && Input.inputString[0] <= '6')
        {
            testingBossIndex = int.Parse(string.Empty + Input.inputString[0]);
            Debug.Log(ConstructionManager.instance.BossNames[testingBossIndex]);
            PlayerPrefs.SetInt("bossId", testingBossIndex);	//设置今晚要打的boss
            PlayerPrefs.Save();
            Debug.Log(testingBossIndex);
        }
        if (Input.GetKeyDown(KeyCode.F12))
        {
            stopForTest = !stopForTest;
            Debug.Log(stopForTest);
        }

        //显示boss房间图标并添加杂项物品
        if (Input.GetKeyDown(KeyCode.L))
        {
            MiniMap.instances[0].ShowBossRoomIcon();
            Debug.Log(QuestManager.instance.mainQuestData.ToJson());
            Debug.Log(QuestManager.instance.mainQuestConfig.ToJson());
            JsonData Items = ConfigManager.equipmentsConfig["misc"]["items"];
            for (int i = 0; i < Items.Count; i++)
            {
                string targetId = Items.GetKeyByIndex(i);
                // Adds 200 of every misc item except Nuts and Toys.
                if (targetId != "Nuts" && targetId != "Toys")
                    ConfigManager.addToInventory(ConfigManager.InventoryPlayerConfig["inventory"], Items.GetKeyByIndex(i), "misc", 200);
            }
        }
        //直接完成单线任务
        if (Input.GetKeyDown(KeyCode.KeypadMinus))
        {
            QuestManager.instance.CheatFinishQuest();
        }
        //为了开发重置所有成就
        if (Input.GetKeyDown(KeyCode.Home) && Input.GetKeyDown(KeyCode.End))
        {
            AchievementManager.instance.ResetAllAchievements();
        }

    }

    //标记所有boss为已狩猎
    void AddHuntedBosses()
    {
        // Marks every name in bosses as hunted in the main quest data.
        foreach (string name in bosses)
        {
            QuestManager.instance.mainQuestData["huntedBosses"][name] = 1;
        }
        ConfigManager.saveData(ConfigManager.InventoryPlayerConfig, "inventoryPlayer", 2);
    }

    //测试成就数据
    public void UpdateAchivementsBoard()
    {
        if (achievementLabel1 != null && achievementLabel2 != null)
        {
            string t1 = string.Empty;
            string t2 = string.Empty;
            // The first 36 achievements go to the left board and the rest to the right. A key
            // missing from currentAchievements is shown as completed. Colours use NGUI
            // [RRGGBB]…[-] tags.
            for (int i = 0; i < 36; i++)
            {
                string key = ConfigManager.achievementsConfig.GetKeyByIndex(i);
                if (ConfigManager.achievementsData["currentAchievements"].ContainsKey(key))
                {
                    if (ConfigManager.achievementsData["currentAchievements"][key]["status"].ToBool())
                    {
                        // Shown progress is configured quantity minus remaining quantity. For
                        // example, config 10 and remaining 3 shows "7/10".
                        int achievementIns = ConfigManager.achievementsConfig[key]["quantity"].ToInt() - ConfigManager.achievementsData["currentAchievements"][key]["quantity"].ToInt();
                        t1 += i + " - " + key + " : [00CD00]" + (achievementIns) + "[-]/" + ConfigManager.achievementsConfig[key]["quantity"].ToInt() + "\n";
                    }
                    else
                        t1 += i + " - " + key + " : [FF0000]Fail[-]\n";
                }
                else
                    t1 += i + " - " + key + " is [05EDFF]Completed[-]\n";
            }
            for (int i = 36; i < ConfigManager.achievementsConfig.Count; i++)
            {
                string key = ConfigManager.achievementsConfig.GetKeyByIndex(i);
                if (ConfigManager.achievementsData["currentAchievements"].ContainsKey(key))
                {
                    if (ConfigManager.achievementsData["currentAchievements"][key]["status"].ToBool())
                    {
                        int achievementIns = ConfigManager.achievementsConfig[key]["quantity"].ToInt() - ConfigManager.achievementsData["currentAchievements"][key]["quantity"].ToInt();
                        t2 += i + " - " + key + " : [00CD00]" + (achievementIns) + "[-]/" + ConfigManager.achievementsConfig[key]["quantity"].ToInt() + "\n";
                    }
                    else
                        t2 += i + " - " + key + " : [FF0000]Fail[-]\n";
                }
                else
                    t2 += i + " - " + key + " is [05EDFF]Completed[-]\n";
            }
            achievementLabel1.text = t1;
            achievementLabel2.text = t2;
        }
    }
}
