/*
 * Runs the NPC conversation menu. SetInteractNPC must name the NPC before the object is enabled;
 * OnEnable then loads that NPC's greetings, story talks and talk choices from
 * ConfigManager.NPCConfig, locks the character controller and builds the menu. GetTalkChoices
 * turns quest state and the NPC's choice list into JSON entries that the ListBase renderList
 * shows, always ending with a close entry. Pressing Jump marks the highlighted entry as toggled,
 * and onToggleItem_listMenu, installed as the list's toggle callback, acts on that entry's talkId,
 * mostly by hiding the board and handing control to CutSceneScreen.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using LitJson;
using System.Linq;

public class NPCBoard : ListBase {


	public JsonData talkingsData;
	public UILabel contentText;
	public UISprite npcAvatar;

	int index = 0;
	string interactNPC;

    public System.Action OnComplete;
    /// <summary>
    /// One of these labels is picked at random each time the choices are built.
    /// </summary>
    string[] shopTexts = new string[] { "Let's Trade", "Shop"};


    JsonData npcConfig;
	JsonData npcStoryTalkContent;
	JsonData npcGreetingContent;
	JsonData npcTalkChoices;
 
	public Transform buttonPointer;
	/// <summary>
	/// Index into the NPC's storyTalk array. The talk entry's label and the dialogue played when it
	/// is chosen both use it, so they stay matched.
	/// </summary>
	int storyIndex;

    TweenPosition twPos;
    TweenScale twScale;
    /// <summary>
    /// Becomes true half a real-time second after enabling. Until then Jump cannot pick an entry.
    /// </summary>
    bool isReady;
    AudioSource crAudio;
	void Awake(){

        twPos = GetComponent<TweenPosition>();
        twScale = GetComponent<TweenScale>();

	}

	// Use this for initialization
	void Start () {

    }

    static Dictionary<string, int> nc;
    static Dictionary<string, int> nd;


    void OnEnable(){

        CharController.instance.ClearInput();
		// The controller lock is a counter, and OnDisable decrements it, so every enable must be
		// paired with a disable.
		CharController.instance.IncreaseLockControllerCount();
		GUIManager.instance.selectedGUIObject = this;

		// Requires SetInteractNPC to have set a name that exists in NPCConfig.
		npcConfig = ConfigManager.NPCConfig[interactNPC];

		npcGreetingContent = npcConfig["greetings"];
		npcStoryTalkContent = npcConfig["storyTalk"];
		npcTalkChoices = npcConfig["talkChoices"];

        // The integer Random.Range excludes its upper bound, so with 3 story talks the index is 0,
        // 1 or 2.
        storyIndex = UnityEngine.Random.Range(0, npcStoryTalkContent.Count);

        initMenu();
		// Set after initMenu, which itself calls selectFirstIndex.
		selectedIndex = 0;
        UpdateNPCBoard ();

        twScale.enabled = true;
        twPos.enabled = true;
        // Rewinding both tweens replays the opening animation on every enable, not just the first.
        twScale.ResetToBeginning();
        twPos.ResetToBeginning();
        GameManager.instance.StartDelayRealtime(0.5f, ()=> {
            isReady = true;
        }); 
    }

	void OnDisable(){
        isReady = false;
        CharController.instance.DecreaseLockControllerCount();
		GUIManager.instance.selectedGUIObject = null;
		// Clearing toggledIndex means the next opening starts with no choice pending.
		toggledIndex = -1;
	}
	void Update () {

		if (items.Count > 0) {
			// Targets a point a twentieth of a unit left of the selected label. Lerp by
			// deltaTime*5 closes part of the gap each frame instead of jumping.
			buttonPointer.position = Vector3.Lerp (buttonPointer.position, items [selectedIndex].label.transform.position + Vector3.left / 20, Time.deltaTime * 5);
		}


	}

	public void UpdateNPCBoard(){
        
        if(interactNPC != string.Empty)
        {
            // Picks a random greeting. If it has audio, the voice clip stored in crAudio is
            // stopped before the new 3D sound starts, so the last greeting's voice is cut off.
            JsonData npcGreeting = npcGreetingContent[UnityEngine.Random.Range(0, npcGreetingContent.Count)];
            contentText.text = (string)npcGreeting["content"];
            if (npcGreeting.ContainsKey("audio")) {
                if(crAudio != null)
                {
                    crAudio.Stop();
                }
                string s = (string)npcGreeting["audio"];
              crAudio =  SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject,
                    "Sounds/Voice/" + s, false, true, 300, false, true);
            }
            else{
                Debug.LogError("Missing greeting audio");
            }
            npcAvatar.spriteName = interactNPC;

        }
        else{
            Debug.Log("no interacted NPC");
        }
	}


	public void showMenu(bool isShown = true){
			this.gameObject.SetActive (isShown);
	}

	// bat dau bat dau menu
	public void initMenu(){
		showMenu (true);

        // The ListBase delegates are replaced before rendering, so highlight styling and toggle
        // actions come from this board.
        applySelectedIndex = applySelectedIndex_listMenu;
        applyToggledIndex = applyToggledIndex_listMenu;
        this.onToggleItem = onToggleItem_listMenu;

        JsonData items = GetTalkChoices();
		renderList (items);
        selectFirstIndex();
	}


    /// <summary>
    /// A toggledIndex of -1 means nothing is chosen. mainQuest plays the giver's talking with no
    /// callback, so the board stays hidden. talk reopens the board when the dialogue completes.
    /// quest plays the side quest's dialogue and then adds that quest. close only hides the board.
    /// </summary>
    public void onToggleItem_listMenu(int index, int oldIndex) {
        if (toggledIndex == -1) {
            return;
        }
        var text = items[toggledIndex].label.text;
        var talkId = items[toggledIndex].data["talkId"].ToString();

        switch (talkId) {
            case "mainQuest": {
                    string questgiver = (string)items[toggledIndex].data["giverId"];
                    showMenu(false);
                    CutSceneScreen.instance.PlayTalking(questgiver, null);
                } break;
            case "talk": {
                    showMenu(false);
                    CutSceneScreen.instance.skipable = true;
                    GUIManager.instance.selectedGUIObject = CutSceneScreen.instance;
                    // Uses the same storyIndex that produced the entry's label.
                    CutSceneScreen.instance.PlayTalking(npcStoryTalkContent[storyIndex]["talks"],()=> {
                        GUIManager.instance.selectedGUIObject = null;
                        showMenu();
                    });
                } break;
            case "quest": {
                    string output = QuestManager.instance.GetSideQuests(interactNPC);
                    showMenu(false);
                    CutSceneScreen.instance.PlayTalking(QuestManager.instance.GetQuestDialogues(output), null);
                    QuestManager.instance.AddSideQuest(output);
                } break;
            case "close": {
                    showMenu(false);
                } break;

        }
    }

    #region  menu actions

    /// <summary>
    /// The toggled entry gets size 20 and the highlight colour, and the previous one returns to 19
    /// and white. An index of -1 means none.
    /// </summary>
    public void applyToggledIndex_listMenu(int newIndex, int oldIndex = -1) {
        if (oldIndex >= 0) {
            items[oldIndex].label.fontSize = 19;
            items[oldIndex].label.color = Color.white;
        }

        if (newIndex >= 0) {
            items[newIndex].label.fontSize = 20;
            items[newIndex].label.color = GUIManager.COLOR_TEXT_HIGHLIGHT;
        }
    }
    public void applySelectedIndex_listMenu(int newIndex, int oldIndex = -1) {
        // The toggled index is skipped in both directions, so moving the cursor never removes the
        // toggled highlight. The count check ignores an old index beyond the current list.
        if (oldIndex >= 0 && oldIndex != toggledIndex && items.Count > oldIndex) {
            items[oldIndex].label.fontSize = 19;
            items[oldIndex].label.color = Color.white;
        }

        if (newIndex >= 0 && newIndex != toggledIndex) {
            items[newIndex].label.fontSize = 20;
            items[newIndex].label.color = GUIManager.COLOR_TEXT_HIGHLIGHT;
        }
    }
    #endregion


    public void SetNPCAvatar(string npcName){

	}

	/// <summary>
	/// Hides or shows the avatar, text and background sprite while the board object stays active,
	/// so OnEnable and OnDisable do not run.
	/// </summary>
	public void ActiveNPCBoard(bool isActive){
		if (isActive) {
			npcAvatar.gameObject.SetActive (true);
			contentText.gameObject.SetActive (true);
            gameObject.GetComponent<UISprite>().enabled = true;
		} else {
			npcAvatar.gameObject.SetActive (false);
			contentText.gameObject.SetActive (false);
            gameObject.GetComponent<UISprite>().enabled = false;

        }
	}

	public void SetInteractNPC(string npcName){
		interactNPC = npcName;
	}
	public string GetInteractNPC(){
		return interactNPC;
	}

	public void SetStoryIndex(int sIndex){
		storyIndex = sIndex;
	}

	public int GetStoryIndex(){
		return storyIndex;
	}

    JsonData GetTalkChoices(){

        // Each object in the returned array carries label and talkId, plus giverId for the main
        // quest, in the form renderList consumes.
        JsonData items = JsonMapper.ToObject("[]");


        //quest chinh
        if (QuestManager.instance.mainQuestConfig != null && QuestManager.instance.mainQuestConfig.ContainsKey("giver")) {
            string questGiver = (string)QuestManager.instance.mainQuestConfig["giver"];

            string daiBangNPCInteract ="" ;
            if (QuestManager.instance.mainQuestConfig.ContainsKey("npc")) {
                daiBangNPCInteract = (string)QuestManager.instance.mainQuestConfig["npc"];
            }
           
            // The main quest entry appears only when the quest's npc field names this NPC.
            if (daiBangNPCInteract == interactNPC) {
                JsonData json = new JsonData();
                string s = QuestManager.instance.mainQuestConfig["display"].ToString();
                json["label"] = (JsonData)ConfigManager.instance.GetQuestString(s);
                json["talkId"] = (JsonData)"mainQuest";
                json["giverId"] = (JsonData)questGiver;
                items.Add(json);
            }
        }




        for (int i = 0; i < npcTalkChoices.Count; i++){
            JsonData json = new JsonData();
            // Entries follow the order of the NPC's talkChoices, after any main quest entry.
            switch ((string)npcTalkChoices[i].ToString()) {
                case "talk": {
                        json["label"] = (JsonData)npcStoryTalkContent[storyIndex]["displayName"];
                        json["talkId"] = (JsonData)"talk";
                        items.Add(json);
                    }break;


                case "shop": {
                        int value = UnityEngine.Random.Range(0, shopTexts.Length);
                        Debug.Log(value);

                        json["label"] = (JsonData)shopTexts[value];
                        json["talkId"] = (JsonData)"shop";

                        items.Add(json);
                    }
                    break;

                case "quest": {//quest phu
                        // The side quest entry needs an available quest for this NPC and fewer
                        // than 5 current quests.
                        if (QuestManager.instance.GetSideQuests(interactNPC) != string.Empty && QuestManager.instance.GetCurrentQuestsData().Count < 5) {
                            var displayName = QuestManager.instance.GetDisplayName(QuestManager.instance.GetSideQuests(interactNPC));
                            json["label"] = (JsonData)displayName;
                            json["talkId"] = (JsonData)"quest";

                            items.Add(json);
                        }
                    }
                    break;

                case "build": {//dev
                        json["label"] = (JsonData)"Build";
                        json["talkId"] = (JsonData)"build";
                        items.Add(json);

                    }
                    break;
            }
        }


        //them ket thuc hoi thoai
        JsonData checkBoxCloseData = new JsonData();
        // The close label is a random closeTalk entry, so that config array must not be empty.
        int indexCloseData = UnityEngine.Random.Range(0, ConfigManager.cutSceneConfig["closeTalk"].Count);

        checkBoxCloseData["label"] = ConfigManager.cutSceneConfig["closeTalk"][indexCloseData];
        checkBoxCloseData["talkId"] = (JsonData)"close";
        items.Add(checkBoxCloseData);
        return items;

    }

    /// <summary>
    /// Always returns true, so every key press is consumed while the board is selected. Technique
    /// or Pause closes the board, Jump toggles the highlighted entry once isReady is set, and any
    /// other key goes to the base handler.
    /// </summary>
    public override bool OnKeyPressed() {
        if (KeyManager.GetButtonDown("Technique") || KeyManager.GetButtonDown("Pause")) {
            showMenu(false);
        } else if (KeyManager.GetButtonDown("Jump")) {
            if (isReady && selectedIndex >= 0) toggledIndex = selectedIndex;
        } else {
            base.OnKeyPressed();
        }
        return true;
    }
}
