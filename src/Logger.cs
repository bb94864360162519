/*
 * Passes each message unchanged to Unity's Debug.Log.
 */
using UnityEngine;

public static class Logger {
	public static void Log(object message) {
		Debug.Log(message);
	}
}
