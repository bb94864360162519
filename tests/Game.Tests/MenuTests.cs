using System.IO;
using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
	/// <summary>
	/// The start screen's prefab (GUI/Screens/ScreenStart): its dim, its list of rows and the version
	/// label; and the screens its rows open.
	/// </summary>
	static void StartScreen()
	{
		GameObject go = Resources.Load<GameObject>("GUI/Screens/ScreenStart");
		ScreenStart screen = go.AddComponent<ScreenStart>();
		screen.backgroundDim = Add<UISprite>(go, "BackgroundDim");
		screen.listMenu = Add<ListBase>(go, "List");
		screen.listMenu.itemPrefab = UIScene.Row();
		Add<UIGrid>(screen.listMenu.gameObject, "Grid");
		screen.labelVersion = Add<UILabel>(go, "Version");
		UIScene.SlotScreen();
		UIScene.SettingScreen();
	}

	[Fact]
	public void TheStartMenuOpensTheSlotScreenAndTheSettingsAndExitQuitsTheGame()
	{
		StartGame();
		StartScreen();
		GUIManager gui = UIScene.Build();
		UIScene.Open(SCREEN.Start);
		// The rows in order; Space picks the selected first row, Start Game.
		Assert.Equal(new[] { "Start Game", "Options", "Exit" }, ScreenStart.instance.listMenu.items.ConvertAll(i => i.label.text));

		Tap(KeyCode.Space);
		Assert.Equal(SCREEN.GameSlot, gui.currentScreenName);
		Tap(KeyCode.I);
		Assert.Equal(SCREEN.Start, gui.currentScreenName);
		// DownArrow moves to Options before Space opens it.
		Tap(KeyCode.DownArrow);
		Tap(KeyCode.Space);
		Assert.Equal(SCREEN.Setting, gui.currentScreenName);
		Assert.Same(ScreenSetting.instance.formSettings, gui.selectedForm);
		Assert.False(StandIn.quit);
		// The form sets the controller mode, which locks the keys for half a second.
		StandIn.Run(0.6f);
		Tap(KeyCode.I);
		Tap(KeyCode.DownArrow);
		Tap(KeyCode.DownArrow);
		Tap(KeyCode.Space);

		AssertNoException();
		Assert.True(StandIn.quit);
	}

	[Fact]
	public void APagedListSelectingTheRowPastItsPageShowsTheNextPageWithThatRowSelectedAndMarked()
	{
		StartGame();
		UIScene.Build();
		// A list of two rows a page, with its selection marker, as a prefab may set it.
		ListBase list = Add<ListBase>(GUIManager.instance.gameObject, "List");
		list.isPagedList = true;
		list.itemsPerPage = 2;
		list.itemPrefab = UIScene.Row();
		Add<UIGrid>(list.gameObject, "Grid");
		list.goSelect = Child(list.gameObject, "Select");
		StandIn.Frame();
		list.renderListFromLabels("Start Game", "Options", "Exit");
		// Index 1, Options, is the last row of page one; selectNext moves to index 2, the first
		// row of page two, so items[0] shows Exit.
		list.selectedIndex = 1;

		Assert.True(list.selectNext());
		Assert.Equal(2, list.selectedIndex);
		Assert.Equal("Exit", list.items[0].label.text);
		Assert.True(list.goSelect.activeSelf);
		Assert.Equal(list.items[0].transform.position, list.goSelect.transform.position);
		AssertNoException();
	}

	[Fact]
	public void ThePauseMenusQuitLeavesTheSlotFileOnNoAndOnYesSavesTheSlotAndLoadsTheGameSceneAgain()
	{
		StartGame();
		LoadSlot(1);
		// The file is read before gold changes, so the No answer can be checked byte for byte.
		string file = Path.Combine(dataPath, "inventoryPlayer_1");
		byte[] saved = File.ReadAllBytes(file);
		UIScene.Build();
		ConfigManager.InventoryPlayerConfig["gold"] = 77;
		ConfigManager config = ConfigManager.instance;

		// Two DownArrows reach the pause menu's third row, the quit.
		Tap(KeyCode.P);
		Tap(KeyCode.DownArrow);
		Tap(KeyCode.DownArrow);
		Tap(KeyCode.Space);
		Assert.Equal("Quit to the menu?", FormPopUp.instance.label.text);
		Tap(KeyCode.I);
		Assert.Equal(saved, File.ReadAllBytes(file));
		Tap(KeyCode.Space);
		Tap(KeyCode.Space);
		StandIn.Frame();

		AssertNoException();
		Assert.True(GUIManager.isMainMenuOpenOnStart);
		// A new ConfigManager means the game scene was loaded again; reloading slot 1 then reads
		// 77, so Yes saved the slot.
		Assert.NotSame(config, ConfigManager.instance);
		LoadSlot(1);
		Assert.Equal(77, (int)ConfigManager.InventoryPlayerConfig["gold"]);
	}
}
