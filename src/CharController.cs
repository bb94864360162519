/*
 * Turns key input read through KeyManager into Character calls every frame and keeps the player's
 * axis state in vAxis and hAxis. Start registers the static instance and finds the Character on
 * the same object. Update counts down the double-click timer and then runs CheckKeysInput. When
 * control is blocked, key changes only update the axes and set a flag, and the axes are replayed
 * to the Character once control returns.
 */
using UnityEngine;

public class CharController : MonoBehaviour {
	public static CharController instance;
	/// <summary>
	/// Rewritten from the lock counter by every CheckKeysInput that gets past the died check, so a
	/// direct write from elsewhere lasts at most one frame.
	/// </summary>
	public static bool lockController;
	public static bool lockInteract;
	public Character character;
	
	float doubleClickTime;
	int doubleAxis;

	public float vAxis;
	float h;
	public float hAxis;

	/// <summary>
	/// Counts nested lock requests, and control stays locked while it is above zero; two increments
	/// need two decrements to unlock.
	/// </summary>
	int _lockControlCount;
	bool keyPressed;
	bool changedKeyWhenNotUpdate;

	int lockControlCount {
		get {
			return _lockControlCount;
		}
		set {
			_lockControlCount = value;
		}
	}

	void Start () {
		instance = this;
		character = GetComponent<Character> ();
	}


	void Update () {
		if (doubleClickTime > 0) {
			doubleClickTime -= Time.deltaTime;
		}

		CheckKeysInput ();
	}

	public void ClearInput(){
		character.SetLookUp (false);
		character.SetMoveDown (false);
		character.SetMoveLeft (false);
		character.SetMoveRight (false);
	}


	public void IncreaseLockControllerCount(){
		lockControlCount ++;
	}

	/// <summary>
	/// Stops at zero, so an extra decrement cannot make the count negative and leave a later
	/// increment without effect.
	/// </summary>
	public void DecreaseLockControllerCount(){
		if (lockControlCount > 0) {
			lockControlCount --;
		}
	}

	public void ClearLockControllerCount(){
		lockControlCount = 0;
	}

	void CheckKeysInput(){
		if (character.died) {
			return;
		}
		if (lockControlCount > 0) {
			lockController = true;
		} else {
			lockController = false;
		}

		var available = true;
		if (lockController) {
			available = false;
		}

		if (GUIManager.instance != null) {
			if (GUIManager.instance.currentScreen != null || GUIManager.instance.listMenu.gameObject.activeSelf || FormPopUp.instance.gameObject.activeSelf) {
				available = false;
			}
		}

		if (Time.timeScale == 0) {
			available = false;
		}

		// While blocked, presses and releases still update the axes so the held direction is known
		// later; the early return keeps them from reaching the Character.
		if (!available) {
			if (KeyManager.GetButtonDown ("Down", 0.7f)) {
				vAxis = -1f;

				changedKeyWhenNotUpdate = true;
			}

			if (KeyManager.GetButtonUp ("Down")) {
				vAxis = 0;

				changedKeyWhenNotUpdate = true;
			}
			if (KeyManager.GetButtonDown ("Move Left")) {
				hAxis = -1f;

				changedKeyWhenNotUpdate = true;
			}

			if (KeyManager.GetButtonUp ("Move Left")) {
				// Left's release clears hAxis only if Left is still the active direction, so a
				// Right pressed afterwards keeps hAxis at 1.
				if (hAxis == -1) {
					hAxis = 0;
				} 

				changedKeyWhenNotUpdate = true;
			}

			if (KeyManager.GetButtonDown ("Move Right")) {
				hAxis = 1f;

				changedKeyWhenNotUpdate = true;
			}

			if (KeyManager.GetButtonUp ("Move Right")) {
				if (hAxis == 1) {
					hAxis = 0;
				}

				changedKeyWhenNotUpdate = true;
			}
			return;
		}

		// Replays the axes recorded while blocked; for example, Down held through a menu leaves
		// vAxis at -1, so crouch and move-down are set on return.
		if (changedKeyWhenNotUpdate) {
			if (vAxis == -1f) {
				character.Crough (true);
				character.SetMoveDown (true);

			} else {
				character.Crough (false);
				character.SetMoveDown (false);
			}
			if (hAxis == -1f) {
				character.SetMoveLeft (true);

			} else if (hAxis == 1f) {
				character.SetMoveRight (true);
			} else {
				character.SetMoveLeft (false);
				character.SetMoveRight (false);
			}
			changedKeyWhenNotUpdate = false;
		}

		keyPressed = false;

		if (KeyManager.GetButtonDown ("Move Left")) {
			character.SetMoveLeft (true);
			hAxis = -1f;
			keyPressed = true;
		}

		if (KeyManager.GetButtonUp ("Move Left")) {
			if (hAxis == -1) {
				character.SetMoveLeft (false);
				hAxis = 0;
			} 
			keyPressed = true;
		}

		if (KeyManager.GetButtonDown ("Move Right")) {
			character.SetMoveRight (true);
			hAxis = 1f;
			keyPressed = true;
		}

		if (KeyManager.GetButtonUp ("Move Right")) {
			if (hAxis == 1) {
				character.SetMoveRight (false);
				hAxis = 0;
			}
			keyPressed = true;
		}


		if (KeyManager.GetButtonDown ("Up")) {
			vAxis = 1f;
			keyPressed = true;
		}

		if (KeyManager.GetButtonUp ("Up")) {
			vAxis = 0;
			keyPressed = true;
		}

		if (KeyManager.GetButtonDown ("Down", 0.7f)) {
			// Crouch starts only from a neutral vertical axis; if Up already set vAxis to 1, Down
			// just overrides the axis.
			if (vAxis == 0) {
				character.Crough (true);
				character.SetMoveDown (true);
			}
			vAxis = -1f;
			keyPressed = true;
		}

		if (KeyManager.GetButtonUp ("Down")) {
			character.SetMoveDown (false);
			character.Crough (false);
			vAxis = 0;
			keyPressed = true;
		}
				

		if (KeyManager.GetButtonDown ("Look Above")) {
			character.LookUp (true);
			keyPressed = true;
		}

		if (KeyManager.GetButtonUp ("Look Above")) {
			character.LookUp (false);
			keyPressed = true;
		}

		if (KeyManager.GetButtonDown ("Look Below")) {
			character.LookDown (true);
			keyPressed = true;
		}

		if (KeyManager.GetButtonUp ("Look Below")) {
			character.LookDown (false);
			keyPressed = true;
		}

		if (KeyManager.GetButtonDown ("Jump")) {
			character.StartJump ();
			keyPressed = true;
		}

		if (KeyManager.GetButtonUp ("Jump")) {
			character.EndJump ();
			keyPressed = true;
		}



		if (KeyManager.GetButtonDown ("Attack")) {
			StartCoroutine (character.StartAttack ());
			keyPressed = true;
		}
				
		if (KeyManager.GetButtonDown("Technique")) {
					if (character.offhandEquipment != null && !character.offhandEquipment.nonAct) {
						StartCoroutine (character.offhandEquipment.StartOffhandAttack ());
						// Using the offhand marks this achievement as failed, but only while it is
						// listed among the current achievements.
						if (ConfigManager.achievementsData["currentAchievements"].ContainsKey("BeatABossWithoutUsingOffhand")) {
							AchievementManager.instance.SetAchievementStatus("BeatABossWithoutUsingOffhand",false);
						}
					}
					keyPressed = true;
				}

		if (KeyManager.GetButtonUp ("Technique")) {
			if (character.offhandEquipment != null) {
				character.offhandEquipment.CancelAttack ();
			}

			keyPressed = true;
		}
				
				

		if (KeyManager.GetButtonDown ("Dash")) {
			character.StartDash (-1);
			keyPressed = true;
		}


				
		if (KeyManager.GetButtonDown ("Glide")) {
			character.StartGlide ();
			keyPressed = true;
		}
				
		if (KeyManager.GetButtonUp ("Glide")) {
			character.EndGlide ();
			keyPressed = true;
		}

		// Any held key, mapped or not, resets the idle timer.
		if (Input.anyKey) {
			character.timeSinceLastInput = 0;
		}

	}
}
