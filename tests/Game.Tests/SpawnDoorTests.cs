/*
 * Each test builds tower parts on inactive objects, wires their fields by hand, then activates
 * them and steps frames with StandIn.Frame before asserting. Inactive building means each
 * component's Awake and Start run only once every field they read is set. Each test starts with
 * StartGame and checks that no exception was logged.
 */
using UnityEngine;
using Xunit;

public class SpawnDoorTests : GameTest
{
	[Fact]
	public void AnArcherSpawnedByTheTowersDoorRidesOnItsPlatform()
	{
		StartGame();
		GameObject room = new GameObject("Room");
		// Left inactive, so the Room's own Awake and Start never run; only the static
		// Room.instance is set.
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
		// With both spawn times zero, the one archer can appear without waiting.
		spawnDoor.spawnTime = new float[] { 0, 0 };
		spawnDoor.spawnPos = door.transform;
		top.SetActive(true);
		StandIn.Frame();
		archerTop.Active(TowerComponentLevel.Top);
		// This second frame lets the spawn happen. The platform must then follow exactly one
		// object, named "Archer".
		StandIn.Frame();

		AssertNoException();
		GameObject spawned = Assert.Single(archerTop.followFlatform.followObjects);
		Assert.Equal("Archer", spawned.name);
	}

	[Fact]
	public void TheArcherTopOfATowerAboveTheOriginEndsItsFallOneBlockLower()
	{
		StartGame();
		GameObject tower = new GameObject("TheTower");
		tower.transform.position = new Vector3(0, 10);
		GameObject top = new GameObject("ArcherTop");
		top.SetActive(false);
		top.transform.parent = tower.transform;
		top.transform.localPosition = new Vector3(0, 3.2f);
		// Zero gravity keeps physics from moving the top, so the test places it by hand.
		top.AddComponent<Rigidbody2D>().gravityScale = 0;
		ArcherTop archerTop = top.AddComponent<ArcherTop>();
		archerTop.followFlatform = top.AddComponent<FollowFlatform>();
		archerTop.followFlatform.enabled = false;
		archerTop.archerSpawner = Add<SpawnDoor>(top, "SpawnDoor");
		top.SetActive(true);
		StandIn.Frame();

		// One block is 3.2 in the tower's space; gravity takes the top a little past its slot.
		archerTop.FallDown();
		StandIn.Frame();
		Assert.True(archerTop.falling);
		Assert.True(archerTop.followFlatform.enabled);
		// Tower at y 10 and top 0.1 below its slot: the landing must be judged in the tower's
		// local space, snapping y to 0, one block (3.2) below the start.
		top.transform.localPosition = new Vector3(0, -0.1f);
		StandIn.Frame();
		Assert.False(archerTop.falling);
		Assert.Equal(0, top.transform.localPosition.y);
		Assert.False(archerTop.followFlatform.enabled);
		AssertNoException();
	}

	[Fact]
	public void ATowerBlocksDamageTriggerOnAChildIsScaledByItsDamageRateOnce()
	{
		StartGame();
		GameObject go = new GameObject("Block");
		go.SetActive(false);
		go.AddComponent<LifeUnit>();
		TowerBlock block = go.AddComponent<TowerBlock>();
		block.damageRate = 2;
		// On a child, where TowerComponent.Start scales it with the block's other triggers.
		block.dmgTrigger = Add<DamageTrigger>(go, "DamageTrigger");
		block.dmgTrigger.damage = 10;
		go.SetActive(true);
		StandIn.Frame();

		// The trigger's damage is 10 × damageRate 2 = 20; 40 would mean it was scaled twice.
		Assert.Equal(20, block.dmgTrigger.damage);
		AssertNoException();
	}
}
