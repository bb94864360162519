/*
 * Translates named controls from the options config into Unity key codes and analog axis
 * directions, then answers pressed and released queries through static methods on the single live
 * instance. Start loads the control table, dead zone and control mode, then builds the maps.
 * UpdateKeyMap can be called again after the config changes. Update must run each frame before any
 * query: it picks an XInput pad, keeps this frame's and last frame's pad state, and shifts each
 * bound axis's previous and current raw readings. GetKeyDown and GetKeyUp check key codes first,
 * then axis edges, and some axes in each control mode are read from the pad's triggers or D-pad
 * instead.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XInputDotNetPure;

public class KeyMap : MonoBehaviour
{
	/// <summary>
	/// Pad slot that is polled each frame, chosen by the search in Update.
	/// </summary>
	private PlayerIndex playerIndex;

	/// <summary>
	/// state and prevState hold this frame's and last frame's pad snapshots; the trigger and D-pad
	/// edge checks compare the two.
	/// </summary>
	private GamePadState state;

	private GamePadState prevState;

	/// <summary>
	/// False until a connected pad has been found. While it is false, or while the last snapshot
	/// was disconnected, Update searches all four slots again.
	/// </summary>
	private bool playerIndexSet;

	/// <summary>
	/// Set in Start, and every static query reads through it, so those queries hit a null reference
	/// if called before Start has run.
	/// </summary>
	public static KeyMap instance;

	/// <summary>
	/// Threshold an axis must reach to count as pressed, read from joystickDeadZone in the config.
	/// </summary>
	public float deathAxisZone;

	/// <summary>
	/// Per control name, the key codes from its bindings; any one of them being pressed counts.
	/// </summary>
	private Dictionary<string, List<KeyCode>> keyboardMap = new Dictionary<string, List<KeyCode>>();

	/// <summary>
	/// Per control name, the axis and direction pairs from its bindings.
	/// </summary>
	private Dictionary<string, List<KeyMap.AxisKey>> axisMap = new Dictionary<string, List<KeyMap.AxisKey>>();

	/// <summary>
	/// Per axis name, two raw readings: slot 0 holds last frame's value and slot 1 this frame's.
	/// Update shifts them each frame.
	/// </summary>
	private Dictionary<string, float[]> axisValuesMap = new Dictionary<string, float[]>();

	/// <summary>
	/// Control names by their position in the controls table. The array is sized on the first
	/// UpdateKeyMap, and later calls fill only null slots.
	/// </summary>
	private string[] buttonNames;

	/// <summary>
	/// Every axis name in the current mode's axis table, whether bound or not; anyKey and
	/// anyKeyDown scan these.
	/// </summary>
	private IEnumerable<string> allaxisNames;

	/// <summary>
	/// Only the axes that some binding uses; Update reads just these.
	/// </summary>
	private List<string> axisNames = new List<string>();

	private JsonData controllerConfig;

	/// <summary>
	/// The order matters here: the control mode must be set before UpdateAllKeyMap, because the
	/// mode decides which name tables are read.
	/// </summary>
	private void Start()
	{
		KeyMap.instance = this;
		this.controllerConfig = ConfigManager.OptionsConfig["controls"];
		// The JSON number is unboxed as a double before it is narrowed to float.
		this.deathAxisZone = (float)(double)ConfigManager.OptionsConfig["joystickDeadZone"];
		ConfigManager.controllerMode = (int)ConfigManager.OptionsConfig["controlMode"];
		this.UpdateAllKeyMap();
		// Mode 0 uses joystick button 7 as the reset-settings key, and any other mode uses button
		// 9.
		if (ConfigManager.controllerMode == 0)
		{
			ConfigManager.resetSettingKeyJoystick = KeyCode.JoystickButton7;
		}
		else
		{
			ConfigManager.resetSettingKeyJoystick = KeyCode.JoystickButton9;
		}
	}

	/// <summary>
	/// Mode 0 reads axisKeyNames and the other modes read axisKeyNamesMode. UpdateKeyMap repeats
	/// the same lookup itself.
	/// </summary>
	public void UpdateAllKeyMap()
	{
		string key;
		if (ConfigManager.controllerMode == 0)
		{
			key = "axisKeyNames";
		}
		else
		{
			key = "axisKeyNamesMode";
		}
		JsonData axisKeyNames = ConfigManager.OptionsConfig[key];
		this.allaxisNames = (((IDictionary)axisKeyNames).Keys as IEnumerable<string>);
		this.UpdateKeyMap();
	}

	public void UpdateKeyMap()
	{
		this.controllerConfig = ConfigManager.OptionsConfig["controls"];
		string key;
		if (ConfigManager.controllerMode == 0)
		{
			key = "axisKeyNames";
		}
		else
		{
			key = "axisKeyNamesMode";
		}
		JsonData axisKeyNames = ConfigManager.OptionsConfig[key];
		this.allaxisNames = (((IDictionary)axisKeyNames).Keys as IEnumerable<string>);
		if (this.buttonNames == null)
		{
			this.buttonNames = new string[this.controllerConfig.Count];
		}
		// The axis names are rebuilt from scratch, because the bindings may have changed.
		this.axisNames.Clear();
		IEnumerable<string> controlKeys = ((IDictionary)this.controllerConfig).Keys as IEnumerable<string>;
		List<string> controlNames = new List<string>(controlKeys);
		// Controls are walked in the table's key order, which also decides their slot in
		// buttonNames.
		for (int i = 0; i < controlNames.Count; i++)
		{
			string buttonName = controlNames[i];
			if (this.buttonNames[i] == null)
			{
				this.buttonNames[i] = buttonName;
			}
			JsonData buttonData = this.controllerConfig[buttonName];
			// Fresh lists replace the old ones, so bindings removed from the config stop matching.
			List<KeyCode> keycodes = new List<KeyCode>();
			this.keyboardMap[buttonName] = keycodes;
			List<KeyMap.AxisKey> axiskeys = new List<KeyMap.AxisKey>();
			this.axisMap[buttonName] = axiskeys;
			// Each control has four binding slots, at indices 0 to 3 of its JSON array.
			for (int j = 0; j < 4; j++)
			{
				this.SetKeyToMap(buttonName, buttonData, j, keycodes, axiskeys);
			}
			this.axisValuesMap[buttonName] = new float[2];
		}
	}

	/// <summary>
	/// Resolves one binding slot into key codes or an axis direction. A display name is first
	/// mapped through the mode's joystick name table, then tried as a KeyCode name, ignoring case.
	/// A name that is neither becomes an axis binding if the mode's axis table lists it. Entry 0 of
	/// an axis's name list means direction 1 and any later entry means -1: if Axis7 listed Up and
	/// Down, the binding Down becomes "Axis7 -1".
	/// </summary>
	private void SetKeyToMap(string buttonName, JsonData buttonData, int index, List<KeyCode> keycodes, List<KeyMap.AxisKey> axiskeys)
	{
		string binding = (string)buttonData[index];
		if (!string.IsNullOrEmpty(binding))
		{
			string key;
			if (ConfigManager.controllerMode == 0)
			{
				key = "joystickKeyNames";
			}
			else
			{
				key = "joystickKeyNamesMode";
			}
			if (ConfigManager.OptionsConfig[key].ContainsKey(binding))
			{
				binding = (string)ConfigManager.OptionsConfig[key][binding];
			}
			KeyCode keyCode;
			try
			{
				// An unparsable name throws, and the catch marks the slot as not a key code so
				// that the axis search below runs.
				keyCode = (KeyCode)Enum.Parse(typeof(KeyCode), binding, true);
				keycodes.Add(keyCode);
			}
			catch
			{
				keyCode = KeyCode.None;
			}
			// A binding that starts with a digit also adds the top-row number key at 48 plus the
			// digit, so "3" adds code 51. This leaves keyCode set, which skips the axis search.
			if (binding.Length > 0)
			{
				char c = binding[0];
				if (c >= '0' && c <= '9')
				{
					keyCode = (KeyCode)(48 + int.Parse(string.Concat(string.Empty, c)));
					keycodes.Add(keyCode);
				}
			}
			if (keyCode == KeyCode.None)
			{
				string axisNamesKey;
				if (ConfigManager.controllerMode == 0)
				{
					axisNamesKey = "axisKeyNames";
				}
				else
				{
					axisNamesKey = "axisKeyNamesMode";
				}
				JsonData axisKeyNames = ConfigManager.OptionsConfig[axisNamesKey];
				IEnumerable<string> axes = ((IDictionary)axisKeyNames).Keys as IEnumerable<string>;
				// The break leaves only the inner loop; later axes then compare against the
				// rewritten binding.
				foreach (string axis in axes)
				{
					JsonData boundNames = axisKeyNames[axis];
					for (int i = 0; i < boundNames.Count; i++)
					{
						if ((string)boundNames[i] == binding)
						{
							binding = axis + " " + ((i != 0) ? "-1" : "1");
							break;
						}
					}
				}
			}
			// The text after the space is parsed as the direction, so an axis binding needs both
			// parts, as in "Axis3 1".
			if (binding.StartsWith("Axis"))
			{
				string[] parts = binding.Split(new char[]
				{
					' '
				});
				string axisName = parts[0];
				int dir = int.Parse(parts[1]);
				KeyMap.AxisKey item = new KeyMap.AxisKey(axisName, dir);
				axiskeys.Add(item);
				if (!this.axisNames.Contains(axisName))
				{
					this.axisNames.Add(axisName);
				}
			}
		}
		// This runs for every slot, empty ones included, and gives each used axis a fresh pair of
		// zero readings.
		this.axisValuesMap.Clear();
		foreach (string axisName in this.axisNames)
		{
			this.axisValuesMap[axisName] = new float[2];
		}
	}

	private void Update()
	{
		// The loop does not stop at the first hit, so when several pads are connected the
		// highest-numbered slot wins.
		if (!this.playerIndexSet || !this.prevState.IsConnected)
		{
			for (int i = 0; i < 4; i++)
			{
				PlayerIndex playerIndex = (PlayerIndex)i;
				GamePadState state = GamePad.GetState(playerIndex);
				if (state.IsConnected)
				{
					Debug.Log(string.Format("GamePad found {0}", playerIndex));
					this.playerIndex = playerIndex;
					this.playerIndexSet = true;
				}
			}
		}
		// The old snapshot is kept before the new read so that the trigger and D-pad edge checks
		// have a previous frame.
		this.prevState = this.state;
		this.state = GamePad.GetState(this.playerIndex);
		foreach (string axisName in this.axisNames)
		{
			float[] values = this.axisValuesMap[axisName];
			// Last frame's value moves to slot 0 before slot 1 takes the new reading.
			values[0] = values[1];
			values[1] = 0f;
			values[1] = Input.GetAxisRaw(axisName);
		}
		string axisReadout = string.Empty;
		foreach (string axisName in this.axisNames)
		{
			axisReadout = string.Concat(new object[]
			{
				axisReadout,
				"     ",
				axisName,
				" : ",
				Input.GetAxisRaw(axisName)
			});
		}
	}

	private bool GetAxisDown(KeyMap.AxisKey axisKey)
	{
		return this.GetAxisDown(axisKey, this.deathAxisZone);
	}

	/// <summary>
	/// A press is an edge: the signed reading was below axisMin last frame and is at or above it
	/// now. Multiplying by direction makes a negative binding test the mirrored value. With
	/// direction -1, axisMin 0.3 and readings 0 then -0.8, the checks are 0 &lt; 0.3 and 0.8 &gt;=
	/// 0.3, so it counts as a press. For the listed axis names the result is replaced by a trigger
	/// or D-pad edge, and those trigger checks use deathAxisZone rather than axisMin.
	/// </summary>
	private bool GetAxisDown(KeyMap.AxisKey axisKey, float axisMin)
	{
		float[] values = this.axisValuesMap[axisKey.axisName];
		bool pressed = axisKey.direction * values[0] < axisMin && axisKey.direction * values[1] >= axisMin;
		// Mode 0 routes Axis3 to the triggers, Axis6 to D-pad left and right, and Axis7 to down
		// and up. Other modes route Axis7 to left and right and Axis8 to down and up.
		if (ConfigManager.controllerMode == 0)
		{
			if (axisKey.axisName == "Axis3")
			{
				if (axisKey.direction == -1)
				{
					pressed = (this.state.Triggers.Left >= this.deathAxisZone && this.prevState.Triggers.Left < this.deathAxisZone);
				}
				else if (axisKey.direction == 1)
				{
					pressed = (this.state.Triggers.Right >= this.deathAxisZone && this.prevState.Triggers.Right < this.deathAxisZone);
				}
			}
			else if (axisKey.axisName == "Axis6")
			{
				if (axisKey.direction == -1)
				{
					pressed = (this.state.DPad.Left == ButtonState.Pressed && this.prevState.DPad.Left != ButtonState.Pressed);
				}
				if (axisKey.direction == 1)
				{
					pressed = (this.state.DPad.Right == ButtonState.Pressed && this.prevState.DPad.Right != ButtonState.Pressed);
				}
			}
			else if (axisKey.axisName == "Axis7")
			{
				if (axisKey.direction == -1)
				{
					pressed = (this.state.DPad.Down == ButtonState.Pressed && this.prevState.DPad.Down != ButtonState.Pressed);
				}
				if (axisKey.direction == 1)
				{
					pressed = (this.state.DPad.Up == ButtonState.Pressed && this.prevState.DPad.Up != ButtonState.Pressed);
				}
			}
		}
		else if (axisKey.axisName == "Axis7")
		{
			if (axisKey.direction == -1)
			{
				pressed = (this.state.DPad.Left == ButtonState.Pressed && this.prevState.DPad.Left != ButtonState.Pressed);
			}
			if (axisKey.direction == 1)
			{
				pressed = (this.state.DPad.Right == ButtonState.Pressed && this.prevState.DPad.Right != ButtonState.Pressed);
			}
		}
		else if (axisKey.axisName == "Axis8")
		{
			if (axisKey.direction == -1)
			{
				pressed = (this.state.DPad.Down == ButtonState.Pressed && this.prevState.DPad.Down != ButtonState.Pressed);
			}
			if (axisKey.direction == 1)
			{
				pressed = (this.state.DPad.Up == ButtonState.Pressed && this.prevState.DPad.Up != ButtonState.Pressed);
			}
		}
		return pressed;
	}

	/// <summary>
	/// This mirrors GetAxisDown: last frame's signed reading was strictly above the dead zone and
	/// this frame's is at or below it. It has the same trigger and D-pad overrides, which check for
	/// the Released state instead.
	/// </summary>
	private bool GetAxisUp(KeyMap.AxisKey axisKey)
	{
		float[] values = this.axisValuesMap[axisKey.axisName];
		bool released = axisKey.direction * values[0] > this.deathAxisZone && axisKey.direction * values[1] <= this.deathAxisZone;
		if (ConfigManager.controllerMode == 0)
		{
			if (axisKey.axisName == "Axis3")
			{
				if (axisKey.direction == -1)
				{
					released = (this.state.Triggers.Left < this.deathAxisZone && this.prevState.Triggers.Left >= this.deathAxisZone);
				}
				else if (axisKey.direction == 1)
				{
					released = (this.state.Triggers.Right < this.deathAxisZone && this.prevState.Triggers.Right >= this.deathAxisZone);
				}
			}
			else if (axisKey.axisName == "Axis6")
			{
				if (axisKey.direction == -1)
				{
					released = (this.state.DPad.Left == ButtonState.Released && this.prevState.DPad.Left != ButtonState.Released);
				}
				if (axisKey.direction == 1)
				{
					released = (this.state.DPad.Right == ButtonState.Released && this.prevState.DPad.Right != ButtonState.Released);
				}
			}
			else if (axisKey.axisName == "Axis7")
			{
				if (axisKey.direction == -1)
				{
					released = (this.state.DPad.Down == ButtonState.Released && this.prevState.DPad.Down != ButtonState.Released);
				}
				if (axisKey.direction == 1)
				{
					released = (this.state.DPad.Up == ButtonState.Released && this.prevState.DPad.Up != ButtonState.Released);
				}
			}
		}
		else if (axisKey.axisName == "Axis7")
		{
			if (axisKey.direction == -1)
			{
				released = (this.state.DPad.Left == ButtonState.Released && this.prevState.DPad.Left != ButtonState.Released);
			}
			if (axisKey.direction == 1)
			{
				released = (this.state.DPad.Right == ButtonState.Released && this.prevState.DPad.Right != ButtonState.Released);
			}
		}
		else if (axisKey.axisName == "Axis8")
		{
			if (axisKey.direction == -1)
			{
				released = (this.state.DPad.Down == ButtonState.Released && this.prevState.DPad.Down != ButtonState.Released);
			}
			if (axisKey.direction == 1)
			{
				released = (this.state.DPad.Up == ButtonState.Released && this.prevState.DPad.Up != ButtonState.Released);
			}
		}
		return released;
	}

	/// <summary>
	/// Key codes are checked before axes, and the first hit returns. An unknown control name throws
	/// KeyNotFoundException from the dictionary lookup.
	/// </summary>
	public static bool GetKeyDown(string buttonName)
	{
		List<KeyCode> keycodes = KeyMap.instance.keyboardMap[buttonName];
		foreach (KeyCode keyCode in keycodes)
		{
			if (Input.GetKeyDown(keyCode))
			{
				return true;
			}
		}
		List<KeyMap.AxisKey> axiskeys = KeyMap.instance.axisMap[buttonName];
		foreach (KeyMap.AxisKey axisKey in axiskeys)
		{
			if (KeyMap.instance.GetAxisDown(axisKey))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Same as the overload above, except that the raw axis threshold is axisMin instead of the
	/// dead zone.
	/// </summary>
	public static bool GetKeyDown(string buttonName, float axisMin)
	{
		List<KeyCode> keycodes = KeyMap.instance.keyboardMap[buttonName];
		foreach (KeyCode keyCode in keycodes)
		{
			if (Input.GetKeyDown(keyCode))
			{
				return true;
			}
		}
		List<KeyMap.AxisKey> axiskeys = KeyMap.instance.axisMap[buttonName];
		foreach (KeyMap.AxisKey axisKey in axiskeys)
		{
			if (KeyMap.instance.GetAxisDown(axisKey, axisMin))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Release counterpart of GetKeyDown, using Input.GetKeyUp and GetAxisUp.
	/// </summary>
	public static bool GetKeyUp(string buttonName)
	{
		List<KeyCode> keycodes = KeyMap.instance.keyboardMap[buttonName];
		foreach (KeyCode keyCode in keycodes)
		{
			if (Input.GetKeyUp(keyCode))
			{
				return true;
			}
		}
		List<KeyMap.AxisKey> axiskeys = KeyMap.instance.axisMap[buttonName];
		foreach (KeyMap.AxisKey axisKey in axiskeys)
		{
			if (KeyMap.instance.GetAxisUp(axisKey))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Axes count by their current magnitude rather than by an edge, so this stays true on every
	/// frame that an axis is held past the dead zone.
	/// </summary>
	public static bool anyKeyDown
	{
		get
		{
			if (Input.anyKeyDown)
			{
				return true;
			}
			foreach (string axisName in KeyMap.instance.allaxisNames)
			{
				if (Mathf.Abs(Input.GetAxisRaw(axisName)) > KeyMap.instance.deathAxisZone)
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// The first axis found past the dead zone decides the result alone, and later axes are not
	/// checked. For that axis the result comes from the In check against Axis4 and Axis5, combined
	/// with whether the reading is non-negative.
	/// </summary>
	public static bool anyKey
	{
		get
		{
			if (Input.anyKey)
			{
				return true;
			}
			foreach (string axisName in KeyMap.instance.allaxisNames)
			{
				if (Mathf.Abs(Input.GetAxisRaw(axisName)) > KeyMap.instance.deathAxisZone)
				{
					return !axisName.In(new string[]
					{
						"Axis4",
						"Axis5"
					}) || Input.GetAxisRaw(axisName) >= 0f;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// A binding to one side of an analog axis; direction is the signed number parsed from the
	/// binding text.
	/// </summary>
	public struct AxisKey
	{
		public string axisName;

		public int direction;

		public AxisKey(string name, int direction)
		{
			this.axisName = name;
			this.direction = direction;
		}

		/// <summary>
		/// Placeholder value with no axis name and direction 0.
		/// </summary>
		public static KeyMap.AxisKey Null = new KeyMap.AxisKey(null, 0);
	}
}
