using UnityEngine;
using Xunit;

public class LevelEditorTests : NightTest
{
	[Fact]
	public void WithTheLevelEditorOnTheNightBuildsOneStaticEditorRoomOfItsSizeWithNoBaseConstructionOrRaidCheck()
	{
		StartGame();
		GameManager gm = GameManager.instance;
		// The inspector's flag, and the editor's room size on the GameManager object.
		gm.levelEditor = true;
		LevelEditor editor = gm.gameObject.AddComponent<LevelEditor>();
		editor.roomWidth = 6;
		editor.roomHeight = 2;
		SaveSlotTests.OpenSlotScreen();
		ScenePrefabs.Night();
		StandIn.Run(0.2f);

		Tap(KeyCode.Space);
		StandIn.Run(3);

		// One room, with no doors: the minimap holds its icon group and the Editor room alone.
		RoomData room = Map.instance.baseRoom;
		Assert.True(room.name == "Editor" && room.isStatic && room.width == 6 && room.height == 2);
		Assert.Empty(room.doors);
		Transform minimap = gm.miniMap.roomsGroup;
		Assert.Equal(2, minimap.childCount);
		Assert.Equal("Editor", minimap.GetChild(1).name);
		// Built from the Editor blocks at its size in blocks, with no portals.
		Assert.Same(room, Room.instance.roomData);
		Assert.Equal(new Vector2(60, 20), Room.instance.size);
		Assert.NotNull(Room.instance.transform.Find("Editor(Clone)"));
		Assert.Empty(Room.instance.portals);
		// The base's build (its construction, the night's raid check) did not run.
		Assert.Empty(gm.constructionManager.listBuildingPos);
		Assert.False(gm.constructionManager.enabled);
		Assert.False(RoomGen.generateComplete);
		AssertNoException();
	}
}
