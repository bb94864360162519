/*
 * Walks the player through crafting wooden greaves using a `step` counter checked every frame. It
 * waits for the craft inventory screen, points at the Boots category and auto-selects the
 * WoodenGreaves entry. It then highlights the blueprint and its craft button until an item is
 * crafted. Steps that start a dialogue park on the next number until the dialogue's callback
 * advances one more. The last step restores Esc, activates the next main quest and saves inventory
 * and quest data.
 */
using UnityEngine;

public class CraftingTutorial : TutorialBase
{
	public override void StartTutorial ()
	{
		base.StartTutorial ();
		step = 1;
	}

	protected override void Update ()
	{
		base.Update ();
		if (step == 1) {
			Debug.Log ("step 1");
			if (GUIManager.instance.currentScreenName == SCREEN.CraftInv) {
				step = 2;
				CutSceneScreen.instance.PlayTalking ("CraftingTutorial_0", delegate {
					step = 3;
				});
				// Esc stays blocked until step 11, so the craft screen cannot be closed partway
				// through.
				GUIManager.instance.isEscCloseScreenBlocked = true; 

			}

		} else if (step == 3) {
			// Finds the category by its visible label text, so the tutorial stays on step 3 until
			// an item labelled exactly "Boots" exists.
			for (int i = 0; i < ScreenCraftInv.instance.listCats.items.Count; i++) {
				if (ScreenCraftInv.instance.listCats.items[i].label.text == "Boots") {
					step = 4;
					GUIManager.instance.HighlightObject (ScreenCraftInv.instance.listCats.items[i]);
					CutSceneScreen.instance.PlayTalking ("CraftingTutorial_1",  delegate {
						step = 5;
					});

					break;
				}
			}
		} else if (step == 5)
		{
			// Step 5 checks the screen's item type string "boots", which is separate from the
			// label matched in step 3.
			if (ScreenCraftInv.instance.currentItemType == "boots")
			{
				step = 6;
				GUIManager.instance.HighlightObject (ScreenCraftInv.instance.listInv, 250, 350, 0, 40);
				for (int i = 0; i < ScreenCraftInv.instance.listInv.data.Count; i++) {
					if(ScreenCraftInv.instance.listInv.data[i]["itemId"].ToString() == "WoodenGreaves")
					{
						// The selection is applied two frames later. The lambda captures `i`, and
						// `break` leaves it at the matching index, so the callback selects the
						// WoodenGreaves row.
						ScreenCraftInv.instance.AddCallbackDelayFrame(2, delegate {
							ScreenCraftInv.instance.listInv.selectedIndex = i;
						});
						break;
					}
				}

			}


		} else if (step == 6)
		{
			// Advances only when the blueprint screen is open and targeting WoodenGreaves
			// specifically.
			if (GUIManager.instance.currentScreenName == SCREEN.CraftingBlueprint && ScreenCraftingBlueprint.instance.targetItemId =="WoodenGreaves")
			{
				step = 7;
				CutSceneScreen.instance.PlayTalking ("CraftingTutorial_2", delegate {
					step = 8;
				});
				GUIManager.instance.HighlightObject (ScreenCraftingBlueprint.instance,900, 500, 0, 250);
		
			}

		}else if (step == 8)
		{step = 9; GUIManager.instance.HighlightObject (ScreenCraftingBlueprint.instance.btnCraft); }
		else if (step == 9)
		{
			// Step 8 moves straight to 9 and highlights the craft button. Step 9 then waits here
			// until the blueprint reports a finished craft.
			if(ScreenCraftingBlueprint.instance.isCrafted)
			{
				step = 10;
				CutSceneScreen.instance.PlayTalking ("CraftingTutorial_3", delegate {
					step = 11;
				});
				GUIManager.instance.HighlightObject (null);
			}
		}
		else if (step == 11)
		{
			// Setting step to 12 first makes this block run once. No branch handles 12, so later
			// frames only run the base Update.
			step = 12;
			GUIManager.instance.isEscCloseScreenBlocked =false; 
			QuestManager.instance.SetActiveNextMainQuest();
			ConfigManager.savePlayerInventory ();
			ConfigManager.SaveQuestData ();
		}







	}
}
