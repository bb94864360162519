using UnityEngine;
using static GameTest;

/// <summary>
/// The UI part of the "game" scene that host/ leaves out (its first screen is a prefab not written
/// here): UI Root with GUIManager and what its Awake, Start and Update read, the cameras, the
/// character's controller, the loading screen and the prefabs of the popup and the key images.
/// Built after StartGame, as GUIManager.Start reads the configs.
/// </summary>
static class UIScene
{
	public static GUIManager Build()
	{
		// Static across scenes: the start screen is a prefab not written here, and a loading that an
		// earlier test left unfinished would keep the keys locked.
		GUIManager.isMainMenuOpenOnStart = false;
		GUIManager.hotLock = false;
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
		cameraController.depth = camera.AddComponent<DepthOfFieldScatter>();
		cameraController.tintColor = camera.AddComponent<TintColorEffect>();
		cameraController.tweenBlurCam = camera.AddComponent<TweenBlurCam>();
		cameraController.tweenTintColor = camera.AddComponent<TweenTintColorEffect>();
		SoundManager sound = new GameObject("SoundManager").AddComponent<SoundManager>();
		sound.enabled = false;
		sound.sfxGroup = Child(sound.gameObject, "SFX").transform;

		GameObject background = new GameObject("UI Root Background");
		GameObject container = Child(background, "BackgroundContainer");
		container.AddComponent<KeepPosition>();
		Add<UISprite>(container, "FloorBG");
		Add<UISprite>(container, "BackgroundDim").gameObject.AddComponent<TweenAlpha>();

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
