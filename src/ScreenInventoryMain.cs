/*
 * Inventory hub with two buttons. The first opens the Character screen and the second opens the
 * Upgrade screen. The highlighted button fades in through its TweenAlpha and the previous one
 * fades out.
 */
using UnityEngine;
using LitJson;

public class ScreenInventoryMain:ScreenBase
{
	public ListBase listButtons;
	
	public override void firstTimeInit()
	{
		base.firstTimeInit();
		
		// Assigned with =, replacing any earlier handlers.
		listButtons.onToggleItem = onToggleItem_listButtons;
		listButtons.applySelectedIndex = applySelectedIndex_listButtons;
		
		JsonData listData = new JsonData();
		// Labels are listed in order, so index 0 is equipment and index 1 is upgrade. The icons
		// and the switch below depend on that order.
		listData.ToListDataFromLabels("EQUIPMENTS", "UPGRADE");
		
		listData[0]["icon"] = "inventory_equipment_btn";
		listData[1]["icon"] = "inventory_upgrade_btn";
		
		listButtons.renderList(listData);
		
		listButtons.selectFirstIndex();
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
		
		GUIManager.instance.selectedGUIObject = listButtons;
	}

	void applySelectedIndex_listButtons(int newIndex, int oldIndex=-1)
	{
		if (oldIndex >= 0)
		{
			((TweenAlpha)listButtons.items[oldIndex].gameObject.GetComponent(typeof(TweenAlpha))).PlayReverse();
		}
		
		if (newIndex >= 0)
		{
			((TweenAlpha)listButtons.items[newIndex].gameObject.GetComponent(typeof(TweenAlpha))).PlayForward();
		}
	}
	
    void onToggleItem_listButtons(int index, int oldIndex)
	{
		switch (index)
		{
			// Indexes other than 0 and 1 do nothing.
			case 0:
                GUIManager.instance.showScreen(SCREEN.Character);
				break;
			
			case 1:
                GUIManager.instance.showScreen(SCREEN.Upgrade);
				break;
		}
	}
}
