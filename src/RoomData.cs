/*
 * Describes one room of the generated map: its grid size and position, neighbours, doors and the
 * rows where horizontal layers sit, plus a JSON snapshot of the live room's contents. Door locks
 * are decided partly at random as doors are added, and InitHorizontalLayerY fills mainLayerYList,
 * which CanAddDoor then checks. The Save methods read scene objects under Room.instance into the
 * JsonData fields, so they only make sense while this room is the one loaded there. The Reset
 * methods edit those snapshots in place so broken, opened or used objects come back, some only
 * once the night reaches a stored nightOpen.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using LitJson;

public class RoomData
{
	/// <summary>
	/// Bounds on the empty rows between two adjacent layers that InitHorizontalLayerY accepts; with
	/// n layers, the rows left over after the layers themselves must fit between
	/// (n-1)*ladderHighMin and (n-1)*ladderHighMax.
	/// </summary>
	public const int ladderHighMin = 1;
	public const int ladderHighMax = 4;
	
	public bool isStatic;
	public string	name;
	public string bossRoom = null;
	public RoomData escapeRoom;
	public Vector3 escapePos;
	public bool isFullChessPos;

	public int width, height;
	public int posX, posY;
	public bool	hasEvent;
	public int backgroundVar;
	public int floorVar = 1;
	
	public RoomData leftRoom, rightRoom, topRoom, bottomRoom;
	public List<DoorData> doors = new List<DoorData>();
	public bool openned = false;
	public int xLevel;
	public int yLevel;
	
	public float maxDifficulty
	{
		get{
			// Grows linearly with level, so rooms in higher row bands allow more difficulty; level
			// 3 gives three times ConfigManager.difficultyIncrementPerRoom.
			return level * ConfigManager.difficultyIncrementPerRoom;
		}
	}
	public List<CellData> cells = new List<CellData>();
	public List<string> questItems = new List<string>();
	public GameObject model = null;
	
	public RoomData()
	{
	}

	public RoomData(string name)
	{
		this.name = name;
	}
	
	/// <summary>
	/// Records the door and decides whether it starts locked: ventilation rooms always lock, a room
	/// named Base always locks, and any other door locks with a 12 percent chance. A locked door
	/// gets isOpen set to true and is passed to the first MiniMap instance, so MiniMap.instances
	/// must already hold an entry. Random.value is drawn for Base rooms too, so the random sequence
	/// advances the same way.
	/// </summary>
	public void AddDoor(DoorData door)
	{
		doors.Add(door);
		bool isLock = false;
		
		if(this is VentilationData)
			isLock = true;
		else
		{
			if(name == "Base")
				isLock = true;
			
			if(Random.value < 0.12f){
				isLock = true;
			}
		}
		if(isLock)
		{
			door.isOpen = true;
			MiniMap.instances[0].ApplyLockDoor(door);
		}

	}
	public int level {
		get {
			// posY/5 is integer division, so the value is already whole and CeilToInt never rounds
			// up: posY 7 gives 1, posY 10 gives 2, and negative values truncate toward zero.
			return Mathf.CeilToInt(posY/5);
		}
	}
	/// <summary>
	/// Applies the AddDoor rule to both ends of the given door without touching the door or the
	/// minimap: a ventilation or Base room on either side forces a lock, otherwise 12 percent. Each
	/// call draws a new random value, so two calls for the same door can disagree.
	/// </summary>
	public bool GetRandomLockDoor(DoorData door)
	{
		bool isLock = false;
		if(door.from is VentilationData || door.to is VentilationData)
			isLock = true;
		else
		{
			if(door.from.name == "Base" || door.to.name == "Base")
				isLock = true;
			
			if(Random.value < 0.12f){
				isLock = true;
			}
		}
		return isLock;
	}

	public int distanceFromBase = 0;
	public int totalKey;
	public int spawnByEnemyCount;
	public int spawnByItemCount;
	public int spawnByHangerCount;
	public int spawnByChessCount;

	/// <summary>
	/// Row offsets, relative to posY, of the horizontal layers, filled by InitHorizontalLayerY; it
	/// starts empty, so CanAddDoor returns false for every door until that method runs.
	/// </summary>
	public List<int> mainLayerYList = new List<int>();

	/// <summary>
	/// A door is allowed only on a layer row: its Y is made room-relative by subtracting posY and
	/// looked up in mainLayerYList, and the X position plays no part. With posY 20 and layers
	/// [0,4,9], doorPosY 24 passes and 25 does not.
	/// </summary>
	public bool CanAddDoor(int doorPosX, int doorPosY)
	{
		return mainLayerYList.Contains(doorPosY - posY);
	}

	/// <summary>
	/// Picks the smallest layer count from 2 to 9 whose leftover rows fit the ladder bounds, then
	/// spaces layers from row 0 up to the top row height-1. Trace for height 10: count 2 leaves 8
	/// rows, above 1*4; count 3 leaves 7, inside 2..8, so it stops. Row 0 is added, then 7/2=3
	/// places row 4 and leaves 4, and the last layer goes to row 9, giving [0,4,9]. Entries are
	/// appended without clearing, so a second call adds a second set.
	/// </summary>
	public void InitHorizontalLayerY()
	{
		int h = height;
		
		int ladderYCount = 2;
		int ladderDifference = 0;
		
		for(; ladderYCount < 10; ++ladderYCount)
		{
			ladderDifference = h - ladderYCount;
			if(ladderDifference >= (ladderYCount-1) * ladderHighMin && ladderDifference <= (ladderYCount-1) * ladderHighMax)
				break;
		}

		int tempYPos = 0;
		mainLayerYList.Add(tempYPos);
		// The bottom layer is already in the list, so one fewer layer remains to place.
		--ladderYCount;
		
		for(; ladderYCount > 0; --ladderYCount)
		{
			// The last layer is pinned to the top row, so whatever the rounded-down divisions left
			// over ends up in the top gap.
			if(ladderYCount == 1)
				tempYPos = h - 1;
			else
			{
				// Splits the remaining empty rows evenly over the gaps still to place, rounding
				// down; the +1 steps over the layer row itself.
				int ladderHigh = ladderDifference/ladderYCount;
				tempYPos += ladderHigh + 1;
				ladderDifference -= ladderHigh;
			}
			mainLayerYList.Add(tempYPos);
		}
	}

	//////////////// Save /////////////////////
	public JsonData foregrounds;
	/// <summary>
	/// Snapshots of the room's contents in LitJson form, rebuilt by the Save methods and edited in
	/// place by the Reset methods. Positions are stored as "x,y" strings; most are written with
	/// InvariantCulture so the decimal separator is never a comma that would collide with the one
	/// between the coordinates.
	/// </summary>
	public JsonData blocks;
	public JsonData enemies;
	public JsonData items;
	public JsonData coffer;
	public JsonData coins;
	public JsonData npcs;
	public JsonData bgs;
	public JsonData lights;
	public JsonData switchs;
	public JsonData boss;
	public JsonData activities;
	public JsonData startItems;
	public JsonData startEnemies;

	/// <summary>
	/// Rebuilds every snapshot except startItems and startEnemies from the live scene. The first
	/// call marks the room inited, clears reseted and adds it to Map.instance.initedRooms; later
	/// calls only refresh the data, so the room is registered once.
	/// </summary>
	public void Save()
	{
        SaveForegrounds();
		SaveFlatforms();
		SaveEnemies();
		SaveItems();
		SaveCoffer();
		SaveCoins();
		SaveNPCs();
		SaveBgs();
		SaveLights();
		SaveBoss();
		SaveActivities();
		if(!inited)
		{
			inited = true;
			reseted = false;
			Map.instance.initedRooms.Add(this);
		}
	}

	/// <summary>
	/// Looks for a child named BossRoomPortal; boss is null when there is none or its portal is
	/// destroyed, otherwise it holds only the portal's local position.
	/// </summary>
	void SaveBoss()
	{
		Room room = Room.instance;
		Transform portalObj = room.transform.FindChild("BossRoomPortal");
		if(portalObj != null)
		{
			BossRoomPortal portal = portalObj.GetComponent<BossRoomPortal>();
			if(!portal.destroyed)
			{
				boss = new JsonData();
				boss["position"] = portalObj.localPosition.x.ToString(CultureInfo.InvariantCulture) + "," + portalObj.localPosition.y.ToString(CultureInfo.InvariantCulture);
			}
			else
				boss = null;
		}
		else
			boss = null;
	}

	/// <summary>
	/// Writes two arrays: lights from lightsGroup, each with status and startStatus read from a
	/// LightObject on the child or below it, and switchs from switchsGroup with each
	/// SwitchController's status. Both are recreated on each call, so an empty group leaves a
	/// JsonData with nothing added rather than the old list.
	/// </summary>
	void SaveLights()
	{
		Room room = Room.instance;
		lights = new JsonData();
		if(room.lightsGroup.childCount > 0)
		{
			for (int i = 0; i < room.lightsGroup.childCount; i++) 
			{
				Transform child = room.lightsGroup.GetChild(i);
				JsonData lightData = new JsonData();
				lightData["name"] = child.name;
				lightData["position"] = child.localPosition.x + "," + child.localPosition.y;
				var light = child.GetComponentInChildren<LightObject>();
				lightData["status"] = light.status;
				lightData["startStatus"] = light.startStatus;
				lights.Add(lightData);
			}
		}
		switchs = new JsonData();
		if(room.switchsGroup.childCount > 0)
		{
			for (int i = 0; i < room.switchsGroup.childCount; i++) 
			{
				Transform child = room.switchsGroup.GetChild(i);
				JsonData switchData = new JsonData();
				switchData["name"] = child.name;
				switchData["position"] = child.localPosition.x.ToString(CultureInfo.InvariantCulture) + "," + child.localPosition.y.ToString(CultureInfo.InvariantCulture);
				switchData["status"] = child.GetComponent<SwitchController>().status;
				switchs.Add(switchData);
			}
		}
	}

	/// <summary>
	/// Turns every saved light off; startStatus stays as saved. Nothing happens when lights is null
	/// or holds no array, as after saving an empty lightsGroup.
	/// </summary>
	public void ResetLights()
	{
		if(lights != null && lights.IsArray)
		{
			for(int i=0;i<lights.Count;i++)
			{
				lights[i]["status"] = false;
			}
		}
	}

	/// <summary>
	/// Stores name and local position of each background object under bgsGroup.
	/// </summary>
	void SaveBgs()
	{
		Room room = Room.instance;
		bgs = new JsonData();
		if(room.bgsGroup.childCount > 0)
		{
			for (int i = 0; i < room.bgsGroup.childCount; i++) 
			{
				Transform child = room.bgsGroup.GetChild(i);
				JsonData bgData = new JsonData();
				bgData["name"] = child.name;
				bgData["position"] = child.localPosition.x.ToString(CultureInfo.InvariantCulture) + "," + child.localPosition.y.ToString(CultureInfo.InvariantCulture);
				bgs.Add(bgData);
			}
		}
	}

	/// <summary>
	/// Same shape as SaveBgs, for the NPCs under npcsGroup.
	/// </summary>
	void SaveNPCs()
	{
		Room room = Room.instance;
		npcs = new JsonData();
		if(room.npcsGroup.childCount > 0)
		{
			for (int i = 0; i < room.npcsGroup.childCount; i++) 
			{
				Transform child = room.npcsGroup.GetChild(i);
				JsonData npcData = new JsonData();
				npcData["name"] = child.name;
				npcData["position"] = child.localPosition.x.ToString(CultureInfo.InvariantCulture) + "," + child.localPosition.y.ToString(CultureInfo.InvariantCulture);
				npcs.Add(npcData);
			}
		}
	}

    /// <summary>
    /// Returns early when roomGen has no foreground blocks, leaving any earlier foregrounds value
    /// unchanged; otherwise lists each foregroundLayer child by name and local position.
    /// </summary>
    void SaveForegrounds ()
    {
        Room room = Room.instance;
        if (room.roomGen.foregroundBlocks == null || room.roomGen.foregroundBlocks.Count == 0)
            return;
        foregrounds = new JsonData();
        for (int i = 0; i < room.foregroundLayer.childCount; i++) {
            JsonData foregroundData = new JsonData();
            Transform child = room.foregroundLayer.GetChild(i);
            foregroundData["id"] = child.name;
            foregroundData["position"] = child.localPosition.x.ToString(CultureInfo.InvariantCulture) + "," + child.localPosition.y.ToString(CultureInfo.InvariantCulture);
            foregrounds.Add(foregroundData);
        }
    }

    /// <summary>
    /// Builds blocks as one wrapper per child of flatformGroup, each with its own flatforms array
    /// holding one entry per grandchild. Each entry gets id and local position, then an extra
    /// object for each behaviour component found on it, plus optional hazard and visual objects;
    /// several can appear on one entry.
    /// </summary>
    void SaveFlatforms()
	{
		blocks = new JsonData();
		Room room = Room.instance;
		for (int i = 0; i < room.flatformGroup.childCount; i++) 
		{
			Transform child = room.flatformGroup.GetChild(i);
			JsonData flatformWrap = new JsonData();
			flatformWrap["id"] = child.name;
			flatformWrap["position"] = child.localPosition.x.ToString(CultureInfo.InvariantCulture) + "," + child.localPosition.y.ToString(CultureInfo.InvariantCulture);
			// Seeded as an empty array so a block whose children are all skipped still has a
			// flatforms array, which ResetFlatforms reads with Count.
			flatformWrap["flatforms"] = JsonMapper.ToObject("[]");
			for (int j = 0; j < child.childCount; j++) 
			{
				Transform flatform = child.GetChild(j);
				// Children whose names contain FG_ or square are not saved as flatforms.
				if(flatform.name.Contains("FG_") || flatform.name.Contains("square"))
					continue;
				JsonData flatformData = new JsonData();
				flatformData["id"] = flatform.name;
				flatformData["position"] = flatform.localPosition.x.ToString(CultureInfo.InvariantCulture) + "," + flatform.localPosition.y.ToString(CultureInfo.InvariantCulture);
				if(flatform.GetComponent<DynamicFlatform>() != null)
				{
					DynamicFlatform dynamicFlatform = flatform.GetComponent<DynamicFlatform>();
					JsonData flatformDynamicData = new JsonData();
					flatformDynamicData["isGhost"] = dynamicFlatform.isGhost;
					// Moving platforms keep only the coordinate on their axis of travel: x for
					// Horizontal, y for Vertical.
					if(dynamicFlatform.type == FlatformType.Horizontal || dynamicFlatform.type == FlatformType.Vertical)
					{
						flatformDynamicData["direction"] = dynamicFlatform.direction;
						flatformDynamicData["moveSpeed"] = dynamicFlatform.moveSpeed;
						flatformDynamicData["startPos"] = (dynamicFlatform.type == FlatformType.Horizontal)?dynamicFlatform.startPos.x:dynamicFlatform.startPos.y;
						flatformDynamicData["endPos"] = (dynamicFlatform.type == FlatformType.Horizontal)?dynamicFlatform.endPos.x:dynamicFlatform.endPos.y;
					}
					
					if(dynamicFlatform.type == FlatformType.Drop)
					{
						flatformDynamicData["startPos"] = dynamicFlatform.startPos.y;
						flatformDynamicData["activeDrop"] = dynamicFlatform.activeDrop;
						flatformDynamicData["dropTime"] = dynamicFlatform.dropTime;
						flatformDynamicData["respawnDropTime"] = dynamicFlatform.respawnDropTime;
					}

					// Unlike the Drop case, a DropSpike stores its start as a full "x,y" string.
					if(dynamicFlatform.type == FlatformType.DropSpike)
					{
						flatformDynamicData["startPos"] = dynamicFlatform.startPos.x.ToString(CultureInfo.InvariantCulture) + "," + dynamicFlatform.startPos.y.ToString(CultureInfo.InvariantCulture);
						flatformDynamicData["dropTime"] = dynamicFlatform.dropTime;
						flatformDynamicData["recoverDelay"] = dynamicFlatform.recoverDelay;
						flatformDynamicData["recoverSpeed"] = dynamicFlatform.recoverSpeed;
						flatformDynamicData["dropLength"] = dynamicFlatform.dropLength;
					}

					if(dynamicFlatform.type == FlatformType.Breakabe)
					{
						LifeUnit lifeUnit = dynamicFlatform.GetComponent<LifeUnit>();
						flatformDynamicData["spritePath"] = dynamicFlatform.spritePath;
						// A missing LifeUnit or one at zero health is saved as broken with health
						// 0; ResetFlatforms later removes broken and restores
						// BREAKABLE_FLATFORM_HEALTH.
						if(lifeUnit != null && lifeUnit.health > 0)
							flatformDynamicData["health"] = lifeUnit.health;
						else{
							flatformDynamicData["broken"] = true;
							flatformDynamicData["health"] = 0;
						}
					}
					flatformData["dynamicFlatform"] = flatformDynamicData;
				}
				
				if(flatform.GetComponent<DynamicObject>() != null)
				{
					DynamicObject dynamicObject = flatform.GetComponent<DynamicObject>();
					JsonData flatformDynamicData = new JsonData();
					if(dynamicObject.type == MoveType.Horizontal || dynamicObject.type == MoveType.Vertical)
					{
						flatformDynamicData["direction"] = dynamicObject.direction;
						flatformDynamicData["moveSpeed"] = dynamicObject.moveSpeed;
						flatformDynamicData["startPos"] = (dynamicObject.type == MoveType.Horizontal)? dynamicObject.startPos.x: dynamicObject.startPos.y;
						flatformDynamicData["endPos"] = (dynamicObject.type == MoveType.Horizontal)?dynamicObject.endPos.x: dynamicObject.endPos.y;
					}
					// An Around mover is stored by its four boxCorner points, so boxCorner must
					// hold at least four entries here.
					if(dynamicObject.type == MoveType.Around)
					{
						flatformDynamicData["moveSpeed"] = dynamicObject.moveSpeed;
						flatformDynamicData["corner0"] = dynamicObject.boxCorner[0].x.ToString(CultureInfo.InvariantCulture) + "," + dynamicObject.boxCorner[0].y.ToString(CultureInfo.InvariantCulture);
						flatformDynamicData["corner1"] = dynamicObject.boxCorner[1].x.ToString(CultureInfo.InvariantCulture) + "," + dynamicObject.boxCorner[1].y.ToString(CultureInfo.InvariantCulture);
						flatformDynamicData["corner2"] = dynamicObject.boxCorner[2].x.ToString(CultureInfo.InvariantCulture) + "," + dynamicObject.boxCorner[2].y.ToString(CultureInfo.InvariantCulture);
						flatformDynamicData["corner3"] = dynamicObject.boxCorner[3].x.ToString(CultureInfo.InvariantCulture) + "," + dynamicObject.boxCorner[3].y.ToString(CultureInfo.InvariantCulture);
					}
					flatformData["dynamicObject"] = flatformDynamicData;
				}
				
				if(flatform.GetComponent<WallGun>() != null)
				{
					WallGun wallGun = flatform.GetComponent<WallGun>();
					
					JsonData wallGunData = new JsonData();
					wallGunData["damage"] = wallGun.damage;
					wallGunData["shotAngle"] = wallGun.shotAngle;
					wallGunData["bulletCount"] = wallGun.bulletCount;
					wallGunData["bulletDelay"] = wallGun.bulletDelay;
					wallGunData["fireTime"] = wallGun.fireTime;
					wallGunData["hazardLevel"] = wallGun.hazardLevel;
					wallGunData["needRePos"] = wallGun.needRePos;
					
					flatformData["wallGun"] = wallGunData;
				}
				
				if(flatform.GetComponent<HiddenSpike>() != null)
				{
					HiddenSpike hiddenSpike = flatform.GetComponent<HiddenSpike>();
					
					JsonData hiddenSpikeData = new JsonData();
					// The enum is collapsed to two values: 0 stays 0 and any other underlying
					// value is written as 1.
					hiddenSpikeData["type"] = ((byte)hiddenSpike.type == 0)?0:1;
					hiddenSpikeData["direct"] = hiddenSpike.direct;
					hiddenSpikeData["spikeLength"] = hiddenSpike.spikeLength;
					hiddenSpikeData["attackDelay"] = hiddenSpike.attackDelay;
					hiddenSpikeData["attackSpeed"] = hiddenSpike.attackSpeed;
					hiddenSpikeData["recoverSpeed"] = hiddenSpike.recoverSpeed;
					
					flatformData["hiddenSpike"] = hiddenSpikeData;
				}
				
				if(flatform.GetComponent<FlipFlatform>() != null)
				{
					FlipFlatform flipFlatform = flatform.GetComponent<FlipFlatform>();
					
					JsonData flipFlatformData = new JsonData();
					flipFlatformData["waitTime"] = flipFlatform.waitTime;
					flipFlatformData["rotateTime"] = flipFlatform.rotateTime;
					flipFlatformData["closeAngle"] = flipFlatform.closeAngle;
					flipFlatformData["openAngle"] = flipFlatform.openAngle;
					flatformData["flipFlatform"] = flipFlatformData;
				}
				
				if(flatform.GetComponent<LampLight>() != null)
				{
					LampLight lampLight = flatform.GetComponent<LampLight>();
					
					JsonData lampLightData = new JsonData();
					lampLightData["lightLength"] = lampLight.lightLength;
					lampLightData["waitTime"] = lampLight.waitTime;
					lampLightData["rotateTime"] = lampLight.rotateTime;
					
					// Copies at most 101 angles: the loop adds the entry at index 100, logs an
					// error and stops.
					JsonData angles = JsonMapper.ToObject("[]");
					for (int k = 0; k < lampLight.angles.Length; k++) 
					{
						JsonData angle = new JsonData();
						angle = lampLight.angles[k];
						angles.Add(angle);
						if(k == 100)
						{
							Debug.LogError("error");
							break;
						}
					}
					
					lampLightData["angles"] = angles;
					flatformData["lampLight"] = lampLightData;
				}

				if(flatform.GetComponent<SwitchController>() != null)
				{
					SwitchController switchObj = flatform.GetComponent<SwitchController>();
					
					JsonData switchData = new JsonData();
					// Only SwitchType.Attack maps to 0; every other type is saved as 1. Targets
					// are stored by GameObject name, capped at 101 like the lamp angles.
					switchData["type"] = (switchObj.type == SwitchType.Attack)?0:1;
					switchData["delayTime"] = switchObj.delayTime;
					
					JsonData targetObjs = JsonMapper.ToObject("[]");
					for (int k = 0; k < switchObj.targetObjs.Count; k++) 
					{
						JsonData targetObj = new JsonData();
						targetObj = switchObj.targetObjs[k].name;
						targetObjs.Add(targetObj);
						if(k == 100)
						{
							Debug.LogError("error");
							break;
						}
					}
					switchData["targetObjs"] = targetObjs;
					flatformData["switchController"] = switchData;
				}

				var hazardSetting = flatform.GetComponent<FlatformBase>();
				// A negative hazardLevel writes no hazard entry; the pathName and variable fields
				// are saved under the keys partName and variant.
				if (hazardSetting != null && hazardSetting.hazardLevel >= 0) {
					flatformData["hazard"] = new JsonData();
					flatformData["hazard"]["hazardLevel"] = hazardSetting.hazardLevel;
					flatformData["hazard"]["themeType"] = hazardSetting.themeType;
					flatformData["hazard"]["partName"] = hazardSetting.pathName;
					flatformData["hazard"]["variant"] = hazardSetting.variable;
				}
				// Visual data is skipped for names containing Static. For names containing
				// FlipFlatform the sprite is read from rotateRoot/FlatformVisual, so both children
				// must exist.
				if(!flatform.name.Contains("Static"))
				{
					SpriteRenderer flatformSprire;
					if (flatform.name.Contains("FlipFlatform"))
						flatformSprire = flatform.FindChild("rotateRoot").FindChild("FlatformVisual").GetComponent<SpriteRenderer>();
					else
						flatformSprire = flatform.GetComponent<SpriteRenderer>();

					// A visual is saved only for a sprite that has a collider on it or below it,
					// or that is named FlatformVisual.
					if(flatformSprire != null && flatformSprire.sprite != null && (flatformSprire.GetComponent<Collider2D>() != null ||
						flatformSprire.GetComponentInChildren<Collider2D>() != null || flatformSprire.name == "FlatformVisual"))
					{
						JsonData visualData = new JsonData();

						visualData["partName"] = flatformSprire.name;
						// Ghost platforms get a Ghost prefix on partName unless it is already
						// there; for the rest, a sprite named FlatformVisual is replaced by the
						// platform's own name.
						if(flatform.GetComponent<DynamicFlatform>() != null && flatform.GetComponent<DynamicFlatform>().isGhost)
						{
							if(!flatformSprire.name.Contains("Ghost"))
								visualData["partName"] = "Ghost" + flatformSprire.name;
						}
						else{
						if(flatformSprire.name == "FlatformVisual")
							visualData["partName"] = flatform.name;
						}
						// Both the texture name and the sprite name need an underscore. themeType
						// is the first character after the first underscore of the texture name,
						// and variant is the number after the first underscore of the sprite name
						// minus one: a sprite named a_03 gives variant 2. A non-numeric part there
						// makes int.Parse throw and aborts the save.
						string [] textureNames = flatformSprire.sprite.texture.name.Split('_');
						visualData["themeType"] = textureNames[1].Substring(0, 1);
						textureNames = flatformSprire.sprite.name.Split('_');
						visualData["variant"] = int.Parse(textureNames[1]) - 1;

                        visualData["sortingOrder"] = flatformSprire.sortingOrder;
						flatformData["visual"] = visualData;
					}
				}
				flatformWrap["flatforms"].Add(flatformData);
			}
			blocks.Add(flatformWrap);
		}
	}

	/// <summary>
	/// Reads a LifeUnit and an EnemyInstance from the enemy, both of which must be present; the
	/// coin total is added only when a CoinCollector exists on it or below. Unlike flatforms, the
	/// position saved is the world position.
	/// </summary>
	JsonData GetEnemyData(Transform enemyTrans)
	{
		JsonData enemyData = new JsonData();
		enemyData["name"] = enemyTrans.gameObject.name;
		enemyData["health"] = enemyTrans.GetComponent<LifeUnit>().health;
		enemyData["position"] = enemyTrans.position.x.ToString(CultureInfo.InvariantCulture) + "," + enemyTrans.position.y.ToString(CultureInfo.InvariantCulture);
		CoinCollector coinCollector= enemyTrans.GetComponentInChildren<CoinCollector>();
		EnemyInstance instance = enemyTrans.GetComponent<EnemyInstance>();
		enemyData["levelTypeName"] = instance.levelTypeName;
		enemyData["index"] = instance.index;
		if(coinCollector != null)
			enemyData["coinCollector"] = coinCollector.totalCoin;
		return enemyData;
	}
	
	public List<JsonData> enemyPositions = new List<JsonData>();
	/// <summary>
	/// Only enemies with a Collider2D on the root object are saved; other children of enemiesGroup
	/// are left out.
	/// </summary>
	void SaveEnemies()
	{
		enemies = new JsonData();
		Room room = Room.instance;
		for (int i = 0; i < room.enemiesGroup.childCount; i++) 
		{
			Transform enemy = room.enemiesGroup.GetChild(i);
			if (enemy.gameObject.GetComponent<Collider2D> () != null) 
			{
				JsonData enemyData = GetEnemyData(enemy);
				enemies.Add(enemyData);
			}
		}
	}
	
	/// <summary>
	/// Undoes breakage recorded by SaveFlatforms: any dynamicFlatform entry marked broken loses
	/// that key and gets full breakable health again. blocks must already be set by SaveFlatforms,
	/// since only a non-array value is checked here.
	/// </summary>
	public void ResetFlatforms()
	{
		if(!blocks.IsArray)
			return;
		for (int i = 0; i < blocks.Count; i++) 
		{
			JsonData blockData = blocks[i];
			for (int j = 0; j < blockData["flatforms"].Count; j++) 
			{
				JsonData flatformData = blockData["flatforms"][j];
				if(flatformData.ContainsKey("dynamicFlatform"))
				{
					JsonData dynamicFlatformData = flatformData["dynamicFlatform"];
					if(dynamicFlatformData.ContainsKey("broken"))
					{
						dynamicFlatformData.Remove("broken");
						dynamicFlatformData["health"] = DynamicFlatform.BREAKABLE_FLATFORM_HEALTH;
					}
				}
			}
		}
	}

	/// <summary>
	/// Drops both the current and the starting enemy snapshots; SaveEnemies or SaveStartEnemies
	/// must run again to refill them.
	/// </summary>
	public void ResetEnemies()
	{
		enemies = null;
		this.startEnemies = null;
	}

	/// <summary>
	/// Like SaveEnemies, but each child with a Collider2D must carry an EnemyInstance, and only
	/// those with index 0 or above are kept.
	/// </summary>
	public void SaveStartEnemies()
	{
		this.startEnemies = new JsonData();
		Room room = Room.instance;
		for (int i = 0; i < room.enemiesGroup.childCount; i++)
		{
			Transform enemy = room.enemiesGroup.GetChild(i);
			EnemyInstance ins = enemy.GetComponent<EnemyInstance>();
			if (enemy.gameObject.GetComponent<Collider2D> () != null && ins.index >= 0) 
			{
				JsonData enemyData = GetEnemyData(enemy);
				this.startEnemies.Add(enemyData);
			}
		}
	}
	
	/// <summary>
	/// The saved y is moved from the transform toward the bottom edge of the first BoxCollider2D in
	/// its hierarchy, ignoring scale: y 3 with size.y 2 and offset.y 0.5 gives 3 - 1 + 0.5 = 2.5.
	/// The item must have a BrokenItem, whose itemType is stored through its byte value.
	/// </summary>
	JsonData GetItemData(Transform itemTrans)
	{
		JsonData itemData = new JsonData();
		itemData["name"] = itemTrans.gameObject.name;
		itemData["type"] = (int)(byte)itemTrans.gameObject.GetComponent<BrokenItem>().itemType;
		var collider = itemTrans.GetComponentInChildren<BoxCollider2D>();
		itemData["position"] = itemTrans.position.x.ToString(CultureInfo.InvariantCulture) + "," + (itemTrans.position.y - collider.size.y/2f + collider.offset.y).ToString(CultureInfo.InvariantCulture);
		return itemData;
	}
	
	public List<Vector3> breakableItemPositions = new List<Vector3>();
	void SaveItems()
	{
		items = new JsonData();
		Room room = Room.instance;
		for (int i = 0; i < room.itemsGroup.childCount; i++) 
		{
			Transform item = room.itemsGroup.GetChild(i);
			if (item.gameObject.GetComponent<Collider2D> () != null) 
			{
				JsonData itemData = GetItemData(item);
				items.Add(itemData);
			}
		}
	}

	/// <summary>
	/// Same filter as SaveItems but leaves out any item named exactly Key01, so the starting
	/// snapshot never holds it.
	/// </summary>
	public void SaveStartItems()
	{
		startItems = new JsonData();
		Room room = Room.instance;
		for (int i = 0; i < room.itemsGroup.childCount; i++) 
		{
			Transform item = room.itemsGroup.GetChild(i);
			if (item.gameObject.GetComponent<Collider2D> () != null) 
			{
				if(item.name == "Key01")
					continue;
				JsonData itemData = GetItemData(item);
				startItems.Add(itemData);
			}
		}
	}

	/// <summary>
	/// Clears the current item snapshot only for a room that Save has already run on.
	/// </summary>
	public void ResetItems()
	{
		if(inited)
			items = null;
	}

	/// <summary>
	/// Set by the first Save, which also clears reseted.
	/// </summary>
	public bool inited = false;
	public bool reseted = false;

	/// <summary>
	/// Without a cofferObject the previous coffer snapshot is kept. An open coffer carries over an
	/// existing nightOpen, so the night when ResetCoffer closes it is fixed by the first save after
	/// opening; otherwise a new one is drawn as the current night plus 3, 4 or 5, so night 10 gives
	/// 13 to 15. A closed coffer stores no nightOpen.
	/// </summary>
	void SaveCoffer()
	{
		if(Room.instance.cofferObject != null)
		{
			Coffer cofferControl = Room.instance.cofferObject.GetComponent<Coffer>();
			JsonData oldCoffer = coffer;
			coffer = new JsonData();
			coffer["name"] = cofferControl.name;
			coffer["position"] = cofferControl.transform.position.x.ToString(CultureInfo.InvariantCulture) + "," + cofferControl.transform.position.y.ToString(CultureInfo.InvariantCulture);
			coffer["openned"] = cofferControl.openned;
			if(cofferControl.openned && oldCoffer != null && oldCoffer.IsObject && oldCoffer.ContainsKey("nightOpen")){
				coffer["nightOpen"] = oldCoffer["nightOpen"];
			}
			else if(cofferControl.openned){
				coffer["nightOpen"] = (int)ConfigManager.InventoryPlayerConfig["night"] + UnityEngine.Random.Range(3, 6);
			}
		}
	}

	/// <summary>
	/// Each coin entry is added to coins before itemId is set; it is the same JsonData object, so
	/// the itemId still shows up in the saved array.
	/// </summary>
	void SaveCoins()
	{
		coins = new JsonData();
		Room room = Room.instance;
		for (int i = 0; i < room.coinsGroup.childCount; i++) 
		{
			Transform item = room.coinsGroup.GetChild(i);
			if (item.gameObject.GetComponent<Collider2D> () != null) 
			{
				JsonData itemData = new JsonData();
				itemData["name"] = item.gameObject.name;
				itemData["position"] = item.position.x.ToString(CultureInfo.InvariantCulture) + "," + item.position.y.ToString(CultureInfo.InvariantCulture);
				coins.Add(itemData);

                var itemDrop = item.GetComponent<ItemDrop>();
                if (itemDrop != null)
                {
                    itemData["itemId"] = itemDrop.itemId;
                }
			}
		}
	}

    public void ResetCoins()
    {
        coins = null;
    }

	/// <summary>
	/// Finds the nightOpen of an earlier activity entry by exact match on both name and position
	/// string, so an object that moved or was renamed counts as new; returns null when there is no
	/// list, no array or no match.
	/// </summary>
	static JsonData FindNightOpen(JsonData list, string name, string position)
	{
		if(list == null || !list.IsArray)
			return null;
		for (int i = 0; i < list.Count; i++)
		{
			JsonData data = list[i];
			if(data.ContainsKey("nightOpen") && (string)data["name"] == name && (string)data["position"] == position)
				return data["nightOpen"];
		}
		return null;
	}

	/// <summary>
	/// Keeps the previous activities list so nightOpen values survive the rebuild. Names containing
	/// DarkRift keep only name and position, objects with a LifeUnit save their HauntedObject state
	/// and health, and every other object must have an InteractObject.
	/// </summary>
	void SaveActivities()
	{
		JsonData oldActivities = activities;
		activities = new JsonData();
		Room room = Room.instance;
		for (int i = 0; i < room.activitiesGroup.childCount; i++) 
		{
			Transform activity = room.activitiesGroup.GetChild(i);
			if (activity.gameObject != null) 
			{
				JsonData activityData = new JsonData();
				activityData["name"] = activity.gameObject.name;
				activityData["position"] = activity.position.x.ToString(CultureInfo.InvariantCulture) + "," + activity.position.y.ToString(CultureInfo.InvariantCulture);
				if(activity.gameObject.name.Contains("DarkRift"))
				{
					Debug.Log("Save Darkrift");
				}
				else if(activity.GetComponent<LifeUnit>() != null)
				{
					// A closed object is saved with health 0; healthMax is kept in both cases so
					// ResetActivities can refill health from it.
					activityData["isClosed"] = activity.GetComponent<HauntedObject>().isClosed;
					if(!activity.GetComponent<HauntedObject>().isClosed)
					{
						activityData["health"] = activity.GetComponent<LifeUnit>().health;
						activityData["healthMax"] = activity.GetComponent<LifeUnit>().healthMax;
					}
					else
					{
						activityData["health"] = 0;
						activityData["healthMax"] = activity.GetComponent<LifeUnit>().healthMax;
					}

				}
				else
				{
					var interactObj = activity.GetComponent<InteractObject>();
					activityData["isInteracted"] = interactObj.isInteracted;
					if( activity.GetComponent<DiaryPaper>() != null)
					{
						activityData["pageData"] = activity.GetComponent<DiaryPaper>().pageData;
					}
					// Used objects get a nightOpen, reused from the old list when the same name
					// and position had one, otherwise the current night plus a random 3 to 5.
					if(interactObj.isInteracted)
					{
						JsonData oldNightOpen = FindNightOpen(oldActivities, (string)activityData["name"], (string)activityData["position"]);
						if(oldNightOpen != null)
							activityData["nightOpen"] = oldNightOpen;
						else
							activityData["nightOpen"] = (int)ConfigManager.InventoryPlayerConfig["night"] + UnityEngine.Random.Range(3, 6);
					}
				}
				activities.Add(activityData);
			}
		}
	}

	/// <summary>
	/// Restores every activity: health goes back to healthMax, closed objects reopen, and a used
	/// object becomes usable again once the current night reaches its nightOpen. With nightOpen 13,
	/// night 12 leaves it used, while night 13 resets it and removes the key.
	/// </summary>
	public void ResetActivities()
	{
		if(activities == null || !activities.IsArray)
			return;
		for (int i = 0; i < activities.Count; i++) 
		{
			JsonData activityData = activities[i];
			string name = (string)activityData["name"];
			if(activityData.ContainsKey("health"))
			{
				activityData["health"] = activityData["healthMax"];
			}
			if(activityData.ContainsKey("isClosed"))
			{
				activityData["isClosed"] = false;
			}
			if(activityData.ContainsKey("isInteracted") && (bool)activityData["isInteracted"])
			{
				int night = (int)ConfigManager.InventoryPlayerConfig["night"];
				if(activityData.ContainsKey("nightOpen") && night >= (int)activityData["nightOpen"])
				{
					activityData["isInteracted"] = false;
					activityData.Remove("nightOpen");
				}
			}
		}
	}

	/// <summary>
	/// Closes an opened coffer again once the current night is at or past its nightOpen, removing
	/// that key; a shut coffer or one without nightOpen is left alone.
	/// </summary>
	public void ResetCoffer()
	{
		if(coffer != null)
		{
			if((bool)coffer["openned"])
			{
				int night = (int)ConfigManager.InventoryPlayerConfig["night"];
				if(coffer.ContainsKey("nightOpen") && night >= (int)coffer["nightOpen"])
				{
					coffer["openned"] = false;
					coffer.Remove("nightOpen");
				}
			}
		}
	}
}
