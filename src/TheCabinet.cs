/*
 * Haunted object that, on start, files itself under the room's activities group, adds a map icon
 * and sets its maximum health from the config. On death it reports progress to side quests and the
 * action collection and, if that achievement is current, to the cabinet achievement.
 */
using UnityEngine;

public class TheCabinet : HauntedObject
{
	AudioSource encounterSound;

	// Use this for initialization
	public override void Start () 
	{
		transform.parent = Room.instance.activitiesGroup;

		GameManager.instance.CreateIconInMap(Room.instance.roomData, name, "Icon_HauntedObject", transform.position);

		// The base start runs before the health line, so the config maximum is applied after the
		// base setup.
		base.Start();

		objectLifeUnit.SetHealthMax(ConfigManager.activitiesConfig["TheCabinet"]["health"].ToFloat());
	}
	
	// Update is called once per frame
	void Update () 
	{
		base.Update();
	}

	public override void OnDie()
	{
		base.OnDie();

		QuestManager.instance.UpdateSideQuests(name, "activity", 1);
		QuestManager.instance.UpdateActionCollection(name, 1);

		if(ConfigManager.achievementsData["currentAchievements"].ContainsKey("ShutDownThe1stDarkCabinet"))
		{
			AchievementManager.instance.UpdateAchievement("ShutDownThe1stDarkCabinet", 1);
		}
	}
}
