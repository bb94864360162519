using UnityEngine;
using Steamworks;

/// <summary>
/// The game's bridge to Steam: starts the API, runs its callbacks every frame and shuts it down.
/// It is kept across scene loads. Initialized stays false when Steam is not running.
/// </summary>
public class SteamManager : MonoBehaviour {
	public static SteamManager Instance { get; set; }
	public static bool Initialized { get; private set; }

	void Awake() {
		DontDestroyOnLoad(gameObject);
		Initialized = SteamAPI.Init();
		if (!Initialized)
			Debug.Log("Steam is not running");
	}

	void Update() {
		if (Initialized)
			SteamAPI.RunCallbacks();
	}

	void OnDestroy() {
		if (Initialized)
			SteamAPI.Shutdown();
		Initialized = false;
	}

	void OnApplicationQuit() {
		OnDestroy();
	}
}
