/*
 * Shows a floating interact prompt above the object while the GameObject named "Character" is
 * inside its trigger, and runs OnInteract when the Interact button is pressed. Overlapping objects
 * share GUIManager state: currentOpenLabel holds the shown prompt and openLabelQueue holds the
 * others waiting. On entering, the previously shown label is shrunk away and queued; on exiting,
 * this label is removed from the queue or shrunk away, and Update re-enters the object whose label
 * heads the queue once nothing is shown. Subclasses extend OnInteract and OnActiveInteractObjerct.
 */
using UnityEngine;

public class InteractiveObject : MonoBehaviour {
	public GameObject openGUIPref;
    public GameObject openLabel;
	public string displayName;
	/// <summary>
	/// Message name sent to target on interaction; a target without that method is ignored.
	/// </summary>
	public string functionName = "Interact";
	public float labelOffsetY = 50;
	public GameObject target;

    private TweenScale tw;

	public bool isLabelRightAbove;

    /// <summary>
    /// Collider of the character currently inside, or null; Update uses it to retry showing the
    /// prompt.
    /// </summary>
    protected Collider2D charCollider = null;

    public bool isDisable = false;

    protected virtual void OnEnable() {

    }

    /// <summary>
    /// Keeps GUIManager from holding this object's label in its queue or as the shown prompt while
    /// the object is disabled.
    /// </summary>
    protected virtual void OnDisable()
    {
        if (openLabel != null)
        {
            GUIManager.instance.openLabelQueue.Remove(openLabel);
        }
        if (GUIManager.instance.currentOpenLabel == openLabel)
        {
            GUIManager.instance.currentOpenLabel = null;
            if (openLabel != null)
            {
                openLabel.SetActive(false);
            }
        }
    }

	protected virtual void Awake(){

	}
	// Use this for initialization
	protected virtual void Start () {
	}

	public virtual void OnInteract(){
		if (target != null && functionName != null) {
			target.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
		CharController.instance.ClearInput();
	}
	
	// Update is called once per frame
    protected virtual void Update()
    {
        // A character collider switched off while inside counts as leaving.
        if (charCollider != null && !charCollider.enabled)
        {
            OnTriggerExit2D(charCollider);
            return;
        }
        if (charCollider != null)
        {
            // Only the object whose label heads the queue takes over, and only when nothing is
            // shown, the game is not paused and the controller is not locked.
            if (GUIManager.instance.currentOpenLabel == null && GUIManager.instance.openLabelQueue.Count > 0 && Time.timeScale != 0 &&
                !CharController.lockController)
            {
                if (GUIManager.instance.openLabelQueue[0] == openLabel)
                {
                    OnTriggerEnter2D(charCollider);
                }
            }
        }
        // Interaction requires this label to be the one shown, with no full mini map, list menu,
        // screen or selected GUI object open.
        if (GetComponent<Collider2D>() != null && openLabel != null && openLabel.activeSelf && openLabel == GUIManager.instance.currentOpenLabel &&
            !GameManager.instance.fullMiniMapGroup.gameObject.activeSelf && !GUIManager.instance.listMenu.gameObject.activeSelf &&
            GUIManager.instance.currentScreen == null && !CharController.lockController &&
            KeyManager.GetButtonDown("Interact") && 
            GUIManager.instance.selectedGUIObject == null)
        {
			// Stands a crouching character up before opening anything whose name contains
			// Inventory.
			if (Character.instance.croughing){
				if (name.Contains("Inventory")){
					CharController.instance.character.SetMoveDown(false);
					CharController.instance.character.Crough(false);
					CharController.instance.vAxis = 0;
				}
			}
            OnInteract();
        }
		UpdateTextPosition();
	}

	/// <summary>
	/// The label is parented under the UI root rather than this object, so it has to be destroyed
	/// here.
	/// </summary>
	protected virtual void OnDestroy(){
		if (openLabel != null) {
			Destroy (openLabel);
		}
	}

	public void SetOpen(){
		gameObject.SetActive(true);		
	}
	
	protected virtual void OnTriggerEnter2D(Collider2D collider) {
		// isDisable stops the prompt from appearing but does not stop OnTriggerExit2D from hiding
		// it.
		if (collider.name == "Character" && !isDisable) {
            charCollider = collider;
            if (openLabel == null) {
                if (openGUIPref == null) {
					openGUIPref = Prefabs.instance.gui_FloatInput;
                }
				GameObject go = Instantiate(openGUIPref) as GameObject;
                openLabel = go;
				openLabel.GetComponent<InputGUI>().keyCode =  KeyManager.getKeyValue("Interact");
				openLabel.transform.parent = UIIngame.instance.bottomLeft;
				openLabel.transform.localScale = Vector3.one;
				OnActiveInteractObjerct(true);
				tw = openLabel.GetComponentInChildren<TweenScale>();
				// Hiding is driven by the tween: once it finishes playing in reverse the label is
				// deactivated.
				EventDelegate.Add(tw.onFinished, () => {
					if (tw.direction == AnimationOrTween.Direction.Reverse) {
						openLabel.SetActive(false);
						OnActiveInteractObjerct(false);
					}
				});
				UpdateTextPosition();
            } else {
                openLabel.SetActive(true);
				tw.ResetToBeginning();
				tw.PlayForward();
				OnActiveInteractObjerct(true);
            }
            // Without a displayName the text comes from the GUI string keyed by the object name,
            // with "Inventory" looked up as "InventoryAlt".
            openLabel.GetComponent<InputGUI>().targetLabel.text = (!string.IsNullOrEmpty(displayName) ? displayName : ConfigManager.GetGUIString((name == "Inventory") ? "InventoryAlt" : name));
            if (GUIManager.instance.currentOpenLabel != null && GUIManager.instance.currentOpenLabel != openLabel)
            {
                if (GUIManager.instance.currentOpenLabel.GetComponentInChildren<TweenScale>() != null)
                {
                    GUIManager.instance.currentOpenLabel.GetComponentInChildren<TweenScale>().PlayReverse();
                }
					// The displaced label is queued so it can come back when this one closes.
					GUIManager.instance.openLabelQueue.Add(GUIManager.instance.currentOpenLabel);
            }
            if (GUIManager.instance.openLabelQueue.Contains(openLabel))
            {
                GUIManager.instance.openLabelQueue.Remove(openLabel);
            }
            GUIManager.instance.currentOpenLabel = openLabel;
		 	openLabel.SetActive(true);
		}
	}
	public virtual void OnTriggerExit2D(Collider2D collider){
		if (collider.name == "Character") {
            if (GUIManager.instance.openLabelQueue.Contains(openLabel))
            {
                GUIManager.instance.openLabelQueue.Remove(openLabel);
            }
            else if (openLabel != null && GUIManager.instance.currentOpenLabel == openLabel)
            {
                GUIManager.instance.currentOpenLabel = null;
                if (openLabel.activeSelf)
                {
					// The tween may be disabled after finishing, so it is re-enabled for the
					// reverse to run.
					if (tw.enabled) {
						tw.PlayReverse();
					}else {
						tw.enabled = true;
						tw.PlayReverse();
					}
				}
			}
			charCollider = null;
		}
	}

	void UpdateTextPosition(){
		if (Camera.main == null) {return;}
		if (openLabel == null || GetComponent<Collider2D>() == null) return;
        if (!GetComponent<Collider2D>().enabled)
        {
            openLabel.SetActive(false);
        }
		if (!openLabel.gameObject.activeSelf) return;
		Vector3 collOffset = Vector3.zero;
		if (GetComponent<Collider2D>() is BoxCollider2D) {
			BoxCollider2D boxCol = (BoxCollider2D) GetComponent<Collider2D>();
			// Anchors the label at the top centre of a box collider; other collider types use the
			// transform position.
			collOffset = Vector3.up * (boxCol.offset.y + boxCol.size.y / 2);
			collOffset += Vector3.right * (boxCol.offset.x + 0);
		}

		Vector3 pos = UIIngame.GetNGUIPosFromWorldPos(transform.position + collOffset);
		openLabel.transform.position = pos;
	}

	public virtual void OnActiveInteractObjerct(bool active){

	}
}
