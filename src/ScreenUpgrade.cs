/*
 * Lists upgrade categories and manages two item tooltips, keeping a static instance set in Awake.
 * renderCategories turns each upgrades config key into a catId and icon entry for listCats. Each
 * tooltip method builds a tooltip from the item's card data, or hides the current one when given a
 * null id. Enabling the screen only sets a flag, and the next Update selects a character slot
 * button, so that selection waits one frame.
 */
using UnityEngine;
using LitJson;

public class ScreenUpgrade : ScreenBase {
	public static ScreenUpgrade instance;
	public FormUpgrade formCharacter;
	public bool showInvNextFrame;

    public GameObject prefabTooltipBase;
    [HideInInspector]
    public GameObject prefabTooltipInv;
    [HideInInspector]
    public GameObject prefabTooltipChar;
    TooltipBase tooltipChar;
    TooltipBase tooltipInv;

    public ListBase listCats = null;

	public void renderCategories() {
        // Builds a JSON array with one entry per upgrades config key, in index order, and derives
        // the icon name from the same key.
        JsonData dataList = JsonMapper.ToObject("[]");
        JsonData entry;
		for (int i = 0; i < ConfigManager.upgradesConfig.Count; i++) {
            entry = new JsonData();
            entry["catId"] = ConfigManager.upgradesConfig.GetKeyByIndex(i);
            entry["icon"] = "EquipSlot_" + ConfigManager.upgradesConfig.GetKeyByIndex(i).ToUpperFirstLetter();
            dataList.Add(entry);
		}
        listCats.renderList(dataList);
        GUIManager.instance.selectedGUIObject = listCats;
	}

    public void ShowTooltipChar(string itemId, Vector3 pos, bool isRightSide = true) {
        if (itemId == null) {
            if(tooltipChar != null) tooltipChar.HideTooltip();
            return;
        }
        tooltipChar = TooltipBase.CreateTooltip(prefabTooltipChar, ConfigManager.GetInvCardDataById(itemId, null, false), false, GUIManager.instance.screenContainer);
        tooltipChar.transform.position = pos;
        // Shifts the tooltip by half its widget size so its edge sits 50 units beside pos; e.g.
        // width 200, height 100 and the right side give (-150, 0).
        tooltipChar.transform.localPosition += new Vector3(isRightSide ? -50 - tooltipChar.widget.width / 2 : 50 + tooltipChar.widget.width / 2, 50 - tooltipChar.widget.height / 2);
    }

    public void ShowTooltipInv(string itemId, Vector3 pos, bool isRightSide = true) {
        if (itemId == null) {
            if (tooltipInv != null) tooltipInv.HideTooltip();
            return;
        }
        // Unlike the character tooltip, this one goes under the tooltip container; width 200,
        // height 100 and the right side give (400, -50).
        tooltipInv = TooltipBase.CreateTooltip(prefabTooltipInv, ConfigManager.GetInvCardDataById(itemId, null, false), false, GUIManager.instance.tooltipContainerScreen);
        tooltipInv.transform.position = pos;
        tooltipInv.transform.localPosition += new Vector3(isRightSide ? 300 + tooltipInv.widget.width/2 : -tooltipInv.widget.width / 2, - tooltipInv.widget.height / 2);
    }

    protected override void Awake() {
		base.Awake();
		instance = this;
	}

    protected override void OnEnable() {
        base.OnEnable();
        showInventory();
    }
    protected override void Update() {
        base.Update();
        // The flag set by showInventory is handled on the following Update, so the selection lands
        // one frame later.
        if(showInvNextFrame) {
            showInvNextFrame = false;
            _showInventory();
        }
    }

    public void showInventory() {
        showInvNextFrame = true;
    }

    private void _showInventory() {
        // Index 3 requires formCharacter to have at least four slot buttons.
        GUIManager.instance.selectedGUIObject = formCharacter.buttonSlots[3];
    }

    protected override void OnDisable() {
        base.OnDisable();
        if(tooltipChar != null && tooltipChar.isTooltipShown) tooltipChar.HideTooltip();
        if(tooltipInv != null && tooltipInv.isTooltipShown) tooltipInv.HideTooltip();
    }
}
