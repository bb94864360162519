/*
 * Runs an options screen with two categories that share one title label and are cycled with the
 * Inventory and Map buttons: a key-binding list (category 0) and a settings list (category 1),
 * both built from ConfigManager.OptionsConfig. Each "controls" entry is an array whose slots
 * controlIndex*2 and controlIndex*2+1 hold the two bindings (primary and secondary column) for the
 * keyboard pair (controlIndex 0) or controller pair (controlIndex 1). Rebinding begins when
 * applyToggledIndex_listControls marks a row, after which Update reads the next key, checks it
 * against the key atlas and for duplicates, then writes it or opens a swap popup. The
 * removeControlFocusNextFrame countdown later ends rebinding and fires
 * KeyManager.onControlsChange. Settings step left or right, most applying at once, while
 * Resolution and Language wait for a confirming popup; options are saved whenever the form is
 * disabled.
 */
using LitJson;
using UnityEngine;

public class FormSettings : FormBase
{
	public UIWidget mouseInputHit;

	public ListBase listControls;
	public ListBase listSettings;

	public GUIObject currentList;

	public UILabel label;

	/// <summary>
	/// Local X positions for the column cursor goSubSelect_Controls; OnKeyPressed moves it here for
	/// column 0 ("value") or column 1 ("value2") and keeps its Y and Z.
	/// </summary>
	public float listControls_sub0_X = 215;
	public float listControls_sub1_X = 330;

	/// <summary>
	/// Category names in category-index order; the name at currentCatIndex is also used as the GUI
	/// string key for the title label.
	/// </summary>
	public string[] equipmentTypes = new string[] {"Controls", "Settings"};
	
	/// <summary>
	/// Binding held by the toggled row and column when rebinding began, with brackets stripped;
	/// Escape restores it, and pressing the Jump key during rebinding reuses it.
	/// </summary>
	private string oldKeyInput;
	
	public GameObject goSubSelect_Controls;
	
	public CustomButton btnNext;
	public CustomButton btnBack;
	public CustomButton btnApply;
	public CustomButton btnCancel;

	public SlideItem siControlType;

	public GameObject[] gamePad;

	public UILabel[] labelLT;
	public UILabel[] labelRT;
	public UILabel[] labelLB;
	public UILabel[] labelRB;
	public UILabel[] labelAnalogLeft;
	public UILabel[] labelSelect;
	public UILabel[] labelStart;
	public UILabel[] labelY;
	public UILabel[] labelB;
	public UILabel[] labelX;
	public UILabel[] labelA;
	public UILabel[] labelAnalogRight;

	/// <summary>
	/// Frame countdown that ends rebinding: -1 means idle, and Update lowers a positive value by
	/// one each frame and releases focus when it finds 0. For example, a value of 2 becomes 1, then
	/// 0, and rebinding ends on the third Update.
	/// </summary>
	private int removeControlFocusNextFrame = -1;
	
	/// <summary>
	/// Column being edited in the controls list (0 or 1); picks "value" or "value2" in the row data
	/// and is added to controlIndex*2 to choose the config slot.
	/// </summary>
	private int selectedSubIndex = 0;

	protected int _currentCatIndex = -1;

	private bool _isChangingSetting = false;
	
	/// <summary>
	/// Setting item's selectedIndex recorded when editing began, restored on cancel or when a popup
	/// is declined; reset to -1 once an edit ends.
	/// </summary>
	private int oldSettingValue = -1;

	/// <summary>
	/// Pending key and row kept while the duplicate-key popup is open, because
	/// onAnswer_changeKeyDup runs later as a callback.
	/// </summary>
	private string keyName_waitAnsDup;

	private int toggledIndex_waitAnsDup = -1;

	/// <summary>
	/// Row already holding the pressed key, as returned by checkKeyDuplication; -1 means no
	/// conflict.
	/// </summary>
	private int dupFuncIndex = -1;

	/// <summary>
	/// Which slot (0 or 1) of dupFuncIndex holds the conflicting key; written by
	/// checkKeyDuplication as a side effect.
	/// </summary>
	private int dupSubIndex = -1;

	public FormSettings():base()
	{}
	
	public override void firstTimeInit()
	{
		base.firstTimeInit();
		
		// The list reports toggle changes and routes keys back to this form, so rebinding logic
		// lives here and not in ListBase.
		listControls.applyToggledIndex = this.applyToggledIndex_listControls;
		listControls.processKey = this.processKey_listControls;
		listControls.hideSelectionOnUnfocus = true;

		GUIManager.instance.selectedGUIObject = this.currentList;

		// Control-type slider entries: index 0 keyboard, 1 controller 1, 2 controller 2;
		// renderList treats any index above 1 as gamepad mode.
		this.siControlType.render(ConfigManager.GetGUIString("controlType"), new LitJson.JsonData().ToListDataFromLabels(new string[] { ConfigManager.GetGUIString("keyBoard"), ConfigManager.GetGUIString("controller") + " 1", ConfigManager.GetGUIString("controller") + " 2" }));

		
		KeyManager.instance.onControlsChange += this.onControlsChange;
		
		// UI submit follows whatever key is bound to Jump; onControlsChange refreshes it after any
		// rebinding.
		GUIManager.instance.uiCamera.submitKey0 = KeyManager.getKeyEnum("Jump", false, -1);
		
		// Full-screen hit area stretched over the root; it stays hidden and is shown only while a
		// control row is toggled for rebinding.
		this.mouseInputHit.SetAnchor(GUIManager.instance.rootSize.gameObject, 0, 0, 0, 0);
		this.mouseInputHit.gameObject.SetActive(false);

		this.updateControlLabels();
		
		// Settings rows are never toggled; their editing is driven entirely from OnKeyPressed.
		this.listSettings.isItemToggleEnabled = false;

		this.siControlType.onSelectedIndexChanged += this.onSelectedIndexChanged_siControlType;

		// Gamepad mode selects the third slider entry; otherwise the stored control type picks
		// entry 0 or 1.
		if(ConfigManager.controllerMode == (int)KeyManager.CONTROLLER_MODE.GAMEPAD_1)
		{
			this.siControlType.selectedIndex = 2;
		}
		else
		{
			this.siControlType.selectedIndex = ConfigManager.controlType;
		}
		
		this.renderList(this.siControlType.selectedIndex);
	}
	
	/// <summary>
	/// Changing control type re-renders the controls category, which also switches the controller
	/// mode; the slider highlight is turned back on because renderList hides it.
	/// </summary>
	private void onSelectedIndexChanged_siControlType()
	{
		this.renderList(0);
		this.siControlType.goSelect.SetActive (true);
	}
	
	/// <summary>
	/// Called through KeyManager.onControlsChange whenever bindings are committed, so every
	/// key-dependent display and the UI submit key follow the new bindings.
	/// </summary>
	public void onControlsChange()
	{
		GUIManager.instance.uiCamera.submitKey0 = KeyManager.getKeyEnum("Jump", false, -1);
		this.updateControlLabels();
		
		KeyMap.instance.UpdateKeyMap();
		GUIManager.instance.UpdateCustomButtons();
	}
	
	/// <summary>
	/// Each hint button shows the key currently bound to its buttonName together with a localized
	/// action text; this ends by refreshing the gamepad diagram labels.
	/// </summary>
	public void updateControlLabels()
	{
		btnNext.buttonName = "Map";
		btnNext.actionName = ConfigManager.GetGUIString("ScrSetting_Next");
		btnNext.UpdateCurrentKey();
		
		btnBack.buttonName = "Inventory";
		btnBack.actionName = ConfigManager.GetGUIString("ScrSetting_Back");
		btnBack.UpdateCurrentKey();
		
		btnApply.buttonName = "Jump";
		btnApply.actionName = ConfigManager.GetGUIString("ScrSetting_applyChanges");
		btnApply.UpdateCurrentKey();
		
		btnCancel.buttonName = "Technique";
		btnCancel.actionName = ConfigManager.GetGUIString("ScrSetting_revertChanges");
		btnCancel.UpdateCurrentKey();

		RenderGamePad();
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
		
		// Renders once with the slider index, then the assignment below re-renders category 0,
		// focuses its list and sets the title.
		this.renderList(this.siControlType.selectedIndex);
		
		this.updateControlLabels();
		
		currentCatIndex = 0;
	}
	
	
	/// <summary>
	/// The setter stores the index, then renders that category, focuses its list and sets the
	/// title; a negative index or an unloaded OptionsConfig stops after storing. Values must stay
	/// within equipmentTypes.
	/// </summary>
	public int currentCatIndex
	{
		get
		{
			return _currentCatIndex;
		}
		set
		{
			_currentCatIndex = value;
			
			if (_currentCatIndex < 0 || ConfigManager.OptionsConfig == null)
				return;
			
			this.renderList(_currentCatIndex);
			
			GUIManager.instance.selectedGUIObject = this.currentList;
			this.label.text = ConfigManager.GetGUIString(equipmentTypes[_currentCatIndex]);
		}
	}
	
	public void goPrevCat()
	{
		// Wraps around: from 0 it jumps to the last category (1), and goNextCat wraps from the
		// last back to 0.
		if (currentCatIndex > 0)
		{
			currentCatIndex--;
		}
		else
		{
			currentCatIndex = equipmentTypes.Length - 1;
		}
	}

	public void goNextCat()
	{
		if (currentCatIndex < equipmentTypes.Length - 1)
		{
			currentCatIndex++;
		}
		else
		{
			currentCatIndex = 0;
		}
	}
	
	/// <summary>
	/// Handles category switching, column choice in the controls list and setting edits in category
	/// 1; any key not consumed here is passed to the base form.
	/// </summary>
	public override bool OnKeyPressed()
	{
		string keyName;
		if (enabled)
		{
			// Category switching is blocked while the control-type slider is toggled or a setting
			// is being edited, so an edit can't be left half-applied.
			if ( KeyManager.GetButtonDown("Inventory") && !siControlType.isToggled && !isChangingSetting)
			{
				goPrevCat();
				return true;
			}
			else if ( KeyManager.GetButtonDown("Map") && !siControlType.isToggled && !isChangingSetting)
			{
				goNextCat();
				return true;
			}
			
			if (GUIManager.instance.selectedGUIObject == listControls)
			{
				if( KeyManager.GetButtonDown("Move Right") )
				{
					this.goSubSelect_Controls.transform.localPosition = new Vector3(this.listControls_sub1_X, this.goSubSelect_Controls.transform.localPosition.y, this.goSubSelect_Controls.transform.localPosition.z);
					this.selectedSubIndex = 1;
					return true;
				}
				else if(KeyManager.GetButtonDown("Move Left"))
				{
					this.goSubSelect_Controls.transform.localPosition = new Vector3(this.listControls_sub0_X, this.goSubSelect_Controls.transform.localPosition.y, this.goSubSelect_Controls.transform.localPosition.z);
					this.selectedSubIndex = 0;
					return true;
				}
			}
			else
			{
				// Only the settings category is handled below; keyName identifies the setting so
				// Resolution and Language can be held back for confirmation.
				if (currentCatIndex == 1)
				{
					ListSettingsItem lsi = this.listSettings.items[this.listSettings.selectedIndex].GetComponent<ListSettingsItem>();
					keyName = lsi.data["stringKey"].ToString();
					if (KeyManager.GetButtonDown("Move Left") && this.listSettings.selectedIndex >= 0)
					{
						// The first step of an edit records the old value and enters edit mode,
						// which locks list navigation and shows the apply and cancel buttons.
						if (!isChangingSetting)
						{
							oldSettingValue = this.listSettings.items[this.listSettings.selectedIndex].GetComponent<ListSettingsItem>().selectedIndex;
							isChangingSetting = true;
						}

						this.listSettings.items[this.listSettings.selectedIndex].GetComponent<ListSettingsItem>().goBack();
						// Settings other than Resolution and Language are committed after every
						// step, which also ends edit mode again.
						if (!keyName.In("Resolution", "Language"))
						{
							ApplySettingsChange();
						}

						return true;
					}
					else if (KeyManager.GetButtonDown("Move Right") && this.listSettings.selectedIndex >= 0
				        	|| ((KeyManager.GetButtonDown("Jump") || KeyManager.GetButtonDown("Pause")) && !isChangingSetting))
					{
						if (!isChangingSetting)
						{
							oldSettingValue = this.listSettings.items[this.listSettings.selectedIndex].GetComponent<ListSettingsItem>().selectedIndex;
							isChangingSetting = true;
						}

						this.listSettings.items[this.listSettings.selectedIndex].GetComponent<ListSettingsItem>().goNext();
						if (!keyName.In("Resolution", "Language"))
						{
							ApplySettingsChange();
						}

						return true;
					}
					else if (KeyManager.GetButtonDown("Jump") || KeyManager.GetButtonDown("Pause"))
					{
						if (this.listSettings.selectedIndex >= 0 && isChangingSetting)
						{
							if (keyName == "Resolution")
							{
								btnApply.actionName = ConfigManager.GetGUIString("OK");
								btnCancel.actionName = ConfigManager.GetGUIString("cancel");

								// The popup answer decides the edit: OK writes the chosen index
								// into the options config and applies it, cancel restores the
								// recorded value; both end edit mode.
								FormPopUp.show((string)ConfigManager.DescConfig["settings"]["ChangeResolutionWarning"], "OK", "cancel", delegate (bool answer)
                                {
                                    if (answer)
                                    {
                                        GUIManager.changedResolution = true;

                                        // The list row index is used directly as the settings
                                        // config index, since renderList builds the rows from that
                                        // config in the same order.
                                        ConfigManager.OptionsConfig["settings"][this.listSettings.selectedIndex]["value"] = lsi.selectedIndex;
                                        GUIManager.applySetting(lsi.data["stringKey"].ToString());
                                    }
                                    else
                                    {
                                        lsi.selectedIndex = oldSettingValue;
                                    }

                                    isChangingSetting = false;
                                    oldSettingValue = -1;
                                });

								return true;
							}
							else if (keyName == "Language")
							{
								Debug.Log("Language");
								btnApply.actionName = ConfigManager.GetGUIString("OK");
								btnCancel.actionName = ConfigManager.GetGUIString("cancel");

								FormPopUp.show((string)ConfigManager.DescConfig["settings"]["ChangeLanguageWarning"], "OK", "cancel", delegate (bool answer)
								{
									if (answer)
									{
										ConfigManager.OptionsConfig["settings"][this.listSettings.selectedIndex]["value"] = lsi.selectedIndex;
										GUIManager.applySetting(lsi.data["stringKey"].ToString());

                                        // Accepting a language change applies it, saves the player
                                        // inventory and returns to the menu through
                                        // onAnswerQuitToMenu.
                                        ConfigManager.savePlayerInventory();
                                        GUIManager.instance.onAnswerQuitToMenu( true );
									}
									else
									{
										lsi.selectedIndex = oldSettingValue;
									}

									isChangingSetting = false;
									oldSettingValue = -1;
								});

								return true;
							}
							else
							{
								ConfigManager.OptionsConfig["settings"][this.listSettings.selectedIndex]["value"] = lsi.selectedIndex;
								GUIManager.applySetting(lsi.data["stringKey"].ToString());

								isChangingSetting = false;
								oldSettingValue = -1;

								return true;
							}
						}
					}

					// Technique or Escape cancels an open edit by restoring the recorded value;
					// with no edit open the key falls through to the base form.
					if (KeyManager.GetButtonDown("Technique") || Input.GetKeyDown(KeyCode.Escape))
					{
						if (isChangingSetting && this.listSettings.selectedIndex >= 0)
						{
							lsi.selectedIndex = oldSettingValue;
							isChangingSetting = false;
							oldSettingValue = -1;
							
							return true;
						}
					}
				}
			}
		}
		
		if (base.OnKeyPressed())
		{
			return true;
		}

        return false;
    }
	
	/// <summary>
	/// Commits the selected setting: its selectedIndex is written to
	/// OptionsConfig["settings"][row]["value"] and applied by key name, and edit mode ends; for
	/// Resolution the same commit waits for the popup answer.
	/// </summary>
	private void ApplySettingsChange()
	{
		ListSettingsItem lsi = this.listSettings.items[this.listSettings.selectedIndex].GetComponent<ListSettingsItem>();
		string keyName = lsi.data["stringKey"].ToString();
		if (keyName == "Resolution")
		{
			btnApply.actionName = ConfigManager.GetGUIString("OK");
			btnCancel.actionName = ConfigManager.GetGUIString("cancel");
			
			FormPopUp.show((string)ConfigManager.DescConfig["settings"]["ChangeResolutionWarning"], "OK", "cancel", delegate (bool answer)
			{
				if (answer)
				{
					GUIManager.changedResolution = true;
					
					ConfigManager.OptionsConfig["settings"][this.listSettings.selectedIndex]["value"] = lsi.selectedIndex;
					GUIManager.applySetting(lsi.data["stringKey"].ToString());
				}
				else
				{
					lsi.selectedIndex = oldSettingValue;
				}
				
				isChangingSetting = false;
				oldSettingValue = -1;
			});
		}
		else
		{
			ConfigManager.OptionsConfig["settings"][this.listSettings.selectedIndex]["value"] = lsi.selectedIndex;
			GUIManager.applySetting(lsi.data["stringKey"].ToString());
			
			isChangingSetting = false;
			oldSettingValue = -1;
		}
	}

	/// <summary>
	/// Setting this flag also plays the row's toggled animation, locks list navigation and shows or
	/// hides the apply and cancel buttons; with no selected row only the flag changes.
	/// </summary>
	public bool isChangingSetting
	{
		get
		{
			return _isChangingSetting;
		}
		set
		{
			_isChangingSetting = value;
			if (this.listSettings.selectedIndex >= 0)
			{
				this.listSettings.items[this.listSettings.selectedIndex].GetComponent<ListSettingsItem>().playToggledAnim(_isChangingSetting? 1: 0);
				this.listSettings.isNavLocked = _isChangingSetting;
				this.btnApply.gameObject.SetActive(_isChangingSetting);
				this.btnCancel.gameObject.SetActive(_isChangingSetting);
			}
		}
	}

    /// <summary>
    /// Shows only the gamepad diagram whose array index equals ConfigManager.controllerMode and
    /// hides the rest.
    /// </summary>
    private void UpdateShowGamePad()
    {
        for (int i = 0; i < gamePad.Length; i++)
        {
            if ( i == ConfigManager.controllerMode )
            {
                gamePad[i].SetActive(true);
            }
            else
            {
                gamePad[i].SetActive(false);
            }
        }
        
    }

	/// <summary>
	/// Sets the category without touching the title or focus, hides all three widgets, switches
	/// controller mode from the slider, then rebuilds the chosen list from the options config.
	/// </summary>
	public void renderList(int index)
	{
		_currentCatIndex = index;
		this.listControls.gameObject.SetActive(false);
		this.siControlType.gameObject.SetActive(false);
		this.listSettings.gameObject.SetActive(false);
        if (siControlType.selectedIndex > 1)
        {
			KeyManager.SetControllerMode((int)KeyManager.CONTROLLER_MODE.GAMEPAD_1);//joystick
            UpdateShowGamePad();
        }
        else
        {
			KeyManager.SetControllerMode((int)KeyManager.CONTROLLER_MODE.KEYBOARD);//keyboard
            UpdateShowGamePad();
        }
        // Maps the slider to a binding pair: entry 0 gives 0, and entries 1 and 2 both give 1. For
        // example, slider 2 reads slots 2 and 3 of each controls entry.
        int controllerIndex = siControlType.selectedIndex > 1 ? 1 : siControlType.selectedIndex;
        if (controllerIndex < 1)
            controllerIndex = 0;

		if (index == 0)
		{
			this.listControls.gameObject.SetActive(true);
			this.siControlType.gameObject.SetActive(true);

			JsonData controlsConfig = new JsonData();
			JsonData newL;
			for (int i = 0; i < ConfigManager.OptionsConfig["controls"].Count; i++)
			{
				newL = new JsonData();
				string key = ConfigManager.OptionsConfig["controls"].GetKeyByIndex(i);
				// Pause gets no row, and Technique and Jump use label keys that also name their
				// cancel and accept roles.
				if (key == "Pause") continue;
				if (key == "Technique") key = "Technique_Cancel";
				if (key == "Jump") key = "Jump_Accept";
				newL["label"] = ConfigManager.GetGUIString(key);
				// Both bindings are shown in brackets, for example "[Space]"; the brackets are
				// stripped again when oldKeyInput is recorded.
				newL["value"] = "[" + ConfigManager.OptionsConfig["controls"][i][controllerIndex*2+0].ToString() + "]";
				newL["value2"] = "[" + ConfigManager.OptionsConfig["controls"][i][controllerIndex*2+1].ToString() + "]";
				if (controllerIndex > 0)
				{
					newL["isLocalizeKey"] = true;
				}
				
				newL["useButtonImage"] = true;
				controlsConfig.Add(newL);
			}
			
			listControls.renderList(controlsConfig);

			currentList = listControls;
			// Selecting the first row focuses the list; the slider highlight is hidden so only one
			// control appears selected.
			listControls.selectFirstIndex();
			siControlType.goSelect.SetActive(false);
		}
		else if (index == 1)
		{
			this.listSettings.gameObject.SetActive(true); 
			
			JsonData settingsConfig = new JsonData();
			JsonData newL;
			for (int i = 0; i < ConfigManager.OptionsConfig["settings"].Count; i++)
			{
				newL = new JsonData();
				
				string key = ConfigManager.OptionsConfig["settings"].GetKeyByIndex(i);
				
				string label = ConfigManager.GetGUIString(key);
				
				newL["label"] = label;
				newL["stringKey"] = key;
				// Each row keeps its current value, plus an option list taken either from
				// localized GUI strings named by valuesKey or from the config's own values array.
				newL["value"] = ConfigManager.OptionsConfig["settings"][key]["value"];

				if (ConfigManager.OptionsConfig["settings"][key].ContainsKey("valuesKey"))
				{
					string valuesKey = (string) ConfigManager.OptionsConfig["settings"][key]["valuesKey"];
					newL["values"] = ConfigManager.guiStrings[valuesKey];
				}
				else
				{
					newL["values"] = ConfigManager.OptionsConfig["settings"][key]["values"];
				}
				if (controllerIndex > 0)
				{
					newL["isLocalizeKey"] = true;
				}

				settingsConfig.Add(newL);
			}
			
			listSettings.renderList(settingsConfig);
			
			currentList = listSettings;
			listSettings.selectFirstIndex();
		}
	}

    /// <summary>
    /// Fills both label sets (index 0 and 1, one per gamepad diagram) with the action bound to each
    /// button; the analog sticks always show Movement and Look.
    /// </summary>
    public void RenderGamePad()
    {
        labelLT[0].text = GetGamePadActionName("LT");
        labelRT[0].text = GetGamePadActionName("RT");
        labelLB[0].text = GetGamePadActionName("LB");
        labelRB[0].text = GetGamePadActionName("RB");
        labelAnalogLeft[0].text = ConfigManager.GetGUIString("Movement");
        labelAnalogRight[0].text = ConfigManager.GetGUIString("Look");
        labelSelect[0].text = GetGamePadActionName("Back");
        labelStart[0].text = GetGamePadActionName("Start");
        labelA[0].text = GetGamePadActionName("Button A");
        labelB[0].text = GetGamePadActionName("Button B");
        labelX[0].text = GetGamePadActionName("Button X");
        labelY[0].text = GetGamePadActionName("Button Y");

        labelLT[1].text = GetGamePadActionName("LT");
        labelRT[1].text = GetGamePadActionName("RT");
        labelLB[1].text = GetGamePadActionName("LB");
        labelRB[1].text = GetGamePadActionName("RB");
        labelAnalogLeft[1].text = ConfigManager.GetGUIString("Movement");
        labelAnalogRight[1].text = ConfigManager.GetGUIString("Look");
        labelSelect[1].text = GetGamePadActionName("Back");
        labelStart[1].text = GetGamePadActionName("Start");
        labelA[1].text = GetGamePadActionName("Button A");
        labelB[1].text = GetGamePadActionName("Button B");
        labelX[1].text = GetGamePadActionName("Button X");
        labelY[1].text = GetGamePadActionName("Button Y");
    }

    /// <summary>
    /// Scans controls entries in config order and returns the localized name of the first action
    /// whose entry contains the button name, or "Undefined" if none does. For example, if the Jump
    /// entry holds "Button A", label A shows the Jump text.
    /// </summary>
    public string GetGamePadActionName(string buttonName)
    {
        for (int i = 0; i < ConfigManager.OptionsConfig["controls"].Count; i++)
        {
            if (ConfigManager.OptionsConfig["controls"][i].ContainsString(buttonName))
            {
                return ConfigManager.GetGUIString(ConfigManager.OptionsConfig["controls"].GetKeyByIndex(i));
            }
        }
        return "Undefined";
    }

	/// <summary>
	/// Key handler for the controls list while it is the top-priority key processor. Escape, except
	/// on the Technique row, restores oldKeyInput to both the row data and the config, untoggles
	/// the row, unlocks navigation and plays the fail sound. Any other key starts the release
	/// countdown; it always returns true so no other handler sees the key.
	/// </summary>
	public bool processKey_listControls()
	{
        int controlIndex = siControlType.selectedIndex > 1 ? 1 : siControlType.selectedIndex;
        if( Input.GetKeyDown(KeyCode.Escape) && listControls.toggledIndex >= 0 && ConfigManager.OptionsConfig["controls"].GetKeyByIndex(listControls.toggledIndex) != "Technique")
		{
			if (selectedSubIndex == 0)
			{
				listControls.data[listControls.toggledIndex]["value"] = "[" + oldKeyInput + "]";
				ConfigManager.OptionsConfig["controls"][listControls.toggledIndex][controlIndex*2+0] = oldKeyInput;
			}
			else
			{
				listControls.data[listControls.toggledIndex]["value2"] = "[" + oldKeyInput + "]";
				ConfigManager.OptionsConfig["controls"][listControls.toggledIndex][controlIndex*2+1] = oldKeyInput;
			}
			
			listControls.toggledIndex = -1;
			
			GUIManager.instance.selectOnNextFrameObject = listControls;
			
			listControls.isNavLocked = false;
			
			this.mouseInputHit.gameObject.SetActive(false);
			
			SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/GUI_SFX/UI_fail");
			
			return true;
		}

		if (KeyManager.anyKey) {
			removeControlFocusNextFrame = 2;
		}
		
		return true;
	}
	
	/// <summary>
	/// True when keyName equals either binding of actionName in the pair chosen by controlType
	/// (slots controlType*2 and controlType*2+1).
	/// </summary>
	private bool IsKey(string keyName, string actionName, int controlType)
	{
		return (keyName == ConfigManager.OptionsConfig["controls"][actionName][controlType * 2].ToString() || keyName == ConfigManager.OptionsConfig["controls"][actionName][controlType * 2 + 1].ToString());
	}

	protected override void Update()
	{
		base.Update();
		
		// Capture runs only while a row is toggled; each frame takes one input, with a joystick
		// name overriding mouse buttons and mouse buttons overriding typed text.
		if (listControls.toggledIndex >= 0)
		{
			int controlIndex = siControlType.selectedIndex > 1 ? 1 : siControlType.selectedIndex;
			int type;
			string joystickName = getInputKeyName(out type);
			if (!string.IsNullOrEmpty(Input.inputString) || joystickName != null || Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
			{
				string keyName = string.Empty;
				bool isAssignedJump = false;
				if (!string.IsNullOrEmpty(Input.inputString))
				{
					// Only the first typed character is used, upper-cased so letters match atlas
					// names; Enter, Return and space all become "Space".
					keyName = Input.inputString[0].ToString();
					
					keyName = keyName.ToUpper();
					
					switch (keyName)
					{
					case "\n":
					case "\r":
						keyName = "Space";
						break;
					case " ":
						keyName = "Space";
						break;
					case "\b":
						keyName = "Backspace";
						break;
					}
				}
				
				if (Input.GetMouseButtonDown(0))
				{
					keyName = "Mouse Left";
				}
				if (Input.GetMouseButtonDown(1))
				{
					keyName = "Mouse Right";
				}
				
				if (joystickName != null)
				{
					keyName = joystickName;
				}

				// Pressing the Jump key while no release is pending keeps the old binding; nothing
				// is written in this branch.
				if (this.removeControlFocusNextFrame == -1 && IsKey(keyName, "Jump", controlIndex))
				{
					isAssignedJump = true;
					keyName = oldKeyInput;
				}
				else
				{
					// Reduces the key to its atlas sprite name, for example "Left Analog: Click"
					// becomes "Left Analog"; keys without a sprite are ignored and any pending
					// release is cancelled.
					string keyTemp = keyName;
					if (keyTemp.Contains("Right Analog"))
						keyTemp = "Right Analog";
					if (keyTemp.Contains("Left Analog"))
						keyTemp = "Left Analog";
					if (keyTemp.Contains(":"))
						keyTemp = keyTemp.Replace(":", string.Empty);

					UISpriteData data = ConfigManager.instance.keyAtlas.GetSprite(keyTemp);
					if (data == null)
					{
						this.removeControlFocusNextFrame = -1;
						return;
					}

					// 키보드
					if (!string.IsNullOrEmpty(Input.inputString) || type == 0)
					{
						// On the controller tab, keyboard input can't be bound: a key bound to
						// Technique starts the release countdown, anything else clears it.
						if (controlIndex == 1)
						{
							if (IsKey(keyName, "Technique", type))
							{
								this.removeControlFocusNextFrame = 2;
							}
							else
							{
								this.removeControlFocusNextFrame = -1;
							}
							
							return;
						}
					}
					// 키패드
					else
					{
						// Likewise, on the keyboard tab joystick input is not bound; only a
						// Technique binding starts the release countdown.
						if (joystickName != null && type == 1 && controlIndex == 0)
						{
							if (IsKey(keyName, "Technique", type))
							{
								this.removeControlFocusNextFrame = 2;
							}
							else
							{
								this.removeControlFocusNextFrame = -1;
							}
							return;
						}
					}

					Debug.Log(keyName);

					// Back and Start are reserved and never bound.
					if (keyName.In("Back", "Start"))
					{
						return;
					}

					// With no conflict the key is written into both the row data and the config
					// slot, then the list is re-rendered and the row reselected, because
					// renderList resets selection.
					this.dupFuncIndex = this.checkKeyDuplication(keyName);
					if (this.dupFuncIndex < 0)
					{
						if (this.selectedSubIndex == 0)
						{
							listControls.data[listControls.toggledIndex]["value"] = "[" + keyName + "]";
							ConfigManager.OptionsConfig["controls"][listControls.toggledIndex][controlIndex*2+0] = keyName;
						}
						else
						{
							listControls.data[listControls.toggledIndex]["value2"] = "[" + keyName + "]";
							ConfigManager.OptionsConfig["controls"][listControls.toggledIndex][controlIndex*2+1] = keyName;
						}

						this.removeControlFocusNextFrame = 2;
						int selectedIndexTemp = listControls.toggledIndex;
						listControls.renderList(listControls.data);
						listControls.selectedIndex = selectedIndexTemp;
					}
					else
					{
						// On a conflict the row is untoggled and the pending key and row are kept
						// for onAnswer_changeKeyDup; the popup names the key and the action that
						// already holds it.
						keyName_waitAnsDup = keyName;
						toggledIndex_waitAnsDup = listControls.toggledIndex;
						listControls.toggledIndex = -1;
						
						FormPopUp.show(string.Format((string)ConfigManager.DescConfig["AlreadyAssignKey"], keyName, ConfigManager.GetGUIString(ConfigManager.OptionsConfig["controls"].GetKeyByIndex(dupFuncIndex))), "OK", "cancel",
						               new FormPopUp.Callback(onAnswer_changeKeyDup));
					}
				}
			}
		}
		
		// Counts down the frames set by a commit, the popup answer or processKey_listControls; see
		// the field for the timing.
		if(removeControlFocusNextFrame > 0)
		{
			removeControlFocusNextFrame--;
		}
		else if(removeControlFocusNextFrame > -1)
		{
			// Ends rebinding: listeners refresh from the new bindings, then the row is untoggled,
			// the top-priority processor cleared, navigation unlocked and the hit area hidden.
			removeControlFocusNextFrame = -1;
			
			if (KeyManager.instance.onControlsChange != null)
				KeyManager.instance.onControlsChange();
			
			listControls.toggledIndex = -1;
			
			GUIManager.instance.topPriorityKeyProcessor = null;
			
			listControls.isNavLocked = false;
			
			this.mouseInputHit.gameObject.SetActive(false);
		}
	}
	
	public void onAnswer_changeWindowSize(bool answer)
	{
		if (answer) 
		{
		}
	}
	
	/// <summary>
	/// On OK the two bindings swap: the conflicting slot gets the key the toggled slot still holds,
	/// and the toggled slot gets the new key. For example, rebinding a row from "X" to "Space"
	/// while Jump holds "Space" leaves Jump on "X". Either answer re-renders the list and starts
	/// the release countdown.
	/// </summary>
	public void onAnswer_changeKeyDup(bool answer)
	{
		if (answer)
		{
			int controlIndex = siControlType.selectedIndex > 1 ? 1 : siControlType.selectedIndex; 
            // Read before the toggled slot is overwritten below, so this is still the previous
            // binding that moves to the conflicting row.
            string newKey = ConfigManager.OptionsConfig["controls"][toggledIndex_waitAnsDup][controlIndex * 2 + selectedSubIndex].ToString();
            Debug.Log(newKey);
            ConfigManager.OptionsConfig["controls"][dupFuncIndex][controlIndex * 2 + dupSubIndex] = newKey;
			
			if (dupSubIndex == 0)
			{
                listControls.items[dupFuncIndex].GetComponent<ListItemText3>().labelValue.text = "[" + newKey + "]";
				listControls.data[dupFuncIndex]["value"] = "[" + newKey + "]";
			}
			else
			{
                listControls.items[dupFuncIndex].GetComponent<ListItemText3>().labelValue2.text = "[" + newKey + "]";
				listControls.data[dupFuncIndex]["value2"] = "[" + newKey + "]";
			}

            if (selectedSubIndex == 0)
            {
                listControls.data[toggledIndex_waitAnsDup]["value"] = "[" + keyName_waitAnsDup + "]";
                ConfigManager.OptionsConfig["controls"][toggledIndex_waitAnsDup][controlIndex * 2 + 0] = keyName_waitAnsDup;
                Debug.Log(keyName_waitAnsDup);
            }
            else
            {
                listControls.data[toggledIndex_waitAnsDup]["value2"] = "[" + keyName_waitAnsDup + "]";
                ConfigManager.OptionsConfig["controls"][toggledIndex_waitAnsDup][controlIndex * 2 + 1] = keyName_waitAnsDup;
                Debug.Log(keyName_waitAnsDup);
            }
		}

		this.dupFuncIndex = -1;
		
		this.removeControlFocusNextFrame = 2;
		listControls.renderList(listControls.data);
		listControls.selectedIndex = toggledIndex_waitAnsDup;
	}

	/// <summary>
	/// Empties one binding slot in the config and shows "[]" both on the row label and in the row
	/// data.
	/// </summary>
	public void clearKey(int controlType, int funcIndex, int subIndex)
	{
		ConfigManager.OptionsConfig["controls"][funcIndex][(controlType * 2) + subIndex] = string.Empty;

		if (subIndex == 0)
		{
			this.listControls.items[funcIndex].GetComponent<ListItemText3>().labelValue.text = "[]";
			listControls.data[funcIndex]["value"] = "[]";
		}
		else
		{
			this.listControls.items[funcIndex].GetComponent<ListItemText3>().labelValue2.text = "[]";
			this.listControls.data[funcIndex]["value2"] = "[]";
		}
	}
	
	/// <summary>
	/// Searches the keyboard pair (controlType 0) and then the controller pair (1), rows in config
	/// order, checking slot 0 before slot 1; the first hit returns the row and sets dupSubIndex. A
	/// hit on the selected row and column counts as no conflict, so re-pressing the current key is
	/// allowed. For example, "Space" in row 2 slot 0 of the keyboard pair returns 2 with
	/// dupSubIndex 0.
	/// </summary>
	public int checkKeyDuplication(string keyName)
	{
		int foundIndex = -1;

        for (int controlType = 0; controlType < 2; controlType++)
        {
            for (int i = 0; i < ConfigManager.OptionsConfig["controls"].Count; i++)
            {
                if (ConfigManager.OptionsConfig["controls"][i][(controlType * 2) + 0].ToString() == keyName)
                {
                    foundIndex = i;
                    this.dupSubIndex = 0;
                    if (i == this.listControls.selectedIndex && selectedSubIndex == 0)
                    {
                        foundIndex = -1;
                        break;
                    }

                    break;
                }
                else if (ConfigManager.OptionsConfig["controls"][i][(controlType * 2) + 1].ToString() == keyName)
                {
                    foundIndex = i;
                    this.dupSubIndex = 1;
                    if (i == this.listControls.selectedIndex && this.selectedSubIndex == 1)
                    {
                        Debug.Log("aaaaaaaaaaaa");
                        foundIndex = -1;
                        break;
                    }

                    break;
                }
            }
            
            if (foundIndex >= 0)
            {
                return foundIndex;
            }
		}

        return foundIndex;
	}
	
	/// <summary>
	/// Returns the name of an input pressed this frame and sets controlType to JOYSTICK for pad
	/// input or KEYBOARD otherwise; null means none. The button-number layout depends on
	/// ConfigManager.controllerMode, for example button 0 is "Button A" in keyboard mode but
	/// "Button X" otherwise.
	/// </summary>
	public string getInputKeyName(out int controlType) {
		controlType = (int)KeyManager.CONTROL_TYPE.JOYSTICK;

		if (ConfigManager.controllerMode == (int)KeyManager.CONTROLLER_MODE.KEYBOARD)
		{
	        if (Input.GetKeyDown(KeyCode.JoystickButton0))
	            return "Button A";
	        if (Input.GetKeyDown(KeyCode.JoystickButton1))
	            return "Button B";
	        if (Input.GetKeyDown(KeyCode.JoystickButton2))
	            return "Button X";
	        if (Input.GetKeyDown(KeyCode.JoystickButton3))
	            return "Button Y";
	        if (Input.GetKeyDown(KeyCode.JoystickButton4))
	            return "LB"; // button pressed.
	        if (Input.GetKeyDown(KeyCode.JoystickButton5))
	            return "RB"; // button pressed.
	        if (Input.GetKeyDown(KeyCode.JoystickButton6))
	            return "Back"; // button pressed.
	        if (Input.GetKeyDown(KeyCode.JoystickButton7))
	            return "Start"; // button pressed.
	        if (Input.GetKeyDown(KeyCode.JoystickButton8))
	            return "Left Analog: Click";
	        if (Input.GetKeyDown(KeyCode.JoystickButton9))
	            return "Right Analog: Click";
		} 
		else
		{
			if (Input.GetKeyDown(KeyCode.JoystickButton0))
	            return "Button X";
	        if (Input.GetKeyDown(KeyCode.JoystickButton1))
	            return "Button A";
	        if (Input.GetKeyDown(KeyCode.JoystickButton2))
	            return "Button B";
	        if (Input.GetKeyDown(KeyCode.JoystickButton3))
	            return "Button Y";
	        if (Input.GetKeyDown(KeyCode.JoystickButton4))
	            return "LB"; // button pressed.
	        if (Input.GetKeyDown(KeyCode.JoystickButton5))
	            return "RB"; // button pressed.
	        if (Input.GetKeyDown(KeyCode.JoystickButton6))
	            return "LT"; // trigger pressed.
	        if (Input.GetKeyDown(KeyCode.JoystickButton7))
	            return "RT"; // trigger pressed.
	        if (Input.GetKeyDown(KeyCode.JoystickButton13))
	            return "Back"; // button pressed.
	        if (Input.GetKeyDown(KeyCode.JoystickButton9))
	            return "Start"; // button pressed.
	        if (Input.GetKeyDown(KeyCode.JoystickButton10))
	            return "Left Analog: Click";
	        if (Input.GetKeyDown(KeyCode.JoystickButton11))
	            return "Right Analog: Click";
		}
		
        // Other pad inputs not covered by the button tables come from KeyManager's current
        // joystick key name.
        string joystickKeyName = KeyManager.getCurrentJoystickKeyName();
        if (joystickKeyName != null)
            return joystickKeyName;
		
		controlType = (int)KeyManager.CONTROL_TYPE.KEYBOARD;
		
		// Tab and the arrow keys are checked explicitly and returned as their KeyCode names.
		if (Input.GetKeyDown(KeyCode.Tab))
			return KeyCode.Tab.ToString();
	    else if (Input.GetKeyDown(KeyCode.LeftArrow))
	        return KeyCode.LeftArrow.ToString();
		else if (Input.GetKeyDown(KeyCode.RightArrow))
	        return KeyCode.RightArrow.ToString();
	    else if (Input.GetKeyDown(KeyCode.UpArrow))
			return KeyCode.UpArrow.ToString();
	    else if (Input.GetKeyDown(KeyCode.DownArrow))
	        return KeyCode.DownArrow.ToString();
		
		return null;
	}

	/// <summary>
	/// Callback the list runs when its toggled row changes. Toggling the same row again ends
	/// rebinding at once and notifies listeners. Otherwise the old row's blink and highlight are
	/// reset, and the new row's chosen column blinks while the list takes top key priority.
	/// </summary>
	public void applyToggledIndex_listControls(int newIndex, int oldIndex = -1)
	{
		if (oldIndex == newIndex && oldIndex >= 0)
		{
            listControls.toggledIndex = -1;

            GUIManager.instance.topPriorityKeyProcessor = null;

            listControls.isNavLocked = false;


            if (KeyManager.instance.onControlsChange != null) KeyManager.instance.onControlsChange();
			Debug.Log("set key");
			return;
		}


		if (oldIndex >= 0)
		{
			TweenAlpha tweenValue1 = listControls.items[oldIndex].GetComponent<ListItemText3>().labelValue.GetComponent<TweenAlpha>();
			tweenValue1.enabled = false;
			listControls.items[oldIndex].GetComponent<ListItemText3>().labelValue.color = Color.white;
			
			TweenAlpha tweenValue2 = listControls.items[oldIndex].GetComponent<ListItemText3>().labelValue2.GetComponent<TweenAlpha>();
			tweenValue2.enabled = false;
			listControls.items[oldIndex].GetComponent<ListItemText3>().labelValue2.color = Color.white;
			
			listControls.items[oldIndex].label.color = Color.white;
			
			if (GUIManager.instance.topPriorityKeyProcessor == listControls)
			{
				GUIManager.instance.topPriorityKeyProcessor = null;
			}
		}

		if (newIndex >= 0)
		{
			if (selectedSubIndex == 0)
			{
				TweenAlpha tweenValue = listControls.items[newIndex].GetComponent<ListItemText3>().labelValue.GetComponent<TweenAlpha>();
				tweenValue.PlayForward();
				listControls.items[newIndex].GetComponent<ListItemText3>().labelValue.color = GUIManager.COLOR_TEXT_HIGHLIGHT;
				// Reads through listControls.toggledIndex, so the list must already hold newIndex
				// as its toggled row when this callback runs.
				oldKeyInput = listControls.data[listControls.toggledIndex]["value"].ToString().Replace("[", string.Empty).Replace("]", string.Empty);
			}
			else
			{
				TweenAlpha tweenValue2 = listControls.items[newIndex].GetComponent<ListItemText3>().labelValue2.GetComponent<TweenAlpha>();
				tweenValue2.PlayForward();
				listControls.items[newIndex].GetComponent<ListItemText3>().labelValue2.color = GUIManager.COLOR_TEXT_HIGHLIGHT;
				oldKeyInput = listControls.data[listControls.toggledIndex]["value2"].ToString().Replace("[", string.Empty).Replace("]", string.Empty);
			}

			listControls.items[newIndex].label.color = GUIManager.COLOR_TEXT_HIGHLIGHT;
			
			GUIManager.instance.topPriorityKeyProcessor = listControls;


			// Lock this list's nav. New nav events won't activate selectOnNextFrame
			listControls.isNavLocked = true;
			// Shown only while rebinding, so mouse clicks reach Update and can be recorded as
			// Mouse Left or Mouse Right.
			this.mouseInputHit.gameObject.SetActive(true);
		}

	}

    protected override void OnDisable()
    {
        base.OnDisable();

        // Bindings and settings changed while the form was open are persisted under "options"
        // whenever it is disabled.
        ConfigManager.saveData(ConfigManager.OptionsConfig, "options");
    }

}
