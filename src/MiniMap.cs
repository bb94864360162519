/*
 * Builds and drives a UI minimap from room, door and ventilation data. AddRoom, AddDoor and
 * AddVentilation create inactive sprite objects under roomsGroup and record them in two
 * dictionaries keyed by their data. The other methods then use those dictionaries to show,
 * recolour, count or destroy the objects. Each frame, Update moves the whole roomsGroup so the
 * character's position sits at the group's parent origin. Up to two instances register in a static
 * array, so a door's lock state can be pushed to every minimap at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class MiniMap : MonoBehaviour {
	public GameObject linePref;
	public GameObject[] miniRoomPref;
	public GameObject gatePref;
	public GameObject baseIconPref;
	public GameObject lockIconPref;
	public Transform roomsGroup;
	public Transform doorsGroup;
	public Transform currentRoomPoint;
	public Map map;
	public List<GameObject> questIcons = new List<GameObject>();
	private GameObject questIcon;
	public UISprite positionIcon;
	private UIPanel uiPanel;
	public Bounds boundingBox;
	private Dictionary<RoomData, GameObject> roomDic = new Dictionary<RoomData, GameObject>();
	private Dictionary<DoorData, GameObject> doorDic = new Dictionary<DoorData, GameObject>();

	/// <summary>
	/// Start fills the first empty slot, so a third instance is never registered and gets no
	/// ApplyLockDoorAllMinimap updates.
	/// </summary>
	public static MiniMap[] instances = new MiniMap[2];

	public static bool debugMap = false;

	// Use this for initialization
	void Start () {
		uiPanel = GetComponent<UIPanel>();
		for (int i=0; i<instances.Length; i++) {
			if (instances[i] == null) {
				instances[i] = this;
				break;
			}
		}
		// Fixed-size box centred on this object's world position.
		boundingBox = new Bounds(transform.TransformPoint(Vector3.zero), new Vector3(0.511856f, 0.368963f, 0));

	}
	
	// Clear all icon
	public void Reset() {
		foreach (var room in roomDic.Values) {
			Destroy(room);
		}
		foreach (var door in doorDic.Values) {
			Destroy(door);
		}
		// Destroy is deferred to the end of the frame, so the children stay in place and indexing
		// up to childCount visits each of them once.
		Transform iconGroup =	transform.FindChild("Draggable/RoomGroup/IconGroup");
		for (int i=0; i<iconGroup.childCount; i++) {
			Destroy(iconGroup.GetChild(i).gameObject);
		}
		roomDic.Clear();
		doorDic.Clear();
	}
	public GameObject GetRoomObjectByData (RoomData roomData) {
		if (roomDic.ContainsKey(roomData)) {
			return roomDic[roomData];
		}
		return null;
	}

	public GameObject GetDoorObjectFromData (DoorData doorData) {
		if (doorDic.ContainsKey(doorData)) {
			return doorDic[doorData];
		}
		return null;
	}

	/// <summary>
	/// The room sprite is sized to the room plus a 20 px margin. With a block size of 10, a 6x4
	/// room gets 80x60 px. It is centred at (x + width/2, y + height/2) blocks and starts inactive
	/// until something reveals it.
	/// </summary>
	public void AddRoom (RoomData roomData, int x, int y) {
		int blockCount = Mathf.FloorToInt(roomData.width/3 - 1);
		GameObject roomMap = (GameObject)Instantiate(miniRoomPref[0]);
		roomMap.transform.parent = roomsGroup.transform;
		UISprite sprite = roomMap.GetComponent<UISprite>();
		int height = roomData.height*(int)Map.blockSize + 20;
		int width = roomData.width*(int)Map.blockSize + 20;
		string color = "ffffff";
		if (map.roomColors.ContainsKey(roomData.name)) {
			color = map.roomColors[roomData.name];
		}
		// Reads the colour as three two-digit hex pairs, each scaled to 0..1. For example,
		// "ff8000" becomes (1, 0.502, 0).
		Color newCol = new Color(int.Parse(color.Substring(0,2), System.Globalization.NumberStyles.HexNumber)/255f, int.Parse(color.Substring(2,2), System.Globalization.NumberStyles.HexNumber)/255f, int.Parse(color.Substring(4,2), System.Globalization.NumberStyles.HexNumber)/255f);
		sprite.color = newCol;
		sprite.SetDimensions(width, height);
		roomMap.transform.localScale = Vector3.one;
		roomMap.transform.localPosition = new Vector3((x+roomData.width/2f)*Map.blockSize, (y + roomData.height/2f)*Map.blockSize, 0);
		roomMap.name = roomData.name;
		roomMap.SetActive(false);
		roomDic[roomData] = roomMap;
		RoomMiniMapIcon minimapIcon = roomMap.AddComponent<RoomMiniMapIcon>();
		// The four corners go to RoomMiniMapIcon as bound points.
		Vector3 bPoint1 = roomMap.transform.localPosition + new Vector3(-roomData.width/2*Map.blockSize, -roomData.height/2*Map.blockSize, 0);
		Vector3 bPoint2 = roomMap.transform.localPosition + new Vector3(-roomData.width/2*Map.blockSize, roomData.height/2*Map.blockSize, 0);
		Vector3 bPoint3 = roomMap.transform.localPosition + new Vector3(roomData.width/2*Map.blockSize, -roomData.height/2*Map.blockSize, 0);
		Vector3 bPoint4 = roomMap.transform.localPosition + new Vector3(roomData.width/2*Map.blockSize, roomData.height/2*Map.blockSize, 0);
		minimapIcon.boundPoints.Add(bPoint1);
		minimapIcon.boundPoints.Add(bPoint2);
		minimapIcon.boundPoints.Add(bPoint3);
		minimapIcon.boundPoints.Add(bPoint4);
		if (roomData.name == "Base") {
			GameManager.instance.CreateIconInMap(roomData, "Icon_Base");
		}
	}
	/// <summary>
	/// The boss icon is parented to the room object, so it is shown and hidden with it. The room
	/// must already be added, otherwise room is null and the parenting throws.
	/// </summary>
	public void UpdateBossRoomPosition (RoomData roomData) {  // Don't use Map.instance.
		if (roomData.bossRoom != null) {
			GameObject room = GetRoomObjectByData (roomData);
			GameObject bossIcon = (GameObject)Instantiate(baseIconPref);
			bossIcon.transform.parent = room.transform;
			bossIcon.transform.localScale = Vector3.one;
			bossIcon.transform.localPosition = Vector3.zero;
		}
	}


	//quest item
	public void AddQuestIcon(RoomData roomData){

		// A single flag icon is created on first use and then only moved. Later calls relocate it
		// to the given room's centre, which must already be in roomDic.
		if(questIcon == null)
		{
			questIcon =  (GameObject)Instantiate(baseIconPref);
			questIcon.transform.parent = roomsGroup.transform;
			questIcon.transform.localScale = Vector3.one;

			//change sprite 
			questIcon.GetComponent<UISprite>().spriteName = "flag";
		}

		GameObject room = GetRoomObjectByData (roomData);

		questIcon.transform.localPosition = room.transform.localPosition;
		questIcon.gameObject.SetActive(true);
	}

	public void HideAllQuestIcon(){
		  foreach(GameObject icon in questIcons){
		    Destroy(icon.gameObject);
		  }
		  questIcons.Clear();
	}


	/// <summary>
	/// The door sprite sits 0.6 block right and 0.5 block up from the cell origin.
	/// </summary>
	public void AddDoor (DoorData doorData, int x, int y) {
		GameObject gate = (GameObject)Instantiate(gatePref);
		gate.transform.parent = roomsGroup.transform;
		gate.transform.localScale = Vector3.one;
		gate.name = "Door";
		gate.transform.localPosition = new Vector3((x+0.6f)*Map.blockSize, (y+0.5f)*Map.blockSize, 0);
		doorDic[doorData] = gate;
		gate.SetActive(false);
		// Must run after the doorDic insert above, because ApplyLockDoor looks the door up in
		// doorDic.
		ApplyLockDoor(doorData);
		RoomMiniMapIcon minimapIcon = gate.AddComponent<RoomMiniMapIcon>();
		// A single bound point marks the door's position.
		minimapIcon.boundPoints.Add(minimapIcon.transform.localPosition);
	}
	private UISprite CreateGlowSprite (int width, int height, Transform parent) {
		return CreateGlowSprite(width, height, parent, new Color(0.0f, 0f, 0f, 0.3f));
	}
	/// <summary>
	/// Sizes a sliced white_cell sprite in blocks and centres it on parent. The short overload uses
	/// a translucent black with alpha 0.3.
	/// </summary>
	private UISprite CreateGlowSprite (int width, int height, Transform parent, Color color) {
		GameObject glowSprite = (GameObject)Instantiate(baseIconPref);
		glowSprite.transform.parent = parent;
		glowSprite.transform.localScale = new Vector3 (1,1,1);
		glowSprite.transform.localPosition = Vector3.zero;
		UISprite sprite = glowSprite.GetComponent<UISprite>();
		sprite.spriteName = "white_cell";
		sprite.type = UISprite.Type.Sliced;
		sprite.color = color;
		sprite.SetDimensions((int)(width*Map.blockSize), (int)(height*Map.blockSize));
		return sprite;
	}

	/// <summary>
	/// The ventilation object is stored in roomDic like a room, so the reveal, debug and count
	/// methods treat it as one. For each consecutive pair of path cells, a bordered box is drawn
	/// covering both cells. Its side is 1 plus the coordinate difference, so prev (2,3) and cur
	/// (2,6) give a 1x4 box. Left and right edges sit at x=2 and x=3 blocks, top and bottom at y=7
	/// and y=3, with a vertical centre of (3+6+1)/2 = 5.
	/// </summary>
	public void AddVentilation (VentilationData ventilationData) {
		Position previousPosition = new Position(ventilationData.posX, ventilationData.posY);
		GameObject vent = new GameObject ("Ventilation");
		vent.gameObject.layer = LayerMask.NameToLayer ("UI");
		vent.transform.parent = roomsGroup;
		vent.transform.localScale = Vector3.one;
		vent.transform.localPosition = Vector3.zero;

		RoomMiniMapIcon minimapIcon = vent.AddComponent<RoomMiniMapIcon>();
		vent.SetActive(false);
		roomDic[ventilationData] = vent;
		int count = 0;
		foreach (Position cur in ventilationData.paths) {
			minimapIcon.boundPoints.Add(new Vector3((cur.posX+0.6f)*Map.blockSize, (cur.posY+0.5f)*Map.blockSize, 0));

			// count always equals the index of cur in paths, which the neighbour lookups below
			// rely on.
			if (count == 0) {
				previousPosition = cur;
				count ++;
			} else {
				int width = 1;
				int height = 1;
				if (cur.posX != previousPosition.posX) {
					width += Mathf.Abs (previousPosition.posX - cur.posX);
				}
				if (cur.posY != previousPosition.posY) {
					height += Mathf.Abs (previousPosition.posY - cur.posY);
				}
				int widthPx = width * (int)Map.blockSize + 20;
				int heightPx = height * (int)Map.blockSize + 20;
				GameObject leftLine = CreateLine(heightPx, 90, vent.transform);
				leftLine.transform.localPosition = new Vector3 (previousPosition.posX * Map.blockSize , (cur.posY + previousPosition.posY + 1)/2f * Map.blockSize, 0);
				leftLine.transform.localPosition = new Vector3 ((previousPosition.posX + width) * Map.blockSize , (cur.posY + previousPosition.posY + 1)/2f * Map.blockSize, 0);
				Vector3 newPosLL = Vector3.zero;
				// Only this final position for the left line takes effect; the two assignments
				// before it are overwritten.
				newPosLL.x = Mathf.Min(previousPosition.posX, cur.posX) * Map.blockSize;
				newPosLL.y = (cur.posY + previousPosition.posY + 1)/2f * Map.blockSize;
				leftLine.transform.localPosition = newPosLL;
				leftLine.name = "Left";

				GameObject rightLine = CreateLine(heightPx, 90, vent.transform);
				Vector3 newPosRL = Vector3.zero;
				newPosRL.x = (Mathf.Max(previousPosition.posX, cur.posX) + 1) * Map.blockSize;
				newPosRL.y = (cur.posY + previousPosition.posY + 1)/2f * Map.blockSize ;
				rightLine.transform.localPosition = newPosRL;
				rightLine.name = "Right";
				GameObject topLine = CreateLine(widthPx, 0, vent.transform);
				Vector3 newPosTL = Vector3.zero;
				newPosTL.x = (cur.posX + previousPosition.posX + 1)/2f * Map.blockSize;
				newPosTL.y = (Mathf.Max(cur.posY, previousPosition.posY) + 1) * Map.blockSize;
				topLine.transform.localPosition = newPosTL;
				topLine.name = "Top";

				GameObject buttomLine = CreateLine(widthPx, 0, vent.transform);
				Vector3 newPosBL = Vector3.zero;
				newPosBL.x = (cur.posX  + previousPosition.posX + 1)/2f * Map.blockSize;
				newPosBL.y = (Mathf.Min(cur.posY, previousPosition.posY)) * Map.blockSize ;
				buttomLine.transform.localPosition = newPosBL;
				buttomLine.name = "Bottom";

				UISprite boxSprite = CreateGlowSprite(width, height, vent.transform);
				boxSprite.transform.localPosition = new Vector3(topLine.transform.localPosition.x, leftLine.transform.localPosition.y, 0);

				//if out come and next is not last
				if (count < ventilationData.paths.Count - 1) {
					Position nextPosition = ventilationData.paths[count+1];
					if (height >1) {
						GameObject widerSide = null;
						if (nextPosition.posX > cur.posX) {
							widerSide = rightLine;
						} else {
							widerSide = leftLine;
						}
						UISprite line = widerSide.GetComponent<UISprite>();
						line.SetDimensions(line.width - (int)Map.blockSize, line.height);
						widerSide.transform.localPosition += Vector3.down * ((cur.posY > previousPosition.posY) ? 1 : -1) * Map.blockSize/2f;
					}
					if (width > 1) {
						GameObject higherSide = null;
						if (nextPosition.posY > cur.posY) {
							higherSide = topLine;
						} else {
							higherSide = buttomLine;
						}
						UISprite line = higherSide.GetComponent<UISprite>();
						line.SetDimensions(line.width - (int)Map.blockSize, line.height);
						higherSide.transform.localPosition += Vector3.left * ((cur.posX > previousPosition.posX) ? 1 : -1) * Map.blockSize/2f;
					}
				}

				// From the third cell on, the side facing the previous segment is shortened at the
				// start the same way. The glow box also loses one block and is realigned, so it
				// doesn't overlap the previous box at the shared corner cell.
				if (count > 1) {
					Position prevPosition = ventilationData.paths[count-2];
					if (height >1) {
						GameObject widerSide = null;
						if (prevPosition.posX > previousPosition.posX) {
							widerSide = rightLine;
						} else {
							widerSide = leftLine;
						}
						UISprite line = widerSide.GetComponent<UISprite>();
						line.SetDimensions(line.width - (int)Map.blockSize, line.height);
						widerSide.transform.localPosition += Vector3.up * ((cur.posY > previousPosition.posY) ? 1 : -1) * Map.blockSize/2f;
						boxSprite.SetDimensions(boxSprite.width, boxSprite.height - (int)Map.blockSize);
						boxSprite.transform.localPosition = new Vector3(boxSprite.transform.localPosition.x, widerSide.transform.localPosition.y, 0);
						if (count < ventilationData.paths.Count - 1) {
							boxSprite.transform.localPosition += Vector3.up * ((cur.posY > previousPosition.posY) ? 1 : -1) * Map.blockSize/2f;
						}
					}
					if (width > 1) {
						GameObject higherSide = null;
						if (prevPosition.posY > previousPosition.posY) {
							higherSide = topLine;
						} else {
							higherSide = buttomLine;
						}
						UISprite line = higherSide.GetComponent<UISprite>();
						line.SetDimensions(line.width - (int)Map.blockSize, line.height);
						higherSide.transform.localPosition += Vector3.right * ((cur.posX > previousPosition.posX) ? 1 : -1) * Map.blockSize/2f;
						boxSprite.SetDimensions(boxSprite.width - (int)Map.blockSize, boxSprite.height);
						boxSprite.transform.localPosition = new Vector3(higherSide.transform.localPosition.x, boxSprite.transform.localPosition.y, 0);
					}
				}

				count++;
				previousPosition = cur;
			}
		}
	}
	/// <summary>
	/// Draws a 2 px thick line whose length is width. A rotation of 90 makes it vertical.
	/// </summary>
	private GameObject CreateLine (int width, float rotate, Transform parent) {
		GameObject line = (GameObject)Instantiate(linePref);
		line.transform.parent = parent;
		line.transform.localScale = Vector3.one;
		line.transform.Rotate(new Vector3(0, 0, rotate));
		line.GetComponent<UISprite>().SetDimensions(width, 2);
		line.transform.localPosition = new Vector3(0, 0, 0);
		return line;
	}
	/// <summary>
	/// Parented to the minimap root rather than roomsGroup, so unlike AddDoor's gates it does not
	/// scroll with the rooms.
	/// </summary>
	private GameObject CreateGate (float x, float y) {
			GameObject gate = (GameObject)Instantiate(gatePref);
			gate.transform.parent = transform;
			gate.transform.localScale = Vector3.one;
			gate.name = "Door";
			gate.transform.localPosition = new Vector3(x, y, 0);
			return gate;
	}
	/// <summary>
	/// Every registered minimap must contain doorData, or ApplyLockDoor throws on the dictionary
	/// lookup.
	/// </summary>
	public static void ApplyLockDoorAllMinimap (DoorData doorData){
		foreach (var mMap in instances) {
			if (mMap != null) {	
				mMap.ApplyLockDoor (doorData);
			}
		}
	}
	/// <summary>
	/// Throws KeyNotFoundException for a door that was never added to this minimap.
	/// </summary>
	public void ApplyLockDoor(DoorData doorData) {
		UISprite sprite = doorDic[doorData].transform.GetComponent<UISprite>();
		sprite.spriteName = doorData.isOpen ? "door" : "door_lock";
	}

	/// <summary>
	/// Static rooms other than Base leave the map where it was. The character point is raised by
	/// one unit first. roomsGroup is then offset by the negated start-room origin plus that point,
	/// so the character ends up at the parent's origin.
	/// </summary>
	public void UpdateCharacterPosition(Vector3 charPos) {
		if (Map.instance == null || Map.instance.startRoom == null || Room.instance == null || Room.instance.roomData == null) {
			return;
		}
		if (Room.instance.roomData.isStatic && Room.instance.roomData.name != "Base") {
			return;
		}
		charPos = charPos + Vector3.up*1;
		float startRoomX = Map.instance.startRoom.posX * Map.blockSize;
		float startRoomY = Map.instance.startRoom.posY * Map.blockSize;
		float offsetUi = 0;
		float offsetUiX = Map.instance.startRoom.width /2 * Map.blockSize - charPos.x;
		float offsetUiY = Map.instance.startRoom.height /2 * Map.blockSize - offsetUi - charPos.y;
		roomsGroup.transform.localPosition = new Vector3(-startRoomX - charPos.x, -startRoomY - charPos.y, 0);
	}

	/// <summary>
	/// The key group is visible only while this minimap is enabled.
	/// </summary>
	void OnEnable (){
		if (GameManager.instance != null) {
			GameManager.instance.keyGroup.gameObject.SetActive(true);
		}
	}

	void OnDisable (){
		if (GameManager.instance != null) {
			GameManager.instance.keyGroup.gameObject.SetActive(false);
		}
	}

	// Update is called once per frame
	void Update () {
		if (Character.instance != null) {
			UpdateCharacterPosition (Character.instance.gameObject.transform.position);
		}

	}

	/// <summary>
	/// Only rooms with a boss are considered, and the boss name is the room name without "Room".
	/// TheMother appears only while the last boss is being hunted, and any other boss only until it
	/// is hunted. Either case also requires QuestManager's enableBoss. Showing a boss also reveals
	/// its room. Hiding removes only the icon and leaves the room active.
	/// </summary>
	public void ShowBossRoomIcon () {
		foreach (var roomData in roomDic.Keys) {
			if (roomData.bossRoom != null) {
				string name = roomData.bossRoom.Replace("Room", string.Empty);
				Vector3 pos = Vector3.zero;
				bool showBoss = false;
				if (QuestManager.instance != null && QuestManager.instance.enableBoss) {
					if (name != "TheMother" && !QuestManager.instance.IsHuntedBoss(name)) {
						showBoss = true;
					}
					if (name == "TheMother" && QuestManager.instance.IsHuntingLastBoss()) {
						showBoss = true;
					}
				}
				if (showBoss) {
					GetRoomObjectByData(roomData).SetActive(true);
					GameManager.instance.CreateIconInMap(roomData, "Icon_Boss");
				} else {
					GameManager.instance.DeleteIconInMap(roomData, "Icon_Boss");
				}
			}
		}
	}

	/// <summary>
	/// Debug shows every room and door. Otherwise rooms show only if openned, and doors only if
	/// either side is openned. Level labels are added or removed with the flag. Boss icons are only
	/// ever added here, never removed.
	/// </summary>
	public void UpdateDebug (bool debug) {
		foreach (var roomData in roomDic.Keys) {
			roomDic[roomData].gameObject.SetActive(debug || roomData.openned);
			if (debug) {
				GameManager.instance.CreateLabelInMap(roomData, "" + roomData.level);
			}  else {
				GameManager.instance.DeleteIconInMap(roomData, "" + roomData.level);
			}
			if (debug && roomData.bossRoom != null) {
				string name = roomData.bossRoom.Replace("Room", string.Empty);
				Vector3 pos = Vector3.zero;
				bool showBoss = false;
				if (QuestManager.instance != null && QuestManager.instance.enableBoss) {
					if (name != "TheMother" && !QuestManager.instance.IsHuntedBoss(name)) {
						showBoss = true;
					}
					if (name == "TheMother" && QuestManager.instance.IsHuntingLastBoss()) {
						showBoss = true;
					}
				}
				
				if (showBoss) {
					GameManager.instance.CreateIconInMap(roomData, "Icon_Boss");
				}
			}
		}
		foreach (var doorData in doorDic.Keys) {
			doorDic[doorData].gameObject.SetActive(debug || (doorData.from.openned || doorData.to.openned));
		}
	}
	/// <summary>
	/// Counts rooms whose objects are inactive, whereas GetNumberOfVisitedRoom counts openned data.
	/// A boss room activated by ShowBossRoomIcon is therefore neither unvisited here nor visited
	/// there.
	/// </summary>
	public int GetNumberOfUnvisitRoom () {
		int res = 0;
		foreach (var roomData in roomDic.Keys) {
			if (!roomData.name.In ("Base", "Ventilation") && !roomDic[roomData].gameObject.activeSelf) {
				res = res + 1;
			}
		}
		return res;
	}

	public int GetNumberOfVisitedRoom () {
		int res = 0;
		foreach (var roomData in roomDic.Keys) {
			if (!roomData.name.In ("Base", "Ventilation") && roomData.openned) {
				res = res + 1;
			}
		}
		Logger.Log("Count" + res);
		return res;
	}
}
