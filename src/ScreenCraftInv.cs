/*
 * Drives a three-level crafting browser: categories (listCats), subcategories (listSub) and item
 * cards (listInv). renderMainCats fills the categories from the CraftablesConfig keys. Toggling a
 * category calls renderListSub. If the category's craftables data is an array, its items go
 * straight into listInv. If it is an object, its keys become subcategories, and toggling one fills
 * listInv through onToggleItem_listSub. Both item paths mark each item as Owned, isCraftInv and
 * isNew by checking the player's inventory and the craftables entries. The shared subData and
 * currentItemType fields carry the chosen category between these steps. Choosing an owned card
 * opens the blueprint screen hidden, tweens the card, and reveals the screen when the tween ends.
 * firstTimeInit must run first, because it wires all the list handlers.
 */
using UnityEngine;
using LitJson;

public class ScreenCraftInv : ScreenBase
{
    public static ScreenCraftInv instance;

    public bool showInvNextFrame = false;

    public ListCraftTree listInv;
    public ListBase listCats;
    public ListBase listSub;
    public UIPanel categoryPanel;
    public UIPanel blueprintPanel;
    private string targetItemId;

    private TweenPosition twnPosMain;
    public Vector3 targetCardPos = new Vector3(0, -250, 0);

    public CustomButton btnBack;
    public JsonData mainCatData;
    public JsonData subData;
    public string currentItemType;
    int equippedCatIndex = -1;
    int equippedItemIndex = -1;
    int selectListInvIndexNextFrame = -2;
    int selectFirstCatNextFrame = -1;

    protected override void Awake()
    {
        base.Awake();

        instance = this;
    }

    /// <summary>
    /// Subscribes the toggle, selection and highlight handlers for all three lists and starts with
    /// only the category list visible.
    /// </summary>
    public override void firstTimeInit()
    {
        base.firstTimeInit();

        listCats.onToggleItem += onToggleItem_listCats;
        listSub.onToggleItem += onToggleItem_listSub;
        listInv.onToggleItem += onToggleItem_listInv;

        listCats.onSelected += onSelected_listCats;
        listSub.onSelected += onSelected_listSub;

        listCats.applyToggledIndex += applyToggledIndex_listCats;
        listSub.applyToggledIndex += applyToggledIndex_listSub;

        listSub.gameObject.SetActive(false);
        listInv.gameObject.SetActive(false);

        categoryPanel.alpha = 1f;

        btnBack.buttonName = "Technique";
        btnBack.actionName = ConfigManager.GetGUIString("BACK");
        btnBack.UpdateCurrentKey();
    }

    /// <summary>
    /// Plays a 0.2 s scale tween that returns the previously toggled subcategory to 1 and enlarges
    /// the new one to 1.2. Each tween starts from the current scale, so an interrupted tween
    /// carries on smoothly. ignoreTimeScale keeps the tween running while game time is scaled. A
    /// negative index skips that side, so -1 for oldIndex only enlarges the new item.
    /// </summary>
    void applyToggledIndex_listSub(int newIndex, int oldIndex = -1)
    {
        if (oldIndex >= 0)
        {
            // GetOrAddComponent reuses an existing tween on the item, so repeated toggles don't
            // pile up components.
            TweenScale oldTwnScale = listSub.items[oldIndex].gameObject.GetOrAddComponent<TweenScale>();
            oldTwnScale.duration = .2f;
            oldTwnScale.from = listSub.items[oldIndex].transform.localScale;
            oldTwnScale.to = Vector3.one;
            oldTwnScale.ignoreTimeScale = true;
            oldTwnScale.ResetToBeginning();
            oldTwnScale.PlayForward();
        }

        if (newIndex >= 0)
        {
            TweenScale twnScale = listSub.items[newIndex].gameObject.GetOrAddComponent<TweenScale>();
            twnScale.duration = .2f;
            twnScale.from = listSub.items[newIndex].transform.localScale;
            twnScale.to = Vector3.one * 1.2f;
            twnScale.ignoreTimeScale = true;
            twnScale.ResetToBeginning();
            twnScale.PlayForward();
        }
    }

    /// <summary>
    /// Same highlight tween as applyToggledIndex_listSub, applied to the category list.
    /// </summary>
    void applyToggledIndex_listCats(int newIndex, int oldIndex = -1)
    {
        if (oldIndex >= 0)
        {
            TweenScale oldTwnScale = listCats.items[oldIndex].gameObject.GetOrAddComponent<TweenScale>();
            oldTwnScale.duration = .2f;
            oldTwnScale.from = listCats.items[oldIndex].transform.localScale;
            oldTwnScale.to = Vector3.one;
            oldTwnScale.ignoreTimeScale = true;
            oldTwnScale.ResetToBeginning();
            oldTwnScale.PlayForward();
        }

        if (newIndex >= 0)
        {
            TweenScale twnScale = listCats.items[newIndex].gameObject.GetOrAddComponent<TweenScale>();
            twnScale.duration = .2f;
            twnScale.from = listCats.items[newIndex].transform.localScale;
            twnScale.to = Vector3.one * 1.2f;
            twnScale.ignoreTimeScale = true;
            twnScale.ResetToBeginning();
            twnScale.PlayForward();
        }
    }

    /// <summary>
    /// Fades the subcategory list in or out as it gains or loses focus. If focus returns to it
    /// while the item list is open, the item list closes. After it closes, the category panel shows
    /// again and the subcategory toggle is cleared.
    /// </summary>
    void onSelected_listSub(bool selected)
    {
        if (selected)
        {
            listSub.GetComponent<TweenAlpha>().PlayForward();

            if (listInv.gameObject.activeSelf && !listInv.closing)
            {
                listInv.PlayAnimClose(() =>
                {
                    listInv.gameObject.SetActive(false);
                    categoryPanel.alpha = 1f;
                    listSub.toggledIndex = -1;

                });
            }
        }
        else
        {
            listSub.GetComponent<TweenAlpha>().PlayReverse();
        }
    }

    /// <summary>
    /// Fades the category list with its focus. When it gains focus with a category selected,
    /// subData is looked up again for that category. An object (with subcategories) toggles
    /// listSub's visibility and clears the category toggle once listSub is hidden. An array hides
    /// listSub, closes the item list and clears the toggle.
    /// </summary>
    void onSelected_listCats(bool selected)
    {
        if (selected)
        {
            listCats.GetComponent<TweenAlpha>().PlayForward();

            if (listCats.selectedIndex >= 0)
            {
                string catId = listCats.data[listCats.selectedIndex]["catId"].ToString();
                subData = ConfigManager.GetCraftablesDataByType(catId);

                if (!subData.IsArray)
                {
                    listSub.gameObject.SetActive(!listSub.gameObject.activeSelf);
                    if (!listSub.gameObject.activeSelf)
                    {
                        listCats.toggledIndex = -1;
                    }
                }
                else
                {
                    listSub.gameObject.SetActive(false);
                    listInv.PlayAnimClose(() =>
                    {
                        listInv.gameObject.SetActive(false);
                        categoryPanel.alpha = 1f;
                    });
                    listCats.toggledIndex = -1;
                }
            }
        }
        else
        {
            listCats.GetComponent<TweenAlpha>().PlayReverse();
        }
    }

    /// <summary>
    /// A negative index is ignored. The item list is shown, and the category panel is hidden by
    /// setting its alpha to 0. subCatId is the index-th key of subData, and only weapon and offhand
    /// types look up item configs. An item is owned if it is in the player's inventory, which makes
    /// isCraftInv false. It is also owned if it appears in subData[index], in which case that
    /// entry's isCraftInv and isNew are copied. Any item not owned gets isCraftInv true.
    /// </summary>
    void onToggleItem_listSub(int index, int oldIndex)
    {
        if (index < 0) return;

        // Clearing closing cancels a pending close, so the list isn't hidden after it is shown
        // again.
        if (listInv.closing)
        {
            listInv.closing = false;
        }

        listInv.gameObject.SetActive(true);
        categoryPanel.alpha = 0f;

        string subCatId = subData.GetKeyByIndex(index);
        LitJson.JsonData itemDatas = new JsonData();
        if (currentItemType == "weapon")
        {
            itemDatas = ConfigManager.WeaponsConfigByType[subCatId];
        }
        else if (currentItemType == "offhand")
        {
            itemDatas = ConfigManager.OffhandConfigByType[subCatId];
        }
        foreach (string itemId in itemDatas.Keys)
        {
            bool isOwned = false;
            if (ConfigManager.InventoryPlayerConfig["inventory"][currentItemType].ContainsKey(itemId))
            {
                itemDatas[itemId]["isCraftInv"] = false;
                isOwned = true;
            }
            else
            {
                for (int i = 0; i < subData[index].Count; ++i)
                {
                    string equipmentId = (string)subData[index][i]["itemId"];
                    if (itemId == equipmentId)
                    {
                        itemDatas[itemId]["isCraftInv"] = subData[index][i]["isCraftInv"];
                        itemDatas[itemId]["isNew"] = subData[index][i]["isNew"];
                        isOwned = true;
                    }
                }
            }

            itemDatas[itemId]["Owned"] = isOwned;
            if (!isOwned)
            {
                itemDatas[itemId]["isCraftInv"] = true;
            }
        }
        listInv.renderList(itemDatas);
        GUIManager.instance.selectedGUIObject = listInv;

        if (subData[index].Count == 0)
        {
            Debug.Log(subData.ToJson());
            string invName = subData.GetKeyByIndex(index);
        }
    }

    /// <summary>
    /// Does nothing unless the currently selected card's data has Owned set to true. An owned item
    /// also needs an entry under its type in craftingConfig, or an error is logged and nothing
    /// opens.
    /// </summary>
    void onToggleItem_listInv(int index, int oldIndex)
    {
        if (!listInv.items[listInv.selectedIndex].data.ContainsKey("Owned") || !listInv.items[listInv.selectedIndex].data["Owned"].ToBool())
        {
            return;
        }

        if (index >= 0)
        {
            targetItemId = listInv.data[index]["itemId"].ToString();
            JsonData targetItemData = ConfigManager.GetEquipmentConfig(targetItemId);
            string targetType = targetItemData["type"].ToString();
            if (!ConfigManager.craftingConfig[targetType].ContainsKey(targetItemId))
            {
                Debug.LogError("ERROR: Missing blueprint data for " + targetItemId);
                return;
            }

            // The blueprint screen is activated and filled at alpha 0 so its lists are ready
            // before it shows. forceOffHideOnGUI stays true until OnPreloadComplete resets it.
            GUIManager.instance.getScreen(SCREEN.CraftingBlueprint).gameObject.SetActive(true);
            ScreenCraftingBlueprint.instance.renderLists(targetItemId);
            ScreenCraftingBlueprint.instance.GetComponent<UIWidget>().alpha = 0;

            GUIManager.instance.forceOffHideOnGUI = true;
            PlayAnimTransitToBlueprint();
        }
    }

    /// <summary>
    /// Clears GUI selection during the transition. The clicked card gets a sort offset of 1000 and
    /// zero rotation, and a new 0.2 s position tween is added to it. The tween's end triggers
    /// onFinished_twnPosMain.
    /// </summary>
    public void PlayAnimTransitToBlueprint()
    {
        GUIManager.instance.selectedGUIObject = null;

        GameObject clickedCard = listInv.items[listInv.selectedIndex].gameObject;
        clickedCard.GetComponent<GUIObject>().setSortOrderOffset(1000);
        clickedCard.transform.localRotation = Quaternion.Euler(Vector3.zero);

        twnPosMain = clickedCard.AddComponent<TweenPosition>();
        twnPosMain.duration = .2f;
        twnPosMain.from = clickedCard.transform.localPosition;
        targetCardPos.x = clickedCard.transform.localPosition.x;
        twnPosMain.to = clickedCard.transform.localPosition;
        twnPosMain.ResetToBeginning();
        twnPosMain.PlayForward();

        EventDelegate.Add(twnPosMain.onFinished, onFinished_twnPosMain);
    }

    /// <summary>
    /// Reveals the blueprint screen through OnPreloadComplete, shows it with focus moving to it,
    /// and starts its card-spread coroutine. The tween component is destroyed because
    /// PlayAnimTransitToBlueprint adds a new one on every transition.
    /// </summary>
    void onFinished_twnPosMain()
    {
        OnPreloadComplete();
        GUIManager.instance.selectedGUIObject = listInv;
        GUIManager.instance.showScreen(SCREEN.CraftingBlueprint);
        GUIManager.instance.selectedGUIObject = ScreenCraftingBlueprint.instance;

        if (twnPosMain != null)
        {
            Destroy(twnPosMain);
        }
        ScreenCraftingBlueprint.instance.StartCoroutine(ScreenCraftingBlueprint.instance.PlayAnimSpreadCards());
    }

    void onToggleItem_listCats(int index, int oldIndex)
    {
        if (index >= 0)
        {
            string catId = listCats.data[index]["catId"].ToString();
            renderListSub(catId);
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Zero offsets to the GUI root make the widget cover the whole root.
        widget.SetAnchor(GUIManager.root.gameObject, 0, 0, 0, 0);
    }

    protected override void Update()
    {
        base.Update();
    }

    void OnPreloadComplete()
    {
        ScreenCraftingBlueprint.instance.GetComponent<UIWidget>().alpha = 1f;
        GUIManager.instance.forceOffHideOnGUI = false;
    }

    /// <summary>
    /// Builds one entry per CraftablesConfig key: catId, a localized label and an icon named
    /// "EquipSlot_" plus the key passed through ToUpperFirstLetter. It resets the remembered
    /// selection for this screen, focuses the categories and hides the two lower lists.
    /// </summary>
    public void renderMainCats()
    {
        mainCatData = JsonMapper.ToObject("[]");
        for (int i = 0; i < ConfigManager.instance.CraftablesConfig.Count; ++i)
        {
            string catId = ConfigManager.instance.CraftablesConfig.GetKeyByIndex(i);
            JsonData catData = new JsonData();
            catData["catId"] = catId;
            catData["label"] = ConfigManager.GetGUIString(catId);
            catData["icon"] = "EquipSlot_" + catId.ToUpperFirstLetter();

            mainCatData.Add(catData);
        }
        listCats.renderList(mainCatData);
        GUIManager.instance.lastSelectedGUIObjects[SCREEN.CraftInv] = null;
        GUIManager.instance.selectedGUIObject = listCats;
        listSub.gameObject.SetActive(false);
        listInv.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sets currentItemType and subData, which onToggleItem_listSub and UpdateDisplayData depend on
    /// later. Array data skips subcategories: the category's items from equipmentsConfig are shown
    /// directly. Object data builds one subcategory entry per key instead.
    /// </summary>
    public void renderListSub(string catId)
    {
        currentItemType = catId;
        subData = ConfigManager.GetCraftablesDataByType(catId);
        if (subData.IsArray)
        {
            listSub.gameObject.SetActive(false);
            if (listInv.closing)
            {
                listInv.closing = false;
            }
            listInv.gameObject.SetActive(true);
            categoryPanel.alpha = 0f;

            // Each item is marked with the same ownership rules as onToggleItem_listSub, searching
            // the whole subData array. It is then stamped with type "tool", its own itemId and an
            // icon equal to its id.
            JsonData equipmentDatas = ConfigManager.equipmentsConfig[currentItemType]["items"];
            foreach (string itemId in equipmentDatas.Keys)
            {
                bool isOwned = false;
                if (ConfigManager.InventoryPlayerConfig["inventory"][currentItemType].ContainsKey(itemId))
                {
                    equipmentDatas[itemId]["isCraftInv"] = false;
                    isOwned = true;
                }
                else
                {
                    for (int i = 0; i < subData.Count; ++i)
                    {
                        string equipmentId = (string)subData[i]["itemId"];
                        if (itemId == equipmentId)
                        {
                            equipmentDatas[itemId]["isCraftInv"] = subData[i]["isCraftInv"];
                            equipmentDatas[itemId]["isNew"] = subData[i]["isNew"];
                            isOwned = true;
                        }
                    }
                }

                equipmentDatas[itemId]["type"] = "tool";
                equipmentDatas[itemId]["itemId"] = itemId;
                equipmentDatas[itemId]["icon"] = itemId;
                equipmentDatas[itemId]["Owned"] = isOwned;
                if (!isOwned)
                {
                    equipmentDatas[itemId]["isCraftInv"] = true;
                }
            }
            Debug.Log(equipmentDatas.ToJson());
            listInv.renderList(equipmentDatas);
            GUIManager.instance.selectedGUIObject = listInv;

            if (subData.Count == 0)
            {
                Debug.Log(subData.ToJson());
                string invName = catId.ToUpperFirstLetter();
            }
        }
        else
        {
            listSub.gameObject.SetActive(true);
            JsonData catData = JsonMapper.ToObject("[]");
            for (int i = 0; i < subData.Count; ++i)
            {
                JsonData subCatData = new JsonData();
                subCatData["catId"] = subData.GetKeyByIndex(i);
                subCatData["label"] = ConfigManager.GetGUIString(subData.GetKeyByIndex(i)).ToUpperFirstLetterWithSpaces();
                // Weapon and offhand icons put the category name between "EquipSlot_" and the
                // subcategory name. Other categories use only the subcategory name.
                subCatData["icon"] = "EquipSlot_" + (catId.In(new string[] { "weapon", "offhand" }) ? catId.ToUpperFirstLetter() + "_" : string.Empty) + subData.GetKeyByIndex(i).ToUpperFirstLetter();
                catData.Add(subCatData);
            }
            listSub.renderList(catData);
            listInv.gameObject.SetActive(false);
            categoryPanel.alpha = 1f;
            GUIManager.instance.selectedGUIObject = listSub;
        }
    }

    /// <summary>
    /// Re-renders the item list only while it is visible, so hidden lists are left as they are.
    /// </summary>
    public void UpdateDisplayData()
    {
        if (listInv.gameObject.activeSelf)
        {
            if (listSub.gameObject.activeSelf)
            {
                // Rebuilds the open item list; without subcategories the current category's
                // items are rendered again.
                onToggleItem_listSub(listSub.selectedIndex, 0);
            }
            else
            {
                renderListSub(currentItemType);
            }
        }
    }

    /// <summary>
    /// Technique or Escape steps back one level. With the item list open, the category panel shows
    /// again and focus moves to the subcategories if visible, else to the categories. With only
    /// subcategories open, focus goes to the categories. Otherwise the screen hides, and in any
    /// room not named "Base" the backpack reopens. A handled key returns true, and any other key
    /// goes to the base handler.
    /// </summary>
    public override bool OnKeyPressed()
    {
        if (KeyManager.GetButtonDown("Technique") || Input.GetKeyDown(KeyCode.Escape))
        {
            if (listInv.gameObject.activeSelf)
            {
                categoryPanel.alpha = 1f;
                if (listSub.gameObject.activeSelf)
                {
                    GUIManager.instance.selectedGUIObject = listSub;
                }
                else
                {
                    GUIManager.instance.selectedGUIObject = listCats;
                }
            }
            else if (listSub.gameObject.activeSelf)
            {
                GUIManager.instance.selectedGUIObject = listCats;
            }
            else
            {
                GUIManager.instance.selectedGUIObject = null;
                GUIManager.instance.hideScreen();
                if (Room.instance != null && Room.instance.roomData.name != "Base")
                {
                    GameManager.instance.ShowBackpack();
                }
            }
            return true;
        }
        else if (base.OnKeyPressed())
        {
            return true;
        }

        return false;
    }
}
