using UnityEngine;
using Xunit;

public class SpawnDoorTests : GameTest
{
	[Fact]
	public void AnArcherSpawnedByTheTowersDoorRidesOnItsPlatform()
	{
		StartGame();
		GameObject room = new GameObject("Room");
		room.SetActive(false);
		Room.instance = room.AddComponent<Room>();
		GameObject archer = Resources.Load<GameObject>("Enemies/Archer");
		archer.AddComponent<BoxCollider2D>();
		archer.AddComponent<EnemyMovement>();

		GameObject top = new GameObject("ArcherTop");
		top.SetActive(false);
		ArcherTop archerTop = top.AddComponent<ArcherTop>();
		archerTop.followFlatform = top.AddComponent<FollowFlatform>();
		archerTop.followFlatform.enabled = false;
		GameObject door = new GameObject("SpawnDoor");
		door.transform.parent = top.transform;
		SpawnDoor spawnDoor = archerTop.archerSpawner = door.AddComponent<SpawnDoor>();
		spawnDoor.enemyName = "Archer";
		spawnDoor.spawnNumber = 1;
		spawnDoor.spawnTime = new float[] { 0, 0 };
		spawnDoor.spawnPos = door.transform;
		top.SetActive(true);
		StandIn.Frame();
		archerTop.Active(TowerComponentLevel.Top);
		StandIn.Frame();

		AssertNoException();
		GameObject spawned = Assert.Single(archerTop.followFlatform.followObjects);
		Assert.Equal("Archer", spawned.name);
	}
}
