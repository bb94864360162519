/*
 * A confirmation popup for sending the character back to base. It is loaded from Resources on
 * first Show, created in the popup container, then reused. While enabled it stops game time. Left
 * or right toggles between yes and no, Jump or Pause carries out the highlighted choice, and
 * Escape or Technique cancels. Confirming returns the character to base, resets a side quest and
 * updates two achievements.
 */
using UnityEngine;
using LitJson;

/// <summary>
/// Setting base on popmenu.
/// </summary>
public class BackBasePopup : MonoBehaviour {

	static protected BackBasePopup _instance;
	public GameObject yesBtn, notBtn;


	public bool confirm = true;
	/// <summary>
	/// Static accessor backed by the protected _instance field.
	/// </summary>
	public static BackBasePopup instance{
		get{
			return BackBasePopup._instance;
		}set{
			BackBasePopup._instance = value;
		}
	}
	

	
	// Use this for initialization
	void Start () {
		
	}
	void OnEnable(){
		// Enabling the popup freezes game time; OnDisable sets it back to 1.
		Time.timeScale = 0;
	}
	void OnDisable(){
		Time.timeScale = 1.0f;
	}
	
	
	/// <summary>
	/// Each Show resets the choice to yes, snaps the buttons with zero duration, and fades the
	/// whole widget from 0.2 to full alpha over 0.1 seconds.
	/// </summary>
	public static void Show(){
		if (instance == null){
			instance = GUIManager.instance.popupContainer.InstantiatePrefab<BackBasePopup> (Resources.Load("GUI/BackBasePopup") as GameObject, true, true);
		}
		instance.gameObject.SetActive(true);
		instance.confirm = true;
		instance.UpdateButtons(0);
		instance.GetComponent<UIWidget>().alpha = 0.2f;
		TweenAlpha.Begin(instance.gameObject,0.1f,1);
		
	}
	
	/// <summary>
	/// The chosen button gets full size and alpha, the other gets 0.7 scale and 0.5 alpha; a
	/// duration of 0 applies this at once.
	/// </summary>
	void UpdateButtons(float duration){
		if (confirm){
			TweenScale.Begin(yesBtn,duration,Vector3.one * 1f);
			TweenScale.Begin(notBtn,duration,Vector3.one * 0.7f);
			
			TweenAlpha.Begin(yesBtn,duration,1f);
			TweenAlpha.Begin(notBtn,duration,0.5f);
			
		}else{
			TweenScale.Begin(notBtn,duration,Vector3.one * 1f);
			TweenScale.Begin(yesBtn,duration,Vector3.one * 0.7f);
			
			TweenAlpha.Begin(notBtn,duration,1f);
			TweenAlpha.Begin(yesBtn,duration,0.5f);
		}
	}
	
	// Update is called once per frame
	void Update () {
		
		// There are only two choices, so either direction key toggles.
		if (KeyManager.GetButtonDown("Move Left") || KeyManager.GetButtonDown("Move Right")){
			confirm = !confirm;
			UpdateButtons(0.1f);
		}
		
		if (KeyManager.GetButtonDown("Jump") || KeyManager.GetButtonDown("Pause")){
			
			if (!confirm){
				OnCancel();
			}else{
				OnConfirm();
			}
			
		}
		
		if (Input.GetKeyDown(KeyCode.Escape) || KeyManager.GetButtonDown("Technique")){
			OnCancel();
		}
		
	}
	
	void OnCancel(){
		// Deactivating runs OnDisable, which sets time scale back to 1.
		instance.gameObject.SetActive(false);
	}
	
    void OnConfirm(){
        // The zero time scale set here is followed by SetActive(false), whose OnDisable then sets
        // it to 1.
        Time.timeScale = 0;
        GameManager.instance.SetCharacterBackToBase();
        CharController.instance.ClearInput();
        instance.gameObject.SetActive(false);
        QuestManager.instance.resetSideQuest("BusinessAcumen");
        // Counted only when this achievement is in currentAchievements and the first minimap
        // reports exactly one visited room.
        if(ConfigManager.achievementsData["currentAchievements"].ContainsKey("EndTheNightWithOnly1stRoomRevealed10Times") &&
            MiniMap.instances[0].GetNumberOfVisitedRoom() == 1){
            AchievementManager.instance.UpdateAchievement("EndTheNightWithOnly1stRoomRevealed10Times", 1, 0);
        }
        if(ConfigManager.achievementsData["currentAchievements"].ContainsKey("ManuallyEndANight1stTime")){
            AchievementManager.instance.UpdateAchievement("ManuallyEndANight1stTime", 1, 0);
        }
        
    }

}
