/*
 * Tests for the save-slot screen. OpenSlotScreen builds the UI scene and opens the slot screen;
 * NightTests also calls it. Choose stands in for a tap on a list toggle. The tests then check
 * three things through the slot files under dataPath and through ConfigManager's slot data: a new
 * game is written to an empty slot, an older save is loaded with its missing keys added, and a
 * slot is deleted only after it is confirmed.
 */
using System.Collections;
using System.IO;
using LitJson;
using UnityEngine;
using Xunit;

public class SaveSlotTests : GameTest
{
	/// <summary>
	/// A slot's save is compressed bytes of encrypted JSON, which is how the first test reads it
	/// back.
	/// </summary>
	string SlotFile(int slot) { return Path.Combine(dataPath, "inventoryPlayer_" + slot); }

	/// <summary>The slot screen opened.</summary>
	internal static ScreenGameSlot OpenSlotScreen()
	{
		UIScene.Build();
		UIScene.SlotScreen();
		UIScene.Open(SCREEN.GameSlot);
		return ScreenGameSlot.instance;
	}

	/// <summary>Chooses a slot as the list's toggle does; the loading it starts is the next job's, so its input lock is lifted.</summary>
	static void Choose(ScreenGameSlot screen, int slot)
	{
		screen.onToggleItem_listMenu(slot, -1);
		GUIManager.hotLock = false;
	}

	[Fact]
	public void ChoosingAnEmptySlotWritesANewGameToItAndRemembersIt()
	{
		StartGame();
		ScreenGameSlot screen = OpenSlotScreen();
		Choose(screen, 2);
		// The first choice of an empty slot writes nothing yet; the file appears only when the
		// slot is chosen again after 0.2 s have run.
		Assert.False(File.Exists(SlotFile(2)));
		StandIn.Run(0.2f);

		Choose(screen, 2);

		AssertNoException();
		JsonData saved = JsonMapper.ToObject(Aes.instance.Decrypt(ReadText.DecompressString(File.ReadAllBytes(SlotFile(2)))));
		// A new game is the default inventoryPlayer config, and that same data becomes the live
		// config.
		Assert.Equal(ConfigManager.loadConfig("inventoryPlayer").ToJson(), saved.ToJson());
		Assert.Equal(saved.ToJson(), ConfigManager.InventoryPlayerConfig.ToJson());
		Assert.Equal(2, PlayerPrefs.GetInt("gameSlot", 0));
	}

	[Fact]
	public void ASavedSlotContinuesWithTheKeysOlderSavesLackAndADamagedOneIsShownAsDamaged()
	{
		StartGame();
		// These keys are taken out to stand for an older save; loading must add each one back.
		string[] newKeys = { "equippedVisual", "UsedWeaponType", "UsedEquipmentType", "KilledEnemy", "VisitedRoomType", "CollectedMaterial" };
		JsonData old = ConfigManager.loadConfig("inventoryPlayer");
		old["gold"] = 123;
		old["lastTimePlay"] = new System.DateTime(2024, 3, 17).ToString();
		foreach (string key in newKeys) ((IDictionary)old).Remove(key);
		ConfigManager.saveData(old, "inventoryPlayer", 1);
		// Slot 2 gets encrypted, compressed text that is not complete JSON, so its list item has
		// no data and shows the damaged label.
		File.WriteAllBytes(SlotFile(2), ReadText.CompressString(Aes.instance.Encrypt("{\"gold\": 1")));

		ScreenGameSlot screen = OpenSlotScreen();
		StandIn.Run(0.2f);
		Choose(screen, 1);

		AssertNoException();
		ListItemGameSlot damaged = screen.listMenu.items[2].GetComponent<ListItemGameSlot>();
		Assert.Null(damaged.data);
		Assert.True(damaged.dataCorrutedText.gameObject.activeSelf);
		Assert.False(screen.listMenu.items[1].GetComponent<ListItemGameSlot>().dataCorrutedText.gameObject.activeSelf);
		Assert.Equal("March 17, 2024", screen.listMenu.items[1].GetComponent<ListItemGameSlot>().dateText.text);
		JsonData loaded = ConfigManager.InventoryPlayerConfig;
		Assert.Equal(123, (int)loaded["gold"]);
		foreach (string key in newKeys) Assert.True(loaded.ContainsKey(key), key);
		// equippedVisual is filled from equipped as its own object: the JSON is equal, but the
		// reference is not the same.
		Assert.Equal(loaded["equipped"].ToJson(), loaded["equippedVisual"].ToJson());
		Assert.NotSame(loaded["equipped"], loaded["equippedVisual"]);
	}

	[Fact]
	public void DeletingTheSelectedSlotLeavesItEmptyOnlyOnceConfirmed()
	{
		StartGame();
		LoadSlot(1);
		PlayerPrefs.SetInt("gameSlot", 1);
		ScreenGameSlot screen = OpenSlotScreen();
		Assert.NotNull(ConfigManager.gameSlotsData[1]);

		Tap(KeyCode.J);
		Tap(KeyCode.I);
		Assert.NotEqual(0, new FileInfo(SlotFile(1)).Length);
		Tap(KeyCode.J);
		Tap(KeyCode.Space);

		AssertNoException();
		// Deleting leaves a zero-length file in place rather than removing it.
		Assert.Equal(0, new FileInfo(SlotFile(1)).Length);
		Assert.Null(ConfigManager.gameSlotsData[1]);
		Assert.Null(screen.listMenu.items[1].data);
		Assert.False(screen.deleteBtn.activeSelf);
	}
}
