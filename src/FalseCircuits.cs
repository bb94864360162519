/*
 * An interactive room activity whose display name and interaction time come from the activities
 * config. Interacting reports one FalseCircuits side-quest step and plays a sound at its position.
 * Each frame it first asks Buck to guide the player to it when the Character is within 5 units.
 */
using UnityEngine;

public class FalseCircuits : InteractObject
{
	public override void Start ()
	{
		transform.parent = Room.instance.activitiesGroup;

		base.Start ();

		displayName = ConfigManager.GetGUIString ("FalseCircuits");
		interactTime = ConfigManager.activitiesConfig ["FalseCircuits"] ["interactTime"].ToFloat ();
	}

	public override void Update ()
	{
		UpdateGuide ();
		base.Update ();
	}

	public override void OnInteractedObjerct (bool interact)
	{
		base.OnInteractedObjerct (interact);

		Debug.Log ("Interacted " + name);

		QuestManager.instance.UpdateSideQuests ("FalseCircuits", "activities", 1);

		SoundManager.Play3dSound (gameObject, "Sounds/SFX/false_circuits", false, true, 1, false, true, 50);
	}

	void UpdateGuide()
	{
		if (Vector3.Distance (transform.position, Character.instance.transform.position) < 5f
		    && Buck.instance != null)
		{
			Buck.instance.ObjectGuide ("FalseCircuits", gameObject);
		}
	}
}
