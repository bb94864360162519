/*
 * Tests the night's house generation. Each test builds the house through ScenePrefabs.BuildHouse,
 * then walks the room graph from the base through its doors and checks it against the minimap, the
 * room configs, the boss assignments and the rooms' borders. Walk collects the reachable rooms,
 * MinimapRooms counts the room icons, and Fits and Inside are the shape checks. OpenTheBaseDoor
 * plays the first night up to a room change, which the later tests follow into room loading,
 * saving and a second visit, one of them under a culture with comma decimals.
 */
using System.Collections.Generic;
using System.Globalization;
using LitJson;
using UnityEngine;
using Xunit;

public class MapTests : NightTest
{
	/// <summary>The house's rooms and ducts, walked from the base through the doors.</summary>
	static List<RoomData> Walk(RoomData from)
	{
		// The list is also the queue: the index loop reaches rooms appended during the walk and
		// stops once no door leads to a new room.
		List<RoomData> rooms = new List<RoomData> { from };
		for (int i = 0; i < rooms.Count; i++) {
			foreach (DoorData d in rooms[i].doors) {
				// A door joins two rooms in either direction, so its other end is whichever room
				// is not the current one.
				RoomData next = d.from == rooms[i] ? d.to : d.from;
				// Contains keeps each room once when several doors or a loop lead back to it.
				if (!rooms.Contains(next)) rooms.Add(next);
			}
		}
		return rooms;
	}

	static int MinimapRooms()
	{
		Transform group = GameManager.instance.miniMap.roomsGroup;
		int n = 0;
		// Door and IconGroup children are not rooms; every other child counts as one room icon.
		for (int i = 0; i < group.childCount; i++) if (group.GetChild(i).name != "Door" && group.GetChild(i).name != "IconGroup") n++;
		return n;
	}

	static bool Fits(JsonData config, RoomData room)
	{
		foreach (JsonData entry in config) {
			// A match needs the entry's name and a "WxH" string in its size list, e.g. "6x3" for a
			// room 6 wide and 3 high.
			if (entry["name"].ToString() == room.name && entry["size"].ContainsString(room.width + "x" + room.height)) return true;
		}
		return false;
	}

	[Fact]
	public void TheNightBuildsTheHouseFromTheMapsAroundTheBase()
	{
		StartGame();
		LoadSlot();
		ScenePrefabs.BuildHouse();

		Map map = Map.instance;
		RoomData b = map.baseRoom;
		Assert.True(b.name == "Base" && b.isStatic && b.posX == 0 && b.posY == 0 && b.width == 14 && b.height == 3);
		Assert.Same(b, Room.instance.roomData);
		List<RoomData> rooms = Walk(b);
		// Each reachable room has exactly one icon, so this ties the door graph to the minimap.
		Assert.Equal(MinimapRooms(), rooms.Count);
		int ducts = 0, bosses = 0;
		foreach (RoomData r in rooms) {
			if (r is VentilationData) {
				ducts++;
				Assert.True(r.doors.Count >= 2);
			} else if (r != b) {
				// Every room that is neither a duct nor the base must take its name and size from
				// the main or the extra rooms config.
				Assert.True(Fits(ConfigManager.GetMainRoomsConfig(), r) || Fits(ConfigManager.GetExtraRoomsConfig(), r), r.name);
			}
			if (r.bossRoom != null) bosses++;
		}
		Assert.True(ducts > 0);
		Assert.Equal(7, bosses);
		Assert.DoesNotContain(null, GameManager.instance.passRoomDatas);
		Assert.DoesNotContain(null, GameManager.instance.safeRoomDatas);
		Assert.False(map.gameObject.activeSelf);
		AssertNoException();
	}

	static bool Inside(RoomData r, int x, int y, int ring)
	{
		// Ring grows the rectangle by that many cells on each side, with the far edges exclusive.
		// For posX 0 and width 14, ring 0 accepts x 0 to 13 and ring 1 accepts x -1 to 14.
		return x >= r.posX - ring && x < r.posX + r.width + ring && y >= r.posY - ring && y < r.posY + r.height + ring;
	}

	[Fact]
	public void EachNewHouseKeepsRoomsApartWithDoorsOnTheirBordersAndRedrawsTheMinimap()
	{
		StartGame();
		LoadSlot();
		ScenePrefabs.BuildHouse();

		// Fifty restarts try many random layouts against the same rules.
		for (int night = 0; night < 50; night++) {
			Map.instance.Restart();
			StandIn.Frame();
			List<RoomData> rooms = Walk(Map.instance.baseRoom);
			Assert.Equal(MinimapRooms(), rooms.Count);
			foreach (RoomData r in rooms) {
				if (r is VentilationData) continue;
				// A door must sit in the one-cell band just outside its room. For a room at posX 0
				// and width 14, x 14 or -1 passes and x 13 fails.
				foreach (DoorData d in r.doors) Assert.True(Inside(r, d.posX, d.posY, 1) && !Inside(r, d.posX, d.posY, 0), r.name + " door " + d.posX + "," + d.posY);
				foreach (RoomData o in rooms) {
					if (o == r || o is VentilationData) continue;
					// Each span is taken one cell wider, so rooms that share an edge (o.posX equal
					// to r.posX + r.width) also count as touching. At least one free cell must
					// separate them.
					Assert.False(o.posX < r.posX + r.width + 1 && r.posX < o.posX + o.width + 1 && o.posY < r.posY + r.height + 1 && r.posY < o.posY + o.height + 1, r.name + " touches " + o.name);
				}
			}
		}
		AssertNoException();
	}

	[Fact]
	public void BossRoomsSkipHuntedBossesAndLateInTheQuestTheMothersRoomShowsOnTheMinimap()
	{
		StartGame();
		LoadSlot();
		JsonData main = ConfigManager.InventoryPlayerConfig["quest"]["main"];
		// TheFortress marked as hunted is missing from the six bosses expected below.
		main["huntedBosses"]["TheFortress"] = 1;
		main["index"] = 19;
		ScenePrefabs.BuildHouse();

		List<string> bosses = new List<string>();
		RoomData mother = null;
		foreach (RoomData r in Walk(Map.instance.baseRoom)) {
			if (r.bossRoom == null) continue;
			bosses.Add(r.bossRoom);
			Assert.Contains(r.name, new[] { "LivingRoom", "BedRoom", "BathRoom" });
			if (r.bossRoom == "TheMotherRoom") mother = r;
		}
		bosses.Sort();
		Assert.Equal(new[] { "TheAlbumRoom", "TheDarknessRoom", "TheHeroRoom", "TheMotherRoom", "TheTowerRoom", "TheTreeRoom" }, bosses);
		GameObject icon = GameManager.instance.miniMap.GetRoomObjectByData(mother);
		Assert.True(icon.activeSelf);
		Assert.NotNull(icon.transform.Find("Icon_MainQuest/white_cell"));
		AssertNoException();
	}

	/// <summary>
	/// The first night's house, its start talk run to its end as the player does (two Jump taps a
	/// line), the character through the base's first door (its trigger, then Interact) into the
	/// loading of the next room, with what the room's generation reads. Rolls draw 0.99 from here on.
	/// </summary>
	internal static RoomPortal OpenTheBaseDoor()
	{
		ScenePrefabs.BuildHouse();
		StandIn.Run(3);
		for (int i = 0; i < 6; i++) Tap(KeyCode.Space);
		ScenePrefabs.RoomContents();
		RoomPortal door = Room.instance.portals[0];
		// The trigger message is sent straight to the door with the character's collider.
		door.gameObject.SendMessage("OnTriggerEnter2D", Character.instance.GetComponent<Collider2D>());
		StandIn.Run(0.5f);
		Random.source = new Fixed(0.99);
		Tap(KeyCode.E);
		return door;
	}

	[Fact]
	public void ThroughABaseDoorTheNextRoomIsLoadedAndGeneratedWithItsDoorsEnemiesAndChest()
	{
		StartGame();
		LoadSlot();
		RoomPortal door = OpenTheBaseDoor();
		StandIn.Run(3);

		Room room = Room.instance;
		Assert.Same(door.nextRoom, Map.instance.startRoom);
		Assert.Same(door.nextRoom, room.roomData);
		Assert.Contains(room.name, PreloadSprites.loadedRooms);
		Assert.True(RoomGen.generateComplete && !CutSceneScreen.instance.loadingGroup.activeSelf && !GUIManager.hotLock);
		Assert.Equal(room.roomData.doors.Count, room.portals.Count);
		// A level 0 room of 6 or 8 by 3: rolls of 0.99 give two enemies (the room's two heaviest) and the big chest.
		Assert.Equal(2, room.enemiesGroup.childCount);
		Assert.Equal("BigChest", room.cofferObject.name);
		// The base was saved on leaving, the new room on its first generation.
		Assert.True(Map.instance.baseRoom.inited && room.roomData.startItems != null);
		AssertNoException();
	}

	[Fact]
	public void OnASystemWithCommaDecimalsAVisitedRoomPutsItsChestBackWhereItStood()
	{
		CultureInfo culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
		culture.NumberFormat.NumberDecimalSeparator = ",";
		culture.NumberFormat.NumberGroupSeparator = ".";
		CultureInfo before = CultureInfo.CurrentCulture;
		// The culture is a clone of the invariant one with "," as the decimal separator. The
		// finally block restores the previous culture for later tests.
		CultureInfo.CurrentCulture = culture;
		try {
			StartGame();
			LoadSlot();
			ScenePrefabs.CofferScripts(); // RoomContents gives them their box
			OpenTheBaseDoor();
			StandIn.Run(3);
			Vector3 chest = Room.instance.cofferObject.transform.position;
			// The fractional y makes the saved position depend on the decimal separator when it is
			// written and read back.
			Assert.Equal(0.5f, chest.y);

			// Left and entered again: the room is saved and built from what was saved.
			Map.instance.SetStartRoom(Room.instance.roomData);
			Map.instance.LoadNextRoom();
			StandIn.Run(3);

			Assert.True(Room.instance.roomData.inited);
			Assert.Equal(chest, Room.instance.cofferObject.transform.position);
			AssertNoException();
		} finally {
			CultureInfo.CurrentCulture = before;
		}
	}

	[Fact]
	public void ARoomTypeTheHouseLacksGivesARandomRoomAwayFromTheBase()
	{
		StartGame();
		LoadSlot();
		ScenePrefabs.BuildHouse();
		Random.source = new Fixed(0); // the nearest distance rolled

		Assert.Equal(1, Map.instance.GetRoomByTypeFromBase("Garden", 3).distanceFromBase);
		Assert.Equal(1, Map.instance.GetRoomByTypeWithLevel("Garden", 0).distanceFromBase);
		AssertNoException();
	}
}
