using System.Collections.Generic;
using LitJson;
using UnityEngine;
using Xunit;

public class MapTests : GameTest
{
	static GameObject Prefab<T>(string name) where T : Component
	{
		GameObject g = StandIn.NewPrefab(name);
		g.AddComponent<T>();
		return g;
	}

	/// <summary>The gold counter as the scene carries it: UpdateGold reads its number, then animates it.</summary>
	internal static void GoldCounter()
	{
		UIIngame ui = UIIngame.instance;
		ui.goldLabel.text = "0";
		ui.goldLabel.gameObject.AddComponent<TweenNumericText>();
		ui.goldLabelPlus.gameObject.AddComponent<UpAndGone>().enabled = false;
		ui.goldLabelPlusPrefab = ui.goldLabelPlus.gameObject;
	}

	/// <summary>
	/// The scene objects the house map reads (minimap, map legend, camera, character) and
	/// the prefabs' scripts (Rooms/Map, Rooms/Room), then the night's start: GameManager.StartGame.
	/// </summary>
	internal static void BuildHouse(GameObject ch = null)
	{
		GameManager gm = GameManager.instance;
		GoldCounter();
		UIIngame ui = UIIngame.instance;
		ui.mapIconObj = Child(ui.gameObject, "MapIcon");
		Child(ui.mapIconObj, "icon_sprite").AddComponent<UISprite>();
		Child(ui.mapIconObj, "icon_label").AddComponent<UILabel>();
		ui.mapIconContainer = ui.transform;

		gm.keyGroup = new GameObject("KeyGroup").transform;
		gm.bulletsGroup = new GameObject("Bullets").transform;
		gm.mapIconPref = Prefab<UISprite>("MapIcon");
		gm.minimapContainer = new GameObject("MinimapGroup");
		gm.miniMap = Child(gm.minimapContainer, "MiniMap").AddComponent<MiniMap>();
		gm.miniMap.miniRoomPref = new[] { Prefab<UISprite>("MiniRoom") };
		gm.miniMap.gatePref = Prefab<UISprite>("Gate");
		gm.miniMap.linePref = Prefab<UISprite>("Line");
		gm.miniMap.baseIconPref = Prefab<UISprite>("Icon");
		gm.miniMap.roomsGroup = Child(Child(gm.miniMap.gameObject, "Draggable"), "RoomGroup").transform;
		Child(gm.miniMap.roomsGroup.gameObject, "IconGroup");

		GameObject cam = new GameObject("CameraController");
		cam.AddComponent<Camera>();
		cam.AddComponent<CameraController>().depth = cam.AddComponent<DepthOfFieldScatter>();
		Child(cam, "Foreground Camera").AddComponent<Camera>();

		// The character (a bare one unless given), whose Start runs (and hides it) as at the scene's load.
		gm.blopShadowPref = Prefab<SpriteRenderer>("BlopShadow");
		if (ch == null) {
			ch = new GameObject("Character");
			ch.SetActive(false);
			ch.AddComponent<Character>();
			ch.AddComponent<LifeUnit>();
			ch.AddComponent<CharacterEquipment>();
			ch.AddComponent<Rigidbody2D>();
			Child(ch, "Animation").AddComponent<SpriteRenderer>().material = new Material("");
			ch.SetActive(true);
		}
		gm.character = ch.GetComponent<Character>();

		Resources.Load<GameObject>("Rooms/Map").AddComponent<Map>();
		Resources.Load<GameObject>("Rooms/Room").AddComponent<Room>();
		gm.StartCoroutine(gm.StartGame());
		StandIn.Frame();
	}

	/// <summary>Every exception logged was thrown in one of these methods (where the jobs stop here).</summary>
	internal static void AssertStopsOnlyAt(string log, params string[] methods)
	{
		foreach (string line in log.Split('\n')) {
			if (line.Contains("Exception:")) Assert.Contains(methods, m => line.Contains(" at " + m + "("));
		}
	}

	// The base room's own build (the night's start) stops at the Room prefab's bounds and the base's construction prefab.
	internal static readonly string[] BaseRoomStops = { "Room.InitBoundColliders", "Room.InitBaseRoom" };

	/// <summary>The house's rooms and ducts, walked from the base through the doors.</summary>
	static List<RoomData> Walk(RoomData from)
	{
		List<RoomData> rooms = new List<RoomData> { from };
		for (int i = 0; i < rooms.Count; i++) {
			foreach (DoorData d in rooms[i].doors) {
				RoomData next = d.from == rooms[i] ? d.to : d.from;
				if (!rooms.Contains(next)) rooms.Add(next);
			}
		}
		return rooms;
	}

	static int MinimapRooms()
	{
		Transform group = GameManager.instance.miniMap.roomsGroup;
		int n = 0;
		for (int i = 0; i < group.childCount; i++) if (group.GetChild(i).name != "Door" && group.GetChild(i).name != "IconGroup") n++;
		return n;
	}

	static bool Fits(JsonData config, RoomData room)
	{
		foreach (JsonData entry in config) {
			if (entry["name"].ToString() == room.name && entry["size"].ContainsString(room.width + "x" + room.height)) return true;
		}
		return false;
	}

	[Fact]
	public void TheNightBuildsTheHouseFromTheMapsAroundTheBase()
	{
		StartGame();
		LoadSlot();
		BuildHouse();

		Map map = Map.instance;
		RoomData b = map.baseRoom;
		Assert.True(b.name == "Base" && b.isStatic && b.posX == 0 && b.posY == 0 && b.width == 14 && b.height == 3);
		Assert.Same(b, Room.instance.roomData);
		List<RoomData> rooms = Walk(b);
		Assert.Equal(MinimapRooms(), rooms.Count);
		int ducts = 0, bosses = 0;
		foreach (RoomData r in rooms) {
			if (r is VentilationData) {
				ducts++;
				Assert.True(r.doors.Count >= 2);
			} else if (r != b) {
				Assert.True(Fits(ConfigManager.GetMainRoomsConfig(), r) || Fits(ConfigManager.GetExtraRoomsConfig(), r), r.name);
			}
			if (r.bossRoom != null) bosses++;
		}
		Assert.True(ducts > 0);
		Assert.Equal(7, bosses);
		Assert.DoesNotContain(null, GameManager.instance.passRoomDatas);
		Assert.DoesNotContain(null, GameManager.instance.safeRoomDatas);
		Assert.False(map.gameObject.activeSelf);
		AssertStopsOnlyAt(log, BaseRoomStops);
	}

	static bool Inside(RoomData r, int x, int y, int ring)
	{
		return x >= r.posX - ring && x < r.posX + r.width + ring && y >= r.posY - ring && y < r.posY + r.height + ring;
	}

	[Fact]
	public void EachNewHouseKeepsRoomsApartWithDoorsOnTheirBordersAndRedrawsTheMinimap()
	{
		StartGame();
		LoadSlot();
		BuildHouse();

		for (int night = 0; night < 50; night++) {
			Map.instance.Restart();
			StandIn.Frame();
			List<RoomData> rooms = Walk(Map.instance.baseRoom);
			Assert.Equal(MinimapRooms(), rooms.Count);
			foreach (RoomData r in rooms) {
				if (r is VentilationData) continue;
				foreach (DoorData d in r.doors) Assert.True(Inside(r, d.posX, d.posY, 1) && !Inside(r, d.posX, d.posY, 0), r.name + " door " + d.posX + "," + d.posY);
				foreach (RoomData o in rooms) {
					if (o == r || o is VentilationData) continue;
					Assert.False(o.posX < r.posX + r.width + 1 && r.posX < o.posX + o.width + 1 && o.posY < r.posY + r.height + 1 && r.posY < o.posY + o.height + 1, r.name + " touches " + o.name);
				}
			}
		}
		AssertStopsOnlyAt(log, BaseRoomStops);
	}

	[Fact]
	public void BossRoomsSkipHuntedBossesAndLateInTheQuestTheMothersRoomShowsOnTheMinimap()
	{
		StartGame();
		LoadSlot();
		JsonData main = ConfigManager.InventoryPlayerConfig["quest"]["main"];
		main["huntedBosses"]["TheFortress"] = 1;
		main["index"] = 19;
		BuildHouse();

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
		AssertStopsOnlyAt(log, BaseRoomStops);
	}
}
