using UnityEngine;
using Xunit;

public class BackpackTests : NightTest
{
	[Fact]
	public void MaterialsFillTheBagSlotsInStacksOfTenTheInventoryKeyShowsThemPausedAndTheMapKeyOpensTheFullMapUnlessLocked()
	{
		StartGame();
		LoadSlot();
		ScenePrefabs.FightRoom("BedRoom");
		ScenePrefabs.Character();
		EconomyTest.StartQuests();
		CharBagUI bag = ScenePrefabs.Backpack(6);
		MiniMap map = ScenePrefabs.FullMap();
		GameManager gm = GameManager.instance;

		// The character's 4 bag slots: stacks of 10, then no slot left for another material.
		for (int i = 0; i < 31; i++) Assert.True(gm.AddMaterialToBackpack("Wood"));
		Assert.False(gm.AddMaterialToBackpack("Screw"));
		Assert.Equal("[{\"Wood\":{\"quantity\":10}},{\"Wood\":{\"quantity\":10}},{\"Wood\":{\"quantity\":10}},{\"Wood\":{\"quantity\":1}}]", ConfigManager.instance.backpackData["slots"].ToJson());
		Assert.Equal("4/4", bag.slotText.text);

		Tap(KeyCode.Tab);
		Assert.True(bag.slotsGroup.activeSelf);
		Assert.Equal(0, Time.timeScale);
		Assert.Equal("1", bag.slots[3].transform.Find("Label").GetComponent<UILabel>().text);
		Assert.False(bag.slots[4].gameObject.activeSelf);
		Assert.Equal("Wood", bag.materialName.text);
		Tap(KeyCode.I);
		Assert.False(bag.slotsGroup.activeSelf);
		Assert.Equal(1, Time.timeScale);

		// The full map shows the quest board again (faded 5 s after the quests' start); the backpack waits until it closes.
		StandIn.Run(6);
		Tap(KeyCode.M);
		Assert.True(gm.showingFillMiniMap);
		Assert.Equal(0, Time.timeScale);
		Assert.Same(gm.fullMiniMapGroup, map.transform.parent);
		Assert.Equal(1, gm.questBoard.GetComponent<UIPanel>().alpha);
		Tap(KeyCode.Tab);
		Assert.False(bag.slotsGroup.activeSelf);
		Tap(KeyCode.M);
		Assert.False(gm.showingFillMiniMap);
		Assert.Equal(1, Time.timeScale);

		// A lock (a talk, a cut-scene) that the controller has taken up by the next frame.
		CharController.instance.IncreaseLockControllerCount();
		StandIn.Frame();
		Tap(KeyCode.M);
		Assert.False(gm.showingFillMiniMap);
		CharController.instance.DecreaseLockControllerCount();
		StandIn.Frame();
		AssertNoException();
	}
}
