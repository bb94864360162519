/*
 * Lets the player browse inventory items of one type, grouped into categories, and equip one by
 * passing it to the character screen. renderInventory loads the categories, fills the category
 * tabs and schedules a deferred pick. A few frames later Update finds the category and slot that
 * hold the equipped item and assigns currentCatIndex. That setter renders the category's items and
 * chooses which item is selected. The last selection in each category is kept in
 * oldSelectedIndexes, so renderInventory must run before any category is chosen. Up/Down keys go
 * to the category list and the other navigation keys go to the item list.
 */
using UnityEngine;

using LitJson;

public class ScreenInventory:ScreenBase
{
    /// <summary>
    /// Set in Awake so other screens can reach this screen without a reference.
    /// </summary>
    public static ScreenInventory instance;
	public bool showInvNextFrame = false;
	
	public ListInventory listInv;
	public ListBase listCats;

	/// <summary>
	/// Position of the currently equipped item (category and slot), found in Update. The setter
	/// uses it to preselect that item the first time its category is opened.
	/// </summary>
	private int equippedCatIndex = -1;
	private int equippedItemIndex = -1;
	/// <summary>
	/// Selects the first category after a countdown; -1 means idle. renderInventory sets it to 2,
	/// and Update counts it down before doing the search.
	/// </summary>
	private int selectListInvIndexNextFrame = -2;
	public bool isSelectEquipped = true;
	
	/// <summary>
	/// One remembered item index per category, allocated by renderInventory with the same length as
	/// catData. New entries start at 0, so the first visit to a category selects its first item.
	/// </summary>
	private int[] oldSelectedIndexes;
	
	protected int _currentCatIndex = -1;
	
	public JsonData catData;
	public string currentItemType = null;
	
	private int selectFirstCatNextFrame = -1;
	
	// Use this for initialization
	protected override void Awake()
    {
		base.Awake();

        instance = this;
	}

	public override void firstTimeInit()
	{
        // The "2d" tutorial starts only once: only when "Inven" has already been guided and
        // "StoredInven" has not. Adding "StoredInven" stops it from starting again.
        if (!ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString("StoredInven")) {
            if (ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString("Inven")) {
                TutorialManager.instance.InitTutorial("2d");
                ConfigManager.InventoryPlayerConfig["guidedObjects"].Add("StoredInven");
            }
        }		
		base.firstTimeInit();
		
		// Handlers are added with += here, so each call to this method adds them one more time.
		listCats.onToggleItem += onToggleItem_listCats;
		
		listInv.onToggleItem += onToggleItem_listInv;
		listInv.onSelectItem += onSelectItem_listInv;
	}
	
	void onSelectItem_listInv()
	{
		// Stores the selection under the open category, so the setter can restore it the next time
		// this category is shown.
		oldSelectedIndexes[_currentCatIndex] = listInv.selectedIndex;
	}
	
	void onToggleItem_listInv(int index, int oldIndex)
	{
		// A non-negative index means an item was toggled. The screen switches to Character first,
		// and that screen's form then equips the item by its itemId.
		if (index >= 0)
		{
            GUIManager.instance.showScreen(SCREEN.Character);
			ScreenCharacter.instance.formCharacter.equip(listInv.data[index]["itemId"].ToString());
		}
    }
	
	void onToggleItem_listCats(int index, int oldIndex)
	{
		// Assigns only on a real change, because each assignment re-renders the item list and
		// resets its selection.
		if (currentCatIndex != index)
		{
			currentCatIndex = index;
		}
	}
	
	protected override void OnDisable()
	{
		base.OnDisable();
        TutorialManager.instance.FinishStep("2d");
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
		
		GUIManager.instance.selectedGUIObject = listInv;
		// Stretches this screen's widget over the GUI root with zero margins.
		widget.SetAnchor(GUIManager.root.gameObject, 0, 0, 0, 0);
	}
	
	protected override void Update ()
	{
		base.Update();

		// For 2, two frames only decrement the counter. The search runs on the frame that finds 0,
		// then sets -1 so it does not run again.
		if (selectFirstCatNextFrame > 0)
		{
			selectFirstCatNextFrame--;
		}
		else if (selectFirstCatNextFrame > -1)
		{
			// Scans every category for the item whose itemId matches the equipped one. On a match
			// it records the position and opens that category through the setter.
			string equippedItemId = ConfigManager.GetEquippedItemIdOfType(currentItemType);

			for (int i=0; i<catData.Count; i++) // Loop through categories
			{
				for (int j=0; j<catData[i].Count; j++)
				{
					string itemId = catData[i][j]["itemId"].ToString();
					if (itemId == equippedItemId)
					{
						equippedCatIndex = i;
						equippedItemIndex = j;
						currentCatIndex = i;
						break;
					}
				}
			}
			
			// renderInventory reset the backing field to -1, so a value below 0 here means no
			// equipped item was found. The code then falls back to the first category and its
			// first slot.
			if (currentCatIndex < 0)
			{
				equippedCatIndex = 0;
				equippedItemIndex = 0;
				currentCatIndex = 0;
			}

			selectFirstCatNextFrame = -1;
		}
    }
	
	public int currentCatIndex {
	
		set {
			_currentCatIndex = value;

			// A negative index renders nothing; only the category tab is synced below.
			if (_currentCatIndex >= 0) {
				listInv.renderList(catData[_currentCatIndex]);
        	
				// Clears the list's backing field directly, without going through the
				// selectedIndex property, before one of the branches below assigns a selection.
				listInv._selectedIndex = -1;
				
				// The equipped item is preselected only once while isSelectEquipped is true; the
				// flag is cleared here. Later visits to that category restore the remembered index
				// instead.
				if (_currentCatIndex == equippedCatIndex && isSelectEquipped)
				{
					isSelectEquipped = false;
					listInv.selectedIndex = equippedItemIndex;
				}
				else
				{
					// Clamps a remembered index to the last row. For example, a stored 5 in a
					// category that now has 3 items becomes 2; an empty category gives -1.
					if (oldSelectedIndexes[_currentCatIndex] > listInv.data.Count-1)
						oldSelectedIndexes[_currentCatIndex] = listInv.data.Count-1;

					listInv.selectedIndex = oldSelectedIndexes[_currentCatIndex];
				}
			}
			
			// Keeps the category tab in step with the chosen index whenever the index is below the
			// category count.
			if (catData.Count > _currentCatIndex)
			{
				listCats.selectedIndex = _currentCatIndex;
			}
		}
		
		get {
			return _currentCatIndex;
		}
	}

	public void renderInventory (string itemType) {
		currentItemType = itemType;
		
		catData = ConfigManager.GetInvDataByType(itemType);
		// Resets every remembered per-category index to 0 for the new item type.
		oldSelectedIndexes = new int[catData.Count];
		
		JsonData catsListData = JsonMapper.ToObject("[]");
		
		for (int i=0; i<catData.Count; i++) {
			JsonData item = new JsonData();
			
			item["catId"] = catData.GetKeyByIndex(i);
			
			item["label"] = ConfigManager.GetGUIString(catData.GetKeyByIndex(i)).ToUpperFirstLetterWithSpaces();
			
			// Icon name is "EquipSlot_", then the ToUpperFirstLetter form of the type plus "_"
			// only for weapon or offhand, then the ToUpperFirstLetter form of the category key.
			item["icon"] = "EquipSlot_" + 
						  (( itemType == "weapon" || itemType == "offhand" ) ? itemType.ToUpperFirstLetter() + "_" : string.Empty ) + 
						  catData.GetKeyByIndex(i).ToUpperFirstLetter();
			
			catsListData.Add(item);
		}
		
		listCats.renderList(catsListData);
		listInv.clearList();

 		// Written to the field rather than the setter, so nothing is rendered now and Update can
 		// tell whether its search found a category.
 		_currentCatIndex = -1;
		
		if (catData != null)
		{
			// Defers the category pick until Update has counted down from 2.
			selectFirstCatNextFrame = 2;
		}
	}
	
	public override bool OnKeyPressed()
	{
		if (KeyManager.GetButtonDown("Down") || KeyManager.GetButtonDown("Up"))
		{
			// Clears the list's isKeyHandledOnParent flag only for this forwarded call and sets it
			// back afterwards. The same pattern repeats for listInv below.
			listCats.isKeyHandledOnParent = false;
			listCats.OnKeyPressed();
			listCats.isKeyHandledOnParent = true;
			return true;
		}

		if ( KeyManager.GetButtonDown("Move Right") || KeyManager.GetButtonDown("Move Left") ||
			 KeyManager.GetButtonDown("Jump") || KeyManager.GetButtonDown("Pause"))
        {
			listInv.isKeyHandledOnParent = false;
			listInv.OnKeyPressed();
			listInv.isKeyHandledOnParent = true;
			return true;
		}
		
		// Technique or Escape returns to the Character screen instead of letting the base class
		// handle the key.
		if ( KeyManager.GetButtonDown("Technique") || Input.GetKeyDown(KeyCode.Escape) )
        {
            GUIManager.instance.showScreen(SCREEN.Character);
			return true;
		}

		if (base.OnKeyPressed() == true) {
			return true;
		}
		
		return false;
	}
}
