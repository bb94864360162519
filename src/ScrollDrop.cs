/*
 * Plays a reveal for a dropped item. Start builds a card from the item's config data, pauses game
 * time and spins the card around Z, then around Y. Update runs the delays between stages with
 * RealTime.deltaTime, so they advance while timeScale is 0. After the second spin the label fades
 * in, and two seconds later fadeOut hides the card and destroys this object. Separately, open()
 * raises this object from `from` toward `to` while the card and label follow its screen position.
 */
using UnityEngine;
using Holoville.HOTween;
using LitJson;

public class ScrollDrop : MonoBehaviour {
	public static ScrollDrop instance;	// ScrollDrop shouldn't be in scene more than once at a time.
	public InvCard invCard;
	public GameObject invCardPrefab;
	public bool unlockedBefore;
	GUISpin guiSpin;
	public UILabel label;		// stick any label you like here.
	public string itemId; // itemID or groupID.
    public float from = 1.5f;
    public float to = 4f;
    float to2 = 5f;
    public bool notOnSlotMachine = true;
    float finishDelay = 3.5f;
    public bool readyToClose = true;
    public float delayToClose = 2f;
	public Vector3 finishMove;
    public bool isBlueprint;
    public System.Action OnShowComplete;
    public System.Action OnHideComplete;

    /// <summary>
    /// Both timers use -1 as idle: a positive value counts down, and the first frame it reaches
    /// zero or below fires its action once and resets it to -1.
    /// </summary>
    float delaySecondSpin = -1f;
    float delayFadeOut = -1f;

	// Use this for initialization
	void Start() {

		// Builds the card only when none was assigned and itemId is set; otherwise no spin starts.
		if(invCard == null) {
			instance = this;

			if(itemId != null) {
                JsonData invCardData = ConfigManager.GetInvCardDataById(itemId, null, true);
				string cardType = (string)invCardData["type"];
                invCardData["isCraftInv"] = isBlueprint;
				invCard = TooltipBase.CreateTooltip(invCardPrefab, invCardData, true, null, null).GetComponent<InvCard>();
                if (!notOnSlotMachine) {
                    invCard.transform.localPosition = Vector3.up * 250;
                }
    						
				invCard.transform.localRotation = Quaternion.Euler(new Vector3(0, 180, 0));
				
				guiSpin = invCard.gameObject.AddComponent<GUISpin>();
				guiSpin.rounds = 2;
				guiSpin.spinDirection = new Vector3(0, 0, 1);
				guiSpin.onSpinComplete += onSpinComplete_guiSpin;
				guiSpin.StartSpinning();
                // Pauses scaled game time during the reveal; the stage timers still advance
                // because they count real time.
                Time.timeScale = 0;
			}
		}
	}
	
	void beginSecondSpin() {
		guiSpin.spinDirection = new Vector3(0, 1, 0);
		guiSpin.rounds = 1.5f;
		guiSpin.StartSpinning();
	}

	public void fadeOut() {
		// GetOrAddComponent reuses an existing alpha tween; the 0.4 s fade from 1 to 0 ends in
		// onFinished_twnAlpha, which destroys this object.
		TweenAlpha twnAlpha = invCard.gameObject.GetOrAddComponent<TweenAlpha>();
		twnAlpha.duration = 0.4f;
		twnAlpha.from = 1;
		twnAlpha.to = 0;
		twnAlpha.ResetToBeginning();
		twnAlpha.PlayForward();
		EventDelegate.Add(twnAlpha.onFinished, onFinished_twnAlpha);
        if (notOnSlotMachine) {
            if (SlotMachineUI.instance == null || !SlotMachineUI.instance.gameObject.activeSelf)
                Time.timeScale = 1;
        }
        OnFinishDropItem();
	}

	void onSpinComplete_guiSpin() {
        // The spin direction tells which spin ended: the Z spin schedules the Y spin 0.5 s later,
        // and the Y spin starts the label fade-in and a 2 s wait.
        if (guiSpin.spinDirection == new Vector3(0, 0, 1)) {
            invCard.transform.localRotation = Quaternion.Euler(new Vector3(0, 180, 0));
            delaySecondSpin = 0.5f;
        }
        else {
			delayFadeOut = 2.0f;
			
			TweenAlpha twa = label.GetComponent<TweenAlpha>();
			twa.from = 0;
			twa.to = 1;
			twa.PlayForward();
		}
		
		if(!notOnSlotMachine) {
			invCard.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
		}
    }

	void onFinished_twnAlpha() {
		Destroy(gameObject);
        if (OnHideComplete != null)
            OnHideComplete();
	}

    bool isFinishedDroppingItem = false;

	void OnFinishDropItem() {
        isFinishedDroppingItem = true;
        if (label != null && label.GetComponent<TweenAlpha>() != null) {
			label.GetComponent<TweenAlpha>().enabled = true;
		}
	}

    public void destroyOnComplete() {
        Destroy(gameObject);
    }

	// Update is called once per frame
	void Update() {
        if (delaySecondSpin > 0f) {
            delaySecondSpin -= RealTime.deltaTime;
        }
        else if (delaySecondSpin > -1) {
            delaySecondSpin = -1;
            beginSecondSpin();
        }

        // OnShowComplete is cleared after its call and unlockedBefore is reset, so each runs only
        // once even though this branch repeats every frame of the countdown.
        if (delayFadeOut > 0) {
            if (OnShowComplete != null) {
                OnShowComplete();
                OnShowComplete = null;
            }
            if (unlockedBefore) {
                label.text += "\n" + (string)ConfigManager.DescConfig["blueprint"]["CardReadyUnlocked"];
                unlockedBefore = false;
            }
            
            delayFadeOut -= RealTime.deltaTime;
        }
        else if (delayFadeOut > -1) {
            delayFadeOut = -1;
			if(notOnSlotMachine) {
				fadeOut();
			}
        }
		if(isOpened) {
			if(finishDelay > 0) {
				// Eases toward height `to` at a rate of 3 per second until within 0.1, then drifts
				// up 0.1 units per second while finishDelay counts down from 3.5 s.
				if(transform.localPosition.y < to - .1f) {
					transform.localPosition = Vector3.Lerp(transform.localPosition, new Vector3(transform.localPosition.x, to, transform.localPosition.z), RealTime.deltaTime * 3);
    			}
    			else if(finishDelay > 0) {
    				transform.localPosition += Vector3.up * RealTime.deltaTime * .1f;
    				finishDelay -= RealTime.deltaTime;
    				if(finishDelay <= 0) {
						Destroy(label.gameObject);
						// When finishDelay runs out, the card shrinks to 75% and moves by
						// finishMove over 0.5 s, and its panel depth drops by one after the move.
						TweenScale ts = invCard.gameObject.GetComponent<TweenScale>();
						ts.duration = .5f;
						ts.from = Vector3.one;
						ts.to = Vector3.one * .75f;
						ts.ResetToBeginning();
						ts.PlayForward();
						EventDelegate.Add(ts.onFinished, delegate() {
						});
						TweenPosition tp = invCard.gameObject.AddComponent<TweenPosition>();
						tp.duration = .5f;
						tp.from = invCard.transform.localPosition;
						tp.to = invCard.transform.localPosition + finishMove;
						tp.ResetToBeginning();
						tp.PlayForward();
						EventDelegate.Add(tp.onFinished, delegate() {
							invCard.GetComponent<UIPanel>().depth--;
						});
    				}
    			}
			}
			if(label != null) {
				// Maps this object's position to the screen through the game camera and back
				// through the UI camera, so the label follows it, 220 units below.
				label.transform.position = GUIManager.instance.uiCamera.GetComponent<Camera>().ScreenToWorldPoint(
						GUIManager.instance.gameCamera.WorldToScreenPoint(transform.position));
				Vector3 pos = label.transform.localPosition;
				pos.z = 0;
				pos.y += -220;
				label.transform.localPosition = pos;
			}
			if(invCard != null && finishDelay > 0 && notOnSlotMachine) {
				invCard.transform.position = GUIManager.instance.uiCamera.GetComponent<Camera>().ScreenToWorldPoint(
						GUIManager.instance.gameCamera.WorldToScreenPoint(transform.position));
				Vector3 pos = invCard.transform.localPosition;
				pos.z = 0;
				pos.y += -50;
				invCard.transform.localPosition = pos;
			}
		}
	}

	bool isOpened;

	public void open() {
		isOpened = true;
		transform.localPosition = new Vector3(transform.localPosition.x, from, transform.localPosition.z);
	}

	void Awake() {
		// With no label assigned, a floating label is created with alpha 0 under the shared
		// floating labels parent.
		if(label == null) {
			GameObject go = (GameObject)Instantiate(GUIManager.instance.floatingLabelPrefab);
        	label = go.GetComponent<UILabel>();
			label.transform.parent = GUIManager.instance.floatingLabels.transform;
			label.transform.localScale = Vector3.one;
	    	label.alpha = 0;
		}
	}

	void OnDestroy() {
		// The label and card are separate objects, so they are destroyed explicitly along with
		// this one.
		if(label != null) {
			Destroy(label.gameObject);
		}
		if(invCard != null) {
			Destroy(invCard.gameObject);
		}
	}
}
