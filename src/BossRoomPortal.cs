/*
 * Builds the entry to a boss room. Start attaches the boss's door model from Resources. A portal
 * flagged destroyed only plays out and removes itself. Any other portal builds a static RoomData
 * sized from the boss config and sets it as nextRoom. The current room and this portal's local
 * position are its way back.
 */
using UnityEngine;
using DG.Tweening;
using LitJson;

public class BossRoomPortal : RoomPortal {
	public  string bossName;
	public int bossLevel = 1;
	public bool destroyed ;
	void Start () {
		GameObject gate = Resources.Load("Rooms/BossDoors/" + bossName) as GameObject;
		if(gate!=null){
			GameObject go = Object.Instantiate(gate) as GameObject;
			go.transform.parent = transform;
			go.transform.localPosition = Vector3.up * 1.68f;
		}
		// No boss room is built here. Collisions stop, the explosion renderer runs, and the object
		// goes after three seconds.
		if(destroyed){
			GetComponent<Collider2D>().enabled = !destroyed;
			GetComponent<PlayExplosionRenderer>().enabled = destroyed;
			Destroy(gameObject, 3);
			return;
		}
		JsonData data = ConfigManager.GetBossRoomConfig(bossName);
		RoomData bossRoom = new RoomData(bossName+"Room");
		bossRoom.isStatic = true;
		if(Room.instance!=null){
			bossRoom.posX = Room.instance.roomData.posX;
			bossRoom.posY	= Room.instance.roomData.posY;
		}
		// The config's size array holds width, then height. For example, [20, 12] gives a 20 by 12
		// room.
		bossRoom.width = ExtensionMethods.ToInt(data["size"][0]);
		bossRoom.height = ExtensionMethods.ToInt(data["size"][1]);

		nextRoom = bossRoom;
		bossRoom.escapeRoom = Room.instance.roomData;
		bossRoom.escapePos = transform.localPosition;
	}

	public override void OnEnterInteractObjerct (bool active)
	{
		openLabel.GetComponent<InputGUI>().targetLabel.text = ConfigManager.GetGUIString(bossName);
	}
    protected override void SetOpenNextRoom()
    {
        base.SetOpenNextRoom();

    }

    protected override void Update()
    {
        UpdateGuide();
        base.Update();
    }

    void UpdateGuide()
    {
        if(Vector3.Distance(transform.position, Character.instance.transform.position) < 5.0f && Buck.instance != null)
        {
            Buck.instance.ObjectGuide("BossRoomPortal", gameObject);
        }
    }
}
