/*
 * An activity whose collider is enabled only if the quests contain a HeatingSystem goal when Start
 * runs. Interacting reports one side-quest step under its own name and plays a heating sound. Each
 * frame it first asks Buck to guide the player to it when the Character is within 5 units.
 */
using UnityEngine;

public class HeatingSystem : InteractObject
{
	public override void Start ()
	{
		base.Start ();

		// Lookups use the GameObject's name, so the name must match its activities config key and
		// GUI string key.
		displayName = ConfigManager.GetGUIString (name);
		interactTime = ConfigManager.activitiesConfig [name] ["interactTime"].ToFloat();

		Debug.Log (QuestManager.instance.CheckContainGoal ("HeatingSystem"));
		GetComponent<Collider2D> ().enabled = QuestManager.instance.CheckContainGoal ("HeatingSystem");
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

		QuestManager.instance.UpdateSideQuests (name, "activity", 1);

		SoundManager.Play3dSound (gameObject, "Sounds/SFX/heating", false, true, 1, false, true, 50);
	}

	void UpdateGuide()
	{
		if (Vector3.Distance (transform.position, Character.instance.transform.position) < 5f
		    && Buck.instance != null)
		{
			Buck.instance.ObjectGuide (name, gameObject);
		}
	}
}
