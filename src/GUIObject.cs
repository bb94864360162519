/*
 * A keyboard and gamepad navigable UI element built on NGUI widgets, used as a base class by other
 * screens. Awake runs firstTimeInit once, which records the widget's original size and subscribes
 * to presses, and Update counts down a single delayed callback. OnKeyPressed handles a key press
 * by trying, in order, the parent, the custom handlers, escape, the explicit neighbour links and
 * then a spatial search through GetCurrentNavNeighbor and findNeighbor. A move is made by
 * assigning GUIManager.instance.selectedGUIObject. OnSelect keeps the manager's selected object
 * and form in step and toggles the goSelect highlight through showSelect, while setSortOrderOffset
 * shifts child widget depths from a snapshot taken on first use.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class GUIObject : MonoBehaviour {
	public int listIndex = -1;
	public bool isLockedControl;
    /// <summary>
    /// Passed to GetCurrentNavNeighbor from OnKeyPressed, so the spatial search only considers
    /// GUIObjects under this transform's parent.
    /// </summary>
    public bool isSearchSameParentOnly;

    /// <summary>
    /// Target of key delegation when isKeyHandledOnParent is set, and the object selected instead
    /// of this one when isSelectParentOnSelect_ is set.
    /// </summary>
    public GUIObject parent;

	public UIWidget focusRect;
	/// <summary>
	/// Explicit links are checked before the spatial search. A link is followed only when its
	/// target is active in the hierarchy and its isFocusKeyReady is true.
	/// </summary>
	public GUIObject FocusKeyUp;
	public GUIObject FocusKeyDown;
	public GUIObject FocusKeyLeft;
	public GUIObject FocusKeyRight;
    protected FormBase _parentForm;
	/// <summary>
	/// When true, selecting this object selects parent instead, and the manager's selectedForm is
	/// left unchanged.
	/// </summary>
	public bool isSelectParentOnSelect_;
    /// <summary>
    /// When true, parent.OnKeyPressed gets the first chance at each key, and this object stops if
    /// the parent consumes it.
    /// </summary>
    public bool isKeyHandledOnParent;

    
	/// <summary>
	/// Cached readiness. The base evaluate_isFocusKeyReady returns it unchanged, so it only changes
	/// through the setter unless a subclass computes it.
	/// </summary>
	bool _isFocusKeyReady = true;


    
    /// <summary>
    /// Lazily looks up the nearest FormBase among this object and its parents and caches it. A null
    /// result is not cached, so the lookup repeats on each read until a form is found or one is
    /// assigned.
    /// </summary>
    public FormBase parentForm {
		get {
            if (_parentForm == null) {
				_parentForm = NGUITools.FindInParents<FormBase>(this.gameObject);
			}
			return _parentForm;
		}
		set {
            _parentForm = value;
		}
	}

    /// <summary>
    /// Lets this object start a spatial move in OnKeyPressed and makes it a candidate in
    /// findNeighbor, unless ignoreKeyNav is passed.
    /// </summary>
    public bool isKeyNavEnabled;

    /// <summary>
    /// Original widget size, captured once in firstTimeInit.
    /// </summary>
    public int oriWidth;
    public int oriHeight;

    public bool isStarted;

    private UIWidget _widget;
    /// <summary>
    /// Returns the cached UIWidget, getting or adding one on this GameObject on first read.
    /// </summary>
    public UIWidget widget {
		get {
			if (_widget == null) {
				_widget = gameObject.GetOrAddComponent<UIWidget>();
			}
			return _widget;
		}
		set {
			_widget = value;
		}
	}
    
    public JsonData data;

	public bool isInitialized;
    /// <summary>
    /// Hides the highlight before the first init so every element starts unselected.
    /// </summary>
    protected virtual void Awake() {
		if (goSelect != null) {
			goSelect.SetActive(false);
		}
		firstTimeInit();
	}

	// Use this for initialization
    protected virtual void Start() {
        isStarted = true;
    }
    

	// Update is called once per frame
	protected virtual void Update () {
        // One-shot countdown armed by AddCallbackDelayFrame. With frames = 2 the count goes 2 to
        // 1, then 1 to 0, and the third Update invokes the callback. The count is reset to -1
        // before invoking, so the callback can arm a new delay.
        if(callbackDelayFrameCount > 0)
        {
            callbackDelayFrameCount--;
        }
        else if(callbackDelayFrameCount > -1)
        {
            callbackDelayFrameCount = -1;
            if (callbackDelayFrame != null)
                callbackDelayFrame.Invoke();
        }
    }
    /// <summary>
    /// When false, showSelect turns a request to show the highlight into a hide.
    /// </summary>
    public bool showSelectionOnFocus = true;
    public bool useDefaultSelection = true;
	/// <summary>
	/// Guarded by isInitialized, so Awake and any later explicit calls run the body only once. This
	/// also keeps onPress from being subscribed more than once.
	/// </summary>
	public virtual void firstTimeInit() {
		if (isInitialized) {
			return ;
		}
		isInitialized = true;
        if (widget != null)
        {
            oriWidth = widget.width;
            oriHeight = widget.height;
        }
        UIEventListener.Get(this.gameObject).onPress += onPress;
    }

    protected virtual void onPress(GameObject go, bool state)
    {

    }

    /// <summary>
    /// Both handlers return true when they consumed the key, which stops further processing in
    /// OnKeyPressed.
    /// </summary>
    public delegate bool OnEscapePressed ();
	public OnEscapePressed onEscapePressed;
	public delegate bool OnKeyPressedHandler ();
	public OnKeyPressedHandler onKeyPressedHandler;

    /// <summary>
    /// Reading re-evaluates readiness through evaluate_isFocusKeyReady and stores the result.
    /// </summary>
    public bool isFocusKeyReady
    {
        get
        {
            _isFocusKeyReady = evaluate_isFocusKeyReady();
            return _isFocusKeyReady;
        }
        set
        {
            _isFocusKeyReady = value;
        }
    }

    protected virtual bool evaluate_isFocusKeyReady()
    {
        return _isFocusKeyReady;
    }


    /// <summary>
    /// Returns true when the key was consumed. A locked or disabled object returns false at once.
    /// Within each group of checks the first match wins, so if several direction buttons go down in
    /// the same frame, Up beats Down, Down beats Left, and Left beats Right.
    /// </summary>
    public virtual bool OnKeyPressed () {
		if (isLockedControl) {
			return false;
		}
		if (enabled) {
            if (isKeyHandledOnParent && (parent != null) && parent.OnKeyPressed()) {
                return true;
            } else if (onKeyPressedHandler != null && onKeyPressedHandler()) {
				return true;
			} else if (onEscapePressed != null && (Input.GetKeyDown(KeyCode.Escape) || KeyManager.GetButtonDown("Technique")) && onEscapePressed()) {
				return true;
			}
            if ((FocusKeyUp != null) && KeyManager.GetButtonDown("Up") && FocusKeyUp.gameObject.activeInHierarchy && FocusKeyUp.isFocusKeyReady) {
				GUIManager.instance.selectedGUIObject = FocusKeyUp;
				return true;
			}
            if ((FocusKeyDown != null) && KeyManager.GetButtonDown("Down") && FocusKeyDown.gameObject.activeInHierarchy && FocusKeyDown.isFocusKeyReady) {
				GUIManager.instance.selectedGUIObject = FocusKeyDown;
				return true;
			}
            if ((FocusKeyLeft != null) && KeyManager.GetButtonDown("Move Left") && FocusKeyLeft.gameObject.activeInHierarchy && FocusKeyLeft.isFocusKeyReady) {
				GUIManager.instance.selectedGUIObject = FocusKeyLeft;
				return true;
			}
            if ((FocusKeyRight != null) && KeyManager.GetButtonDown("Move Right") && FocusKeyRight.gameObject.activeInHierarchy && FocusKeyRight.isFocusKeyReady) {
				GUIManager.instance.selectedGUIObject = FocusKeyRight;
				return true;
			}
			// The spatial fallback runs only when no explicit link moved focus, and only this path
			// plays the move sound.
			if (isKeyNavEnabled) {
                var neighbor = GetCurrentNavNeighbor(isSearchSameParentOnly);
				if (neighbor != null) {
					GUIManager.instance.selectedGUIObject = neighbor;
                    SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/GUI_SFX/UI_move");
					return true;
				}
			}
		}
		return false;
	}

    /// <summary>
    /// Converts this frame's direction buttons into signs for findNeighbor. Later checks overwrite
    /// earlier ones, so Left wins over Right and Down wins over Up. With no direction pressed both
    /// stay 0, and findNeighbor returns null.
    /// </summary>
    public GUIObject GetCurrentNavNeighbor(bool sameParentOnly = false)
    {
        int sUp = 0;
        int sRight = 0;
        if (KeyManager.GetButtonDown("Move Right"))
        {
            sRight = 1;
        }
        if (KeyManager.GetButtonDown("Move Left"))
        {
            sRight = -1;
        }
        if (KeyManager.GetButtonDown("Up"))
        {
            sUp = 1;
        }
        if (KeyManager.GetButtonDown("Down"))
        {
            sUp = -1;
        }
        return findNeighbor(sUp, sRight, sameParentOnly);
    }

    public delegate void OnSelected(bool selected);
    public OnSelected onSelected;

    public bool hideSelectionOnUnfocus;

    /// <summary>
    /// On selection, registers the object and its form with GUIManager. For both true and false it
    /// updates the highlight and then notifies onSelected.
    /// </summary>
    public virtual void OnSelect(bool selected) {
        if (selected) {
            if (isSelectParentOnSelect_) {
                GUIManager.instance.selectedGUIObject = parent;
            } else {
                GUIManager.instance.selectedGUIObject = this;
                // The form is reassigned only when it differs from the current selection.
                if (GUIManager.instance.selectedForm != parentForm) {
                    GUIManager.instance.selectedForm = parentForm;
                }
            }
        }
		showSelect(selected);

        if(onSelected != null)
        {
            onSelected(selected);
        }
    }
    
    //child customized
    public virtual void showSelect(bool isShown) {

        // Objects without a highlight object do nothing here.
        if (!goSelect)
        {
            return;
        }
        // Hide requests always apply. A show request is turned into a hide when
        // showSelectionOnFocus is off. It is ignored, leaving the current state, when
        // hideSelectionOnUnfocus is on and this is not the manager's selected object.
        if (isShown && !showSelectionOnFocus)
        {
            isShown = false;
        }
        else if (isShown && hideSelectionOnUnfocus && GUIManager.instance.selectedGUIObject != this)
        {
            return;
        }
        goSelect.SetActive(isShown);
    }

    protected virtual void OnEnable () {
	}
	
	protected virtual void OnDisable () {
	}

	/// <summary>
	/// On first read, snapshots the depth of every UIWidget found by GetComponentsInChildren on
	/// this object. Widgets added afterwards are not in the snapshot.
	/// </summary>
	public System.Collections.Generic.Dictionary<UIWidget, int> oriDepths
	{
		get { 
		    if(_oriDepths == null)
            {
                _oriDepths = new Dictionary<UIWidget, int>();

                var childrenWidgets = this.gameObject.GetComponentsInChildren<UIWidget>();
                for (int i = 0; i < childrenWidgets.Length; i++)
                {
                    _oriDepths.Add(childrenWidgets[i], childrenWidgets[i].depth);
                }
            }
            return _oriDepths; 
        }
		set{
            _oriDepths = value;
		}
	}

	private System.Collections.Generic.Dictionary<UIWidget, int> _oriDepths;
	public int sortOrderOffset;

	/// <summary>
	/// Depths are set from the snapshot, not from the current depth, so offsets do not add up. A
	/// widget that started at 5 goes to 15 with offset 10, and then to 8 with offset 3.
	/// </summary>
	public void setSortOrderOffset(int offset)
	{
	    sortOrderOffset = offset;
        if (oriDepths != null)
        {
            foreach (var kvp in oriDepths)
            {
                kvp.Key.depth = kvp.Value + sortOrderOffset;
            }
        }
    }

    /// <summary>
    /// Picks candidates from customSearchObject's children, or else from siblings under
    /// transform.parent, or else from parentForm's children; with none of these it returns null. A
    /// candidate must lie strictly beyond this transform on the axis. The nearest one by full 3D
    /// distance from this transform wins, so one 3 up and 0 across (distance 3) beats one 1 up and
    /// 5 across (about 5.1).
    /// </summary>
    public GUIObject findNeighbor (int sUp = 0, int sRight = 0, bool sameParentOnly = false, GameObject customSearchObject = null, bool ignoreKeyNav = false)
    {
        GUIObject result = null;
        GUIObject[] gObjs = null;
        var searchingGO = gameObject;

        if (customSearchObject != null) {
            gObjs = customSearchObject.GetComponentsInChildren<GUIObject>();
            searchingGO = customSearchObject;
        } else {
            if (sameParentOnly) {
                gObjs = transform.parent.gameObject.GetComponentsInChildren<GUIObject>();
            } else {
                if (parentForm != null) {
                    gObjs = parentForm.gameObject.GetComponentsInChildren<GUIObject>();
                }
            }
        }
        if (sUp > 0) {
            if (gObjs != null) {
                GUIObject upGUIObj = null;
                for (int i = 0; i < gObjs.Length; i++) {
                    // Skips objects not enabled for key navigation unless ignoreKeyNav is set, and
                    // skips the object being searched from.
                    if (!ignoreKeyNav && !gObjs[i].isKeyNavEnabled) {
                        continue;
                    }
                    if (gObjs[i].gameObject == searchingGO) {
                        continue;
                    }
                    if (gObjs[i].transform.position.y > transform.position.y) {
                        if (upGUIObj == null) {
                            upGUIObj = gObjs[i];
                        } else {
                            if (Vector3.Distance(gObjs[i].transform.position, transform.position) < Vector3.Distance(upGUIObj.transform.position, transform.position)) {
                                upGUIObj = gObjs[i];
                            }
                        }
                    }
                }
                if (upGUIObj != null && upGUIObj.gameObject != searchingGO) {
                    result = upGUIObj;
                }
            }
        } else if (sUp < 0) {
            if (gObjs != null) {
                GUIObject downGUIObj = null;
                for (int i = 0; i < gObjs.Length; i++) {
                    if (!ignoreKeyNav && !gObjs[i].isKeyNavEnabled) {
                        continue;
                    }
                    if (gObjs[i].gameObject == searchingGO) {
                        continue;
                    }
                    if (gObjs[i].transform.position.y < transform.position.y) {
                        if (downGUIObj == null) {
                            downGUIObj = gObjs[i];
                        } else {
                            if (Vector3.Distance(gObjs[i].transform.position, transform.position) < Vector3.Distance(downGUIObj.transform.position, transform.position)) {
                                downGUIObj = gObjs[i];
                            }
                        }
                    }
                }
                if (downGUIObj != null && downGUIObj.gameObject != searchingGO) {
                    result = downGUIObj;
                }
            }
        }
        // A plain if rather than else if, so when both sUp and sRight are non-zero a horizontal
        // hit replaces the vertical result.
        if (sRight > 0) {
            if (gObjs != null) {
                GUIObject rightGUIObj = null;
                for (int i = 0; i < gObjs.Length; i++) {
                    if (!ignoreKeyNav && !gObjs[i].isKeyNavEnabled) {
                        continue;
                    }
                    if (gObjs[i].gameObject == searchingGO) {
                        continue;
                    }
                    if (gObjs[i].transform.position.x > transform.position.x) {
                        if (rightGUIObj == null) {
                            rightGUIObj = gObjs[i];
                        } else {
                            if (Vector3.Distance(gObjs[i].transform.position, transform.position) < Vector3.Distance(rightGUIObj.transform.position, transform.position)) {
                                rightGUIObj = gObjs[i];
                            }
                        }
                    }
                }
                if (rightGUIObj != null && rightGUIObj.gameObject != searchingGO) {
                    result = rightGUIObj;
                }
            }
        } else if (sRight < 0) {
            if (gObjs != null) {
                GUIObject leftGUIObj = null;
                for (int i = 0; i < gObjs.Length; i++) {
                    if (!ignoreKeyNav && !gObjs[i].isKeyNavEnabled) {
                        continue;
                    }
                    if (gObjs[i].gameObject == searchingGO) {
                        continue;
                    }
                    if (gObjs[i].transform.position.x < transform.position.x) {
                        if (leftGUIObj == null) {
                            leftGUIObj = gObjs[i];
                        } else {
                            if (Vector3.Distance(gObjs[i].transform.position, transform.position) < Vector3.Distance(leftGUIObj.transform.position, transform.position)) {
                                leftGUIObj = gObjs[i];
                            }
                        }
                    }
                }
                if (leftGUIObj != null && leftGUIObj.gameObject != searchingGO) {
                    result = leftGUIObj;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Highlight shown or hidden by showSelect and hidden in Awake.
    /// </summary>
    public GameObject goSelect;



    public delegate void CallbackDelayFrame();
    /// <summary>
    /// A single slot. A new AddCallbackDelayFrame call replaces a pending callback and restarts its
    /// count.
    /// </summary>
    private CallbackDelayFrame callbackDelayFrame;
    private int callbackDelayFrameCount = -1;

    /// <summary>
    /// A frames value of zero or less, or a null callback, is ignored and leaves any pending
    /// callback as it was.
    /// </summary>
    public void AddCallbackDelayFrame(int frames, CallbackDelayFrame callback)
    {
        if(frames <= 0 || callback==null)
        {
            return;
        }
        callbackDelayFrameCount = frames;
        callbackDelayFrame = callback;
    }

    public delegate bool ProcessKey();

    public ProcessKey processKey;
}
