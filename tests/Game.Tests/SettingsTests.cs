/*
 * Drives the game through simulated keys to check that settings persist and that controls can be
 * rebound. OpenSettings waits out the input lock before any key is sent. Answers reports whether
 * an action saw a button-down for one key press.
 */
using UnityEngine;
using Xunit;

public class SettingsTests : GameTest
{
	/// <summary>The settings screen opened, on the controls.</summary>
	static FormSettings OpenSettings()
	{
		UIScene.Build();
		UIScene.SettingScreen();
		UIScene.Open(SCREEN.Setting);
		// Rendering a list sets the controller mode, which locks the keys for half a second.
		StandIn.Run(0.6f);
		return ScreenSetting.instance.formSettings;
	}

	static bool Answers(KeyCode key, string action)
	{
		StandIn.Press(key);
		StandIn.Frame();
		bool down = KeyManager.GetButtonDown(action);
		// Releasing the key and running one more frame means the next call starts with every key
		// up.
		StandIn.Release(key);
		StandIn.Frame();
		return down;
	}

	static void HoldResetKey(float seconds)
	{
		StandIn.Press(KeyCode.Backspace);
		StandIn.Run(seconds);
		StandIn.Release(KeyCode.Backspace);
		StandIn.Frame();
	}

	[Fact]
	public void AChangedSettingIsSavedWhenTheFormClosesAndKeptAtTheNextStart()
	{
		StartGame();
		FormSettings form = OpenSettings();
		Tap(KeyCode.M);
		StandIn.Run(0.6f);
		Tap(KeyCode.DownArrow);
		Tap(KeyCode.RightArrow);
		Assert.Equal(1, (int)ConfigManager.OptionsConfig["settings"]["Window Mode"]["value"]);
		// Deactivating the form closes it, which is what saves the setting that the second
		// StartGame reads back.
		form.gameObject.SetActive(false);
		StandIn.Reset();

		StartGame();

		AssertNoException();
		Assert.Equal(1, (int)ConfigManager.OptionsConfig["settings"]["Window Mode"]["value"]);
	}

	[Fact]
	public void AKeyTypedOnAToggledRowAnswersForItsActionAUsedOneSwapsOnceAcceptedAndHoldingTheResetKeyTwoSecondsRestoresThem()
	{
		StartGame();
		OpenSettings();
		for (int i = 0; i < 4; i++) Tap(KeyCode.DownArrow);
		// Space toggles the row four steps down, and K typed on it becomes Jump's key.
		Tap(KeyCode.Space);
		Tap(KeyCode.K);
		// The row closes two frames after the key.
		StandIn.Frames(2);
		for (int i = 0; i < 8; i++) Tap(KeyCode.DownArrow);
		Tap(KeyCode.K);
		Tap(KeyCode.UpArrow);
		Assert.Equal("UpArrow is already used by Up. Swap?", FormPopUp.instance.label.text);
		// K accepts the swap, so Look Above takes UpArrow and Up takes PageUp, as the asserts
		// show.
		Tap(KeyCode.K);
		StandIn.Frames(2);
		// Closed, so that the keys below toggle no row.
		Tap(KeyCode.I);
		Assert.True(Answers(KeyCode.K, "Jump"));
		Assert.False(Answers(KeyCode.Space, "Jump"));
		Assert.True(Answers(KeyCode.UpArrow, "Look Above"));
		Assert.True(Answers(KeyCode.PageUp, "Up"));

		// Holding for 1.5 seconds falls short of two, so the binding stays; 2.1 seconds restores
		// the defaults.
		HoldResetKey(1.5f);
		Assert.True(Answers(KeyCode.K, "Jump"));
		HoldResetKey(2.1f);

		AssertNoException();
		Assert.Equal("Space", (string)ConfigManager.OptionsConfig["controls"]["Jump"][0]);
		Assert.True(Answers(KeyCode.Space, "Jump"));
		Assert.False(Answers(KeyCode.K, "Jump"));
	}
}
