/*
 * Manages a character screen that shows item tooltips for character slots and inventory slots at
 * given positions. Awake registers the singleton and makes two hidden copies of a base tooltip
 * prefab, which the tooltip methods use as templates. Enabling the screen sets a flag so the
 * inventory refresh runs on the next Update. Disabling it finishes tutorial steps "2a" and "2b",
 * clears tutorial index 2 and hides any tooltip still shown.
 */
using UnityEngine;
using LitJson;

public class ScreenCharacter : ScreenBase
{
    public static ScreenCharacter instance;
    public FormCharacter formCharacter;
    public bool showInvNextFrame = false;

    public GameObject prefabTooltipBase;
    [HideInInspector]
    public GameObject prefabTooltipInv;
    [HideInInspector]
    public GameObject prefabTooltipChar;
    public TooltipBase tooltipChar;
    public TooltipBase tooltipInv;

    public bool playingTutorial = false;

    /// <summary>
    /// A null itemId hides the current tooltip instead of making one. Otherwise a tooltip is built
    /// from the item's card data, placed at pos and then shifted locally. Example: isRightSide true
    /// with a 200 by 100 widget gives (-50 - 100, 50 - 50) = (-150, 0).
    /// </summary>
    public void ShowTooltipChar(string itemId, Vector3 pos, bool isRightSide = true)
    {
        if (itemId == null)
        {
            if (tooltipChar != null)
                tooltipChar.HideTooltip();
            return;
        }

        tooltipChar = TooltipBase.CreateTooltip(prefabTooltipChar, ConfigManager.GetInvCardDataById(itemId), false, GUIManager.instance.screenContainer);
        tooltipChar.transform.position = pos;
        tooltipChar.transform.localPosition += new Vector3(isRightSide ? -50 - tooltipChar.widget.width / 2 : 50 + tooltipChar.widget.width / 2, 50 - tooltipChar.widget.height / 2, 0);
    }

    /// <summary>
    /// Null hides the tooltip, as in ShowTooltipChar, but this one goes under the tooltip
    /// container. On the right side a 200 by 100 widget shifts by (300 + 100, -50).
    /// </summary>
    public void ShowTooltipInv(string itemId, Vector3 pos, bool isRightSide = true)
    {
        if (itemId == null)
        {
            if (tooltipInv != null)
                tooltipInv.HideTooltip();
            return;
        }

        tooltipInv = TooltipBase.CreateTooltip(prefabTooltipInv, ConfigManager.GetInvCardDataById(itemId), false, GUIManager.instance.tooltipContainerScreen);
        Debug.Log(tooltipInv);
        tooltipInv.transform.position = pos;
        tooltipInv.transform.localPosition += new Vector3(isRightSide ? 300 + tooltipInv.widget.width / 2 : -tooltipInv.widget.width / 2, -tooltipInv.widget.height / 2, 0);
    }

    protected override void Awake()
    {
        base.Awake();

        instance = this;

        formCharacter.isSelectable = true;

        // The copies stay inactive and are only passed as templates to CreateTooltip.
        prefabTooltipInv = GUIManager.instance.tooltipContainerScreen.InstantiatePrefab(prefabTooltipBase);
        prefabTooltipInv.name = "PrefabTooltipInv";
        prefabTooltipInv.SetActive(false);

        prefabTooltipChar = GUIManager.instance.tooltipContainerScreen.InstantiatePrefab(prefabTooltipBase);
        prefabTooltipChar.name = "PrefabTooltipChar";
        prefabTooltipChar.SetActive(false);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        showInventory();
    }

    protected override void Update()
    {
        base.Update();

        // The flag is cleared before the refresh, so one showInventory call gives exactly one
        // refresh.
        if (showInvNextFrame)
        {
            showInvNextFrame = false;
            _showInventory();
        }
    }

    public void showInventory()
    {
        showInvNextFrame = true;
    }

    void _showInventory()
    {

    }

    protected override void OnDisable()
    {
        TutorialManager.instance.FinishStep("2a");
        TutorialManager.instance.FinishStep("2b");
        if (TutorialManager.instance.crIndex == 2)
        {
            TutorialManager.instance.crIndex = -1;
        }

        base.OnDisable();

        if (tooltipChar != null && tooltipChar.isTooltipShown)
        {
            tooltipChar.HideTooltip();
        }
        if (tooltipInv != null && tooltipInv.isTooltipShown)
        {
            tooltipInv.HideTooltip();
        }
    }
}
