/*
 * Runs the game's menu layer: full-screen screens, the in-game list menu, stacked forms, the
 * selection highlight, the settings list and keyboard or gamepad routing. Screens load on first
 * use from Resources and are cached. Switching screens slides a shared container and the character
 * camera in step. The counter currentGUIelementCount is shared by the screen and menu code, and
 * its setter dims the camera and pauses time whenever any menu element is open. Awake must run
 * first, because it sets the static instance and the floor tween that later calls use. Start then
 * builds the resolution list, applies every setting and decides between the start menu and
 * resuming play.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using XInputDotNetPure;

public class GUIManager : MonoBehaviour
{
	/// <summary>
	/// Signature of the callback that onFinished_twnMainScreen runs once a screen slide has
	/// finished.
	/// </summary>
	public delegate void OnFinishedTwnMainScreeen();

	/// <summary>
	/// Indexed by the Brightness setting's selected index and multiplied into Color.white for the
	/// NoiseEffect tint. For example, index 3 gives a grey of 0.25. There are 11 entries, so valid
	/// indices are 0 to 10.
	/// </summary>
	public static float[] brightnessColor = new float[]
	{
        0.1f,
		0.15f,
		0.2f,
		0.25f,
		0.3f,
		0.4f,
		0.45f,
		0.5f,
		0.55f,
		0.6f,
		0.65f
	};

	/// <summary>
	/// These statics outlive the scene reload done by Application.LoadLevel("game"), so the next
	/// Start can read them. Start clears each of them once it has acted on it.
	/// </summary>
	public static bool isMainMenuOpenOnStart = true;
	public static bool changedResolution    = false;
	public static bool isNewGameRequested   = false;

	public static int SORTING_ORDER_BULLET = 100;
	public static int SORTING_ORDER_COFFER = 40;

	public static string HEX_TEXT_GOLD      = "ffe345";
	public static string HEX_TEXT_WARNING   = "ff6655";
	public static string HEX_TEXT_HIGHLIGHT = "00ccff";
	public static string HEX_TEXT_SUCCESS   = "33ff33";

	public static Color COLOR_TEXT_HIGHLIGHT 	= new Color(0,0.8f,1);         // "00ccff"; // light blue
	public static Color COLOR_TEXT_MP 			= new Color(0.27058825F, 0.75686276F, 0.98039216F, 1); // light blue
	public static Color COLOR_TEXT_HP 			= new Color(0.0627451F, 0.99607843F, 0.105882354F, 1);
	public static Color COLOR_TEXT_DIMMED		= new Color(0.3f,0.3f,0.3f) ; // grey
	public static Color COLOR_TEXT_RED			= new Color(1f,0.19607843f,0.19607843f) ;
	public static Color COLOR_TEXT_GREEN		= new Color(0.19607843f,1f,0.19607843f) ;
    public static Color COLOR_TEXT_WARNING		= new Color(1, 0.49019608f, 0.21568628f);
    public static Color COLOR_TEXT_WHITE		= new Color(1, 1, 1);

    /// <summary>
    /// Shared length of the screen slide, the character camera slide and the floor background fade
    /// set up in Awake.
    /// </summary>
    public static float screenTweenDuration = 0.3f;

    /// <summary>
    /// Each entry is split on 'x' into width and height. Start offers an entry only if it fits
    /// within a resolution that Screen.resolutions reports.
    /// </summary>
    private static string[] supportedResolutions = new string[]
    {
        "800x600",
        "1024x768",
        "1152x864",
        "1280x720",
        "1280x768",
        "1280x800",
        "1280x960",
        "1280x1024",
        "1360x768",
        "1366x768",
        "1680x720",
        "1600x900",
        "1600x1024",
        "1680x1050",
        "1920x1080",
        "1920x1200",
        "2560x1080",
        "2560x1440",
        "2560x1600",
        "3440x1440",
        "3840x2160",
        "5120x2160"
    };

    /// <summary>
    /// Hidden by showScreen and shown again by hideScreen and updateControlLabels, so it is visible
    /// only while no screen is open.
    /// </summary>
    public CustomButton btnResume;
    /// <summary>
    /// Set when the player confirms ending the night in onAnswerEndNight.
    /// </summary>
    public bool endingNight;
    public UISprite screenFloorBackground;
    public static GameObject baseTemp;

    public UIWidget charRotateHit;
    public UIWidget miniMapDragHit;

    public UILabel labelMenuLeft;
    public UILabel labelMenuRight;

    public GameObject tooltipContainer;
    public GameObject tooltipContainerScreen;
    public CutSceneScreen cutSceneScreen;

    /// <summary>
    /// Found in Awake; rootSize is anchored to it with zero margins so that it matches the root's
    /// size.
    /// </summary>
    public static UIRoot root;
	public UIWidget rootSize;

	public UIAtlas atlasBlueprint;
	public UIAtlas atlasAvatar;
	public UIAtlas atlasIcon;
	public UIAtlas atlasShared;
	public UIAtlas atlasSkill;
	public UIAtlas atlasWeapon;
	public UIAtlas atlasArmor;
	public UIAtlas atlasTool;

    public UISprite listMenuBackground;
    public TweenAlpha twnAlpha_listMenuBackground;

    public GameObject cofferItemParticle;
	public float oriFixedDeltaTime;

	public GameObject floatingLabels;
	public GameObject floatingLabelPrefab;

	public Camera gameCamera;
	public UICamera uiCamera;


	/// <summary>
	/// When this is set, Update offers each key press to its processKey first, and stops there if
	/// that returns true.
	/// </summary>
	private GUIObject _topPriorityKeyProcessor;
	public GUIObject topPriorityKeyProcessor {
		get { 
			return _topPriorityKeyProcessor; 
		}
		set {
			_topPriorityKeyProcessor = value;
		}
	}
	/// <summary>
	/// Labels waiting to be shown one at a time. Update promotes the first non-null entry once
	/// currentOpenLabel is empty.
	/// </summary>
	public List<GameObject> openLabelQueue = new List<GameObject>();
	public ListBase listMenu;
    public ButtonHoldIndicator bhi;

	/// <summary>
	/// Hidden while a screen is open and shown again by hideScreen.
	/// </summary>
	public GameObject currentOpenLabel;
	public GameObject popupContainer;
	public GameObject screenContainer;
	public CharacterEquipment characterEquipment;

	public GameObject[] miniMaps;
	public bool[] miniMapToggle;
    public GameObject miniMapBoard;
    public Transform draggableGroup;

	public MotionBlur motionBlur;

	public bool onMainMenu;
    /// <summary>
    /// Divisor that turns a screen's x offset into the character camera's x offset. For example, a
    /// screen at x = 1800 puts the camera at x = 10.
    /// </summary>
    private float guiOnCharCamRate = 180f;
    public GameObject ratHoleList;
    public GameObject cheatBoard;
    public GameObject clockPref;
    public GameObject goalCountPref;

    /// <summary>
    /// The clock is parented under the in-game bottom anchor and given the starting time as text.
    /// Its scale is reset because setting transform.parent keeps the world scale. The object is
    /// returned inactive, so the caller decides when to show it.
    /// </summary>
    public GameObject InitClock(float time)
    {
        GameObject clockObj = GameObject.Instantiate(clockPref) as GameObject;
        clockObj.transform.parent = UIIngame.instance.bottom;
        clockObj.transform.localScale = Vector3.one;

        clockObj.GetComponent<ChallengeClock>().clockLabel.text = time.ToString();
        clockObj.SetActive(false);
        return clockObj;
    }
    /// <summary>
    /// Works like InitClock, but shows a goal count instead of a time.
    /// </summary>
    public GameObject InitGoals(int number)
    {
        GameObject goalObj = GameObject.Instantiate(goalCountPref) as GameObject;
        goalObj.transform.parent = UIIngame.instance.bottom;
        goalObj.transform.localScale = Vector3.one;

        goalObj.GetComponent<ChallengeGoalsCount>().goalLabel.text = number.ToString();
        goalObj.SetActive(false);
        return goalObj;
    }

	/// <summary>
	/// Returns the cached screen, or loads it from "GUI/Screens/Screen" plus the enum name; for
	/// example, SCREEN.Setting loads "GUI/Screens/ScreenSetting". A new screen is placed at its
	/// oriScreenPos. Unlike showScreen, this does not activate the screen, change the element
	/// counter or move the container.
	/// </summary>
	public ScreenBase getScreen(SCREEN screenName) {
		ScreenBase screen = null;
		if (!screens.ContainsKey(screenName))
		{
			screen = screenContainer.InstantiatePrefab<ScreenBase>(Resources.Load("GUI/Screens/Screen" + screenName) as GameObject, true);
            screen.screenName = screenName;
            screen.transform.localPosition = screen.oriScreenPos;
			screens[screenName] = screen;
		}
		else
		{
			screen = screens[screenName];
		}
        return screen;
	}
	/// <summary>
	/// Screens stay in this cache once loaded; they are only deactivated, never removed.
	/// </summary>
	public Dictionary<SCREEN, ScreenBase> screens = new Dictionary<SCREEN, ScreenBase>();
    /// <summary>
    /// Remembers the selected object of each screen when showScreen leaves it, so that returning to
    /// the screen restores its selection. Created on the first showScreen call.
    /// </summary>
    public Dictionary<SCREEN, GUIObject> lastSelectedGUIObjects;
	public static bool hotLock = false;
    /// <summary>
    /// Update applies this selection and clears it, one frame after it is requested. Until then,
    /// hideSelectionIndicatorIfNeeded leaves the selection alone.
    /// </summary>
    public GUIObject selectOnNextFrameObject;
	
	#region GUIObjects

    public ScreenBase currentScreen;
    public SCREEN currentScreenName;

    /// <summary>
    /// Alpha tween from 0 to 1 built in Awake. PlayForward fades the floor background in and
    /// PlayReverse fades it out.
    /// </summary>
    private TweenAlpha twnMainScreenFloorBG;
    /// <summary>
    /// Opens a screen, or switches to it from the screen already open. It saves the outgoing
    /// screen's selection, hides the minimaps, loads the target if needed, sets the floor and
    /// character camera, updates the element counter and then slides or snaps the container to the
    /// target.
    /// </summary>
    public void showScreen(SCREEN screenName) {
        btnResume.gameObject.SetActive(false);
        if (lastSelectedGUIObjects == null) 
            lastSelectedGUIObjects = new Dictionary<SCREEN, GUIObject>();

        screenFloorBackground.gameObject.SetActive(true);
        SCREEN oldScreenName = SCREEN.Start;

        // The minimap state is saved only when no screen is open, because the lines below hide
        // every minimap. Saving while switching between screens would record them all as hidden,
        // and hideScreen would restore that.
        if (currentScreen == null)
        {
            // store minimap toggle
            for (int i = 0; i < miniMaps.Length; i++)
            {
                miniMapToggle[i] = miniMaps[i].activeSelf;
            }
        }
        // always hide minimap
        for (int i = 0; i < miniMaps.Length; i++)
        {
            miniMaps[i].SetActive(false);
        }
        miniMapBoard.SetActive(false);

        // Despite its name, this becomes true whenever some screen was already open, including a
        // different one.
        bool isSameScreen = false;
        if (currentScreen != null)
        {
            oldScreenName = currentScreenName;
            if (!lastSelectedGUIObjects.ContainsKey(oldScreenName))
            {
                lastSelectedGUIObjects.Add(oldScreenName, selectedGUIObject);
            }
            else
            {
                lastSelectedGUIObjects[oldScreenName] = selectedGUIObject;
            }
            currentScreen.gameObject.SetActive(false);
            isSameScreen = true;
        }

        // Same loading path as getScreen; isNewScreen feeds the counter check below.
        bool isNewScreen = false;
        if (!screens.ContainsKey(screenName))
        {
            ScreenBase screen = screenContainer.InstantiatePrefab<ScreenBase>(Resources.Load("GUI/Screens/Screen" + screenName) as GameObject, true);
            screen.screenName = screenName;
            screen.transform.localPosition = screen.oriScreenPos;
            screens[screenName] = screen;
            isNewScreen = true;
        }

        currentScreenName = screenName;
        currentScreen = screens[screenName];

        // The floor and the rotatable character view appear for screens that need the floor,
        // except the Setting screen opened from the start menu. The camera's yaw follows the
        // character's facing: a positive direction gives -90 and any other gives +90.
        if (currentScreen.isFloorSpriteRequired) {
            if (screenName != SCREEN.Setting || !CameraController.instance.isOnStartMenu) {
                twnMainScreenFloorBG.PlayForward();
                if (FormCharacterCamera.instance != null && !FormCharacterCamera.instance.gameObject.activeSelf) {
                    FormCharacterCamera.instance.gameObject.SetActive(true);
                    FormCharacterCamera.instance.transform.localRotation =  Character.instance.direction > 0 ? Quaternion.Euler(0, -90, 0) : Quaternion.Euler(0, 90, 0);
                    charRotateHit.gameObject.SetActive(true);
                }
            } else {
                twnMainScreenFloorBG.PlayReverse();
                if (FormCharacterCamera.instance != null && FormCharacterCamera.instance.gameObject.activeSelf) {
                    FormCharacterCamera.instance.gameObject.SetActive(false);
                }
            }
        } else {
            twnMainScreenFloorBG.PlayReverse();
            if (FormCharacterCamera.instance != null && FormCharacterCamera.instance.gameObject.activeSelf) {
                FormCharacterCamera.instance.gameObject.SetActive(false);
            }
        }

		// The counter grows only when no screen was open before, so a chain of screen switches
		// counts as one element and hideScreen removes it once. For example, with the list menu
		// open (count 1), opening Settings gives 2, moving on to MonsterCollection leaves 2, and
		// hideScreen brings it back to 1.
		if (isNewScreen || !screens[screenName].gameObject.activeSelf || currentGUIelementCount <= 0) {
			if (!isSameScreen) {
				currentGUIelementCount ++;
			}
        }
        
        screens[screenName].gameObject.SetActive(true);

        if (currentOpenLabel != null) {
            currentOpenLabel.SetActive(false);
        }

        // A saved selection is restored only if it is non-null; otherwise the current selection
        // stays.
        if (lastSelectedGUIObjects.ContainsKey(screenName) && lastSelectedGUIObjects[screenName] != null) {
            selectedGUIObject = lastSelectedGUIObjects[screenName];
        }

        // oldScreenName stays SCREEN.Start when no screen was open. So opening Start from nothing,
        // or reopening the same screen, snaps into place instead of sliding.
        if (oldScreenName != screenName) {

            ScreenBase fromScreen = null;
            if (screens.ContainsKey(oldScreenName)) {
                fromScreen = screens[oldScreenName];
            }

            PlayAnimMainScreen(fromScreen, screens[screenName]);
        } else {
            // The container is moved to the negative of the screen's position so that the screen
            // sits at the origin, and the camera x is set to match using guiOnCharCamRate.
            screenContainer.transform.localPosition = new Vector3 (-currentScreen.transform.localPosition.x, - currentScreen.transform.localPosition.y, 0);
            FormCharacterCamera.instance.cam.transform.localPosition = new Vector3(currentScreen.transform.localPosition.x / guiOnCharCamRate, FormCharacterCamera.instance.cam.transform.localPosition.y, FormCharacterCamera.instance.cam.transform.localPosition.z);
        }
	}
    public OnFinishedTwnMainScreeen onFinishedTwnMainScreen;
    /// <summary>
    /// Turns off the motion blur that PlayAnimMainScreen turned on, then runs the optional finish
    /// callback.
    /// </summary>
    public void onFinished_twnMainScreen() {
        GUIManager.instance.motionBlur.enabled = false;
        if (onFinishedTwnMainScreen != null)
            onFinishedTwnMainScreen();
    }
    /// <summary>
    /// Slides screenContainer from where it is now so that toScreen ends up at x = 0, with y also
    /// going to 0. The TweenPosition is reused if present, and ResetToBeginning restarts it from
    /// the new from value. The camera tween has the same duration, so both move in step.
    /// </summary>
    public void PlayAnimMainScreen(ScreenBase fromScreen, ScreenBase toScreen) {
        GUIManager.instance.motionBlur.enabled = true;
        TweenPosition twnPos = screenContainer.GetOrAddComponent<TweenPosition>();
        twnPos.from = screenContainer.transform.localPosition;
        twnPos.to = new Vector3(-toScreen.oriScreenPos.x, 0, 0);
        twnPos.duration = screenTweenDuration;
        twnPos.ResetToBeginning();
        twnPos.PlayForward();
        EventDelegate.Add(twnPos.onFinished, onFinished_twnMainScreen);

        TweenPosition cameraTween = FormCharacterCamera.instance.cam.gameObject.GetOrAddComponent<TweenPosition>();
        cameraTween.duration = screenTweenDuration;
        cameraTween.from =FormCharacterCamera.instance.cam.transform.localPosition;
        // Only the camera's x changes, to the target screen's x divided by 180; y and z keep their
        // current values.
        cameraTween.to = new Vector3(toScreen.oriScreenPos.x / guiOnCharCamRate, cameraTween.from.y, cameraTween.from.z);
        cameraTween.ResetToBeginning();
        cameraTween.PlayForward();

        SoundManager.Play3dSound(gameObject, "Sounds/SFX/GUI_SFX/UI_select");
    }

    /// <summary>
    /// Reverses showScreen. It closes the current screen, lowers the counter, restores the open
    /// label and the minimaps saved in miniMapToggle, fades the floor out and turns off the
    /// character view.
    /// </summary>
    public void hideScreen() {
        btnResume.gameObject.SetActive(true);

        if (currentScreen != null) {
            // The counter drops only for a screen that was actually active, and only above zero,
            // which matches the single increment made in showScreen.
            if (currentScreen.gameObject.activeSelf && currentGUIelementCount > 0) {
                currentGUIelementCount --;
            }

            currentScreen.gameObject.SetActive(false);
            currentScreen = null;
        }

        selectionIndicator.gameObject.SetActive(false);

        if (currentOpenLabel != null) {
            currentOpenLabel.SetActive(true);
        }

        // restore minimap toggle
        for (int i = 0; i < miniMaps.Length; i++)
        {
            miniMaps[i].SetActive(miniMapToggle[i]);
        }
        miniMapBoard.SetActive(true);

        // The floor is activated first so that its reverse tween can play and fade it out.
        screenFloorBackground.gameObject.SetActive(true);
        twnMainScreenFloorBG.PlayReverse();
        // Resetting to Start makes the next showScreen treat the previous screen as Start.
        currentScreenName = SCREEN.Start;
        FormCharacterCamera.instance.gameObject.SetActive(false);
        charRotateHit.gameObject.SetActive(false);
	}

    /// <summary>
    /// Passing false hides the current screen only when that screen is the start screen; any other
    /// screen stays open.
    /// </summary>
    public void showStartMenu(bool isShown = true) {
		onMainMenu = isShown;
        CameraController.instance.isOnStartMenu = isShown;

		if (isShown) {
			showScreen(SCREEN.Start);
		} else if (currentScreen != null && currentScreen.GetComponent<ScreenStart>() != null) {
			hideScreen();
		}
	}

	/// <summary>
	/// Clearing the selection also locks skills through the selectedGUIObject setter if the
	/// character is active. The time scale is forced back to 1 because the element counter may have
	/// paused time. The game starts in the loading screen's first callback, and the coroutine runs
	/// on this component.
	/// </summary>
	public void OnContinueGameSelected() {
		instance.selectedGUIObject = null;
		Time.timeScale = 1f;
		instance.showStartMenu(false);
		instance.motionBlur.enabled = false;
		cutSceneScreen.ShowLoading("Base", delegate() {
			StartCoroutine(GameManager.instance.StartGame());
		}, delegate() {
            // callback after loading
		});
	}

    private GUIObject _selectedGUIObject;
	/// <summary>
	/// Besides storing the value, the setter updates the selection indicator and keeps NGUI's
	/// UICamera.selectedObject in step with it.
	/// </summary>
	public GUIObject selectedGUIObject {
		get {
			return _selectedGUIObject;
		}
		set {
			// Clearing the selection while the character is active locks its skills.
			if(value == null && Character.instance != null && Character.instance.gameObject.activeSelf)
				Character.instance.LockSKills();

			_selectedGUIObject = value;

			if (selectionIndicator != null) {
				if (_selectedGUIObject != null) {
					GUIObject guiObj = _selectedGUIObject.GetComponent<GUIObject>();
					selectionIndicator.gameObject.SetActive(guiObj.useDefaultSelection);
					// Only the guide widget is anchored here, 5 pixels outside the object or its
					// focusRect. Update then eases the visible indicator toward the guide.
					if (guiObj.useDefaultSelection) {
						selectionIndicatorGuide.transform.position = _selectedGUIObject.transform.position;
						GameObject obj = _selectedGUIObject.gameObject;
						if (_selectedGUIObject.focusRect != null) {
							obj = _selectedGUIObject.focusRect.gameObject;
						}

						// With showSelectionOnFocus off, the indicator is hidden but the guide
						// still moves, so the next object that shows the indicator starts from
						// this position.
						if (guiObj != null && !guiObj.showSelectionOnFocus) {
							selectionIndicator.gameObject.SetActive(false);
						}

						selectionIndicatorGuide.SetAnchor(obj, -5, -5, 5, 5);
					}
				} else {
					selectionIndicator.gameObject.SetActive(false);
				}
			}

			if (_selectedGUIObject != null && UICamera.selectedObject != _selectedGUIObject.gameObject) {
				UICamera.selectedObject = _selectedGUIObject.gameObject;
			}

			if (_selectedGUIObject == null) {
				UICamera.selectedObject = null;
			}
		}
	}
	private int formDepthStart;
	/// <summary>
	/// Depth step between stacked forms. It leaves one slot for each form's child panels.
	/// </summary>
	private int formDepthGap = 2;

	public List<FormBase> formStack = new List<FormBase>();
	private FormBase _selectedForm;
	/// <summary>
	/// Assigning a form moves it to the top of the stack. Assigning null only clears the field and
	/// leaves the stack as it is.
	/// </summary>
	public FormBase selectedForm {
		get {
			return _selectedForm;
		}
		set {
			_selectedForm = value;
			if (_selectedForm != null) {
				addForm(_selectedForm);
			}
		}
	}
	/// <summary>
	/// The form at index i gets depth i * 2 + formDepthStart, and its child panels get one more.
	/// For example, with formDepthStart 0, the third form has depth 4 and its children have depth
	/// 5, so later forms draw above earlier ones.
	/// </summary>
	public void repositionForms() {
		for(int i=0;i<formStack.Count;i++) {
			formStack[i].panel.depth = i * formDepthGap + formDepthStart;
			UIPanel[] panels = formStack[i].GetComponentsInChildren<UIPanel>();
			if (panels != null) {
				for(int j = 0;j < panels.Length;j++) {
					panels[j].depth = formStack[i].panel.depth + 1;
				}
			}
		}
	}
	/// <summary>
	/// The last form in the list is the topmost. An existing form is moved to the end rather than
	/// added twice.
	/// </summary>
	public void addForm(FormBase form) {
		if (!formStack.Contains(form)) {
			formStack.Add(form);
		} else {
			formStack.Remove(form);
			formStack.Add(form);
		}
		repositionForms();
	}
	/// <summary>
	/// Depths are recomputed even if the form was not in the stack.
	/// </summary>
	public void removeForm(FormBase form) {
		formStack.Remove(form);
		repositionForms();
	}
	#endregion

    public bool forceOffHideOnGUI;
    public UIWidget selectionIndicatorGuide;
    public UIWidget selectionIndicator;

    public static GUIManager instance;
    public GameObject uiRootBackground;
	public CameraEffect camEffect;
	public TransitionSplatter transSplatter;
	public string inputString;
	private bool boolKey;
	private float resetSettingPressedDur;
	private bool isResetSettingPressed;
	/// <summary>
	/// The static instance is set here, so other scripts can use GUIManager.instance only after
	/// Awake. Missing references are found by scene path as a fallback. The background container
	/// follows screenContainer through KeepPosition, so it moves with each screen slide.
	/// </summary>
	void Awake() {
		root = FindObjectOfType<UIRoot>();
		rootSize.SetAnchor(root.gameObject, 0, 0, 0, 0);
		oriFixedDeltaTime = Time.fixedDeltaTime;
		instance = this;
		if (uiCamera == null) {
			uiCamera = transform.parent.GetComponentInChildren<UICamera>();
		}
		// miniMaps needs at least one slot; slot 0 is filled from the in-game minimap path when it
		// is empty.
		if (miniMaps[0] == null)
			miniMaps[0] = transform.parent.Find("UIIngame/TopRight/MinimapGroup/MiniMap").gameObject;

        if (uiRootBackground == null)
            uiRootBackground = GameObject.Find("UI Root Background");
        uiRootBackground.transform.Find("BackgroundContainer").GetComponent<KeepPosition>().target = screenContainer.transform;

        if (screenFloorBackground == null)
            screenFloorBackground = uiRootBackground.transform.Find("BackgroundContainer/FloorBG").GetComponent<UISprite>();
        if (listMenuBackground == null)
            listMenuBackground = uiRootBackground.transform.Find("BackgroundContainer/BackgroundDim").GetComponent<UISprite>();

        gameCamera = FindObjectOfType<CameraController>().GetComponent<Camera>();
		motionBlur = uiCamera.GetComponent<MotionBlur>();
        twnAlpha_listMenuBackground = listMenuBackground.GetComponent<TweenAlpha>();

        // The floor fade uses screenTweenDuration, so it runs alongside the screen slide.
        twnMainScreenFloorBG = screenFloorBackground.gameObject.GetOrAddComponent<TweenAlpha>();
        twnMainScreenFloorBG.from = 0;
        twnMainScreenFloorBG.to = 1;
        twnMainScreenFloorBG.duration = screenTweenDuration;
	}

    void Start()
    {
        if (selectionIndicator != null)
        {
            selectionIndicator.gameObject.SetActive(false);
        }

        // Sized to match miniMaps so that showScreen can save each minimap's active state.
        miniMapToggle = new bool[miniMaps.Length];
        initMenu();

        // The resolution choices are rebuilt on every Start from an empty JSON array.
        ConfigManager.OptionsConfig["settings"]["Resolution"]["values"] = JsonMapper.ToObject("[]");

        // Prevent the resolution from being too large
        for (int i = Screen.resolutions.Length - 1; i >= 0; i--)
        {
            string resolutionStr = Screen.resolutions[i].width + "x" + Screen.resolutions[i].height;
            foreach (string _supportedResolution in supportedResolutions)
            {
                string[] compareResolution = _supportedResolution.Split(new char[]{'x'});
                int resWidth = int.Parse(compareResolution[0]);
                int resHeight = int.Parse(compareResolution[1]);
                if (resWidth <= Screen.resolutions[i].width && resHeight <= Screen.resolutions[i].height)
                {
	                if (!ConfigManager.OptionsConfig["settings"]["Resolution"]["values"].ContainsString(_supportedResolution))
	                {
	                	ConfigManager.OptionsConfig["settings"]["Resolution"]["values"].Add(_supportedResolution);
	                }
                }
            }
            if (resolutionStr.In(supportedResolutions))
            {
                ConfigManager.OptionsConfig["settings"]["Resolution"]["values"].Add(resolutionStr);
            }
        }

        // Falls back to 1920x1080 when nothing fits, for example when every reported resolution is
        // smaller than 800x600.
        if (ConfigManager.OptionsConfig["settings"]["Resolution"]["values"].Count == 0)
        {
        	ConfigManager.OptionsConfig["settings"]["Resolution"]["values"].Add("1920x1080");
        }

        // A saved index past the end of the list is clamped to the last entry. For example, with
        // 10 choices a saved index of 14 becomes 9.
        if (ConfigManager.OptionsConfig["settings"]["Resolution"]["values"].Count - 1 < ((JsonData)ConfigManager.OptionsConfig["settings"]["Resolution"]["value"]).ToInt()) {
            ConfigManager.OptionsConfig["settings"]["Resolution"]["value"] = ConfigManager.OptionsConfig["settings"]["Resolution"]["values"].Count - 1;
        }

        applyAllSettings();

        // A new game request takes priority and goes straight to loading. Otherwise the start menu
        // opens once. A later reload without either flag turns the dim effect off and shows the
        // cut scene screen.
        if (isNewGameRequested) {
            Debug.Log("NEW GAME REQUESTED <<<<<<<<<<");
            OnContinueGameSelected();
            isNewGameRequested = false;
        } else if (isMainMenuOpenOnStart) {
            showStartMenu();
            isMainMenuOpenOnStart = false;
        }
		else {
			CameraController.instance.PlayDimEffect(false);
			cutSceneScreen.gameObject.SetActive(true);
		}
		
		updateControlLabels();
        // Drags on these hit widgets turn the character view or pan the large minimap.
        UIEventListener.Get(charRotateHit.gameObject).onDrag = onDrag_charRotateHit;
        UIEventListener.Get(miniMapDragHit.gameObject).onDrag = onDrag_miniMapDragHit;

        // The labels follow key rebinding, including the reset done in Update.
        KeyManager.instance.onControlsChange += updateControlLabels;

		charRotateHit.gameObject.SetActive(false);
		screenFloorBackground.gameObject.SetActive(false);
        draggableGroup = GUIManager.instance.miniMaps[0].transform.FindChild("Draggable");
    }

	/// <summary>
	/// Shows the keys bound to Inventory and Map, and labels the resume button with the Technique
	/// binding. It also makes btnResume visible.
	/// </summary>
	void updateControlLabels() {
		labelMenuLeft.text = "< [" + KeyManager.getKeyValue("Inventory") + "]";
		labelMenuRight.text = "[" + KeyManager.getKeyValue("Map") + "] >";

        btnResume.gameObject.SetActive(true);
        btnResume.buttonName = "Technique";
        btnResume.actionName = ConfigManager.GetGUIString("resume");
	}

    void onDrag_charRotateHit (GameObject go, Vector2 delta)
    {
	    FormCharacterCamera.instance.onMouseDrag(delta);
    }

    void onDrag_miniMapDragHit(GameObject go, Vector2 delta)
    {
        GameManager.instance.largeMiniMap.GetComponent<MiniMapLarge>().onMouseDrag(delta);
    }

	/// <summary>
	/// Each option holds a "values" list and an integer "value" index, and this returns the
	/// selected entry. For example, values ["800x600", "1024x768"] with value 1 gives "1024x768".
	/// </summary>
	public static JsonData getSettingValue(string settingId) {
		return ConfigManager.OptionsConfig["settings"][settingId]["values"][getSettingValueIndex(settingId)];
	}
	public static int getSettingValueIndex(string settingId)
	{
		return (int)ConfigManager.OptionsConfig["settings"][settingId]["value"];
	}

	/// <summary>
	/// "Window Mode" is skipped because applySetting handles it in the same case as "Resolution".
	/// Applying both would call Screen.SetResolution twice.
	/// </summary>
	public static void applyAllSettings() { 
		for (int i = 0; i < ConfigManager.OptionsConfig["settings"].Count; i++) {
			string key = ConfigManager.OptionsConfig["settings"].GetKeyByIndex(i);
			if (key.In("Window Mode")) {
				continue;
			}
			applySetting(key);
		}

	}

	/// <summary>
	/// Window Mode, Resolution, Quality and Brightness are read before the switch whatever the id
	/// is. So these settings must exist, and Resolution must parse as "WxH", even when only a
	/// volume is being applied.
	/// </summary>
	public static void applySetting(string id) {
		// The stored Window Mode value means windowed, so it is negated to give the fullscreen
		// flag.
		bool fullScreen = !(bool) getSettingValue("Window Mode");
		string wantResolution = getSettingValue("Resolution").ToString();
		int wantResolutionWidth = int.Parse(wantResolution.Split(new char[]{'x'})[0]);
		int wantResolutionHeight = int.Parse(wantResolution.Split(new char[]{'x'})[1]);
		string wantQuality = getSettingValue("Quality").ToString();
		int wantBrightness = (int) getSettingValue("Brightness");

		switch(id) {
			case "Resolution":
			case "Window Mode":
                Screen.SetResolution(wantResolutionWidth, wantResolutionHeight, fullScreen);

                // The flag is cleared before the reload. Otherwise the reloaded scene's Start,
                // which calls applyAllSettings, would reload again.
                if (GUIManager.changedResolution)
                {
                    GUIManager.changedResolution = false;
                    GUIManager.isMainMenuOpenOnStart = true;
                    Application.LoadLevel("game");
                }
				break;
			case "Quality":
				// Vsync is applied again after the quality change, because switching Unity quality
				// levels can change QualitySettings.vSyncCount.
				GUIManager.setQuality(wantQuality);
                UpdateVsync();
				break;
            case "Vsync":
                UpdateVsync();
                    break;
			case "Brightness":
				CameraController.instance.GetComponentInChildren<NoiseEffect>().color = Color.white * GUIManager.brightnessColor[wantBrightness];
				break;
			case "Music Volume":
				SoundManager.instance.OnMusicVolumeChange(GUIManager.getSettingValue("Music Volume").ToInt());
				break;
			case "SFX Volume":
				SoundManager.instance.OnSoundVolumeChange(GUIManager.getSettingValue("SFX Volume").ToInt());
				break;
			case "Voice Volume":
				SoundManager.instance.OnVoiceVolumeChange(GUIManager.getSettingValue("Voice Volume").ToInt());
				break;
            case "Vibration":
                SoundManager.instance.OnVibrateChange(GUIManager.getSettingValue("Vibration").ToBool());
                break;
            case "Camera Shake":
                SetCamShakeChange(GUIManager.getSettingValue("Camera Shake").ToBool());
                break;
			case "Skip Intro":
				CutSceneScreen.skipIntro = GUIManager.getSettingValue("Skip Intro").ToBool();
				break;
		}
	}

    static void SetCamShakeChange(bool useCamShake)
    {
        GameManager.instance.useCamShake = useCamShake;
    }
    private static void UpdateVsync()
    {
        // true gives a vSyncCount of 1 (one frame per refresh) and false gives 0 (no vsync).
        QualitySettings.vSyncCount = GUIManager.getSettingValue("Vsync").ToBool() ? 1 : 0;
    }

	/// <summary>
	/// The name must match a Unity quality level name exactly; if nothing matches, the level stays
	/// as it is. Passing true applies expensive changes as well.
	/// </summary>
	public static void setQuality(string qualityName) {
		string[] qualities = QualitySettings.names;
		for(int i =0;i<qualities.Length;i++) {
			if (qualities[i] == qualityName) {
				QualitySettings.SetQualityLevel(i, true);
				break;
			}
		}
    }
    /// <summary>
    /// isMainMenuBlocked stops the menu from opening but not from closing. The menu is activated or
    /// deactivated last, so the counter checks see its previous state: opening an inactive menu
    /// adds one and closing an active menu removes one.
    /// </summary>
    public void showMenu(bool isShown = true)
    {
        if (isShown)
        {
            if (isMainMenuBlocked)
                return;

            if (Character.instance != null && Character.instance != null)
                Character.instance.StopMoving();
        }

        if (isShown)
        {
            if (!listMenu.gameObject.activeSelf || currentGUIelementCount <= 0)
            {
                currentGUIelementCount ++;
            }
        }

        if (!isShown && listMenu.gameObject.activeSelf && currentGUIelementCount > 0)
        {
            currentGUIelementCount --;
        }
        listMenu.gameObject.SetActive(isShown);
    }
    /// <summary>
    /// The menu is shown while its items are rendered and the first index is selected, then hidden
    /// again. For a menu that starts inactive, the counter goes up and back down. The three labels
    /// map to indices 0 to 2 in onToggleItem_listMenu.
    /// </summary>
    public void initMenu()
    {
        showMenu();
        listMenu.applySelectedIndex = applySelectedIndex_listMenu;
        listMenu.applyToggledIndex = applyToggledIndex_listMenu;
        listMenu.onToggleItem = onToggleItem_listMenu;

        listMenu.renderListFromLabels(new string[3]{
			ConfigManager.GetGUIString("ListMenu_MonsterCollection"),
			ConfigManager.GetGUIString("ListMenu_Settings"),
			ConfigManager.GetGUIString("ListMenu_Quit")
        });
		listMenu.selectFirstIndex();
	    showMenu(false);
    }

    /// <summary>
    /// Reads listMenu.toggledIndex instead of the index argument. The Settings choice opens its
    /// screen and then hands selection and form focus to the settings list.
    /// </summary>
    public void onToggleItem_listMenu(int index, int oldIndex)
    {
        switch (listMenu.toggledIndex)
        {
            case 0: // Monster Collection
                showScreen(SCREEN.MonsterCollection);
                break;
            case 1: // Settings
                showScreen(SCREEN.Setting);
                selectedGUIObject = ScreenSetting.instance.formSettings.currentList;
                selectedForm = ScreenSetting.instance.formSettings;
                break;
            case 2: // Quit
				FormPopUp.show(ConfigManager.DescConfig["system"]["QuitToMenu"].ToString(), "YES", "NO", onAnswerQuitToMenu);
                break;
        }
    }

	/// <summary>
	/// Answering no clears the toggled index, so no menu item stays highlighted as chosen.
	/// </summary>
	public void onAnswerEndNight(bool answer) {
		if (answer) {
			showMenu(false);
			Character.instance.SetDie(true); 

			endingNight = true;
			// Blocking the main menu stops showMenu from reopening it after the character dies.
			isMainMenuBlocked = true;
		}
		else {
            listMenu.toggledIndex = -1;
        }
	}

    /// <summary>
    /// Saves inventory and data, then reloads the scene with isMainMenuOpenOnStart set, so Start
    /// opens the start menu.
    /// </summary>
    public void onAnswerQuitToMenu(bool answer)
    {
        if (answer)
        {
			if (Character.instance != null) {
				Character.instance.gameObject.SetActive(false);
			}

            isMainMenuOpenOnStart = true;
        	ConfigManager.savePlayerInventory();
            ConfigManager.applyDataChange();
            Application.LoadLevel("game");
        }
        else {
			listMenu.toggledIndex = -1;
		}
    }

    /// <summary>
    /// Resets all data but marks a save file as present. Both flags are set before the reload;
    /// Start checks isNewGameRequested first, so the reloaded scene goes straight into
    /// OnContinueGameSelected.
    /// </summary>
    public void onNewGameAnswer(bool answer)
    {
        if (answer)
        {
            ConfigManager.resetAllData();
            ConfigManager.InventoryPlayerConfig["hasSaveFile"] = true;
            ConfigManager.savePlayerInventory();


			if (Character.instance != null) {
				Character.instance.gameObject.SetActive(false);
			}

            isMainMenuOpenOnStart = true;
            isNewGameRequested = true;

			CharController.instance.ClearLockControllerCount();
            Application.LoadLevel("game");
        }
        else
        {
            listMenu.toggledIndex = -1;
        }
    }

    public void onTestModeAnswer(bool answer)
    {
        if (answer)
        {
            ConfigManager.loadCheatData();
        }
    }

    /// <summary>
    /// The toggled item gets font size 24 in white, and the previously toggled item goes back to
    /// size 20 in grey. An index below zero skips that side.
    /// </summary>
    public void applyToggledIndex_listMenu(int newIndex, int oldIndex = -1) {
        if (oldIndex >= 0) {
            listMenu.items[oldIndex].label.fontSize = 20;
            listMenu.items[oldIndex].label.color = new Color(0.5f, 0.5f, 0.5f);
        }

        if (newIndex >= 0) {
            listMenu.items[newIndex].label.fontSize = 24;
            listMenu.items[newIndex].label.color = Color.white;
        }
    }
    
    /// <summary>
    /// The toggled item is skipped, so moving the cursor off it does not grey out its white style.
    /// </summary>
    public void applySelectedIndex_listMenu (int newIndex, int oldIndex = -1)
    {
        if (oldIndex >= 0 && oldIndex != listMenu.toggledIndex) {
            listMenu.items[oldIndex].label.color = new Color(0.5f, 0.5f, 0.5f);
        }

        if (newIndex >= 0 && newIndex != listMenu.toggledIndex) {
            listMenu.items[newIndex].label.color = Color.white;
        }
    }

    /// <summary>
    /// Called when the control type changes, so each button can show the key for keyboard or
    /// gamepad.
    /// </summary>
    public void UpdateCustomButtons()
    {
        CustomButton[] allCustomButtons = transform.parent.GetComponentsInChildren<CustomButton>();
        foreach (CustomButton btn in allCustomButtons)
        {
            btn.UpdateCurrentKey();
        }
    }

	void Update() {
		// Promotes the first queued label that is still alive, dropping null entries along the
		// way. The label is activated and the first TweenScale found, including on inactive
		// children, is played.
		if (currentOpenLabel == null && openLabelQueue.Count > 0) {
            for (int i = 0; i < openLabelQueue.Count; i++)
            {
                if (openLabelQueue[i] != null)
                {
                    currentOpenLabel = openLabelQueue[i];
                    openLabelQueue.RemoveAt(i);
                    break;
                }
                else
                {
                    openLabelQueue.RemoveAt(i);
                }
            }
            if (currentOpenLabel != null && !currentOpenLabel.activeSelf) {
                currentOpenLabel.SetActive(true);
                TweenScale[] twnScales = currentOpenLabel.GetComponentsInChildren<TweenScale>(true);
                if (twnScales.Length > 0)
                {
                    twnScales[0].enabled = true;
                    twnScales[0].PlayForward();
                }
            }
		}

        // check whether device supports gamepad
        int controlType = 0;
        // Any non-empty joystick name counts as a gamepad, giving a control type of 1; otherwise
        // it is 0 for keyboard.
        string[] joysticks = Input.GetJoystickNames();
        foreach (string j in joysticks)
        {
            if (!string.IsNullOrEmpty(j))
                controlType = 1;
        }

        // on detected a change in control setting
        if (controlType != ConfigManager.controlType)
        {
            ConfigManager.controlType = controlType;
            UpdateCustomButtons();

            GameManager.instance.uIIngame.navMapControllerGroup.SetActive(controlType == 1);
            GameManager.instance.uIIngame.navMapKeyBoardGroup.SetActive(controlType == 0);
        }

        
        // The indicator eases toward the guide using RealTime, so it still moves when the time
        // scale is 0. At 60 fps the factor is about 0.17, covering roughly a sixth of the
        // remaining distance each frame. Width and height are truncated to whole numbers.
        selectionIndicator.width = (int)Mathf.Lerp(selectionIndicator.width, selectionIndicatorGuide.width, RealTime.deltaTime * 10);
        selectionIndicator.height = (int)Mathf.Lerp(selectionIndicator.height, selectionIndicatorGuide.height, RealTime.deltaTime * 10);
        selectionIndicator.transform.position = Vector3.Lerp(selectionIndicator.transform.position, selectionIndicatorGuide.transform.position, RealTime.deltaTime * 10);

        // Keeps the last non-empty typed input rather than clearing it on frames with no typing.
        if (!string.IsNullOrEmpty(Input.inputString)) {
            inputString = Input.inputString;
        }

        // Applied here, before key handling, so the press that requested it in an earlier frame is
        // not also handled by the newly selected object.
        if (selectOnNextFrameObject != null) {
            selectedGUIObject = selectOnNextFrameObject;
            selectOnNextFrameObject = null;
        }

        // Holding the reset key shows the hold indicator after 0.2 seconds and fills it over
        // resetSettingMaxDur. For example, a 1-second hold shows 0.5. Releasing the key early
        // cancels and hides it.
        if (Input.GetKeyDown(ConfigManager.resetSettingKeyKeyboard) || Input.GetKeyDown(ConfigManager.resetSettingKeyJoystick))
        {
            isResetSettingPressed = true;
        }
        if (Input.GetKeyUp(ConfigManager.resetSettingKeyKeyboard) || Input.GetKeyUp(ConfigManager.resetSettingKeyJoystick))
        {
            isResetSettingPressed = false;
            resetSettingPressedDur = 0;
            bhi.hide();
        }

        if (isResetSettingPressed)
        {
            if (resetSettingPressedDur > 0.2f && !bhi.gameObject.activeSelf)
            {
                bhi.show();
            }
            if (resetSettingPressedDur < resetSettingMaxDur)
            {
                resetSettingPressedDur += RealTime.deltaTime;
            }
            bhi.progBar.progress = resetSettingPressedDur / resetSettingMaxDur;
        }

        // On a completed hold, the controls are reloaded from the "options" config. The settings
        // list is redrawn if its first category is showing, a popup confirms the reset, and
        // onControlsChange listeners such as updateControlLabels run.
        if (isResetSettingPressed && resetSettingPressedDur >= resetSettingMaxDur)
        {
            bhi.hide();
            resetSettingPressedDur = 0;
            isResetSettingPressed = false;
            ConfigManager.OptionsConfig["controls"] = ConfigManager.loadConfig("options")["controls"];

            
            if (currentScreen != null
                && currentScreen.GetComponent<ScreenSetting>() != null
                && ScreenSetting.instance.formSettings.currentCatIndex == 0)
            {
                ScreenSetting.instance.formSettings.renderList(0);
            }

            FormPopUp.show((string)ConfigManager.DescConfig["ResetKeys"], "close");

            if (KeyManager.instance.onControlsChange != null)
            {
                KeyManager.instance.onControlsChange();
            }
        }

        // Key presses go first to an open dialogue, which takes all of them, then to
        // topPriorityKeyProcessor, then to the selected object. processKey runs only if none of
        // them handles the press.
        if (KeyManager.anyKeyDown) {
            if (TalkingDialogue.instance != null && TalkingDialogue.instance.gameObject.activeInHierarchy) {
                return;
            }
            if (topPriorityKeyProcessor != null) {
                if (topPriorityKeyProcessor.processKey != null) {
                    if (topPriorityKeyProcessor.processKey()) {
                        return;
                    }
                }
            }
            if (selectedGUIObject == null || selectedGUIObject.OnKeyPressed() == false) {
                processKey();
            }
        }
    }

    /// <summary>
    /// Seconds the reset key must be held before the controls reset.
    /// </summary>
    private float resetSettingMaxDur = 2f;

    public int _currentGUIelementCount;
    /// <summary>
    /// The setter clamps the count at zero. Unless the start screen is active, it turns the camera
    /// dim effect off while anything is open and back on when the count reaches zero. Time is
    /// paused only inside a room not named "Base" whose generation is not running. For example,
    /// opening the menu in Base keeps time running.
    /// </summary>
    public int currentGUIelementCount
    {
        get { return _currentGUIelementCount; }
        set {
            _currentGUIelementCount = value;
            if (_currentGUIelementCount < 0)
                _currentGUIelementCount = 0;

            if (ScreenStart.instance == null || !ScreenStart.instance.gameObject.activeSelf) {
                if (_currentGUIelementCount > 0) {
                    CameraController.instance.PlayDimEffect(false);
                } else {
                    CameraController.instance.PlayDimEffect(true);
                }
            }

            if (_currentGUIelementCount > 0 
				&& (Room.instance != null && Room.instance.name != "Base") 
                && (!RoomGen.generating || RoomGen.generateComplete))
            {
                Time.timeScale = 0;
            } else {
                Time.timeScale = 1;
            }
        }
    }
    /// <summary>
    /// While set, Esc and Technique cannot close a screen, and Esc and Pause cannot open the list
    /// menu.
    /// </summary>
    public bool isEscCloseScreenBlocked = false;
	/// <summary>
	/// Returns true when it handles the press. Jump or Pause clicks the selected object when that
	/// object has an onClick listener. Map and Inventory are passed to GameManager.
	/// </summary>
	public bool processKey() {
		// return true if a key is processed
		if (KeyManager.GetButtonDown("Jump") || KeyManager.GetButtonDown("Pause")) {
			if (selectedGUIObject != null) {
				UIEventListener evtListener = selectedGUIObject.gameObject.GetComponent<UIEventListener>();
				if (evtListener != null && evtListener.onClick != null) {
					selectedGUIObject.gameObject.SendMessage("OnClick");
					return true;
				}
			}
		}
		if (KeyManager.GetButtonDown("Map")) {
			if (GameManager.instance.ShowMap()) {
				return true;
			}
		}
		if (KeyManager.GetButtonDown("Inventory")) {
			if (GameManager.instance.ShowBackpack()) {
				return true;
			}
		}

		if (Input.GetKeyDown(KeyCode.Escape) || KeyManager.GetButtonDown("Pause") || KeyManager.GetButtonDown("Technique")) {
            if (BackBasePopup.instance != null && BackBasePopup.instance.gameObject.activeSelf)
                return false;

            // When several keys arrive in the same frame, the later checks win: Pause (2) over
            // Technique (1) over Esc (0).
            int logic = -1;
			if (Input.GetKeyDown(KeyCode.Escape)) {
				logic = 0; // Esc
			}
			if (KeyManager.GetButtonDown("Technique")) {
				logic = 1; // technique
			}
			if (KeyManager.GetButtonDown("Pause")) {
				logic = 2;
			}
            
			bool statusChanged = false;
			// With the large minimap open, Esc or Technique closes it. If the list menu is open,
			// focus returns to the menu on the next frame and the press counts as handled.
			// Otherwise false is returned, so the press counts as unhandled and no sound plays.
			if (GameManager.instance.largeMiniMap.activeSelf) {
				if (logic.In(0, 1)) {
					if (listMenu.gameObject.activeSelf) {
						GameManager.instance.showingFillMiniMap = false;
                        GameManager.instance.UpdateShowingFullMiniMap();
                        selectOnNextFrameObject = listMenu;
						listMenu.toggledIndex = -1;
						statusChanged = true;
					} else {
						GameManager.instance.showingFillMiniMap = false;
                        GameManager.instance.UpdateShowingFullMiniMap();
                        return false;
					}
				}
            } else if (currentScreen != null) {
                // An open screen other than the start screen closes on Esc or Technique. The view
                // then returns to the start screen when on the start menu, or refocuses the list
                // menu if it is open.
                if (logic.In(0, 1)
                    && currentScreen.GetComponent<ScreenStart>() == null
                    && !isEscCloseScreenBlocked) {
                    hideScreen();

                    if (CameraController.instance.isOnStartMenu)
                    {
                        showScreen(SCREEN.Start);
                    }
                    else if (listMenu.gameObject.activeSelf)
                    {
                        selectOnNextFrameObject = listMenu;
                        listMenu.toggledIndex = -1;
                    }
					statusChanged = true;
				}
			} else {
				// With no screen open, Esc or Pause opens the menu. If the menu is open but not
				// focused, Esc or Technique refocuses it. If the menu is focused, any of the three
				// keys closes it and resumes time.
				if (!listMenu.gameObject.activeSelf) {
					if (logic.In(0, 2)) {
                        if (isEscCloseScreenBlocked)
                            return false;

                        showMenu();
						selectedGUIObject = listMenu;
						listMenu.toggledIndex = -1;
						statusChanged = true;
					}
				} else {
					if (listMenu.gameObject.activeSelf) {
						if (selectedGUIObject != listMenu) {
							if (logic.In(0, 1)) {
								selectedGUIObject = listMenu;
								listMenu.toggledIndex = -1;
								statusChanged = true;
							}
						} else {
							if (logic.In(0, 1, 2)) {
								selectedGUIObject = null;
								showMenu(false);
								Time.timeScale = 1;
								statusChanged = true;
							}
						}
					}
				}
            }

			// Runs for every Esc, Pause or Technique press that reaches this point, even when
			// nothing changed.
			hideSelectionIndicatorIfNeeded();

			if (statusChanged) {
				// Every handled back action plays the same UI_fail sound.
				SoundManager.Play3dSound(gameObject, "Sounds/SFX/GUI_SFX/UI_fail");
				return true;
			}
		}
		return false;
	}

    /// <summary>
    /// Clears the selection and the form only when nothing is open: no screen, no popup, no pending
    /// next-frame selection and no list menu. It does nothing while the raid result form is shown.
    /// FormPopUp.instance must exist.
    /// </summary>
    public void hideSelectionIndicatorIfNeeded()
    {
		if (FormRaidResult.instance != null && FormRaidResult.instance.gameObject.activeInHierarchy) {
			return;
		}

        if (currentScreen == null && !FormPopUp.instance.gameObject.activeSelf && selectOnNextFrameObject == null
            && instance.listMenu != null && !instance.listMenu.gameObject.activeSelf)
        {
            if (selectedGUIObject != null)
            {
                selectedGUIObject = null;
            }
            selectedForm = null;
            selectionIndicator.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Picks the first selectable form counting from the bottom of the stack, and the setter then
    /// moves it to the top. If none is selectable, selectedForm keeps its value but is still
    /// assigned as the selected object. Returns true whenever the stack is not empty.
    /// </summary>
    public bool selectNextForm()
    {
        if (formStack.Count > 0)
        {
            for (int i = 0; i < formStack.Count; i++)
            {
                if (formStack[i].isSelectable)
                {
                    selectedForm = formStack[i];
                    break;
                }
            }
            selectedGUIObject = selectedForm;
            return true;
        }
        return false;
    }
    public GameObject pickUpNotificationContainer;
    /// <summary>
    /// Checked by showMenu: while set, the list menu cannot be opened.
    /// </summary>
    public bool isMainMenuBlocked;
    public bool isMinimapBlocked;
    List<UpAndGone> uagNotifications = new List<UpAndGone>();
    /// <summary>
    /// Each notification is placed 20 units below the previous ones still listed. For example, with
    /// two active it sits at y = -40. The icon is made pixel-perfect and then scaled to 70%; items
    /// without an icon show no sprite.
    /// </summary>
    public void NotifyPickUp(string itemId)
    {
        UpAndGone uag = pickUpNotificationContainer.InstantiatePrefab<UpAndGone>(Prefabs.instance.pickUpNotification, true, true);
        uag.transform.localPosition = new Vector3(0, -uagNotifications.Count * 20, 0);
        uag.twnDelay = 1;
        JsonData eqData = ConfigManager.GetEquipmentConfig(itemId);
        uag.GetComponentInChildren<UILabel>().text = ConfigManager.GetDisplayItemName(itemId);
        UISprite spriteIcon = uag.GetComponentInChildren<UISprite>();
        if (eqData.ContainsKey("icon"))
        {
            spriteIcon.spriteName = eqData["icon"].ToString();
            spriteIcon.MakePixelPerfect();
            spriteIcon.width = Mathf.RoundToInt(spriteIcon.width * 0.7f);
            spriteIcon.height = Mathf.RoundToInt(spriteIcon.height * 0.7f);
        }
        else
        {
            spriteIcon.spriteName = null;
        }
        uag.enabled = true;
        uagNotifications.Add(uag);
        // The notification leaves the list after twnDelay, so later ones take the freed slots.
        // WaitForSeconds uses scaled time, so while the time scale is 0 the slot is not freed.
        StartCoroutine(RemoveUagNotification(uag.twnDelay, uag));
    }
	IEnumerator RemoveUagNotification(float delay, UpAndGone uag)
    {
        yield return new WaitForSeconds(delay);
        uagNotifications.Remove(uag);
    }

    public UIWidget spriteHighlight;
    /// <summary>
    /// A null target hides the highlight. A negative width or height takes the target widget's
    /// size, or 100 when it has no widget. The highlight prefab is created once under
    /// screenContainer and must carry a TweenAlpha and a TweenScale, which restart on every call.
    /// </summary>
    public void HighlightObject(GUIObject target, int width = -1, int height = -1, float offsetX = 0, float offsetY = 0)
    {
        if (target == null)
        {
            if (spriteHighlight != null)
                spriteHighlight.gameObject.SetActive(false);
            return;
        }
        if (width < 0)
        {
            if (target.widget != null)
            {
                width = target.widget.width;
            }
            else {
                width = 100;
            }
        }
        if (height < 0)
        {
            if (target.widget != null)
            {
                height = target.widget.height;
            }
            else {
                height = 100;
            }
        }
        

        if (spriteHighlight == null)
        {
            spriteHighlight = screenContainer.InstantiatePrefab<UIWidget>(Resources.Load("GUI/Highlight") as GameObject, true, true);
        }
        spriteHighlight.gameObject.SetActive(true);
        // The highlight is placed at the target's world position, and the offsets are then added
        // in the highlight's local units.
        spriteHighlight.transform.position = target.transform.position;
        if (offsetX != 0 || offsetY != 0)
        {
            spriteHighlight.transform.localPosition += new Vector3(offsetX, offsetY, 0);
        }

        spriteHighlight.width = width;
        spriteHighlight.height = height;

        TweenAlpha twnAlpha = spriteHighlight.GetComponent<TweenAlpha>();
        TweenScale twnScale = spriteHighlight.GetComponent<TweenScale>();

        twnAlpha.ResetToBeginning();
        twnAlpha.PlayForward();
        twnScale.ResetToBeginning();
        twnScale.PlayForward();
    }

    void OnApplicationQuit() {
		string wantResolution = getSettingValue("Resolution").ToString();
	}
}
