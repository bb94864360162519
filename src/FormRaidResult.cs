/*
 * Shows how a raid on the player ended, then on confirmation a second page of what the player
 * brings back, and finally commits that loot to the inventory. Show picks the texture, texts,
 * lost-item list and lost-NPC button for the result, locks character control and starts a chain of
 * tweens. In that chain the background fade leads to the title scale, then the typed description,
 * the item pop-ins and the NPC button, each started by the previous step's finish handler.
 * isPlayingAnim stays true until the chain ends. Each Jump or Pause press first skips a running
 * animation, then switches to the bring-back page if ShowBringBackData finds anything, and finally
 * hides the form, moves the backpack into the inventory and destroys the object.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class FormRaidResult : GUIObject
{
    public enum ResultStatus
    {
        Win,
        Lose,
        Quiet
    }
    public Texture textWin;
    public Texture textLose;
    public Texture textQuiet;
    public UITexture textBG;
    public UILabel title;
    public UILabel subTitle;
    public ListBase listItems;

    public ButtonBase btn;

    public GameObject raidGroup;
    public GameObject bringBackGroup;
    public GameObject nutStorageGroup;
    public GameObject junkStorageGroup;
    public ListBase listBringBackItems;
    public ButtonBase bringBackNPC;
    public ListBase listNutStorage;
    public ListBase listJunkStorage;
    public UILabel lblNutStorage;
    public UILabel lblJunkStorage;
    public UILabel lblEmptyBackpack;

    public static FormRaidResult instance;
    
    public TweenAlpha twnAlpha_BG;
    public TweenScale twnScale_Title;
    public TweenScale twnScale_NPC;
    public TweenAlpha twnAlpha_NPC;
    public TweenScale twnScale_NPCcaptured;
    public TweenAlpha twnAlpha_NPCcaptured;
    public AnimatedLabel aniLabel_Desc;
    public AnimatedLabel aniLabel_NPC;
    public List<TweenScale> twnScales_Items;

    public CustomButton btnNext;

    /// <summary>
    /// While true every key press is swallowed; it is set for the cross-fade to the bring-back page
    /// and cleared 1.25 real seconds after that page appears.
    /// </summary>
    private bool isDisableInput = false;

    /// <summary>
    /// True from PlayAnimShow until the last chain step finishes or a key press skips it;
    /// OnKeyPressed uses it to choose between skipping and advancing.
    /// </summary>
    public bool isPlayingAnim = false;
    /// <summary>
    /// Wires the fixed links of the animation chain once: the background fade finish reveals and
    /// scales the title, and the title finish reveals the subtitle and starts typing it.
    /// </summary>
    public override void firstTimeInit()
    {
        base.firstTimeInit();

        twnAlpha_BG.onFinished.Add(new EventDelegate(() =>
        {
            title.alpha = 1f;
            twnScale_Title.PlayForward();
        }));

        twnScale_Title.onFinished.Add(new EventDelegate(() =>
        {
            subTitle.alpha = 1f;
            aniLabel_Desc.PlayAnim();
        }));

        // Faster Anim
        aniLabel_Desc.textDelay = 0.01f;
        // After the description is typed, the chain goes on to the lost items if their list was
        // activated in Show, else to the NPC button if active, else it ends.
        aniLabel_Desc.OnComplete += () =>
        {
            if (listItems.gameObject.activeSelf)
            {
                PlayAnimItems();
            }
            else if (btn.gameObject.activeSelf)
            {
                PlayAnimNPC();
            }
            else
            {
                isPlayingAnim = false;
            }
        };

        // Faster Anim
        aniLabel_NPC.textDelay = 0.01f;
        // The NPC button's scale and fade both wait 0.3 s after PlayForward.
        twnScale_NPC.delay = 0.3f;
        twnAlpha_NPC.delay = 0.3f;

        btnNext.actionName = ConfigManager.GetGUIString("next");
    }

    /// <summary>
    /// Adds scale and alpha tweens to each list item, staggered 0.2 s apart. For example, item 2
    /// waits 0.4 s, shrinks from 3x to 1x over 0.2 s while fading in over 0.1 s, and starts flying
    /// at 0.6 s.
    /// </summary>
    private void PlayAnimItems()
    {
        listItems.widget.alpha = 1f;
        for (int i = 0; i < listItems.items.Count; i++)
        {
            float delay = i * 0.2f;
            TweenScale twSc = listItems.items[i].gameObject.AddComponent<TweenScale>();
            twSc.duration = 0.2f;
            twSc.from = Vector3.one * 3;
            twSc.to = Vector3.one;
            twSc.delay = delay;

            // Zeroed so the item stays invisible until its delayed fade starts.
            listItems.items[i].widget.alpha = 0;
            TweenAlpha twAl = listItems.items[i].gameObject.AddComponent<TweenAlpha>();
            twAl.duration = 0.1f;
            twAl.from = 0f;
            twAl.to = 1f;
            twAl.delay = delay;

            // Turn on this GO
            listItems.items[i].GetComponent<ListItemRaidResult>().StartFlying(delay + twSc.duration);

            // Only the last item's scale finish continues the chain, to the NPC button or to the
            // end.
            if (i == listItems.items.Count - 1)
            {
                twSc.onFinished.Add(new EventDelegate(() =>
                {
                    if (btn.gameObject.activeSelf)
                    {
                        PlayAnimNPC();
                    }
                    else
                    {
                        isPlayingAnim = false;
                    }
                }));
            }
        }
    }
    /// <summary>
    /// Fades and scales in the NPC button. Its scale finish reveals and types its label and scales
    /// the captured marker, whose finish fades the marker in. Completing the typed NPC label ends
    /// the chain.
    /// </summary>
    private void PlayAnimNPC()
    {
        btn.widget.alpha = 1f;
        twnScale_NPC.PlayForward();
        twnAlpha_NPC.PlayForward();

        twnScale_NPC.onFinished.Add(new EventDelegate(() =>
        {
            btn.label.alpha = 1f;
            aniLabel_NPC.PlayAnim();
            twnScale_NPCcaptured.PlayForward();
        }));

        twnScale_NPCcaptured.onFinished.Add(new EventDelegate(() =>
        {
            twnAlpha_NPCcaptured.PlayForward();
        }));

        aniLabel_NPC.OnComplete += () =>
        {
            isPlayingAnim = false;
        };
    }
    protected override void Awake()
    {
        base.Awake();
        // The static instance points at the latest awakened form.
        instance = this;
    }
    protected override void OnEnable()
    {
        base.OnEnable();
        // Paired with OnDisable, so the element count and main-menu block track whether this form
        // is active.
        GUIManager.instance.currentGUIelementCount += 1;
        GUIManager.instance.isMainMenuBlocked = true;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        GUIManager.instance.currentGUIelementCount -= 1;
        GUIManager.instance.isMainMenuBlocked = false;
    }

    /// <summary>
    /// Undoes what Show set: Esc-closing is unblocked and the controller lock count decremented.
    /// Time scale is reset to 1, the quest manager re-enabled and pending character input cleared.
    /// </summary>
    public void Hide()
    {
        GUIManager.instance.isEscCloseScreenBlocked = false;
        CharController.instance.DecreaseLockControllerCount();
        gameObject.SetActive(false);
        GameManager.instance.EnableQuestManager();
        Time.timeScale = 1f;
        CharController.instance.ClearInput();
    }

    /// <summary>
    /// For Lose, lostItems is enumerated and must not be null; the other results do not read it.
    /// </summary>
    public void Show(ResultStatus status, float raidPoint, float defPoint
        , Dictionary<string, int> lostItems = null, float goldLost = 0, float toyLost = 0, string lostNPCid = null)
    {
        GUIManager.instance.isEscCloseScreenBlocked = true;

        CharController.instance.IncreaseLockControllerCount();
        // Zero offsets stretch the widget exactly over the GUI root.
        widget.SetAnchor(GUIManager.root.gameObject , 0, 0, 0, 0);
        gameObject.SetActive(true);
        GUIManager.instance.selectOnNextFrameObject = this;

        // Both start hidden; only the Lose branch turns them on.
        btn.gameObject.SetActive(false);
        listItems.gameObject.SetActive(false);

        // Win and Lose count as being raided and may trigger the tutorial; Quiet clears this.
        bool isFirstTime = true;

        switch (status)
        {
            case ResultStatus.Win:
                // Main Text
                textBG.mainTexture = textWin;
                title.text = ConfigManager.DescConfig["raid"]["resultWinTitle"].ToString();
                title.color = Color.yellow;
                subTitle.text = ConfigManager.DescConfig["raid"]["resultWinDesc"].ToString();

                break;

            case ResultStatus.Lose:
                // Starts untyped; Add turns it into an array, so IsArray is true only once at
                // least one lost item was added.
                JsonData lostItemArr = new JsonData();

                // Background
                textBG.mainTexture = textLose;

                // Header name
                title.text = ConfigManager.DescConfig["raid"]["resultLoseTitle"].ToString();
                title.color = new Color(1f, 0f, 1f, 1f);

                // Item list
                foreach (KeyValuePair<string, int> kpv in lostItems)
                {
                    JsonData itemdata = ExtensionMethods.CloneData(ConfigManager.GetEquipmentConfig(kpv.Key));
                    lostItemArr.Add(itemdata);
                    // Shown as a signed count: 3 lost of an item gives "-3".
                    itemdata["value"] = "-" + kpv.Value;
                }
                
                if (lostItemArr.IsArray && lostItemArr.Count > 0)
                {
                    listItems.gameObject.SetActive(true);
                    listItems.renderList(lostItemArr);
                }

                // Desc
                if (lostNPCid != null)
                {
                    // A lost NPC takes priority over the item texts: the subtitle names it in
                    // highlight color via NGUI color tags, and the button shows the NPC sprite.
                    subTitle.text = ConfigManager.DescConfig["raid"]["resultLoseDescNPC"].ToString() + " [" + GUIManager.HEX_TEXT_HIGHLIGHT + "]" + ConfigManager.GetGUIString(lostNPCid) + "[-].";
                    btn.gameObject.SetActive(true);
                    btn.icon.spriteName = lostNPCid;
                    btn.label.text = "[" + GUIManager.HEX_TEXT_HIGHLIGHT + "]" + lostNPCid + "[-]" + ConfigManager.DescConfig["raid"]["resultLoseNPCIcon"].ToString();
                }
                else if (lostItemArr.IsArray)// Has Item to raid
                {
                    subTitle.text = ConfigManager.DescConfig["raid"]["resultLoseDesc"].ToString();
                }
                else // Nothing To Raid
                {
                    subTitle.text = ConfigManager.DescConfig["raid"]["resultLoseNothingToRaidDesc"].ToString();
                }

                break;

            case ResultStatus.Quiet:
                textBG.mainTexture = textQuiet;
                title.text = ConfigManager.DescConfig["raid"]["resultQuietTitle"].ToString();
                title.color = Color.magenta;
                subTitle.text = ConfigManager.DescConfig["raid"]["resultQuietDesc"].ToString();
                isFirstTime = false;

                break;
        }

        if (isFirstTime)
        {
            // Only when the flag is missing or false: it is set true and the raid tutorial
            // conversation plays, so it runs once per saved inventory.
            if (!ConfigManager.InventoryPlayerConfig.ContainsKey("isFirstTimeRaided") || !ConfigManager.InventoryPlayerConfig["isFirstTimeRaided"].ToBool())
            {
                ConfigManager.InventoryPlayerConfig["isFirstTimeRaided"] = true;
                CutSceneScreen.instance.PlayTalking("RaidTutorial_0");
            }
        }
        // Starts the chain; the rest follows through the handlers wired in firstTimeInit.
        PlayAnimShow();
    }

    /// <summary>
    /// Fills the bring-back page from backpack gold and slots and from
    /// ConstructionManager.BringBackData, and returns whether there is anything to show;
    /// OnKeyPressed switches pages only on true. It has side effects: backpack gold is added to
    /// totalCoin, and generated junk goes into the inventory here. Backpack contents themselves are
    /// committed later by UpdateDataFromBackpackToInventory.
    /// </summary>
    public bool ShowBringBackData()
    {
        JsonData backpackSlot = ConfigManager.instance.backpackData["slots"];
        JsonData itemArr = new JsonData();
        bool isReturnBool = false;

        JsonData itemdata;
        string itemid;
        
        // Bring Back Stolen Coins        
        int coinCount = (int)ConfigManager.instance.backpackData["gold"];

        // Backpack gold is listed as a Nuts entry and also counted toward the construction total.
        if (coinCount > 0)
        {
            itemid = "Nuts";
            itemdata = ExtensionMethods.CloneData(ConfigManager.GetEquipmentConfig(itemid));
            itemArr.Add(itemdata);
            itemdata["value"] = "+" + coinCount;
            isReturnBool = true;

            if (ConstructionManager.instance != null) {
                int totalCoin = 0;
                if (ConstructionManager.instance.ConstructionData.ContainsKey("totalCoin")) {
                    totalCoin = (int)ConstructionManager.instance.ConstructionData["totalCoin"];
                }
                totalCoin += coinCount;
                ConstructionManager.instance.ConstructionData["totalCoin"] = totalCoin;

                // For example, with NutsStartRaid at 100, a totalCoin of 90 plus 20 brought back
                // gives 110 and enables construction.
                if (totalCoin > (int)ConstructionManager.instance.Settings_RaidPoint["NutsStartRaid"])
                {
                    ConstructionManager.instance.ConstructionData["enabled"] = true;
                }
            }
        }

        // Items
        
        for (int i = 0; i < backpackSlot.Count; i++)
        {
            // Each slot is an object whose first key is the item id, holding its quantity.
            itemid = backpackSlot[i].GetKeyByIndex(0);
            int count = (int)backpackSlot[i][itemid]["quantity"];
            itemdata = ExtensionMethods.CloneData(ConfigManager.GetEquipmentConfig(itemid));
            itemArr.Add(itemdata);
            // Slots are listed whatever their quantity, while UpdateDataFromBackpackToInventory
            // only commits positive ones.
            itemdata["value"] = "+" + count;
            isReturnBool = true;
            
        }

        // Storage Bring Back
        JsonData brbakData = ConstructionManager.instance.BringBackData;
        JsonData brStorageData = new JsonData();
        // Nut storage lists its coinCount as a Nuts entry, and the group is shown whenever the key
        // exists.
        if (ExtensionMethods.ContainsKey(brbakData, "NutStorage"))
        {
            if (brbakData["NutStorage"].ContainsKey("coinCount"))
            {
                itemid = "Nuts";
                itemdata = ExtensionMethods.CloneData(ConfigManager.GetEquipmentConfig(itemid));
                brStorageData.Add(itemdata);
                itemdata["value"] = "+" + brbakData["NutStorage"]["coinCount"].ToInt();
                listNutStorage.renderList(brStorageData);
            }
            if (brbakData["NutStorage"].ContainsKey("LostToy"))
            {
				// The LostToy value is merged into the lostStaff text; without it the label is
				// hidden.
				lblNutStorage.text = ConfigManager.instance.ReplaceText(brbakData["NutStorage"]["LostToy"].ToString(), ConfigManager.DescConfig["raid"]["lostStaff"].ToString());
            }
            else
            {
                lblNutStorage.gameObject.SetActive(false);
            }

            nutStorageGroup.SetActive(true);
            isReturnBool = true;
        }
        else
        {
            nutStorageGroup.SetActive(false);
        }

        JsonData brJunkData = new JsonData();
        if (ExtensionMethods.ContainsKey(brbakData, "JunkStorage"))
        {
            if (brbakData["JunkStorage"].ContainsKey("coinCount"))
            {
                // Random Junk
                int valueDiff = brbakData["JunkStorage"]["coinCount"].ToInt();
                // The misc item table that random junk is drawn from.
                JsonData miscs = ConfigManager.equipmentsConfig["misc"]["items"];
                JsonData cand = JsonMapper.ToObject("{}");

                // Spawn 1 item per loop
                int safetyCount = 0;
                // Spends coinCount as a budget, buying one random misc item per pass, excluding
                // Toys and Nuts, priced at or below what remains. For example, with a budget of 10
                // and prices 4 and 7, picking 7 leaves 3, nothing fits, and the loop ends with one
                // item.
                while (valueDiff > 0)
                {
                    // Find Item Less or Equal to Value
                    JsonData itemList = JsonMapper.ToObject("{}");
                    for (int k = 0; k < miscs.Count; k++)
                    {
                        string key = miscs.GetKeyByIndex(k);
                        if (key.In("Toys", "Nuts"))
                            continue;
                        float price = miscs[key]["price"].ToFloat();
                        if (price <= valueDiff)
                            itemList[key] = price;
                    }

                    // When nothing is affordable the loop ends and the leftover value is dropped.
                    if (itemList.Count == 0)
                    {
                        valueDiff = 0;
                    }
                    else
                    {
                        string key = ConfigManager.GetRandomItemInGroup(itemList);
                        if (cand.ContainsKey(key))
                        {
                            int curCount = cand[key].ToInt();
                            cand[key] = curCount + 1;
                        }
                        else
                        {
                            cand[key] = 1;
                        }
                        // The float price is read back as an int when subtracted.
                        valueDiff -= itemList[key].ToInt();
                    }
                    safetyCount++;
                    // Hard cap of 1000 passes, logged as an error.
                    if (safetyCount > 1000)
                    {
                        Debug.LogError("ENDLESS LOOP");
                        break;
                    }
                }
                if (cand.Count > 0)
                {
                    for (int k = 0; k < cand.Count; k++)
                    {
                        string key = cand.GetKeyByIndex(k);
                        int count = cand[key].ToInt();
                        itemdata = ExtensionMethods.CloneData(ConfigManager.GetEquipmentConfig(key));
                        brJunkData.Add(itemdata);
                        itemdata["value"] = "+" + count;
                        // Junk is added to the misc inventory immediately and marked as a new
                        // material.
                        ConfigManager.addToInventory(ConfigManager.InventoryPlayerConfig["inventory"], key, "misc", count);

                        if (! ConfigManager.instance.newMaterials.Contains(key))
                        {
                            ConfigManager.instance.newMaterials.Add(key);
                        }
                    }
                    listJunkStorage.renderList(brJunkData);
                }
            }
            if (brbakData["JunkStorage"].ContainsKey("LostToy"))
            {
				lblJunkStorage.text = ConfigManager.instance.ReplaceText(brbakData["JunkStorage"]["LostToy"].ToString(), ConfigManager.DescConfig["raid"]["lostStaff"].ToString());
            }
            else
            {
                lblJunkStorage.gameObject.SetActive(false);
            }

            // isReturnBool is overwritten here, not combined, so junk storage that yields no items
            // makes the result false even if earlier parts set it true; the NPC check below can
            // set it true again.
            if (brJunkData != null && !string.IsNullOrEmpty(brJunkData.ToJson()))
            {
                junkStorageGroup.SetActive(brJunkData.Count > 0);
                isReturnBool = brJunkData.Count > 0;
            }
        }
        else
        {
            junkStorageGroup.SetActive(false);
        }

        // An empty itemArr stays untyped, so the empty-backpack label shows instead of the list.
        if (itemArr.IsArray && itemArr.Count > 0) // Make sure there're items equiped;
        {
            lblEmptyBackpack.gameObject.SetActive(false);
            listBringBackItems.gameObject.SetActive(true);
            listBringBackItems.renderList(itemArr);
        }
        else
        {
            lblEmptyBackpack.gameObject.SetActive(true);
        }

        string npcID = null;
        if (ConfigManager.instance.backpackData.ContainsKey("npc"))
        {
            npcID = (string)ConfigManager.instance.backpackData["npc"];
        }
        // A missing or empty npc entry hides the button; otherwise the NPC counts as saved and
        // uses the success color.
        if (string.IsNullOrEmpty(npcID))
        {
            bringBackNPC.gameObject.SetActive(false);
        }
        else
        {
            isReturnBool = true;
            subTitle.text = ConfigManager.DescConfig["raid"]["resultLoseDescNPC"].ToString() + " [" + GUIManager.HEX_TEXT_HIGHLIGHT + "]"
                + ConfigManager.GetGUIString(npcID) + "[-].";
            bringBackNPC.gameObject.SetActive(true);
            bringBackNPC.icon.spriteName = npcID;
            bringBackNPC.label.text = "[" + GUIManager.HEX_TEXT_SUCCESS + "]" + npcID + "[-]" + ConfigManager.DescConfig["raid"]["resultSavedNPCIcon"].ToString();
        }

        // Hide This Group
        bringBackGroup.SetActive(false);

        // bringBackGroup stays hidden here; OnKeyPressed reveals it after fading out raidGroup.
        return isReturnBool;
    }
    /// <summary>
    /// A null slot hides icon and label; otherwise the icon uses the item id as sprite name and the
    /// label shows its quantity.
    /// </summary>
    private void UpdateSlotData(Transform slotTrans, JsonData slotData)
    {
        slotTrans.GetComponent<ButtonBase>().data = slotData;
        UISprite icon = slotTrans.FindChild("Icon").GetComponent<UISprite>();
        UILabel label = slotTrans.FindChild("Label").GetComponent<UILabel>();

        if (slotData == null)
        {
            icon.gameObject.SetActive(false);
            label.gameObject.SetActive(false);
        }
        else
        {
            icon.gameObject.SetActive(true);
            label.gameObject.SetActive(true);

            string itemid = slotData.GetKeyByIndex(0);
            icon.spriteName = itemid;
            label.text = (string)"" + (int)slotData[itemid]["quantity"];
        }
    }
    /// <summary>
    /// Puts every chain element back to its hidden, unplayed state before starting the background
    /// fade, so the form can be shown again.
    /// </summary>
    public void PlayAnimShow()
    {
        isPlayingAnim = true;

        // Only these needs reset alpha here, rest will be hidden themselves
        textBG.alpha = 0;
        title.alpha = 0;
        subTitle.alpha = 0;
        listItems.widget.alpha = 0;
        btn.widget.alpha = 0;
        btn.icon.alpha = 0;
        btn.label.alpha = 0;
        twnScale_NPCcaptured.GetComponent<UILabel>().alpha = 0;

        twnAlpha_BG.ResetToBeginning();
        twnScale_Title.ResetToBeginning();
        twnScale_NPC.ResetToBeginning();
        twnScale_NPCcaptured.ResetToBeginning();
        twnAlpha_NPC.ResetToBeginning();

        twnAlpha_BG.PlayForward();
    }
    /// <summary>
    /// While input is disabled, every key is consumed.
    /// </summary>
    public override bool OnKeyPressed()
    {
        if (isDisableInput)
            return true;
        // One press does one thing: skip a running animation, open the bring-back page if there is
        // anything to show, or close the form.
        if (KeyManager.GetButtonDown("Jump") || KeyManager.GetButtonDown("Pause"))
        {
            // Stop Animation
            if (isPlayingAnim)
            {
                // Stop running anim
                twnAlpha_BG.enabled = false;
                // Disabling a tween freezes it, so final scales and alphas are then set by hand.
                twnScale_Title.enabled = false;
                twnScale_NPC.enabled = false;
                twnScale_NPCcaptured.enabled = false;

                twnAlpha_NPCcaptured.GetComponent<UILabel>().alpha = 1f;
                twnScale_Title.transform.localScale = Vector3.one;
                twnScale_NPC.transform.localScale = Vector3.one;
                twnScale_NPCcaptured.transform.localScale = Vector3.one;

                // Only these needs reset alpha here, rest will be hidden themselves
                textBG.alpha = 1f;
                title.alpha = 1f;
                subTitle.alpha = 1f;
                listItems.widget.alpha = 1f;
                btn.widget.alpha = 1f;
                btn.icon.alpha = 1f;
                btn.label.alpha = 1f;
                // The captured marker is still faded in, since the skip jumps past its chained
                // start.
                twnAlpha_NPCcaptured.PlayForward();
                aniLabel_Desc.SkipAnim();
                aniLabel_NPC.SkipAnim();

                // Item tweens are stopped at 1x and full alpha, and their flying labels are
                // hidden.
                if (listItems.gameObject.activeSelf)
                {
                    for (int i = 0; i < listItems.items.Count; i++)
                    {
                        if (listItems.items[i].gameObject.GetComponent<TweenAlpha>() != null)
                            listItems.items[i].gameObject.GetComponent<TweenAlpha>().enabled = false;
                        listItems.items[i].gameObject.GetComponent<UIWidget>().alpha = 1f;

                        if (listItems.items[i].gameObject.GetComponent<TweenScale>() != null)
                            listItems.items[i].gameObject.GetComponent<TweenScale>().enabled = false;
                        listItems.items[i].transform.localScale = Vector3.one;

                        listItems.items[i].gameObject.GetComponent<ListItemRaidResult>().labelFlyUp.gameObject.SetActive(false);
                    }
                }

                // This press only finishes the animation; the next press advances.
                isPlayingAnim = false;
                return true;
            }
            else if (!bringBackGroup.activeSelf && ShowBringBackData())
            {
                // Input stays blocked through the fade. This branch does not return, so the key
                // also reaches base.OnKeyPressed.
                isDisableInput = true;
                TweenAlphaGOFX(raidGroup, 1, 0, () => 
                {
                    bringBackGroup.SetActive(true);
                    // A real-time delay, plus ignoreTimeScale on the tween, keeps this timing
                    // independent of Time.timeScale.
                    GameManager.instance.StartDelayRealtime(1.25f, () => { isDisableInput = false; });
                    TweenAlpha twA = bringBackGroup.GetOrAddComponent<TweenAlpha>();
                    twA.from = 0;
                    twA.to = 1;
                    twA.duration = 0.5f;
                    twA.ignoreTimeScale = true;
                    twA.onFinished.Add(new EventDelegate(() =>
                    {
                        Destroy(twA);
                    }));
                    twA.PlayForward();
                    raidGroup.SetActive(false);
                });
                
            }
            else
            {
                // Final step: the selection is cleared, Hide releases the locks, the backpack is
                // committed and the object destroyed, so a later Show needs a new instance.
                GUIManager.instance.selectedGUIObject = null;
                Hide();
                UpdateDataFromBackpackToInventory();
                Destroy(gameObject);
                return true;
            }
        }
        if (base.OnKeyPressed())
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Adds or reuses a TweenAlpha on raidGroup, plays it over 0.5 s of unscaled time, then runs
    /// onComplete and removes the tween component.
    /// </summary>
    private void TweenAlphaGOFX(GameObject obj, float from, float to, System.Action onComplete)
    {
        TweenAlpha twRaid = raidGroup.GetOrAddComponent<TweenAlpha>();
        twRaid.from = from;
        twRaid.to = to;
        twRaid.duration = 0.5f;
        twRaid.ignoreTimeScale = true;
        twRaid.onFinished.Add(new EventDelegate(() => {
            if (onComplete != null) onComplete();
            Destroy(twRaid);
        }));
        twRaid.PlayForward();
    }

    /// <summary>
    /// Commits the raid backpack. Backpack gold plus the nut storage coinCount becomes bonus gold;
    /// for example, 5 and 12 give SetBonusGold(17). Slots with positive quantity go into the misc
    /// inventory and are marked new. The NPC id is blanked, the slots cleared and the bag UI
    /// refreshed.
    /// </summary>
    public void UpdateDataFromBackpackToInventory()
    {
        int coinCount = (int)ConfigManager.instance.backpackData["gold"];

        if (ExtensionMethods.ContainsKey(ConstructionManager.instance.BringBackData, "NutStorage") 
            && ConstructionManager.instance.BringBackData["NutStorage"].ContainsKey("coinCount"))
        {
            coinCount += (int)ConstructionManager.instance.BringBackData["NutStorage"]["coinCount"];
        }

        if (coinCount > 0)
        {
            GameManager.instance.SetBonusGold(coinCount);
            // Backpack gold is zeroed only when the combined total was positive.
            ConfigManager.instance.backpackData["gold"] = 0;
        }

        JsonData backpackSlot = ConfigManager.instance.backpackData["slots"];

        for (int i = 0; i < backpackSlot.Count; i++)
        {
            string itemid = backpackSlot[i].GetKeyByIndex(0);
            int count = (int)backpackSlot[i][itemid]["quantity"];
            if (count > 0)
            {
                ConfigManager.addToInventory(ConfigManager.InventoryPlayerConfig["inventory"], itemid, "misc", count);
                if (! ConfigManager.instance.newMaterials.Contains(itemid))
                {
                    ConfigManager.instance.newMaterials.Add(itemid);
                }
            }
        }

        // Reset NPC
        if (ConfigManager.instance.backpackData.ContainsKey("npc"))
        {
            string npcid = (string)ConfigManager.instance.backpackData["npc"];
            if (!string.IsNullOrEmpty(npcid))
            {
                ConfigManager.instance.backpackData["npc"] = string.Empty;
            }
        }

        // Cleared after copying, so a second call adds no slot items again.
        backpackSlot.Clear();

        UIIngame.instance.charBag.UpdateData();
    }
}
