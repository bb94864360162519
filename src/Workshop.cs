/*
 * On interaction, clears the character's pending input and shows the main crafting screen.
 */
using UnityEngine;

public class Workshop : InteractiveObject {
	public override void OnInteract() {
		base.OnInteract();
		CharController.instance.ClearInput();
		GUIManager.instance.showScreen(SCREEN.CraftingMain);
	}
}
