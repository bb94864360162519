/*
 * Runs the build tutorial as a state machine on `step`. StartTutorial opens the build screen,
 * plays the first dialogue, highlights the fourth defensive item and waits for it to be toggled.
 * Update then checks game state every frame and advances `step`, highlighting widgets and playing
 * dialogues. Steps 3, 7 and 9 are waiting states that only a dialogue's completion callback
 * leaves. Once the Workshop level check passes after the screen closes, the component clears the
 * quest manager's tutorial reference and destroys itself.
 */
using UnityEngine;

public class BuildTutorial : TutorialBase
{
	public override void StartTutorial ()
	{
		base.StartTutorial ();
		step = 1;
		Debug.Log ("START TUTORIAL: BuildTutorial");

		// Esc cannot close the build screen until step 10 releases this block.
		GUIManager.instance.isEscCloseScreenBlocked = true; 
		GUIManager.instance.showScreen (SCREEN.Build);

		CutSceneScreen.instance.PlayTalking ("BuildTutorial_0");
		// The highlight is deferred one frame through the screen's callback. Index 3 is the same
		// item that onToggleItem_listDefensive waits for.
		ScreenBuild.instance.AddCallbackDelayFrame (1, delegate {
			GUIManager.instance.HighlightObject (ScreenBuild.instance.listDefensive.items[3]);
			
		});

		ScreenBuild.instance.listDefensive.onToggleItem += onToggleItem_listDefensive;
	}

	/// <summary>
	/// Moves from step 1 to step 2 only when item 3 is toggled. It then unsubscribes itself, so
	/// later toggles have no effect.
	/// </summary>
	void onToggleItem_listDefensive (int index, int oldIndex)
	{
		if (index == 3 && step == 1) {
			ScreenBuild.instance.listDefensive.onToggleItem -= onToggleItem_listDefensive;

			step = 2;

		}

	}
	static GUIObject.CallbackDelayFrame sc;

	/// <summary>
	/// A branch that starts a dialogue sets an intermediate step at once, so it does not fire again
	/// on the next frame. The dialogue's callback then jumps past that step.
	/// </summary>
	protected override void Update ()
	{
		base.Update ();
		if (step == 2) {
			// Step 2 waits until the build screen leaves its main view, then highlights the
			// materials list.
			if (!ScreenBuild.instance.isOnMain) {
				GUIManager.instance.HighlightObject (ScreenBuild.instance.listMats);
				CutSceneScreen.instance.PlayTalking ("BuildTutorial_1", delegate {
					step = 4;
				});

				step = 3;
			}
		} else if (step == 4) {
			GUIManager.instance.HighlightObject (ScreenBuild.instance.btnBuild2);
			step = 5;
		} else if (step == 5) {
			// Step 5 waits until FloorBarricade is the building currently chosen for placement.
			if (ConstructionManager.CurrentBuildingId == "FloorBarricade") {
				GUIManager.instance.HighlightObject (null);
				CutSceneScreen.instance.PlayTalking ("BuildTutorial_2");
				step = 6;
			}
		} else if (step == 6) {
			// Step 6 reads the placed count from the inventory config; for example, once one
			// barricade exists, Count is 1 and the next dialogue starts.
			if (ExtensionMethods.ToInt (ConfigManager.InventoryPlayerConfig ["construction"] ["Defensive"] ["FloorBarricade"] ["Count"]) > 0) {
				
				CutSceneScreen.instance.PlayTalking ("BuildTutorial_3", delegate {
					step = 8;
				});
				step = 7;
			}
		} else if (step == 8) {
			// Advances either when Workshop is the chosen building or when the inventory shows a
			// Workshop level of 0 or more.
			if (ConstructionManager.CurrentBuildingId == "Workshop" || ExtensionMethods.ToInt (ConfigManager.InventoryPlayerConfig ["construction"] ["Production"] ["Workshop"] ["Level"]) >= 0) {
				CutSceneScreen.instance.PlayTalking ("BuildTutorial_4", delegate {
				step = 10;});
				step = 9;
			}
		} else if (step == 10) {
			// Step 10 releases Esc, closes the screen and clears the selection. Step 11 then
			// repeats the Workshop level check before cleanup.
			GUIManager.instance.isEscCloseScreenBlocked =false; 
			GUIManager.instance.hideScreen ();
			GUIManager.instance.selectedGUIObject = null;
			step = 11;
		} else if (step == 11) {
			if (ExtensionMethods.ToInt (ConfigManager.InventoryPlayerConfig ["construction"] ["Production"] ["Workshop"] ["Level"]) >= 0) {
				step = 12;
			}
		} else if (step == 12) {
			// Clearing the quest manager's reference first means it does not keep a pointer to the
			// destroyed component.
			QuestManager.instance.tutorialComponent = null;
			Destroy (this);
		}
	}
}
