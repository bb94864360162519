/*
 * A single shared yes/no dialog, created on first use and reused afterwards. show fills the text
 * and buttons, stores the callback, activates the object and raises a static flag. The next Update
 * reads that flag to take GUI focus and remember what had it. OnKeyPressed treats Jump or Pause as
 * yes and Escape or Technique as no. Either answer hides the dialog, schedules the old focus to
 * return on the next frame, and then invokes the callback with true or false.
 */
using UnityEngine;
using LitJson;

public class FormPopUp : GUIObject
{
	public delegate void Callback(bool answer);
	protected static FormPopUp _instance = null;

	public UISprite bgDim;
	public UILabel label;
	public CustomButton btnAccept;
	public CustomButton btnCancel;
	public Callback callback;
	private UIPanel _panel;

	public GUIObject previousSelectedGUIObject;
	/// <summary>
	/// Static so show can raise it before the instance is active; the first Update after activation
	/// consumes it.
	/// </summary>
	static bool isShownNextFrame = false;

	/// <summary>
	/// When set, the next hide keeps previousSelectedGUIObject and does not schedule a refocus;
	/// hide then clears the flag.
	/// </summary>
	public bool skipNextRefocus = false;

	protected override void Update() {
		base.Update();
		if (isShownNextFrame) {
			isShownNextFrame = false;
			// The popup itself is excluded, so calling show while it is already open keeps the
			// earlier focus target for hide to restore.
			if (GUIManager.instance.selectedGUIObject != null && GUIManager.instance.selectedGUIObject != instance) {
				instance.previousSelectedGUIObject = GUIManager.instance.selectedGUIObject;
			}
			GUIManager.instance.selectedGUIObject = instance;
		}
	}

	protected override void Awake() {
		base.Awake();
		gameObject.SetActive(false);
	}

	/// <summary>
	/// The first access loads GUI/FormPopUp under the popup container; Awake then deactivates it
	/// until show runs.
	/// </summary>
	new public static FormPopUp instance {
		get {
			if (_instance == null) {
				_instance = GUIManager.instance.popupContainer.InstantiatePrefab<FormPopUp> (Resources.Load ("GUI/FormPopUp") as GameObject);
			}
			return _instance;
		}
		set {
			_instance = value;
		}
	}

	public UIPanel panel
	{
		get {
			if (_panel == null)
			{
				_panel = gameObject.GetOrAddComponent<UIPanel>();
			}
			return _panel;
		}
		set {
			_panel = value;
		}
	}

	/// <summary>
	/// A null accept or cancel hides that button. Otherwise the string is used as a GUI string key,
	/// and the button is bound to Jump or Technique, the inputs OnKeyPressed checks.
	/// </summary>
	public static void show (string desc, string accept = null, string cancel = null, Callback _callback = null)
	{
		isShownNextFrame = true;

		// Replaces any earlier callback, so re-showing an open popup drops the pending one.
		instance.callback = _callback;
		if (desc != null) {
			instance.label.text = desc;
		} else {
			instance.label.text = string.Empty;
		}
		if (accept != null) {
			instance.btnAccept.gameObject.SetActive(true);
			instance.btnAccept.actionName = ConfigManager.GetGUIString(accept);
			instance.btnAccept.buttonName = "Jump";
			instance.btnAccept.UpdateCurrentKey();
		} else {
			instance.btnAccept.gameObject.SetActive(false);
		}
		if (cancel != null) {
			instance.btnCancel.gameObject.SetActive(true);
			instance.btnCancel.actionName = ConfigManager.GetGUIString(cancel);
			instance.btnCancel.buttonName = "Technique";
			instance.btnCancel.UpdateCurrentKey();
		} else {
			instance.btnCancel.gameObject.SetActive(false);
		}
		instance.gameObject.SetActive(true);
	}
	
	public void hide ()
	{
		if (instance.previousSelectedGUIObject != null) {
			if (skipNextRefocus) {
				skipNextRefocus = false;
			} else {
				GUIManager.instance.selectOnNextFrameObject = instance.previousSelectedGUIObject;
				instance.previousSelectedGUIObject = null;
			}
			
		}
		instance.gameObject.SetActive(false);
	}
	
	public override bool OnKeyPressed()
	{
		if (enabled) {
			if (      // Yes Button 
				KeyManager.GetButtonDown("Jump")
				|| KeyManager.GetButtonDown("Pause") // I don't need it to be close with PAUSE, but this will help to reduce the number of input when usually save game: PAUSE -> enter -> enter or BPading: PAUSE -> SKIP -> Jump
				) {
				// Hiding before the callback lets the callback call show again without being
				// hidden right afterwards.
				instance.hide();
				if (instance.callback != null) {
					instance.callback.Invoke(true);
				}
				GUIManager.instance.hideSelectionIndicatorIfNeeded();
				return true;
			} else if (       // No Button                                       
				Input.GetKeyDown(KeyCode.Escape) 
 				|| KeyManager.GetButtonDown("Technique")
				)
			{
				// Disable the pop up to refocus
				instance.skipNextRefocus = false;

				instance.hide();
				if (instance.callback != null) {
					instance.callback.Invoke(false);
				}
				
				SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/GUI_SFX/UI_fail", false, true);
				return true;
			}
		}
		if (base.OnKeyPressed())
		{
			return true;
		}
		return false;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		if (bgDim != null)
		{
			// Anchors the dim background to the GUI root with 100-unit offsets outward on each
			// side.
			bgDim.SetAnchor(GUIManager.root.gameObject, -100, -100, 100, 100);
		}
	}
}
