/*
 * A haunted drawer that puts itself under the room's activities group, marks itself on the map,
 * takes its health from config and counts once toward "enemy" side quests when it dies.
 */
using UnityEngine;

public class MonstrousDrawer : HauntedObject
{

    // Use this for initialization
    public override void Start()
    {
        transform.parent = Room.instance.activitiesGroup;
        GameManager.instance.CreateIconInMap(Room.instance.roomData, name, "Icon_HauntedObject", transform.position);
        base.Start();
        objectLifeUnit.SetHealthMax(ConfigManager.activitiesConfig["MonstrousDrawer"]["health"].ToFloat());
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
