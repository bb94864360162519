/*
 * Runs a crafting screen where the player picks a blueprint on a crafting map and then feeds
 * inventory items into it, one unit at a time, until one of the blueprint's recipes is met. A
 * toggle on the map goes through an optional duplicate-item prompt into the AddMaterial state.
 * Each toggle on the inventory list then goes to processAddMat, which consumes the item, reveals
 * linked blueprints, records known materials in the craftables data and crafts once all materials
 * are met. The editorState setter resets or prepares the shared fields sourceItemId, targetItemId
 * and tItemId. Inventory categories are paged through currentCatIndex, which re-renders listInv
 * from catData.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;


public class ScreenCrafting : ScreenBase {
    /// <summary>
    /// Start is choosing a blueprint on the map; AddMaterial shows the inventory so items can be
    /// consumed into the toggled blueprint.
    /// </summary>
    public enum CraftState{
		Start,
		AddMaterial
	}

    public ListBase listInv;
    public ListCraftingMap listCraftingMap;
    public ListBase listMaterial;
    public ListItemText2 btnItemCore;
    public UILabel labelMessage;
	public UILabel labelSwitchFocus;
    public UILabel labelIdentify;
    public UILabel labelUnlock;
    public CustomButton btnNextCat;
    public CustomButton btnPrevCat;
    public CustomButton btnFinish;
    
    /// <summary>
    /// Map item currently highlighted, whose recipe the material list shows; null when nothing is
    /// highlighted.
    /// </summary>
    public string materialDisplayItemId = null;
    
    public static ScreenCrafting instance;

    /// <summary>
    /// Assign through editorState rather than this field so the setter's resets and list changes
    /// run.
    /// </summary>
    public CraftState _editorState = CraftState.Start;
    /// <summary>
    /// Blueprint being crafted, set when a map entry is toggled and cleared on entering Start.
    /// </summary>
    public string sourceItemId = null;
    /// <summary>
    /// The single main material added so far; choosing another replaces it after a prompt.
    /// </summary>
    public string targetItemId = null;
    /// <summary>
    /// Units consumed per item id for the current blueprint; a new dictionary is created each time
    /// a blueprint is confirmed.
    /// </summary>
    public Dictionary<string, int> addedMaterials = null;
    /// <summary>
    /// Inventory item waiting to be processed, kept across the replace-main-material prompt.
    /// </summary>
    private string tItemId = null;

    // Listing Materials
    private TweenAlpha twnAlpha_listMaterial;

    #region Inventory
    public UILabel labelCategory;
    /// <summary>
    /// Inventory grouped by equipment type name, looked up through the names in
    /// ConfigManager.equipmentTypes.
    /// </summary>
    public JsonData catData = null;
    /// <summary>
    /// -1 means no category is rendered.
    /// </summary>
    protected int _currentCatIndex = -1;

    #endregion

    // ++++++++++++++++++++++++++++++++
    protected override void Awake() {
        base.Awake();
        instance = this;
    }
    
    // ==================================================================
    public void updateControlLabels(){
        // Map moves to the next category, Inventory to the previous one and Technique cancels,
        // matching the keys checked in OnKeyPressed.
        btnNextCat.buttonName = "Map";
        btnNextCat.actionName = ConfigManager.GetGUIString("next");
        btnNextCat.UpdateCurrentKey();
        
        btnPrevCat.buttonName = "Inventory";
        btnPrevCat.actionName = ConfigManager.GetGUIString("back");
        btnPrevCat.UpdateCurrentKey();

        btnFinish.buttonName = "Technique";
        btnFinish.actionName = ConfigManager.GetGUIString("cancel");
        btnFinish.UpdateCurrentKey();
    }
    public override void firstTimeInit() {
        base.firstTimeInit();
        // Zero offsets on every side make the screen fill the GUI root.
        this.widget.SetAnchor(GUIManager.instance.rootSize.gameObject, 0, 0, 0, 0);
        listInv.parent = this;
        listCraftingMap.parent = this;
        listInv.onToggleItem += onToggleItem_listInv;
        listCraftingMap.onToggledIndexChanged += onToggleItem_listCraftingMap;
        listCraftingMap.onSelectedIndexChanged += onSelectItem_listCraftingMap;

        // The material list starts hidden, and its tween stays disabled until ShowListMaterial
        // plays it from alpha 0 to 1.
        listMaterial.widget.alpha = 0;
        twnAlpha_listMaterial = listMaterial.gameObject.GetOrAddComponent<TweenAlpha>();
        twnAlpha_listMaterial.from = 0f;
        twnAlpha_listMaterial.to = 1f;
        twnAlpha_listMaterial.duration = GUIManager.screenTweenDuration;
        twnAlpha_listMaterial.enabled = false;

        updateControlLabels();
        // Re-run whenever the controls change so the shown keys stay current.
        KeyManager.instance.onControlsChange += updateControlLabels;
    }
    private void onSelectItem_listCraftingMap() {
        if (listCraftingMap.selectedIndex >= 0) {
            materialDisplayItemId = listCraftingMap.data[listCraftingMap.selectedIndex]["itemId"].ToString();
        }
        else {
            materialDisplayItemId = null;
        }

        // Before a blueprint is toggled, highlighting only updates materialDisplayItemId and the
        // material list stays hidden.
        if (sourceItemId != null) {
            ShowListMaterial(true);
            RefreshMaterialList();
        }
    }
    private void onToggleItem_listCraftingMap() {
        if (listCraftingMap.toggledIndex < 0)
            return;

        // Checks the item id against the inventory bucket for its own equipment type.
        string itemid = listCraftingMap.data[listCraftingMap.selectedIndex]["itemId"].ToString();
        sourceItemId = itemid;
        
        var itemconfig = ConfigManager.GetEquipmentConfig(sourceItemId);
        var itemInInv = (bool)ConfigManager.InventoryPlayerConfig["inventory"][itemconfig["type"].ToString()].ContainsKey(sourceItemId);
        
        // A non-countable item already in the inventory needs confirmation; answering NO returns
        // to Start through onAnswerCraftDuplicate.
        if (itemInInv == true && !itemconfig["countable"].ToBool()) {
            string[] dynamicTags = new string[] { itemconfig["label"].ToString() };
            FormPopUp.instance.skipNextRefocus = true;
            FormPopUp.show(
                ConfigManager.ReplaceCodeNameByArray(
                    (string)ConfigManager.DescConfig["CanCarryOne"],
                    dynamicTags),
                "YES",
                "NO",
                onAnswerCraftDuplicate);
        }
        else {
            // Countable or not yet owned items go straight on as if the player had answered YES.
            onAnswerCraftDuplicate(true);
        }
    }
    
    // ++++++++++++++++++++++
    public CraftState editorState {
        get { return _editorState; }
        set {
            _editorState = value;
            // The finish button is hidden for every state, and only the AddMaterial branch shows
            // it again.
            btnFinish.gameObject.SetActive(false);
            
            if (_editorState == CraftState.Start) {
                labelMessage.text = "Select an item to craft.";
                listMaterial.clearList();
                ShowListMaterial(false);

                // If the inventory was left on the misc category, it is switched to the
                // blueprint's own type before sourceItemId is cleared, because the lookup needs
                // that id.
                if (sourceItemId != null && currentCatIndex == ConfigManager.equipmentTypes.IndexOf("misc")) {
                    JsonData itemconfig = ConfigManager.GetEquipmentConfig(sourceItemId);
                    int tcatindex = ConfigManager.equipmentTypes.IndexOf(itemconfig["type"].ToString());
                    currentCatIndex = tcatindex;
                }

                // Clears the blueprint, main material and pending item; addedMaterials is left as
                // it is until the next confirmation replaces it.
                sourceItemId = null;
                targetItemId = null;
                tItemId = null;
                materialDisplayItemId = null;
                listCraftingMap.toggledIndex = -1;
                listInv.toggledIndex = -1;
                listInv.gameObject.SetActive(false);
                GUIManager.instance.selectedGUIObject = listCraftingMap;
                if (listCraftingMap.selectedIndex >= 0) {
                    // Assigning the same index again fires the selection handler so the material
                    // display refreshes.
                    listCraftingMap.selectedIndex = listCraftingMap.selectedIndex; // Simulate onSelect.
                }
                else {
                    listCraftingMap.selectedIndex = 0;
                }
            }
            else if (_editorState == CraftState.AddMaterial) {
                // Uses the toggled map entry's label, which exists because this state is entered
                // only after a map toggle with a non-negative index.
                labelMessage.text = "Select an item to craft "
                + "[" + GUIManager.HEX_TEXT_HIGHLIGHT + "]"
                + listCraftingMap.items[listCraftingMap.toggledIndex].data["label"].ToString()
                + "[-] from.\n"
                + "All the blueprints linked to this blueprint which require this item will be revealed.\n"
                + "[" + GUIManager.HEX_TEXT_WARNING + "]WARNING: This item will be consumed whether any blueprint is revealed or not.[-]";
                
                
                listInv.gameObject.SetActive(true);
                // renderInventory resets the category to the first one.
                renderInventory();
                GUIManager.instance.selectedGUIObject = listInv;
                btnFinish.gameObject.SetActive(true);
            }
        }
    }

    private void Craft(string itemId){
        Debug.Log("CRAFT!! " + itemId);
        // Adds one unit of the crafted item to the inventory bucket for its type and then shows
        // the completion popup.
        var itemconfig = ConfigManager.GetEquipmentConfig(itemId);
        var itemtype = itemconfig["type"].ToString();
        ConfigManager.addToInventory(ConfigManager.InventoryPlayerConfig["inventory"], itemId, itemtype);
        FormPopUp.show(
            (string)ConfigManager.DescConfig["crafting"]["craftComplete"]
            + "[" + GUIManager.HEX_TEXT_HIGHLIGHT + "]"
            + ConfigManager.GetDisplayItemName(itemId) + "[-]."
        );
    }
    
    // ++++++++++++++++++++++
    public void RevealMapItem(string itemId){
        // Re-renders the map entry with a white background and makes it toggleable so it can be
        // chosen as a blueprint.
        var item = listCraftingMap.GetItemById(itemId);
        var itemconfig = ConfigManager.GetEquipmentConfig(itemId);
        item.render(item.data);
        item.background.color = Color.white;
        item.isToggleable = true;
    }

    private void onAnswerCraftDuplicate(bool answer){
        if (answer == true){
            // The new dictionary is created before the crafting-data check, so counts from an
            // earlier blueprint never carry over.
            addedMaterials = new Dictionary<string,int>();
            // Without crafting data the message is shown and the state is left as it was.
            if (!ConfigManager.craftingConfig[ConfigManager.GetItemType(sourceItemId)].ContainsKey(sourceItemId)) {
                FormPopUp.show(ConfigManager.DescConfig["NoCraftingData"].ToString());
                return;
            }
            editorState = CraftState.AddMaterial;
        }
        else {
            editorState = CraftState.Start;
        }
    }
    
    // ++++++++++++++++++++++
    private void onToggleItem_listInv(int index, int oldIndex) {
        if (index >= 0 && listInv.data != null && listInv.data[listInv.selectedIndex] != null) {
            string itemId = listInv.data[listInv.selectedIndex]["itemId"].ToString();

            // Only AddMaterial reacts; inventory toggles in Start do nothing.
            switch (editorState) {
                case CraftState.AddMaterial:
                    tItemId = listInv.data[listInv.toggledIndex]["itemId"].ToString();
                    // An item from any category other than misc is a main material and asks to
                    // replace an existing one; misc items are sub-materials and are added
                    // directly.
                    if (currentCatIndex != ConfigManager.equipmentTypes.IndexOf("misc")) { // Main mat
                        if (!string.IsNullOrEmpty(targetItemId)) {
                            FormPopUp.show(
                                "Main material [" + GUIManager.HEX_TEXT_HIGHLIGHT
                                + "]" + ConfigManager.GetEquipmentConfig(targetItemId)["label"].ToString()
                                + "[-] is already added, do you want to replace it with ["
                                + GUIManager.HEX_TEXT_HIGHLIGHT + "]" + ConfigManager.GetEquipmentConfig(tItemId)["label"].ToString()
                                + "[-]?", "Yes", "No", onAnswerReplaceMainMat);
                        }
                        else {
                            onAnswerReplaceMainMat(true);
                        }
                    }
                    else {  // Sub mat
                        processAddMat();
                    }
                    break;
            }
        }
    }
    private void onAnswerReplaceMainMat(bool answer) {
        if (answer == true) {
            // The old main material is kept so processAddMat can drop its count.
            string oldMainMat = targetItemId;
            targetItemId = tItemId;
            processAddMat(oldMainMat);
        }
    }
    private void processAddMat(string oldMainMat = null) {

        var itemconfig = ConfigManager.GetEquipmentConfig(tItemId);

        // Update added materials.
        if (!string.IsNullOrEmpty(oldMainMat)) {
            // The displaced main material is only removed from the counts; the unit consumed
            // earlier is not given back to the inventory.
            addedMaterials.Remove(oldMainMat);
        }
        // The first unit sets the count to 1 and each further unit adds one, so adding a misc item
        // twice leaves 2.
        if (!addedMaterials.ContainsKey(tItemId)) addedMaterials[tItemId] = 1;
        else ++addedMaterials[tItemId];
        // One unit leaves the inventory and is saved at once, whether or not any recipe matches,
        // as the on-screen warning says.
        ConfigManager.removeFromInventory(ConfigManager.InventoryPlayerConfig["inventory"], tItemId, itemconfig["type"].ToString(), 1);
        ConfigManager.savePlayerInventory();

        bool craftComplete = false;

        string sitemtype = ConfigManager.GetEquipmentConfig(sourceItemId)["type"].ToString();

        // For each crafting way for current item....
        for (int i = 0; i < ConfigManager.craftingConfig[sitemtype][sourceItemId].Count; ++i) {
            JsonData craftData = ConfigManager.craftingConfig[sitemtype][sourceItemId][i]["materials"];

            // If it's within the core mats list...
            if (ConfigManager.craftingConfig[sitemtype][sourceItemId][i] != null
                && (craftData.ContainsKey(tItemId) || ConfigManager.craftingConfig[sitemtype][sourceItemId][i]["itemId"].ToString() == tItemId)
                ) {
                string ritemId = ConfigManager.craftingConfig[sitemtype][sourceItemId][i]["itemId"].ToString();
                var ritemconfig = ConfigManager.GetEquipmentConfig(ritemId);
                string ritemtype = ritemconfig["type"].ToString();

                // The first time a way's item is touched it is marked craftable with an empty
                // object and revealed on the map.
                if (!ConfigManager.ItemIsCraftable(ritemId)){
                    ConfigManager.instance.CraftablesConfig[ritemtype][ritemId] = JsonMapper.ToObject("{}");
                    RevealMapItem(ritemId);
                }

                // Records, under the blueprint, which materials of this way have been seen, so
                // RefreshMaterialList can show their labels instead of "?"; the way's own item is
                // not recorded as a material.
                if (!ConfigManager.instance.CraftablesConfig[sitemtype][sourceItemId].ContainsKey(ritemId)) {
                    ConfigManager.instance.CraftablesConfig[sitemtype][sourceItemId][ritemId] = JsonMapper.ToObject("[]");
                }
                if (tItemId != ritemId && !ConfigManager.instance.CraftablesConfig[sitemtype][sourceItemId][ritemId].ContainsString(tItemId)) {
                    ConfigManager.instance.CraftablesConfig[sitemtype][sourceItemId][ritemId].Add(tItemId);
                }

                // Check if all mats for current way is fulfilled.
                bool allMatsMet = true;
                // The way's own item must have been added, then every material must reach its
                // amount; for materials {a:2, b:1} the counts {r:1, a:2, b:1} pass and a:1 fails.
                if (!addedMaterials.ContainsKey(ritemId)) {
                    allMatsMet = false;
                }
                else {
                    for (int j = 0; j < craftData.Count; j++) {
                        string jKey = craftData.GetKeyByIndex(j);
                        if (!addedMaterials.ContainsKey(jKey) || addedMaterials[jKey] < craftData[j].ToInt()) {
                            allMatsMet = false;
                            break;
                        }
                    }
                }                    

                if (allMatsMet == true) {
                    craftComplete = true;
                    // The first way that is met ends the search.
                    break;
                }
            }
        }

        ShowListMaterial(true);
        RefreshMaterialList();

        if (craftComplete == true) {
            Craft(sourceItemId);
            editorState = CraftState.Start;
        }
        else {
            // renderInventory resets to category 0, so the old category and index are restored,
            // with the index moved to the last entry if the list shrank and to -1 if it is empty.
            int index_ = listInv.selectedIndex;
            int cat = currentCatIndex;
            renderInventory();
            currentCatIndex = cat;
            if (listInv.data != null) {
                if (listInv.data.Count > index_) {
                    listInv.selectedIndex = index_;
                }
                else if (listInv.data.Count > 0) {
                    listInv.selectedIndex = listInv.data.Count - 1;
                }
                else {
                    listInv.selectedIndex = -1;
                }
            }
        }

        // Craftables are saved after every addition, whether or not a craft happened.
        ConfigManager.saveCraftables();
    }

    // ==================================================================
    public void RefreshMaterialList() {
        if (sourceItemId == null)
            return;
        if (materialDisplayItemId == null && addedMaterials == null)
            return;

        // A highlighted map item other than the blueprint shows that recipe's requirements;
        // otherwise the list shows what has been added so far.
        if (materialDisplayItemId != null && materialDisplayItemId != sourceItemId) {
            JsonData craftingSubitemConfig = ConfigManager.GetCraftingSubItemData(sourceItemId, materialDisplayItemId);
            
            if (craftingSubitemConfig != null) {
                JsonData itemconfig = ConfigManager.GetEquipmentConfig(materialDisplayItemId);
                JsonData sitemconfig = ConfigManager.GetEquipmentConfig(sourceItemId);
                string itemtype = itemconfig["type"].ToString();
                string sitemtype = sitemconfig["type"].ToString();

                // A sub-item not yet in the craftables data shows "?" on the core button along
                // with the identify label.
                if (!ConfigManager.instance.CraftablesConfig[itemtype].ContainsKey(materialDisplayItemId)){
                    btnItemCore.render(null);
                    btnItemCore.label.gameObject.SetActive(true);
                    btnItemCore.label.alpha = 1;
                    btnItemCore.label.text = "?";
                    labelIdentify.gameObject.SetActive(true);
                }
                else {
                    btnItemCore.render(itemconfig);
                    labelIdentify.gameObject.SetActive(false);
                }
                
                btnItemCore.labelValue.gameObject.SetActive(true);
                btnItemCore.labelValue.alpha = 1;
                // Shows "1/1" when the displayed item is the current main material and "0/1"
                // otherwise.
                btnItemCore.labelValue.text = (targetItemId == materialDisplayItemId ? 1 : 0) + "/1";

                var itemCraftablesConfig = ConfigManager.instance.CraftablesConfig[sitemtype][sourceItemId];
                JsonData listData = JsonMapper.ToObject("[]");
                for (int i = 0; i < craftingSubitemConfig["materials"].Count; i++) {
                    string iKey = craftingSubitemConfig["materials"].GetKeyByIndex(i);
                    JsonData itemconfigI = ConfigManager.GetEquipmentConfig(iKey);
                    JsonData iDataJs = new JsonData();
                    iDataJs["itemId"] = iKey;
                    if (itemconfigI.ContainsKey("icon")) {
                        iDataJs["icon"] = itemconfigI["icon"].ToString();
                    }
                    // A material's label is shown only once processAddMat has recorded it for this
                    // sub-item; otherwise it reads "?".
                    iDataJs["label"] =
                        itemCraftablesConfig.ContainsKey(materialDisplayItemId) && itemCraftablesConfig[materialDisplayItemId].ContainsString(iKey)
                        ? itemconfigI["label"].ToString()
                        : "?";
                    int currAmount = 0;
                    if (addedMaterials.ContainsKey(iKey)) {
                        currAmount = addedMaterials[iKey];
                    }
                    // Added count over required amount, for example "1/3".
                    iDataJs["value"] = currAmount + "/" + craftingSubitemConfig["materials"][i].ToInt();
                    listData.Add(iDataJs);
                }
                listMaterial.renderList(listData);
            }
            else {
                // If the blueprint has no recipe data for the highlighted item, the core button
                // and the list are both cleared.
                btnItemCore.render(null);
                btnItemCore.label.gameObject.SetActive(true);
                btnItemCore.label.alpha = 1;
                btnItemCore.label.text = "";

                listMaterial.renderList(null);
            }

        }
        else {
            // Summary mode shows the main material on the core button and the other added items
            // with their counts.
            labelIdentify.gameObject.SetActive(false);

            if (targetItemId == null) {
                btnItemCore.render(null);
                btnItemCore.label.gameObject.SetActive(true);
                btnItemCore.label.alpha = 1;
                btnItemCore.label.text = "?";
            }
            else {
                JsonData displayData = ConfigManager.GetEquipmentConfig(targetItemId);
                btnItemCore.render(displayData);
            }
            btnItemCore.labelValue.text = "";
            
            var listData = JsonMapper.ToObject("[]");
            // The main material is skipped because the core button already shows it.
            foreach (var addedMat in addedMaterials) {
                string iKey = addedMat.Key;
                if (iKey == targetItemId)
                    continue;
                var itemconfigI = ConfigManager.GetEquipmentConfig(iKey);
                itemconfigI["value"] = addedMat.Value;
                listData.Add(itemconfigI);
            }
            listMaterial.renderList(listData);
        }
    }
    public void ShowListMaterial(bool isShown = true) {
        // Before firstTimeInit creates the tween, this does nothing.
        if (twnAlpha_listMaterial == null) return;
        
        if ( isShown ) {
            twnAlpha_listMaterial.PlayForward();
    	} else {
            twnAlpha_listMaterial.PlayReverse();
    	}
    }
    protected override void OnEnable(){
        base.OnEnable();
        // The map is built from the first item of the first crafting type, and only when crafting
        // data exists.
        if(ConfigManager.craftingConfig.Count > 0)
			listCraftingMap.RenderMap(ConfigManager.craftingConfig[0].GetKeyByIndex(0));
        // Every enable starts a fresh selection in Start.
        editorState = CraftState.Start;
    }

    #region Inventory
    // ==================================================================
    private void renderInventory(bool useInv = true) {
        // With useInv false the categories come from the craftables data instead of the player
        // inventory; the calls shown here use the default.
        if (!useInv){
            catData = ConfigManager.buildCraftablesData();
        }
        else{
             catData = ConfigManager.buildCatData(
                ConfigManager.InventoryPlayerConfig["inventory"], false);
        }
        listInv.clearList();
        // Resetting the field first and then assigning 0 through the setter renders the first
        // category; if catData is null the index stays -1 and the list stays empty.
        _currentCatIndex = -1;
        if (catData != null) {
            currentCatIndex = 0;
        }
    }

    public int currentCatIndex { 
        get { return _currentCatIndex; }
        set {
            _currentCatIndex = value;

            // Nothing is rendered for a negative index or missing or empty category data.
            if (_currentCatIndex < 0 || catData == null || catData.Count == 0)
                return;

            // The index gives a type name, which is both the label and the key into catData.
            labelCategory.text = ConfigManager.equipmentTypes[_currentCatIndex].ToUpper();
            listInv.renderList(catData[ConfigManager.equipmentTypes[_currentCatIndex]]);
            // Each render selects the first entry, which is why processAddMat restores the earlier
            // selection afterwards.
            listInv.selectFirstIndex();
        }
    }
    public override bool OnKeyPressed() {
        if (enabled)
        {
            if (KeyManager.GetButtonDown("Inventory")) {
                goPrevCat();
                return true;
            }

            if (KeyManager.GetButtonDown("Map")) {
                goNextCat();
                return true;
            }

            // Escape or Technique in AddMaterial returns to Start with a fail sound; in Start the
            // key falls through to base handling.
            if (Input.GetKeyDown(KeyCode.Escape) || KeyManager.GetButtonDown("Technique")){
                if (editorState != CraftState.Start) {
                    editorState = CraftState.Start;

                    SoundManager.Play3dSound(gameObject,
                                                    "Sounds/SFX/GUI_SFX/UI_fail");


                    return true;
                }
            }
        }

		// Keys not handled above go to the base screen.
		if (base.OnKeyPressed()) {
            return true;
        }
        return false;
    }
    
    public void goPrevCat() {
        // Wraps around: with five types, index 0 goes to 4, and -1 also goes to the last type.
        if (currentCatIndex > 0) {
            currentCatIndex--;
        }
        else {
            currentCatIndex = ConfigManager.equipmentTypes.Count - 1;
        }
    }
    
    public void goNextCat() {
        // Wraps forward: with five types, index 4 goes to 0, and -1 goes to 0.
        if (currentCatIndex < ConfigManager.equipmentTypes.Count - 1) {
            currentCatIndex++;
        }
        else {
            currentCatIndex = 0;
        }
    }
    #endregion
}
