// Stands in for UnityEngine.Input: no key is down unless StandIn.Press'ed; no mouse, axes or joysticks;
// inputString gives the letters and digits of the keys pressed this frame, unshifted.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		internal static HashSet<KeyCode> pressed = new HashSet<KeyCode>(), released = new HashSet<KeyCode>();
		static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();

		internal static void NextFrame()
		{
			down.Clear();
			up.Clear();
			foreach (KeyCode k in pressed) if (held.Add(k)) down.Add(k);
			foreach (KeyCode k in released) if (held.Remove(k)) up.Add(k);
			pressed.Clear();
			released.Clear();
		}

		internal static void Clear()
		{
			NextFrame();
			held.Clear();
			up.Clear();
			down.Clear();
		}

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		public static bool anyKey { get { return held.Count > 0; } }
		public static bool anyKeyDown { get { return down.Count > 0; } }
		/// <summary>
		/// Always 0 here, even for an axis name Unity would reject with an exception.
		/// </summary>
		public static float GetAxisRaw(string axisName) { return 0f; }
		public static bool GetButtonDown(string buttonName) { return false; }
		public static string[] GetJoystickNames() { return new string[0]; }
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static string inputString
		{
			get {
				string s = "";
				foreach (KeyCode k in down) if (k >= KeyCode.Alpha0 && k <= KeyCode.Alpha9 || k >= KeyCode.A && k <= KeyCode.Z) s += (char)k;
				return s;
			}
		}
		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
	}
}
