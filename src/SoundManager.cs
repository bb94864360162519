/*
 * Central audio controller, reached through a static instance. It plays room-based theme and
 * ambience music, spawns one-off sound effects, pauses scene audio while time is stopped and
 * drives gamepad vibration. A room change calls OnPlayerMoveToRoom. That restarts two
 * self-rescheduling coroutines, which pick clips from ConfigManager.SoundsConfig, fade with
 * TweenVolume and wait out each clip before restarting. Theme and ambience each flip between two
 * AudioSources, so the old one fades while the new one starts. Clips come from Resources and are
 * cached in a static dictionary shared by every lookup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class SoundManager : MonoBehaviour
{
	public bool isDebug;
	public const string MUSIC_THEME = "themes";
	public const string MUSIC_AMBIENCE = "ambiences";
	public const string MUSIC_BATTLE = "battles";
	public const string PATH_SoundFx = "Sounds/SFX/";
	public const string MUSIC_PATH = "Sounds/Music/";
	public const string VOICE_PATH = "Sounds/Voice/";

	public string[] EXPLOSION_SOUNDS = new string[] {
		"Sounds/SFX/explosion_1",
		"Sounds/SFX/explosion_2",
		"Sounds/SFX/explosion_3",
		"Sounds/SFX/explosion_4"
	};


	public static bool vibrate = true;

	bool vibrating = false;
	float vibrateTime = 1;
	float vibrateValue = 1;
	/// <summary>
	/// Fade length in seconds, used by every music fade and added to the gaps between tracks.
	/// </summary>
	float duration = 5;

	public static SoundManager instance;
	void Awake ()
	{
		instance = this;
		// Recorded so UpdateSoundByTimeScale can tell when the time scale moves into or out of
		// zero.
		crTimeScale = Time.timeScale;
	}

	public AudioListener mainAudioListener;
	public Transform sfxGroup;

	/// <summary>
	/// Setting levels, multiplied by 0.1 when applied; a level of 7 gives volume 0.7.
	/// </summary>
	public static int soundVolume;
	public static int musicVolume;
	public static int voiceVolume;
	string oldRoomName;
	// Use this for initialization
	void Start ()
	{
		mainAudioListener = GUIManager.instance.gameCamera.GetComponent<AudioListener> ();
		// bgMusic and ambience are read while both indices are 0. The dictionary therefore keeps
		// the index-0 sources even after the indices flip.
		audioSources.Add (MUSIC_THEME, bgMusic);
		audioSources.Add (MUSIC_BATTLE, battleMusic);
		audioSources.Add (MUSIC_AMBIENCE, ambience);
	}

	public Dictionary<string,AudioSource> audioSources = new Dictionary<string, AudioSource> ();
	public static Dictionary<string, AudioClip> AudioClips = new Dictionary<string, AudioClip> ();
	public  AudioSource[] themeMusic;
	int themeMusicIndex = 0;
	/// <summary>
	/// themeMusicIndex toggles between 0 and 1, so themeMusic must hold at least two sources.
	/// </summary>
	public AudioSource bgMusic {
		get {
			return themeMusic [themeMusicIndex];
		}
	}

	public AudioSource[] amMusics;
	int amMusicIndex = 0;
	public AudioSource ambience {
		get {
			return amMusics [amMusicIndex];
		}
	}

	public AudioSource battleMusic;

	void OnDisable ()
	{
		StopAllCoroutines ();
	}

	/// <summary>
	/// Treats SoundsConfig[roomName][type] as an array of paths under MUSIC_PATH and loads each
	/// one. It returns null if the room or type key is missing. An entry is null when its resource
	/// is not found.
	/// </summary>
	public List<AudioClip> GetAllMusicClips (string roomName, string type)
	{
		if (!ConfigManager.SoundsConfig.ContainsKey (roomName)) {
			return null;
		}
		JsonData data = ConfigManager.SoundsConfig [roomName];
		if (!data.ContainsKey (type)) {
			return null;
		}
		data = data [type];

		List<AudioClip> clips = new List<AudioClip> ();
		for (int i = 0; i < data.Count; i++) {
			string path = (string)data [i];
			clips.Add (LoadAudioClip (MUSIC_PATH + path));
		}

		return clips;
	}

	/// <summary>
	/// Does the same lookup as GetAllMusicClips but loads one path chosen at random. The integer
	/// Random.Range excludes its upper bound, so with 3 paths `i` is 0, 1 or 2. An empty array
	/// gives null.
	/// </summary>
	public AudioClip GetMusicClip (string roomName, string type)
	{
		if (!ConfigManager.SoundsConfig.ContainsKey (roomName)) {
			return null;
		}
		JsonData data = ConfigManager.SoundsConfig [roomName];
		if (!data.ContainsKey (type)) {
			return null;
		}
		data = data [type];
		AudioClip clip = null;
		if (data.Count > 0) {
			int i = UnityEngine.Random.Range (0, data.Count);
			string path = (string)data [i];
			clip = LoadAudioClip (MUSIC_PATH + path);
		}
		return clip;
	}

	public void OnPlayerMoveToRoom (string roomName)
	{
		// Battle mode is chosen when the room's NPC group has any children.
		bool sn = Room.instance != null && Room.instance.npcsGroup.transform.childCount > 0;
		OnPlayerMoveToRoom (roomName, sn);
	}
	bool savingNpc;

	public void OnPlayerMoveToRoom (string roomName, bool savingNPc)
	{
		savingNpc = savingNPc;
		// Coroutines from the previous room are stopped before new ones start. The first call
		// skips this because oldRoomName is still null.
		if (oldRoomName != null) {
			StopAllCoroutines ();
		}
		if (!gameObject.activeSelf)
			return;
		
		StartCoroutine (UpdateThemeMusic (roomName));
		StartCoroutine (UpdateAmbienceMusic (roomName));
		oldRoomName = roomName;
	}


	float GetNextTimePlay (AudioClip clip)
	{
		// The gap before the next theme is duration plus a random 30–119 seconds; the integer
		// range excludes 120.
		return duration + UnityEngine.Random.Range (30, 120);
	}

	float GetNextTimePlayAbience (AudioClip clip)
	{
		// The gap before the next ambience is duration plus a random 20–39 seconds.
		return duration + UnityEngine.Random.Range (20, 40);
	}

	public Coroutine themeCoroutine;
	public Coroutine amCoroutine;
	public Coroutine batCoroutine;

	public IEnumerator UpdateThemeMusic (string roomName = "Base")
	{
		if (!bgMusic.gameObject.activeSelf)
			yield break;
		if (bgMusic.isPlaying) {
			// When the half-length fade-out finishes, its callback removes the TweenVolume
			// component from the old source.
			TweenVolume tw = TweenVolume.Begin (bgMusic.gameObject, duration / 2, 0);
			
			EventDelegate.Add (tw.onFinished, delegate() {
				AudioSource td = tw.gameObject.GetComponent<AudioSource> ();
				Destroy (tw);
			});

		}

		// After the flip, bgMusic returns the other source, so the fading one is left alone.
		themeMusicIndex = 1 - themeMusicIndex;

		List<AudioClip> themeClips = new List<AudioClip> ();

		// Theme clips play unless NPC-saving mode is on outside a boss room; in that case battle
		// clips play.
		if (!savingNpc || Room.instance.isBossRoom) {
			themeClips = GetAllMusicClips (roomName, MUSIC_THEME);
		} else {
			themeClips = GetAllMusicClips (roomName, MUSIC_BATTLE);
		}
		if (themeClips == null || themeClips.Count == 0)
			yield break;
		themeClips.Shuffle ();
		// Plays shuffled clips 0 to randInt inclusive; for example, 4 clips with randInt 2 plays
		// three of them.
		int randInt = UnityEngine.Random.Range (0, themeClips.Count);
		for (int i = 0; i <= randInt; i++) {
			if (themeClips [i] != null) {
				bgMusic.clip = themeClips [i];
				TweenVolume.Begin (bgMusic.gameObject, duration, 0, 1);
				bgMusic.Play ();

				UpdateMusicNameLabel (bgMusic.clip);
				// The fade-out starts duration seconds before the clip ends, so both finish
				// together.
				yield return new WaitForSeconds (bgMusic.clip.length - duration);
				TweenVolume.Begin (bgMusic.gameObject, duration, 0);
				// After the last clip, a boss room hands over to StopThemeMusicWhenLeaveBattle.
				// Otherwise the routine fades, waits and restarts itself, adding the long gap only
				// outside battle mode.
				if (i < randInt)
					yield return new WaitForSeconds (duration);
				else if (IsOnBossRoom ()) {
					StartCoroutine (StopThemeMusicWhenLeaveBattle (roomName));
				} else {
					TweenVolume.Begin (bgMusic.gameObject, duration, 0);
					yield return new WaitForSeconds (duration);
					if (!savingNpc) {
						yield return new WaitForSeconds (GetNextTimePlay (themeClips [i]));
					}
					StartCoroutine (UpdateThemeMusic (roomName));
				}
			}


		}
	}
    bool IsOnBossRoom() {
        return Room.instance != null && Room.instance.isBossRoom;
    }

    IEnumerator StopThemeMusicWhenLeaveBattle(string roomName) {
			// While enemies still follow the character, it waits one clip length and checks again
			// by restarting itself. Once none remain, it fades out, stops, waits a random time and
			// restarts the theme loop.
			if (Character.instance.followingEnemies.Count > 0) {
				yield return new WaitForSeconds (bgMusic.clip.length);
				StartCoroutine (StopThemeMusicWhenLeaveBattle (roomName));
			} else {
				TweenVolume.Begin(bgMusic.gameObject, duration, 0);
				yield return new WaitForSeconds (duration);
				bgMusic.Stop ();
				yield return new WaitForSeconds (UnityEngine.Random.Range (0, 30-bgMusic.clip.length));
				StartCoroutine (UpdateThemeMusic (roomName));
			}
			Debug.Log ("STOP THEME MUSIC " + roomName);
		}

		IEnumerator UpdateAmbienceMusic (string roomName)
		{
			// Ambience flips sources the same way as the theme. If the room has no ambience clip,
			// the source is left with a null clip and the loop ends without rescheduling.
			if (!ambience.gameObject.activeSelf)
				yield break;
			if (ambience.isPlaying) {
				TweenVolume tw = TweenVolume.Begin (ambience.gameObject, duration / 2, 0);
				// Unlike the theme fade, this callback also stops the old ambience source.
				EventDelegate.Add (tw.onFinished, delegate() {
					AudioSource td = tw.gameObject.GetComponent<AudioSource> ();
					td.Stop ();
					Destroy (tw);
				});
			}

			amMusicIndex = 1 - amMusicIndex;

			AudioClip amClip = GetMusicClip (roomName, MUSIC_AMBIENCE);
			ambience.clip = amClip;
			if (amClip != null) {
				TweenVolume.Begin (ambience.gameObject, duration, 0, 1);
				ambience.Play ();
				yield return new WaitForSeconds (amClip.length - duration);
				TweenVolume.Begin (ambience.gameObject, duration, 0);
				yield return new WaitForSeconds (duration);
				ambience.Stop ();
				yield return new WaitForSeconds (GetNextTimePlayAbience (amClip));
				StartCoroutine (UpdateAmbienceMusic (roomName));
			}
		}

		void UpdateBattleMusic (string roomName)
		{
			// Replaces the battle clip only when the source is idle or at zero volume.
			if (!battleMusic.isPlaying || battleMusic.volume == 0) {
				AudioClip clip = GetMusicClip (roomName, MUSIC_BATTLE);
				battleMusic.clip = clip;
			}
		}

		void UpdateMusicNameLabel (AudioClip clip)
		{
			if (clip != null) {
				if (UIIngame.instance == null)
					return;
				UIIngame.instance.musicNameLabel.text = clip.name;
				UIIngame.instance.musicNameLabel.alpha = 1;
				// Shows the track name at full alpha, then fades it to 0 over one second after a
				// two-second delay.
				TweenAlpha.Begin (UIIngame.instance.musicNameLabel.gameObject, 1, 0).delay = 2;
			}
		}

		public TweenVolume twnVolAmbience;

		public void OnPlayerComeBattle (bool come)
		{
			TweenVolume up;
		}

		// Update is called once per frame
		void Update ()
		{
			UpdateSoundByTimeScale ();
			if (vibrating) {
				// While active, it resends the vibration to player one every frame. The countdown
				// uses RealTime.deltaTime, so the pulse still ends while the game is paused.
				XInputDotNetPure.GamePad.SetVibration (XInputDotNetPure.PlayerIndex.One,
				                                      vibrateValue,
				                                      vibrateValue);
				vibrateTime -= RealTime.deltaTime;
				if (vibrateTime <= 0) {
					SetVibrate (false);
				}
			}
		}

		float crTimeScale;

		public void UpdateSoundByTimeScale ()
		{
			// Acts only when the time scale changes. Entering zero pauses scene audio, and leaving
			// zero resumes what was paused.
			if (crTimeScale == 0) {
				if (Time.timeScale != 0) {
					crTimeScale = Time.timeScale;
					UnpauseAllAudio ();
				}
			} else if (Time.timeScale == 0) {
				crTimeScale = Time.timeScale;
				PauseAllNonGUIAudio ();
			}
		}

		AudioSource[] allAudioSources;

		private void PauseAllNonGUIAudio ()
		{
			allAudioSources = FindObjectsOfType (typeof(AudioSource)) as AudioSource[];

			foreach (AudioSource audio in allAudioSources) {
				// Sources under a VideoCutScene, sfxGroup or this manager keep playing. Only the
				// remaining sources are paused.
				if (audio.transform.parent != null && audio.transform.parent.GetComponent<VideoCutScene>() != null) {
					continue;
				}

				if (audio.transform.parent == null || (audio.transform.parent != instance.sfxGroup && audio.transform.parent != instance.transform)) {
					// Each paused source is recorded, so UnpauseAllAudio resumes just those.
					pausedAudioSources.Add (audio); 
					audio.Pause (); 


				}
			}
		}

		private void UnpauseAllAudio ()
		{
			foreach (AudioSource audio in pausedAudioSources) {
				// A source destroyed while paused compares equal to null and is skipped.
				if (audio != null) {
					audio.UnPause ();
				}
			}
			pausedAudioSources.Clear ();
		}

		List<AudioSource> pausedAudioSources = new List<AudioSource> (); 

		/// <summary>
		/// Failed loads are cached too. A missing resource is stored as null, and Resources.Load is
		/// not retried for that path.
		/// </summary>
		public static AudioClip LoadAudioClip (string path)
		{
			if (!AudioClips.ContainsKey (path)) {
				AudioClips [path] = Resources.Load<AudioClip> (path);
			}
			if (AudioClips [path] != null) {
				return AudioClips [path];
			}
			return null;
		}
		/// <summary>
		/// Accepts either one path string or an array of paths, and returns one of them at random.
		/// </summary>
		public string GetRandomPath (object path)
		{
			string[] paths;
			if (path is string) {
				paths = new string[] { path as string };
			} else
				paths = path as string[];
				
			return paths [UnityEngine.Random.Range (0, paths.Length)];
		}

		public static AudioSource Play3dSound (GameObject target, object path, bool followTarget = false,
		                                       bool canPlayDuplication = true, float volume = 1,
		                                      bool isLoop = false, bool destroyOnFinish = true,
		                                      float maxDistance = -1, bool isVoiceSound = false)
		{
			// The volume argument is overwritten by the voice or sound setting. A setting of 0
			// plays nothing and returns null.
			if (isVoiceSound) {
				volume = voiceVolume * 0.1f;
			} else
				volume = soundVolume * 0.1f;
			if (volume <= 0)
				return null;
			string p = instance.GetRandomPath (path);
			if (instance.isDebug) {
				Debug.Log ("Play3dSound " + p);
			}

			// With duplicates disallowed, the path is added to SoloSounds; DestroyAudio removes
			// it. While a path is listed, later calls with it return null.
			if (!canPlayDuplication) {
				if (instance.SoloSounds.Contains (p)) {
					return null;
				}
				instance.SoloSounds.Add (p);
			}
			AudioSource audioSource = null;
			GameObject obj = null;

			obj = new GameObject ();
			audioSource = obj.AddComponent<AudioSource> ();
			obj.name = "AS_" + p;


			Vector3 pos = target.transform.position;
			// z is set to 0, so the source sits on one plane whatever the target's depth.
			pos.z = 0;
			obj.transform.position = pos;
			// Followed sounds are parented to the target and move with it. Others go under
			// sfxGroup, which PauseAllNonGUIAudio skips and Restart clears.
			if (followTarget && target != null) {
				obj.transform.parent = target.transform;
			} else {
				obj.transform.parent = instance.sfxGroup;
			}
			audioSource.clip = LoadAudioClip (p);

				if (volume > 1)
					audioSource.minDistance = volume * 2;
				audioSource.volume = volume;

			// A non-negative maxDistance makes the sound fully 3D with linear falloff. The default
			// of -1 plays it as 2D.
			if (maxDistance >= 0) {
				audioSource.rolloffMode = AudioRolloffMode.Linear;
				audioSource.maxDistance = maxDistance;
				audioSource.spatialBlend = 1;
			} else {
				audioSource.spatialBlend = 0;
			}

			audioSource.loop = isLoop;
			audioSource.Play ();

			// Removal is scheduled through GameManager after the clip's length. If the clip failed
			// to load, the object is destroyed at once.
			if (destroyOnFinish && audioSource != null) {
				if (audioSource.clip != null) {
					GameManager.instance.StartDelayRealtime (audioSource.clip.length, () => {
						if (audioSource != null && audioSource.gameObject != null)
							Destroy (audioSource.gameObject);
					});
				} else
					Destroy (audioSource.gameObject);
			}
			return audioSource;
		}
    
		/// <summary>
		/// Waits for the clip length of either an AudioSource or a GameObject carrying one. It then
		/// frees the path in SoloSounds and destroys the object passed in.
		/// </summary>
		public static IEnumerator DestroyAudio (Object audioSource, string path)
		{
			if (audioSource is AudioSource) {
				AudioSource asource = audioSource as AudioSource;
				yield return new WaitForSeconds (asource.clip.length);	
			} else {
				GameObject asource = audioSource as GameObject;
				yield return new WaitForSeconds (asource.GetComponent<AudioSource> ().clip.length);	
			}
			if (instance.SoloSounds.Contains (path)) {
				instance.SoloSounds.Remove (path);
			}

			if (audioSource != null) {
				Destroy (audioSource);
			}
		}

		int oldVolume = -1;

		/// <summary>
		/// Music level is applied to each theme source's AudioVolume as level × 0.1; for example, 5
		/// gives 0.5.
		/// </summary>
		public void OnMusicVolumeChange (int volume)
		{
			musicVolume = volume;
			foreach (AudioSource audiio in themeMusic) {
				audiio.GetComponent<AudioVolume> ().settingVolume = volume * 0.1f;
			}
			oldVolume = volume;
		}

		int oldVoice = -1;

		public void OnVoiceVolumeChange (int volume)
		{
			voiceVolume = volume;
			oldVoice = volume;
		}

		int oldSound;

		public void OnSoundVolumeChange (int volume)
		{
			soundVolume = volume;
			// The sound-effects level also drives the ambience sources.
			foreach (AudioSource audiio in amMusics) {
				audiio.GetComponent<AudioVolume> ().settingVolume = volume * 0.1f;
			}
			oldSound = volume;
		}

		/// <summary>
		/// If vibration was off before, this calls SetVibrate(true). With the new value on, that
		/// starts a 0.3-second pulse; otherwise it just zeroes the motors.
		/// </summary>
		public void OnVibrateChange (bool vibrate)
		{
			bool vi = SoundManager.vibrate;
			SoundManager.vibrate = vibrate;
			if (!vi)
				SetVibrate (true);
		}

		public void SetVibrate (bool v, float vValue)
		{
			// Each pulse lasts 0.3 seconds, counted down in Update. Turning it off, or having the
			// global setting off, zeroes both motors immediately.
			if (vibrate && v) {

				instance.vibrating = true;
				instance.vibrateTime = .3f;
				vibrateValue = vValue;
			} else {

				instance.vibrating = false;
				XInputDotNetPure.GamePad.SetVibration (XInputDotNetPure.PlayerIndex.One, 0, 0);
			}
			
		}

		public void SetVibrate (bool v)
		{
			SetVibrate (v, 1);
		}

		public List<string> SoloSounds = new List<string> ();

		public void Restart ()
		{
			// Destroy takes effect at the end of the frame, so the children keep their places
			// during the loop and indexing by `i` reaches every one.
			for (int i = 0; i < sfxGroup.childCount; i++) {
				Destroy (sfxGroup.GetChild (i).gameObject);
			}
		}
}
