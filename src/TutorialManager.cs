/*
 * Runs the tutorial sequence: each frame it reads saved progress flags to choose the active
 * tutorial, steps through that tutorial's named steps, and spawns or destroys TutorialItem bubbles
 * to match. listTut maps step names to spawned objects so that each step is created at most once
 * while it is alive. listItem holds the same items so Update can hide bubbles that are not on the
 * GUI layer while a GUI object is selected. crIndex selects the tutorial, crStep holds the step
 * within it, and FinishStep is the one place bubbles are torn down.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class TutorialManager : MonoBehaviour
{
	public static TutorialManager instance;
	
	/// <summary>
	/// Entries stay after FinishStep destroys their object. Unity then compares the object equal to
	/// null, which the InitTutorial guards treat as free, although the plain ContainsKey checks in
	/// the step methods still see the step as shown.
	/// </summary>
	public Dictionary<string, GameObject> listTut = new Dictionary<string, GameObject>();
	public List<TutorialItem> listItem = new List<TutorialItem>();
	
	GameObject crTut;
	
	GameObject tutPref;
	
	int _crIndex = -1;
	public int crIndex
	{
		get
		{
			return _crIndex;
		}
		// Any index other than -1 also resets the step to that tutorial's first step, so 1 gives
		// "1a"; -1 leaves crStep as it is.
		set
		{
			if (value != -1)
				crStep = value + "a";
			
			_crIndex = value;
		}
	}
	/*
	0a - movement
	1a - mini map
	*/
	
	public string crStep;
	
	void Start ()
	{
		tutPref = Resources.Load<GameObject>("GUI/Tutorial/TutPref");
	}

	void OnShowBasicTutorialComplete()
	{
		CharController.instance.ClearInput();
		Buck buck = GameManager.instance.ShowTheBuck();
		buck.onComplete = delegate()
		{
			CutSceneScreen.instance.PlayTalking("MeetBuck");
		};

	}
	
	void BasicMovementTutorial()
	{
		if (crStep == "0a")
		{
			if (!listTut.ContainsKey(crStep))
			{
				InitTutorial(crStep);
			}
			else
			{
				if (Character.instance != null)
				{
					// The first step ends once the grounded character stands at least 7 units from
					// x = 66.
					if (Mathf.Abs(Character.instance.transform.position.x - 66) >= 7 && Character.instance.isGrounded)
					{
						FinishStep(crStep, "0b");
					}
				}
			}
		}
		else if (crStep == "0b")
		{
			if (!listTut.ContainsKey(crStep))
			{
				InitTutorial(crStep);
			}
		}
		else if (crStep == "0c")
		{
			if (!listTut.ContainsKey(crStep))
			{
				InitTutorial(crStep);
			}
		}
		else if (crStep == "0d")
		{
			if (!listTut.ContainsKey(crStep))
			{
				InitTutorial(crStep);
			}
		}
		else if (crStep == "0e")
		{
			if (!listTut.ContainsKey(crStep))
			{
				InitTutorial(crStep);
			}
			else
			{
				// Counts the button press only while the bubble is active, so a press made while
				// it is hidden under a GUI does not finish the step.
				if (KeyManager.GetButtonDown("Technique") && listTut[crStep].activeInHierarchy)
				{
					FinishStep(crStep, string.Empty);
					crIndex = -1;
				}
			}
		}
		
	}
	
	void MiniMapTutorial()
	{
		if (crStep == "1a")
		{
			if (!listTut.ContainsKey(crStep))
			{
				InitTutorial(crStep);
				
			}
		}
		else if (crStep == "1b")
		{
			if (!listTut.ContainsKey(crStep))
			{
				InitTutorial(crStep);
				
				if (QuestManager.instance.rescueRooms.Count > 0)
				{
					RoomData room = QuestManager.instance.rescueRooms[0];
					
					// Places step 1c relative to the first rescue room's centre in block units,
					// offset by the character's position within the current room, then scales the
					// result to world units.
					float diffX = -Character.instance.transform.position.x / Map.blockSize - Room.instance.roomData.posX;
					float diffY = Character.instance.transform.position.y / Map.blockSize + room.height * 0.5f + 1 - Room.instance.roomData.posY;
					 
					Vector3 pos = new Vector3(
						room.posX + room.width * 0.5f + diffX,
						room.posY + room.height * 0.5f + diffY,
						0)* Map.blockSize;
					InitTutorial("1c", pos);
					
					
					
				}
				
			}
			else
			{
				// Both bubbles close together when the mini-map fill view ends, and "BasicTut" is
				// saved so this tutorial never restarts.
				if (!GameManager.instance.showingFillMiniMap)
				{
					FinishStep("1b", string.Empty);
					FinishStep("1c", string.Empty);
					
					ConfigManager.InventoryPlayerConfig["guidedObjects"].Add("BasicTut");
					
					
					crIndex = -1;
				}
			}
		}
	}
	
	
	
	
	
	
	
	/// <summary>
	/// Spawns the bubble that follows a scene target and makes the target's sprite pulse between
	/// grey and white every half second; FinishStep removes the pulse. It returns null if the step
	/// is already live.
	/// </summary>
	public GameObject InitTutorial(string tutName, Transform target)
	{
		if (!listTut.ContainsKey(tutName) || listTut[tutName] == null)
		{
			GameObject tut = InitTutorial(tutName);
				
			tut.GetComponent<TutorialItem>().target = target;
			tut.GetComponent<TutorialItem>().isFollowTarget = true;
			
			
			
			TweenColorUnitySprite tweenSprite = target.gameObject.GetOrAddComponent<TweenColorUnitySprite>();
			tweenSprite.style = UITweener.Style.PingPong;
			tweenSprite.from = new Color(0.5f, 0.5f, 0.5f, 1);
			tweenSprite.to = new Color(1, 1, 1, 1);
			tweenSprite.duration = 0.5f;
			
			
			tweenSprite.PlayForward();
			
			return tut;
		}
		return null;
	}
	
	/// <summary>
	/// Creates the bubble under the GUI root, fills it from the "Tutorial" description config, and
	/// registers it in both collections. Items not on the GUI layer start inactive, and Update
	/// decides when they show.
	/// </summary>
	public GameObject InitTutorial(string tutName) //dont folow target, changable pos
	{
		if (!listTut.ContainsKey(tutName) || listTut[tutName] == null)
		{
			GameObject tut = Instantiate(tutPref) as GameObject;
			tut.transform.parent = GUIManager.instance.transform;
			tut.transform.localScale = Vector3.one;
			
			
			tut.GetComponent<TutorialItem>().tutData = ConfigManager.DescConfig["Tutorial"][tutName];
			tut.GetComponent<TutorialItem>().onGUI = tut.GetComponent<TutorialItem>().tutData["onGUI"].ToBool();
			
			
			listTut[tutName] = tut;
			listItem.Add(tut.GetComponent<TutorialItem>());
			
			if (!tut.GetComponent<TutorialItem>().onGUI)
			{
				tut.SetActive(false);
			}
			
			return tut;
		}
		return null;
	}
	
	/// <summary>
	/// Sets the local position of a newly made bubble and returns null in every case.
	/// </summary>
	public GameBlock InitTutorial(string tutName, Vector3 pos) //in game, follow room
	{
		if (!listTut.ContainsKey(tutName) || listTut[tutName] == null)
		{
			GameObject tut = InitTutorial(tutName);
			
			tut.transform.localPosition = pos;
		}
		return null;
	}
	
	public void FinishStep(string stepName, string nextStep = "")
	{
		if (stepName != null && listTut.ContainsKey(stepName) && listTut[stepName] != null)
		{
			// Removes the pulse added by the target overload and restores the sprite to white.
			if (listTut[stepName].GetComponent<TutorialItem>().target != null 
				&& listTut[stepName].GetComponent<TutorialItem>().target.GetComponent<TweenColorUnitySprite>() != null)
			{
				Destroy(listTut[stepName].GetComponent<TutorialItem>().target.GetComponent<TweenColorUnitySprite>());
				listTut[stepName].GetComponent<TutorialItem>().target.GetComponent<SpriteRenderer>().color = Color.white;
			}
			
			listItem.Remove(listTut[stepName].GetComponent<TutorialItem>());
			Destroy(listTut[stepName]);
		}
		
		// An empty next step leaves crStep unchanged, so callers that end a tutorial also set
		// crIndex to -1.
		if (!string.IsNullOrEmpty(nextStep))
			crStep = nextStep;
	}
	
	void Update ()
	{
		
		for (int i = 0 ; i < listItem.Count ; i++)
		{
			// Only items off the GUI layer are toggled, and only when their state differs, so
			// SetActive is not called every frame.
			if (!listItem[i].onGUI)
			{
				if (GUIManager.instance.selectedGUIObject != null || GUIManager.instance.forceOffHideOnGUI)
				{
					if (listItem[i].gameObject.activeSelf)
						listItem[i].gameObject.SetActive(false);
				}
				else 
				{
					if (!listItem[i].gameObject.activeSelf)
						listItem[i].gameObject.SetActive(true);
				}
			}
		}
		
		//check tutorial
		
		
		
		if (ConfigManager.instance.npcData.ContainsString("Pike") && !ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString("BasicTut")
			&& crIndex != 1 && !CharController.lockController)
		{
				
			crIndex = 1;
			
			
		}
		
		
		if (!ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString("BasicMovement") 
			&& Character.instance != null)
		{
			
			// Walking 35 units away from the room's horizontal centre while grounded completes
			// basic movement, whatever step is current.
			if (Mathf.Abs(Character.instance.transform.position.x - Room.instance.roomData.width * Map.blockSize * 0.5f) >= 35 && Character.instance.isGrounded)
			{				
				ConfigManager.InventoryPlayerConfig["guidedObjects"].Add("BasicMovement");
				FinishStep(crStep, string.Empty);
				crIndex = -1;

				OnShowBasicTutorialComplete();				
			}
		}
		
		//basic tutorial
		if (crIndex == 0)
		{
			BasicMovementTutorial();
		}
		else if (crIndex == 1)
		{
			MiniMapTutorial();
		}
		
		
		#region inventory & builder
		
		// The inventory and builder triggers stay unclickable, with their colliders off, until
		// "BasicTut" is saved. After that, each gets a pulsing bubble until its own flag is saved.
		// InitTutorial runs every frame here, and its guard keeps it from creating a second
		// bubble.
		if (InventoryTrigger.instance != null && InventoryTrigger.instance.gameObject.activeSelf)
		{
			if (ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString("BasicTut"))
			{
				if (!ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString("Inven"))
				{
					BoxCollider2D box = InventoryTrigger.instance.GetComponent<BoxCollider2D>();
					if (box != null && !box.enabled)
					{
						box.enabled = true;
					}
					
					
					instance.InitTutorial("Inven", InventoryTrigger.instance.transform);
				}
			}
			else
			{
				BoxCollider2D box = InventoryTrigger.instance.GetComponent<BoxCollider2D>();
				if (box != null && box.enabled)
				{
					box.enabled = false;
				}
			}
		}
		
		
		if (BuilderTrigger.instance != null && BuilderTrigger.instance.gameObject.activeSelf)
		{
			if (ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString("BasicTut"))
			{
				if (!ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString("Builder"))
				{
					BoxCollider2D box = BuilderTrigger.instance.GetComponent<BoxCollider2D>();
					if (box != null && !box.enabled)
					{
						box.enabled = true;
					}
					
					
					instance.InitTutorial("Builder", BuilderTrigger.instance.transform);
				}
			}
			else
			{
				BoxCollider2D box = BuilderTrigger.instance.GetComponent<BoxCollider2D>();
				if (box != null && box.enabled)
				{
					box.enabled = false;
				}
			}
		}
		
		#endregion
		
		
	}
}
