/*
 * A room pickup whose interaction draws the next unread page of a randomly chosen diary from the
 * player's inventory and spawns a DiaryPage panel to show it. Progress for each diary is kept in
 * the inventory config as the index of its next page, and finished diaries are removed from it.
 * Update resets the pickup with SetStatus(false) once the spawned panel has been destroyed.
 */
using UnityEngine;
using LitJson;

public class DiaryPaper : InteractObject
{
	public GameObject DiaryPagePref;

	public GameObject DiaryPageObj;
	bool 					reading = false;
	public JsonData 		pageData;
	AudioSource 			interactSound;


	public override void Start ()
	{
		transform.parent = Room.instance.activitiesGroup;

		GameManager.instance.CreateIconInMap (Room.instance.roomData, "Icon_DiaryPaper", transform.position);
		base.Start ();

		displayName = ConfigManager.GetGUIString ("DiaryPage");
		interactTime = ConfigManager.activitiesConfig ["DiaryPape"] ["interactTime"].ToFloat ();
	}

	public override void Update ()
	{
		UpdateGuide ();
		base.Update ();

		// The panel destroys itself when closed, so DiaryPageObj then compares equal to null. This
		// lets an interacted pickup reset on the first frame after the page is closed.
		if (DiaryPageObj == null && isInteracted)
		{
			SetStatus (false);
		}
	}

	public override void OnInteractedObjerct (bool interact)
	{
		base.OnInteractedObjerct (interact);

		Debug.Log ("Interacted " + name);

		// A page is drawn only while pageData is empty, so later interactions show the same page
		// again. If no diaries remain, it stays null, the panel shows its fallback text, and the
		// next interaction tries again.
		if (pageData == null)
		{
			pageData = GetRandomPageData ();
		}

		DiaryPageObj = InitDiaryPage ();

		QuestManager.instance.UpdateSideQuests ("DiaryPaper", "diary", 1);

		// The achievement is updated only while it is still listed among the current achievements.
		if (ConfigManager.achievementsData ["currentAchievements"].ContainsKey ("PickUpThe1stDiaryPage"))
		{
			AchievementManager.instance.UpdateAchievement ("PickUpThe1stDiaryPage", 1);
		}
	}

	public override void OnStartInteract ()
	{
		base.OnStartInteract ();

		interactSound = SoundManager.Play3dSound (gameObject, "Sounds/SFX/diary", false, true, 1, false, true, 50);
	}

	/// <summary>
	/// Stops and destroys the sound object created in OnStartInteract, if there is one.
	/// </summary>
	public override void OnStopInteract ()
	{
		base.OnStopInteract ();

		if (interactSound != null)
		{
			interactSound.Stop ();
			Destroy (interactSound.gameObject);
		}
	}

	/// <summary>
	/// Picks a random diary key from the inventory's diary map, whose value is the next page index.
	/// It builds the content and a signature line, then advances the index. For example, a stored
	/// value of 2 gives Pages[2], a signature ending in p.3, and stores 3. If that diary has 3
	/// pages it is then complete. Returns null when the map is empty.
	/// </summary>
	JsonData GetRandomPageData()
	{
		JsonData returnData = new JsonData ();

		JsonData pageList = ConfigManager.InventoryPlayerConfig ["diary"];
		if (pageList.Count <= 0)
		{
			return null;
		}

		int indexRd = Random.Range (0, pageList.Count);
		string dataKey = pageList.GetKeyByIndex (indexRd);
		int pageID = pageList[dataKey].ToInt() ;
		int ID = pageID + 1;

		returnData ["content"] = ConfigManager.diaryConfig [dataKey] ["Pages"] [pageID].ToString();
		returnData ["owner"] = "- " + ConfigManager.diaryConfig [dataKey] ["Owner"].ToString () + "   p." + ID + " -";

		pageID++;
		// Written back into the shared inventory config, so the next draw for this diary moves on
		// to the following page.
		pageList[dataKey] = pageID;

		// On completion, the diary's side quest is credited once and its key is removed. The
		// all-pages achievement is updated only when this was the last diary left.
		if (pageID == ConfigManager.diaryConfig [dataKey] ["Pages"].Count)
		{
			QuestManager.instance.UpdateSideQuests (dataKey, "diary", 1);

			pageList.Remove (dataKey);
			Debug.Log ("Remove " + dataKey);

			if (pageList.Count == 0 && ConfigManager.achievementsData ["currentAchievements"].ContainsKey ("OpenAllDiaryPages"))
			{
				AchievementManager.instance.UpdateAchievement ("OpenAllDiaryPages", 1);
			}
		}

		// Sends a side-quest update with value 0 for this diary on every draw, after any
		// completion update above.
		QuestManager.instance.UpdateSideQuests (dataKey, "diary", 0);

		return returnData;
	}

	GameObject InitDiaryPage()
	{
		// Spawns the panel at the world origin with unit scale and fills it from pageData. The
		// panel's own Start then pauses the game.
		GameObject DiaryPageObj = GameObject.Instantiate (DiaryPagePref) as GameObject;

		DiaryPageObj.transform.position = Vector3.zero;
		DiaryPageObj.transform.localScale = Vector3.one;

		DiaryPageObj.GetComponent<DiaryPage> ().ShowPageByData (pageData);
		return DiaryPageObj;
	}

	/// <summary>
	/// Asks Buck to guide toward this object while the Character is within 5 units and a Buck
	/// instance exists. It runs every frame, before the base Update.
	/// </summary>
	void UpdateGuide()
	{
		if (Vector3.Distance (transform.position, Character.instance.transform.position) < 5f
		    && Buck.instance != null)
		{
			Buck.instance.ObjectGuide ("DiaryPage", gameObject);
		}
	}
}
