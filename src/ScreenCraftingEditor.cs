/*
 * An editor screen that builds the crafting graph kept in ConfigManager.craftingConfig, grouped by
 * equipment type. In Start, picking an inventory item makes it the source and renders its map. In
 * CreateLink, picking a second item links the two in the first free direction (left, right, top,
 * bottom) and moves to EditLink. In EditLink, further picks add materials to that link. Each
 * change is written out at once through SaveCraftingData. The editorState setter resets labels and
 * selection, the End key returns to Start, and Delete removes a material or a whole item depending
 * on the state.
 */
using UnityEngine;
using LitJson;
using System.Collections.Generic;

public class ScreenCraftingEditor : ScreenBase {
	/// <summary>
	/// Start has no source chosen. CreateLink has a source chosen and waits for a target. EditLink
	/// has a link in place, and inventory picks become its materials.
	/// </summary>
	public enum CraftEditorState {
		Start,
		CreateLink,
		EditLink
	}
	
	public ListBase listInv;
	
	public ListCraftingMap listCraftingMap;
	
	public ListBase listMaterial;
	
	public ButtonBase btnItemCore;
	
	public UILabel labelMessage;
	public UILabel labelSwitchFocus;
	public UILabel labelRemoveMaterial;
	public UILabel labelFinishCrafting;
	public UILabel labelIdentify;
	public UILabel labelUnlock;
	
	public static ScreenCraftingEditor instance;
	
	public CraftEditorState _editorState = CraftEditorState.Start;
	public string sourceItemId;
	public string targetItemId;
	
	/// <summary>
	/// True when the picked source already had an entry in its type's crafting config. CreateLink
	/// reads it to decide whether a link to a target outside the graph is refused.
	/// </summary>
	bool isSourceItemConnected = false;
	
	TweenAlpha twnAlpha_listMaterial;
	
	public UILabel labelCategory;
	public JsonData catData;
	
	/// <summary>
	/// Holds the item id between RemoveItem's confirmation popup and onAnswerRemoveItem, because
	/// the popup callback only receives the answer.
	/// </summary>
	string removeItemId = null;
	
	/// <summary>
	/// Set when the chosen type's crafting config had no items. It lets the first link of an empty
	/// graph go to a target that is not yet in the graph.
	/// </summary>
	bool isEmptyCraftingData = true;
	
	protected override void Awake(){
		base.Awake();
		instance = this;
	}
	
	public override void firstTimeInit(){
		base.firstTimeInit();
		widget.SetAnchor(GUIManager.instance.rootSize.gameObject,0,0,0,0);
		listInv.parent = this;
		listCraftingMap.parent = this;
		
		listInv.onToggleItem += onToggleItem_listInv;
		
		// listMaterial starts invisible. ShowListMaterial fades it in and out with this tween,
		// which stays disabled until it is played.
		listMaterial.widget.alpha = 0;
		twnAlpha_listMaterial = listMaterial.gameObject.GetOrAddComponent<TweenAlpha>();
		twnAlpha_listMaterial.from = 0;
		twnAlpha_listMaterial.to = 1;
		twnAlpha_listMaterial.duration = GUIManager.screenTweenDuration;
		twnAlpha_listMaterial.enabled = false; 
	}
	
	/// <summary>
	/// Setting the state also updates the UI. Both action labels are hidden first, then each case
	/// shows the labels it needs and writes the prompt.
	/// </summary>
	public CraftEditorState editorState {
		get {
			return _editorState;
		}
		set {
			_editorState = value;
			labelRemoveMaterial.gameObject.SetActive(false);
			labelFinishCrafting.gameObject.SetActive(false);
			switch(_editorState){
			case CraftEditorState.Start:
				labelMessage.text = "Select an item to craft.";
				listMaterial.clearList();
				ShowListMaterial(false);
				// CreateLink switches the inventory to the misc category, so returning to Start
				// moves it back to the source item's own type. The currentCatIndex setter
				// re-renders the list.
				if (sourceItemId!=null && currentCatIndex==ConfigManager.equipmentTypes.IndexOf("misc")){
					int cat = ConfigManager.equipmentTypes.IndexOf(ConfigManager.GetEquipmentConfig(sourceItemId)["type"].ToString());
					currentCatIndex= cat;
				}
				sourceItemId = null;
				targetItemId = null;
				listCraftingMap.toggledIndex = -1;
				listInv.toggledIndex = -1;
				
				labelRemoveMaterial.gameObject.SetActive(true);
				labelRemoveMaterial.text = "[Delete] Remove Item";
				break;
			case CraftEditorState.CreateLink:
				// Reads the label of the toggled map item, so listCraftingMap.toggledIndex must be
				// set before this state is entered, as onToggleItem_listInv does.
				labelMessage.text = "Select a different item to craft ["+GUIManager.HEX_TEXT_HIGHLIGHT+"]"+listCraftingMap.items[listCraftingMap.toggledIndex].data["label"].ToString()+"[-] from.";
				break;
			case CraftEditorState.EditLink:
				string srcName = ConfigManager.GetDisplayItemName(sourceItemId);
				string tgtName = ConfigManager.GetDisplayItemName(targetItemId);
				labelMessage.text = "Add a material to craft ["+GUIManager.HEX_TEXT_HIGHLIGHT+"]"+srcName+"[-] from ["+GUIManager.HEX_TEXT_HIGHLIGHT+"]"+tgtName+"[-].";
				labelRemoveMaterial.gameObject.SetActive(true);
				labelFinishCrafting.gameObject.SetActive(true);
				labelRemoveMaterial.text = "[Delete] Remove Material";
				break;
			}
		}
	}
	
	/// <summary>
	/// What a pick means depends on editorState. A negative index is a deselection and is ignored.
	/// </summary>
	void onToggleItem_listInv(int index, int oldIndex){
		if (index>=0){
			string selectedItemId = listInv.data[listInv.selectedIndex]["itemId"].ToString();
			string itemType = ConfigManager.GetEquipmentConfig(selectedItemId)["type"].ToString();
			
			switch (editorState){
			case CraftEditorState.Start:
				sourceItemId = selectedItemId;
				// A source with no entry gets an empty object saved right away so the map can
				// render it. If it is the first entry of its type, isEmptyCraftingData is set.
				if (!ConfigManager.craftingConfig[itemType].ContainsKey(selectedItemId)){
					if (ConfigManager.craftingConfig[itemType].Count==0){
						isEmptyCraftingData = true;
					}
					ConfigManager.craftingConfig[itemType][selectedItemId] = JsonMapper.ToObject("{}");
					SaveCraftingData();
					isSourceItemConnected = false;
				}else{
					isEmptyCraftingData = false;
					isSourceItemConnected = true;
				}
				
				listCraftingMap.RenderMap(sourceItemId);
				// Finds the map cell holding the source and toggles it. Only then does the state
				// move to CreateLink, so if the rendered map holds no cell for the source, the
				// state stays Start.
				for (int i=0; i<listCraftingMap.items.Count; i++){
					if (listCraftingMap.items[i]!=null && listCraftingMap.items[i].data["itemId"].ToString() == selectedItemId){
						listCraftingMap.selectedIndex = i;
						listCraftingMap.toggledIndex = i;
						editorState = CraftEditorState.CreateLink;
						break;
					}
				}
				break;
			case CraftEditorState.CreateLink:
				targetItemId = listInv.data[listInv.toggledIndex]["itemId"].ToString();
				
				// Refused when the type's graph already has items, the source was just added
				// rather than connected, and the target is not in the graph either: both ends
				// would be new to a non-empty graph.
				if (ConfigManager.craftingConfig[itemType].Count>0 && !isEmptyCraftingData && !isSourceItemConnected && !ConfigManager.craftingConfig[itemType].ContainsKey(targetItemId)){
					FormPopUp.show("Unable to establish connection", null, "Back", null);
					break;
				}
				
				
				// For an existing link only the material list is refreshed. Otherwise the four
				// directions are tried in order, and the first one CreateSubItemData accepts is
				// used.
				JsonData subItem = ConfigManager.GetCraftingSubItemData(sourceItemId, targetItemId);
				if (subItem == null){ //need to create connection first
					bool success = false;
					if (success == false){
						success = CreateSubItemData(sourceItemId, targetItemId, "left")!=null;
					}
					if (success == false){
						success = CreateSubItemData(sourceItemId, targetItemId, "right")!=null;
					}
					if (success == false){
						success = CreateSubItemData(sourceItemId, targetItemId, "top")!=null;
					}
					if (success == false){
						success = CreateSubItemData(sourceItemId, targetItemId, "bottom")!=null;
					}
					if (success == false){
						FormPopUp.show("No empty slot", null, "Back", null);
						break;
					}
					SaveCraftingData();
					listCraftingMap.RenderMap(sourceItemId);
				}else{
					RefreshMaterialList();
				}
				// After the state change, the target is shown on btnItemCore, the material list
				// fades in and the inventory switches to the misc category.
				editorState = CraftEditorState.EditLink;
				
				btnItemCore.render(ConfigManager.GetEquipmentConfig(targetItemId));
				ShowListMaterial(true);
				
				currentCatIndex = ConfigManager.equipmentTypes.IndexOf("misc");
				isEmptyCraftingData = false;
				break;
			case CraftEditorState.EditLink:
				if (sourceItemId!=null && targetItemId!=null){
					string selectedMatId = listInv.data[listInv.toggledIndex]["itemId"].ToString();
					JsonData match = ConfigManager.GetCraftingSubItemData(sourceItemId, targetItemId);
					// Records the picked item in the link's materials through AddOrSetFloat with a
					// value of 1, then saves and redraws the material list.
					match["materials"].AddOrSetFloat(selectedMatId, 1);
					SaveCraftingData();
					RefreshMaterialList();
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// Gives the mirror of a direction. Any other string yields null.
	/// </summary>
	string GetOppositeDirection(string direction){
		string opostDirection = null;
		switch (direction){
		case "left":
			opostDirection = "right";
			break;
		case "right":
			opostDirection = "left";
			break;
		case "top":
			opostDirection = "bottom";
			break;
		case "bottom":
			opostDirection = "top";
			break;
		}
		return opostDirection;
	}
	
	/// <summary>
	/// Writes a link from sourceId to targetId in the given direction and returns it, or null if
	/// that direction is filled or blocked. Example: linking A to B on "left" writes A.left =
	/// {itemId:B, materials:{}}. The recursive call then writes B.right = {itemId:A, materials:{}}.
	/// </summary>
	JsonData CreateSubItemData(string sourceId, string targetId, string direction){
		string itemType = ConfigManager.GetEquipmentConfig(sourceId)["type"].ToString();
		if (!ConfigManager.craftingConfig[itemType][sourceId].ContainsKey(direction) || ConfigManager.craftingConfig[itemType][sourceId][direction]==null){
			Vector2 gridOffset = Vector2.zero;
			switch (direction){
			case "left":
				gridOffset = new Vector2(-1,0);
				break;
			case "right":
				gridOffset = new Vector2(1,0);
				break;
			case "top":
				gridOffset = new Vector2(0,1);
				break;
			case "bottom":
				gridOffset = new Vector2(0,-1);
				break;
			}
			// Only for the source being edited, the map grid cell keyed by the offset itself must
			// be empty or already hold the target. An occupied cell rejects this direction.
			if (sourceId==sourceItemId && listCraftingMap.mapGrid.ContainsKey(gridOffset) && listCraftingMap.mapGrid[gridOffset]!=null && listCraftingMap.mapGrid[gridOffset].data["itemId"].ToString()!=targetId){
				return null;
			}
			
			ConfigManager.craftingConfig[itemType][sourceId][direction] = JsonMapper.ToObject("{}");
			ConfigManager.craftingConfig[itemType][sourceId][direction]["itemId"] = targetId;
			ConfigManager.craftingConfig[itemType][sourceId][direction]["materials"] = JsonMapper.ToObject("{}");
			
			if (!ConfigManager.craftingConfig[itemType].ContainsKey(targetId)){
				ConfigManager.craftingConfig[itemType][targetId] = JsonMapper.ToObject("{}");
			}
			// Ends the recursion. The back-link call finds that its own opposite, the link just
			// written, already points back, so it does not recurse again.
			if (!ConfigManager.craftingConfig[itemType][targetId].ContainsKey(GetOppositeDirection(direction)) || ConfigManager.craftingConfig[itemType][targetId][GetOppositeDirection(direction)]==null || ConfigManager.craftingConfig[itemType][targetId][GetOppositeDirection(direction)]["itemId"].ToString()!=sourceId){
				CreateSubItemData(targetId, sourceId, GetOppositeDirection(direction));
				FormPopUp.show("Reminder: Set the opposite too!", null, null, null);
			}
			
			return ConfigManager.craftingConfig[itemType][sourceId][direction];
		}
		return null;
	}
	
	/// <summary>
	/// Builds list data from the link's materials in key order: each material's equipment config
	/// with "value" set to its stored amount.
	/// </summary>
	public void RefreshMaterialList(){
		if (sourceItemId==null || targetItemId==null){
			return;
		}
		JsonData matItems = JsonMapper.ToObject("[]");
		JsonData subItem = ConfigManager.GetCraftingSubItemData(sourceItemId, targetItemId);
		
		for (int i=0; i<subItem["materials"].Count; i++){
			string matId = subItem["materials"].GetKeyByIndex(i);
			JsonData itemData = ConfigManager.GetEquipmentConfig(matId);
			itemData["value"] = (double) subItem["materials"][i].ToFloat();
			matItems.Add(itemData);
		}
		
		listMaterial.renderList(matItems);
	}
	
	/// <summary>
	/// The null check covers calls made before firstTimeInit has created the tween, such as from
	/// the Start setter.
	/// </summary>
	public void ShowListMaterial(bool isShown = true){
		if (twnAlpha_listMaterial == null){
			return;
		}
		if (isShown){
			twnAlpha_listMaterial.PlayForward();
		}else{
			twnAlpha_listMaterial.PlayReverse();
		}
	}
	
	public void SaveCraftingData(){
		ConfigManager.saveData(ConfigManager.craftingConfig, "crafting");
	}
	
	protected override void OnEnable(){
		base.OnEnable();
		GUIManager.instance.selectedGUIObject = listInv;
		// Resetting to Start also clears both selections and the material list.
		editorState = CraftEditorState.Start;
		
		// The map opens on the first item of the first type in the crafting config; an empty config
		// leaves the map unrendered.
		if (ConfigManager.craftingConfig.Count>0){
			listCraftingMap.RenderMap(ConfigManager.craftingConfig[0].Count>0 ? ConfigManager.craftingConfig[0].GetKeyByIndex(0) : null);
			isEmptyCraftingData = false;
		}else{
			isEmptyCraftingData = true;
		}
	}
	
	public void RenderInv(){
		renderInventory(ConfigManager.InventoryPlayerConfig["inventory"]);
	}
	
	/// <summary>
	/// _currentCatIndex is set to -1 directly so that no render runs. Setting currentCatIndex to 0
	/// afterwards renders the first category.
	/// </summary>
	void renderInventory(JsonData rawData){
		catData = ConfigManager.buildCatData(rawData);
		listInv.clearList();
		_currentCatIndex = -1;
		
		if (catData!=null){
			currentCatIndex = 0;
		}
	}
	
	protected int _currentCatIndex = -1;
	/// <summary>
	/// Stores the index before any check. A negative index or empty data renders nothing. A
	/// category with no items clears the list. Otherwise the list is rendered and its first entry
	/// selected.
	/// </summary>
	public int currentCatIndex {
		get {
			return _currentCatIndex;
		}
		set {
			_currentCatIndex = value;
			if (_currentCatIndex<0 || catData==null || catData.Count==0){
				return;
			}
			labelCategory.text = ConfigManager.equipmentTypes[_currentCatIndex].ToUpper();
			if (catData[ConfigManager.equipmentTypes[_currentCatIndex]]==null){
				listInv.clearList();
				return;
			}
			
			listInv.renderList(catData[ConfigManager.equipmentTypes[_currentCatIndex]]);
			listInv.selectFirstIndex();
		}
	}
	
	/// <summary>
	/// Inventory and Map cycle categories, Attack moves focus between the inventory and the map,
	/// Delete removes, and End leaves editing. Keys not handled here fall through to the base
	/// class.
	/// </summary>
	public override bool OnKeyPressed(){
		if (enabled){
			if (KeyManager.GetButtonDown("Inventory")){
				goPrevCat();
				return true;
			}
			if (KeyManager.GetButtonDown("Map")){
				goNextCat();
				return true;
			}
			if (KeyManager.GetButtonDown("Attack")){
				if (GUIManager.instance.selectedGUIObject == listCraftingMap){
					GUIManager.instance.selectedGUIObject = listInv;
				}else{
					GUIManager.instance.selectedGUIObject = listCraftingMap;
				}
				return true;
			}
			if (Input.GetKeyDown(KeyCode.Delete)){ //remove item
				// In EditLink this removes the highlighted material, and in Start it removes the
				// highlighted crafted item with its links. In CreateLink, Delete does nothing
				// here.
				if (editorState == CraftEditorState.EditLink && listInv.selectedIndex>=0){
					string itemId = listInv.data[listInv.selectedIndex]["itemId"].ToString();
					RemoveMaterial(itemId);
					return true;
				}else if (editorState == CraftEditorState.Start && listInv.selectedIndex>=0){
					string craftedItemId = listInv.data[listInv.selectedIndex]["itemId"].ToString();
					RemoveItem(craftedItemId);
					return true;
				}
			}
			if (Input.GetKeyDown(KeyCode.End)){
				// Runs after the state check, so GetEquipmentConfig is only reached with a source
				// item selected.
				if (editorState != CraftEditorState.Start){
					string itemType = ConfigManager.GetEquipmentConfig(sourceItemId)["type"].ToString();
					//stop edit crafting mat list, remove source item if no link created
					if (editorState == CraftEditorState.CreateLink && ConfigManager.craftingConfig[itemType][sourceItemId].Count == 0){
						ConfigManager.craftingConfig[itemType].Remove(sourceItemId);
						SaveCraftingData();
					}
					editorState = CraftEditorState.Start;
					return true;
				}
			}
		}
		if (base.OnKeyPressed()){
			return true;
		}
		return false;
	}

	/// <summary>
	/// Asks only when the item is in its type's crafting config. The removal itself happens in
	/// onAnswerRemoveItem.
	/// </summary>
	public void RemoveItem(string itemId){
		string itemType = ConfigManager.GetEquipmentConfig(itemId)["type"].ToString();
		if (ConfigManager.craftingConfig[itemType].ContainsKey(itemId)){
			removeItemId = itemId;
			FormPopUp.show("Are you sure want to remove "+itemId+"? This will remove all connections to this item, also will remove items which completely depend on this item.\nWARNING: Do not remove items in the middle which can cause the map to split into two, this will bug the map.", "Yes", "No",
				onAnswerRemoveItem
			);
		}
	}
	
	void onAnswerRemoveItem(bool answer){
		if (answer){
			string itemId = removeItemId;
			string itemType = ConfigManager.GetEquipmentConfig(itemId)["type"].ToString();
			removeItemId = null;
			
			// For each link of the removed item, the child's back-link to it is removed, and a
			// child left with no links is dropped too. The item is then removed and saved, and the
			// map is redrawn from the type's first remaining item.
			if (ConfigManager.craftingConfig[itemType][itemId].Count>0){
				for (int i=0;i<ConfigManager.craftingConfig[itemType][itemId].Count; i++){
					if (ConfigManager.craftingConfig[itemType][itemId][i].ContainsKey("itemId")){
						string childId = ConfigManager.craftingConfig[itemType][itemId][i]["itemId"].ToString();
						if (ConfigManager.craftingConfig[itemType].ContainsKey(childId)){
							ConfigManager.craftingConfig[itemType][childId].RemoveAt(ConfigManager.GetCraftingSubItemIndex(childId, itemId));
							if (ConfigManager.craftingConfig[itemType][childId].Count==0){
								ConfigManager.craftingConfig[itemType].Remove(childId);
							}
						}
					}
				}
			}
			
			ConfigManager.craftingConfig[itemType].Remove(itemId);
			SaveCraftingData();
			if (ConfigManager.craftingConfig[itemType].Count>0){
				listCraftingMap.RenderMap(ConfigManager.craftingConfig[itemType].GetKeyByIndex(0));
			}else{
				listCraftingMap.RenderMap(null);
			}
		}
	}
	
	/// <summary>
	/// Acts only when a current link exists that already lists the material. It then calls
	/// AddOrSetFloat with -1 and true, saves and refreshes the list.
	/// </summary>
	public void RemoveMaterial(string matId){
		if (sourceItemId==null || targetItemId==null){
			return;
		}

		JsonData subItem = ConfigManager.GetCraftingSubItemData(sourceItemId, targetItemId);
		if (subItem["materials"].ContainsKey(matId)){
			subItem["materials"].AddOrSetFloat(matId, -1, true);
			SaveCraftingData();
			RefreshMaterialList();
		}
	}
	
	/// <summary>
	/// Wraps around. With 5 types, going back from 0 gives 4, and goNextCat from 4 gives 0.
	/// </summary>
	public void goPrevCat(){
		if (currentCatIndex>0){
			currentCatIndex--;
		}else{
			currentCatIndex=ConfigManager.equipmentTypes.Count - 1;
		}
	}
	
	public void goNextCat(){
		if (currentCatIndex<ConfigManager.equipmentTypes.Count - 1){
			currentCatIndex++;
		}else{
			currentCatIndex=0;
		}
	}
	
}
