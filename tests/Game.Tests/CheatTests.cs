/*
 * Checks the F3 and F4 cheats of CheatManager. While RoomGen.generateComplete is false, both keys
 * are ignored. Once a room has been generated, F3 raises the key count by 100 and sets the
 * character's counters and backpack gold. F4 then copies the inventoryPlayerCheat config into the
 * slot and rebuilds the equipment from it.
 */
using LitJson;
using UnityEngine;
using Xunit;

public class CheatTests : NightTest
{
	[Fact]
	public void OnceARoomIsGeneratedF3AddsKeysAndTheCharactersCountersAndF4LoadsTheCheatInventory()
	{
		StartGame();
		LoadSlot();
		GameManager gm = GameManager.instance;
		gm.keyCountUpParticle = new GameObject("KeyCountUp").AddComponent<ParticleSystem>();
		new GameObject("CheatManager").AddComponent<CheatManager>().instructionGroup = new GameObject("Instructions");
		JsonData slot = ConfigManager.InventoryPlayerConfig;

		// While the next room is being generated the cheats wait.
		MapTests.OpenTheBaseDoor();
		// Runs at most 200 frames, until opening the door clears generateComplete, so the next
		// taps land while generation is under way.
		for (int i = 0; i < 200 && RoomGen.generateComplete; i++) StandIn.Frame();
		int keys = gm.keyCount;
		Tap(KeyCode.F3);
		Tap(KeyCode.F4);
		Assert.False(RoomGen.generateComplete);
		Assert.Equal(keys, gm.keyCount);
		// The absence of this log line shows that F4 was ignored as well.
		Assert.DoesNotContain("USING CHEAT INVENTORY", log);

		// A second of frames lets the room finish generating.
		StandIn.Run(1);
		Tap(KeyCode.F3);
		Assert.Equal(keys + 100, gm.keyCount);
		LifeUnit life = Character.instance.lifeUnit;
		Assert.True(life.healthMax == 1000000 && life.health == 1000000 && life.manaMax == 1000 && life.mana == 1000);
		Assert.True(Character.instance.JumpCountMax == 20 && Character.instance.DashCountMax == 3);
		JsonData stats = Character.instance.characterEquiment.totalEquipmentStats;
		Assert.True(stats["grapple"].ToInt() == 1 && (int)slot["backpack"]["gold"] == 10000);

		// Cleared here so that the check below shows F4 set it again.
		ConfigManager.dataChanged = false;

		Tap(KeyCode.F4);
		JsonData cheat = ConfigManager.loadConfig("inventoryPlayerCheat");
		foreach (string type in cheat["inventory"].Keys) Assert.Equal(cheat["inventory"][type].ToJson(), slot["inventory"][type].ToJson());
		Assert.Equal(cheat["craftables"].ToJson(), slot["craftables"].ToJson());
		Assert.True((int)slot["gold"] == 1000000 && (int)slot["backpack"]["gold"] == 10000);
		// The equipment refreshed from the cheat inventory, and the slot marked to be saved.
		stats = Character.instance.characterEquiment.totalEquipmentStats;
		// After F4, health max falls back to the base stat and the grapple from F3 is gone.
		Assert.True(life.healthMax == Character.instance.characterStats.health && stats["grapple"].ToInt() == 0 && ConfigManager.dataChanged);
		AssertNoException();
	}
}
