/*
 * Drives the quest panel. It loads the main quest into its QuestActionTree and loads the side
 * quests, and it forwards quest events to the tree's update queue. After each event the panel
 * stays visible for showTime seconds and then fades out. Every frame while it is visible, it
 * places the side quest group below the visible quest rows.
 */
using UnityEngine;
using LitJson;

public class QuestBoard : MonoBehaviour {

	const float marginY = 30;
	public GameObject seqObject;
	public UILabel descText;
	public Transform seqGroup;
	public GameObject questActionItemPref;
	public QuestActionTree questActionTree;
	float posY;

	TweenAlpha twAlpha;
	UIPanel panel;

	/// <summary>
	/// Seconds left before the fade. ShowQuestBoard and each tree update reset it to 5, and Update
	/// fades the panel over 1 second once it reaches zero.
	/// </summary>
	public float showTime = 5;
	public SideQuestGroupController sideQuestGroup;


	void Start ()
	{
		twAlpha = GetComponent <TweenAlpha>();
		panel = GetComponent <UIPanel>();
		UpdateQuestData();
		UpdateSideQuestData();
		ShowQuestBoard (); 


	}

	void OnEnable (){
	}
	public void UpdateQuestData (){

		if (questActionTree == null) {
			questActionTree = GetComponentInChildren <QuestActionTree>();
			questActionTree.SetQuestData (QuestManager.instance.mainQuestConfig, QuestManager.instance.mainQuestIndex);
		}else {
			questActionTree.SetQuestData (QuestManager.instance.mainQuestConfig, QuestManager.instance.mainQuestIndex);
		}
		sideQuestGroup.firstTimeInit();
	}

	public void UpdateSideQuestData (){
		sideQuestGroup.firstTimeInit();
	}



	public void Reset (){
		panel.alpha = 0;
		questActionTree.Reset();

	}

	public void OnQuestActionComplete (JsonData actionData){ 
		
		questActionTree.RequestUpdateQuestData (actionData);
		ShowQuestBoard();
	}

	public void UpdateRemainingValue (JsonData actionData){
		QuestActionItem questItem = questActionTree.GetQuestItemByData (actionData);
		if (questItem != null) {
			questItem.UpdateDisplayData ();
		}
		ShowQuestBoard ();
	}
	/// <summary>
	/// Unlike UpdateRemainingValue, this refreshes the row without showing the board.
	/// </summary>
	public void UpdateTimerValue (JsonData actionData){
		
		
		QuestActionItem questItem = questActionTree.GetQuestItemByData (actionData);
		if (questItem != null) {
			questItem.UpdateDisplayData ();
		}
	}


	public void OnQuestActionOpen (JsonData parentData){ 

		questActionTree.RequestUpdateQuestData (parentData);
		ShowQuestBoard();
	}

	public void OnQuestCompleted (JsonData questData){

		questActionTree.RequestUpdateQuestData (questData);
		ShowQuestBoard();
		SoundManager.Play3dSound (this.gameObject, "Sounds/SFX/achieved", false, true, 1, false, true, -1, false);
	}

	public void OnNewQuestOpened (bool isNew){

		// Acts only when the tree is empty or still holds the current main quest object, compared
		// by reference.
		if (questActionTree.data == null || questActionTree.data == QuestManager.instance.mainQuestConfig) {

			UpdateQuestData ();
			UpdateSideQuestData();
			questActionTree.OnNewQuestOpened (isNew);
			ShowQuestBoard ();
			
			
		}else {

		}
	}

	public void OnNewNightActive (){
		if (questActionTree.data != null && questActionTree.data == QuestManager.instance.mainQuestConfig) {

			UpdateQuestData ();
			UpdateSideQuestData();
			ShowQuestBoard ();
		}
	}

	public void ShowQuestBoard (){
		panel.alpha = 1;
		showTime = 5f;
		// Any running fade is stopped so it cannot pull the alpha back down.
		if (twAlpha.enabled){
			twAlpha.enabled = false;
		}
		
	}

	public void HideQuestBoard (){
		if( twAlpha.enabled){
			twAlpha.enabled = false;
		}
		TweenAlpha.Begin (gameObject, 0.2f, 0);
		// Setting zero keeps Update from starting a second fade.
		showTime = 0;
	}

	void Update ()
	{
		if (showTime > 0) {
			showTime -= Time.deltaTime;
			if (showTime <= 0){
				TweenAlpha.Begin (gameObject, 1f, 0);
			}

		}
		
		if (panel.alpha != 0) {

			int count = 0;
			QuestActionItem[] allActions = questActionTree.subActionsGroup.GetComponentsInChildren <QuestActionItem>();
			foreach (QuestActionItem action in allActions) {
				if (action.displayGroup.gameObject.activeSelf) {
					count ++;
				}
			}

			// Example: 3 visible display groups place the side quests 3*30 + 100 = 190 units below
			// the tree.
			sideQuestGroup.transform.localPosition = questActionTree.transform.localPosition + count * marginY * Vector3.down + 100 * Vector3.down;
		}
		
	}
}
