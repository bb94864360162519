/*
 * Drives NPCs the player can interact with, and their floating quest markers. DefendNPC only logs
 * and forwards OnInteract to its delegate; NPCBase forwards it too. Each NPCBase Update shows a
 * main-quest marker when a quest targets this NPC, or a side-quest marker when
 * isHaveCompletedQuest is set and there is no main quest. It creates the marker, moves it above
 * the collider or destroys it, and shows markers only in the room named "Base". Markers are built
 * from NPCManager's prefab under UIIngame's bottomLeft anchor and destroyed in OnDisable.
 */
using UnityEngine;
using LitJson;

public class DefendNPC : InteractiveObject {
	public delegate void OnInteractDefendNPC();
	public OnInteractDefendNPC onInteractDefendNPC;
	// Use this for initialization
	protected override void Start () {
		base.Start();
	}

	public override void OnInteract()
	{
		base.OnInteract();
		Debug.Log("interacted DefendNPC : " + gameObject.name);
		if(onInteractDefendNPC != null)
		{
			onInteractDefendNPC();
		}
	}
	// Update is called once per frame
	protected override void Update () {
		base.Update();
	}

	void SetKnockBack()
	{

	}

	void SetDie()
	{
		Debug.Log("Quest Fail!!");
	}

}

public class NPCBase : InteractiveObject {
	public NPCStatus npcStatus;
	public StatusIcon mainQuestIcon;
	public StatusIcon sideQuestIcon;
	public GameObject statusIconPref;
	/// <summary>
	/// Read here and by NPCManager.Interact, which then shows the reward for completedSideQuestName
	/// instead of the talk board.
	/// </summary>
	public bool isHaveCompletedQuest = false;
	string completedSideQuestName;
	public GameObject missingBoard;
	public delegate void OnInteractNPC();
	public OnInteractNPC onInteractNPC;
	protected override void Start () {
		base.Start();
	}
	public StatusIcon InitMainQuestIcon()
	{
		mainQuestIcon = InitStatusIcon( Color.yellow);
		return mainQuestIcon;
	}
	public StatusIcon InitSideQuestIcon()
	{
		sideQuestIcon = InitStatusIcon( Color.white);
		return sideQuestIcon;
	}
	/// <summary>
	/// Shared by both Init methods: the icon is parented to the bottomLeft anchor, its scale reset
	/// to one, its first child sprite tinted, and it is made active and enlarged. Needs
	/// NPCManager.instance, which NPCManager sets in its Start.
	/// </summary>
	StatusIcon InitStatusIcon(Color color)
	{
		
		GameObject statusGO = GameObject.Instantiate(NPCManager.instance.iconStatusPref) as GameObject;
		statusGO.transform.parent = UIIngame.instance.bottomLeft;
		statusGO.transform.localScale = Vector3.one;
		statusGO.GetComponentInChildren<UISprite>().color = color;
		StatusIcon status = statusGO.GetComponent<StatusIcon>();
		status.gameObject.SetActive(true);
		status.Enlarge(true);
		return status;
	}
	void OnDisable()
	{
		if(sideQuestIcon != null)
		{
			Destroy(sideQuestIcon.gameObject);
		}
		if(mainQuestIcon != null)
		{
			Destroy(mainQuestIcon.gameObject);
		}
	}
	public override void OnInteract()
	{
		base.OnInteract();
		if(onInteractNPC != null)
		{
			onInteractNPC();
		}
	}
	
	/// <summary>
	/// True when the quest action tree's data is not open and names this GameObject as its npc, or
	/// when a Talk action passed to the callback has an npcName equal to this name; the lambda
	/// writes to the captured isHave.
	/// </summary>
	bool CheckHaveMainQuest()
	{
		bool isHave = false;
		JsonData questProgress = GameManager.instance.questBoard.questActionTree.data;
		if(questProgress != null && !questProgress["isOpen"].ToBool() && questProgress.ContainsKey("npc") && questProgress["npc"].ToString() == name)
		{
			isHave = true;
		}

		QuestManager.instance.CheckCurrentOpenActions("Talk", (actionData)=>{
			string npc = (string)actionData["target"]["npcName"];
			if(name == npc)
			{
				isHave = true;
			}
		});
		
		return isHave;
	}

	// Update is called once per frame
	protected override void Update () {
		base.Update();
		// CheckHaveMainQuest runs up to twice per frame here; outside the Base room both markers
		// are destroyed.
		if(CheckHaveMainQuest() && Room.instance != null && Room.instance.roomData != null && Room.instance.roomData.name == "Base")
		{
			if(mainQuestIcon != null)
			{
				UpdateMainQuestIconPosition();
			} else 
			{
				InitMainQuestIcon();
			}
		} else {
			if(mainQuestIcon != null)
			{
				Destroy(mainQuestIcon.gameObject);
			}
		}

		// The side marker is suppressed while a main quest is pending, so the two are not shown
		// together.
		if(isHaveCompletedQuest && !CheckHaveMainQuest() && Room.instance != null && Room.instance.roomData != null && Room.instance.roomData.name == "Base")
		{
			if(sideQuestIcon != null)
			{
				UpdateSideQuestIconPosition();
			} else 
			{
				InitSideQuestIcon();
			}
		} else {
			if(sideQuestIcon != null)
			{
				Destroy(sideQuestIcon.gameObject);
			}
		}
	}

	void UpdateSideQuestIconPosition()
	{
		
		if(Camera.main == null)
		{
			return;
		}

		if(sideQuestIcon == null || GetComponent<Collider2D>() == null)
		{
			return;
		}
		// A disabled collider hides the marker; OnActiveInteractObjerct with active false is what
		// reactivates it.
		if(!GetComponent<Collider2D>().enabled)
		{
			sideQuestIcon.gameObject.SetActive(false);
		}
		if(!sideQuestIcon.gameObject.activeSelf)
		{
			return;
		}
		
		Vector3 offset = Vector3.zero;
		// Places the marker at the top centre of a box collider: offset (0.1, 0.5) and size (1, 2)
		// give (0.1, 1.5) above the transform; other collider types use the transform position
		// itself.
		if(GetComponent<Collider2D>() is BoxCollider2D)
		{
			BoxCollider2D col = (BoxCollider2D)GetComponent<Collider2D>();
			offset = Vector3.up* (col.offset.y + col.size.y/2 );
			offset += Vector3.right * (col.offset.x );
		}
		Vector3 pos = UIIngame.GetNGUIPosFromWorldPos(transform.position+offset);
		
		sideQuestIcon.transform.position = pos;
	}
	void UpdateMainQuestIconPosition()
	{
		if(Camera.main == null)
		{
			return;
		}
		if(mainQuestIcon == null || GetComponent<Collider2D>() == null)
		{
			return;
		}
		if(!GetComponent<Collider2D>().enabled)
		{
			mainQuestIcon.gameObject.SetActive(false);
		}
		if(!mainQuestIcon.gameObject.activeSelf)
		{
			return;
		}
		
		Vector3 offset = Vector3.zero;
		if(GetComponent<Collider2D>() is BoxCollider2D)
		{
			BoxCollider2D col = (BoxCollider2D)GetComponent<Collider2D>();
			offset = Vector3.up* (col.offset.y + col.size.y/2 );
			offset += Vector3.right * (col.offset.x );
		}
		Vector3 pos = UIIngame.GetNGUIPosFromWorldPos(transform.position+offset);
		
		mainQuestIcon.transform.position = pos;
	}

	/// <summary>
	/// Same placement rule as the quest markers, applied to npcStatus.
	/// </summary>
	void UpdateStatusPosition()
	{
		if(Camera.main == null)
		{
			return;
		}

		if(npcStatus == null || GetComponent<Collider2D>() == null)
		{
			return;
		}
		if(!GetComponent<Collider2D>().enabled)
		{
			npcStatus.gameObject.SetActive(false);
		}
		if(!npcStatus.gameObject.activeSelf)
		{
			return;
		}

		Vector3 offset = Vector3.zero;
		if(GetComponent<Collider2D>() is BoxCollider2D)
		{
			BoxCollider2D col = (BoxCollider2D)GetComponent<Collider2D>();
			offset = Vector3.up* (col.offset.y + col.size.y/2 );
			offset += Vector3.right * (col.offset.x );
		}
		Vector3 pos = UIIngame.GetNGUIPosFromWorldPos(transform.position+offset);

		npcStatus.transform.position = pos;
	}

	public void SetCompletedSideQuest(string qName)
	{
		completedSideQuestName = qName;
	}

	public string GetCompletedSideQuest()
	{
		return completedSideQuestName;
	}

	/// <summary>
	/// While active, markers get Enlarge(false); otherwise they are reactivated and get
	/// Enlarge(true).
	/// </summary>
	public override void OnActiveInteractObjerct(bool active)
	{
		base.OnActiveInteractObjerct(active);
		if(mainQuestIcon != null)
		{
			if(active && mainQuestIcon != null)
			{
				mainQuestIcon.Enlarge(false);
			} else 
			{
				mainQuestIcon.gameObject.SetActive(true);
				mainQuestIcon.Enlarge(true);
			}
		}
		if(sideQuestIcon != null)
		{
			if(active && sideQuestIcon != null)
			{
				sideQuestIcon.Enlarge(false);
			} else 
			{
				sideQuestIcon.gameObject.SetActive(true);
				sideQuestIcon.Enlarge(true);
			}
		}
	}
	/// <summary>
	/// Builds the NPCStatus from statusIconPref under the bottomLeft anchor and positions it once.
	/// </summary>
	void initStatus()
	{
		GameObject statusGO = GameObject.Instantiate(statusIconPref) as GameObject;
		npcStatus = statusGO.GetComponent<NPCStatus>();
		npcStatus.gameObject.transform.parent = UIIngame.instance.bottomLeft;
		npcStatus.gameObject.transform.localScale = Vector3.one;
		npcStatus.questIcon.gameObject.SetActive(true);
		npcStatus.questIcon.Enlarge(true);
		UpdateStatusPosition();
	}

	void SetKnockBack()
	{

	}
	
	void SetDie()
	{
		
	}

}
