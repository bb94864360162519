/*
 * Shows the main quest as a tree of step rows and applies quest updates to it one at a time.
 * SetQuestData lays out the whole tree from JSON through the recursive SetSubActions, stacking
 * rows marginY apart. Updates go into the static updatingQuestsData queue, and
 * RequestUpdateQuestData starts ApplyUpdateQuestData only when the queue was empty. Each pass then
 * works on the oldest entry and removes it by calling itself again, either directly or after a
 * realtime delay. When every step of the quest is finished, the tree shows a Done label, hides
 * itself and asks the board to load the next quest.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class QuestActionTree : QuestActionItem
{
	public QuestBoard questBoard;
	public AnimationCurve animCurve;
	public GameObject questActionItemPref;
	public List<QuestActionItem> questActionItems;
	public UILabel questNameText;




	public float marginY = 30;

	bool newQuestOpened = true;


	// Use this for initialization
	void Start ()
	{
	

	}
	/// <summary>
	/// Pending updates shared by all trees. New entries go to index 0 and processing reads the last
	/// index, so the oldest is handled first. Entries may repeat, and a finished pass removes every
	/// copy.
	/// </summary>
	public static List <JsonData> updatingQuestsData = new List<JsonData>();
	
	// Update is called once per frame
	void Update ()
	{
	
	}



	/// <summary>
	/// Example: with an empty queue, requesting A gives [A], and since the count is 1 processing
	/// starts at once. Requesting B while A is pending gives [B, A] with no new start, so B waits
	/// until A is removed.
	/// </summary>
	public void RequestUpdateQuestData (JsonData data){
		updatingQuestsData.Insert(0, data);
		if (updatingQuestsData.Count == 1) {
			ApplyUpdateQuestData(null);

		}
	}

	/// <summary>
	/// Clears the queue, hides the rows and, for a new quest, plays the particles. After 0.5
	/// realtime seconds the rows reappear and every row whose data lacks isFinished=true gets the
	/// new-action effect.
	/// </summary>
	public void OnNewQuestOpened (bool isNew){
		updatingQuestsData.Clear();

		subActionsGroup.gameObject.SetActive (false);

		if (isNew) {
			particlePref.gameObject.SetActive (true);
			particlePref.GetComponent <ParticleSystem>().Play ();
		}
		GameManager.instance.StartDelayRealtime (0.5f, () => {
			subActionsGroup.gameObject.SetActive (true);
			QuestActionItem [] qaiArr = subActionsGroup.GetComponentsInChildren <QuestActionItem>();
			for (int i = 0; i < qaiArr.Length; i++) {
				bool finished = qaiArr[i].data.ContainsKey("isFinished") && (bool) qaiArr[i].data["isFinished"];
				if (!finished) {
					qaiArr[i].AddEffectNewAction ();
				}
			}
			
		});
	}

	/// <summary>
	/// Passing the entry just handled removes all its copies and moves on to the next one, while
	/// null only processes the oldest. Each call also resets the board's visible time to 5 seconds.
	/// </summary>
	public void ApplyUpdateQuestData (JsonData currentItem){
		questBoard.showTime = 5;
		if (currentItem != null) {
			while (updatingQuestsData.Contains(currentItem)) 
			{
				updatingQuestsData.Remove(currentItem);		
			}
		}else {

		}
		if (updatingQuestsData.Count > 0) {
			JsonData questData = updatingQuestsData[updatingQuestsData.Count-1];
			QuestActionItem questItem = GetQuestItemByData(questData);

			// With no matching row yet, the entry is removed so the rest of the queue proceeds,
			// and it is re-queued after 0.5 seconds to be tried again.
			if (questItem == null) {

				ApplyUpdateQuestData (questData);
				GameManager.instance.StartDelayRealtime (0.5f, () => {
					RequestUpdateQuestData (questData);
				});
				return;
			}

			if (!(questItem is QuestActionTree )) {

				questItem.ApplyUpdateQuestData();
			}else {
				QuestActionTree questTree = (QuestActionTree )questItem;
				JsonData questSequences = questTree.data["sequences"];
				bool finished = true;
				for (int i = 0; i < questSequences.Count; i++) {
					// Entries past the existing rows are steps added since layout. Only open ones
					// get a row, but any of them counts as unfinished.
					if (i >= questTree.subActionsGroup.childCount){
						if (questSequences[i]["isOpen"].ToBool()){
							QuestActionItem questActionItem = questTree.InitSubActionItem (questTree.subActionsGroup, i);
							Vector3 pos = Vector3.zero;

							// The new row is the last child, so the row above it is at
							// childCount-2. It goes one marginY below that row, or one marginY
							// below zero when it is alone.
							if (questTree.subActionsGroup.childCount > 1){
								QuestActionItem qai = questTree.subActionsGroup.GetChild (questTree.subActionsGroup.childCount-2).GetComponent <QuestActionItem>();
								pos = qai.transform.localPosition;
								
							}
							
							questActionItem.transform.localPosition =  pos + questTree.marginY*Vector3.down;
							questActionItem.SetData(questSequences[i]);
							questActionItem.AddEffectNewAction();

							// The tree entry leaves the queue only after 1 second, giving the new
							// row's effect time before the next update.
							GameManager.instance.StartDelayRealtime (1f, () => {
								ApplyUpdateQuestData(questTree.data);
							});
						}
						finished = false;
						
					}else{
						if (!questSequences[i]["isFinished"].ToBool ()){
							finished = false;
						}
						// Processes the queue again once, at the first existing step, while this
						// tree's data is still queued.
						if (updatingQuestsData.Contains(questTree.data)){
							ApplyUpdateQuestData(questTree.data);
						}
					}
				}
				// Reached only when every sequence entry already has a row and each is finished.
				if (finished){
					for (int i = 0; i < subActionsGroup.childCount; i++) {
						Destroy (subActionsGroup.GetChild (i).gameObject);
					}
					text.text = text.text + " - " + ConfigManager.GetGUIString("Done");
					TweenAlpha twen = TweenAlpha.Begin(text.gameObject, 1*text.alpha, 0.2f*text.alpha);
					twen.from = 0.2f;
					twen.to = 1;
					twen.duration = 1f;
					twen.ignoreTimeScale = true;
					twen.animationCurve = questTree.animCurve;
					// After 2 seconds the data is cleared before the board reloads, because
					// QuestBoard.OnNewQuestOpened acts only when the tree has no data or shows the
					// main quest.
					GameManager.instance.StartDelayRealtime (2f, () => {
						Destroy (twen);
						gameObject.SetActive (false);
						data =  null;
						GameManager.instance.questBoard.OnNewQuestOpened (true);

					});
					size = 0;
				}
			}
			
		}
	}

	public void SetQuestData (JsonData data, int mainQuestIndex){

		this.data = data;
		if (data == null) {
			gameObject.SetActive (false);
			return;
		}else {
			gameObject.SetActive (true);
		}
		


		// The number is 1-based: mainQuestIndex 0 gives "1. " before the name.
		questNameText.text = string.Empty + (mainQuestIndex+1) + ". " +  ConfigManager.instance.GetQuestString (data["display"].ToString()); 

		// A closed quest with an npc shows only the giver line and an icon placed 30 units right
		// of the label's right edge. No steps are laid out.
		if (!data["isOpen"].ToBool () && data.ContainsKey ("npc")) {
			string npcName = (string) data ["npc"];
			string npcTitle = ConfigManager.GetGUIString (npcName);
			questNameText.text =  (string) ConfigManager.DescConfig["quest"]["giverTitle"] + npcTitle;

			icon.gameObject.SetActive (true);
			icon.spriteName = "npc_" + npcName;
			icon.transform.localPosition = new Vector3 (text.transform.localPosition.x + text.width + 30, icon.transform.localPosition.y, 0);
			return;
		}else {
			icon.gameObject.SetActive (false);
		}

		

		gameObject.SetActive (true); 
		
		JsonData actionsData = data["sequences"];
		size = 0;
		SetSubActions (actionsData, this);	
	}

	/// <summary>
	/// Also clears the shared queue, so updates pending for any tree are dropped.
	/// </summary>
	public void Reset ()
	{
		for (int i = 0; i < subActionsGroup.childCount; i++) {

			Destroy (subActionsGroup.GetChild(i).gameObject);
		}
		size = 0;
		updatingQuestsData.Clear();
		data = null;
	}

	/// <summary>
	/// Reuses child i for action i or creates it, and adds each row's size to parent.size so that
	/// later siblings stack below nested rows.
	/// </summary>
	void SetSubActions (JsonData actionsData, QuestActionItem parent){

		for (int i = 0; i < actionsData.Count; i++) { 

			bool isFinished = actionsData[i]["isFinished"].ToBool();
			bool isOpen = actionsData[i]["isOpen"].ToBool();
			// Actions that are neither open nor finished are hidden. Finished ones show even when
			// closed.
			if (!isOpen){
				if (!isFinished){
					if (i < parent.subActionsGroup.childCount){
						parent.subActionsGroup.GetChild (i).gameObject.SetActive (false);
					}
					continue;
				}				
			} 
			
			QuestActionItem subActionItem = null;

			if (i >= parent.subActionsGroup.childCount) {

				subActionItem = InitSubActionItem (parent.subActionsGroup, i);
			}else{
				subActionItem = parent.subActionsGroup.GetChild (i).GetComponent <QuestActionItem>();
			}
			
			if (actionsData [i].ContainsKey ("display")) {
				subActionItem.displayGroup.gameObject.SetActive (true);
			}else {
				subActionItem.displayGroup.gameObject.SetActive (false);
			}


			
			// Example: if the row above sits at y -30 with size 2, this row goes to -30 - 2*30 =
			// -90. With at most one child the offset starts from zero and uses parent.size
			// instead.
			Vector3 pos = Vector3.zero;
			int index = parent.size;
			if (parent.subActionsGroup.childCount > 1){
				QuestActionItem qai = parent.subActionsGroup.GetChild (parent.subActionsGroup.childCount-2).GetComponent <QuestActionItem>();
				pos = qai.transform.localPosition;
				index = qai.size;
			}
			
			subActionItem.transform.localPosition =  pos + Vector3.down*index*marginY;
			subActionItem.SetData(actionsData[i]);
			
			parent.size += subActionItem.size;

			// Finished rows drop their children, and only unfinished rows expand their nested
			// actions.
			if (subActionItem.isFinished) {
				subActionItem.ClearSubActions();
			}else {
				if (actionsData[i].ContainsKey("actions")){
					SetSubActions(actionsData[i]["actions"], subActionItem);
				}
			}
		}
		// Rows left over from a longer earlier list are hidden rather than destroyed, so later
		// layouts can reuse them.
		for (int i = actionsData.Count; i < parent.subActionsGroup.childCount; i++) {
			parent.subActionsGroup.GetChild (i).gameObject.SetActive (false);
		}
	}

	void ClearSubActions (){

	}

	/// <summary>
	/// Returns the row with tree set to this and parent set to the nearest QuestActionItem on or
	/// above the given transform. The caller positions the row and sets its data.
	/// </summary>
	public QuestActionItem InitSubActionItem (Transform parent, int index){

		GameObject subActionItem = (GameObject) GameObject.Instantiate (questActionItemPref);
		subActionItem.transform.parent = subActionsGroup;
		subActionItem.transform.localScale = Vector3.one;
		
		subActionItem.transform.parent = parent;
		QuestActionItem questActionItem = subActionItem.GetComponent <QuestActionItem>();
		questActionItem.tree = this;
		questActionItem.parent = parent.GetComponentInParent<QuestActionItem>();

		return questActionItem;
	}

}
