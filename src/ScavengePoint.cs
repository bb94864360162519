/*
 * Scavenge spot: finishing the interaction drops level-scaled materials, counts toward the
 * "ScarvagePoint" activity side quest and updates the first-scavenge achievement if it is
 * currently tracked.
 */
using UnityEngine;

public class ScavengePoint : InteractObject
{
	public override void Start()
	{
		transform.parent = Room.instance.activitiesGroup;
		base.Start();
		displayName = ConfigManager.GetGUIString("ScarvagePoint");
		interactTime = ConfigManager.activitiesConfig["ScarvagePoint"]["interactTime"].ToFloat();
	}

	public override void Update()
	{
		base.Update();
	}

	public override void OnInteractedObjerct(bool interact)
	{
		base.OnInteractedObjerct(interact);
		SoundManager.Play3dSound(gameObject, "Sounds/SFX/scavenge_open", false, true);
		Debug.Log("Interacted " + name);

		// (level + 1) × an int from the configured range with its upper bound excluded; level 0
		// with range [2,4] gives 2 or 3.
		int coinCount = (GameManager.instance.room.GetComponent<Room>().roomData.level + 1) * Random.Range(ConfigManager.activitiesConfig["ScarvagePoint"]["cointCount"][0].ToInt(), ConfigManager.activitiesConfig["ScarvagePoint"]["cointCount"][1].ToInt());
		// Materials drop 2 units below the open label.
		GameManager.instance.DropMaterials(openLabelPos.position + Vector3.down * 2f, coinCount, ConfigManager.MaterialDropRateConfig["closet"]);
		QuestManager.instance.UpdateSideQuests("ScarvagePoint", "activity", 1f, string.Empty);
		if (ConfigManager.achievementsData["currentAchievements"].ContainsKey("OpenScavengePointForThe1stTime"))
		{
			AchievementManager.instance.UpdateAchievement("OpenScavengePointForThe1stTime", 1, 0);
		}
	}
}
