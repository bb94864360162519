/*
 * A haunted chest placed under the room's activities group and on the map, with health read from
 * config after base.Start; its death counts once toward "enemy" side quests.
 */
using UnityEngine;

public class PossessedChest : HauntedObject
{
    public override void Start()
    {
        transform.parent = Room.instance.activitiesGroup;
        GameManager.instance.CreateIconInMap(Room.instance.roomData, name, "Icon_HauntedObject", transform.position);
        base.Start();
        objectLifeUnit.SetHealthMax(ConfigManager.activitiesConfig["PossessedChest"]["health"].ToFloat());
    }
    // Update is called once per frame
    void Update()
    {
        base.Update();
    }

    public override void OnDie()
    {
        base.OnDie();
        QuestManager.instance.UpdateSideQuests(this.name, "enemy", 1);
    }
}
