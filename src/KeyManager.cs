/*
 * Maps named game actions to keyboard keys, mouse buttons, joystick buttons and joystick axes,
 * using bindings in ConfigManager.OptionsConfig, and answers held and pressed queries for them.
 * getKeyValue reads one binding slot, getKeyEnum turns it into a KeyCode, and getJoystickAxis
 * tests axis bindings; GetButton combines all three. processAxis folds button state into axisH,
 * axisV and axisDash, which GetAxisRaw returns. SetControllerMode swaps the name lists and sets a
 * short input lock that Update counts down.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
 
public class KeyManager : MonoBehaviour {
	public enum CONTROL_TYPE { KEYBOARD, JOYSTICK }
	public enum CONTROLLER_MODE { KEYBOARD, GAMEPAD_1 }

	public delegate void OnControlsChange();
	public OnControlsChange onControlsChange;
	/// <summary>
	/// Set in Awake; the static methods that read instance assume it already exists.
	/// </summary>
	public static KeyManager instance;
	private JsonData axisKeyStatus;
	public Dictionary<string, bool> joystickAxisKeysDown;

	public delegate void OnKeyPress(string keyName);
	public static OnKeyPress onKeyPress;
 
	/// <summary>
	/// While set, GetButtonDown and anyKeyDown return false until UpdateTempLock has counted
	/// tempLockTime down to zero.
	/// </summary>
	private bool tempLock=false;
	private float tempLockTime = 0.5f;

	public float joystickDeadZone = 0.3f;

	public float axisH = 0;
	public float axisV = 0;
	public float axisDash = 0;

	void Awake(){
		instance = this;
	}

	// Use this for initialization
	void Start () {

		string[] temp = Input.GetJoystickNames();

		for (int i = 0; i < temp.Length; i++) {
			Debug.Log("Ctrl " + i +" name : " + temp[i]);
		}
	}
	
	// Update is called once per frame
	void Update () {
		UpdateTempLock ();

	}

	/// <summary>
	/// 防止輕微長壓
	/// </summary>
	void UpdateTempLock(){
		// The countdown runs only while locked. When it reaches zero the lock clears and the timer
		// is reset to 0.5, so the next lock lasts just as long.
		if (tempLock == true && tempLockTime > 0) {
			tempLockTime -= RealTime.deltaTime;
			if(tempLockTime<=0) {
				tempLock = false;
				tempLockTime = 0.5f;
			}
		}
	}
 
	public static string getKeyValue(string keyName, bool isAlt = false, int controlType = -1){
		if (ConfigManager.OptionsConfig == null) {
			return null;
		}


		string keyValue = null;
		if(controlType<0) controlType = ConfigManager.controlType;

		// Each control entry holds four slots, indexed controlType*2 plus one for the alternate.
		// Example: controlType 1 with isAlt true reads slot 3, and the keyboard primary is slot 0.
		keyValue = ConfigManager.OptionsConfig["controls"][keyName] [controlType * 2 + (isAlt ? 1 : 0)].ToString();

		// Empty bindings become null, so callers only need to test for null.
		if (string.IsNullOrEmpty (keyValue)) {
			keyValue = null;
		}

		return keyValue;
 
	}
 
	public static KeyCode getKeyEnum(string keyName, bool isAlt = false, int controlType = -1){
		KeyCode keyEnum = (KeyCode)0;
		
		if(controlType<0) controlType = ConfigManager.controlType;

		string keyValue = getKeyValue (keyName, isAlt, controlType);

		if (keyValue == null) {
			return (KeyCode)0;
		}
		try{
			// In joystick mode, a value found in the joystick name list is sent to the catch
			// branch, so it is translated through that list instead of being parsed directly.
			if(controlType == 1 && ExtensionMethods.ContainsKey(ConfigManager.OptionsConfig[ConfigManager.controllerMode == 0 ? "joystickKeyNames" : "joystickKeyNamesMode"], keyValue)){
				throw new ArgumentException(keyValue);
			}
			keyEnum = (KeyCode)Enum.Parse(typeof(KeyCode), keyValue, true);
		}
		catch(Exception){
			string nameLists;
			if(ConfigManager.controllerMode == 0){
				nameLists = "joystickKeyNames";
			}
			else{
				nameLists = "joystickKeyNamesMode";
			}
			if(ExtensionMethods.ContainsKey(ConfigManager.OptionsConfig[nameLists],keyValue)){
				// The value is read from the same list that was checked.
				keyEnum = (KeyCode)Enum.Parse(typeof(KeyCode), ConfigManager.OptionsConfig[nameLists][keyValue].ToString(), true);
			}
		}
		
		return keyEnum;
	}
 
	public void processAxis(){
		if (ConfigManager.OptionsConfig == null) {
			return;
		}

		// The axes are reset on every call, so a released button reads 0. When both directions are
		// held, the first check wins: Move Left gives -1, Up gives 1, Glide gives -1.
		axisDash = 0;
		axisH = 0;
		axisV = 0;
		
		if(GetButton("Move Left")){
			axisH=-1;
		}else if(GetButton("Move Right")){
			axisH = 1;
		}
		
		
		if(GetButton("Up")){
			axisV=1;
		}else if(GetButton("Down")){
			axisV=-1;
		}
		
		
		if(GetButton("Glide")){
			axisDash=-1;
		}else if(GetButton("Dash")){
			axisDash=1;
		}
		
	}

	public static bool getJoystickAxisKeyDown(string keyName, bool isAlt = false){
		// Slot 2 or 3 is read directly, so only the controlType 1 bindings are checked against
		// the axis they name.
		string keyValue = ConfigManager.OptionsConfig["controls"][keyName] [2 + (isAlt ? 1 : 0)].ToString();
		
		return getJoystickAxis (keyValue);
	}
 
	public static bool getJoystickAxisKeyUp(string keyName, bool isAlt = false){
		string keyValue = ConfigManager.OptionsConfig["controls"][keyName] [2 + (isAlt ? 1 : 0)].ToString();

		// A missing instance, status table or entry all count as not released.
		if (instance == null || instance.axisKeyStatus == null || !instance.axisKeyStatus.ContainsKey (keyValue)) {
			return false;		
		}

		return (bool)instance.axisKeyStatus [keyValue] ["isUp"];
	}

	/// <summary>
	/// Presses are suppressed while GUIManager.hotLock or the temporary lock is active. The axisMin
	/// overload skips both checks.
	/// </summary>
	public static bool GetButtonDown(string keyName){


		if(GUIManager.hotLock){
			return false;
		}
		
 
		if (instance.tempLock == true) {
			return false;		
		}



		return KeyMap.GetKeyDown (keyName);
	}
	public static bool GetButtonDown(string keyName, float axisMin){
		return KeyMap.GetKeyDown (keyName, axisMin);
	}
	public static bool GetButtonUp(string keyName){

		return KeyMap.GetKeyUp (keyName);
	}
 
 
	/// <summary>
	/// Reports held state across all four slots, whatever the current control type. Mouse bindings
	/// are checked first, and only when currentGUIelementCount is zero or less. The four KeyCodes
	/// come next, then the two joystick axis bindings.
	/// </summary>
	public static bool GetButton(string keyName){

		if (GUIManager.instance.currentGUIelementCount <= 0) {
			string keyV0 = getKeyValue (keyName, false, 0);
			string keyV1 = getKeyValue (keyName, true, 0);
			string keyV2 = getKeyValue (keyName, false, 1);
			string keyV3 = getKeyValue (keyName, true, 1);
			if(keyV0==null && keyV1==null && keyV2==null && keyV3==null){
				return false;		
			}

			if (keyV0 == "Mice Left" || keyV1 == "Mice Left" || keyV2 == "Mice Left" || keyV3 == "Mice Left") {
				if (Input.GetMouseButton (0)) {
					return true;
				}
			}

			if (keyV0 == "Mice Right" || keyV1 == "Mice Right" || keyV2 == "Mice Right" || keyV3 == "Mice Right") {
				if (Input.GetMouseButton (1)) {
					return true;
				}
			}
		}

		if (Input.GetKey (getKeyEnum(keyName, false, 0))){
			return true;
		}
		
		if (Input.GetKey (getKeyEnum(keyName, true, 0))){
			return true;
		}
		
		if (Input.GetKey (getKeyEnum (keyName, false, 1))) {
			return true;
		}
		if (Input.GetKey (getKeyEnum (keyName, true, 1))) {
			return true;
		}
		
		if (getJoystickAxisKeyDown(keyName, false)) {
			return true;		
		}
		if (getJoystickAxisKeyDown(keyName, true)) {
			return true;		
		}


		return false;

 
	}
 
	/// <summary>
	/// Looks for a list entry whose first name (positive direction) or second name (negative
	/// direction) equals the display name; that entry's key is the Unity axis name. Returns true
	/// when the raw value has the matching sign, so any nonzero deflection counts, with no dead
	/// zone.
	/// </summary>
	public static bool getJoystickAxis(string axisDisplayName){//for key enter
		if (string.IsNullOrEmpty (axisDisplayName)) {
			return false;		
		}

		string axis = null;
		bool isPlus = false;

		string nameLists;

		if(ConfigManager.controllerMode == 0){
			nameLists = "axisKeyNames";
		}
		else {
			nameLists = "axisKeyNamesMode";
		}

		for (int i = 0; i < ConfigManager.OptionsConfig[nameLists].Count; i++) {
			string iAxis = ConfigManager.OptionsConfig[nameLists][i][0].ToString ();




			if (iAxis == axisDisplayName) {

				axis = ConfigManager.OptionsConfig[nameLists].GetKeyByIndex(i);
				isPlus = true;
				break;
			}else{
				iAxis = ConfigManager.OptionsConfig[nameLists][i][1].ToString ();
				
				if (iAxis == axisDisplayName) {
					
					axis = ConfigManager.OptionsConfig[nameLists].GetKeyByIndex(i);
					isPlus = false;
					break;
				}
			}

		}

		if (axis != null) {

			if (Input.GetAxisRaw (axis) > 0 && isPlus || Input.GetAxisRaw (axis) < 0 && !isPlus) {
				return true;
			}
		}



		return false;

		
	}


	/// <summary>
	/// Returns the name of the first listed axis pushed past the dead zone: the first name for a
	/// positive reading, the second for a negative one, with RT and LT relabelled as shown.
	/// </summary>
	public static string getCurrentJoystickKeyName(){
		string nameLists;
		
		if(ConfigManager.controllerMode == 0){
			nameLists = "axisKeyNames";
		}
		else {
			nameLists = "axisKeyNamesMode";
		}

		// Falls back to 0.3 when no KeyMap instance exists.
		float deathAxisZone = 0.3f;
		if (KeyMap.instance != null) {
			deathAxisZone = KeyMap.instance.deathAxisZone;		
		}

		for (int i = 0; i < ConfigManager.OptionsConfig[nameLists].Count; i++) {
			if(Input.GetAxisRaw(ConfigManager.OptionsConfig[nameLists].GetKeyByIndex(i))>deathAxisZone){
				string iAxis = ConfigManager.OptionsConfig[nameLists][i][0].ToString ();
				if(iAxis == "RT"){// Logitech F310 and USB joystick adapter
					iAxis = "LT";
				}
				Debug.Log(iAxis + " : " + ConfigManager.OptionsConfig[nameLists].GetKeyByIndex(i));
				return iAxis;
			}else if(Input.GetAxisRaw(ConfigManager.OptionsConfig[nameLists].GetKeyByIndex(i))<-deathAxisZone){
				string iAxis = ConfigManager.OptionsConfig[nameLists][i][1].ToString ();
				if(iAxis == "LT"){// Logitech F310 and USB joystick adapter
					iAxis = "RT";
				}
				// In mode 1, negative readings on Axis4 and Axis5 are skipped, and the loop goes
				// on to later axes.
				if(ConfigManager.controllerMode == 1 && ConfigManager.OptionsConfig[nameLists].GetKeyByIndex(i).In("Axis4", "Axis5")){
					continue;
				}
				Debug.Log(iAxis + " : " + ConfigManager.OptionsConfig[nameLists].GetKeyByIndex(i));
				return iAxis;
			}
		}

		return null;
	}

	/// <summary>
	/// Only Horizontal, Vertical and Dash give values, namely whatever processAxis last stored.
	/// Every other name gives 0.
	/// </summary>
	public static float GetAxisRaw(string axisName){
		if (ConfigManager.OptionsConfig == null) {
			return 0;		
		}

		if (axisName == "Horizontal") {
			return instance.axisH;		
		}else if(axisName == "Vertical"){
			return instance.axisV;		
		} else if(axisName == "Dash"){
			return instance.axisDash;		
		}

		
		return 0;
	}
	
	/// <summary>
	/// Input.anyKeyDown is true only in the frame a key goes down, so a held key does not count.
	/// </summary>
	public static bool anyKey{
		get{
			if (Input.anyKeyDown){
				return true;		
			}

			return false;
		}
	}

	public static bool anyKeyDown{
		get{


			if(GUIManager.hotLock){
				return false;
			}
			
			
			if (instance.tempLock == true) {
				return false;		
			}
			




			return KeyMap.anyKeyDown;
		}
	}

	/// <summary>
	/// Stores the mode both in the static field and in the config, then rebuilds KeyMap's mappings.
	/// Finally it sets tempLock, which blocks GetButtonDown and anyKeyDown until the timer runs
	/// out.
	/// </summary>
	public static void SetControllerMode(int mode){
		ConfigManager.controllerMode = mode;
		ConfigManager.OptionsConfig["controlMode"] = mode;

		KeyMap.instance.UpdateAllKeyMap ();

		instance.tempLock = true;

	}

	
}
