/*
 * The main crafting menu has two icon buttons, Crafting and Materials, and choosing one opens the
 * matching screen.
 */
using UnityEngine;
using LitJson;

public class ScreenCraftingMain : ScreenBase {
	public ListBase listButtons;
	
	public override void firstTimeInit(){
		base.firstTimeInit();
		listButtons.onToggleItem = onToggleItem_listButtons;
		listButtons.applySelectedIndex = applySelectedIndex_listButtons;
		
		JsonData listData = new JsonData();
		listData.ToListDataFromLabels(new string[] {ConfigManager.GetGUIString("CRAFTING"), 
			ConfigManager.GetGUIString("MATERIALS")});
		listData[0]["icon"] = "Crafting_MainMenu_Blueprint";
		listData[1]["icon"] = "Crafting_MainMenu_Combine";
		listButtons.renderList(listData);
		
		listButtons.selectFirstIndex();
	}
	
	protected override void OnEnable(){
		base.OnEnable();
		GUIManager.instance.selectedGUIObject = listButtons;
	}
	
	/// <summary>
	/// The button losing selection plays its TweenAlpha backwards and the new one plays forwards,
	/// so every item needs a TweenAlpha.
	/// </summary>
	void applySelectedIndex_listButtons(int newIndex, int oldIndex = -1){
		if (oldIndex>=0){
			listButtons.items[oldIndex].gameObject.GetComponent<TweenAlpha>().PlayReverse();
		}
		if (newIndex>=0){
			listButtons.items[newIndex].gameObject.GetComponent<TweenAlpha>().PlayForward();
		}
	}
	
	void onToggleItem_listButtons(int index, int oldIndex){
		switch (index){
		case 0:
			// Once CraftInv is shown, its main categories are rendered through its static
			// instance.
			GUIManager.instance.showScreen(SCREEN.CraftInv);
			ScreenCraftInv.instance.renderMainCats();
			break;
		case 1:
			GUIManager.instance.showScreen(SCREEN.Materials);
			break;
		default:
			break;
		}
	}
	
}
