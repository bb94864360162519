using UnityEngine;
using Xunit;

public class SettingsTests : GameTest
{
	/// <summary>
	/// The settings form as its screen holds it (lists of controls and settings, whose keys go to the
	/// form, the control-type picker, the key prompts), opened on the controls.
	/// </summary>
	static FormSettings OpenSettings()
	{
		GUIManager gui = UIScene.Build();
		GameObject row = StandIn.NewPrefab("ListSettingsItem");
		ListSettingsItem item = row.AddComponent<ListSettingsItem>();
		item.labelValue = Add<UILabel>(row, "Value");
		item.labelValue.gameObject.AddComponent<TweenAlpha>();
		item.checkBox = Add<GUICheckBox>(row, "CheckBox");
		item.checkBox.gameObject.AddComponent<UISprite>();
		item.checkBox.gameObject.AddComponent<TweenAlpha>();

		GameObject go = Child(gui.screenContainer, "FormSettings");
		go.SetActive(false);
		FormSettings form = go.AddComponent<FormSettings>();
		form.listControls = List(form, "Controls");
		form.listSettings = List(form, "Settings");
		form.listSettings.itemPrefab = row;
		form.siControlType = Add<SlideItem>(go, "ControlType");
		form.siControlType.labelLabel = Add<UILabel>(form.siControlType.gameObject, "Label");
		form.siControlType.labelValue = Add<UILabel>(form.siControlType.gameObject, "Value");
		form.siControlType.goSelect = Child(form.siControlType.gameObject, "Select");
		form.mouseInputHit = Add<UIWidget>(go, "MouseInputHit");
		form.label = Add<UILabel>(go, "Label");
		form.btnNext = UIScene.Button(go, "Map");
		form.btnBack = UIScene.Button(go, "Inventory");
		form.btnApply = UIScene.Button(go, "Jump");
		form.btnCancel = UIScene.Button(go, "Technique");
		form.goSubSelect_Controls = Child(go, "SubSelect");
		form.labelLT = form.labelRT = form.labelLB = form.labelRB = form.labelAnalogLeft = form.labelAnalogRight = form.labelSelect
			= form.labelStart = form.labelA = form.labelB = form.labelX = form.labelY = new UILabel[] { Add<UILabel>(go, "Pad"), Add<UILabel>(go, "Pad") };
		go.SetActive(true);
		// Rendering a list sets the controller mode, which locks the keys for half a second.
		StandIn.Run(0.6f);
		return form;
	}

	static ListBase List(FormSettings form, string name)
	{
		ListBase list = Add<ListBase>(form.gameObject, name);
		Add<UIGrid>(list.gameObject, "Grid");
		list.parent = form;
		list.isKeyHandledOnParent = true;
		return list;
	}

	static bool Answers(KeyCode key, string action)
	{
		StandIn.Press(key);
		StandIn.Frame();
		bool down = KeyManager.GetButtonDown(action);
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
		form.gameObject.SetActive(false);
		StandIn.Reset();

		StartGame();

		AssertNoException();
		Assert.Equal(1, (int)ConfigManager.OptionsConfig["settings"]["Window Mode"]["value"]);
	}

	[Fact]
	public void AReboundKeyAnswersForItsActionUntilTheResetKeyIsHeldTwoSeconds()
	{
		StartGame();
		OpenSettings();
		ConfigManager.OptionsConfig["controls"]["Jump"][0] = "K";
		KeyManager.instance.onControlsChange();
		Assert.True(Answers(KeyCode.K, "Jump"));
		Assert.False(Answers(KeyCode.Space, "Jump"));

		HoldResetKey(1.5f);
		Assert.True(Answers(KeyCode.K, "Jump"));
		HoldResetKey(2.1f);

		AssertNoException();
		Assert.Equal("Space", (string)ConfigManager.OptionsConfig["controls"]["Jump"][0]);
		Assert.True(Answers(KeyCode.Space, "Jump"));
		Assert.False(Answers(KeyCode.K, "Jump"));
	}
}
