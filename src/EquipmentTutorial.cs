/*
 * Runs a one-step tutorial: after StartTutorial, Update waits for Buck.instance, asks it to guide
 * toward "Inventory", then moves to step 2 so this happens once.
 */
using UnityEngine;

public class EquipmentTutorial : TutorialBase {

	public override void StartTutorial() {
		base.StartTutorial();

		step = 1;

		Debug.Log("START TUTORIAL: EquipmentTutorial");
	}

	// Update is called once per frame
	protected override void Update () {
		base.Update();
		if(step == 1) {
			if(Buck.instance != null) {
				Buck.instance.ObjectGuide("Inventory", gameObject);
				step = 2;
			}
		}
	}


}
