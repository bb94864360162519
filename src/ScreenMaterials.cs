/*
 * Shows the player's stored materials as a grid of slots and lets the player sell a chosen
 * quantity of one for gold. UpdateMaterialsData rebuilds the slots from the material catalogue and
 * the player's inventory, reusing grid children. It then restores the selection and calls
 * UpdateTradeGroup, which clamps tradeCount and refreshes the price, quantity and name labels.
 * Update turns Glide and Dash presses into single steps, and held keys into accelerating steps, of
 * tradeCount. Selling takes two clicks: the first shows a confirmation label, the second pays out,
 * stores the reduced quantity, saves and rebuilds the grid.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class ScreenMaterials : ScreenBase
{
	public static ScreenMaterials instance;
	public ListBase listButtons;
	public UIGrid grid;
	public GameObject itemPref;
	public UILabel costText;
	public UILabel tradeQuantityText;
	public UILabel discardText;
	public UILabel materialNameText;
	public CustomButton tradeBtn;
	public GameObject tradeGroup;
	/// <summary>
	/// +1 while Dash is held, -1 while Glide is held, 0 otherwise. Update reads it to repeat the
	/// step.
	/// </summary>
	public int holdDirection = 0;
	/// <summary>
	/// Number of units to sell. UpdateTradeGroup keeps it between 1 and the selected material's
	/// quantity.
	/// </summary>
	public int tradeCount = 1;
	/// <summary>
	/// Index into slots of the selected material; -1 until the first fill selects slot 0.
	/// </summary>
	public int selectedIndex = -1;
	List<ButtonBase> slots = new List<ButtonBase>();
	/// <summary>
	/// Seconds left until the next repeat step. The first repeat waits 0.6 s after a press, then
	/// each repeat waits currentHoldDelay.
	/// </summary>
	public float activeHoldKeyDelay = 0.5f;
	/// <summary>
	/// Repeat interval for a held key. It shrinks by 0.05 per second of real time and is clamped to
	/// 0.01–0.1 s. After the 0.6 s start delay it is about 0.1 − 0.03 = 0.07 s.
	/// </summary>
	public float currentHoldDelay = 0.1f;
	
	public override void firstTimeInit()
	{
		base.firstTimeInit();
		UpdateMaterialsData();
		
		tradeBtn.actionName = ConfigManager.GetGUIString("TRANSMUTE");
	}

	public void UpdateMaterialsData ()
	{
		slots.Clear();
		JsonData allMaterials = ConfigManager.equipmentsConfig["misc"]["items"];
		JsonData playerMaterials = ConfigManager.InventoryPlayerConfig["inventory"]["misc"];
		
		if (allMaterials.Count > 0)
		{
			// The sellMaterial tutorial starts only once, the first time the catalogue has any
			// entries; it is then recorded in guidedObjects.
			if (!ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString("sellMaterial") ) {
				TutorialManager.instance.InitTutorial("sellMaterial");
				ConfigManager.InventoryPlayerConfig["guidedObjects"].Add("sellMaterial");
			}
		}
		
		int index = 0;
		int itemIndex = 0;
		
		// Walks the catalogue keys while index counts up alongside them. allMaterials[index] is
		// read by position, so it pairs with materialId only if the key order matches the
		// positional order.
		foreach (string materialId in ((IDictionary)allMaterials).Keys)
		{
			JsonData materialData = allMaterials[index] as JsonData;
			index++;
			
			if (playerMaterials.ContainsKey(materialId))
			{
				JsonData materialInfo = playerMaterials[materialId] as JsonData;
				GameObject itemObj;
				
				// Reuses existing grid children by position and instantiates the prefab only when
				// the grid has run out of children.
				if (itemIndex >= grid.transform.childCount)
				{
					itemObj = Instantiate(itemPref) as GameObject;
					itemObj.transform.parent = grid.transform;
				}
				else
				{
					itemObj = grid.transform.GetChild(itemIndex).gameObject;
					itemObj.gameObject.SetActive(true);
				}
				
				ButtonBase itemButtonBase = itemObj.GetComponent<ButtonBase>();
				itemButtonBase.icon.spriteName = materialId;
				itemButtonBase.label.text = string.Empty + materialInfo["quantity"];
				
				int oldItemIndex = itemButtonBase.listIndex;
				itemButtonBase.listIndex = itemIndex;
				
				// A slot that moved to a new position drops its highlight so the old selection
				// mark does not carry over.
				if (oldItemIndex != itemButtonBase.listIndex)
				{
					itemButtonBase.showSelect(false);
				}
				
				// The "new" marker shows for materials listed in newMaterials, which OnDisable
				// clears.
				itemObj.transform.FindChild("NewSprite").gameObject.SetActive(ConfigManager.instance.newMaterials.Contains(materialId));
				
				slots.Add(itemButtonBase);
				
				UIEventListener.Get(itemButtonBase.gameObject).onClick = onClick_btnSlot;
				UIEventListener.Get(itemButtonBase.gameObject).onSelect = onSelect_btnSlot;
				
				// Each slot carries a clone of the catalogue entry plus its id and owned quantity.
				// Clicks and UpdateTradeGroup read price, quantity and label from it.
				itemButtonBase.data = materialData.CloneData();
				itemButtonBase.data["materialId"] = materialId;
				itemButtonBase.data["quantity"] = materialInfo["quantity"];
				
				itemIndex++;
			}
		}
		
		// Hides leftover children from an earlier, longer fill instead of destroying them.
		for (int i=slots.Count; i<grid.transform.childCount; i++)
		{
			grid.transform.GetChild(i).gameObject.SetActive(false);
		}

		grid.Reposition();
		
		if (slots.Count > 0)
		{
			if (selectedIndex == -1)
			{
				GUIManager.instance.selectedGUIObject = slots[0];
				selectedIndex = 0;
			}
			else
			{
				// Select Previously Item
				for (int i = selectedIndex; i >= 0; i--)
				{
					if (i < slots.Count)
					{
						GUIManager.instance.selectedGUIObject = slots[i];
						selectedIndex = i;
						break;
					}
				}
			}
		}
		else
		{
			// With no materials, focus moves to the screen itself.
			GUIManager.instance.selectedGUIObject = this;
		}
		
		UpdateTradeGroup();
	}
	
	void ShowDiscardText(bool show)
	{
	}
	
	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) || KeyManager.GetButtonDown("Pause"))
		{
			GUIManager.instance.hideScreen();
			GUIManager.instance.selectedGUIObject = null;
		}
		
		if (KeyManager.GetButtonDown("Technique")) {
			// While the confirmation is showing, Technique only cancels it; otherwise the key
			// closes the screen.
			if (discardText.gameObject.activeSelf) {
				discardText.gameObject.SetActive(false);
			} else {
				GUIManager.instance.hideScreen();
				GUIManager.instance.selectedGUIObject = null;
			}
		}
		
		
		// A press steps once at once and restarts the hold timers. Keeping the key down then
		// repeats the step faster over time.
		if (KeyManager.GetButtonDown("Glide")) {
			holdDirection = -1;
			activeHoldKeyDelay = 0.6f;
			currentHoldDelay = 0.1f;
			DecreaseTradeCount();
		}
		
		if (KeyManager.GetButtonDown("Dash")) {
			holdDirection = 1;
			activeHoldKeyDelay = 0.6f;
			currentHoldDelay = 0.1f;
			IncreaseTradeCount();
		}
		
		// Releasing a key stops repeating only if that key's direction is still the active one.
		if (KeyManager.GetButtonUp("Dash") ) {
			if (holdDirection == 1) {
				holdDirection = 0;
			}
		}
		
		if (KeyManager.GetButtonUp("Glide")) {
			if (holdDirection == -1) {
				holdDirection = 0;
			}
		}
		
		// After a release the timer keeps cycling, but it only changes tradeCount while
		// holdDirection is nonzero.
		if (activeHoldKeyDelay > 0) {
			activeHoldKeyDelay -= RealTime.deltaTime;
			currentHoldDelay -= 0.05f * RealTime.deltaTime;
			
			currentHoldDelay = Mathf.Clamp(currentHoldDelay, 0.01f, 0.1f);
			
			if (activeHoldKeyDelay <= 0) {
				if (holdDirection == 1) {
					IncreaseTradeCount();
				}
				if (holdDirection == -1) {
					DecreaseTradeCount();
				}
				activeHoldKeyDelay = currentHoldDelay;
			}
		}
	}
	
	void IncreaseTradeCount () {
		tradeCount ++;
		UpdateTradeGroup();
	}
	void DecreaseTradeCount () {
		tradeCount --;
		UpdateTradeGroup();
	}
	
	public void onSelect_btnSlot(GameObject go, bool state)
	{
		ButtonBase slot = go.GetComponent<ButtonBase>();
		
		if (state)
		{
			selectedIndex = slot.listIndex;
			// Selecting another slot resets the amount to one unit.
			tradeCount = 1;
			UpdateTradeGroup();
		}
	}
	
	public void onClick_btnSlot(GameObject go)
	{
		// Acts on the slot at selectedIndex, not on the clicked object.
		ButtonBase slot = slots[selectedIndex];

		if (discardText.gameObject.activeSelf) {
			
			// Second click pays price × tradeCount; for example, price 4 and 3 units give 12 gold.
			// That amount is taken off the stored quantity, and an entry that reaches zero is
			// removed.
			int price = (int)slot.data["price"];
			int totalPrice = price * tradeCount;
			
			GameManager.instance.SetBonusGold(totalPrice);
			
			int materialQuan = (int)slot.data["quantity"];
			string materialId = (string)slot.data["materialId"];
			
			materialQuan -= tradeCount;
			
			JsonData playerMaterialData = ConfigManager.InventoryPlayerConfig["inventory"]["misc"];
			
			if (materialQuan == 0)
			{
				playerMaterialData.Remove(materialId);
			}
			else
			{
				playerMaterialData[materialId]["quantity"] = materialQuan;
			}
			
			// The new quantity is saved before the grid is rebuilt from the stored inventory.
			ConfigManager.savePlayerInventory();
			
			UpdateMaterialsData();
			
			discardText.gameObject.SetActive(false);
			
		} else {
			discardText.gameObject.SetActive(true);
			// First click asks for confirmation, wrapping the material name in color tags followed
			// by "?".
			discardText.text = "[ff0000]"+materialNameText.text+"[-]?";
		}
		
		
		TweenScale ts = tradeBtn.GetComponent<TweenScale>();
		
		// Restarts the button's scale tween on every click, whether it confirmed or sold.
		ts.ResetToBeginning();
		ts.PlayForward();
	}
	
	void ApplyTrade()
	{
		
	}
	
	public void UpdateTradeGroup()
	{
		// Any change of selection or amount cancels a pending confirmation.
		discardText.gameObject.SetActive(false);
		
		if (slots.Count == 0)
		{
			tradeGroup.SetActive(false);
			materialNameText.text = (string)ConfigManager.DescConfig["materials"]["materialsEmpty"];
			return;
		}
		
		tradeGroup.SetActive(true);
		ButtonBase slot = slots[selectedIndex];
		
        if (slot.data != null)
        {
            int materialQuan = (int)slot.data["quantity"];
            // For example, with 3 owned a tradeCount of 5 becomes 3 and 0 becomes 1. The cost
            // label then shows the total price with a leading "+".
            tradeCount = Mathf.Clamp(tradeCount, 1, materialQuan);

            int price = (int)slot.data["price"];
            price *= tradeCount;
            costText.text = "+" + price;

            tradeQuantityText.text = string.Empty + tradeCount;

            // Falls back to the raw label when GetGUIString returns text containing "Missing
            // stringId".
            if (ConfigManager.GetGUIString((string)slot.data["label"]).Contains("Missing stringId"))
            {
                materialNameText.text = (string)slot.data["label"];
            }
            else
            {
                materialNameText.text = ConfigManager.GetGUIString((string)slot.data["label"]);
            }
        }
	}
	
	protected override void OnEnable ()
	{
		// Escape is handled in Update here, and this flag is raised before base.OnEnable runs.
		// OnDisable lowers it again.
		GUIManager.instance.isEscCloseScreenBlocked = true;
		base.OnEnable();

		// Refreshes only on later openings; the first fill happens in firstTimeInit.
		if (isInitialized)
		{
			UpdateMaterialsData();
		}
	}
	
	void OnDisable()
	{
		if (ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString("sellMaterial")) {
			TutorialManager.instance.FinishStep("sellMaterial");
		}

		GUIManager.instance.isEscCloseScreenBlocked = false;
		// Clearing newMaterials hides the "new" markers the next time the grid is built.
		ConfigManager.instance.newMaterials.Clear();
	}
	
	void applySelectedIndex_listButtons(int newIndex, int oldIndex=-1)
	{
	}
	
    void onToggleItem_listButtons(int index, int oldIndex)
	{
	}
}
