/*
 * Runs the screen-level sequences that sit between gameplay: the intro video and controller
 * splash, the black-screen loading fade around room changes, the nightly story board, scripted cut
 * scenes, NPC dialogues and floating tutorial bubbles. Most entry points raise CharController's
 * lock count or set GUIManager.hotLock, and the matching release comes later in a callback, a
 * delay, a tween-finish handler or Update, so shows and hides must pair up. Loading runs in
 * stages: ShowLoading fades the black screen in, OnLoadingTweenFinish starts LoadAsync, and Update
 * watches the preload operation and the RoomGen flags before reversing the fade. Every dialogue
 * ends in OnTalkingComplete, which unlocks control, runs per-id story steps and reports the id to
 * QuestManager. Tutorial bubbles are kept one per target Transform in tutorialDic.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class CutSceneScreen : GUIObject
{
	public const string PIKE_QUEST = "WhereIsTheOthers";
	/// <summary>
	/// Set in Start; Update reaches the screen through it to play the boss cut scene.
	/// </summary>
	public static CutSceneScreen instance;
	public CutSceneGroup cutSceenGroup;
	public GameObject dialogsGroup;
	public GameObject tutorialPref;
	public TalkingDialogue talkingDialogue;
	private int night;
	public GameObject nightStoryBoard;
	public UILabel nightText;
	public UILabel nightStoryText;
	public bool skipable;
	private string talkingId;
	/// <summary>
	/// Static, so it keeps its value across scene loads. It becomes true once the controller splash
	/// hides or the start cut scene begins, and Start then skips the intro.
	/// </summary>
	public static bool playedCutscene = false;
	/// <summary>
	/// True only while the controller splash is showing; it gates both HideControllerSplash and the
	/// any-key check in Update.
	/// </summary>
	private bool playSplash;
	private string nextRoomName;
	/// <summary>
	/// Decides whether the "Loading" child appears when the fade-in ends; it is cleared when the
	/// fade-out ends.
	/// </summary>
	private bool ShowLoadingActive;
	private Action OnComplete;
	private Action OnTweenBackComplete;
	private float time;
	public GameObject loadingGroup;
	public UISprite blackScreen;
	/// <summary>
	/// Used as the TweenAlpha delay for the fade-out in Update. ShowLoading and
	/// ShowControllerSplash reset it to 0.
	/// </summary>
	private float delayTime;
	/// <summary>
	/// Counts seconds while RoomGen.generating is set; Update uses it for the 5-second timeout.
	/// </summary>
	private float loadedTime;
	private Action OnLoadingComplete;
	/// <summary>
	/// Preload scene operation started by LoadAsync; Update fires OnComplete once isDone is true.
	/// </summary>
	private AsyncOperation async;
	
	/// <summary>
	/// One bubble per target Transform; showing different text on the same target destroys the old
	/// bubble first.
	/// </summary>
	private Dictionary<Transform, GameObject> tutorialDic  = new Dictionary<Transform, GameObject>();

	/// <summary>
	/// When true, PlayCutScene skips playback and runs its callback at once.
	/// </summary>
	public static bool skipIntro;

	public void Start()
	{
		instance = this;
		// The first time the screen starts, the intro plays and then the controller splash shows
		// for 2 seconds.
		if (!playedCutscene)
			PlayIntroVideo(() =>
			{
				ShowControllerSplash(2);
			});
	}

	/// <summary>
	/// Covers the screen with the "Falled" overlay at full alpha and hides it after delayTime
	/// realtime seconds.
	/// </summary>
	public void ShowFalled(float delayTime, Action action)
	{
		CharController.instance.IncreaseLockControllerCount();
		CharController.instance.ClearInput();
		GUIManager.hotLock = true;
		loadingGroup.gameObject.SetActive(true);
		blackScreen.transform.FindChild("Falled").gameObject.SetActive(true);
		blackScreen.alpha = 1;
		GameManager.instance.StartDelayRealtime(delayTime, HideFalled);
	}

	void HideFalled()
	{
		// Does nothing if another path has already hidden the loading group.
		if(!loadingGroup.gameObject.activeSelf)
			return;
		loadingGroup.gameObject.SetActive(false);
		blackScreen.transform.FindChild("Falled").gameObject.SetActive(false);
		GUIManager.hotLock = false;
	}
	
	/// <summary>
	/// First loading stage: stores the room and both callbacks, locks input and fades the black
	/// screen in. action runs once the room's preload finishes or is skipped; tweenBackComplete
	/// runs from Update when room generation completes.
	/// </summary>
	public void ShowLoading(string roomName, Action action, Action tweenBackComplete = null)
	{
		this.ShowLoadingActive = true;
		this.delayTime = 0f;
		this.loadedTime = 0f;
		this.nextRoomName = roomName;
		CharController.instance.IncreaseLockControllerCount();
		CharController.instance.ClearInput();
		GUIManager.hotLock = true;
		this.OnLoadingComplete = action;
		this.OnTweenBackComplete = tweenBackComplete;
		this.loadingGroup.gameObject.SetActive(true);
		TweenAlpha component = this.blackScreen.GetComponent<TweenAlpha>();
		// OnLoadingTweenFinish reads UITweener.current's direction to tell this fade-in apart from
		// the later fade-out.
		component.PlayForward();
	}
	
	/// <summary>
	/// Shows the "Controller" overlay at full alpha. It hides after time seconds or at the first
	/// key press (via Update), whichever comes first, and the playSplash check in
	/// HideControllerSplash keeps the second trigger from running it again.
	/// </summary>
	public void ShowControllerSplash(float time)
	{
		this.delayTime = 0f;
		this.playSplash = true;
		CharController.instance.IncreaseLockControllerCount();
		CharController.instance.ClearInput();
		GUIManager.hotLock = true;
		this.loadingGroup.gameObject.SetActive(true);
		blackScreen.transform.FindChild("Controller").gameObject.SetActive(true);
		blackScreen.alpha = 1;
		GameManager.instance.StartDelay(time, HideControllerSplash);
	}
	
	void HideControllerSplash()
	{
		if(!loadingGroup.gameObject.activeSelf)
			return;
		if(!playSplash)
			return;
		playSplash = false;
		// Marks the intro sequence as done so Start will not replay it.
		playedCutscene = true;
		loadingGroup.gameObject.SetActive(false);
		blackScreen.transform.FindChild("Controller").gameObject.SetActive(false);
		// hotLock stays set for another 0.2 realtime seconds after the overlay hides; then
		// SoundManager is told the player is in "MainMenu".
		GameManager.instance.StartDelayRealtime(0.2f, () =>
		{
			GUIManager.hotLock = false;
			SoundManager.instance.OnPlayerMoveToRoom("MainMenu");
		});
		
	}
	
	/// <summary>
	/// A forward finish means the screen is fully black: it shows the Loading label when
	/// ShowLoading started it, then starts LoadAsync. A reverse finish means the fade-out is done,
	/// so the loading group hides.
	/// </summary>
	public void OnLoadingTweenFinish()
	{
		if (UITweener.current.direction == AnimationOrTween.Direction.Forward)
		{
			if (this.ShowLoadingActive)
			{
				this.blackScreen.transform.FindChild("Loading").gameObject.SetActive(true);
			}
			if (!string.IsNullOrEmpty(this.nextRoomName))
			{
				this.time = Time.realtimeSinceStartup;
				// The wrapper nulls OnLoadingComplete after calling it, so the callback runs at
				// most once per load.
				StartCoroutine(LoadAsync(nextRoomName, ()=>{ 
					if(OnLoadingComplete != null)
						OnLoadingComplete();
					OnLoadingComplete = null;
				}));
				// Cleared so a later forward finish without a new ShowLoading does not start a
				// second load.
				this.nextRoomName = null;
			} 
		}
		else
		{
			this.ShowLoadingActive = false;
			this.loadingGroup.SetActive(false);
		}
	}
	
	/// <summary>
	/// After a 0.1-second wait, it completes at once if a preload is already running or the room
	/// was preloaded before. Otherwise it gives the room name to PreloadSprites and loads the
	/// "PreloadAsset" scene additively, and Update fires the callback when that finishes.
	/// </summary>
	public IEnumerator LoadAsync(string roomName, Action OnComplete)
	{
		yield return new WaitForSeconds(0.1f);
	
		if (PreloadSprites.loading)
		{
			if(OnComplete != null)
				OnComplete();
			yield break;
		}
		
		if(PreloadSprites.loadedRooms.Contains(roomName))
		{
			if(OnComplete != null)
				OnComplete();
			yield break;			
		}
		
		// Stored instead of invoked here because Update polls async.isDone and fires it.
		this.OnComplete = OnComplete;
		PreloadSprites.nextRoomName = roomName;
		PreloadSprites.loading = true;		
		// Load the Scene asynchronously in the background 
		async = Application.LoadLevelAdditiveAsync("PreloadAsset"); 
		// Wait until the level is loaded
		yield return async;
	}
	
	/// <summary>
	/// Sets hotLock and does not clear it; on the Start path, HideControllerSplash clears it after
	/// the splash.
	/// </summary>
	public void PlayIntroVideo(Action onComplete)
	{
		GUIManager.hotLock = true;
		cutSceenGroup.gameObject.SetActive(true);
		dialogsGroup.SetActive(false);
		cutSceenGroup.Play("Intro", ()=>{
			onComplete();
        }, 0f);
	}
	
	/// <summary>
	/// Spawns the configured NPCs, then takes one of two branches. If the main quest is not
	/// enabled, it plays "StartCutScene"; the callback enables the main quest and calls this method
	/// again, so the second pass shows the story board. For example, on a new save the first call
	/// plays the cut scene and the recursive call shows night 1's board.
	/// </summary>
	public void CheckStoryBoard()
	{		
		night = (int)ConfigManager.InventoryPlayerConfig["night"];
		CheckNPCs();		
		if(!ConfigManager.IsEnabledMainQuest())
		{
			GUIManager.instance.isEscCloseScreenBlocked = true;
			playedCutscene = true;
			QuestManager.instance.enabled = false;
			PlayCutScene("StartCutScene", () => {
				GUIManager.instance.isEscCloseScreenBlocked = false;
				ConfigManager.SetEnableMainQuest();
				GameManager.instance.questManager.enabled = true;
				CheckStoryBoard();
			}, 0f);
		}
		else
		{
			CharController.instance.ClearInput();
			// Zeroes the lock count so locks left over from earlier screens do not carry into the
			// night; ShowNighStoryBoard then takes one lock again.
			CharController.instance.ClearLockControllerCount();
			Character.instance.gameObject.SetActive(true);
			ShowNighStoryBoard(night);
		}
	}
	
	void ShowNighStoryBoard(int night)
	{		
		GUIManager.instance.isEscCloseScreenBlocked = true;
		CharController.instance.IncreaseLockControllerCount();
		nightText.text = ""+night;
		// Picks a random tip. Random.Range with int arguments excludes the upper bound, so a
		// 4-entry "nights" array yields an index from 0 to 3.
		string nightTip = (string) ConfigManager.tipsConfig["nights"][UnityEngine.Random.Range(0, ConfigManager.tipsConfig["nights"].Count)];
		nightStoryText.text = nightTip;
		nightStoryBoard.SetActive(true);
		
		CameraController.instance.PlayDimEffect(false);
		CameraController.instance.SetDimEffect(false);
		GameManager.instance.questBoard.ShowQuestBoard();
		
		// The lock and the Esc block taken above are released by HideNightStoryBoard.
		StartCoroutine(HideNightStoryBoard());
		SoundManager.instance.OnPlayerMoveToRoom("Base");
	}
	
	IEnumerator HideNightStoryBoard()
	{
		// WaitForSeconds uses scaled time, so a zero timeScale would hold the board open.
		yield return new WaitForSeconds(2);
		nightStoryBoard.SetActive(false);
		
		CameraController.instance.PlayDimEffect(true);
		// Releases the lock taken in ShowNighStoryBoard.
		CharController.instance.DecreaseLockControllerCount();
		CheckCompletedCutScene();
		GUIManager.instance.isEscCloseScreenBlocked = false;
	}

	/// <summary>
	/// For each NPC id in questData "npcs", finds the child named after that id under
	/// npcGroup/SpawnPos, so every id needs a matching spawn child.
	/// </summary>
	void CheckNPCs()
	{
		JsonData npcDatas = ConfigManager.instance.questData["npcs"];
		for(int i=0; i < npcDatas.Count; i++)
		{
			string id = npcDatas[i].ToString();
			Transform p = GameManager.instance.npcGroup.FindChild("SpawnPos");
			Vector3 pos = p.FindChild(id).position;
			GameManager.instance.ShowNPC(id, pos);
		}
	}

	void Update()
	{
		if (this.async != null)
		{
			if (this.async.isDone) // 프리로드가 완료되었을 경우 현재 스테이지에서 쓰일 리소스 로드시 시간 절약
			{
				// Nulled after the call so the preload completion fires only once.
				if (this.OnComplete != null)
				{
					this.OnComplete();
					this.OnComplete = null;
				}  
			}
		}

		if (RoomGen.generating) // 룸 제너레이터가 룸을 만드는 상황
		{
			this.loadedTime += Time.deltaTime;
			if (RoomGen.generateComplete) // 룸 제너레이팅이 완료됨
			{
				// Releases the lock taken in ShowLoading.
				CharController.instance.DecreaseLockControllerCount();
				this.blackScreen.transform.FindChild("Loading").gameObject.SetActive(false);
				RoomGen.generating = false;
				if (this.OnTweenBackComplete != null)
				{
					this.OnTweenBackComplete();
					this.OnTweenBackComplete = null;
				}
				// While the Falled overlay is up, the screen stays black and hotLock stays set;
				// HideFalled clears hotLock later.
				Transform falled = blackScreen.transform.FindChild("Falled");
				if(!falled.gameObject.activeSelf)
				{
					GUIManager.hotLock = false;
					TweenAlpha component = this.blackScreen.GetComponent<TweenAlpha>();
					// ShowLoading sets delayTime to 0, so the fade-out normally starts at once.
					component.delay = delayTime;
					component.PlayReverse();
				}
				if(GameManager.instance.questManager != null && !String.IsNullOrEmpty(GameManager.instance.questManager.bossCutScene) && Room.instance.isBossRoom)
				{
					// In a boss room the quest's boss cut scene plays with the default 1-second
					// fade, and its callback lowers the lock count.
					instance.PlayCutScene(GameManager.instance.questManager.bossCutScene, () => { CharController.instance.DecreaseLockControllerCount(); });
				}
			}
			else
			{
				// Timeout: outside Base, once generation has run for more than 5 seconds (for
				// example 5.02), generateComplete is forced so the next frame takes the completion
				// branch.
				if(Room.instance.name != "Base" && loadedTime > 5)
				{
					Debug.Log("something error, cannot load room");
					RoomGen.generateComplete = true;
				}
				// Keeps timeScale at 1 on every frame that generation is still running.
				Time.timeScale = 1;
			}
		}
		
		// Any key dismisses the controller splash early.
		if(playSplash && Input.anyKeyDown)
		{
			HideControllerSplash();
		}
	}
	
	/// <summary>
	/// Hides Monger while QuestManager is missing or PIKE_QUEST's sequence is below 1, and shows it
	/// otherwise.
	/// </summary>
	private void UpdateNPCsOnBase()
	{
		if(QuestManager.instance == null || QuestManager.instance.GetQuestSeq(PIKE_QUEST) < 1)
		{
			GameManager.instance.HideNPC("Monger");
		}
		else
		{
			GameManager.instance.ShowNPC("Monger");
		}
	}
	
	/// <summary>
	/// True only for nights 1 and 2.
	/// </summary>
	public static bool IsPlayCutScene()
	{
		int night = (int)ConfigManager.InventoryPlayerConfig["night"];
		if(night == 1 || night == 2 )
			return true;
		return false;
	}
	
	/// <summary>
	/// Shows the character from night 2 on and runs the basic tutorial check. Returns true only
	/// from night 10 on; night 9, for example, returns false.
	/// </summary>
	public bool CheckCompletedCutScene()
	{
		night = (int)ConfigManager.InventoryPlayerConfig["night"];
		if (night >= 2)
		{
			Character.instance.gameObject.SetActive(true);
		}
		CheckShowBasicTutorial();
		if(night < 10)
			return false;
		return true;
	}
	
	public void PlayCutScene(string id, Action onComplete, float fadeTime)
	{
		if(!skipIntro)
		{
			cutSceenGroup.gameObject.SetActive(true);
			dialogsGroup.SetActive(false);
			// The fade time goes to CutSceneGroup.Play; onComplete may be null in either branch.
			cutSceenGroup.Play(id, onComplete, fadeTime);
		}
		else if (onComplete != null)
		{
			onComplete();
		}
	}
	
	public void PlayCutScene(string id, Action onComplete)
	{
		// Uses a default fade time of 1.
		PlayCutScene(id, onComplete, 1);
	}
	
	/// <summary>
	/// Ignores a repeat of the id that is already playing until OnTalkingComplete clears talkingId.
	/// Outside Base, with a living character and no room generation, it pauses time; on completion
	/// it restores timeScale to 1 and runs OnTalkingComplete(id). Dialogue lines come from
	/// cutSceneConfig talkingDialogues[id].talks.
	/// </summary>
	public void PlayTalking(string id)
	{
		if(talkingId == id) return;
		talkingId = id;
		if (Room.instance != null)
		{
			if(Room.instance.roomData.name != "Base" && Character.instance != null && !Character.instance.died && !RoomGen.generating)
			{
				Time.timeScale = 0f;
			}
		}
		
		if (CharController.instance != null) {
			CharController.instance.ClearInput();
		}
		CharController.instance.IncreaseLockControllerCount();
		dialogsGroup.SetActive(true);
		JsonData talkingData = ConfigManager.cutSceneConfig["talkingDialogues"][id]["talks"];
		talkingDialogue.SetTalkingData(talkingData, () =>
		{
			Time.timeScale = 1f;
			OnTalkingComplete (id);
		});
	}
	/// <summary>
	/// Same as PlayTalking(id), but it then calls OnComplete after OnTalkingComplete, so story
	/// steps run before the caller's code.
	/// </summary>
	public void PlayTalking(string id, Action OnComplete)
	{
		if(talkingId == id) return;
		talkingId = id;
		
		if (Room.instance != null) {
			if (Room.instance.roomData.name != "Base" && Character.instance != null && !Character.instance.died && !RoomGen.generating) {
				Time.timeScale = 0f;
			}
		}
		
		CharController.instance.ClearInput();
		CharController.instance.IncreaseLockControllerCount();
		dialogsGroup.SetActive(true);
		JsonData talkingData = ConfigManager.cutSceneConfig["talkingDialogues"][id]["talks"];
		
		talkingDialogue.SetTalkingData(talkingData, () =>
		{
		    Time.timeScale = 1f;
		    OnTalkingComplete (id);
			if(OnComplete != null)
			    OnComplete();
		});
	}
	/// <summary>
	/// Takes the talk data directly and has no talkingId guard. OnTalkingComplete receives null, so
	/// only the default branch runs and QuestManager gets a null id.
	/// </summary>
	public void PlayTalking(JsonData talkingData, Action OnComplete)
	{
		if (Room.instance != null) {
			if (Room.instance.roomData.name != "Base" && Character.instance != null && !Character.instance.died && !RoomGen.generating) {
				Time.timeScale = 0f;
			}
		}
		
		CharController.instance.ClearInput();
		CharController.instance.IncreaseLockControllerCount();
		dialogsGroup.SetActive(true);
		
		talkingDialogue.SetTalkingData(talkingData, ()=>{
			
			
			// SlotMachine에서 돌고 있을 시엔 timeScale을 조절하지 않는다.
			if (GUIManager.instance.selectedGUIObject != null  && 
				(GUIManager.instance.selectedGUIObject.name.Contains("SlotMachineUI") 
				|| GUIManager.instance.selectedGUIObject.name.Contains("DiaryPage"))) { // Do not change timeScale
			} else {
				Time.timeScale = 1f;
			}
			
			OnTalkingComplete(null);
			if(OnComplete != null)
				OnComplete();
		});
	}
	
	/// <summary>
	/// When the main quest index is 0, Buck appears only once seq is past 1. Otherwise Buck always
	/// appears. If the Pike quest is ready, Pike is added to npcData without duplicates, spawned at
	/// (66,7) with its collider off, and its talk starts; if not, one control lock is released.
	/// </summary>
	void CheckShowBasicTutorial()
	{
		int index = (int)QuestManager.instance.mainQuestData["index"];
		int seq = (int)QuestManager.instance.mainQuestData["seq"];
		if(index == 0)
		{
			if(seq > 1)
			{
				GameManager.instance.ShowTheBuck();
			}
		}
		else
		{
            string npcId = "Pike";
			Buck b = GameManager.instance.ShowTheBuck();
			
			if(QuestManager.instance.IsReadyGiverQuest(PIKE_QUEST))
			{
				if(!ConfigManager.instance.npcData.ContainsString(npcId))
				{
					ConfigManager.instance.npcData.Add(npcId);	
				}
				
				GameObject npc = GameManager.instance.ShowNPC(npcId, new Vector3(66,7));
				// The collider stays off until OnTalkingComplete("Pike") turns it back on.
				npc.GetComponent<Collider2D>().enabled = false;
				PlayTalking("Pike", ()=>{
					TutorialManager.instance.crIndex = 1;
				});
			}
			else
			{
				CharController.instance.DecreaseLockControllerCount();
			}
		}
	}
	
	/// <summary>
	/// Releases the lock taken by PlayTalking, hides the dialogue, runs the step for the given id,
	/// reports the id to QuestManager and clears talkingId so the same id can be played again.
	/// </summary>
	void OnTalkingComplete(string id)
	{
		CharController.instance.DecreaseLockControllerCount();
		dialogsGroup.SetActive(false);
		int night = (int)ConfigManager.InventoryPlayerConfig["night"];
		
		switch(id)
		{
			case "Begin":
				Character.instance.gameObject.SetActive(true);
				CheckShowBasicTutorial();
				TutorialManager.instance.crIndex = 0;
				break;
			
			case "MeetBuck":
				// Finishing the "MeetBuck" talk completes tutorial step "0a".
				TutorialManager.instance.FinishStep("0a", string.Empty);
				break;	
			
			case "MeetBuckAgain":
				Debug.Log("b");
				Time.timeScale = 1f;
				break;
		
			case "FirstEnemy":
				Time.timeScale = 1f;
				break;
			
			case "Pike":
				
				Time.timeScale = 1f;
				GameManager.instance.GetNPC("Pike").GetComponent<Collider2D>().enabled = true;
				break;
				
			case "SavedMonger":
				Time.timeScale = 1f;
				break;
			
			default:
				break;
		}

		// Runs for every id, including null from the JsonData overload.
		QuestManager.instance.UpdateTalkAction(id);

		talkingId = null;
	}
	
	/// <summary>
	/// Schedules each entry's bubble at its startTime. Completion is tied to the last entry in
	/// array order, at its startTime plus duration; for example, start 3 and duration 2 fire the
	/// callback at 5. An empty array never calls onTutorialComplete.
	/// </summary>
	public void PlayGuide(JsonData tutorialData, Action onTutorialComplete)
	{
		for(int i =0; i < tutorialData.Count;i++)
		{
			JsonData data = tutorialData[i];
			string npcId = (string)data["npc"];
			
			// Defaults to the character; "Buck" targets Buck.instance.center, and unknown ids fall
			// back to the character.
			Transform target = Character.instance.transform;
			switch(npcId)
			{
				case "Brand":
					target = Character.instance.transform;
					break;
				
				case "Buck":
					target = Buck.instance.center;
					break;
			}
			
			string message = (string)data["content"];
			float startTime = data["startTime"].ToFloat();
			float duration = data["duration"].ToFloat();
			GameManager.instance.StartDelay(startTime, ()=>{
				ShowTutorial(message, target, duration, true);
			});
			
			if(i == tutorialData.Count-1)
				GameManager.instance.StartDelay(startTime+duration, ()=>{

					if(onTutorialComplete != null)
						onTutorialComplete();
				});
		}
	}
	
	/// <summary>
	/// Instantiates the bubble prefab under this screen at unit scale; callers fill in its data and
	/// activate it.
	/// </summary>
	private GameObject InitTutorial()
	{
		GameObject tutorialObj = Instantiate(tutorialPref) as GameObject;
		tutorialObj.transform.parent = transform;
		tutorialObj.transform.localScale = Vector3.one;
		
		return tutorialObj;
	}
	
	/// <summary>
	/// Always targets the character and replaces any bubble already on it.
	/// </summary>
	private GameObject ShowTutorial(int id, Action OnComplete)
	{
		if (tutorialDic.ContainsKey(Character.instance.transform)) {
			HideTutorial(Character.instance.transform);
		}
		
		GameObject tutorialObj = InitTutorial();
		tutorialObj.SetActive(true);
		tutorialObj.GetComponent<Tutorial>().SetTutorialId((int)id, OnComplete);	
		tutorialObj.GetComponent<Tutorial>().target = Character.instance.transform;
		
		tutorialDic[tutorialObj.GetComponent<Tutorial>().target] = tutorialObj;
		return tutorialObj;
	}
	
	/// <summary>
	/// If the target has a live bubble with the same text, that bubble is returned unchanged.
	/// Different text destroys it and builds a new one. The text and target are set before
	/// SetActive.
	/// </summary>
	public GameObject ShowTutorial(string text, Transform target)
	{
		
		if (tutorialDic.ContainsKey(target) 
			&& tutorialDic[target] != null) {
			
			if (tutorialDic[target].GetComponent<Tutorial>().tutorialText.text != text) {
				HideTutorial(target);
				GameObject tutorialObj2 = InitTutorial();
				tutorialObj2.GetComponent<Tutorial>().SetTutorialText(text);	
				tutorialObj2.GetComponent<Tutorial>().target = target;
				tutorialDic[tutorialObj2.GetComponent<Tutorial>().target] = tutorialObj2;
				tutorialObj2.SetActive(true);
				
				return tutorialObj2;
				
			} else {
				return tutorialDic[target];
			}
		}
		
		GameObject tutorialObj = InitTutorial();
		tutorialObj.GetComponent<Tutorial>().SetTutorialText(text);	
		tutorialObj.GetComponent<Tutorial>().target = target;
		tutorialDic[tutorialObj.GetComponent<Tutorial>().target] = tutorialObj;
		tutorialObj.SetActive(true);
		
		return tutorialObj;
	}
	
	/// <summary>
	/// Same replacement rules as the two-argument overload; it also sets showTime on newly built
	/// bubbles.
	/// </summary>
	public GameObject ShowTutorial(string text, Transform target, float time)
	{
		
		if (tutorialDic.ContainsKey(target) 
			&& tutorialDic[target] != null) {
			
			if (tutorialDic[target].GetComponent<Tutorial>().tutorialText.text != text) {
				HideTutorial(target);
				GameObject tutorialObj2 = InitTutorial();
				tutorialObj2.GetComponent<Tutorial>().SetTutorialText(text);	
				tutorialObj2.GetComponent<Tutorial>().target = target;
				tutorialObj2.GetComponent<Tutorial>().showTime = time;
				tutorialDic[tutorialObj2.GetComponent<Tutorial>().target] = tutorialObj2;
				tutorialObj2.SetActive(true);
				return tutorialObj2;
				
			} else {
				return tutorialDic[target];
			}
		}
		
		GameObject tutorialObj = InitTutorial();
		tutorialObj.GetComponent<Tutorial>().SetTutorialText(text);	
		tutorialObj.GetComponent<Tutorial>().target = target;
		tutorialObj.GetComponent<Tutorial>().showTime = time;
		tutorialDic[tutorialObj.GetComponent<Tutorial>().target] = tutorialObj;
		tutorialObj.SetActive(true);
		return tutorialObj;
	}
	
	/// <summary>
	/// Same as the timed overload, and also sets isMovable on newly built bubbles.
	/// </summary>
	public GameObject ShowTutorial(string text, Transform target, float time, bool isMovable)
	{
		if (tutorialDic.ContainsKey(target) 
			&& tutorialDic[target] != null) {
			
			if (tutorialDic[target].GetComponent<Tutorial>().tutorialText.text != text) {
				HideTutorial(target);
				GameObject tutorialObj2 = InitTutorial();
				tutorialObj2.GetComponent<Tutorial>().SetTutorialText(text);	
				tutorialObj2.GetComponent<Tutorial>().target = target;
				tutorialObj2.GetComponent<Tutorial>().showTime = time;
				tutorialObj2.GetComponent<Tutorial>().isMovable = isMovable;
				tutorialDic[tutorialObj2.GetComponent<Tutorial>().target] = tutorialObj2;
				tutorialObj2.SetActive(true);
				return tutorialObj2;
				
			} else {
				return tutorialDic[target];
			}
		}
		
		GameObject tutorialObj = InitTutorial();
		tutorialObj.GetComponent<Tutorial>().SetTutorialText(text);	
		tutorialObj.GetComponent<Tutorial>().target = target;
		tutorialObj.GetComponent<Tutorial>().showTime = time;
		tutorialObj.GetComponent<Tutorial>().isMovable = isMovable;
		tutorialDic[tutorialObj.GetComponent<Tutorial>().target] = tutorialObj;
		tutorialObj.SetActive(true);
		return tutorialObj;
	}
	
	/// <summary>
	/// Same as the timed overload, and also attaches onComplete as the bubble's onDestroy callback.
	/// </summary>
	public GameObject ShowTutorial(string text, Transform target, float time, Action onComplete)
	{
		if (tutorialDic.ContainsKey(target) 
			&& tutorialDic[target] != null) {
			
			if (tutorialDic[target].GetComponent<Tutorial>().tutorialText.text != text) {
				HideTutorial(target);
				GameObject tutorialObj2 = InitTutorial();
				tutorialObj2.GetComponent<Tutorial>().SetTutorialText(text);	
				tutorialObj2.GetComponent<Tutorial>().target = target;
				tutorialObj2.GetComponent<Tutorial>().showTime = time;
				tutorialObj2.GetComponent<Tutorial>().onDestroy = onComplete;
				tutorialDic[tutorialObj2.GetComponent<Tutorial>().target] = tutorialObj2;
				tutorialObj2.SetActive(true);
				return tutorialObj2;
				
			} else {
				return tutorialDic[target];
			}
		}
		
		GameObject tutorialObj = InitTutorial();
		tutorialObj.GetComponent<Tutorial>().SetTutorialText(text);	
		tutorialObj.GetComponent<Tutorial>().target = target;
		tutorialObj.GetComponent<Tutorial>().showTime = time;
		tutorialObj.GetComponent<Tutorial>().onDestroy = onComplete;
		tutorialDic[tutorialObj.GetComponent<Tutorial>().target] = tutorialObj;
		tutorialObj.SetActive(true);
		return tutorialObj;
	}
	
	/// <summary>
	/// The entry is removed even when its object has already been destroyed.
	/// </summary>
	public void HideTutorial(Transform target)
	{
		if (tutorialDic.ContainsKey(target)) {
			if (tutorialDic[target] != null) {
				Destroy(tutorialDic[target].gameObject);
			}
			tutorialDic.Remove(target);
		}
	}
	
	/// <summary>
	/// Shows Buck and starts the "MeetBuck" talk when Buck's onComplete fires.
	/// </summary>
	void OnShowBasicTutorialComplete()
	{
		CharController.instance.ClearInput();
		Buck b = GameManager.instance.ShowTheBuck();
		b.onComplete = () => {
			PlayTalking("MeetBuck");
		};
	}
	
	
	public void OnTouchNPC(GameObject npcObj)
	{
		if (npcObj.name == "Monger") {
			// Time is paused before the talk; the callback restores it and disables Monger's
			// collider so touching it cannot start the talk again.
			Time.timeScale = 0f;
			// PlayTalking calls OnTalkingComplete("Monger") itself before this callback.
			PlayTalking("Monger",()=>{
				Time.timeScale = 1f;
				npcObj.GetComponent<Collider2D>().enabled = false;
			});
		}
	}
	
	/// <summary>
	/// After 0.5 realtime seconds it freezes time, locks the camera on the target's position and
	/// optionally shows a 3-second bubble, then releases both after 2 more realtime seconds. A
	/// target destroyed during the first wait aborts the sequence.
	/// </summary>
	public void ForcusCameraToTransform(string helpText, Transform transform)
	{
		GameManager.instance.StartDelayRealtime(0.5f, () => {
			if (transform == null) {
				return;
			}
			CharController.instance.ClearInput();
			CameraController.instance.lockTargetCam = true;
			Time.timeScale = 0f;
			CameraController.instance.targetCamPos = transform.position;
			if (helpText != null) {
				instance.ShowTutorial(helpText, transform, 3f);
			}
			GameManager.instance.StartDelayRealtime(2f, () =>
			{
				CameraController.instance.lockTargetCam = false;
				Time.timeScale = 1;
			});
		});
	}
	
	/// <summary>
	/// While skipable, Technique or Escape closes the dialogue and releases one lock. It returns
	/// true in every case.
	/// </summary>
	public override bool OnKeyPressed()
	{
		if(skipable)
		{
			if(KeyManager.GetButtonDown("Technique") || Input.GetKeyDown(KeyCode.Escape))
			{
				CharController.instance.DecreaseLockControllerCount();
				CharController.instance.ClearInput();
				dialogsGroup.SetActive(false);
				GUIManager.instance.selectedGUIObject = null;
				skipable = false;
			}
		}
		return true;
	}
}
