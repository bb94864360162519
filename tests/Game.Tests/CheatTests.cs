using LitJson;
using UnityEngine;
using Xunit;

public class CheatTests : GameTest
{
	[Fact]
	public void OnceARoomIsGeneratedF3AddsKeysAndTheCharactersCountersAndF4LoadsTheCheatInventory()
	{
		StartGame();
		LoadSlot();
		MapTests.BuildHouse();
		GameManager gm = GameManager.instance;
		gm.keyCountUpParticle = new GameObject("KeyCountUp").AddComponent<ParticleSystem>();
		new GameObject("CheatManager").AddComponent<CheatManager>().instructionGroup = new GameObject("Instructions");
		StandIn.Frame();
		int keys = gm.keyCount;
		JsonData slot = ConfigManager.InventoryPlayerConfig;

		RoomGen.generateComplete = false;
		Tap(KeyCode.F3);
		Tap(KeyCode.F4);
		Assert.Equal(keys, gm.keyCount);
		Assert.DoesNotContain("USING CHEAT INVENTORY", log);

		// No room finishes generating here (job 6 stops before the end), so the test opens the gate as a finished room leaves it.
		RoomGen.generateComplete = true;
		Tap(KeyCode.F3);
		Assert.Equal(keys + 100, gm.keyCount);
		LifeUnit life = Character.instance.lifeUnit;
		Assert.True(life.healthMax == 1000000 && life.health == 1000000 && life.manaMax == 1000 && life.mana == 1000);
		Assert.True(Character.instance.JumpCountMax == 20 && Character.instance.DashCountMax == 3);

		Tap(KeyCode.F4);
		JsonData cheat = ConfigManager.loadConfig("inventoryPlayerCheat");
		foreach (string type in cheat["inventory"].Keys) Assert.Equal(cheat["inventory"][type].ToJson(), slot["inventory"][type].ToJson());
		Assert.Equal(cheat["craftables"].ToJson(), slot["craftables"].ToJson());
		Assert.True((int)slot["gold"] == 1000000 && (int)slot["backpack"]["gold"] == 10000);
		// The character's equipment stats come from CharacterEquipment.Start, which runs once the night shows the character
		// (its rig is not here): F3 stops at them (before the backpack gold), F4 at refreshing the equipment.
		MapTests.AssertStopsOnlyAt(log, "Room.InitBoundColliders", "Room.InitBaseRoom", "CheatManager.Update", "CharacterEquipment.GetTotalHealth");
	}
}
