/*
 * Runs the character screen's two tabs. On the equipment tab each equip slot opens an inventory
 * picker, and the chosen item id is written into the player's "equipped" config. On the upgrades
 * tab each slot spends gold to raise an item's level or move it on to the next item in its upgrade
 * chain. Both paths write ConfigManager.InventoryPlayerConfig, raise OnPlayerEquipChange and call
 * refresh, which rebuilds slot data, stats, upgrade buttons and the skill grid and then re-applies
 * the current tab. Update drives deferred tooltips, deferred refreshes, tab switching, tutorial
 * steps and a browser for choosing which upgraded item is shown on the character; focus is tracked
 * through GUIManager.instance.selectedGUIObject.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FormCharacter : FormBase {
	public ListBase listInv;
	public UIWidget equipGroup;
	public UILabel labelDamage;
	public UILabel labelHealth;
	public UILabel labelMana;
	public CustomButton btnHelp;
	public CustomButton btnDetails;
	public ListBase listStat;
	public GameObject pointer;
	public TweenHeight twnHeightPointer;
	public TweenAlpha twnAlphaPointer;
	public TweenAlpha twnAlphaListInv;

	public GameObject equipmentsGroup;
	public GameObject upgradesGroup;
	public GameObject equipmentsTab;
	public GameObject upgradesTab;

	/// <summary>
	/// Tab currently shown; refresh and Update read it to re-apply or flip the tab.
	/// </summary>
	public InventoryForm crTab;
	/// <summary>
	/// Border colour per config row of the skill grid: renderSkills picks entry keyIdx /
	/// skillColumn, so with four columns the keys at config indices 0-3 get the first colour, 4-7
	/// the second, and so on up to the fifth row.
	/// </summary>
	static string[] SKILL_SLOT_COLOR = new string[]{"green", "blue", "orange", "yeallow", "pink"};
	/// <summary>
	/// Number of skill keys per config row; used both to lay out the skill grid and to pick border
	/// colours.
	/// </summary>
	public static int skillColumn = 4;
	/// <summary>
	/// Total skill level per skill id, summed over equipped items; null until the first
	/// renderSkills call, which renderSkills uses to tell the first build from later ones.
	/// </summary>
	private Dictionary<string, int> itemSkills;

	public UpgradeItemInfo upgradeItemInfo;
	public UIWidget upgradeBtn;
	public Transform skillsGroup;
	public GameObject skillTip;
	public CharWheelButton[] equipButtonSlots;
	public CharWheelButton[] upgradeButtonSlots;
	/// <summary>
	/// Last focused upgrade slot, or -1 after it loses focus; SetTab restores focus to it when the
	/// upgrades tab is reopened.
	/// </summary>
	private int selectedUpgradeSlotIndex = -1;
	/// <summary>
	/// Last focused equip slot, or -1 after it loses focus; SetTab restores focus to it when the
	/// equipment tab is reopened.
	/// </summary>
	private int selectedEquipSlotIndex = -1;

	public Transform changeEquipBtn;
	public UILabel labelUnequip;

	/// <summary>
	/// Item id whose inventory tooltip is waiting to be shown; set in onSelectItem_listInv and
	/// consumed and cleared by the next Update.
	/// </summary>
	private string queueTooltip_itemId;

	/// <summary>
	/// While the upgraded-item browser is open every key press is reported as handled, so the base
	/// form never sees it; otherwise the base form decides.
	/// </summary>
	public override bool OnKeyPressed(){
		Debug.Log ("bbb");
		if (this.isShowingUpgradedItems) {
			Debug.Log("aaa");
			return true;	
		}
		if (base.OnKeyPressed ()) {
			return true;	
		}
		return false;
	}

	/// <summary>
	/// Switches between the equipment and upgrades tabs and moves focus into the new tab. The
	/// inactive tab header fades to 0.3 alpha and the active one to full alpha over 0.2 seconds,
	/// only the active group stays enabled, and every active slot of the other tab is deselected.
	/// Focus goes to the slot remembered for the tab, or to slot 0 when none is remembered.
	/// </summary>
	public void SetTab(InventoryForm tab){
		
		// The remembered selection for this screen is cleared so that the explicit focus set below
		// wins.
		if (GUIManager.instance.lastSelectedGUIObjects.ContainsKey( SCREEN.Character )) {
			GUIManager.instance.lastSelectedGUIObjects[SCREEN.Character] = null;
		}
		
		this.crTab = tab;
		GameObject unactiveTab = tab == InventoryForm.EQUIPMENTS ? upgradesTab : equipmentsTab;
		GameObject activeTab   = tab == InventoryForm.EQUIPMENTS ? equipmentsTab : upgradesTab ;
		TweenAlpha.Begin( unactiveTab, 0.2f, 0.3f ); 
		TweenAlpha.Begin( activeTab, 0.2f, 1f );

		GameObject unactiveGroup = tab == InventoryForm.EQUIPMENTS ? upgradesGroup : equipmentsGroup ;
		GameObject activeGroup = tab == InventoryForm.EQUIPMENTS ? equipmentsGroup : upgradesGroup;
		unactiveGroup.SetActive( false );
		activeGroup.SetActive( true );

		if (tab == InventoryForm.EQUIPMENTS) {

			// Leaving the upgrades tab ends any running upgrade tutorial by finishing all five of
			// its steps, whichever one was current.
			if(ScreenCharacter.instance.playingTutorial){
				TutorialManager.instance.FinishStep("upgradeHead", "");
				TutorialManager.instance.FinishStep("upgradeBody", "");
				TutorialManager.instance.FinishStep("upgradeArm", "");
				TutorialManager.instance.FinishStep("upgradeCape", "");
				TutorialManager.instance.FinishStep("upgradeFeet", "");
				ScreenCharacter.instance.playingTutorial = false;
			}
			this.upgradeItemInfo.gameObject.SetActive( false );
			foreach( ButtonBase btnBase in this.upgradeButtonSlots ){
				if( btnBase.gameObject.activeSelf ){
					btnBase.OnSelect( false );
				}
			}
			int focusedSlotIndex = 0;
			if( this.selectedEquipSlotIndex >= 0 ){
				focusedSlotIndex = this.selectedEquipSlotIndex;
			}
			this.equipButtonSlots[ focusedSlotIndex ].OnSelect( true );
			GUIManager.instance.selectedGUIObject = this.equipButtonSlots[ focusedSlotIndex ];

		} else {
			TutorialManager.instance.FinishStep("2a", "");
			TutorialManager.instance.FinishStep("2b", "");
			// The upgrade tutorial starts on the first visit only: it needs "Inven" already guided
			// and "UpgradeItem" not yet guided, and adding "UpgradeItem" stops it from starting
			// again.
			if( !ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString( "UpgradeItem" )
			   && ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString( "Inven" ) ){
				TutorialManager.instance.InitTutorial("upgradeHead");
				ScreenCharacter.instance.playingTutorial = true;
				TutorialManager.instance.crStep = "upgradeHead";
				ConfigManager.InventoryPlayerConfig["guidedObjects"].Add("UpgradeItem");
			}

			ScreenCharacter.instance.ShowTooltipChar(null, Vector3.zero, false);

			foreach( ButtonBase btnBase in this.equipButtonSlots ){
				if( btnBase.gameObject.activeSelf ){
					btnBase.OnSelect( false );
				}
			}
			int focusedSlotIndex = 0;
			if( this.selectedUpgradeSlotIndex >= 0 ){
				focusedSlotIndex = this.selectedUpgradeSlotIndex;
			}
			this.upgradeButtonSlots[ focusedSlotIndex ].OnSelect( true );
			GUIManager.instance.selectedGUIObject = this.upgradeButtonSlots[ focusedSlotIndex ];

		}
		
	}

	/// <summary>
	/// Clears the focused equip slot's item id, but only at the base room. The check is "&gt; 0",
	/// so slot 0 is never cleared here and nothing happens when no equip slot has focus (-1).
	/// </summary>
	public void Unequip(){	
		if (Room.instance.roomGen.roomId != "Base") {
			FormPopUp.show("Can only change equipment at base.", null, "Back");		
			return;				
		}

		int focusedSlotIndex = this.focusedEquipSlotIndex;
		if( focusedSlotIndex > 0 ){
			ConfigManager.InventoryPlayerConfig["equipped"][focusedSlotIndex] = "";
			if( ConfigManager.instance.OnPlayerEquipChange != null ){
				ConfigManager.instance.OnPlayerEquipChange();
			}
			this.refresh();
			// refresh re-applies the tab and can move focus, so focus is put back on the emptied
			// slot afterwards.
			GUIManager.instance.selectedGUIObject = this.equipButtonSlots[ focusedSlotIndex ];
		}
	}
	
	/// <summary>
	/// One-time wiring, which must run before the form is used. Slot i gets listIndex i and
	/// equipType (EquipType)i, so the order of both slot arrays has to match the EquipType values,
	/// and each slot's click and select events go to this form. It also hooks the inventory list
	/// events and the controls-change event. It ends by hiding the upgrade info and skill tip and
	/// opening the equipment tab.
	/// </summary>
	public override void firstTimeInit ()
	{ 
		base.firstTimeInit ();

		for( int i = 0 ; i < this.equipButtonSlots.Length ; i++ ){								
			this.equipButtonSlots [ i ].listIndex = i;
			this.equipButtonSlots [ i ].parent = this;
			this.equipButtonSlots [ i ].equipType = (EquipType)i;
			UIEventListener.Get (this.equipButtonSlots[i].gameObject).onClick = this.onClick_btnSlot;
			UIEventListener.Get (this.equipButtonSlots[i].gameObject).onSelect = this.onSelect_btnSlot;
		}	

		KeyManager.instance.onControlsChange += this.updateControlLabels;
		this.listInv.onSelectItem += this.onSelectItem_listInv;
		this.listInv.onToggleItem += this.onToggleItem_listInv;
		this.listInv.processKey += this.processKey_listInv;

		// The list fades in from alpha 0 to 1 over 0.3 seconds; it starts fully hidden, and
		// closeListInv plays the same tween in reverse.
		this.twnAlphaListInv = this.listInv.gameObject.GetOrAddComponent<TweenAlpha>();
		this.twnAlphaListInv.duration = 0.3f;
		this.twnAlphaListInv.from = 0.0f;
		this.twnAlphaListInv.to = 1.0f;
		this.listInv.widget.alpha = 0.0f;
		this.isListInvShown = false;
		this.twnAlphaListInv.ResetToBeginning();

		btnHelp.buttonName = "Interact";
		btnHelp.actionName = ConfigManager.GetGUIString("help");
		btnDetails.actionName = "Details";
		btnDetails.buttonName = "Attack";

		for( int i = 0 ; i < this.upgradeButtonSlots.Length ; i++ ){								
			this.upgradeButtonSlots [ i ].listIndex = i;
			this.upgradeButtonSlots [ i ].parent = this;
			this.upgradeButtonSlots [ i ].equipType = (EquipType)i;
			UIEventListener.Get (this.upgradeButtonSlots[i].gameObject).onClick = this.onClick_upgradeBtnSlot;
			UIEventListener.Get (this.upgradeButtonSlots[i].gameObject).onSelect = this.onSelect_upgradeBtnSlot;
		}			

		// Every child of skillsGroup is a skill button that shows the skill tip while it has
		// focus.
		for (int i = 0; i < this.skillsGroup.transform.childCount; i++) {
			ButtonBase btnSkill = this.skillsGroup.GetChild( i ).GetComponent<ButtonBase>();
			UIEventListener.Get (btnSkill.gameObject).onSelect = this.onSelect_SkillSlot;
		}	

		this.upgradeItemInfo.gameObject.SetActive( false );	
		this.skillTip.gameObject.SetActive( false );
		SetTab ( InventoryForm.EQUIPMENTS );
	}
	
	/// <summary>
	/// Queues the tooltip for the selected inventory entry instead of showing it here; Update shows
	/// it on the next frame. An index that is negative, past the end of the data or on a null entry
	/// hides the tooltip instead.
	/// </summary>
	private void onSelectItem_listInv(){		
		if(this.listInv.selectedIndex >= 0 
		   && this.listInv.data != null 
		   && this.listInv.data.Count > this.listInv.selectedIndex 
		   && this.listInv.data[ this.listInv.selectedIndex ] != null ){
			queueTooltip_itemId = this.listInv.data[ this.listInv.selectedIndex ]["itemId"].ToString();
		} else {
			ScreenCharacter.instance.ShowTooltipInv( null, Vector3.zero, true);
		}			
	}

	/// <summary>
	/// Toggling an inventory entry equips it into the slot chosen by selectedButtonIndex; indices
	/// past the end of the data and null entries are ignored.
	/// </summary>
	private void onToggleItem_listInv( int index, int oldIndex ){		
		if (this.listInv.data.Count - 1 < index || this.listInv.data [index] == null) {
			return;	
		}
		string selectedItemId = this.listInv.data [index] ["itemId"].ToString();
		this.equip ( selectedItemId );		
	}

	/// <summary>
	/// Shows the skill tip on the focused skill button and hides it when focus leaves. The button
	/// data holds skillId and level; GetUpgradeSkillValue turns them into a number that fills the
	/// first format placeholder of the skill's description, and the tip's background sprite is
	/// sized to the label's width.
	/// </summary>
	private void onSelect_SkillSlot( GameObject go, bool state ){

		if( !state ){
			this.skillTip.gameObject.SetActive( false );
			return;		
		} else {
			this.skillTip.gameObject.SetActive( true );
		}

		ButtonBase btnBase = go.GetComponent<ButtonBase>();
		string skillId = (string)btnBase.data["skillId"];
		int level = (int)btnBase.data["level"];

		this.skillTip.transform.position = btnBase.transform.position;
		float value = ConfigManager.GetUpgradeSkillValue( skillId, level );
		string textDesc = string.Format( (string)ConfigManager.DescConfig["upgradeSkills"][ skillId ], value );
		UILabel label = this.skillTip.GetComponentInChildren<UILabel>();
		label.text = textDesc;
		this.skillTip.GetComponentInChildren<UISprite>().width = label.width;
	}

	/// <summary>
	/// Upgrades the item in the clicked slot. Nothing happens during the tutorial, while the
	/// browser is open, or at max level. The first click only reveals the cost, and a later click
	/// pays. The canUpgrade, enoughCoin and upgradedMaxLevel flags come from the last ShowItemInfo
	/// call, so the slot must have been focused (onSelect_upgradeBtnSlot) before it is clicked.
	/// </summary>
	public void onClick_upgradeBtnSlot( GameObject go ){	

		if (ScreenCharacter.instance.playingTutorial || isShowingUpgradedItems)
			return;
		
		ButtonBase btnBase = go.GetComponent<ButtonBase>();

		if (upgradedMaxLevel) {
			return;	
		}
		// first focus
		if( !this.upgradeItemInfo.costGroup.gameObject.activeSelf ){
			// The cost group being hidden means this is the first click since the last refresh or
			// focus, because refresh hides the cost group again.
			this.upgradeItemInfo.ShowCostGroup(true);
			SoundManager.Play3dSound( SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/GUI_SFX/UI_move", false );
			return;	
		}

		// lack of materials
		if( !this.canUpgrade ){
			// When coins are short, the fail sound plays and the cost text flashes by restarting
			// its alpha tween. At max level nothing happens, because that case already returned
			// above.
			if( !this.enoughCoin ){	
				SoundManager.Play3dSound( SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/GUI_SFX/UI_fail", false );
				TweenAlpha twnAlpha = this.upgradeItemInfo.costText.GetComponent<TweenAlpha>();
				twnAlpha.ResetToBeginning();
				twnAlpha.PlayForward();
			}
			return;	
		}

		LitJson.JsonData btnData = btnBase.data;
		string itemType = (string)btnData["itemType"];
		string itemId = (string)btnData["itemId"];

		// Each item type maps to an ordered chain of item ids, and the item's position in that
		// chain decides what it turns into once it reaches its last level.
		LitJson.JsonData upgradeItemIds = ConfigManager.upgradesConfig[itemType];
		int itemIndex = upgradeItemIds.GetIndexByKey( itemId );
		int level = (int)btnData["level"];
				
		int cost = ConfigManager.GetUpgradeCostById( itemType, btnData, level );		
		string nextItem = itemId;
		
		// SetUseGold is given the negative cost; the inventory changes only when it returns true.
		if( GameManager.instance.SetUseGold( -cost ) ){
			
			SoundManager.Play3dSound( SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/GUI_SFX/UI_select", false );
			
			// update playerInventory
			int levelCount = ConfigManager.GetUpgradeValueById( btnData, "levelCount" );
			// Within an item the level rises by one. At levelCount the item becomes the next id in
			// the chain at level 1. Example: levelCount 5, level 5 on chain index 0 gives chain
			// index 1 at level 1, with a particle effect, the upgrade sound and a side-quest
			// update.
			int newLevel = level + 1;
			if( level == levelCount ){
				newLevel = 1;				
				nextItem = upgradeItemIds.GetKeyByIndex( itemIndex + 1 );
				this.upgradeItemInfo.GetComponentInChildren<ParticleSystem>().Play();
				QuestManager.instance.UpdateSideQuests(nextItem, itemType, 1);
				SoundManager.Play3dSound( SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/GUI_SFX/UI_upgrade", false );
			}

			// The type's inventory entry is replaced with a new object that holds only the
			// resulting item and its level, so any earlier item of this type is dropped from the
			// inventory.
			LitJson.JsonData newInventory = new LitJson.JsonData();
			
			LitJson.JsonData itemDataInInventory = new LitJson.JsonData();
			
			itemDataInInventory["level"] = newLevel;
			
			newInventory[nextItem] = itemDataInInventory;
			
			
			// The type name is parsed into an EquipType value, and that value's number is the slot
			// index in both "equipped" and "equippedVisual". The new item is written into both
			// slots, so the character also shows the newly upgraded item.
			EquipType slotIndex = (EquipType)Enum.Parse( typeof(EquipType), itemType );
			
			ConfigManager.InventoryPlayerConfig["inventory"][itemType] = newInventory;
			ConfigManager.InventoryPlayerConfig["equipped"][ (int)slotIndex ] = nextItem;
			ConfigManager.InventoryPlayerConfig["equippedVisual"][ (int)slotIndex ] = nextItem;
			
			ConfigManager.savePlayerInventory();

			if( ConfigManager.instance.OnPlayerEquipChange != null )
				ConfigManager.instance.OnPlayerEquipChange();

			TweenScale tw = this.upgradeBtn.GetComponent<TweenScale>();
			tw.ResetToBeginning();			
			tw.PlayForward();				
					
			this.refresh();
		}
	}

	/// <summary>
	/// On losing focus, hides the upgrade info and forgets the slot. On gaining focus, fills the
	/// info panel, rebuilds the upgraded-icon column for the slot's item, and remembers the slot
	/// for SetTab.
	/// </summary>
	public void onSelect_upgradeBtnSlot(GameObject go , bool state){
		if (!state) {
			this.upgradeItemInfo.gameObject.SetActive( false );	
			this.selectedUpgradeSlotIndex = -1;
		}

		if (state) {
			ButtonBase btnBase = go.GetComponent<ButtonBase> ();

			string selectedItemId = null;
			if( btnBase.data != null ){
				selectedItemId = btnBase.data["itemId"].ToString();
			}

			ShowItemInfo(btnBase);
			InitUpgradedItemIcons((string)btnBase.data["itemId"], (string)btnBase.data["itemType"] );
			this.selectedUpgradeSlotIndex = btnBase.listIndex;

		}
	}

	/// <summary>
	/// Writes itemId into the equip slot chosen by _selectedButtonIndex (set through
	/// onClick_btnSlot), raises the change event, updates achievements, saves and refreshes.
	/// Outside the base room it shows a popup and returns false; the equip sound still plays first.
	/// </summary>
	public bool equip( string itemId ){
		SoundManager.Play3dSound( SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/GUI_SFX/UI_equip", false );
		 
		if (Room.instance.roomGen.roomId != "Base") {
			FormPopUp.show("Can only change equipment at base.", null, "Back");		
			return false;				
		}

		ConfigManager.InventoryPlayerConfig["equipped"][ this._selectedButtonIndex ] = itemId;
		if( ConfigManager.instance.OnPlayerEquipChange != null )
			ConfigManager.instance.OnPlayerEquipChange();

		// Each distinct item type equipped is recorded once in "UsedEquipmentType", and the
		// achievement is updated with the number of distinct types so far.
		if( ConfigManager.achievementsData["currentAchievements"].ContainsKey("ChangeAllTypeOfEquipmentForThe1sttime") ){
			string itemType = ConfigManager.GetItemType( itemId );
			if( !ConfigManager.InventoryPlayerConfig["UsedEquipmentType"].ContainsString( itemType ) ){
				ConfigManager.InventoryPlayerConfig["UsedEquipmentType"].Add( itemType );
				ConfigManager.SaveAchievementsData();
			}
			int count = ConfigManager.InventoryPlayerConfig["UsedEquipmentType"].Count;
			AchievementManager.instance.UpdateAchievement("ChangeAllTypeOfEquipmentForThe1sttime", 1, count);
		}

		if( ConfigManager.achievementsData["currentAchievements"].ContainsKey("UseAllFourWeaponTypeForThe1stTime") ){
			string itemType = ConfigManager.GetItemType( itemId );
			if( itemType == "weapon" ){
				// The weapon type is read from the character's first current equip id after the
				// change event has been raised, and each new weapon type is recorded once in
				// "UsedWeaponType".
				string weaponType = ConfigManager.GetEquipmentConfig( Character.instance.characterEquiment.currentEquipIds[0] )["weaponType"].ToString();
				if( !ConfigManager.InventoryPlayerConfig["UsedWeaponType"].ContainsString( weaponType ) ){
					ConfigManager.InventoryPlayerConfig["UsedWeaponType"].Add( weaponType );
					ConfigManager.SaveAchievementsData();
				}
				int count = ConfigManager.InventoryPlayerConfig["UsedWeaponType"].Count;
				AchievementManager.instance.UpdateAchievement("UseAllFourWeaponTypeForThe1stTime", 1, count);
			}
		}

		ConfigManager.savePlayerInventory();
		this.refresh();

		return true;
	}

	/// <summary>
	/// Escape or the Technique button closes the inventory list: focus returns to the slot that
	/// opened it, the slot is untoggled and this form stops taking priority key input. Returns true
	/// only when it handled the key.
	/// </summary>
	private bool processKey_listInv(){
		if( Input.GetKeyDown( KeyCode.Escape ) || KeyManager.GetButtonDown( "Technique" ) ){
			GUIManager.instance.selectedGUIObject = this.equipButtonSlots[ this.selectedButtonIndex ];
			this.equipButtonSlots[ this.selectedButtonIndex ].isToggled = false;			
			GUIManager.instance.topPriorityKeyProcessor = null;
			this.closeListInv();
			SoundManager.Play3dSound( SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/GUI_SFX/UI_fail", false );
			return true;				
		}
		return false;
	}


	/// <summary>
	/// Flag for whether the inventory list is meant to be open; firstTimeInit and closeListInv set
	/// it to false.
	/// </summary>
	public bool isListInvShown;

	public Vector3 formInvPlayer_posOpen;
	public Vector3 formInvPlayer_posClose;

	/// <summary>
	/// Hides the inventory list by reversing the fade-in tween, or at once when instantly is true.
	/// An instant close leaves a list that is not fully shown (alpha under 1) untouched. In both
	/// cases the item colliders are turned off and the inventory tooltip is hidden.
	/// </summary>
	public void closeListInv( bool instantly = false ){
		if (this.listInv.widget.alpha < 1 && instantly)
			return;
		if( instantly ){
			this.listInv.widget.alpha = 0f;		
		} else {
			twnAlphaListInv.PlayReverse();		
		}
		this.isListInvShown = false;	
		this.listInv.SetAllItemCollliders(false);
		ScreenCharacter.instance.ShowTooltipInv(null, Vector3.zero, true);
	}

	public CustomButton btnChangeAppearance;

	/// <summary>
	/// Rewrites the unequip hint with the key bound to "Attack" and refreshes the details button;
	/// called on every controls change.
	/// </summary>
	public void updateControlLabels(){
		if( this.labelUnequip != null )
			this.labelUnequip.text = "[" + KeyManager.getKeyValue( "Attack" ).ToString() + "] Unequip";
		btnDetails.UpdateCurrentKey();
	}

	/// <summary>
	/// Enlarges the shared gold display and moves it down for this screen, and places the character
	/// view at its closed position. A full refresh is deferred to the next Update, and the
	/// upgraded-item browser is closed.
	/// </summary>
	protected override void OnEnable(){
		base.OnEnable();
        
	    GameManager.instance.uIIngame.goldGroup.GetComponent<UIPanel>().depth = 10;        
        GameManager.instance.uIIngame.goldGroup.localPosition = Vector3.down * 915;
        GameManager.instance.uIIngame.goldGroup.FindChild("GoldIcon").localScale = new Vector3(1.5f, 1.5f, 1f);
		foreach( UILabel label in GameManager.instance.uIIngame.goldGroup.GetComponentsInChildren<UILabel>() ){
		    // "GoldTextPlus" is tested before "GoldText" because it also contains "GoldText" and
		    // would otherwise get the wrong font size.
		    if( label.gameObject.name.Contains( "GoldTextPlus" ) ){
                label.GetComponent<UILabel>().fontSize = 36;
            }
            else if( label.gameObject.name.Contains( "GoldText" ) ){
		        label.GetComponent<UILabel>().fontSize = 39;
            }
		    
		}

		ScreenCharacter.instance.transform.localPosition = formInvPlayer_posClose;

		this.refreshNextFrame = true;
		this.ShowUpgradedItems( false );
	}

	/// <summary>
	/// Undoes what OnEnable did to the gold display, returning it to y -31, scale 1 and the smaller
	/// font sizes. It also finishes the movement and upgrade tutorial steps, closes the inventory
	/// list at once and deselects the focused equip slot, so the screen reopens clean. The browser
	/// is closed before base.OnDisable runs.
	/// </summary>
	protected override void OnDisable(){
		Debug.Log("DISABLE");
		this.ShowUpgradedItems( false );
		base.OnDisable();
        
        GameManager.instance.uIIngame.goldGroup.localPosition = Vector3.down * 31;
        GameManager.instance.uIIngame.goldGroup.FindChild("GoldIcon").localScale = new Vector3(1f, 1f, 1f);
        foreach (UILabel label in GameManager.instance.uIIngame.goldGroup.GetComponentsInChildren<UILabel>()) {
            if (label.gameObject.name.Contains("GoldTextPlus")) {
                label.GetComponent<UILabel>().fontSize = 24;
            }
            else if (label.gameObject.name.Contains("GoldText")) {
                label.GetComponent<UILabel>().fontSize = 26;
            }

        }
		
		TutorialManager.instance.FinishStep("glideTut", "");
		TutorialManager.instance.FinishStep("doubleJumpTut","");
		TutorialManager.instance.FinishStep("dashTut","");

		if( ScreenCharacter.instance.playingTutorial ){
			TutorialManager.instance.FinishStep("upgradeHead", "");
			TutorialManager.instance.FinishStep("upgradeBody","");
			TutorialManager.instance.FinishStep("upgradeArm","");
			TutorialManager.instance.FinishStep("upgradeCape","");
			TutorialManager.instance.FinishStep("upgradeFeet","");
			ScreenCharacter.instance.playingTutorial = false;
		}

		// soft reset
		this.closeListInv( true ); 


		int focusedSlotIndex = this.focusedEquipSlotIndex; 
		if( focusedSlotIndex >= 0 ){
			this.equipButtonSlots[ focusedSlotIndex ].OnSelect( false );
		}				
		
		TutorialManager.instance.FinishStep("3e", "");
	}

	/// <summary>
	/// Index of the equip slot that holds global GUI focus, found by a linear search, or -1 when
	/// focus is elsewhere.
	/// </summary>
	public int focusedEquipSlotIndex{
		get{
			for( int i = 0; i < equipButtonSlots.Length ; i ++){
				if( this.equipButtonSlots[ i ] == GUIManager.instance.selectedGUIObject ){
					return i;
				}
			}
			return -1;
		}
	}

	
	/// <summary>
	/// Same search over the upgrade slots; renderSkills uses it to refresh the info panel of the
	/// focused upgrade slot.
	/// </summary>
	public int focusedUpgradeSlotIndex{
		get{
			for( int i = 0; i < upgradeButtonSlots.Length ; i ++){
				if( this.upgradeButtonSlots[ i ] == GUIManager.instance.selectedGUIObject ){
					return i;
				}
			}
			return -1;
		}
	}

	/// <summary>
	/// Backing field for selectedButtonIndex; equip writes into this slot index, and -1 means no
	/// slot is open.
	/// </summary>
	public int _selectedButtonIndex = -1;

	/// <summary>
	/// On focus, shows the item tooltip beside the slot, on the side given by whether the slot sits
	/// left of centre, and moves the change-equip button level with the slot, 295 units lower when
	/// the slot holds an item. On losing focus, hides both and forgets the slot.
	/// </summary>
	public void onSelect_btnSlot( GameObject go, bool state ){
		if( state ){
			ButtonBase btnBase = go.GetComponent<ButtonBase>();

			string selectedItemId = null;
			if( btnBase.data != null ){
				selectedItemId = btnBase.data["itemId"].ToString();
			}
			ScreenCharacter.instance.ShowTooltipChar( selectedItemId, go.transform.position, go.transform.localPosition.x < 0);

			this.changeEquipBtn.gameObject.SetActive( true );
			Vector3 editPos = this.changeEquipBtn.transform.localPosition;
			if( selectedItemId == null )
				editPos.y = btnBase.transform.localPosition.y;
			else
				editPos.y = btnBase.transform.localPosition.y - 295;
			this.changeEquipBtn.transform.localPosition = editPos;

			this.selectedEquipSlotIndex = btnBase.listIndex;
		} else {
			ScreenCharacter.instance.tooltipChar.gameObject.SetActive( false );
			this.changeEquipBtn.gameObject.SetActive( false );
			this.selectedEquipSlotIndex = -1;
		}
	}

	/// <summary>
	/// Clicking an equip slot opens the inventory picker for that slot through the
	/// selectedButtonIndex setter.
	/// </summary>
	public void onClick_btnSlot( GameObject go ){
		ButtonBase btnBase = go.GetComponent<ButtonBase>();
		int index = btnBase.listIndex;
		this.selectedButtonIndex = index;	
	}
	
	/// <summary>
	/// Fills every slot once when the form starts and sets the change-appearance button's labels.
	/// </summary>
	protected override void Start ()
	{
		base.Start ();
		refresh ();

		this.btnChangeAppearance.buttonName = "Attack";
		this.btnChangeAppearance.actionName = ConfigManager.GetGUIString("changeAppearance");
	}


	/// <summary>
	/// Rebuilds the whole screen from the player inventory config in a fixed order: stats, equip
	/// slots, upgrade slots, skill grid. It then hides the cost group, so the next upgrade click
	/// only reveals the cost again, and re-applies the current tab once started, which moves focus.
	/// Inactive slots are skipped, and an empty slot is rendered with null data.
	/// </summary>
	public void refresh(){ 
		GUIObject lastSelectedGUIObject = GUIManager.instance.selectedGUIObject; 
		this.showStats();

		LitJson.JsonData listEquips = ConfigManager.ItemIdsToItemDatas(ConfigManager.InventoryPlayerConfig["equipped"]);

		for (int i = 0; i < listEquips.Count; i++) {	
			if( !this.equipButtonSlots[i].gameObject.activeSelf ) continue;

			if( listEquips[i] == null ){	
				equipButtonSlots[i].data = null;
				equipButtonSlots[i].render (equipButtonSlots[i].data);
			} else {	
				equipButtonSlots[i].data = listEquips[i];
				// An item without an icon, or with an empty one, uses its own item id as the
				// sprite name.
				if (!equipButtonSlots[i].data.ContainsKey ("icon") || string.IsNullOrEmpty (equipButtonSlots[i].data["icon"].ToString ())) {
					equipButtonSlots[i].data["icon"] = listEquips[i]["itemId"].ToString ();	
				}

				// The slot label is the localized GUI string for the item's type with its first
				// letter capitalized.
				string slotName = ((string)equipButtonSlots[i].data["type"]).ToUpperFirstLetter();
				if( equipButtonSlots[i].gameObject.activeSelf ) 
					equipButtonSlots[i].render(equipButtonSlots[i].data);
				equipButtonSlots[i].label.text = ConfigManager.GetGUIString(slotName);
			}			

		}

		this.renderUpgradeBtns ();
		this.renderSkills ();
		this.upgradeItemInfo.ShowCostGroup( false );
		if( this.isStarted ){
			if (this.crTab == InventoryForm.EQUIPMENTS) {
				SetTab(InventoryForm.EQUIPMENTS);
			} else {
				SetTab(InventoryForm.UPGRADES);			
			}
		}

		// selectedItemType stays empty until an upgrade slot has been focused; after that the icon
		// column is rebuilt from the type's visual item, because the itemId passed is null.
		if( !string.IsNullOrEmpty( this.selectedItemType ) )
			InitUpgradedItemIcons( null, this.selectedItemType );
	}

	/// <summary>
	/// Fills upgrade slot i from the i-th type key of upgradesConfig, so slot order must match the
	/// config key order. The equipped item for the type is looked up through the EquipType slot
	/// index, and its config entry is copied through a JSON round trip so that adding level, itemId
	/// and itemType does not change the shared config. The type's inventory must hold an entry with
	/// a level for the equipped id.
	/// </summary>
	private void renderUpgradeBtns(){
		GUIObject lastSelectedGUIObject = GUIManager.instance.selectedGUIObject; 
		this.showStats();
		LitJson.JsonData upgradeItems = ConfigManager.upgradesConfig;
		for (int i = 0; i < upgradeItems.Count; i++) {	
			string name = upgradeItems.GetKeyByIndex( i );
			EquipType slotIndex = (EquipType)Enum.Parse( typeof(EquipType), name );
			string itemIdEquiped = (string)ConfigManager.InventoryPlayerConfig["equipped"][ (int)slotIndex ];
			LitJson.JsonData itemData = upgradeItems[name][itemIdEquiped];
			upgradeButtonSlots[i].data = LitJson.JsonMapper.ToObject( itemData.ToJson() );

			int levelById = (int)ConfigManager.InventoryPlayerConfig["inventory"][name][itemIdEquiped]["level"];
			upgradeButtonSlots[i].data["level"] = levelById;
			upgradeButtonSlots[i].data["itemId"] = itemIdEquiped;
			upgradeButtonSlots[i].data["itemType"] = name;

			if( upgradeButtonSlots[i].gameObject.activeSelf )
				upgradeButtonSlots[i].render( upgradeButtonSlots[i].data );
		}
	}

	/// <summary>
	/// Sums skill levels from every type's equipped upgrade item and from every equip slot's data,
	/// then lays out one button per owned skill in config key order. On every call after the first,
	/// skills that are new or whose level rose get a particle burst, and another refresh is
	/// scheduled for the next frame.
	/// </summary>
	private void renderSkills(){
		
		List<int> idxNewSkill = null;
		Dictionary<string, int> lastItemSkills = null;
		if( this.itemSkills == null ){
			this.itemSkills = new Dictionary<string, int>();
		} else {
			idxNewSkill = new List<int>();
			lastItemSkills = new Dictionary<string, int>();
			foreach( string key in this.itemSkills.Keys ){
				lastItemSkills.Add(key, itemSkills[key]);
			}
			this.itemSkills.Clear();
		}
		
		// The equipped upgrade item's skills are added to the skill totals here; only levels above
		// zero count.
		LitJson.JsonData upgradeItems = ConfigManager.upgradesConfig;
		for (int i = 0; i < upgradeItems.Count; i++) {	
			string name = upgradeItems.GetKeyByIndex( i );
			EquipType slotIndex = (EquipType)Enum.Parse( typeof(EquipType), name );
			string itemIdEquiped = (string)ConfigManager.InventoryPlayerConfig["equipped"][ (int)slotIndex ];
			LitJson.JsonData itemData = upgradeItems[name][itemIdEquiped];
			int levelById = (int)ConfigManager.InventoryPlayerConfig["inventory"][name][itemIdEquiped]["level"];

				// skills
				if( itemData.ContainsKey( "skills" ) ){					
					LitJson.JsonData skillData =  itemData["skills"];
					foreach( string key in ((IDictionary)skillData).Keys ){
						int skillLevel = (int)skillData[ key ];
						if( skillLevel > 0 ){
							if( itemSkills.ContainsKey( key ) ){
								itemSkills[key] += skillLevel;
							} else {
								itemSkills[key] = skillLevel;					
							}
						}
					}
				}
		}

		// Skills listed in the equip slots' item data are added to the same totals, so a skill on
		// both an upgrade item and an equip item ends up with the sum of the two.
		foreach( ButtonBase btn in this.equipButtonSlots ){
			LitJson.JsonData itemData = btn.data;
			if( itemData == null ) continue;

			// skills
			if( itemData.ContainsKey( "skills" ) ){					
				LitJson.JsonData skillData =  itemData["skills"];
				foreach( string key in ((IDictionary)skillData).Keys ){
					int skillLevel = (int)skillData[ key ];
					if( skillLevel > 0 ){
						if( itemSkills.ContainsKey( key ) ){
							itemSkills[key] += skillLevel;
						} else {
							itemSkills[key] = skillLevel;					
						}
					}
				}
			}
		}

		// count walks every key in the skill config, owned or not, while idxInList counts only the
		// buttons used; slot borders and row breaks follow the config position, not the number of
		// owned skills.
		int count = 0;
		int idxInList = 0;

		// Resizing
		UIGrid grid = this.skillsGroup.GetComponent<UIGrid>();
		int row = 0;
		int rowCount = -1;
		Transform prevT = null;
		foreach( string key in ((IDictionary)ConfigManager.upgradeSkillsConfig).Keys ){
			if( this.itemSkills.ContainsKey( key ) ){
				
				// row grows by one whenever an owned skill falls in a higher config row than the
				// last one, so config rows with no owned skill leave no gap. Example with four
				// columns: owning keys 1, 2 and 6 puts 1 and 2 in row 0 and key 6 in row 1.
				if( rowCount == -1 ){
					rowCount = count / skillColumn;	
				}
				if( count / skillColumn > rowCount ){
					row ++;
					rowCount = count / skillColumn;
				}

				Transform st = this.skillsGroup.GetChild( idxInList );
				st.gameObject.SetActive( true );

				// The first time any skill is shown, the "3e" tutorial starts, and it is marked as
				// guided so that it runs only once.
				if( !ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString("FirstSkill") ){
					TutorialManager.instance.InitTutorial("3e");					
					ConfigManager.InventoryPlayerConfig["guidedObjects"].Add("FirstSkill");					
				}
				
				ButtonBase btn = st.GetComponent<ButtonBase>();
				LitJson.JsonData btnData = new LitJson.JsonData();
				
				btnData["skillId"] = key;
				btnData["level"] = this.itemSkills[key];
				btnData["label"] = this.itemSkills[key];
				btnData["icon"] = "upgade_skill_icon_" + key;

				// The first time glide, doubleJump or dash appears, any open movement tutorial is
				// finished and the one for this skill starts, and the skill is marked as guided so
				// that this happens once per skill.
				if( key.In( "glide", "doubleJump", "dash" ) ){
					if( !ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString(key+"Tut") ){
						TutorialManager.instance.FinishStep("glideTut", "");
						TutorialManager.instance.FinishStep("doubleJumpTut", "");
						TutorialManager.instance.FinishStep("dashTut", "");
						TutorialManager.instance.InitTutorial(key+"Tut");					
						ConfigManager.InventoryPlayerConfig["guidedObjects"].Add(key+"Tut");					
					}
				}
				
				btn.data = btnData;

				// The first owned skill of each config row starts at x 0 and y -row * cellHeight,
				// and each next one sits one cellWidth to the right of the previous button; prevT
				// is cleared after every skillColumn config keys.
				if( prevT == null ){
					((ButtonBase)btn).transform.localPosition = new Vector3( 0f, -row * grid.cellHeight, 0f );
					
				} else {
					((ButtonBase)btn).transform.localPosition = prevT.transform.localPosition + Vector3.right * grid.cellWidth;
				}
				prevT = ((ButtonBase)btn).transform;
				
				// slot border
				UISprite slotIconSprite = ((ButtonBase)btn).transform.FindChild( "SlotIcon" ).GetComponent<UISprite>();
				// The border colour comes from the key's config row. Example: config index 6 with
				// four columns gives 6 / 4 = 1, the second colour.
				int keyIdx = ConfigManager.upgradeSkillsConfig.GetIndexByKey(key);
				string color = SKILL_SLOT_COLOR[ keyIdx / skillColumn ]; 
				slotIconSprite.spriteName = "upgade_skill_slot_" + color;
				
				btn.render( btn.data );
				// A skill is counted as new when it was missing from the last build or its level
				// rose; refreshNextFrame makes the next Update rebuild again.
				if( lastItemSkills != null 
				   && idxNewSkill != null ){
					if( !idxNewSkill.Contains(idxInList) ){	
						if( !lastItemSkills.ContainsKey( key ) || lastItemSkills[key] < this.itemSkills[key] ){
							idxNewSkill.Add( idxInList );
							this.refreshNextFrame = true;
						}
					}
				}		

				idxInList ++;
			}
			count ++;
			if( count % skillColumn == 0 ){
				prevT = null;
			}
		}	

		// Skill buttons left over past the owned count are hidden.
		for( int i = idxInList; i < this.skillsGroup.childCount; i++ ){
			this.skillsGroup.GetChild(i).gameObject.SetActive( false );
		}

		Vector3 skillsGroupEditPos = this.skillsGroup.transform.localPosition;
		// Shifts the grid up by half a cell per extra row so the rows stay centred: one row gives
		// 0, two rows give 0.5 * cellHeight.
		skillsGroupEditPos.y = ((row + 1) * 1f - 1f) / 2f  
			* this.skillsGroup.GetComponent<UIGrid>().cellHeight;			
		this.skillsGroup.transform.localPosition = skillsGroupEditPos;
		
		if( this.focusedUpgradeSlotIndex >= 0 ){
			this.ShowItemInfo( upgradeButtonSlots[this.focusedUpgradeSlotIndex] );
		}
		
		// The particle bursts play after the buttons have been placed, on the children at the
		// recorded list positions.
		if( idxNewSkill != null ){
			foreach( int id in idxNewSkill ){
				this.skillsGroup.GetChild( id ).GetComponentInChildren<ParticleSystem>().Play();
			}
		}
	}
	
	/// <summary>
	/// State written by ShowItemInfo and read by the next upgrade click.
	/// </summary>
	private bool canUpgrade = true;
	private bool enoughCoin = true;
	private bool upgradedMaxLevel = false;
	/// <summary>
	/// Fills the upgrade info panel for a slot and sets the upgrade flags. The panel is moved level
	/// with the slot. The icon shows the item chosen for display (equippedVisual), which may differ
	/// from the equipped one. The cost is compared with the "Nuts" quantity in the player
	/// inventory, and the level and health preview follow the item's position in its upgrade chain.
	/// </summary>
	private void ShowItemInfo( ButtonBase btn ){
		this.upgradeItemInfo.gameObject.SetActive( true );	
		
		this.canUpgrade = true;
		this.upgradedMaxLevel = false;
		this.enoughCoin = true;

		Vector3 thisPos = this.upgradeItemInfo.transform.position;
		thisPos.y = btn.transform.position.y;
		this.upgradeItemInfo.transform.position = thisPos;
		
		LitJson.JsonData btnData = btn.data;
		string itemType = (string)btnData["itemType"];
		string itemId = (string)btnData["itemId"];
		
		LitJson.JsonData upgradeItemIds = ConfigManager.upgradesConfig[itemType];
		int itemIndex = upgradeItemIds.GetIndexByKey( itemId );
		
		upgradeItemInfo.itemNameText.text = ConfigManager.GetGUIString( (string)btnData["itemId"] );
				
		int slotIndex = ConfigManager.GetItemSlotIndexByType( itemType );
		this.upgradeItemInfo.icon.spriteName = (string)ConfigManager.InventoryPlayerConfig["equippedVisual"][slotIndex];
			
		// The shown level counts every level of the earlier items in the chain. Example: chain A
		// (levelCount 5), B (5), C with B equipped at level 3 shows Level 8.
		int level = (int)btnData["level"];
		int buyLevel = level;
		foreach( string key in ((IDictionary)ConfigManager.upgradesConfig[itemType]).Keys ){
			if( key == itemId ) break;
			int levelCount = (int)ConfigManager.upgradesConfig[itemType][key]["levelCount"];
			buyLevel += levelCount;
		}
		int health = ConfigManager.GetUpgradeValueById( btnData, "health", level );
		this.upgradeItemInfo.levelText.text = ConfigManager.GetGUIString( "Level" ) + " " + buyLevel;
		this.upgradeItemInfo.healthText.text = "" + health;

		this.upgradeItemInfo.UpdateSkills( btnData["skills"] );
		
		int totalQuantity = ConfigManager.GetItemQuantityInPlayerInv( "Nuts" );			
		int cost = ConfigManager.GetUpgradeCostById( itemType, btnData, level );		
		upgradeItemInfo.costText.text = "" + cost;
		
		// Cost text is yellow when the player has enough and red when not, and a shortfall blocks
		// the upgrade.
		this.enoughCoin = totalQuantity >= cost;
		this.canUpgrade = this.canUpgrade && this.enoughCoin;
        upgradeItemInfo.costText.color = this.enoughCoin ? Color.yellow : Color.red;
		
		// level is max in this item
		int lastLevelCount = ConfigManager.GetUpgradeValueById( btnData, "levelCount" );
		int newLevel = level + 1;
		int newHealth = health;
		
		// At an item's last level the next health comes from the next item in the chain at level
		// 1. On the chain's last item the upgrade is blocked, upgradedMaxLevel is set and the
		// change text shows MAX instead of "+".
		if( level == lastLevelCount ){
			if( itemIndex == upgradeItemIds.Count - 1 ){
				this.canUpgrade = false;
				this.upgradedMaxLevel = true;
			} else {
				newLevel = 1;
				string key = upgradeItemIds.GetKeyByIndex( itemIndex + 1 );	
				LitJson.JsonData data = upgradeItemIds[ key ];
				newHealth = ConfigManager.GetUpgradeValueById( data, "health", newLevel );								
			}		
		} else {
			newHealth = ConfigManager.GetUpgradeValueById( btnData, "health", newLevel );
		}
		
		int changeHealth = newHealth - health;				
		
		if( !this.upgradedMaxLevel ){
			this.upgradeItemInfo.changeText.text = "+" + changeHealth;
		} else {
			this.upgradeItemInfo.changeText.text = ConfigManager.GetGUIString("MAX");	
		}
	}

	/// <summary>
	/// Opening or closing the inventory picker for an equip slot. A negative value closes it: the
	/// previous slot is focused again on the next frame and priority key input is released. Any
	/// previously open slot is untoggled. A value of 0 or more toggles that slot, shows the
	/// inventory screen filtered to equipmentTypes[value] and focuses it next frame.
	/// </summary>
	public int selectedButtonIndex{
		get{
			return this._selectedButtonIndex;
		}
		set{
			int lastOpen = this._selectedButtonIndex;
			this._selectedButtonIndex = value;

			if( this._selectedButtonIndex < 0 ){
				if( lastOpen >= 0 )
					GUIManager.instance.selectOnNextFrameObject = this.equipButtonSlots[ lastOpen ];
				GUIManager.instance.topPriorityKeyProcessor = null;
			}

			if (lastOpen >= 0)
				this.equipButtonSlots[ lastOpen ].isToggled = false;	
			
			if( this._selectedButtonIndex < 0 ){
				return;
			} 

			int index = this._selectedButtonIndex;
			string selectedItemId = null;
			if( equipButtonSlots[ this._selectedButtonIndex ].data != null ){
				selectedItemId = equipButtonSlots[ this._selectedButtonIndex ].data["itemId"].ToString();
			}

			this.equipButtonSlots[ this._selectedButtonIndex ].isToggled = true;
			
			GUIManager.instance.showScreen( SCREEN.Inventory );
			ScreenInventory.instance.isSelectEquipped = true;
			ScreenInventory.instance.renderInventory( ConfigManager.equipmentTypes[index] );		
			GUIManager.instance.selectOnNextFrameObject = ScreenInventory.instance;
		}
	}	

	/// <summary>
	/// Writes the character's stats into the three labels and the stat list. With no arguments (an
	/// empty params array) the current stats are shown. With test equip ids, each non-empty entry
	/// replaces the current equip id in the same slot, the result is computed on GUIManager's
	/// preview equipment, and each stat is coloured against the current one.
	/// </summary>
	public void showStats(params string[] testEquipIds){
		string colorRedHealth = "";
		string colorRedMana = "";
		string colorRedDamage = "";
		string colorRedArmor = "";
		string colorRedCritC = "";
		string colorRedCritD = "";
		string colorRedKnockB = "";
		
		string res_health = Character.instance.characterStats.health.ToString();
		string res_mana = Character.instance.characterStats.mana.ToString();
		string res_damage = Character.instance.characterStats.damage.ToString();
		string res_armor = Character.instance.characterStats.armor.ToString();
		string res_critC = Character.instance.characterStats.critC.ToString();
		string res_critD = Character.instance.characterStats.critD.ToString();
		string res_knockB = Character.instance.characterStats.knockB.ToString();
		
		
		if (testEquipIds != null && testEquipIds.Length > 0) {
			string[] testEquipementIds = new string[Character.instance.characterEquiment.currentEquipIds.Length];
			for( int i = 0; i < Character.instance.characterEquiment.currentEquipIds.Length; i ++){
				if( testEquipIds.Length > i && !string.IsNullOrEmpty( testEquipIds[i] ) ){
					testEquipementIds[i] = testEquipIds[i];
				} else {
					testEquipementIds[i] = Character.instance.characterEquiment.currentEquipIds[i];
				}
			}
		
			GUIManager.instance.characterEquipment.SetEquipments( testEquipementIds );
			CharacterStats testStat = GUIManager.instance.characterEquipment.characterStats;
			// A current value above the preview gets the ff0000 colour and one below gets 00ff00;
			// equal values get none. The three labels use inline colour tags closed by "[-]", and
			// the list entries carry the colour as an extra "color" JSON field.
			string HighValue = "[ff0000]";
			string LowValue = "[00ff00]";
			string HighValueJsonColor = ", \"color\": \"ff0000\"";
			string LowValueJsonColor = ", \"color\": \"00ff00\"";		
			
			res_health = (testStat.health).ToString();
			res_mana = (testStat.mana).ToString();
			res_damage = (testStat.damage).ToString();
			res_armor = (testStat.armor).ToString();
			res_critC = (testStat.critC).ToString();
			res_critD = (testStat.critD).ToString();
			res_knockB = (testStat.knockB).ToString();
			
			
			
			if( Character.instance.characterStats.health > testStat.health ){
				colorRedHealth = HighValue;						
			} else if( Character.instance.characterStats.health < testStat.health ){
				colorRedHealth = LowValue;						
			}
			
			if( Character.instance.characterStats.mana > testStat.mana ){
				colorRedMana = HighValue;						
			} else if( Character.instance.characterStats.mana < testStat.mana ){
				colorRedMana = LowValue;						
			}
			
			if( Character.instance.characterStats.damage > testStat.damage ){
				colorRedDamage = HighValue;						
			} else if( Character.instance.characterStats.damage < testStat.damage ){
				colorRedDamage = LowValue;						
			}
			
			if( Character.instance.characterStats.armor > testStat.armor ){
				colorRedArmor = HighValueJsonColor;						
			} else if( Character.instance.characterStats.armor < testStat.armor ){
				colorRedArmor = LowValueJsonColor;						
			}
			
			if( Character.instance.characterStats.critC > testStat.critC ){
				colorRedCritC = HighValueJsonColor;						
			} else if( Character.instance.characterStats.critC < testStat.critC ){
				colorRedCritC = LowValueJsonColor;						
			}
			
			if( Character.instance.characterStats.critD > testStat.critD ){
				colorRedCritD = HighValueJsonColor;						
			} else if( Character.instance.characterStats.critD < testStat.critD ){
				colorRedCritD = LowValueJsonColor;						
			}
			
			if( Character.instance.characterStats.knockB > testStat.knockB ){
				colorRedKnockB = HighValueJsonColor;						
			} else if( Character.instance.characterStats.knockB < testStat.knockB ){
				colorRedKnockB = LowValueJsonColor;						
			}
			
		}
		
		this.labelDamage.text = colorRedDamage + res_damage + "[-]";
		this.labelHealth.text = colorRedHealth + res_health + "[-]";
		this.labelMana.text = colorRedMana + res_mana + "[-]";					
		
		// The four secondary stats are built as a JSON array text so that renderList gets one row
		// per stat. The values are written unquoted, so they have to print as valid JSON numbers;
		// the list is hidden again right after it is filled.
		string resDataString = "[{ \"label\": \"Armor\", \"value\": " + res_armor + colorRedArmor + " },"
			+ "{ \"label\": \"Critical Chance\", \"value\": " + res_critC + colorRedCritC + " },"
				+ "{ \"label\": \"Critical Damage\", \"value\": " + res_critD + colorRedCritD + " },"
					+ "{ \"label\": \"Knock Back\", \"value\": " + res_knockB + colorRedKnockB + " }]";
		LitJson.JsonData datas = LitJson.JsonMapper.ToObject( resDataString );
		listStat.renderList ( datas );			
		
		this.listStat.gameObject.SetActive( false );
	}	
	
	/// <summary>
	/// Per-frame work, in order: show the queued inventory tooltip, run a deferred refresh, flip
	/// tabs on Inventory or Map (not during the tutorial or while the browser is open), step the
	/// upgrade tutorial, replay tutorials on Interact, and handle the upgraded-item browser.
	/// </summary>
	protected override void Update ()
	{
		base.Update ();		

		if( queueTooltip_itemId != null ){
			// The tooltip is placed at the list's position, with the side given by whether the
			// list is right of centre.
			ScreenCharacter.instance.ShowTooltipInv( queueTooltip_itemId, this.listInv.transform.position, this.listInv.transform.localPosition.x > 0);
			queueTooltip_itemId = null;
		}

		if( this.refreshNextFrame ){
			this.refreshNextFrame = false;
			this.refresh();
		}

		if( KeyManager.GetButtonDown("Inventory") || KeyManager.GetButtonDown("Map") ){
			if( !ScreenCharacter.instance.playingTutorial && isShowingUpgradedItems == false) {
				this.SetTab( this.crTab == InventoryForm.EQUIPMENTS ? InventoryForm.UPGRADES : InventoryForm.EQUIPMENTS );
				this.btnChangeAppearance.gameObject.SetActive( this.crTab == InventoryForm.UPGRADES );
				SoundManager.Play3dSound( SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/GUI_SFX/UI_move", false );
			}
		}

		if( ScreenCharacter.instance.playingTutorial && this.crTab == InventoryForm.UPGRADES ){						
			// Jump or Pause moves the upgrade tutorial through head, body, arm, cape and feet in
			// that order; finishing feet ends the tutorial.
			if( KeyManager.GetButtonDown("Jump") || KeyManager.GetButtonDown("Pause") ){
				switch( TutorialManager.instance.crStep ){
				case "upgradeHead":
					TutorialManager.instance.FinishStep("upgradeHead","upgradeBody");
					TutorialManager.instance.InitTutorial("upgradeBody");											
					break;
				case "upgradeBody":
					TutorialManager.instance.FinishStep("upgradeBody","upgradeArm");
					TutorialManager.instance.InitTutorial("upgradeArm");											
					break;						
				case "upgradeArm":
					TutorialManager.instance.FinishStep("upgradeArm","upgradeCape");
					TutorialManager.instance.InitTutorial("upgradeCape");											
					break;
				case "upgradeCape":
					TutorialManager.instance.FinishStep("upgradeCape","upgradeFeet");
					TutorialManager.instance.InitTutorial("upgradeFeet");											
					break;
				case "upgradeFeet":
					TutorialManager.instance.FinishStep("upgradeFeet","");
					ScreenCharacter.instance.playingTutorial = false;
					break;
				}																
			}
		}				
		
		if( !ScreenCharacter.instance.playingTutorial && KeyManager.GetButtonDown("Interact") && !isShowingUpgradedItems) {
			if( this.crTab == InventoryForm.UPGRADES ){
				// Interact replays the upgrade tutorial on the upgrades tab once "UpgradeItem" and
				// "Inven" are already guided, and the "2a"/"2b" tutorials on the equipment tab
				// once "Inven" is guided.
				if( ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString( "UpgradeItem" )
				   && ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString( "UpgradeItem" )
				   && ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString( "Inven" ) ){
					TutorialManager.instance.InitTutorial("upgradeHead");					
					ScreenCharacter.instance.playingTutorial = true;
					TutorialManager.instance.crStep = "upgradeHead";
				}
			} else if(this.crTab == InventoryForm.EQUIPMENTS) {
				if( ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString( "Inven" ) ){
					TutorialManager.instance.InitTutorial("2a");
					TutorialManager.instance.InitTutorial("2b");
				}				
			}
		}
		UpdateControlUpgradedItem();
	}
	/// <summary>
	/// Set by OnEnable and by renderSkills to rebuild the screen on the next Update rather than
	/// straight away.
	/// </summary>
	private bool refreshNextFrame = false;

	#region update controls upgraded item

	/// <summary>
	/// True while the upgraded-item browser is open; it blocks tab changes, upgrade clicks and
	/// Interact, and OnKeyPressed reports every key as handled.
	/// </summary>
	private bool isShowingUpgradedItems = false;
	/// <summary>
	/// Attack opens the browser when it is closed. While it is open, Attack, Jump, Technique or
	/// Escape closes it, and Up and Down step through the items. Opening and closing are skipped
	/// during the tutorial, but Up and Down still work while the browser is open.
	/// </summary>
	public void UpdateControlUpgradedItem(){
		if( !ScreenCharacter.instance.playingTutorial){
			if( isShowingUpgradedItems ){
				if( KeyManager.GetButtonDown("Attack") || KeyManager.GetButtonDown("Jump") || 
				   KeyManager.GetButtonDown("Technique") || Input.GetKeyDown( KeyCode.Escape ) ){
					ShowUpgradedItems( false );
				}
			} else if( KeyManager.GetButtonDown("Attack") ){		
				ShowUpgradedItems( true );
			}
		}
		
		if( isShowingUpgradedItems ){
			if( KeyManager.GetButtonDown("Up")){
				setVisualItemIndex( crVisualItemIndex + 1 );
			}
			if( KeyManager.GetButtonDown("Down")){
				setVisualItemIndex( crVisualItemIndex - 1 );
			}
		}
	}
	
	/// <summary>
	/// Chooses which item of the chain is shown on the character. Only indices from 0 up to the
	/// equipped item's index are accepted, so a later item can never be chosen. The choice is
	/// written to "equippedVisual" and the character's look is reloaded. Icon i moves to y (i -
	/// index) * 100: with index 1, icon 0 goes to -100 and icon 2 to +100.
	/// </summary>
	private void setVisualItemIndex( int index ){
		if( index < 0 || index > equippedItemIndex ) return;
		crVisualItemIndex = index;
		LitJson.JsonData upgradeItems = ConfigManager.upgradesConfig[ selectedItemType ];
		string nextItem = upgradeItems.GetKeyByIndex( crVisualItemIndex );
		ConfigManager.InventoryPlayerConfig["equippedVisual"][ ConfigManager.GetItemSlotIndexByType( selectedItemType )] = nextItem;
		upgradeItemInfo.icon.spriteName = nextItem;			
		
		Character.instance.loadEquipmentVisualDefault();
		
		for( int i = 0; i < listUpgradedIcons.Count; i++ ){
			if( i <= equippedItemIndex ){
				listUpgradedIcons[i].targetPos = Vector3.up * ( i - crVisualItemIndex ) * 100;
			} else {
				break;	
			}
		}
	}

	public GameObject upgradedIconPref;
	/// <summary>
	/// Pool of icons for one item chain; icons are reused across types and only created when the
	/// chain is longer than the pool.
	/// </summary>
	private List<UpgradedIcon> listUpgradedIcons = new List<UpgradedIcon>();
	private string selectedItemType;
	/// <summary>
	/// Chain index of the equipped item and of the displayed item when the browser opened;
	/// crVisualItemIndex is the displayed item as the player steps through.
	/// </summary>
	private int equippedItemIndex;
	private int visualItemIndex;
	private int crVisualItemIndex;
	/// <summary>
	/// Prepares hidden icons for chain entries 0 through the given item's index and hides any extra
	/// pooled icons. A null or empty itemId falls back to the type's display item.
	/// ShowUpgradedItems activates and positions them later.
	/// </summary>
	public void InitUpgradedItemIcons( string itemId, string itemType ){
		LitJson.JsonData upgradeItems = ConfigManager.upgradesConfig[ itemType ];	
		if (string.IsNullOrEmpty( itemId )) {
			ConfigManager.GetVisualItemIdByType(itemType, out itemId);
		}
		
		int index = upgradeItems.GetIndexByKey(itemId);
		this.selectedItemType = itemType;
		for (int ii = 0; ii <= index; ii++) {	
			string name = upgradeItems.GetKeyByIndex( ii );
			if( ii < this.listUpgradedIcons.Count ){
				this.listUpgradedIcons[ii].SetItemId( name );


			} else {
				// New icons are parented to the info panel's icon group at the origin with unit
				// scale.
				GameObject goIcon = GameObject.Instantiate( upgradedIconPref ) as GameObject;
				goIcon.transform.parent =this.upgradeItemInfo.upgradedIconGroup;
				goIcon.transform.localPosition = Vector3.zero;
				goIcon.transform.localScale = Vector3.one;
				
				UpgradedIcon upgradedIcon = goIcon.GetComponent<UpgradedIcon>();
				upgradedIcon.SetItemId( name );
				this.listUpgradedIcons.Add( upgradedIcon );
			}
			
			this.listUpgradedIcons[ii].gameObject.SetActive( false );
		}
		
		if( this.listUpgradedIcons.Count > index + 1 ){
			for (int ii = index + 1; ii < this.listUpgradedIcons.Count; ii++) {
				this.listUpgradedIcons[ii].gameObject.SetActive( false );
			}
		}
	}
	
	/// <summary>
	/// Opens or closes the upgraded-item browser. It does nothing until an upgrade slot has set
	/// selectedItemType. While open, the upgrade and skill buttons are locked, and the level, name
	/// and icon of the info panel are hidden.
	/// </summary>
	public void ShowUpgradedItems( bool isShow ){
		if( string.IsNullOrEmpty( this.selectedItemType ) ) return;
		this.isShowingUpgradedItems = isShow;
		
		foreach( UpgradeItemButton btn in this.upgradesGroup.GetComponentsInChildren<UpgradeItemButton>() ){
			btn.isLockedControl = isShow;
		}
		
		foreach( SkillButton btn in this.skillsGroup.GetComponentsInChildren<SkillButton>() ){
			btn.isLockedControl = isShow;
		}
		
		upgradeItemInfo.levelText.alpha = isShow ? 0 : 1 ;
		upgradeItemInfo.itemNameText.alpha = isShow ? 0 : 1;
		upgradeItemInfo.icon.alpha = isShow ? 0 : 1;
		
		if( isShow ){
			string equippedItemId;
			string visualItemId = ConfigManager.GetVisualItemIdByType( this.selectedItemType, out equippedItemId );
			
			LitJson.JsonData upgradeItems = ConfigManager.upgradesConfig[ this.selectedItemType ];		
			this.equippedItemIndex = upgradeItems.GetIndexByKey(equippedItemId);		
			this.visualItemIndex = upgradeItems.GetIndexByKey(visualItemId);
			crVisualItemIndex = visualItemIndex;
			
			// Icons up to the equipped item start at the origin and slide out to 100-unit steps
			// around the displayed item; closing sends them all back to the origin, where they
			// hide on arrival.
			for( int i = 0; i < listUpgradedIcons.Count; i++ ){
				if( i <= equippedItemIndex ){
					listUpgradedIcons[i].transform.localPosition = Vector3.zero;					
					listUpgradedIcons[i].targetPos = Vector3.up * ( i - visualItemIndex ) * 100;
					listUpgradedIcons[i].gameObject.SetActive( true );		
					listUpgradedIcons[i].hideWhenReachTarget = false;
				} else {
					listUpgradedIcons [i].gameObject.SetActive (false);		
				}
			}
		} else {
			foreach( UpgradedIcon upgradedIcon in this.listUpgradedIcons ){
				upgradedIcon.targetPos = Vector3.zero;	
				upgradedIcon.hideWhenReachTarget = true;
			}
		}					
	}


	#endregion
	
	
}
