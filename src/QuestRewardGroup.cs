/*
 * Runs the quest reward popup. Show instantiates it under the UI root, and ShowQuestReward uses
 * the common rewards when there are any and otherwise a pick-one list. The list fills after 0.5
 * seconds and accepting is enabled after 1 second. Accepting grants rewards to gold, inventory or
 * craftables through ApplyRewardData, and then PlayAnimReceive animates the remaining cards one at
 * a time. When the list is empty the popup destroys itself and calls onVisualFinish. While enabled
 * it dims the camera and holds a controller lock.
 */
using UnityEngine;
using LitJson;

public class QuestRewardGroup : ListBase {

	public static QuestRewardGroup instance;

	public static GameObject rewardBoardPref;
	JsonData selectRewardData;
	JsonData commonRewardData;
	public GameObject rewardObject;
	public GameObject rewardItemPref;
	public Transform commonRewardGroup;


	const int REWARD_ITEM_WIDTH = 150;

	public GameObject btnAccept;

	OnReceiveRewards onReceiveRewards;
	OnVisualFinish onVisualFinish;

	/// <summary>
	/// Index of the picked card in select mode, -1 until a card is toggled.
	/// </summary>
	public int selectedRewardIndex = -1;

	public UILabel lbDesc;
	public UILabel lbComplete;

	


	/// <summary>
	/// Set after 1 second. Before that, toggles are ignored and Jump or Pause are swallowed.
	/// </summary>
	bool isReady = false;
	public RewardType rewardType;
	int receiveIndex;

	public bool cancelable = true;

	public delegate void OnCancel ();
	public OnCancel onCancel;

	public enum RewardType {
		Select,
		Common,
	}
	
	// Use this for initialization
	void Start ()
	{
		instance = this; 
		ConfigManager.instance.onAddToInventoryPlayer += onAddToInv;
	}

	void onAddToInv (string itemId, string itemType){
	}

	/// <summary>
	/// The lock count rises here and falls in OnDisable, so each enable and disable pair leaves it
	/// unchanged.
	/// </summary>
	void OnEnable (){
		CameraController.instance.PlayDimEffect (false);
		CharController.instance.ClearInput ();
		CharController.instance.IncreaseLockControllerCount();
	}

	void OnDisable (){

		CameraController.instance.PlayDimEffect (true);	
		CharController.instance.DecreaseLockControllerCount();
		GUIManager.instance.selectedGUIObject = null;
		toggledIndex = -1;
	}
	public void ShowQuestReward (JsonData allRewardData, OnReceiveRewards onReceive){
		
		// Both keys must exist. Common rewards win whenever there is at least one, and select
		// rewards show only otherwise.
		commonRewardData = allRewardData ["CommonReward"];
		selectRewardData = allRewardData ["SelectReward"];
		JsonData rewardData = null;
		if (commonRewardData.Count > 0) {
			rewardType = RewardType.Common;
			rewardData = commonRewardData;
			
			
			
		}else {
			rewardType = RewardType.Select;
			rewardData = selectRewardData;
		}

		onReceiveRewards = onReceive;

		GUIManager.instance.selectedGUIObject = this;




		// The accept button appears 0.5 seconds after the items, which themselves appear 0.5
		// seconds after activation.
		GameManager.instance.StartDelayRealtime (1f, () => {
			isReady = true;
			btnAccept.gameObject.SetActive (true);});

		GameManager.instance.StartDelayRealtime (0.5f, () => {
			lbDesc.gameObject.SetActive (true);
			InitRewardItems (rewardData);
			lbDesc.text = (string) ConfigManager.DescConfig["quest"][rewardType == RewardType.Select ? "rewardSelectTitle": "rewardCommonTitle"];
			selectedIndex = 0;
		});

		gameObject.SetActive (true); 

	}


	public void HideQuestReward (){
		gameObject.SetActive (false);
		instance = null;
	}

	public void InitRewardItems (JsonData rewardData){
		if (rewardData != null && rewardData.Count > 0) {
			gameObject.SetActive (true);

			applySelectedIndex = applySelectedIndex_listMenu;
			applyToggledIndex = applyToggledIndex_listMenu;
			onToggleItem = onToggleItem_listMenu;
			JsonData tmp = GetSelectRewardList (rewardData);
			renderList (tmp);


			// Centers the grid: 3 rewards shift it left by one cellWidth, and 4 rewards by 1.5.
			grid.transform.localPosition = Vector3.left * (rewardData.Count-1)/2 * grid.cellWidth;
			for (int i = 0; i < tmp.Count; i++) {
				string itemId = (string) tmp[i]["itemId"];
				string itemName = GetItemNameByItemId (itemId);
				ListItem item = items[i].GetComponent <ListItem>();
				if ((bool) item.data["isBlueprint"]) {
					item.icon.atlas = ConfigManager.instance.blueprintAtlas;
				}
				item.topLabel.text = itemName;
				SetSelectItem (i, false);
			}
		}
		
	}

	private string GetItemNameByItemId (string itemId){
		JsonData equipmentItemJd = ConfigManager.GetEquipmentConfig (itemId);
		return (string) equipmentItemJd["label"];
	}

	

	/// <summary>
	/// Toggling a card grants it at once. The toggle is ignored while no card is toggled, before
	/// ready, or once accepting has hidden the button.
	/// </summary>
	public void onToggleItem_listMenu (int index, int oldIndex){
		if (toggledIndex == -1 || !isReady) return;
		if (!btnAccept.gameObject.activeSelf) return;
		selectedRewardIndex = index;
		ApplyReward ();
		Debug.Log ("receive reward");

	}

	

	public void applyToggledIndex_listMenu (int newIndex, int oldIndex = -1)
	{
		// The nested ifs return only when the popup is ready and the button is hidden, which is
		// after accepting. Before ready, the highlight still updates.
		if (isReady)
		if (!btnAccept.gameObject.activeSelf) return;
		if (oldIndex >= 0) {
			SetSelectItem(oldIndex, false);

		}
		if (newIndex >= 0) {
			SetSelectItem (newIndex, true);

		}
	}
	
	public void applySelectedIndex_listMenu (int newIndex, int oldIndex = -1)
	{	
		if (isReady)
		if (!btnAccept.gameObject.activeSelf) return;
		// The toggled card keeps its highlight while the cursor passes over it.
		if (oldIndex >= 0 && oldIndex != toggledIndex) {
			if (items.Count > 0)
			SetSelectItem(oldIndex, false);
		}
		if (newIndex >= 0 && newIndex != toggledIndex) {
			if (items.Count > 0)
			SetSelectItem (newIndex, true);
			
		}


		UIToggle[] allButtons = GetComponentsInChildren <UIToggle>();

	}

	private void SetSelectItem (int index, bool value){
		if (isReady)
		if (!btnAccept.gameObject.activeSelf) return;
		// Type 0 is Select, where only highlighted cards show the Select marker. In Common mode
		// every card shows it.
		if ((int)rewardType == 0) {
			items[index].transform.FindChild("Toggle/Select").gameObject.SetActive (value);
			items[index].transform.FindChild("Toggle/Deselect").gameObject.SetActive (!value);
		}else {
			items[index].transform.FindChild("Toggle/Select").gameObject.SetActive (true);
			items[index].transform.FindChild("Toggle/Deselect").gameObject.SetActive (false);
		}

	}
	
	GameObject InitRewardObject (int index){

		GameObject rewardObject = (GameObject) GameObject.Instantiate (rewardItemPref);
		rewardObject.transform.parent = commonRewardGroup.transform;
		rewardObject.transform.localScale = Vector3.one;
		return rewardObject;

	}


	void UpdateCommonRewardPos ( ){

		if (commonRewardData.Count > 0) {
			// Example: 3 items give baseX -150 and positions -150, 0 and 150, while 2 items give
			// -75 and 75.
			int baseX = -(commonRewardData.Count-1)*REWARD_ITEM_WIDTH / 2;
			for (int i = 0; i < commonRewardGroup.childCount; i++) {
				commonRewardGroup.GetChild(i).transform.localPosition = new Vector3 (baseX+REWARD_ITEM_WIDTH*i,0,0);
			}
		}

	}

	void UpdateSelectRewardPos (){
		if (selectRewardData.Count > 0) {
			// Centers the grid with a step of 100: 3 rewards shift it 100 to the left.
			transform.FindChild ("Grid").localPosition = Vector3.left*(selectRewardData.Count-1)*100/2;
			
			
		}
		
		
		
		
	}


	/// <summary>
	/// rewardData is an object keyed by item id. Each entry becomes an array record whose label and
	/// Quantity both hold the quantity.
	/// </summary>
	public JsonData GetSelectRewardList (JsonData rewardData){

		JsonData result = JsonMapper.ToObject ("[]");
		for (int i = 0; i < rewardData.Count; i++) {
			string itemId = rewardData.GetKeyByIndex (i);
			JsonData itemData = new JsonData ();
			itemData ["itemId"] = itemId;
			itemData ["label"] = rewardData [itemId]["Quantity"];
			itemData ["Quantity"] = rewardData [itemId]["Quantity"];
			itemData ["icon"] = itemId; 
			if (rewardData[itemId].ContainsKey ("Type")) {
				// With a Type, isCard is the negation of In over "coin" and "material". Without
				// one, every id except "Nuts" is a card.
				itemData ["isCard"] = !rewardData[itemId]["Type"].ToString().In(new string []{"coin", "material"});
			}else {
				itemData ["isCard"] = (itemId != "Nuts");
			}
			
			if (rewardData [itemId].ContainsKey ("price")) {
				itemData ["price"] = rewardData [itemId]["price"];
			}
			if (rewardData[itemId].ContainsKey ("Type") && (string) rewardData[itemId]["Type"] == "Blueprint") {
				itemData["isBlueprint"] = true;
			}else {
				itemData["isBlueprint"] = false;
			}
			itemData["name"] = itemId;
			
			result.Add (itemData);
		}

		return result;
	}

	/// <summary>
	/// "Coin" grants gold parsed from the label text, and int.Parse throws if that text is not an
	/// integer. Ids containing "Blueprint" lose that part and are saved as craftable under their
	/// equipment type. Anything else goes to the inventory.
	/// </summary>
	void ReceiveSelectReward (ListItem item){
		string itemId = (string) item.data["name"];
		if (itemId == "Coin") {
			GameManager.instance.SetBonusGold (int.Parse (item.label.text));
			Debug.Log ("Obtain " + item.label.text + " coins");
		}else if (itemId.Contains ("Blueprint")) {
			itemId = itemId.Replace ("Blueprint", string.Empty);
			
			string type = ConfigManager.GetEquipmentConfig (itemId) ["type"].ToString ();
			JsonData blueprints = ConfigManager.instance.CraftablesConfig [type];
			blueprints[itemId] = JsonMapper.ToObject ("{}");
			
			ConfigManager.saveCraftables ();


			
			if (!ConfigManager.instance.newBlueprints.Contains (itemId)){
				ConfigManager.instance.newBlueprints.Add (itemId);
			}
		}else {
			ConfigManager.addToInventory (ConfigManager.InventoryPlayerConfig["inventory"], itemId);
			Debug.Log ("Obtain " + item.icon.spriteName);
		}
	}


	

	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// In select mode, the cards that were not picked fade out first. The receive animation starts
	/// from the fade callback of the last card not picked, or straight away when only one card is
	/// shown.
	/// </summary>
	void ApplyReward (){
		btnAccept.gameObject.SetActive (false);
		lbDesc.gameObject.SetActive (false);
		JsonData receivingItemData = null;
		if (rewardType == RewardType.Common) {
			receivingItemData = commonRewardData;
			PlayAnimReceive();
		}else {
			receivingItemData = selectRewardData;
			
				if (items.Count > 1){
				for (int i = 0; i < items.Count; i++) {
					if (i != selectedRewardIndex) {//don't destroy the selected item
	                    TweenAlpha twen = TweenAlpha.Begin (items[i].gameObject, 0.2f, 0);
						if (i == (selectedRewardIndex == items.Count - 1 ? items.Count - 2 : items.Count - 1)){
							EventDelegate.Add (twen.onFinished, new EventDelegate.Callback( PlayAnimReceive));
						}
					}
					

				}
				}else {
					PlayAnimReceive();
				}
			
		}
		
		// Granting happens before any animation ends, so isExist and bonusNuts are already stored
		// when OnAnimReceiveFinish reads them. Common mode grants every item, while select mode
		// grants only the picked one.
		for (int i = 0; i < items.Count; i++) {
			if (rewardType == RewardType.Select) {
				if (i != selectedRewardIndex){
					continue;
				}
			}
			ApplyRewardData (items[i].data);
		}
		
		// The callback fires once and is then cleared.
		if (onReceiveRewards != null) {
			onReceiveRewards ();
			onReceiveRewards = null;
		}
	}

	/// <summary>
	/// Nuts add Quantity to gold, and misc items stack into the inventory without counting as
	/// owned. Any other item the player already has, in craftables for blueprints or the inventory
	/// otherwise, gives its price in gold instead, or 0 without a price.
	/// </summary>
	private void ApplyRewardData (JsonData rewardItemData){
		string itemId = (string) rewardItemData ["itemId"];
		bool blueprint = rewardItemData.ContainsKey ("isBlueprint") && (bool) rewardItemData["isBlueprint"];

		if (itemId == "Nuts"){
			GameData.instance.playerData.gold += (int) rewardItemData["Quantity"];
		}else {
			JsonData equipmentItemJd = ConfigManager.GetEquipmentConfig (itemId);
			string itemType = (string) equipmentItemJd ["type"];
			if (itemType == "misc") {
				ConfigManager.addToInventory (ConfigManager.InventoryPlayerConfig["inventory"], itemId, itemType, (int) rewardItemData["Quantity"]);
				rewardItemData["isExist"] = false;
				return;
			}
			
			bool existed = false;
			int bonusNuts = 0;
			
			if (blueprint) {
				existed = ConfigManager.instance.CraftablesConfig[itemType].ContainsKey(itemId);
			}else {
				existed = ConfigManager.InventoryPlayerConfig["inventory"][itemType].ContainsKey(itemId);
			}
			
			if (existed) {
				
				if (existed && rewardItemData.ContainsKey ("price")){
					bonusNuts = (int) rewardItemData["price"];
				}
				GameData.instance.playerData.gold += bonusNuts; 
				rewardItemData["bonusNuts"] = bonusNuts;
				
			}else {
				if (blueprint) {
					ConfigManager.instance.CraftablesConfig[itemType][itemId] = JsonMapper.ToObject ("{}");
					if (!ConfigManager.instance.newBlueprints.Contains (itemId)){
						ConfigManager.instance.newBlueprints.Add (itemId);
					}
				} else {
					ConfigManager.addToInventory (ConfigManager.InventoryPlayerConfig["inventory"], itemId, itemType);
					if (!ConfigManager.instance.newItems.Contains (itemId)){
						ConfigManager.instance.newItems.Add (itemId);
					}
				}
				
			}
			
			rewardItemData["isExist"] = existed;

			

		}
	}


	void PlayAnimReceive  (){
		if (items.Count > 0) {
			
			// Unpicked cards have faded to alpha 0 and are dropped without animation.
			if (items[0].widget.alpha == 0) {//in case of old item
				items.RemoveAt(0);
				PlayAnimReceive ();return;
			}
			
			
			// Each card fades and doubles in scale over 0.5 seconds. Its finish handler removes it
			// and continues the chain, so cards play one after another.
			TweenAlpha tw = TweenAlpha.Begin (items[0].gameObject, 0.5f, 0);
			TweenScale.Begin (items[0].gameObject, 0.5f, 2*Vector3.one);
			EventDelegate.Add (tw.onFinished, delegate {
				OnAnimReceiveFinish ();
			});
		}else {
			// Destroy takes effect at the end of the frame, so onVisualFinish still runs.
			Destroy (gameObject);
				if (onVisualFinish != null){
					onVisualFinish ();
				}
		}
	}

	void OnAnimReceiveFinish () {
		
		ListItem item = UITweener.current.gameObject.GetComponent <ListItem>();
		JsonData itemData = item.data;
		items.Remove (item);
		string itemId = (string) itemData["itemId"];
		bool isBlueprint = (bool) itemData["isBlueprint"];
		
		// Non-card rewards only update the gold display, Nuts by Quantity, and the chain moves
		// straight on.
		if (!itemData["isCard"].ToBool ()){
			if (itemId == "Nuts"){
				UIIngame.instance.UpdateExtraGold((int)itemData["Quantity"]);
			}
			PlayAnimReceive();
			return;
		}
		ScrollDrop sd = GameManager.instance.CreateVisualItemCard (itemId, Character.instance.transform, isBlueprint); 
		bool isExist = (bool) itemData ["isExist"];

		// Cards already owned get an extra line with the bonus nuts. The chain resumes only when
		// the visual card hides.
		sd.OnShowComplete = delegate() {
			if (isExist) {
				sd.label.text += "\n" + string.Format ((string) ConfigManager.DescConfig["blueprint"][isBlueprint? "CardReadyUnlocked" : "CardReadyAcquired"], (int) itemData["bonusNuts"]); 
				UIIngame.instance.UpdateExtraGold ((int) itemData["bonusNuts"]);
			}
		};

		sd.OnHideComplete = delegate() {
			PlayAnimReceive();
		};
	}

	public override bool OnKeyPressed ()
	{
		if (KeyManager.GetButtonDown ("Technique") || Input.GetKeyDown(KeyCode.Escape)) {
			// Cancel closes the popup without granting anything, but only when it is cancelable,
			// ready and not yet accepted.
			if (cancelable && isReady && btnAccept.gameObject.activeSelf) {
				if (onCancel != null){
					onCancel();
				}
				Destroy (gameObject);
			}
		}
		// Jump and Pause are swallowed before ready and otherwise reach the base handling.
		// Interact is always swallowed.
		if (KeyManager.GetButtonDown ("Jump") || KeyManager.GetButtonDown ("Pause")) {
			if (!isReady) return true;
		}
		if (KeyManager.GetButtonDown ("Interact")) {
			return true;
		}


		base.OnKeyPressed ();


		return true;
	}


	/// <summary>
	/// The prefab is loaded from Resources once and cached. cancelable and onVisualFinish are set
	/// after ShowQuestReward but before they are first read, by a cancel after ready or at the end
	/// of the chain.
	/// </summary>
	public static void Show (JsonData rewardData, bool cancelable, OnReceiveRewards onReceived, OnVisualFinish onVisualFinish){
		if (rewardBoardPref == null) {
			rewardBoardPref = Resources.Load ("GUI/QuestRewardBoard") as GameObject;
		}
		GameObject questRewaradBoard = (GameObject) GameObject.Instantiate (rewardBoardPref);
		questRewaradBoard.transform.parent = GameManager.instance.uiRoot.transform;
		questRewaradBoard.transform.localScale = Vector3.one;
		questRewaradBoard.transform.localPosition = Vector3.zero;
		
		QuestRewardGroup qrg = questRewaradBoard.GetComponent <QuestRewardGroup>();
		qrg.ShowQuestReward (rewardData, onReceived);
		qrg.onVisualFinish = onVisualFinish;
		qrg.cancelable = cancelable;
		instance = qrg;
	}

	public static void Show (JsonData rewardData, bool cancelable, OnReceiveRewards onReceived){
		Show (rewardData, cancelable, onReceived, null);
	}

	public delegate void OnReceiveRewards ();
	public delegate void OnVisualFinish ();

}
