using System.Collections.Generic;
using LitJson;
using UnityEngine;
using Xunit;

public class RoomGenTests : GameTest
{
	/// <summary>
	/// TestManager's scene in the night's house: its room (the room's parts and TestManager) at the far
	/// right of the map, level 0, with the given doors, and what the room's generation reads.
	/// </summary>
	RoomGen TestScene(int width, params int[] doors)
	{
		StartGame();
		LoadSlot();
		ScenePrefabs.BuildHouse();
		ScenePrefabs.RoomContents();

		RoomData data = new RoomData("LivingRoom") { posX = 500, width = width, height = 3 };
		data.InitHorizontalLayerY();
		for (int i = 0; i < doors.Length; i += 2) {
			RoomData next = new RoomData("BedRoom") { posX = 500 + doors[i], posY = doors[i + 1] };
			data.doors.Add(new DoorData { posX = 500 + doors[i], posY = doors[i + 1], from = data, to = next });
		}
		GameObject go = new GameObject("LivingRoom");
		go.SetActive(false);
		ScenePrefabs.RoomParts(go).roomData = data;
		RoomGen gen = go.GetComponent<RoomGen>();
		go.AddComponent<TestManager>().room = gen;
		go.SetActive(true);
		StandIn.Run(0.2f);
		return gen;
	}

	static JsonData Config(GameBlock block)
	{
		return ConfigManager.ObjectBlockConfigLogic[block.name.Replace("(Clone)", "")];
	}

	/// <summary>Every cell of each main layer holds a logic block allowed in the room.</summary>
	static void AssertLayersFilled(RoomGen gen)
	{
		foreach (int row in gen.room.roomData.mainLayerYList) {
			for (int col = 0; col < gen.roomWidth; col++) {
				Assert.True(gen.blocksMap[row, col] != null, "empty cell " + row + "," + col);
				Assert.True(Config(gen.blocksMap[row, col])["allowedRooms"].ContainsString("LivingRoom"));
			}
		}
	}

	[Fact]
	public void TestManagersRoomIsGeneratedFromTheLogicBlocksAndSpaceGeneratesItAgain()
	{
		RoomGen gen = TestScene(8, 8, 0);
		GameBlock[,] first = gen.blocksMap;
		AssertLayersFilled(gen);

		Tap(KeyCode.Space);
		StandIn.Run(0.2f);

		Assert.NotSame(first, gen.blocksMap);
		AssertLayersFilled(gen);
		Assert.Equal("Door", gen.cells[0, 7]);
		Assert.DoesNotContain("Not enough", log);
		AssertNoException();
	}

	[Fact]
	public void BlocksKeepTheirPlacesLaddersJoinTheLayersDoorsGetDoorBlocksAndEachBlockComesOnce()
	{
		// A 4x3 room with a door on each side: left and top on the top layer, right and bottom below.
		RoomGen gen = TestScene(4, -1, 2, 1, 3, 4, 0, 2, -1);
		for (int n = 0; n < 10; n++) {
			Tap(KeyCode.Space);
			StandIn.Run(0.2f);
			AssertLayersFilled(gen);
			HashSet<GameBlock> placed = new HashSet<GameBlock>();
			HashSet<string> names = new HashSet<string>();
			for (int row = 0; row < 3; row++) {
				for (int col = 0; col < 4; col++) {
					GameBlock block = gen.blocksMap[row, col];
					if (block == null || !placed.Add(block)) continue;
					Assert.True(names.Add(block.name), block.name + " twice");
					JsonData at = Config(block)["positionLevel"];
					Assert.False((bool)at["top"] && row != 2 || (bool)at["bottom"] && row != 0 || (bool)at["left"] && col != 0 || (bool)at["right"] && col + (int)Config(block)["width"] != 4, block.name + " at " + row + "," + col);
					// A level 0 room has no difficulty budget for Spikes (difficulty 1).
					Assert.NotEqual("Spikes(Clone)", block.name);
					if (block.ladder) {
						Assert.True(ExtensionMethods.ContainsKey(Config(gen.blocksMap[0, col])["positionLevel"], "connector"));
						Assert.True(ExtensionMethods.ContainsKey(Config(gen.blocksMap[2, col])["positionLevel"], "connector"));
					}
				}
			}
			Assert.True((bool)Config(gen.blocksMap[2, 0])["positionLevel"]["door"] && (bool)Config(gen.blocksMap[2, 1])["positionLevel"]["door"]);
		}
		Assert.DoesNotContain("Not enough", log);
		AssertNoException();
	}
}
