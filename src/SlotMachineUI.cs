/*
 * Runs a three-reel slot machine screen that pauses game time while open, charges a bet from the
 * backpack gold, decides the outcome from three random rolls, and then pays out coins, materials,
 * blueprint cards or enemy spawns. OnKeyPressed takes the bet and rolls randomNumber. Update
 * starts the three SlotsColumn reels 0.2 s apart, and while the last reel holds full speed
 * StopByChance turns the rolls into resultNames and rewardKey and hands the reels their stop
 * targets. When every reel reports stopped, GetReward reads rewardKey, spawns reward tiles and
 * drops, and UpdateRewardPosition lays the tiles out and counts achievements. readyToStart gates
 * both quitting and the next spin.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using LitJson;

public class SlotMachineUI : GUIObject
{
	/// <summary>
	/// Set to the running screen in Start.
	/// </summary>
	public static SlotMachineUI instance;

	public SlotMachine machineInstance;
	public SlotTable slotsTable;
	public Transform slotsColumnTrans;
	public UILabel lblCoinAmount;
	public Transform slotsRewards;
    public GameObject startSpinBtn;
    public GameObject rewardItemPref;

	/// <summary>
	/// Horizontal spacing between reward tiles, used by UpdateRewardPosition to lay out the row.
	/// </summary>
	float REWARD_W = 100;

	/// <summary>
	/// Cost of one bet unit; the amount charged and shown is MIN_BET × crBetMultiple, e.g. 50, 100
	/// or 150 for multiples 1 to 3.
	/// </summary>
	int MIN_BET = 50;
	/// <summary>
	/// Bet multiple, kept between 1 and 3 by the Minus and Plus keys; every payout in GetReward is
	/// scaled by it.
	/// </summary>
	int crBetMultiple;

	SlotsColumn[] slotsColumns = new SlotsColumn[3];

	/// <summary>
	/// True from a paid spin start until all reels stop or ShowResult runs; while true,
	/// OnKeyPressed ignores every key.
	/// </summary>
	public bool spinning;
	/// <summary>
	/// Three rolls in 0–99 drawn once per spin: the first chooses the symbol, the second and third
	/// decide whether reels two and three match it.
	/// </summary>
	int[] randomNumber = new int[3];
	/// <summary>
	/// Symbol each reel should stop on, filled in by StopByChance and read by ShowResult.
	/// </summary>
	string[] resultNames = new string[3];
	/// <summary>
	/// Must hold the same names as SlotsColumn's own list, because a reel only stops when its
	/// current icon matches the target name chosen from here.
	/// </summary>
	string[] itemIcons = {"ace", "blueprint", "bolt", "chip", "gem", "head", "magnet", "ring", "skull"};

	/// <summary>
	/// Result code made of the symbol name once per matching reel, padded with "any", e.g.
	/// "gemgemany"; GetReward switches on it and null means no result yet.
	/// </summary>
	string rewardKey {
		get{return _rewardKey;}

		set{ _rewardKey = value;}
	}
	string _rewardKey;

    /// <summary>
    /// Material pools drawn from by the multi-drop cases in GetReward; the trailing comment names
    /// the symbol whose triple uses each pool.
    /// </summary>
    string[] jewelriesName = { "Silverware", "SilverCup", "SilverPlate", "SilverNecklace", "SilverBracelet", "SilverRing", "GoldBar", "GoldenNecklace", "GoldenBracelet", "GoldenRing", "Pearl", "Ruby", "Emerald", "Sapphire", "Diamond" };//gem
    string[] scrapsName = { "IronNail", "Needle", "ButtonCell", "Screw", "SteelBolt", "Chain", "IronWire", "CoilSpring", "IronPlate", "SteelPlate", "RazorBlade", "PaperKnifeBlade", "NailClippers", "Chip", "Lighter", "Transistor", "ToyMotor", "MetalGear", "PaperClip", "BronzeCoin" };//chip
    string[] mJunksName = { "LeatherPiece", "ClothPiece", "CardboardPiece", "WoodBlock", "PlasticBlock", "Thread", "ClothesButton", "Grindstone", "DuctTape", "Cable", "Wick", "Glue", "Pencil", "PenTip", "RubberBand", "PlayingCard", "ChessPiece", "PlasticGear", "Led", "Pin" };//bolt
    string[] lJunksName = { "LeatherPiece", "ClothPiece", "CardboardPiece", "WoodBlock", "PlasticBlock", "Thread", "ClothesButton", "Grindstone", "DuctTape", "Cable", "Wick", "Glue", "Pencil", "PenTip", "RubberBand", "PlayingCard", "ChessPiece", "PlasticGear", "Led", "Pin" };//ace

	/// <summary>
	/// False from a spin start until the payout is done; for a blueprint triple it stays false
	/// until the delayed card creation in GetReward finishes.
	/// </summary>
	bool readyToStart = true;

	void Start()
	{
        // Takes GUI focus so key input is routed to OnKeyPressed; OnDestroy releases it.
        GUIManager.instance.selectedGUIObject = this;

        instance = this;

        // Pausing game time is why the reels, the start delay and the delayed callbacks all run on
        // real time instead of scaled time.
        Time.timeScale = 0;

		CameraController.instance.PlayDimEffect(false);

		lblCoinAmount.text = MIN_BET + "";
		crBetMultiple = 1;

		GameManager.instance.uIIngame.goldGroup.GetComponent<UIPanel>().depth = 1; // for moving icons on this.

		// Spaces the reel columns 70 units apart centred on the middle one: -70, 0 and 70 for
		// three children.
		for(int i=0; i<slotsColumnTrans.childCount; i++)
		{
			slotsColumnTrans.GetChild(i).localPosition = Vector3.right * (i-1) * 70;
			slotsColumns[i] = slotsColumnTrans.GetChild(i).GetComponent<SlotsColumn>();
		}

		// Makes the bet label pulse: the Minus and Plus keys play its scale tween in reverse, and
		// when that finishes this handler plays it forward again.
		EventDelegate.Add(lblCoinAmount.GetComponent<TweenScale>().onFinished,
			delegate {
				if(lblCoinAmount.GetComponent<TweenScale>().direction == AnimationOrTween.Direction.Reverse)
				{
					lblCoinAmount.GetComponent<TweenScale>().PlayForward();
				}
		});

		startSpinBtn.GetComponent<CustomButton>().actionName = ConfigManager.GetGUIString("spin");

		transform.FindChild("BottomRightAnchor").GetComponentInChildren<CustomButton>().actionName = ConfigManager.GetGUIString("CLOSE");
		transform.FindChild("LeftAnchor").GetComponentInChildren<CustomButton>().actionName = ConfigManager.GetGUIString("rewards");
	}

	float startDelay;
	int startedCount;

	/// <summary>
	/// Undoes Start: fades any blueprint cards still shown, restores time scale and camera dim,
	/// releases GUI focus and sends the gold group back behind.
	/// </summary>
	void OnDestroy()
	{
        for(int i=0; i<bpRewards.Length; i++)
        {
            if(bpRewards[i] != null){
                bpRewards[i].fadeOut();
            }
        }
        Time.timeScale = 1;
		CameraController.instance.PlayDimEffect(true);
        GUIManager.instance.selectedGUIObject = null;

		GameManager.instance.uIIngame.goldGroup.GetComponent<UIPanel>().depth = -100;
	}

    /// <summary>
    /// Creates one reward tile under slotsRewards showing the quantity, icon and display name from
    /// the item config; "Coin" is looked up as the "Nuts" item. If the config has no entry, the
    /// tile is still shown, only without its text and icon being set.
    /// </summary>
    GameObject InitRewardObject(string rewardName, int quantity)
    {
		if(rewardName == "Coin")
		{
			rewardName = "Nuts";
		}
        GameObject rewardObj = (GameObject)Instantiate(rewardItemPref);
        rewardObj.transform.parent = slotsRewards.transform;
        rewardObj.transform.localScale = Vector3.one;
        JsonData itemConfig = ConfigManager.GetItemConfigById(rewardName);
        if (itemConfig != null)
        {
            rewardObj.GetComponent<ListItem>().label.text = quantity.ToString();
            rewardObj.GetComponent<ListItem>().icon.spriteName = rewardName;
			rewardObj.GetComponent<ListItem>().topLabel.text = ConfigManager.GetDisplayItemName(rewardName);
        }
        rewardObj.SetActive(true);

        return rewardObj;
    }

    /// <summary>
    /// Creates one tile per key of an item-id to count map, such as the tallies GetReward builds
    /// for material drops.
    /// </summary>
    void InitRewardsByData(JsonData rewardData)
    {
		for(int i=0; i<rewardData.Count; i++)
        {
			string itemId = rewardData.GetKeyByIndex(i);
			int itemQtt = rewardData[itemId].ToInt();
			InitRewardObject(itemId, itemQtt);
        }
    }

	/// <summary>
	/// Runs after every payout. No tiles means no win, which resets the three-wins-in-a-round
	/// achievement, except after a blueprint triple, whose rewards are cards rather than tiles;
	/// skull results create no tiles and so count as no win.
	/// </summary>
	void UpdateRewardPosition()
	{
        if(slotsRewards.childCount == 0)
        {

			if(rewardKey != "blueprintblueprintblueprint"){
				if(ConfigManager.achievementsData["currentAchievements"].ContainsKey("WinAtTheSlotMachine3TimesInARound"))
				{
					AchievementManager.instance.ResetAchievement("WinAtTheSlotMachine3TimesInARound");
				}
			}
            return;
        }
		// A win advances both win-count achievements by one, each only if it is among the current
		// achievements.
		if(ConfigManager.achievementsData["currentAchievements"].ContainsKey("WinAtTheSlotMachine3TimesInARound"))
		{
			AchievementManager.instance.UpdateAchievement("WinAtTheSlotMachine3TimesInARound", 1, 0);
		}
		if(ConfigManager.achievementsData["currentAchievements"].ContainsKey("WinAtTheSlotMachine10Times"))
		{
			AchievementManager.instance.UpdateAchievement("WinAtTheSlotMachine10Times", 1, 0);
		}

        // Centres the row on zero: with three tiles the first sits at -(3-1)×100/2 = -100, the
        // others at 0 and 100.
        Vector3 rewardStarPos = Vector3.zero + Vector3.left * (slotsRewards.childCount - 1) * REWARD_W / 2;
        for (int i = 0; i < slotsRewards.childCount; i++)
        {
            slotsRewards.GetChild(i).localPosition = rewardStarPos + Vector3.right * i * REWARD_W;
        }
	}

    /// <summary>
    /// Destroy takes effect at the end of the frame, so childCount stays the same while the loop
    /// runs.
    /// </summary>
    void ClearRewards()
    {
        for (int i = 0; i < slotsRewards.childCount; i++)
        {
            Destroy(slotsRewards.GetChild(i).gameObject);
        }
    }

	/// <summary>
	/// Prepares a new spin: startedCount 0 lets Update start the reels again, and an empty
	/// resultName lets each column's StopAt accept a new target. The previous win fades out, tiles
	/// through their TweenAlpha and blueprint cards through fadeOut, before rewardKey is cleared.
	/// </summary>
	void ClearSlotsMachine()
	{
		startedCount = 0;

		foreach(SlotsColumn slotsColumn in slotsColumns)
		{
			slotsColumn.resultName = string.Empty;
		}

		if(rewardKey != null)
		{
			if(!rewardKey.Contains("blueprintblueprintblueprint"))
			{
				for(int i=0; i<slotsRewards.childCount; i++)
				{
					TweenAlpha tA = slotsRewards.GetChild(i).GetComponent<TweenAlpha>();
					tA.PlayForward();
				}
			}else
            {
                for(int i=0; i<bpRewards.Length; i++)
                {
                    if(bpRewards[i] != null){
                        bpRewards[i].fadeOut();
                    }
                }
            }
		}

		rewardKey = null;
	}

	/// <summary>
	/// Drives a spin in two stages: first the staggered reel starts, then result selection while
	/// the last reel spins and payout once all have stopped.
	/// </summary>
	void Update()
    {
		if(spinning)
		{
	        // Starts one reel each time startDelay runs out, 0.2 s apart; the field keeps its
	        // leftover 0.2 after the third start, so on later spins the first reel also waits 0.2
	        // s.
	        if(startedCount < 3)
	        {
	            startDelay -= RealTime.deltaTime;

	            if(startDelay < 0)
	            {
	                slotsColumns[startedCount].StartSpin();
	                startDelay = 0.2f;
	                startedCount ++;
	            }
	            return;
			}else if(slotsColumns[0].stopped && slotsColumns[1].stopped && slotsColumns[2].stopped)
			{
				spinning = false;

                GetReward();
                if(!rewardKey.Contains("blueprintblueprintblueprint"))
                {
    				readyToStart = true;
    				startSpinBtn.GetComponent<UIWidget>().alpha = 1;
                }
			}
			
		}

        if(spinning)
        {
            // The outcome is decided while the last reel spins at exactly maxSpeed, which it keeps
            // until it receives a target. This branch runs on every such frame, but each column's
            // StopAt keeps only its first target, so the picks that count are the first ones each
            // reel accepts.
            if(slotsColumns[2].currentSpeed == 500)
            {
                // randomNumber[0] picks the symbol by bands: 0–4 head, 5–14 gem, 15–24 blueprint,
                // 25–34 ring, 35–44 chip, 45–54 magnet, 55–74 bolt, 75–94 ace, 95–99 skull.
                if(randomNumber[0] < 5)
                {
                    StopByChance("head", 5, 50, 10);
                }
                else if(randomNumber[0] < 15)
                {
                    StopByChance("gem", 10, 60, 10);
                }
                else if(randomNumber[0] < 25)
                {
                    // Collects one droppable item id per equipment type; a blueprint triple hands
                    // out crBetMultiple of these, so when fewer exist the roll falls back to head
                    // with chance1 0, which always yields "headanyany".
                    itemTypes.Clear();
                    string firstWpType = ConfigManager.equipmentsConfig.GetKeyByIndex(UnityEngine.Random.Range(0, ConfigManager.equipmentsConfig.Count));
                    for(int i=0; i<ConfigManager.equipmentsConfig.Count; i++)
                    {
                        string itemType = ConfigManager.equipmentsConfig.GetKeyByIndex(i);
                        string newItemForType = GameManager.instance.GetDropableItemId(itemType);
                        if(newItemForType != null){
                           itemTypes.Add(newItemForType);
                        }
                    }

                    int mulBet = crBetMultiple;

                    Debug.Log(itemTypes.Count + " - " + mulBet);
                    if(itemTypes.Count < mulBet)
                    {
                        StopByChance("head", 100, 0, 0);
                        Debug.Log("FULL BLUEPRINT");
                    }
                    else{
                        StopByChance("blueprint", 10, 60, 10);
                    }
                }
                else if(randomNumber[0] < 35)
                {
                    StopByChance("ring", 10, 70, 10);
                }
                else if(randomNumber[0] < 45)
                {
                    StopByChance("chip", 10, 70, 10);
                }
                else if(randomNumber[0] < 55)
                {
                    StopByChance("magnet", 10, 70, 10);
                }
                else if(randomNumber[0] < 75)
                {
                    StopByChance("bolt", 20, 70, 10);
                }
                else if(randomNumber[0] < 95)
                {
                    StopByChance("ace", 20, 80, 10);
                }
                else if(randomNumber[0] < 100)
                {
                    StopByChance("skull", 5, 80, 10);
                }
            }
        }


	}

	/// <summary>
	/// Redraws until the pick differs from excludeIcon, so the array must hold some other value;
	/// with the nine distinct itemIcons each draw repeats with chance 1/9.
	/// </summary>
	int GetRandomIconWithoutOne(string[] stringArray, string excludeIcon)
	{
		int iconIndex = UnityEngine.Random.Range(0, stringArray.Length);

		while(stringArray[iconIndex] == excludeIcon)
		{
			iconIndex = UnityEngine.Random.Range(0, stringArray.Length);
		}

		return iconIndex;
	}

	/// <summary>
	/// Turns the pre-rolled numbers into reel targets. The second reel matches when randomNumber[1]
	/// &lt; chance1, the third only if the second matched and randomNumber[2] &lt; chance2; a reel
	/// that misses gets a random other symbol. Example: ring with rolls 30, 75, 5 gives ring plus
	/// two non-ring symbols and rewardKey "ringanyany", since 75 is not below 70.
	/// </summary>
	void StopByChance(string resultName, float chance0, float chance1, float chance2) // chance out of 100
	{
		// Destroys the previous spin's reward tiles, which ClearSlotsMachine only started fading.
		ClearRewards();

		resultNames[0] = resultName;
		if(randomNumber[1] < chance1)
		{
			resultNames[1] = resultName;
			if(randomNumber[2] < chance2)
			{
				resultNames[2] = resultName;
				
				rewardKey = resultName + resultName + resultName;
			}
			else 
			{
				resultNames[2] = itemIcons[GetRandomIconWithoutOne(itemIcons, resultName)];
				rewardKey = resultName + resultName + "any";
			}
		}
		else 
		{
			resultNames[1] = itemIcons[GetRandomIconWithoutOne(itemIcons, resultName)];
			resultNames[2] = itemIcons[GetRandomIconWithoutOne(itemIcons, resultName)];
			rewardKey = resultName + "anyany";
		}

		// A reel gets its target only once the one to its left has fully stopped (speed 0), so the
		// reels come to rest left to right.
		slotsColumns[0].StopAt(resultNames[0]);
		if(slotsColumns[0].currentSpeed == 0)
		{
			slotsColumns[1].StopAt(resultNames[1]);
			if(slotsColumns[1].currentSpeed == 0)
			{
				slotsColumns[2].StopAt(resultNames[2]);
			}
		}
	}

	/// <summary>
	/// If focus returns during a spin whose result is already decided, the reels snap to their
	/// targets and the result is paid at once; ShowResult clears spinning, so Update's own payout
	/// path is skipped.
	/// </summary>
	void OnApplicationFocus()
	{
		if(spinning && !string.IsNullOrEmpty(rewardKey))
		{
			ShowResult();
		}
	}

	void OnApplicationPause()
	{
	}

	void ShowResult()
	{
		spinning = false;

		for(int i=0; i<slotsColumns.Length; i++)
		{
			slotsColumns[i].ShowResult(resultNames[i]);
		}

		GetReward();

        if(!rewardKey.Contains("blueprintblueprintblueprint"))
        {
    		readyToStart = true;
    		startSpinBtn.GetComponent<UIWidget>().alpha = 1;
        }
	}

	/// <summary>
	/// Pays out for rewardKey, every amount scaled by crBetMultiple. Coin cases show one "Coin"
	/// tile and drop that many coins above the machine, e.g. "headheadany" at multiple 2 gives
	/// 1000. Material cases drop random picks from a pool one by one and tally them in rewardData,
	/// so each distinct material gets one tile with its count. Keys without a case, such as
	/// "aceaceany", pay nothing.
	/// </summary>
	void GetReward()
    {
        JsonData rewardData = new JsonData();
        int goldAmount = 0;
        switch (rewardKey)
        {
            case "headheadhead":
                goldAmount = 1000 * crBetMultiple;
                InitRewardObject("Coin", goldAmount);
				GameManager.instance.dropCoin(machineInstance.transform.position + Vector3.up * 1, goldAmount, 1f, true);
                break;
			case "headheadany":
                goldAmount = 500 * crBetMultiple;
                InitRewardObject("Coin", goldAmount);
				GameManager.instance.dropCoin(machineInstance.transform.position + Vector3.up * 1, goldAmount, 1f, true);
                break;
			case "headanyany":
                goldAmount = 100 * crBetMultiple;
                InitRewardObject("Coin", goldAmount);
				GameManager.instance.dropCoin(machineInstance.transform.position + Vector3.up * 1, goldAmount, 1f, true);
                break;
			case "gemgemgem":
                // Three drops per bet unit, dropped at this screen's position rather than the
                // machine's as in the other material cases.
                for (int i = 0; i < (crBetMultiple * 3); i++)
                {
                    int rd = UnityEngine.Random.Range(0, jewelriesName.Length);
                    GameManager.instance.DropMaterial(this.transform.position + Vector3.up * 1f, jewelriesName[rd]);
                    if (rewardData.ContainsKey(jewelriesName[rd]))
                    {
                        rewardData[jewelriesName[rd]] = rewardData[jewelriesName[rd]].ToInt() + 1;
                    }
                    else
                    {
                        rewardData[jewelriesName[rd]] = 1;
                    }
                }
                InitRewardsByData(rewardData);
                break;
			case "gemgemany":
				goldAmount = 60 * crBetMultiple;
                InitRewardObject("Coin", goldAmount);
				GameManager.instance.dropCoin(machineInstance.transform.position + Vector3.up * 1, goldAmount, 1f, true);
                break;
			case "gemanyany":
                goldAmount = 30 * crBetMultiple;
                InitRewardObject("Coin", goldAmount);
				GameManager.instance.dropCoin(machineInstance.transform.position + Vector3.up * 1, goldAmount, 1f, true);
                break;
			case "blueprintblueprintblueprint":
                // Creates one item card per bet unit from itemTypes, 4 s apart in real time; index
                // copies i so each callback keeps its own value. With multiple 3, cards appear at
                // 0, 4 and 8 s and the spin button returns at (3-1)×4+2 = 10 s.
                int mulBet = crBetMultiple;
                itemTypes.Shuffle();
                for(int i=0; i<mulBet; i++)
                {
                    int index = i;
                    GameManager.instance.StartDelayRealtime(index * 4, ()=>{
                        bpRewards[index] = GameManager.instance.CreateItemCard(itemTypes[index], Character.instance.transform);
                    });
                }
                GameManager.instance.StartDelayRealtime((mulBet-1) * 4 + 2, ()=>{
                    readyToStart = true;
                    startSpinBtn.GetComponent<UIWidget>().alpha = 1;
                });
                break;
            case "blueprintblueprintany":
                print(rewardKey);
				goldAmount = 50 * crBetMultiple;
                InitRewardObject("Coin", goldAmount);
				GameManager.instance.dropCoin(machineInstance.transform.position + Vector3.up * 1, goldAmount, 1f, true);
                break;
			case "blueprintanyany":
                print(rewardKey);
				goldAmount = 25 * crBetMultiple;
                InitRewardObject("Coin", goldAmount);
				GameManager.instance.dropCoin(machineInstance.transform.position + Vector3.up * 1, goldAmount, 1f, true);
                break;
			case "ringringring":
                for (int i=0; i< (crBetMultiple); i++)
                {
                    int rd = UnityEngine.Random.Range(0, jewelriesName.Length);
                    GameManager.instance.DropMaterial(machineInstance.transform.position + Vector3.up * 1f, jewelriesName[rd]);
                    if (rewardData.ContainsKey(jewelriesName[rd]))
                    {
                        rewardData[jewelriesName[rd]] = rewardData[jewelriesName[rd]].ToInt() + 1;
                    }
                    else
                    {
                        rewardData[jewelriesName[rd]] = 1;
                    }
                }
                InitRewardsByData(rewardData);
                break;
			case "ringringany":
                goldAmount = 40 * crBetMultiple;
                InitRewardObject("Coin", goldAmount);
				GameManager.instance.dropCoin(machineInstance.transform.position + Vector3.up * 1, goldAmount, 1f, true);
                break;
			case "ringanyany":
                goldAmount = 20 * crBetMultiple;
                InitRewardObject("Coin", goldAmount);
				GameManager.instance.dropCoin(machineInstance.transform.position + Vector3.up * 1, goldAmount, 1f, true);
                break;
			case "chipchipchip":
                // Five drops per bet unit, e.g. 10 random scraps at multiple 2, tallied by name
                // for the tiles.
                for (int i=0; i< (5 * crBetMultiple); i++)
                {
                    int rd = UnityEngine.Random.Range(0, scrapsName.Length);
                    GameManager.instance.DropMaterial(machineInstance.transform.position + Vector3.up * 1f, scrapsName[rd]);
                    if (rewardData.ContainsKey(scrapsName[rd]))
                    {
                        rewardData[scrapsName[rd]] = rewardData[scrapsName[rd]].ToInt() + 1;
                    }
                    else
                    {
                        rewardData[scrapsName[rd]] = 1;
                    }
                }
                InitRewardsByData(rewardData);
                break;
			case "chipchipany":
                goldAmount = 30 * crBetMultiple;
                InitRewardObject("Coin", goldAmount);
				GameManager.instance.dropCoin(machineInstance.transform.position + Vector3.up * 1, goldAmount, 1f, true);
                break;
			case "chipanyany":
                goldAmount = 15 * crBetMultiple;
                InitRewardObject("Coin", goldAmount);
				GameManager.instance.dropCoin(machineInstance.transform.position + Vector3.up * 1, goldAmount, 1f, true);
                break;
			case "magnetmagnetmagnet":
                for (int i=0; i< (3 * crBetMultiple); i++)
                {
                    int rd = UnityEngine.Random.Range(0, scrapsName.Length);
                    GameManager.instance.DropMaterial(machineInstance.transform.position + Vector3.up * 1f, scrapsName[rd]);
                    if (rewardData.ContainsKey(scrapsName[rd]))
                    {
                        rewardData[scrapsName[rd]] = rewardData[scrapsName[rd]].ToInt() + 1;
                    }
                    else
                    {
                        rewardData[scrapsName[rd]] = 1;
                    }
                }
                InitRewardsByData(rewardData);
                break;
			case "magnetmagnetany":
                goldAmount = 10 * crBetMultiple;
                InitRewardObject("Coin", goldAmount);
				GameManager.instance.dropCoin(machineInstance.transform.position + Vector3.up * 1, goldAmount, 1f, true);
                break;
			case "magnetanyany":
                goldAmount = 10 * crBetMultiple;
                InitRewardObject("Coin", goldAmount);
				GameManager.instance.dropCoin(machineInstance.transform.position + Vector3.up * 1, goldAmount, 1f, true);
                break;
			case "boltboltbolt":
                for (int i=0; i< (3 * crBetMultiple); i++)
                {
                    int rd = UnityEngine.Random.Range(0, mJunksName.Length);
                    GameManager.instance.DropMaterial(machineInstance.transform.position + Vector3.up * 1f, mJunksName[rd]);
                    if (rewardData.ContainsKey(mJunksName[rd]))
                    {
                        rewardData[mJunksName[rd]] = rewardData[mJunksName[rd]].ToInt() + 1;
                    }
                    else
                    {
                        rewardData[mJunksName[rd]] = 1;
                    }
                }
                InitRewardsByData(rewardData);
                break;
			case "boltboltany":
                goldAmount = 5 * crBetMultiple;
                InitRewardObject("Coin", goldAmount);
				GameManager.instance.dropCoin(machineInstance.transform.position + Vector3.up * 1, goldAmount, 1f, true);
                break;
			case "boltanyany":
                goldAmount = 5 * crBetMultiple;
                InitRewardObject("Coin", goldAmount);
				GameManager.instance.dropCoin(machineInstance.transform.position + Vector3.up * 1, goldAmount, 1f, true);
                break;
			case "aceaceace":
                for (int i=0; i< (3 * crBetMultiple); i++)
                {
                    int rd = UnityEngine.Random.Range(0, lJunksName.Length);
                    GameManager.instance.DropMaterial(machineInstance.transform.position + Vector3.up * 1f, lJunksName[rd]);
                    if (rewardData.ContainsKey(mJunksName[rd]))
                    {
                        rewardData[lJunksName[rd]] = rewardData[lJunksName[rd]].ToInt() + 1;
                    }
                    else
                    {
                        rewardData[lJunksName[rd]] = 1;
                    }
                }
                InitRewardsByData(rewardData);
                break;
			case "skullskullskull":
                // Skull results switch off every light in the room and spawn 3 enemies per bet
                // unit for a triple, or one per unit otherwise; nothing spawns when the room is
                // named "Base".
                foreach(LightObject lightObj in Room.instance.lightsGroup.GetComponentsInChildren<LightObject>())
                {
                    lightObj.SetStatus(false);
                }
                rewardData["count"] = 3 * crBetMultiple;
                if(Room.instance.roomData.name != "Base"){
                    Room.instance.SpawnEnemiesByData(rewardData);
                }
                break;
			case "skullskullany":
                    rewardData["count"] = crBetMultiple;
                if(Room.instance.roomData.name != "Base"){
                    Room.instance.SpawnEnemiesByData(rewardData);
                }
                break;
			case "skullanyany":
                    rewardData["count"] = crBetMultiple;
                if(Room.instance.roomData.name != "Base"){
                    Room.instance.SpawnEnemiesByData(rewardData);
                }
                break;
            default:
                break;
        }

        UpdateRewardPosition();
	}

    ScrollDrop[] bpRewards = new ScrollDrop[3];
    List<string> itemTypes = new List<string>();

	/// <summary>
	/// Handles keys only while no spin runs and always reports the key as handled. Quit and Start
	/// both require readyToStart. Start charges MIN_BET × crBetMultiple through
	/// SetUseGoldInBackpack and plays a fail sound if that returns false; on success it clears the
	/// last result, rolls three numbers in 0–99 and sets spinning so Update starts the reels.
	/// </summary>
	public override bool OnKeyPressed()
	{
		if(!spinning)
		{
			if(KeyManager.GetButtonDown("Technique") || Input.GetKeyDown(KeyCode.Escape)) // Quit
			{
				if(readyToStart){
					Destroy(gameObject);
					return true;
				}
			}
			if(KeyManager.GetButtonDown("Jump") || KeyManager.GetButtonDown("Pause")) // Start
			{
                if(readyToStart){
    				if(GameManager.instance.SetUseGoldInBackpack(-MIN_BET * crBetMultiple)){
    					ClearSlotsMachine();
    					
    					Debug.Log("Start Spin!!");
    
    					for(int i=0; i<randomNumber.Length; i++)
    					{
    						randomNumber[i] = UnityEngine.Random.Range(0, 100);
    					}
    
    					spinning = true;
                        readyToStart = false;
                        startSpinBtn.GetComponent<UIWidget>().alpha = 0.3f;
                        if(ConfigManager.achievementsData["currentAchievements"].ContainsKey("BetAtASlotMachineForThe1stTime"))
                        {
                            AchievementManager.instance.UpdateAchievement("BetAtASlotMachineForThe1stTime", 1, 0);
                        }
    				}
    				else
    				{
    					SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/GUI_SFX/UI_fail", false, true, 1, false);
    				}
                }
			}
			// Minus and Plus keep the multiple within 1–3 and rescale the bet label and each
			// paytable line's default quantity, wrapped in colour markup, e.g. a line of 500 reads
			// 1500 at multiple 3.
			if(KeyManager.GetButtonDown("Inventory") && crBetMultiple > 1) // Minus
			{
				SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/GUI_SFX/UI_move", false, true, 1, false);
				crBetMultiple --;
				lblCoinAmount.GetComponent<TweenScale>().PlayReverse();

				lblCoinAmount.text = (crBetMultiple * MIN_BET) + "";

				foreach(SlotsTableLine line in slotsTable.linesGroup.GetComponentsInChildren<SlotsTableLine>())
				{
					line.lblQuantity.GetComponent<TweenScale>().PlayReverse();
					line.lblQuantity.text = "[05EDFF]" + (line.defaultQuantity * crBetMultiple).ToString() + "[-]";
				}
			}
			if(KeyManager.GetButtonDown("Map") && crBetMultiple < 3) // Plus
			{
				SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/GUI_SFX/UI_move", false, true, 1, false);
				crBetMultiple ++;
				lblCoinAmount.GetComponent<TweenScale>().PlayReverse();

				lblCoinAmount.text = (crBetMultiple * MIN_BET) + "";
				
				foreach(SlotsTableLine line in slotsTable.linesGroup.GetComponentsInChildren<SlotsTableLine>())
				{
					line.lblQuantity.GetComponent<TweenScale>().PlayReverse();
					line.lblQuantity.text = "[05EDFF]" + (line.defaultQuantity * crBetMultiple).ToString() + "[-]";
				}
			}
		
        }
		
        return true;
	}
}
