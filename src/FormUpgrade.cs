/*
 * Runs the upgrade screen for equipped items. refresh rebuilds one wheel button per entry of
 * ConfigManager.upgradesConfig from the player's equipped ids and stored levels. It also sums the
 * skill levels those items grant into itemSkills and fills the skill buttons. Selecting a slot
 * calls ShowItemInfo, which shows level, health, cost and the health gain, and sets canUpgrade.
 * Clicking a slot then spends the cost, writes the next level (or the next item in config order)
 * into the player inventory, saves and refreshes. refresh runs on Start, and on the first Update
 * after OnEnable through refreshNextFrame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class FormUpgrade : FormBase
{
	public ListBase listInv;
	public UIWidget equipGroup;
	public UILabel labelDamage;
	public UILabel labelHealth;
	public UILabel labelMana;
	public CustomButton btnDetails;
	public ListBase listStat;
	public GameObject pointer;
	public TweenHeight twnHeightPointer;
	public TweenAlpha twnAlphaPointer;
	public TweenAlpha twnAlphaListInv;
	public CharWheelButton[] buttonSlots;
	public CharWheelButton[] skillSlots;
	public UILabel labelUnequip;
    public UpgradeItemInfo upgradeItemInfo;
    public UIWidget upgradeBtn;
    public Transform skillsGroup;
    public GameObject skillTip;

    /// <summary>
    /// Holds the result of the most recent ShowItemInfo call; onClick_btnSlot returns at once while
    /// it is false.
    /// </summary>
    private bool canUpgrade = true;

	/// <summary>
	/// Adds no keys of its own: it returns true only when the base form consumed the key.
	/// </summary>
	public override bool OnKeyPressed ()
	{
		if (base.OnKeyPressed()) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Clears the equipped id of the focused slot and tells listeners, but only when the current
	/// room id is "Base". The index &gt; 0 test skips both "no slot focused" (-1) and slot 0, so
	/// slot 0 is never cleared here. After refresh the slot button is selected again.
	/// </summary>
	public void Unequip () {
		if (Room.instance.roomGen.roomId != "Base") {
			FormPopUp.show("Can only change equipment at base.", null);
			return;
		}

		int index = focusedSlotIndex;
		if (index > 0) {
			ConfigManager.InventoryPlayerConfig["equipped"][index] = string.Empty;
			if (ConfigManager.instance.OnPlayerEquipChange != null) {
				ConfigManager.instance.OnPlayerEquipChange();
			}

            refresh();
            GUIManager.instance.selectedGUIObject = buttonSlots[index];
		}
	}

	/// <summary>
	/// Each slot's EquipType is cast from its array position, so the order of buttonSlots must
	/// match the EquipType enum order. Skill buttons only get a select handler, because they show a
	/// tip and are not clicked. Control labels are rebuilt whenever key bindings change.
	/// </summary>
	public override void firstTimeInit ()
	{
		base.firstTimeInit();

		for (int i = 0; i < buttonSlots.Length; i++) {
			buttonSlots[i].listIndex = i;
			buttonSlots[i].parent = this;
			buttonSlots[i].equipType = (EquipType)i;
			UIEventListener.Get(buttonSlots[i].gameObject).onClick = onClick_btnSlot;
			UIEventListener.Get(buttonSlots[i].gameObject).onSelect = onSelect_btnSlot;
		}

        for(int i = 0; i < skillsGroup.childCount; i++)
        {
            ButtonBase skill = skillsGroup.GetChild(i).GetComponent<ButtonBase>();
            UIEventListener.Get(skill.gameObject).onSelect = onSelect_SkillSlot;
        }

		KeyManager.instance.onControlsChange += updateControlLabels;
	}

    /// <summary>
    /// Shows the tip over the selected skill button and hides it on deselect. The text is the
    /// DescConfig["upgradeSkills"] format string for the skill, with its value for the summed level
    /// filled in. It depends on refresh having stored "skillId" and "level" in the button data. The
    /// background sprite is resized to the label width so the box fits the text.
    /// </summary>
    void onSelect_SkillSlot(GameObject go, bool state)
    {
        if (!state)
        {
            skillTip.gameObject.SetActive(false);
        }
        else
        {
            skillTip.gameObject.SetActive(true);

            ButtonBase btn = go.GetComponent<ButtonBase>();

            string skillId = (string)btn.data["skillId"];
            int skillLevel = (int)btn.data["level"];

            skillTip.transform.position = btn.transform.position;
            float skillValue = ConfigManager.GetUpgradeSkillValue(skillId, skillLevel);
            string txt = string.Format((string)ConfigManager.DescConfig["upgradeSkills"][skillId], skillValue);

            UILabel lbl = skillTip.GetComponentInChildren<UILabel>();
            lbl.text = txt;

            skillTip.GetComponentInChildren<UISprite>().width = lbl.width;
        }
    }

	/// <summary>
	/// Set when a list item is selected and consumed by the next Update, which shows the tooltip
	/// and clears it again.
	/// </summary>
	string queueTooltip_itemId = null;

	/// <summary>
	/// Checks the index range and null entries before reading "itemId". Otherwise the tooltip is
	/// hidden by passing a null id.
	/// </summary>
	void onSelectItem_listInv () {
		// Show item description on selection
		if (listInv.selectedIndex >= 0 && listInv.data != null && listInv.data.Count > listInv.selectedIndex && listInv.data[listInv.selectedIndex] != null) {
			queueTooltip_itemId = listInv.data[ listInv.selectedIndex ]["itemId"].ToString();
		}
		else {
			ScreenCharacter.instance.ShowTooltipInv(null, Vector3.zero, true);
		}
	}

	/// <summary>
	/// Ignores indices past the end of the data and null entries, so toggling an empty row equips
	/// nothing.
	/// </summary>
	void onToggleItem_listInv (int index, int oldIndex) {
		// Check if we in expected mode to change?
		if (listInv.data.Count - 1 < index || listInv.data[index] == null) {
			return;
		}

		string itemId = listInv.data[ index ]["itemId"].ToString();
		equip(itemId);
	}

	/// <summary>
	/// Writes the id into the equipped slot at _selectedButtonIndex, so it must only run while a
	/// slot is selected (index &gt;= 0). It fires the change event and saves. It then resets
	/// selectedButtonIndex to -1, whose setter untoggles the slot and reselects it next frame,
	/// before refreshing. It returns false without changes outside "Base".
	/// </summary>
	public bool equip (string itemId) {
		if (Room.instance.roomGen.roomId != "Base") {
			FormPopUp.show("Can only change equipment at base.", null);
			return false;
		}

		ConfigManager.InventoryPlayerConfig["equipped"][_selectedButtonIndex] = itemId;
		if (ConfigManager.instance.OnPlayerEquipChange != null) {
			ConfigManager.instance.OnPlayerEquipChange();
		}

		ConfigManager.savePlayerInventory();
		selectedButtonIndex = -1;
		refresh();

		return true;
	}
		
	/// <summary>
	/// Escape or the Technique button backs out of item choice. It returns focus to the selected
	/// slot, untoggles it, releases top-priority key handling, closes the list and plays the fail
	/// sound. Returning true marks the key as consumed.
	/// </summary>
	bool processKey_listInv () {
		if (Input.GetKeyDown(KeyCode.Escape) || KeyManager.GetButtonDown("Technique")) {
            GUIManager.instance.selectedGUIObject = buttonSlots[selectedButtonIndex];
            buttonSlots[selectedButtonIndex].isToggled = false;
			GUIManager.instance.topPriorityKeyProcessor = null;
			closeListInv();
			SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/GUI_SFX/UI_fail");
			return true;
		}

		return false;
	}

	public bool isListInvShown = false;

	public void closeListInv (bool instantly = false) {
		isListInvShown = false;
	}

	/// <summary>
	/// The unequip hint is rebuilt from the key currently bound to "Attack", so it stays correct
	/// after a rebinding.
	/// </summary>
	public void updateControlLabels () {
		labelUnequip.text = "["+KeyManager.getKeyValue("Attack")+"] Unequip";
		btnDetails.UpdateCurrentKey();

    }
    /// <summary>
    /// Defers refresh to the next Update rather than running it during enable.
    /// </summary>
    protected override void OnEnable () {
		base.OnEnable();

        refreshNextFrame = true;
    }

    /// <summary>
    /// Leaves no slot or skill button selected and hides the item panel and the skill tip, so the
    /// screen opens clean next time.
    /// </summary>
    protected override void OnDisable () {
		base.OnDisable();

        closeListInv(true);
        int index = focusedSlotIndex;
		if (index >= 0) {
			buttonSlots[index].OnSelect(false);
		}

		upgradeItemInfo.gameObject.SetActive(false);
        skillTip.gameObject.SetActive(false);

        for (int i = 0; i < skillsGroup.childCount; i++)
        {
            Transform child = skillsGroup.GetChild(i);
            if (child.gameObject.activeSelf)
                child.GetComponent<ButtonBase>().OnSelect(false);
        }
    }

	/// <summary>
	/// Linear search for the slot button that GUIManager currently has selected; -1 when the
	/// selection is elsewhere or empty.
	/// </summary>
	public int focusedSlotIndex {
		get {
			for (int i = 0; i < buttonSlots.Length; i++) {
				if (buttonSlots[i] == GUIManager.instance.selectedGUIObject) {
					return i;
				}
			}
			return -1;
		}
	}

    /// <summary>
    /// Selecting a slot shows its upgrade panel and deselecting hides it. Clicking relies on the
    /// canUpgrade value computed here.
    /// </summary>
    public void onSelect_btnSlot(GameObject go, bool state)
    {
        if (!state)
        {
            upgradeItemInfo.gameObject.SetActive(false);
        }

        if (state)
        {
            ButtonBase btn = go.GetComponent<ButtonBase>();
            string itemId = null;
            if (btn.data != null)
                itemId = btn.data["itemId"].ToString();

            ShowItemInfo(btn);
        }
    }

    /// <summary>
    /// Places the info panel level with the button and fills it from the button data set in
    /// refresh. The position of the item id among its type's config keys (itemIndex) defines the
    /// upgrade chain. Example: level 3 with levelCount 3, at itemIndex 0 of 2 entries: the next
    /// step is the item at index 1, level 1, and the change shown is its level-1 health minus the
    /// current health.
    /// </summary>
    void ShowItemInfo(ButtonBase btn)
    {
        upgradeItemInfo.gameObject.SetActive(true);
        canUpgrade = true;

        Vector3 itemInfoPos = upgradeItemInfo.transform.position;
        itemInfoPos.y = btn.transform.position.y;
        upgradeItemInfo.transform.position = itemInfoPos;

        JsonData itemData = btn.data;

        string itemType = (string)itemData["itemType"];
        string itemId = (string)itemData["itemId"];
        JsonData upgradeConfigForType = ConfigManager.upgradesConfig[itemType]; // specific config for item type: eg. "blades"
        int itemIndex = upgradeConfigForType.GetIndexByKey(itemId);

        int slotIndex = ConfigManager.GetItemSlotIndexByType(itemType);

        upgradeItemInfo.icon.spriteName = (string)ConfigManager.InventoryPlayerConfig["equippedVisual"][slotIndex];

        int level = (int)itemData["level"];

        // Show item stats
        int healthValue = ConfigManager.GetUpgradeValueById(itemData, "health", level);
        upgradeItemInfo.levelText.text = ConfigManager.GetGUIString("Level") + " " + level;
        upgradeItemInfo.healthText.text = string.Empty + healthValue;

        // Cost is compared with the player's "Nuts" quantity; cost text turns red when short.
        int inventoryNuts = ConfigManager.GetItemQuantityInPlayerInv("Nuts");
        int itemCost = ConfigManager.GetUpgradeValueById(itemData, "upgradeCost", level);
        upgradeItemInfo.costText.text = string.Empty + itemCost;

        bool canBuy = inventoryNuts >= itemCost;
        canUpgrade = canUpgrade && canBuy;
        upgradeItemInfo.costText.color = canBuy ? Color.yellow : Color.red;

        // levelCount is read with level 0, as a per-item maximum rather than a per-level value.
        int maxLevel = ConfigManager.GetUpgradeValueById(itemData, "levelCount", 0);

        int nextLevel = level + 1;
        int healthNextLevel = healthValue;
        // Max level
        if (level == maxLevel)
        {
            // Max level for specific upgrade, so switch to next upgrade in line
            if (itemIndex == upgradeConfigForType.Count - 1)
            {
                canUpgrade = false;
            } else
            {
                nextLevel = 1;

                string newItemId = upgradeConfigForType.GetKeyByIndex(itemIndex + 1);
                JsonData newItemData = upgradeConfigForType[newItemId];
                healthNextLevel = ConfigManager.GetUpgradeValueById(newItemData, "health", nextLevel);
            }
        }
        else
        {
            healthNextLevel = ConfigManager.GetUpgradeValueById(itemData, "health", nextLevel);
        }

        int upgradeDiff = healthNextLevel - healthValue;
        upgradeItemInfo.changeText.text = string.Empty + upgradeDiff;

        // The upgrade button is dimmed to 0.3 alpha rather than hidden when an upgrade is not
        // possible.
        upgradeBtn.alpha = canUpgrade ? 1 : 0.3F;
    }

    /// <summary>
    /// Charges the cost through SetUseGold with a negative amount and changes nothing unless that
    /// returns true. Example: level 2 of 5 becomes level 3 of the same id. At max level the id
    /// moves to the next key in config order at level 1, with a particle burst. It relies on
    /// ShowItemInfo having set canUpgrade false for the last item at max level.
    /// </summary>
    public void onClick_btnSlot(GameObject go)
    {
        ButtonBase btn = go.GetComponent<ButtonBase>();

        if (!canUpgrade)
            return;

        JsonData itemData = btn.data;

        string itemType = (string)itemData["itemType"];
        string itemId = (string)itemData["itemId"];
        JsonData upgradeConfigForType = ConfigManager.upgradesConfig[itemType]; // specific config for item type: eg. "blades"
        int itemIndex = upgradeConfigForType.GetIndexByKey(itemId);

        int level = (int)itemData["level"];

        int itemCost = ConfigManager.GetUpgradeValueById(itemData, "upgradeCost", level);
        string savedItemId = itemId;

        if (GameManager.instance.SetUseGold(-itemCost))
        {
            //Save status update
            int maxLevel = ConfigManager.GetUpgradeValueById(itemData, "levelCount", 0);

            int nextLevel = level + 1;            
            // Max level
            if (level == maxLevel)
            {
                nextLevel = 1;
                
                savedItemId = upgradeConfigForType.GetKeyByIndex(itemIndex + 1);

                upgradeItemInfo.GetComponentInChildren<ParticleSystem>().Play();
            }

            // The inventory entry for the type is replaced by a single object {savedItemId:
            // {level: nextLevel}}, so the earlier item of that type is dropped from the inventory.
            JsonData newItemObj = new JsonData();
            JsonData data = new JsonData();
            data["level"] = nextLevel;

            newItemObj[savedItemId] = data;


            // itemType must be the exact name of an EquipType member; the parsed value picks the
            // equipped slot that is pointed at the new id.
            EquipType slot = (EquipType)(int)System.Enum.Parse(typeof(EquipType), itemType); // convert weapon types to EQUIP_BLADE, EQUIP_GUN, etc.
            ConfigManager.InventoryPlayerConfig["inventory"][itemType] = newItemObj;
            ConfigManager.InventoryPlayerConfig["equipped"][(int)slot] = savedItemId;

            ConfigManager.savePlayerInventory();
            if (ConfigManager.instance.OnPlayerEquipChange != null) {
                ConfigManager.instance.OnPlayerEquipChange();
            }


            refresh();
        }
    }

	protected override void Start () {
		base.Start ();
		refresh();
	}

    /// <summary>
    /// Skill id mapped to its level summed over all equipped items. It stays null until the first
    /// refresh, which is how refresh tells a first build from a rebuild.
    /// </summary>
    Dictionary<string, int> itemSkills;

    /// <summary>
    /// Rebuilds stats, slot buttons and skill buttons from saved data. Before rebuilding, it copies
    /// the previous skill totals so raised or new skills can be highlighted afterwards.
    /// </summary>
    public void refresh () {
        GUIObject guiObject = GUIManager.instance.selectedGUIObject;

        showStats();

        // Save skill stats before change
        List<int> newSkillItems = null;
        Dictionary<string, int> prevSkills = null;

        if (itemSkills == null)
        {
            itemSkills = new Dictionary<string, int>();
        }
        else
        {
            newSkillItems = new List<int>();

            prevSkills = new Dictionary<string, int>();
            foreach (string skillId in itemSkills.Keys)
            {
                prevSkills.Add(skillId, itemSkills[skillId]);
            }

            itemSkills.Clear();
            
        }

        // Repopulate wheel
        for (int i = 0; i < ConfigManager.upgradesConfig.Count; i++)
        {
            string itemType = ConfigManager.upgradesConfig.GetKeyByIndex(i);
            EquipType slot = (EquipType)(int)System.Enum.Parse(typeof(EquipType), itemType); // convert weapon types to EQUIP_BLADE, EQUIP_GUN, etc.
            string itemId = (string)ConfigManager.InventoryPlayerConfig["equipped"][(int)slot];
            JsonData itemUpgradeStatDesc = ConfigManager.upgradesConfig[itemType][itemId];

            // Make a full copy of the item
            buttonSlots[i].data = JsonMapper.ToObject(itemUpgradeStatDesc.ToJson());

            // Add its level from player's stated inventory            
            int level = (int)ConfigManager.InventoryPlayerConfig["inventory"][itemType][itemId]["level"];
            buttonSlots[i].data["level"] = level;

            buttonSlots[i].data["itemId"] = itemId;
            buttonSlots[i].data["itemType"] = itemType;

            if (buttonSlots[i].gameObject.activeSelf)
                buttonSlots[i].render(buttonSlots[i].data);

            if (itemUpgradeStatDesc.ContainsKey("skills"))
            {
                JsonData skillsByType = itemUpgradeStatDesc["skills"];
                foreach (string skillId in ((IDictionary)skillsByType).Keys)
                {
                    JsonData skillLevels = skillsByType[skillId];

                    // Each skill lists one value per item level, read at level - 1 and clamped to
                    // the last entry. Example: level 5 with 3 values reads index 2. Zero values
                    // are skipped, and a skill granted by several items is summed.
                    int reqLevel = level - 1;
                    if (reqLevel >= skillLevels.Count)
                    {
                        reqLevel = skillLevels.Count - 1;
                    }
                    
                    int skillLevel = (int)skillLevels[reqLevel];
                    if(skillLevel > 0)
                    {
                        if (itemSkills.ContainsKey(skillId))
                        {
                            itemSkills[skillId] = itemSkills[skillId] + skillLevel;
                            
                        }
                        else
                        {
                            itemSkills[skillId] = skillLevel;
                        }
                    }
                }
            }
        }


        // Skills fill rows of three; for example 4 skills give 2 rows. The grid is then lifted by
        // (2 - 1) / 2 = half a cell height to stay centred.
        int rowCount = Mathf.CeilToInt(itemSkills.Count / (float)3);

        // Populate skills
        int skillIndex = 0;
        // Each skill takes the next child of skillsGroup in order, so there must be at least as
        // many children as distinct skills. The label shows the summed level.
        foreach (string key in itemSkills.Keys)
        {
            Transform skill = skillsGroup.GetChild(skillIndex);
            skill.gameObject.SetActive(true);
            CharWheelButton btn = skill.GetComponent<CharWheelButton>();

            JsonData skillItem = new JsonData();
            skillItem["skillId"] = key;
            skillItem["level"] = itemSkills[key];
            skillItem["label"] = itemSkills[key];
            btn.data = skillItem;

           
            btn.render(btn.data);

            if(prevSkills != null)
            {
                // Marks a skill that is new or higher than in the previous refresh. Nothing is
                // marked on the first refresh, because prevSkills is still null then.
                if (newSkillItems != null && !newSkillItems.Contains(skillIndex) && (!prevSkills.ContainsKey(key) || prevSkills[key] < itemSkills[key]))
                {
                    newSkillItems.Add(skillIndex);
                }
            }

            skillIndex++;
        }

        // Children beyond the used count are hidden so stale skills from a previous refresh
        // disappear.
        for (int i = skillIndex; i < skillsGroup.childCount; i++)
        {
            skillsGroup.GetChild(i).gameObject.SetActive(false);
        }

        Vector3 posParent = skillsGroup.transform.localPosition;
        posParent.y = ((rowCount * 1F - 1F) / 2F) * skillsGroup.GetComponent<UIGrid>().cellHeight;
        skillsGroup.transform.localPosition = posParent;

        // Re-runs ShowItemInfo for the focused slot so level, cost and canUpgrade match the data
        // just rebuilt.
        if (focusedSlotIndex >= 0)
        {
            ShowItemInfo(buttonSlots[focusedSlotIndex]);
        }

        if(newSkillItems != null)
        {
            foreach (int index in newSkillItems)
            {
                skillsGroup.GetChild(index).GetComponentInChildren<ParticleSystem>().Play();
            }
        }
           
    }

    /// <summary>
    /// Setting a negative value ends item choice: the previous slot is untoggled, reselected next
    /// frame, and top-priority key handling is released. A value of 0 or more toggles that slot,
    /// opens the Inventory screen and lists the equipment type at that index for picking.
    /// </summary>
    public int selectedButtonIndex
	{
		get
		{
			return _selectedButtonIndex;
		}
		set
		{
			int prevIndex = _selectedButtonIndex;

			// Update settings
			_selectedButtonIndex = value;
			if (_selectedButtonIndex < 0)
			{
				if (prevIndex >= 0) {
					GUIManager.instance.selectOnNextFrameObject = buttonSlots[prevIndex];
				}

				GUIManager.instance.topPriorityKeyProcessor = null;
			}
			

            // Toggle buttons
            if (prevIndex >= 0)
            {
                buttonSlots[prevIndex].isToggled = false;
            }
			if (_selectedButtonIndex < 0)
            {
                return;
            }            

            int index = _selectedButtonIndex;
            string prevItemId = null;
            if (buttonSlots[_selectedButtonIndex].data != null)
                prevItemId = buttonSlots[_selectedButtonIndex].data["itemId"].ToString();
            buttonSlots[_selectedButtonIndex].isToggled = true;

            // Set the list
            GUIManager.instance.showScreen(SCREEN.Inventory);

            ScreenInventory.instance.isSelectEquipped = true;
            ScreenInventory.instance.renderInventory( ConfigManager.equipmentTypes[index] );
            GUIManager.instance.selectOnNextFrameObject = ScreenInventory.instance;            
        }
	}

	/// <summary>
	/// With no arguments it shows the character's current stats. Each non-empty entry in
	/// testEquipIds replaces the current equip id at the same position. The preview stats then come
	/// from GUIManager's characterEquipment. A stat that would drop gets the "ff0000" colour and
	/// one that would rise gets "00ff00". Labels use an NGUI colour tag closed by "[-]".
	/// </summary>
	public void showStats (params string[] testEquipIds) {
		string preColorHealth = string.Empty;
		string preColorMana = string.Empty;
		string preColorDamage = string.Empty;
		string preColorArmor = string.Empty;
		string preColorCritChance = string.Empty;
		string preColorCritDamage = string.Empty;
		string preColorKnockback = string.Empty;
		
		string curHealth = Character.instance.characterStats.health.ToString();
		string curMana = Character.instance.characterStats.mana.ToString();
		string curDamage = Character.instance.characterStats.damage.ToString();
		string curArmor = Character.instance.characterStats.armor.ToString();
		string curCritChance = Character.instance.characterStats.critC.ToString();
		string curCritDamage = Character.instance.characterStats.critD.ToString();
		string curKnockback = Character.instance.characterStats.knockB.ToString();
		
		
		if (testEquipIds != null && testEquipIds.Length > 0) {
			string[] ids = new string[Character.instance.characterEquiment.currentEquipIds.Length];
			
			// Fill teh equips
			for (int i = 0; i < Character.instance.characterEquiment.currentEquipIds.Length; i++) {
				if (testEquipIds.Length > i && !string.IsNullOrEmpty(testEquipIds[i])) {
					ids[i] = testEquipIds[i];
				}
				else {
					ids[i] = Character.instance.characterEquiment.currentEquipIds[i];
				}
			}

			GUIManager.instance.characterEquipment.SetEquipments(ids);
			CharacterStats newStats = GUIManager.instance.characterEquipment.characterStats;

			string preColorUpgrade = "[ff0000]";
			string preColorDowngrade = "[00ff00]";

			// For the list rows the colour is appended as an extra JSON field. Example: armor 5
			// dropping gives { "label": "Armor", "value": 5, "color": "ff0000" }.
			string preFancyUpgrade = ", \"color\": \"ff0000\"";
			string preFancyDowngrade = ", \"color\": \"00ff00\"";

			curHealth = newStats.health.ToString();
			curMana = newStats.mana.ToString();
			curDamage = newStats.damage.ToString();
			curArmor = newStats.armor.ToString();
			curCritChance = newStats.critC.ToString();
			curCritDamage = newStats.critD.ToString();
			curKnockback = newStats.knockB.ToString();

			if (Character.instance.characterStats.health > newStats.health) {
				preColorHealth = preColorUpgrade;
			}
			else if (Character.instance.characterStats.health < newStats.health) {
				preColorHealth = preColorDowngrade;
			}

			if (Character.instance.characterStats.mana > newStats.mana) {
				preColorMana = preColorUpgrade;
			}
			else if (Character.instance.characterStats.mana < newStats.mana) {
				preColorMana = preColorDowngrade;
			}

			if (Character.instance.characterStats.damage > newStats.damage) {
				preColorDamage = preColorUpgrade;
			}
			else if (Character.instance.characterStats.damage < newStats.damage) {
				preColorDamage = preColorDowngrade;
			}

			if (Character.instance.characterStats.armor > newStats.armor) {
				preColorArmor = preFancyUpgrade;
			}
			else if (Character.instance.characterStats.armor < newStats.armor) {
				preColorArmor = preFancyDowngrade;
			}

			if (Character.instance.characterStats.critC > newStats.critC) {
				preColorCritChance = preFancyUpgrade;
			}
			else if (Character.instance.characterStats.critC < newStats.critC) {
				preColorCritChance = preFancyDowngrade;
			}

			if (Character.instance.characterStats.critD > newStats.critD) {
				preColorCritDamage = preFancyUpgrade;
			}
			else if (Character.instance.characterStats.critD < newStats.critD) {
				preColorCritDamage = preFancyDowngrade;
			}

			if (Character.instance.characterStats.knockB > newStats.knockB) {
				preColorKnockback = preFancyUpgrade;
			}
			else if (Character.instance.characterStats.knockB < newStats.knockB) {
				preColorKnockback = preFancyDowngrade;
			}
			
		}
				
		labelDamage.text = preColorDamage + curDamage + "[-]";
		labelHealth.text = preColorHealth + curHealth + "[-]";
		labelMana.text = preColorMana + curMana + "[-]";

		// Stat strings go into the JSON unquoted, so each must print as a valid JSON number for
		// JsonMapper to parse the rows.
		string str = "[" + 
			"{ \"label\": \"Armor\", \"value\": " + curArmor + preColorArmor + " }," +
			"{ \"label\": \"Critical Chance\", \"value\": " + curCritChance + preColorCritChance + " }," +			
			"{ \"label\": \"Critical Damage\", \"value\": " + curCritDamage + preColorCritDamage + " }," +
			"{ \"label\": \"Knock Back\", \"value\": " + curKnockback + preColorKnockback + " }"
		+ "]";
		JsonData data = JsonMapper.ToObject(str);
		listStat.renderList(data);
	}

    /// <summary>
    /// Handles the work queued in earlier frames. The tooltip's last argument is true when the
    /// inventory list sits right of its parent's origin.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if (queueTooltip_itemId != null) {
            ScreenCharacter.instance.ShowTooltipInv(queueTooltip_itemId, listInv.transform.position, listInv.transform.localPosition.x > 0);
            queueTooltip_itemId = null;
        }

        if (refreshNextFrame)
        {
            refreshNextFrame = false;
            refresh();
        }
    }

    private bool refreshNextFrame;

	/// <summary>
	/// -1 means no slot is toggled for item choice. Writing the field directly skips the setter's
	/// toggling and screen changes.
	/// </summary>
	public int _selectedButtonIndex = -1;

	public Vector3 formInvPlayer_posOpen;
	public Vector3 formInvPlayer_posClose;	
}
