/*
 * Door trigger between rooms. When the Character enters, it shows an open/unlock prompt above the
 * door and makes it GUIManager's current label, queueing any previous one. When the Character
 * leaves, the prompt's scale tween plays in reverse and its finished callback hides it. While this
 * prompt is current and no menu, screen or lock is up, Update handles the Interact input. An open
 * door loads the next room behind a loading screen, and a locked one tries to spend a key.
 */
using UnityEngine;

public class RoomPortal : MonoBehaviour {
	public GameObject openGUIPref;
	public DoorData doorData;
	public RoomData nextRoom;
	const float DelayChangeRoom = 1f;
	/// <summary>
	/// Static, so the one-second cooldown applies across every portal.
	/// </summary>
	public static float lastOpenTime;
	public GameObject openLabel;
	public string doorDirection;
	public Collider2D charCollider;
	TweenScale tw;
	/// <summary>
	/// Failed attempts on a locked door; the fourth shows the locked-door tutorial and resets the
	/// count to zero.
	/// </summary>
	int closedCount = 0;
	// Use this for initialization
	void Start () {
		if(Room.instance.roomGen.roomId == "Base" && GetComponentInChildren<SpriteRenderer>() != null)
		{
			GetComponentInChildren<SpriteRenderer>().enabled = false;
		}
	}

	public void SetOpen()
	{
		gameObject.SetActive(true);
	}

	virtual protected void SetOpenNextRoom()
	{
		
		ConfigManager.savePlayerInventory();
		
		ConfigManager.applyDataChange();
		
		// The door centre is the transform plus the box collider offset, and the character's
		// offset from it is stored on Map; e.g. character (5, 2) and centre (4, 1.5) give (1,
		// 0.5).
		Vector3 doorPos = transform.position + new Vector3(gameObject.GetComponent<BoxCollider2D>().offset.x,gameObject.GetComponent<BoxCollider2D>().offset.y);
		
		Map.instance.lastDoorRelativeOffsetX = Character.instance.transform.position.x - doorPos.x;
		
		Map.instance.lastDoorRelativeOffsetY = Character.instance.transform.position.y - doorPos.y;
		
		Map.instance.startDoor = doorData;
		
		Map.instance.SetStartRoom(nextRoom);
		
		Map.instance.LoadNextRoom();
		
		lastOpenTime = Time.time;
		
		// Names containing _LB or _RB pick the wooden door sound.
		bool isWoodTypeDoor = (gameObject.name.Contains("_LB") || gameObject.name.Contains("_RB"));
		
		SoundManager.Play3dSound(gameObject, "Sounds/SFX/"+(isWoodTypeDoor?"open_door_wood":"open_door_metal"));
	}

	void OnAnswerBackToBase(bool answer)
	{
		if(answer)
		{
			GameManager.instance.SetCharacterBackToBase();
		}
		// Time scale is restored whatever the answer.
		Time.timeScale = 1f;
	}

	virtual protected void Update () {
		
		if(GetComponent<Collider2D>() != null && charCollider != null && openLabel != null && openLabel.activeSelf && openLabel == GUIManager.instance.currentOpenLabel 
		   && GUIManager.instance.listMenu != null && !GUIManager.instance.listMenu.gameObject.activeSelf && GUIManager.instance.currentScreen == null && !CharController.lockController)
		{

			if(KeyManager.GetButtonDown("Interact") || (Joystick_button.instance != null && Joystick_button.instance.Joystick_action))
			{
				// Input counts only once the prompt has grown past half of its tween's target x
				// scale.
				if(tw.transform.localScale.x > tw.to.x/2)
				{
					// A zero delta means time is stopped, so the input is ignored.
					if(Time.deltaTime == 0)
					{
						return;
					}
					// No door data counts as an open door.
					if(doorData == null || doorData.isOpen)
					{
						
						if(!RoomGen.generateComplete)
						{
							return;
						}
						// Blocks a second room change within DelayChangeRoom of the last one.
						if(Time.time - lastOpenTime < DelayChangeRoom)
						{
							return;
						}
						// The Base room goes through the return popup instead of loading directly.
						if(nextRoom.name == "Base")
						{
							BackBasePopup.Show();
							return;
						}
						CutSceneScreen.instance.ShowLoading(nextRoom.name, new System.Action(SetOpenNextRoom));

					}
					else {
						// A spent key opens the door for good, updates every minimap, raises
						// onDoorOpened and relabels the prompt.
						if(GameManager.instance.OnUseKey())
						{
							doorData.isOpen = true;

							MiniMap.ApplyLockDoorAllMinimap(doorData);
							
							SoundManager.Play3dSound(gameObject, "Sounds/SFX/open_door_unlock");
							
							if(EventManager.instance.onDoorOpened != null)
							{
								EventManager.instance.onDoorOpened(this);
							}
							
							openLabel.GetComponent<InputGUI>().targetLabel.text = ConfigManager.GetGUIString("open");
						} else {
							
							SoundManager.Play3dSound(gameObject, "Sounds/SFX/open_door_locked", false, false);
							closedCount ++;
							if(closedCount>3)
							{
								string tutorialText = (string)ConfigManager.DescConfig["system"]["doorLocked"];
								CutSceneScreen.instance.ShowTutorial(tutorialText, GameManager.instance.buckObject.GetComponent<Buck>().center, 3f);
								closedCount = 0;
							}
							openLabel.GetOrAddComponent<CameraShake>().Shake(0.5f, 4f, 1f);
						}
					}
				}
			}
			// A disabled character collider retracts the prompt and drops the reference.
			if(charCollider != null && !charCollider.enabled)
			{
				tw.PlayReverse();
				charCollider = null;
			}
		}
		// Without its own collider, the portal treats the character as having left.
		if(GetComponent<Collider2D>() == null)
		{
			if(Character.instance != null && Character.instance.GetComponent<Collider2D>() != null)
			{
				OnTriggerExit2D(Character.instance.GetComponent<Collider2D>());
			}
		}
		UpdateTextPosition();
	}
    
	virtual protected void OnDestroy()
	{
		if(openLabel != null)
		{
			Destroy(openLabel);
		}
	}

	virtual protected void OnTriggerEnter2D(Collider2D collider)
	{
		// Matched by GameObject name, so only an object named Character opens the prompt.
		if(collider.name == "Character")
		{
			charCollider = collider;
			if(openLabel == null)
			{
				GameObject labelObj = GameObject.Instantiate(openGUIPref) as GameObject;
				openLabel = labelObj;
				openLabel.GetComponent<InputGUI>().keyCode = KeyManager.getKeyValue("Interact");
				openLabel.transform.parent = UIIngame.instance.bottomLeft;
				openLabel.transform.localScale = Vector3.one;
				tw = openLabel.GetComponentInChildren<TweenScale>();
				// Hides the prompt only after a reverse play finishes; forward plays leave it
				// visible.
				EventDelegate.Add(tw.onFinished, new EventDelegate.Callback(()=>{
					if (tw.direction == AnimationOrTween.Direction.Reverse)
					{
						openLabel.SetActive(false);
					}
				}));
				UpdateTextPosition();
			} else 
			{
				openLabel.SetActive(true);
				tw.ResetToBeginning();
				tw.PlayForward();
			}
			OnEnterInteractObjerct(true);
			// Only one prompt is current: the previous one shrinks and waits in the queue, and
			// this one is taken out of it.
			if(GUIManager.instance.currentOpenLabel != null && GUIManager.instance.currentOpenLabel != openLabel)
			{
				if(GUIManager.instance.currentOpenLabel.GetComponentInChildren<TweenScale>() != null)
				{
					GUIManager.instance.currentOpenLabel.GetComponentInChildren<TweenScale>().PlayReverse();
				}
				GUIManager.instance.openLabelQueue.Add(GUIManager.instance.currentOpenLabel);
			} 
			if(GUIManager.instance.openLabelQueue.Contains(openLabel))
			{
				GUIManager.instance.openLabelQueue.Remove(openLabel);
			}
			GUIManager.instance.currentOpenLabel = openLabel;
			openLabel.SetActive(true);
		}
	}

	virtual protected void OnTriggerExit2D(Collider2D collider)
	{
		if(collider.name == "Character")
		{
			// A queued prompt is just dropped from the queue; the current one is cleared and
			// reversed, enabling the tween first if needed.
			if(GUIManager.instance.openLabelQueue.Contains(openLabel))
			{
				GUIManager.instance.openLabelQueue.Remove(openLabel);
			} else if(openLabel != null && GUIManager.instance.currentOpenLabel == openLabel)
			{
				GUIManager.instance.currentOpenLabel = null;
				if(openLabel.activeSelf)
				{
					if(tw.enabled)
					{
						tw.PlayReverse();
					} else {
						tw.enabled = true;
						tw.PlayReverse();
					}
				}
			}

			charCollider = null;
		
		}
	}

	void UpdateTextPosition()
	{

		if(Camera.main == null)
		{
			return;
		}
		if(openLabel == null)
		{
			return;
		}
		if(!openLabel.gameObject.activeSelf)
		{
			return;
		}

		Vector3 offset = Vector3.zero;
		// Same top-centre placement used for the NPC markers.
		if(GetComponent<Collider2D>() is BoxCollider2D)
		{
			BoxCollider2D col = (BoxCollider2D)GetComponent<Collider2D>();
			offset = Vector3.up* (col.offset.y + col.size.y/2 );
			offset += Vector3.right * (col.offset.x );
		}
		Vector3 pos = UIIngame.GetNGUIPosFromWorldPos(transform.position+offset);
		
		openLabel.transform.position = pos;
	}
	/// <summary>
	/// Requires openLabel; the text is open for an open door, and unlock otherwise or when there is
	/// no door data.
	/// </summary>
	virtual public void OnEnterInteractObjerct(bool active)
	{
		if(doorData != null && doorData.isOpen)
		{
			openLabel.GetComponent<InputGUI>().targetLabel.text = ConfigManager.GetGUIString("open");
		} else 
		{
			openLabel.GetComponent<InputGUI>().targetLabel.text = ConfigManager.GetGUIString("unlock");
		}
	}
}
