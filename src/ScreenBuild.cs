/*
 * Shows the player's production and defensive constructions from the inventory JSON, with their
 * stats and material costs, and lets the player start a build or upgrade and move toys between the
 * free pool and a production construction. Refresh fills the two lists, and toggling an item calls
 * RenderDetail, which stores SelectedConId and SelectedConType and fills the title, description,
 * stats and materials panels. The isOnMain and isOnFocus pair sets the mode: on main the lists are
 * browsed, and OnPressSelect switches to the build panel, where a second press hands the selection
 * to ConstructionManager.StartBuilding. OnKeyPressed routes input for both modes. Update runs a
 * scripted tutorial while TutorialManager.crIndex is 3 and refreshes the current build countdown
 * every frame. firstTimeInit must run before the stat methods, because they read Settings_General.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class ScreenBuild : ScreenBase
{
	public ListBase listTotalStats;
	public ButtonBase btnCurrentBuilding;
	public ButtonBase btnTitle;
	public ListBase listStats;
	public UILabel labelDesc;
	public GameObject groupMain;
	public ListBase listProduction;
	public ListBase listDefensive;
	public GameObject groupBuild;
	public CustomButton btnBuild2;
	public UILabel labelMats;
	public ListBase listMats;
	public CustomButton btnHelp;
	public CustomButton btnBack;
	public CustomButton btnBuild;
	public CustomButton btnAdd;
	public CustomButton btnRemove;

	public UILabel bonusToys;
	public UILabel bonusDefense;

	public CustomButton btnSelect;

	/// <summary>
	/// Loaded in firstTimeInit from ConstructionConfig Settings.General. RenderTotalStats and
	/// GetGarrisonDefense read GuardDefBonusPercent from it, so it must be set before either runs.
	/// </summary>
	public JsonData Settings_General;

	/// <summary>
	/// Id of the construction shown in the detail panel. Set by RenderDetail, cleared to null by
	/// ClearDetail, and used as the key into the player's construction inventory by OnPressSelect
	/// and OnKeyPressed.
	/// </summary>
	public string SelectedConId;
	/// <summary>
	/// Either "Production" or "Defensive". Code in this class compares it against those two
	/// strings, and any other non-null value is treated as defensive by RenderDetail and
	/// OnPressSelect.
	/// </summary>
	public string SelectedConType;
	public GUIObject lastSelectedGUIObject;
	public int SelectedConIndex = -1;
	
	/// <summary>
	/// Assigned in Awake, so it refers to the most recently awakened screen.
	/// </summary>
	public static ScreenBuild instance;
    /// <summary>
    /// While true, OnKeyPressed returns true immediately and swallows every key. It is set by
    /// WaitForPlayAnim for the length of a transition and forced on during tutorial index 3, when
    /// Update handles the keys instead.
    /// </summary>
    bool isDisableInput = false;


	public TweenScale twBtnAdd;
	public TweenScale twBtnRemove;
	/// <summary>
	/// Fade on the "Toys" stat row of the detail list. It is created or reused in RenderDetail and
	/// played when a toy cannot be removed or the construction is full.
	/// </summary>
	TweenAlpha twConstructionToys;
	/// <summary>
	/// Fade on the free-toys row of the total stats list. It is created or reused in
	/// RenderTotalStats and played when a toy cannot be added because none are free.
	/// </summary>
	TweenAlpha twFreeToys;
	bool _isOnFocus = false;
	/// <summary>
	/// Stops the Interact key from restarting the tutorial while it is on screen. Step 3d in Update
	/// clears it.
	/// </summary>
	bool showingTutorial = false;
	//Max level for every production con (buildable by player)
	int MaxProductionLevel = 2;

	#region	Unity Life Cycle

	/// <summary>
	/// Registers the singleton and clears the defensive list's selection before anything is shown.
	/// Toggling a production item then counts as a select press through OnSelectedItem.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		instance = this;
		listDefensive.selectedIndex = -1;
		listProduction.onToggleItem += this.OnSelectedItem;

		listProduction.onToggleItem += this.OnSelectedItem;

		// Binds the build panel's add and remove buttons to the "Map" and "Inventory" inputs,
		// which OnKeyPressed uses to add and remove toys.
		groupBuild.transform.FindChild("ButtonAdd").GetComponent<CustomButton>().buttonName = "Map";
		groupBuild.transform.FindChild("ButtonRemove").GetComponent<CustomButton>().buttonName = "Inventory";
	}

	/// <summary>
	/// Toggle callback. A toggle that happens in the same frame as a Jump or Pause press is treated
	/// as a select press, unless input is locked by an animation or the tutorial.
	/// </summary>
	void OnSelectedItem(int a, int b){
		if (KeyManager.GetButtonDown("Jump") || KeyManager.GetButtonDown("Pause")) {
            if (!isDisableInput)
                OnPressSelect();
		}
	}

	/// <summary>
	/// Binds the help, back and build buttons to their input names and localized action labels.
	/// UpdateCurrentKey refreshes the key glyph shown on the back and build buttons.
	/// </summary>
	public void updateControlLabels()
	{
		btnHelp.buttonName = "Interact";
		btnHelp.actionName = ConfigManager.GetGUIString ("help");
		
		btnBack.buttonName = "Technique";
		btnBack.actionName = ConfigManager.GetGUIString ("BACK");
		btnBack.UpdateCurrentKey();
		
		btnBuild.buttonName = "Jump";
		btnBuild.actionName = ConfigManager.GetGUIString ("Build");
		btnBuild.UpdateCurrentKey();
	}

	/// <summary>
	/// The setter also locks navigation on both lists, so direction keys cannot move the selection
	/// while the build panel has focus.
	/// </summary>
	public bool isOnFocus
	{
		get{
			return _isOnFocus;
		}
		set{
			_isOnFocus = value;
			listProduction.isNavLocked = value;
			listDefensive.isNavLocked = value;
		}
	}

	bool _isOnMain = false;
	/// <summary>
	/// Every assignment locks input for 0.5 s. Setting true hides the build group and shows the
	/// select button. Setting false shows the build group only after a 0.5 s realtime delay, and
	/// then renders the detail in build mode.
	/// </summary>
	public bool isOnMain
	{
		get
		{
			return _isOnMain;
		}
		set
		{
			WaitForPlayAnim (0.5f);
			// When returning to main from the build panel, slides the description back up to y
			// 325, the reverse of the move to y 35 in OnPressSelect. The tween component is
			// destroyed once it finishes.
			if (value && isOnFocus)
			{
				TweenPosition twPos = TweenPosition.Begin(labelDesc.gameObject, 0.5f, new Vector3(-275, 325, 0));
				EventDelegate.Add(twPos.onFinished, delegate {
					GameObject.Destroy(twPos);
				});
			}

			btnSelect.gameObject.SetActive(value);
			_isOnMain = value;
			if (_isOnMain)
				groupBuild.SetActive (false);
			else {
				GameManager.instance.StartDelayRealtime(0.5f, delegate {
					// Checked again inside the delayed callback, so returning to main within the
					// 0.5 s leaves the build group hidden.
					if (!_isOnMain) {
						groupBuild.SetActive (true);
						RenderDetail(SelectedConId, SelectedConType, true);
					}
				});

				// The toy add and remove buttons appear only for a production construction that is
				// already built (Level 0 or more). Defensive constructions have no toy allocation.
				if (SelectedConType == "Production" && ConfigManager.InventoryPlayerConfig ["construction"] ["Production"] [SelectedConId] ["Level"].ToInt () >= 0) {
						btnAdd.gameObject.SetActive(true);
						btnRemove.gameObject.SetActive(true);
				} else {
					btnAdd.gameObject.SetActive(false);
					btnRemove.gameObject.SetActive(false);
				}

			}
			
		}
	}

	/// <summary>
	/// Locks input and schedules a realtime unlock. Each call schedules its own callback, and the
	/// first callback to fire unlocks input, even if a later call is still waiting.
	/// </summary>
	void WaitForPlayAnim(float waitTime){
		isDisableInput = true;
		GameManager.instance.StartDelayRealtime (waitTime, delegate {
			isDisableInput = false; 
		});
	}

	/// <summary>
	/// While tutorial index 3 runs, both lists and normal input stay locked. Each step 3a to 3d
	/// advances on Jump or Pause. Step 3b also performs a select press, which opens the build
	/// panel. Step 3d returns to main if needed, unlocks everything and sets crIndex to -1, so this
	/// block stops running.
	/// </summary>
	protected override void Update(){
		//Disbale Input if doing tutorial
		if (TutorialManager.instance.crIndex == 3) {
			if (!listProduction.isNavLocked)
				listProduction.isNavLocked = true;
			if (!listDefensive.isNavLocked)
				listDefensive.isNavLocked = true;
			if (!isDisableInput)
				isDisableInput = true;

			//Tutorial with Builder
			if (TutorialManager.instance.crStep == "3a") {
				if (KeyManager.GetButtonDown("Jump") || KeyManager.GetButtonDown("Pause")) {
					TutorialManager.instance.FinishStep("3a", "3b");
					TutorialManager.instance.InitTutorial("3b");
				}

			} else if (TutorialManager.instance.crStep == "3b") {
				if (KeyManager.GetButtonDown("Jump") || KeyManager.GetButtonDown("Pause")) {
					TutorialManager.instance.FinishStep("3b", "3c");
					OnPressSelect();
					TutorialManager.instance.InitTutorial("3c");
				}

			} else if (TutorialManager.instance.crStep == "3c") {
				if (KeyManager.GetButtonDown("Jump") || KeyManager.GetButtonDown("Pause")) {
					TutorialManager.instance.FinishStep("3c", "3d");
					TutorialManager.instance.InitTutorial("3d");
				}

			} else if (TutorialManager.instance.crStep == "3d") {
				if (KeyManager.GetButtonDown("Jump") || KeyManager.GetButtonDown("Pause")) {
					TutorialManager.instance.FinishStep("3d", string.Empty);
					if (!isOnMain){
						isOnMain = true;
						isOnFocus = false;
						Debug.Log("return to main screen");
						RenderDetail(SelectedConId, SelectedConType, false);
					}
					TutorialManager.instance.crIndex = -1;
					listProduction.isNavLocked = false;
					listDefensive.isNavLocked = false;
					isDisableInput = false;
					showingTutorial = false;
				}
				
			}
		}

		base.Update ();

		// The countdown button is shown only while ConstructionManager has a building in progress,
		// and it is updated every frame.
		if (!string.IsNullOrEmpty(ConstructionManager.CurrentBuildingId)) {
			btnCurrentBuilding.gameObject.SetActive (true);
			// TotalBuildingTime is treated as hours and progress as a 0 to 1 fraction. For
			// example, 2 h at progress 0.25 gives 7200 - 1800 = 5400 s remaining.
			float remainingTimeSec = ConstructionManager.TotalBuildingTime * 60 * 60 - ConstructionManager.CurrentBuildingProgress * ConstructionManager.TotalBuildingTime * 60 * 60;
			float hr = Mathf.Floor (remainingTimeSec / 3600);
			float min = Mathf.Floor ((remainingTimeSec - hr * 3600) / 60);
			float sec = Mathf.Floor (remainingTimeSec - hr * 3600 - min * 60);
			// Continuing the example, 5400 s splits into hr 1, min 30 and sec 0, which shows as
			// "01:30:00". The percentage keeps two decimals through floor(progress*10000)/100, so
			// 0.12345 becomes 12.34.
			btnCurrentBuilding.label.text = (hr < 10 ? "0" : string.Empty) + Mathf.Clamp (hr, 0, float.MaxValue) + ":" 
				+ (min < 10 ? "0" : string.Empty) + Mathf.Clamp (min, 0, 60) + ":" 
					+ (sec < 10 ? "0" : string.Empty) + Mathf.Clamp (sec, 0, 60)
					+ " [" + GUIManager.HEX_TEXT_HIGHLIGHT + "]" + (Mathf.Floor(ConstructionManager.CurrentBuildingProgress * 10000) / 100) + "%[-]";
		} else
			btnCurrentBuilding.gameObject.SetActive (false);
	}

	/// <summary>
	/// Shows the in-progress button with the icon "ScreenBuild_Icon_" plus the building id. Nothing
	/// is hidden here when no build is running, because Update hides the button every frame in that
	/// case.
	/// </summary>
	void UpdateCurrentBuildingStatus(){
		if (!string.IsNullOrEmpty(ConstructionManager.CurrentBuildingId)) {
			JsonData conConfig = null;
			if (ConstructionManager.CurrentConType == "Production")
				conConfig = ConfigManager.GetConProductionConfig (ConstructionManager.CurrentBuildingId, ConfigManager.InventoryPlayerConfig ["construction"] [ConstructionManager.CurrentConType] [ConstructionManager.CurrentBuildingId] ["Level"].ToInt ());
			else
				conConfig = ConfigManager.GetConDefensiveConfig (ConstructionManager.CurrentBuildingId);
			btnCurrentBuilding.gameObject.SetActive (true);
			btnCurrentBuilding.icon.gameObject.SetActive(true);
			btnCurrentBuilding.icon.spriteName = "ScreenBuild_Icon_" + ConstructionManager.CurrentBuildingId;
            btnCurrentBuilding.icon.SetSizePercent(0.3f);
		}
	}

	/// <summary>
	/// Builds up to three summary rows: free toys, the build-time bonus and total defense. Each row
	/// key is used as both the tooltip and the icon suffix. The method reads the Workshop and
	/// Garrison entries of the production inventory, so both keys must exist.
	/// </summary>
	public void RenderTotalStats(){
		Dictionary<string, string> totalStats = new Dictionary<string, string>();

		JsonData production = ConfigManager.InventoryPlayerConfig ["construction"] ["Production"];
		JsonData defensive = ConfigManager.InventoryPlayerConfig ["construction"] ["Defensive"];

		int freeToys = ConfigManager.InventoryPlayerConfig ["construction"] ["FreeToys"].ToInt ();
		totalStats.Add ("Toys", freeToys.ToString() + " ([7FFF00]" + ConfigManager.GetGUIString ("Free") + "[-])");

		// The build-time bonus equals BuilderSpeedBonusPercent times the toys in the Workshop. For
		// example, 5 × 3 toys shows "+15%". The row is left out when the result is 0.
		float timeBonus = ConfigManager.ConstructionConfig["Settings"]["General"]["BuilderSpeedBonusPercent"].ToFloat() 
			* ConfigManager.InventoryPlayerConfig["construction"]["Production"]["Workshop"]["Toys"].ToFloat();
		if (timeBonus > 0)
			totalStats.Add ("BuildTime", "+" + timeBonus + "%");

		float totalDef = 0;
		// Production buildings add the Defense of their current level's config, and unbuilt ones
		// (Level below 0) are skipped.
		for (int i = 0; i < production.Count; i++) {
			int productionLevel = production[i]["Level"].ToInt();
			if (productionLevel < 0)
				continue;

			JsonData config = ConfigManager.GetConProductionConfig(production.GetKeyByIndex(i), productionLevel);

			float temp = production[i]["Toys"].ToFloat();
			totalDef += config["stats"]["Defense"].ToFloat();
		}

		// Defensive constructions add their Defense once per unit owned, so Defense 10 with Count
		// 3 adds 30.
		for (int i = 0; i < defensive.Count; i++) {
			JsonData config = ConfigManager.GetConDefensiveConfig(defensive.GetKeyByIndex(i));
			totalDef += config["stats"]["Defense"].ToFloat() * defensive[i]["Count"].ToFloat();
		}

		{
			// The garrison bonus percent is the toys in the Garrison times GuardDefBonusPercent.
			// It is appended in brackets after the boosted total, for example "120 (+20%)".
			float commandBonus = ConfigManager.InventoryPlayerConfig["construction"]["Production"]["Garrison"]["Toys"].ToFloat() * Settings_General["GuardDefBonusPercent"].ToFloat();
			totalStats.Add ("Defense", GetGarrisonDefense(totalDef, production["Garrison"]["Toys"].ToFloat()) 
			                + (commandBonus > 0 ? " (+" + commandBonus + "%)" : string.Empty));
		}

		JsonData data = new JsonData ();
		foreach (KeyValuePair<string, string> stat in totalStats) {
			JsonData tempData = new JsonData();
			tempData["label"] = stat.Value;
			tempData["toolTip"] = stat.Key;
			tempData["icon"] = "ScreenBuild_Icon_Stat_" + stat.Key;

			data.Add (tempData);
		}

		listTotalStats.renderList (data);

		// Finds the free-toys row after rendering and reuses its TweenAlpha if one exists, so
		// fades do not stack. The fade stays disabled until OnKeyPressed plays it.
		for (int i = 0; i < listTotalStats.items.Count; i++) {
			if (listTotalStats.items [i].data.ContainsKey ("toolTip") && listTotalStats.items [i].data ["toolTip"].ToString () == "Toys") {
				if (listTotalStats.items[i].gameObject.GetComponent<TweenAlpha>() != null) {
					twFreeToys = listTotalStats.items[i].gameObject.GetComponent<TweenAlpha>();
				} else {
					twFreeToys = listTotalStats.items[i].gameObject.AddComponent<TweenAlpha>();
					twFreeToys.from = 0.5f;
					twFreeToys.to = 1;
					twFreeToys.duration = 1;
					twFreeToys.animationCurve = GameManager.instance.questBoard.questActionTree.animCurve;
				}

				twFreeToys.enabled = false;
			}
		}
	}

	/// <summary>
	/// Handlers are wired first, and then isOnMain = true puts the screen in list mode.
	/// Settings_General is loaded before RenderTotalStats, which depends on it.
	/// </summary>
	public override void firstTimeInit()
	{
		base.firstTimeInit ();
		// Set up param
		GUIManager.instance.onFinishedTwnMainScreen += onFinishedTwnMainScreen;

		listProduction.onSelected = onSelected_listProduction;
		listDefensive.onSelected = onSelected_listDefensive;

		listProduction.applyToggledIndex = applyToggledIndex_listProduction;
		listDefensive.applyToggledIndex = applyToggledIndex_listDefensive;

		// Plain assignment replaces any onToggleItem handlers added earlier, including the one
		// subscribed in Awake.
		listProduction.onToggleItem = onToggleItem_listProduction;
		listDefensive.onToggleItem = onToggleItem_listDefensive;

		isOnMain = true;
		Settings_General = ConfigManager.ConstructionConfig ["Settings"] ["General"];

		RenderTotalStats();
		ConstructionManager.instance.onConstructionFinish += onConstructionFinish; 
		UpdateCurrentBuildingStatus();
		updateControlLabels();
	}

	/// <summary>
	/// Selecting in one list clears the selection in the other, so only one highlight shows across
	/// both lists.
	/// </summary>
	void onSelected_listDefensive(bool selected){
		if (selected)
			listProduction.selectedIndex = -1;
	}
	void onSelected_listProduction(bool selected){
		if (selected)
			listDefensive.selectedIndex = -1;
	}

	/// <summary>
	/// When a construction finishes, the detail panel is rendered again in its current mode (build
	/// mode when off main), and the totals and the current-build button are updated. The lists are
	/// rebuilt only if one of them holds GUI focus.
	/// </summary>
	void onConstructionFinish()
	{
		Debug.Log ("CONSTRUCTION FINISHED: " + ConstructionManager.CurrentBuildingId);
		if (GUIManager.instance.selectedGUIObject == listProduction)
			GUIManager.instance.selectedGUIObject = listProduction;
		if (!string.IsNullOrEmpty (SelectedConId)) {
			Debug.Log("Rerender Details onConstructionFinish");
			RenderDetail (SelectedConId, SelectedConType, !isOnMain);
		}

		RenderTotalStats ();
		UpdateCurrentBuildingStatus ();
		if (GUIManager.instance.selectedGUIObject == listDefensive || GUIManager.instance.selectedGUIObject == listProduction)
			Refresh ();
	}
	
	/// <summary>
	/// A toggledIndex of -1 means nothing is toggled. Otherwise the toggled row's conId selects the
	/// construction to render.
	/// </summary>
	void onToggleItem_listProduction(int index, int oldIndex){
		if (listProduction.toggledIndex >= 0)
			RenderDetail (listProduction.data [listProduction.toggledIndex] ["conId"].ToString(), "Production");
	}
	void onToggleItem_listDefensive(int index, int oldIndex){
		if (listDefensive.toggledIndex >= 0)
			RenderDetail (listDefensive.data [listDefensive.toggledIndex] ["conId"].ToString(), "Defensive");
	}
	/// <summary>
	/// The toggled icon grows to full size, and the previously toggled one shrinks back to 0.8.
	/// Clearing the other list's toggle keeps a single toggled item across both lists.
	/// </summary>
	void applyToggledIndex_listProduction(int newIndex, int oldIndex = -1){
		if (oldIndex >= 0)
			listProduction.items[oldIndex].icon.SetSizePercent(0.8f);
	
		if (newIndex >= 0) {
			listProduction.items[newIndex].icon.SetSizePercent(1);
			listDefensive.toggledIndex = -1;
		}
	}
	/// <summary>
	/// Mirror of the production handler. Toggling a defensive item clears the production toggle.
	/// </summary>
	void applyToggledIndex_listDefensive(int newIndex, int oldIndex = -1){
		if (oldIndex >= 0)
			listDefensive.items[oldIndex].icon.SetSizePercent(0.8f);

		if (newIndex >= 0) {
			listDefensive.items[newIndex].icon.SetSizePercent(1);
			listProduction.toggledIndex = -1;
		}
	}

	/// <summary>
	/// Rebuilds the lists every time the screen opens. On the first visit while a Builder tutorial
	/// exists, it records Builder as guided and starts step 3a with crIndex 3, which Update then
	/// drives.
	/// </summary>
	protected override void OnEnable ()
	{
		base.OnEnable ();
		Refresh ();
		
		if (!ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString("Builder") && TutorialManager.instance.listTut.ContainsKey("Builder")) {
			ConfigManager.InventoryPlayerConfig["guidedObjects"].Add("Builder");
			TutorialManager.instance.crIndex = 3;
			TutorialManager.instance.FinishStep("Builder", string.Empty);
			TutorialManager.instance.InitTutorial("3a");
		}
	}

	/// <summary>
	/// Rebuilds both lists from the player's construction inventory, and then makes sure GUI focus
	/// sits on one of them.
	/// </summary>
	public void Refresh()
	{
		{
			JsonData production = ConfigManager.InventoryPlayerConfig ["construction"] ["Production"];
			JsonData data = new JsonData();
			for (int i = 0; i < production.Count; i++)
			{
				string conId = production.GetKeyByIndex(i);
				int conLevel = production[i]["Level"].ToInt();
				// An unbuilt production (Level -1) reads its level 0 config, so it still has a
				// label.
				JsonData conConfig = ConfigManager.GetConProductionConfig(conId, conLevel < 0 ? 0 : conLevel);

                JsonData temp = new JsonData();
				temp["conId"] = conId;
				// The label adds a grey "not built" note for Level -1 and a yellow max-level note
				// once Level reaches MaxProductionLevel.
				temp["label"] = ConfigManager.GetGUIString(conConfig["label"].ToString()) 
					+ "\n" + (conLevel < 0 ? "[777777] (" + ConfigManager.GetGUIString ("notBuilt") + ")[-]" : string.Empty) 
						+ ((conLevel >= MaxProductionLevel) ? "([FFFF00]" + ConfigManager.GetGUIString ("maxLevel") + "[-])" : string.Empty);
				temp["icon"] = "ScreenBuild_Icon_" + conId;
                // Stored as level + 1, so an unbuilt item has value 0 and its icon is faded to
                // half alpha below.
                temp["value"] = conLevel + 1;
				data.Add(temp);
			}
			
			listProduction.renderList(data);
			
			for (int i = 0; i < listProduction.items.Count; i++)
			{
				listProduction.items[i].icon.SetSizePercent(0.8f);
				if (listProduction.items[i].data["value"].ToInt() <= 0) {
					listProduction.items[i].icon.alpha = 0.5f;
				}
            }
		}
		
		{
			JsonData defensive = ConfigManager.InventoryPlayerConfig["construction"]["Defensive"];
			JsonData data = new JsonData();
			for (int i = 0; i < defensive.Count; i++) {
				string conId = defensive.GetKeyByIndex (i);
				int conCount = defensive [i] ["Count"].ToInt ();
				int conLimit = ConfigManager.GetConDefensiveConfig (conId) ["stats"] ["Limit"].ToInt ();
				// Below the limit, the count stays white and only "/limit" is gold, for example
				// "3" then a gold "/5". At the limit the whole "5/5" is gold. A count of 0 shows
				// the "not built" note instead.
				string progress = conCount < conLimit ? "\n" + conCount + "[FFD700]/" + conLimit + "[-]" : ("\n[FFD700]" + conCount + "/" + conLimit + "[-]");
				JsonData conConfig = ConfigManager.GetConDefensiveConfig (conId);
				JsonData temp = new JsonData();

				temp["conId"] = conId;
				temp["label"] = ConfigManager.GetGUIString(conConfig["label"].ToString()) + (conCount <= 0 ? "\n[777777] (" + ConfigManager.GetGUIString ("notBuilt") + ")[-]" : progress);
				temp["icon"] = "ScreenBuild_Icon_" + conId;
				temp["value"] = conCount;
				data.Add(temp);
			}
			
			listDefensive.renderList(data);
			for (int i = 0; i < listDefensive.items.Count; i++)
			{
				listDefensive.items[i].icon.SetSizePercent(0.8f);
                if (listDefensive.items[i].data["value"].ToInt() <= 0) {
					listDefensive.items[i].icon.alpha = 0.5f;
                }
            }
		}

		// Moves focus to the production list unless one of the two lists already has it.
		if (GUIManager.instance.selectedGUIObject != listProduction && GUIManager.instance.selectedGUIObject != listDefensive) {
			GUIManager.instance.selectedGUIObject = listProduction;
		}
	}

	/// <summary>
	/// Runs once the main-screen transition ends, and only when this screen is current. It selects
	/// the first production item, which toggles it and renders its detail, and refreshes the
	/// totals.
	/// </summary>
	void onFinishedTwnMainScreen(){
		if (GUIManager.instance.currentScreen == this) {
			listProduction.selectFirstIndex ();
			RenderTotalStats();
		}
	}

	#endregion

	#region RenderAllocate

	public void RefreshAllocateDetail(JsonData conConfig)
	{
		JsonData tempStats = new JsonData();

		// FREE TOYS
		JsonData freeToysTemp = new JsonData();
		freeToysTemp["label"] = ConfigManager.InventoryPlayerConfig ["construction"] ["FreeToys"].ToFloat();
		freeToysTemp["toolTip"] = "Free Toys";
		freeToysTemp["icon"] = "ScreenBuild_Icon_Stat_Toys";
		
		tempStats.Add (freeToysTemp);
		
		for (int i=0; i<conConfig["stats"].Count; i++)
		{
			JsonData temp = new JsonData();
			temp["label"] = conConfig ["stats"] [i].ToFloat();
			temp["toolTip"] = conConfig ["stats"].GetKeyByIndex(i).ToUpperFirstLetterWithSpaces();
			temp["icon"] = "ScreenBuild_Icon_Stat_" + conConfig ["stats"].GetKeyByIndex(i);
			
			tempStats.Add ( temp );
		}
	}

	/// <summary>
	/// Raises the base defense by toys × GuardDefBonusPercent percent. For example, base 100, 2
	/// toys and 10% give 100 + 100 × 0.2 = 120. Settings_General must already be loaded.
	/// </summary>
	public float GetGarrisonDefense(float baseDef, float toys)
	{
		return baseDef + baseDef*(toys * Settings_General["GuardDefBonusPercent"].ToFloat() / 100);
	}

	void UpdateToys(string conId, string conType){
	}

	/// <summary>
	/// An empty or null id leaves everything unchanged. Otherwise it records the selection and
	/// fills the title, description, stats and, when allowed, the materials list. isBuild asks for
	/// the next level's materials for a production building.
	/// </summary>
	public void RenderDetail(string conId, string conType, bool isBuild = false)
	{
		if (!string.IsNullOrEmpty (conId)) {
			SelectedConId = conId;
			SelectedConType = conType;
			labelMats.gameObject.SetActive (true);

			if (conType == "Production") {
				JsonData production = ConfigManager.InventoryPlayerConfig ["construction"] ["Production"];
				int lvl = production [conId] ["Level"].ToInt ();
				// Unbuilt production reads its level 0 config. The next level's config is fetched
				// only in build mode below max level, the same condition under which the materials
				// block at the end of this branch reads it.
				JsonData conConfig = ConfigManager.GetConProductionConfig (conId, lvl < 0 ? 0 : lvl);
				JsonData conConfigNext = null;
				JsonData conInv = production [conId];
				
				if (isBuild && lvl < MaxProductionLevel)
					conConfigNext = ConfigManager.GetConProductionConfig (conId, lvl + 1);
				
				JsonData btnTitleConfig = new JsonData();
				btnTitleConfig["label"] = ConfigManager.GetGUIString(conConfig["label"].ToString()) + ((lvl < 0) ? "[777777] (" + ConfigManager.GetGUIString ("notBuilt") + ")[-]" : string.Empty);
				btnTitleConfig["icon"] = "ScreenBuild_Icon_" + conId;
				btnTitle.render(btnTitleConfig);
				btnTitle.icon.SetSizePercent(0.8f);

				labelDesc.text = ConfigManager.DescConfig["construction"][conId].ToString();
				
				JsonData temp = new JsonData();
				for (int i=0; i<conConfig["stats"].Count; i++)
				{
					JsonData stat = new JsonData();
					stat["label"] = conConfig["stats"][i].ToFloat();

                    string statKey = conConfig["stats"].GetKeyByIndex(i);
                    // Level cap stats are not shown in the detail list.
                    if (statKey.Contains("BlueprintLevelCap"))
                        continue;

					if (statKey == "Toys") {
						// The Toys row shows assigned over capacity, for example "2/5" for 2 toys
						// in a building whose config allows 5.
						stat["label"] = conInv["Toys"].ToFloat() + "/" + stat["label"].ToString();
					}

					// BuildTime shows the time for the next level and is hidden at max level.
					if (statKey == "BuildTime") {
						if (lvl >= MaxProductionLevel)
							continue;

						JsonData conConfig2 = ConfigManager.GetConProductionConfig (conId, lvl + 1);
						stat["label"] = conConfig2["stats"][statKey].ToFloat();
						
						// The converted base time is treated as hours and turned into whole
						// seconds. For example, 1.5 h gives 5400 s, which shows as "01:30:00".
						// Parts of 10 or more are not padded, so 12 hours shows as "12:".
						int totalTime = Mathf.FloorToInt(ConstructionManager.BaseTimeToTotalTime(stat["label"].ToFloat()) * 3600f);
						int hours = Mathf.FloorToInt((totalTime / 3600));
						int minutes = Mathf.FloorToInt((totalTime - hours * 3600) / 60);
						int seconds = totalTime - hours * 3600 - minutes * 60;
						
						string convertedTime = (hours < 10 ? "0" + hours + ":" : string.Empty + hours + ":");
						convertedTime += (minutes < 10 ? "0" + minutes + ":" : string.Empty + minutes + ":");
						convertedTime += (seconds < 10 ? "0" + seconds : string.Empty + seconds);
						
						stat["label"] = convertedTime;
					}
					
					stat["toolTip"] = conConfig ["stats"].GetKeyByIndex (i).ToUpperFirstLetterWithSpaces ();
					stat["icon"] = "ScreenBuild_Icon_Stat_" + conConfig ["stats"].GetKeyByIndex (i);
					
					temp.Add (stat);
				}
				
				listStats.renderList (temp);

				// Same reuse-or-create fade setup as RenderTotalStats, here on the Toys row of the
				// detail stats.
				for (int j = 0; j < listStats.items.Count; j++) {
					if (listStats.items [j].data.ContainsKey ("toolTip") && listStats.items [j].data ["toolTip"].ToString () == "Toys") {
						if (listStats.items[j].gameObject.GetComponent<TweenAlpha>() != null) {
							twConstructionToys = listStats.items[j].gameObject.GetComponent<TweenAlpha>();
						} else {
							twConstructionToys = listStats.items[j].gameObject.AddComponent<TweenAlpha>();
							twConstructionToys.from = 0.5f;
							twConstructionToys.to = 1;
							twConstructionToys.duration = 1;
							twConstructionToys.animationCurve = GameManager.instance.questBoard.questActionTree.animCurve;
						}
						
						twConstructionToys.enabled = false;
					}
				}

				// Material costs for the next level are listed only while the build panel has
				// focus, in build mode and below max level.
				if (isOnFocus && lvl < MaxProductionLevel && isBuild) {
					JsonData temp2 = new JsonData ();
					for (int i = 0; i < conConfigNext["materials"].Count; i++) {
						temp2.Add (ConfigManager.GetEquipmentConfig (conConfigNext["materials"].GetKeyByIndex(i)).CloneData());

						int quantity = ConfigManager.GetItemQuantityInPlayerInv (conConfigNext ["materials"].GetKeyByIndex (i));
						int needed = conConfigNext ["materials"] [i].ToInt ();
						// Colour coding: green when enough is held, red when none is held, and
						// white for a partial amount. For example, needing 4 while holding 2 shows
						// a white "2/4".
						if (needed <= quantity) {
							temp2 [i] ["value"] = "[00FF00]" + quantity + "/" + needed + "[-]";
						}
						else if (quantity == 0){
							temp2 [i] ["value"] = "[FF0000]" + quantity + "/" + needed + "[-]";
						}
						else{
							temp2 [i] ["value"] = "[FFFFFF]" + quantity + "/" + needed + "[-]";
						}
					}
					
					listMats.renderList (temp2);
				}
					RefreshAllocateDetail(conConfig);
			} else {
				JsonData defenseInv = ConfigManager.InventoryPlayerConfig ["construction"] ["Defensive"];
				int count = defenseInv [conId] ["Count"].ToInt ();
				
				JsonData conConfig = ConfigManager.GetConDefensiveConfig (conId);
				int limit = conConfig ["stats"] ["Limit"].ToInt ();
				
				JsonData btnTitleConfig = new JsonData();
				btnTitleConfig["label"] = ConfigManager.GetGUIString(conConfig["label"].ToString()) + ((count <= 0) ? "[777777] (" + ConfigManager.GetGUIString("notBuilt") + ")[-]" : string.Empty);
				btnTitleConfig["icon"] = "ScreenBuild_Icon_" + conId;
				btnTitle.render(btnTitleConfig);
				btnTitle.icon.SetSizePercent(0.8f);

				labelDesc.text = ConfigManager.DescConfig["construction"][conId].ToString();
				
				JsonData temp = new JsonData();
				for (int i=0; i<conConfig["stats"].Count; i++)
				{
					JsonData stat = new JsonData();
					stat["label"] = conConfig["stats"][i].ToFloat();

                    string statKey = conConfig["stats"].GetKeyByIndex(i);
                    if (statKey.Contains("Limit"))
                        continue;
					// The build time comes from the same config. It is hidden once the count
					// reaches the limit, since no more units can be built.
					if (statKey == "BuildTime") {
						if (count >= limit)
							continue;
						
						int totalTime = Mathf.FloorToInt(ConstructionManager.BaseTimeToTotalTime(stat["label"].ToFloat()) * 3600f);
						int hours = Mathf.FloorToInt((totalTime / 3600));
						int minutes = Mathf.FloorToInt((totalTime - hours * 3600) / 60);
						int seconds = totalTime - hours * 3600 - minutes * 60;
						
						string convertedTime = (hours < 10 ? "0" + hours + ":" : string.Empty + hours + ":");
						convertedTime += (minutes < 10 ? "0" + minutes + ":" : string.Empty + minutes + ":");
						convertedTime += (seconds < 10 ? "0" + seconds : string.Empty + seconds);
						
						stat["label"] = convertedTime;
					}
					
					stat["toolTip"] = conConfig ["stats"].GetKeyByIndex (i).ToUpperFirstLetterWithSpaces ();
					stat["icon"] = "ScreenBuild_Icon_Stat_" + conConfig ["stats"].GetKeyByIndex (i);
					
					temp.Add(stat);
				}
				
				listStats.renderList (temp);

				// Unlike production, the materials list here is filled whenever another unit can
				// be built, whatever the focus or mode.
				if (count < limit) {
					JsonData temp2 = new JsonData ();
					for (int i = 0; i < conConfig["materials"].Count; i++) {
						temp2.Add (ConfigManager.GetEquipmentConfig (conConfig["materials"].GetKeyByIndex(i)).CloneData());

						int needed = conConfig ["materials"] [i].ToInt ();
						int quantity = ConfigManager.GetItemQuantityInPlayerInv (conConfig ["materials"].GetKeyByIndex (i));
						if (needed <= quantity) {
							temp2 [i] ["value"] = "[00FF00]" + quantity + "/" + needed + "[-]";
						}
						else if (quantity == 0){
							temp2 [i] ["value"] = "[FF0000]" + quantity + "/" + needed + "[-]";
						}
						else{
							temp2 [i] ["value"] = "[FFFFFF]" + quantity + "/" + needed + "[-]";
						}
					}
					
					listMats.renderList (temp2);
				}

			}
		}
	}

	/// <summary>
	/// Resets the selection to null and empties the title, description, stats and materials.
	/// </summary>
	public void ClearDetail()
	{
		SelectedConId = null;
		SelectedConType = null;
		labelDesc.text = string.Empty;
		labelMats.gameObject.SetActive (false);
		btnTitle.render (null);
		listStats.renderList (null);
		listMats.renderList (null);
	}

	/// <summary>
	/// Leaves main mode first, then checks that another level or unit is allowed, and shows a popup
	/// and returns false if not. For production it renders each stat's current value with its
	/// change at the next level. It ends by rendering in build mode, using the stored selection
	/// rather than the arguments passed here.
	/// </summary>
	public bool PreBuild(string conId, string conType)
	{
		isOnMain = false;
		if (conType == "Production") {
			int conLevel = -1;
			JsonData conInv = ConfigManager.InventoryPlayerConfig ["construction"] [conType] [conId];
			conLevel = conInv ["Level"].ToInt ();
			if (conLevel >= MaxProductionLevel) {
				FormPopUp.show((string)ConfigManager.DescConfig["construction"]["maxLevelReached"], null, "cancel", null);
				return false;
			}
		
			JsonData curLevelData = ConfigManager.GetConProductionConfig (conId, conLevel);
			JsonData nextLevelData = ConfigManager.GetConProductionConfig (conId, conLevel + 1);
			
			JsonData statChanges = new JsonData ();
			for (int i = 0; i<nextLevelData["stats"].Count; i++) {
				string key = nextLevelData["stats"].GetKeyByIndex(i);
				// The change is the next level's value minus the current one. For example, Defense
				// 10 rising to 15 gives label 10 and bonus 5.
				float statMarginChange = nextLevelData ["stats"] [key].ToFloat() - curLevelData ["stats"] [key].ToFloat();
				
				JsonData tempData = new JsonData();
				tempData["label"] = curLevelData ["stats"] [i].ToFloat();
				tempData["bonus"] = statMarginChange;
				tempData["toolTip"] = curLevelData ["stats"].GetKeyByIndex (i).ToUpperFirstLetterWithSpaces();
				tempData["icon"] = "ScreenBuild_Icon_Stat_" + curLevelData ["stats"].GetKeyByIndex (i);
				
				statChanges.Add(tempData);
			}
			
			listStats.renderList (statChanges);
		} else {
			int conCount = 0;
			JsonData conInv = ConfigManager.InventoryPlayerConfig ["construction"] [conType] [conId];
			conCount = conInv ["Count"].ToInt ();
			
			JsonData conConfig = ConfigManager.GetConDefensiveConfig (conId);
			int limit = conConfig ["stats"] ["Limit"].ToInt ();
			
			if (conCount >= limit) {
				FormPopUp.show((string)ConfigManager.DescConfig["construction"]["buildLimit"], null, "cancel", null);
				return false;
			}
		}
		RenderDetail (SelectedConId, SelectedConType, true);
		return true;
	}
	
	public bool PreAllocate()
	{
		return true;
	}

	#endregion

	#region Input

	/// <summary>
	/// Handles the two-phase select. On main it computes the preview bonuses, decides whether the
	/// build button shows, and opens the build panel. In the build panel, pressing with the build
	/// button visible starts construction.
	/// </summary>
	void OnPressSelect()
	{
		if (isOnMain) {
			if (SelectedConId != null && SelectedConType != null) {
				int lvl, max;
				
				if (SelectedConType == "Defensive") {
					lvl = ConfigManager.InventoryPlayerConfig["construction"]["Defensive"][SelectedConId]["Count"].ToInt();
					max = ConfigManager.GetConDefensiveConfig(SelectedConId)["stats"]["Limit"].ToInt();
					// A defensive unit adds its full Defense, and the bonus box is hidden once the
					// limit is reached.
					if (lvl < max)
						bonusDefense.text = "+" + ConfigManager.GetConDefensiveConfig(SelectedConId)["stats"]["Defense"].ToInt();
					else
						bonusDefense.transform.parent.gameObject.SetActive(false);
				} else {
					lvl = ConfigManager.InventoryPlayerConfig["construction"]["Production"][SelectedConId]["Level"].ToInt();
					max = MaxProductionLevel;
					if (lvl < max) {
						int bonusdef = 0;
						int bonustoys = 0;

						// From Level 1 upward the preview is the change to the next level, so
						// Defense 10 becoming 25 shows "+15". At Level 0 or -1, the next level's
						// full values are shown.
						if (lvl > 0) {
							bonusdef = ConfigManager.GetConProductionConfig(SelectedConId, lvl + 1)["stats"]["Defense"].ToInt() - ConfigManager.GetConProductionConfig(SelectedConId, lvl)["stats"]["Defense"].ToInt();
							bonustoys = ConfigManager.GetConProductionConfig(SelectedConId, lvl + 1)["stats"]["Toys"].ToInt() - ConfigManager.GetConProductionConfig(SelectedConId, lvl)["stats"]["Toys"].ToInt();
						}
						else {
							bonusdef = ConfigManager.GetConProductionConfig(SelectedConId, lvl + 1)["stats"]["Defense"].ToInt();
							bonustoys = ConfigManager.GetConProductionConfig(SelectedConId, lvl + 1)["stats"]["Toys"].ToInt();
						}
						bonusDefense.text = "+" + bonusdef;
						bonusToys.text = "+" + bonustoys;
					} else {
						bonusDefense.transform.parent.gameObject.SetActive(false);
						bonusToys.transform.parent.gameObject.SetActive(false);
					}
				}
				// Only one construction can be in progress, so while one is running the build
				// button and both bonus boxes are hidden.
				if (!string.IsNullOrEmpty (ConstructionManager.CurrentBuildingId) 
				     || string.IsNullOrEmpty (SelectedConId)) {
					btnBuild.gameObject.SetActive (false);
					bonusToys.transform.parent.gameObject.SetActive(false);
					bonusDefense.transform.parent.gameObject.SetActive(false);
				}
				else{
					if (lvl < max)
						btnBuild.gameObject.SetActive (true);
					else
						btnBuild.gameObject.SetActive (false);
					bonusDefense.transform.parent.gameObject.SetActive(true);
					bonusToys.transform.parent.gameObject.SetActive((SelectedConType == "Production"));
				}
					
				// The build panel opens for anything below its limit and for any production
				// building even at max level, which still allows toy allocation there. The action
				// label reads Build for defensive or unbuilt constructions, and Upgrade otherwise.
				if (btnSelect.gameObject.activeInHierarchy) {
					if (lvl < max || SelectedConType == "Production") {
						btnBuild.actionName = (SelectedConType == "Defensive" || lvl < 0) ? ConfigManager.GetGUIString("Build") : ConfigManager.GetGUIString("Upgrade");
						
						TweenPosition twPos = TweenPosition.Begin(labelDesc.gameObject, 0.5f, new Vector3(-275, 35, 0));
						EventDelegate.Add(twPos.onFinished, delegate {
							GameObject.Destroy(twPos);
						});
						
						isOnMain = false;
						isOnFocus = true;
        				SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/GUI_SFX/UI_select", false, true);
					}
					else{
        				SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/GUI_SFX/UI_fail", false, true);
						Debug.Log("Max");

					}
				}
			}
		} else {
			// The build is started only while the build button is visible. On success the screen
			// returns to main and redraws the lists, totals, current-build button and detail.
			if (isOnFocus && btnBuild.gameObject.activeInHierarchy) {
				if (ConstructionManager.instance.StartBuilding (SelectedConId, SelectedConType))
				{	
					Debug.Log ("startBuild");
					isOnMain = true;
					isOnFocus = false;
					Refresh ();
					RenderTotalStats ();
					UpdateCurrentBuildingStatus ();
					RenderDetail (SelectedConId, SelectedConType, false);
				}
			}
		}
	}

    /// <summary>
    /// Returns true when the key was handled. The checks run in this order: input lock, select,
    /// back, toy allocation, help, list-to-list navigation, and finally the base screen.
    /// </summary>
    public override bool OnKeyPressed()
    {
        if (isDisableInput)
            return true;

        if (KeyManager.GetButtonDown("Jump") || KeyManager.GetButtonDown("Pause"))
        {
            OnPressSelect();
            return true;
        }
        else if (Input.GetKeyDown(KeyCode.Escape) || KeyManager.GetButtonDown("Technique"))
        {
            // Back leaves the build panel and returns to main. On main the key falls through to
            // the checks below and to base handling.
            if (!isOnMain)
            {
                Debug.Log("a");
                SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/GUI_SFX/gui_slide", false, true);
                isOnMain = true;
                isOnFocus = false;
                RenderDetail(SelectedConId, SelectedConType, false);
                return true;
            }
        }
		if (isOnFocus) {
			
			if (KeyManager.GetButtonDown ("Inventory") || KeyManager.GetButtonDown ("Map")) {
				// Toys can be moved only for a built production construction. Capacity is the Toys
				// stat of its current level's config.
				if (SelectedConType == "Production" && !string.IsNullOrEmpty (SelectedConId)) {
					JsonData production = ConfigManager.InventoryPlayerConfig ["construction"] ["Production"];
					int conLvl = production [SelectedConId] ["Level"].ToInt ();
					JsonData conInvConfig = ConfigManager.GetConProductionConfig (SelectedConId, conLvl);
					if (conLvl >= 0){
						SoundManager.Play3dSound (SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/GUI_SFX/UI_move", false, true);
						if (KeyManager.GetButtonDown("Inventory")){
							twBtnRemove.ResetToBeginning();
							twBtnRemove.enabled = true;
							twBtnRemove.PlayForward();

							// Removing a toy moves one from the construction back to FreeToys and
							// updates the guard side quest. With none assigned, the Toys row
							// flashes, the fail sound plays and false is returned.
							if (production [SelectedConId] ["Toys"].ToFloat () > 0) {
								production [SelectedConId].AddOrSetFloat("Toys", -1, false);
								QuestManager.instance.UpdateSideQuests(SelectedConId + "Toys", "Guard", -1, string.Empty);
								ConfigManager.InventoryPlayerConfig ["construction"].AddOrSetFloat("FreeToys", 1, false);
								if (ConstructionManager.instance.onDefenseChanges != null)
									ConstructionManager.instance.onDefenseChanges();
							}
							else {
								twConstructionToys.ResetToBeginning();
								twConstructionToys.enabled = true;
								twConstructionToys.PlayForward();
								SoundManager.Play3dSound (SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/GUI_SFX/UI_fail", false, true);
								return false;
							}
						}
						if (KeyManager.GetButtonDown("Map")){
							twBtnAdd.ResetToBeginning();
							twBtnAdd.enabled = true;
							twBtnAdd.PlayForward();
							float maxToys = conInvConfig["stats"]["Toys"].ToFloat();
							// Adding needs free space and a free toy. For example, Toys 2,
							// capacity 3 and FreeToys 1 become Toys 3 and FreeToys 0. A failure
							// flashes the full row or the empty free-toys row and returns false.
							if (production [SelectedConId] ["Toys"].ToFloat () < maxToys && ConfigManager.InventoryPlayerConfig ["construction"] ["FreeToys"].ToFloat () > 0) {
								production [SelectedConId].AddOrSetFloat("Toys", 1, false);
								QuestManager.instance.UpdateSideQuests(SelectedConId + "Toys", "Guard", +1, string.Empty);
								ConfigManager.InventoryPlayerConfig ["construction"].AddOrSetFloat("FreeToys", -1, false);
								if (ConstructionManager.instance.onDefenseChanges != null)
									ConstructionManager.instance.onDefenseChanges();
							}
							else {
								if (production [SelectedConId] ["Toys"].ToFloat () == maxToys) {
									twConstructionToys.ResetToBeginning();
									twConstructionToys.enabled = true;
									twConstructionToys.PlayForward();
								}
								if (ConfigManager.InventoryPlayerConfig ["construction"] ["FreeToys"].ToFloat () == 0) {
									twFreeToys.ResetToBeginning();
									twFreeToys.enabled = true;
									twFreeToys.PlayForward();
								}
								SoundManager.Play3dSound (SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/GUI_SFX/UI_fail", false, true);
								return false;
							}
						}
						
						// After a successful move the inventory is saved, the detail and totals
						// are rendered again, and ConstructionManager refreshes its build time and
						// chess pieces.
						ConfigManager.savePlayerInventory();
						RenderDetail (SelectedConId, SelectedConType, false);
						RenderTotalStats ();
						ConstructionManager.UpdateBuildingTime();
						ConstructionManager.instance.UpdateChessPieces();
						return true;
					}
				}
			}
		}

		if (KeyManager.GetButtonDown("Interact"))
		{
			// Interact replays the Builder tutorial only when it has been seen before and is not
			// already showing. Otherwise it returns false without reaching the base handler.
			if (ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString("Builder") 
			    && !showingTutorial) {
				TutorialManager.instance.crIndex = 3;
				TutorialManager.instance.FinishStep ("Builder", string.Empty);
				TutorialManager.instance.InitTutorial ("3a");
				showingTutorial = true;
				return true;
			} else
				return false;
			
		}
		#region Control your nav
		// In the build panel every remaining key is swallowed, so list navigation stays frozen.
		if (isOnFocus) {
			return true;
		} else {
			if (listProduction.gameObject.activeInHierarchy) {
				// Down on the production list moves focus to the matching item found in the
				// defensive list's container. Up on the defensive list does the reverse below.
				if (GUIManager.instance.selectedGUIObject == listProduction && listProduction.selectedIndex >= 0 && KeyManager.GetButtonDown("Down")) {
					ListItem listIndex = listProduction.items[listProduction.selectedIndex].findNeighbor(-1, 0, false, listDefensive.itemContainer).GetComponent<ListItem>();
					if (listIndex != null) {
						GUIManager.instance.selectedGUIObject = listDefensive;
						listDefensive.selectedIndex = listIndex.listIndex;
					}
				}
				
			}
			
			if (listDefensive.gameObject.activeInHierarchy) {
				if (GUIManager.instance.selectedGUIObject == listDefensive && listDefensive.selectedIndex >= 0 && KeyManager.GetButtonDown("Up")) {
					ListItem listIndex = listDefensive.items[listDefensive.selectedIndex].findNeighbor(1, 0, false, listProduction.itemContainer).GetComponent<ListItem>();
					if (listIndex != null) {
						GUIManager.instance.selectedGUIObject = listProduction;
						listProduction.selectedIndex = listIndex.listIndex;
					}
				}
				
			}
		}
		#endregion
		if (base.OnKeyPressed())
			return true;
		return false;
	}
	#endregion
}
