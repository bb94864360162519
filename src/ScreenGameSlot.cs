/*
 * A save-slot picker that lists slot data, recalls the last slot from PlayerPrefs and, on a
 * choice, loads that slot's inventory from local or Steam storage. It fills in missing keys and
 * then hands control to the game. A short real-time delay after each refresh and a deleting flag
 * both block selection. A delete button removes the highlighted slot after confirmation.
 */
using UnityEngine;
using LitJson;

public class ScreenGameSlot : ScreenBase {
	/// <summary>
	/// Seconds after Refresh, counted by Update in real time, before a selection is accepted.
	/// Earlier picks are ignored.
	/// </summary>
	public const float DELAY_TIME = 0.1f;
	
	public static ScreenGameSlot instance;
	
	public ListBase listMenu;
	public UILabel saveTypeText;
	public GameObject deleteBtn;
	
	public GameObject selectGroup;
	
	private bool isDeleting;
	
	protected override void Awake()
	{
		base.Awake();
		instance = this;
	}

	public override void firstTimeInit(){
		base.firstTimeInit();
		listMenu.applySelectedIndex = applySelectedIndex_listMenu;
		listMenu.onToggleItem = onToggleItem_listMenu;
		Refresh();
	}

	private void Refresh() {
		ConfigManager.instance.LoadGameSlotsData();
		listMenu.renderList(ConfigManager.gameSlotsData);
		// A stored slot of 3 or more falls back to 0; for example, 5 gives 0.
		int slot = PlayerPrefs.GetInt("gameSlot", 0);
		if (slot >= 3) { slot = 0; }
		listMenu.selectedIndex = slot;
		_time = 0f;
		ConfigManager.GameDatasCorrupted.Clear();
		// Shows the local or Steam save text, and with Steam the player's persona name is
		// appended.
		saveTypeText.text = (string)ConfigManager.DescConfig["system"][ConfigManager.usingLocalData ? "localData" : "steamData"];
		if (!ConfigManager.usingLocalData) { saveTypeText.text += "\n(" + Steamworks.SteamFriends.GetPersonaName() + ")"; }
	}
	
	public void onToggleItem_listMenu(int index, int oldIndex)
	{
		if(this.isDeleting)
			return;
		if(this._time < DELAY_TIME)
			return;

		ConfigManager.gameSlot = index;

		// A null entry means the slot is not loaded yet. It is loaded from local or Steam storage
		// and cached in gameSlotsData for later picks.
		if (ConfigManager.gameSlotsData[index]==null){
			bool corrupted;
			if (ConfigManager.usingLocalData){
				ConfigManager.InventoryPlayerConfig = ConfigManager.loadData("inventoryPlayer", ConfigManager.gameSlot, true, out corrupted);
			}else{
				ConfigManager.InventoryPlayerConfig = ConfigManager.LoadDataSteam("inventoryPlayer", ConfigManager.gameSlot, true, out corrupted);
			}
			ConfigManager.gameSlotsData[index] = ConfigManager.InventoryPlayerConfig;
		}else{
			ConfigManager.InventoryPlayerConfig = ConfigManager.gameSlotsData[index];
		}
		
		
		// Missing keys are added so later code can read them. equippedVisual is copied from
		// equipped through a JSON round trip, and the others are set to empty arrays.
		if (!ConfigManager.InventoryPlayerConfig.ContainsKey("equippedVisual")){
			Debug.LogError("inventoryPlayer MISSING KEY equipedVisual");
			string equipped = ConfigManager.InventoryPlayerConfig["equipped"].ToJson();
			ConfigManager.InventoryPlayerConfig["equippedVisual"] = JsonMapper.ToObject(equipped);
		}
		
		if (!ConfigManager.InventoryPlayerConfig.ContainsKey("UsedWeaponType")){
			ConfigManager.InventoryPlayerConfig["UsedWeaponType"] = JsonMapper.ToObject("[]");
		}
		
		if (!ConfigManager.InventoryPlayerConfig.ContainsKey("UsedEquipmentType")){
			ConfigManager.InventoryPlayerConfig["UsedEquipmentType"] = JsonMapper.ToObject("[]");
		}
		
		if (!ConfigManager.InventoryPlayerConfig.ContainsKey("KilledEnemy")){
			ConfigManager.InventoryPlayerConfig["KilledEnemy"] = JsonMapper.ToObject("[]");
		}
		
		if (!ConfigManager.InventoryPlayerConfig.ContainsKey("VisitedRoomType")){
			ConfigManager.InventoryPlayerConfig["VisitedRoomType"] = JsonMapper.ToObject("[]");
		}
		if (!ConfigManager.InventoryPlayerConfig.ContainsKey("CollectedMaterial")){
			ConfigManager.InventoryPlayerConfig["CollectedMaterial"] = JsonMapper.ToObject("[]");
		}
		ConfigManager.instance.PlayTimeStart = System.DateTime.Now;
		
		GameManager.instance.isUpgradeAvailable = GameManager.instance.CheckUpgradeAvailable();

		// With the data ready, the temporary GUI object is destroyed, the screen hidden and the
		// game continued. The slot is stored as the default for next time.
		Destroy(GUIManager.baseTemp);
		GUIManager.instance.hideScreen();
		GUIManager.instance.OnContinueGameSelected();
		
		PlayerPrefs.SetInt("gameSlot", index);
		PlayerPrefs.Save();
	}
	
	protected override void OnEnable(){
		base.OnEnable();
		
		GUIManager.instance.selectedGUIObject = listMenu;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		UIIngame.instance.gameObject.SetActive(true);
	}

	/// <summary>
	/// Swaps sprite, gradients and fade between the old and new item, and moves selectGroup to the
	/// new row's height. The delete button shows only when the slot has data.
	/// </summary>
	public void applySelectedIndex_listMenu(int newIndex, int oldIndex = -1){
		if(isDeleting)
			return;
		if(oldIndex >= 0)
		{
			ListItemGameSlot item = listMenu.items[oldIndex].GetComponent<ListItemGameSlot>();
			UISprite icon = item.icon;
			item.nightText.applyGradient = false;
			item.nightLabel.applyGradient = false;
			item.gameObject.GetComponent<TweenAlpha>().PlayReverse();
			icon.spriteName = "game_slots_bg_deselected";
		}
		
		if(newIndex >= 0)
		{
			ListItemGameSlot item = listMenu.items[newIndex].GetComponent<ListItemGameSlot>();
			UISprite icon = item.icon;
			icon.spriteName = "game_slots_bg_selected";
			item.nightText.applyGradient = true;
			item.nightLabel.applyGradient = true;
			item.gameObject.GetComponent<TweenAlpha>().PlayForward();
		}

		Vector3 pos = selectGroup.transform.localPosition;
		pos.y = listMenu.items[newIndex].transform.localPosition.y + listMenu.grid.transform.localPosition.y;
		selectGroup.transform.localPosition = pos;

		JsonData data = listMenu.items[newIndex].data;
		if(data != null){
			deleteBtn.gameObject.SetActive(true);
		}else{
			deleteBtn.gameObject.SetActive(false);
		}
	}
	
	float _time = 0.0f;
	
	private void DeleteSlot(int slot) {
		ConfigManager.DeleteGameSlot(slot);
		Refresh();
	}
	
	private void Update() {
		_time += RealTime.deltaTime;

		// An empty slot is ignored. isDeleting blocks selection while the popup is open, and the
		// callback clears it whatever the answer.
		if(KeyManager.GetButtonDown(deleteBtn.GetComponent<CustomButton>().buttonName)){
			if (listMenu.items[listMenu.selectedIndex].data== null) return;
			isDeleting = true;
			string strText = (string)ConfigManager.DescConfig["system"]["DeleteSlotConfirm"];
			FormPopUp.show(strText, "OK", "CANCEL", delegate(bool anser) { if (anser) { DeleteSlot(listMenu.selectedIndex); Refresh(); } isDeleting = false; });
		}
	}
}
