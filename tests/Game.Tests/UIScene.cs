using UnityEngine;
using static GameTest;

/// <summary>
/// The UI part of the "game" scene that host/ leaves out (its first screen is a prefab not written
/// here): UI Root with GUIManager and what its Awake, Start and Update read, the cameras, the
/// character's controller, the loading screen, the pause menu and the prefabs of the popup and the key
/// images. Built after StartGame, as GUIManager.Start reads the configs. The screens' prefabs are built
/// by the helpers below, and Open shows one.
/// </summary>
static class UIScene
{
	public static GUIManager Build()
	{
		// Static across scenes: the start screen is a prefab built only where a test opens it.
		GUIManager.isMainMenuOpenOnStart = false;
		Resources.Load<GameObject>("GUI/ButtonImage").AddComponent<UISprite>();
		GameObject popup = Resources.Load<GameObject>("GUI/FormPopUp");
		FormPopUp form = popup.AddComponent<FormPopUp>();
		form.label = Add<UILabel>(popup, "Label");
		form.btnAccept = Button(popup, "Jump");
		form.btnCancel = Button(popup, "Technique");

		// Their Start and Update follow the character and play music and effects: not on these jobs.
		// The camera's dim effect (blur and tint, with their tweens) fades with the menu background.
		GameObject camera = new GameObject("Main Camera");
		camera.AddComponent<Camera>();
		camera.AddComponent<NoiseEffect>();
		CameraController cameraController = camera.AddComponent<CameraController>();
		cameraController.enabled = false;
		// The start screen sets the tint; the night's board dims through the others.
		cameraController.depth = camera.AddComponent<DepthOfFieldScatter>();
		cameraController.tintColor = camera.AddComponent<TintColorEffect>();
		cameraController.tweenBlurCam = camera.AddComponent<TweenBlurCam>();
		cameraController.tweenTintColor = camera.AddComponent<TweenTintColorEffect>();
		SoundManager sound = new GameObject("SoundManager").AddComponent<SoundManager>();
		sound.enabled = false;
		sound.sfxGroup = Child(sound.gameObject, "SFX").transform;
		// Music is off: its source is inactive (the volume settings still reach it).
		GameObject music = Child(sound.gameObject, "Music");
		music.SetActive(false);
		sound.themeMusic = sound.amMusics = new AudioSource[] { music.AddComponent<AudioSource>() };
		music.AddComponent<AudioVolume>().audioSource = sound.themeMusic[0];

		GameObject background = new GameObject("UI Root Background");
		GameObject container = Child(background, "BackgroundContainer");
		container.AddComponent<KeepPosition>();
		Add<UISprite>(container, "FloorBG");
		Add<UISprite>(container, "BackgroundDim").gameObject.AddComponent<TweenAlpha>();

		// The full map, closed (back keys look at it first).
		GameManager.instance.largeMiniMap = new GameObject("LargeMiniMap");
		GameManager.instance.largeMiniMap.SetActive(false);

		GameObject root = new GameObject("UI Root");
		root.SetActive(false);
		root.AddComponent<UIRoot>();
		GUIManager gui = Add<GUIManager>(root, "GUIManager");
		gui.rootSize = Add<UIWidget>(root, "RootSize");
		Add<UICamera>(root, "Camera").gameObject.AddComponent<MotionBlur>();
		gui.miniMaps = new GameObject[] { Child(root, "MiniMap") };
		gui.miniMapBoard = Child(root, "MiniMapBoard");
		gui.screenContainer = Child(root, "Screens");
		gui.popupContainer = Child(root, "Popups");
		gui.selectionIndicator = Add<UIWidget>(root, "Selection");
		gui.selectionIndicatorGuide = Add<UIWidget>(root, "SelectionGuide");
		gui.listMenu = Add<ListBase>(root, "ListMenu");
		gui.listMenu.itemPrefab = Row();
		Add<UIGrid>(gui.listMenu.gameObject, "Grid");
		gui.btnResume = Button(root, "Technique");
		gui.labelMenuLeft = Add<UILabel>(root, "MenuLeft");
		gui.labelMenuRight = Add<UILabel>(root, "MenuRight");
		gui.charRotateHit = Add<UIWidget>(root, "CharRotateHit");
		gui.miniMapDragHit = Add<UIWidget>(root, "MiniMapDragHit");
		gui.bhi = Add<ButtonHoldIndicator>(root, "ButtonHold");
		gui.bhi.label = Add<UILabel>(gui.bhi.gameObject, "Label");
		gui.bhi.progBar = Add<CircularProgressBar>(gui.bhi.gameObject, "Progress");
		gui.bhi.progBar.bar = gui.bhi.progBar.gameObject.AddComponent<UISprite>();
		gui.bhi.gameObject.SetActive(false);
		// The loading screen's own Start plays the intro video: only ShowLoading is on these jobs.
		gui.cutSceneScreen = Add<CutSceneScreen>(root, "CutSceneScreen");
		gui.cutSceneScreen.enabled = false;
		gui.cutSceneScreen.loadingGroup = Child(gui.cutSceneScreen.gameObject, "Loading");
		gui.cutSceneScreen.blackScreen = Add<UISprite>(gui.cutSceneScreen.gameObject, "Black");
		gui.cutSceneScreen.blackScreen.gameObject.AddComponent<TweenAlpha>();
		GameObject characterCamera = Child(root, "FormCharacterCamera");
		Add<Camera>(characterCamera, "Camera");
		characterCamera.AddComponent<FormCharacterCamera>();

		GameObject character = new GameObject("Character");
		character.AddComponent<Character>().enabled = false;
		character.AddComponent<CharController>();
		root.SetActive(true);
		StandIn.Frame();
		// As Character.Start does (its meshes and animator are art, not here).
		character.SetActive(false);
		return gui;
	}

	/// <summary>
	/// Opens a screen as the menus do (the start screen as GUIManager.showStartMenu), with Character.instance
	/// as the character's Start sets it in the scene: a screen turns the character's preview to it.
	/// </summary>
	public static void Open(SCREEN screen)
	{
		Character.instance = CharController.instance.GetComponent<Character>();
		if (screen == SCREEN.Start) GUIManager.instance.showStartMenu();
		else GUIManager.instance.showScreen(screen);
	}

	/// <summary>A menu row's prefab: the list item with its label.</summary>
	public static GameObject Row()
	{
		GameObject row = StandIn.NewPrefab("ListItem");
		row.AddComponent<ListItem>().label = Add<UILabel>(row, "Label");
		return row;
	}

	/// <summary>The slot screen's prefab (GUI/Screens/ScreenGameSlot): the list of slots with its item, the delete key's prompt.</summary>
	public static void SlotScreen()
	{
		GameObject item = StandIn.NewPrefab("ListItemGameSlot");
		item.AddComponent<UIWidget>();
		item.AddComponent<TweenAlpha>();
		ListItemGameSlot slot = item.AddComponent<ListItemGameSlot>();
		slot.icon = Add<UISprite>(item, "Icon");
		slot.nightText = Add<UILabel>(item, "Night");
		slot.nightLabel = Add<UILabel>(item, "NightLabel");
		slot.dateText = Add<UILabel>(item, "Date");
		slot.slotText = Add<UILabel>(item, "Slot");
		slot.dataCorrutedText = Add<UILabel>(item, "Corrupted");
		slot.dataCorrutedText.gameObject.SetActive(false);

		GameObject go = Resources.Load<GameObject>("GUI/Screens/ScreenGameSlot");
		ScreenGameSlot screen = go.AddComponent<ScreenGameSlot>();
		screen.listMenu = Add<ListBase>(go, "List");
		screen.listMenu.itemPrefab = item;
		Add<UIGrid>(screen.listMenu.gameObject, "Grid");
		screen.saveTypeText = Add<UILabel>(go, "SaveType");
		screen.deleteBtn = Button(go, "Attack").gameObject;
		screen.selectGroup = Child(go, "Select");
	}

	/// <summary>
	/// The settings screen's prefab (GUI/Screens/ScreenSetting): its form with the lists of controls and
	/// settings, whose keys go to the form, the control-type picker, the key prompts; and the key images'
	/// atlas the rebinding reads (art: blank, a sprite per key name).
	/// </summary>
	public static void SettingScreen()
	{
		GameObject controlRow = StandIn.NewPrefab("ListItemText3");
		ListItemText3 control = controlRow.AddComponent<ListItemText3>();
		control.label = Add<UILabel>(controlRow, "Label");
		control.labelValue = Add<UILabel>(controlRow, "Value");
		control.labelValue.gameObject.AddComponent<TweenAlpha>();
		control.labelValue2 = Add<UILabel>(controlRow, "Value2");
		control.labelValue2.gameObject.AddComponent<TweenAlpha>();
		GameObject row = StandIn.NewPrefab("ListSettingsItem");
		ListSettingsItem item = row.AddComponent<ListSettingsItem>();
		item.labelValue = Add<UILabel>(row, "Value");
		item.labelValue.gameObject.AddComponent<TweenAlpha>();
		item.checkBox = Add<GUICheckBox>(row, "CheckBox");
		item.checkBox.gameObject.AddComponent<UISprite>();
		item.checkBox.gameObject.AddComponent<TweenAlpha>();

		GameObject screen = Resources.Load<GameObject>("GUI/Screens/ScreenSetting");
		ScreenSetting setting = screen.AddComponent<ScreenSetting>();
		setting.hintLabel = Add<UILabel>(screen, "Hint");
		FormSettings form = setting.formSettings = Add<FormSettings>(screen, "FormSettings");
		GameObject go = form.gameObject;
		form.listControls = List(form, "Controls");
		form.listControls.itemPrefab = controlRow;
		form.listSettings = List(form, "Settings");
		form.listSettings.itemPrefab = row;
		form.siControlType = Add<SlideItem>(go, "ControlType");
		form.siControlType.labelLabel = Add<UILabel>(form.siControlType.gameObject, "Label");
		form.siControlType.labelValue = Add<UILabel>(form.siControlType.gameObject, "Value");
		form.siControlType.goSelect = Child(form.siControlType.gameObject, "Select");
		form.mouseInputHit = Add<UIWidget>(go, "MouseInputHit");
		form.label = Add<UILabel>(go, "Label");
		form.btnNext = Button(go, "Map");
		form.btnBack = Button(go, "Inventory");
		form.btnApply = Button(go, "Jump");
		form.btnCancel = Button(go, "Technique");
		form.goSubSelect_Controls = Child(go, "SubSelect");
		form.labelLT = form.labelRT = form.labelLB = form.labelRB = form.labelAnalogLeft = form.labelAnalogRight = form.labelSelect
			= form.labelStart = form.labelA = form.labelB = form.labelX = form.labelY = new UILabel[] { Add<UILabel>(go, "Pad"), Add<UILabel>(go, "Pad") };

		UIAtlas keys = StandIn.NewPrefab("KeyAtlas").AddComponent<UIAtlas>();
		foreach (string name in System.Enum.GetNames(typeof(KeyCode))) {
			UISpriteData sprite = new UISpriteData();
			sprite.name = name;
			keys.spriteList.Add(sprite);
		}
		ConfigManager.instance.keyAtlas = keys;
	}

	static ListBase List(FormSettings form, string name)
	{
		ListBase list = Add<ListBase>(form.gameObject, name);
		Add<UIGrid>(list.gameObject, "Grid");
		list.parent = form;
		list.isKeyHandledOnParent = true;
		return list;
	}

	/// <summary>A key prompt (CustomButton) with the parts its Start and UpdateCurrentKey read.</summary>
	public static CustomButton Button(GameObject parent, string buttonName)
	{
		GameObject go = Child(parent, "Button");
		go.SetActive(false);
		CustomButton button = go.AddComponent<CustomButton>();
		button.buttonName = buttonName;
		button.twScale = go.AddComponent<TweenScale>();
		button.keyCodeLabel = Add<UILabel>(go, "Key");
		button.actionLabel = Add<UILabel>(go, "Action");
		button.circleSprite = Add<UISprite>(go, "Circle");
		button.shadowSprite = Add<UISprite>(go, "Shadow");
		go.SetActive(true);
		return button;
	}
}
