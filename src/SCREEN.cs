/// <summary>
/// UI screen identifiers; Workshop shows CraftingMain through GUIManager.showScreen.
/// </summary>
public enum SCREEN
{
 	Shop,
 	Setting,
 	Inventory,
 	Character,
 	Start,
 	Crafting,
 	CraftingEditor,
 	ItemDetail,
	Build,
	CraftingMain,
	CraftInv,
	CraftingBlueprint,
	Diary,
	InventoryMain,
	Upgrade,
	Materials,
	GameSlot,
	MonsterCollection
}
