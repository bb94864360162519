/*
 * Runs a hold-to-complete interaction on a world object. When the collider named "Character"
 * enters the trigger, a prompt label is built once from openLabelPref and made GUIManager's
 * current label, and any other current label is shrunk away and queued. Each frame Update places
 * the label. While this label is current and the character is grounded, Interact starts a hold and
 * locks the controller; currentDuration then counts up while the progress bar drains from 1 to 0,
 * and at 0 OnInteractedObjerct finishes the object. Each path that ends a hold (release, trigger
 * exit, completion, destroy) removes one lock and clears isPressing, so later paths find nothing
 * to undo. Subclasses hook OnStartInteract, OnStopInteract and OnInteractedObjerct.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InteractObject : MonoBehaviour
{
    public string displayName;
    public Transform preInteractGroup;
    public Transform aftInteractGroup;
    public GameObject openLabelPref;
    public GameObject openLabel;
    public Transform openLabelPos;

    /// <summary>
    /// Seconds of holding needed; sets how fast the progress bar drains.
    /// </summary>
    public float interactTime = 10f;
    /// <summary>
    /// Taken from the label's InputGUI in Update, so it stays null until the first Update after the
    /// label exists.
    /// </summary>
    private UISprite progressBar;
    /// <summary>
    /// Seconds held so far; set back to 0 whenever a hold ends without completing.
    /// </summary>
    protected float currentDuration;
    private bool isPressing;
    public bool isInteracted;

    /// <summary>
    /// Set on trigger entry and cleared on exit; non-null means the character is inside the
    /// trigger.
    /// </summary>
    private Collider2D charCollider;
    /// <summary>
    /// Scale tween on the label; when a reverse run finishes, the handler added at creation
    /// deactivates the label.
    /// </summary>
    private TweenScale tw;

    public virtual void Start()
    {
        SetStatus(isInteracted);
    }

    /// <summary>
    /// Puts the object in its before or after state; the trigger collider is on only before, so a
    /// finished object ignores the character.
    /// </summary>
    public void SetStatus(bool isInteracted)
    {
        this.isInteracted = isInteracted;
        GetComponent<Collider2D>().enabled = !isInteracted;
        aftInteractGroup.gameObject.SetActive(isInteracted);
        preInteractGroup.gameObject.SetActive(!isInteracted);
        // Progress is reset only when returning to the before state and the bar is already known,
        // which on the Start call it is not.
        if (isInteracted || progressBar == null) return;
        currentDuration = 0f;
        progressBar.fillAmount = 1f;
    }

    protected virtual void OnTriggerEnter2D(Collider2D collider)
    {
        // Only a collider named exactly "Character" counts; anything else entering the trigger is
        // ignored.
        if (collider.name == "Character")
        {
            charCollider = collider;
            // The label is built once and kept, so later entries only reshow it and replay its
            // tween from the start.
            if (openLabel == null)
            {
                openLabel = (GameObject)GameObject.Instantiate(openLabelPref);
                openLabel.GetComponent<InputGUI>().keyCode = KeyManager.getKeyValue("Interact");
                openLabel.transform.parent = UIIngame.instance.bottomLeft;
                openLabel.transform.localScale = Vector3.one;
                openLabel.GetComponent<InputGUI>().isFilledButton = true;
                tw = openLabel.GetComponentInChildren<TweenScale>();
                // Hides the label only after its shrink (reverse) tween completes, so dismissed
                // prompts animate out first.
                EventDelegate.Add(tw.onFinished, delegate ()
               {
                   if(tw.direction == AnimationOrTween.Direction.Reverse)
                       openLabel.SetActive(false);
               });

                UpdateTextPosition(openLabelPos);

            }
            else
            {
                openLabel.SetActive(true);
                tw.ResetToBeginning();
                tw.PlayForward();
            }
            // Uses displayName when set, otherwise the GameObject's name.
            openLabel.GetComponent<InputGUI>().targetLabel.text = !string.IsNullOrEmpty(displayName) ? displayName : this.gameObject.name;
            
            // Another object's prompt is showing: shrink it and queue it, so only one prompt is
            // current at a time.
            if (GUIManager.instance.currentOpenLabel != null && GUIManager.instance.currentOpenLabel != openLabel) 
            {
                if (GUIManager.instance.currentOpenLabel.GetComponentInChildren<TweenScale>() != null)
                {
                    GUIManager.instance.currentOpenLabel.GetComponentInChildren<TweenScale>().PlayReverse();
                }
                   
                GUIManager.instance.openLabelQueue.Add(GUIManager.instance.currentOpenLabel);
            }
            
            
            // Drops this label from the queue in case an earlier entry queued it, so it is never
            // both current and queued.
            if(GUIManager.instance.openLabelQueue.Contains(openLabel))
                GUIManager.instance.openLabelQueue.Remove(openLabel);
            GUIManager.instance.currentOpenLabel = openLabel;
            openLabel.SetActive(true);
        }
    }

    protected virtual void OnTriggerExit2D(Collider2D collider)
    {
        if (collider.name == "Character")
        {
            // A queued label was already shrunk by whatever replaced it, so leaving only dequeues
            // it; only the current label is cleared and shrunk here.
            if(GUIManager.instance.openLabelQueue.Contains(openLabel))
                GUIManager.instance.openLabelQueue.Remove(openLabel);
            else if ( GUIManager.instance.currentOpenLabel == openLabel)
            {
                GUIManager.instance.currentOpenLabel = null;
                if (openLabel.activeSelf)
                {
                    if (tw.enabled)
                    {
                        tw.PlayReverse();
                    }
                    else
                    {
                        tw.enabled = true;
                        tw.PlayReverse();
                    }
                }
                
            }
            charCollider = null;
            // Leaving mid-hold cancels it like a release (animator flag off, one lock removed,
            // progress reset), but OnStopInteract is not called.
            if (isPressing)
            {
                isPressing = false;
                // Objects whose name contains "DiaryPage" drive the "active2" animator flag; all
                // others drive "activeDoor".
                if (this.gameObject.name.Contains("DiaryPage"))
                {
                    Character.instance.animator.SetBool("active2", isPressing);
                }
                else
                {
                    Character.instance.animator.SetBool("activeDoor", isPressing);
                }
                CharController.instance.DecreaseLockControllerCount();
                currentDuration = 0;
                progressBar.fillAmount = 1f;
            }
        }
    }

    public void UpdateTextPosition(Transform trans)
    {
        if (Camera.main == null) // camera miss
        {
            return;
        }
        if (openLabel == null) // not create label_Press_Get_Item
        {
            return;
        }
        if (!openLabel.gameObject.activeSelf) // open when press_Get_Item appear in canvas
        {
            return;
        }

        //position of label_Press_Get_Item
        Vector3 offset = Vector3.zero;
        // For a BoxCollider2D the anchor sits on its top edge: offset.y plus half its height above
        // the transform.
        if (GetComponent<Collider2D>() is BoxCollider2D)
        {
            BoxCollider2D boxCollider = (BoxCollider2D)GetComponent<Collider2D>();
            offset = Vector3.up * (boxCollider.offset.y + boxCollider.size.y / 2f);
        }
        Vector3 vecPos = UIIngame.GetNGUIPosFromWorldPos(transform.position + offset);
        openLabel.transform.position = vecPos;

        // Projects trans (openLabelPos for the callers here) to screen pixels, then rescales into
        // UI units by height / Screen.height.
        Vector2 WorldToScreenPoint = Camera.main.WorldToScreenPoint(trans.position);
        float height = GameManager.instance.uiRoot.manualHeight;
        // PixelPerfect UI works in real pixels, so the scale factor becomes 1.
        if (GameManager.instance.uiRoot.scalingStyle == UIRoot.Scaling.PixelPerfect)
        {
            height = Screen.height;
        }

        // Both axes divide by Screen.height, so one scale factor serves x and y, and z holds the
        // vertical coordinate lifted 110 units. Example: Screen.height 1080, manualHeight 720 and
        // screen y 540 give 540 / 1080 * 720 + 110 = 470, under the cap of 720 - 80 = 640.
        float z = (WorldToScreenPoint.y / Screen.height) * height + 110;
        float x = (WorldToScreenPoint.x / Screen.height) * height + 0;

        // Keeps the label at least 80 units below the top of the UI height.
        if (z > height - 80)
            z = height - 80;
        openLabel.transform.localPosition = new Vector3(x, z, 0);
    }

    public virtual void Update()
    {
        // Fetches the progress sprite on the first frame the label exists and starts it full.
        if (progressBar == null && openLabel != null)
        {
            progressBar = openLabel.GetComponent<InputGUI>().progressSprite;
            if (progressBar != null)
                progressBar.fillAmount = 1f;
        }
        UpdateTextPosition(openLabelPos);
        // A character collider switched off while inside sends no exit, so the exit is run here
        // and the frame ends.
        if (charCollider != null && !charCollider.enabled)
        {
            OnTriggerExit2D(charCollider);
            return;
        }
        // Input counts only while this object's label is shown and current, and the character is
        // on the ground.
        if (GetComponent<Collider2D>() != null
            && openLabel != null
            && openLabel.activeSelf
            && openLabel == GUIManager.instance.currentOpenLabel && Character.instance.isGrounded)
        {
             // Because && binds tighter than ||, the joystick action starts a hold even while
             // CharController.lockController is set; the key path needs it clear.
             if (!CharController.lockController && KeyManager.GetButtonDown("Interact")
                || Joystick_button.instance != null && Joystick_button.instance.Joystick_action)
            {
                if (Character.instance.croughing) // cc khi dung tren 1 vat the nao do nhan R
                {
                    CharController.instance.character.SetMoveDown(false);
                    CharController.instance.character.Crough(false);
                    CharController.instance.vAxis = 0;
                }
                // OnStartInteract runs before isPressing is set; input is then cleared and one
                // lock added so the character stays still for the hold.
                OnStartInteract();
                isPressing = true;
                if (this.gameObject.name.Contains("DiaryPage"))
                {
                    Character.instance.animator.SetBool("active2", isPressing);
                }
                else
                {
                    Character.instance.animator.SetBool("activeDoor", isPressing);
                }
                CharController.instance.ClearInput();
                CharController.instance.IncreaseLockControllerCount();
            }
            // Releasing Interact early cancels the hold: OnStopInteract runs, the lock is removed
            // and the bar returns to full.
            if (KeyManager.GetButtonUp("Interact") && isPressing)
            {
                OnStopInteract();
                isPressing = false;
                if (this.gameObject.name.Contains("DiaryPage"))
                {
                    Character.instance.animator.SetBool("active2", isPressing);
                }
                else
                {
                    Character.instance.animator.SetBool("activeDoor", isPressing);
                }
                CharController.instance.DecreaseLockControllerCount();
                currentDuration = 0;
                progressBar.fillAmount = 1f;
            }
        }
        if (progressBar != null)
        {
            if (isPressing)
            {
                // currentDuration stops growing at interactTime but can pass it by one frame's
                // delta, so the fill may dip just under 0, which the <= 0 test covers. Example:
                // interactTime 10 with 2.5 s held gives 1 - 2.5 / 10 = 0.75.
                if (currentDuration < interactTime)
                {
                    currentDuration += RealTime.deltaTime;
                }
                progressBar.fillAmount = 1f - currentDuration / interactTime;
                if (progressBar.fillAmount <= 0)
                {
                    // Completion never runs for an object whose trigger is already off.
                    if (!GetComponent<Collider2D>().enabled) return;
                    // With the character still inside, the exit path hides the prompt and removes
                    // the lock first, leaving isPressing false; otherwise OnInteractedObjerct
                    // removes the lock itself.
                    if (charCollider != null)
                    {
                        OnTriggerExit2D(charCollider);
                    }

                    OnInteractedObjerct(true);
                }
            }
        }
    }

    /// <summary>
    /// Completes the object: hides the prompt, turns off the trigger, swaps the visual groups and
    /// drops the hold's controller lock if it is still held.
    /// </summary>
    public virtual void OnInteractedObjerct(bool interact)
    {
        tw.PlayReverse();
        // Captured before clearing so the lock is removed only if no earlier path, such as the
        // exit run just before completion, already removed it.
        bool wasPressing = isPressing;
        isPressing = false;
        GetComponent<Collider2D>().enabled = false;
        if (this.gameObject.name.Contains("DiaryPage"))
        {
            Character.instance.animator.SetBool("active2", isPressing);
        }
        else
        {
            Character.instance.animator.SetBool("activeDoor", isPressing);
        }
        // The same swap as SetStatus(true), done directly, leaving currentDuration as it is.
        isInteracted = true;
        aftInteractGroup.gameObject.SetActive(true);
        preInteractGroup.gameObject.SetActive(false);
        if (wasPressing)
            CharController.instance.DecreaseLockControllerCount();
    }

    /// <summary>
    /// Hooks for subclasses: OnStartInteract runs when a hold begins, OnStopInteract only on an
    /// early key release, not on trigger exit or completion.
    /// </summary>
    public virtual void OnStartInteract()
    {
    }

    public virtual void OnStopInteract()
    {
    }

    /// <summary>
    /// Destroying the object drops one controller lock if a hold was under way.
    /// </summary>
    void OnDestroy()
    {
        if (Character.instance == null) return;
        if (isPressing)
            CharController.instance.DecreaseLockControllerCount();
        // The flag for this object's kind is cleared whether or not a hold was under way.
        if (this.gameObject.name.Contains("DiaryPage"))
        {
            Character.instance.animator.SetBool("active2", false);
        }
        else
        {
            Character.instance.animator.SetBool("activeDoor", false);
        }
        if (openLabel != null)
        {
            // The label was created by this object, so it is destroyed with it.
            Destroy(openLabel);
        }
    }
}
