/*
 * A locked container whose completed hold plays an opening sound and drops coins, with the count
 * scaled by the room's level.
 */
using UnityEngine;

public class LockedContainer : InteractObject
{
    public override void Start()
    {
        transform.parent = Room.instance.activitiesGroup;
        base.Start();
        // Name and hold time are read from config after base.Start, which does not use them.
        displayName = ConfigManager.GetGUIString("LockedContainer");
        interactTime = ConfigManager.activitiesConfig["LockedContainer"]["interactTime"].ToFloat();
    }

    public override void Update()
    {
        base.Update();
    }

    public override void OnInteractedObjerct(bool interact)
    {
        base.OnInteractedObjerct(interact);

        SoundManager.Play3dSound(gameObject, "Sounds/SFX/open_chest");
        
        Debug.Log("Interacted " + this.name);
        // Unity's int Random.Range excludes its upper bound; with level 2 and a cointCount of [3,
        // 6] the count is 3 × (3 to 5), so 9 to 15.
        int rand = (GameManager.instance.room.GetComponent<Room>().roomData.level + 1) * Random.Range(ConfigManager.activitiesConfig["LockedContainer"]["cointCount"][0].ToInt(), ConfigManager.activitiesConfig["LockedContainer"]["cointCount"][1].ToInt());
        GameManager.instance.DropMaterials(openLabelPos.position, rand, ConfigManager.MaterialDropRateConfig["closet"]);
    }
}
