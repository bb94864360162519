/*
 * Door the player opens by holding the interact input near it. When an object named "Character"
 * enters its trigger, it creates or reshows a prompt label with a circular progress bar. Holding
 * interact locks the character controller and fills the bar over maxDuration seconds of unscaled
 * time. Releasing early resets the bar, and reaching full hides the door, disables the collider
 * and shrinks the prompt away. Each press raises the controller lock count once, and release or
 * completion must lower it once.
 */
using UnityEngine;

public class ToyPrison : MonoBehaviour
{
    public float maxDuration = 10;

    public SpriteRenderer doorSprite;
    public SpriteRenderer bodySprite;

    public bool isClosed = true;
    public GameObject openLabelPref;
    public GameObject openLabel;

    UISprite progressBar;
    float currentDuration = 0;
    bool isPressing = false;
    TweenScale tw;

    // Use this for initialization
    void Start()
    {
        SetStatus(isClosed);
    }

    /// <summary>
    /// A closed prison has its collider off and its door shown. An open one has the collider on and
    /// no door.
    /// </summary>
    public void SetStatus(bool isClosed)
    {
        this.isClosed = isClosed;

        GetComponent<Collider2D>().enabled = !isClosed;
        doorSprite.gameObject.SetActive(isClosed);
    }

    protected virtual void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.name == "Character")
        {
            //Create InvestigateLabel
            if (openLabel == null)
            {
                GameObject temp = (GameObject)Instantiate(openLabelPref);
                openLabel = temp;
				openLabel.GetComponent<InputGUI>().keyCode = KeyManager.getKeyValue("Interact");
                openLabel.transform.parent = UIIngame.instance.bottomLeft;
                openLabel.transform.localScale = Vector3.one;

                progressBar = openLabel.GetComponent<InputGUI>().circleSprite;
                progressBar.type = UISprite.Type.Filled;
                progressBar.fillAmount = 0;
                // The bar is a filled sprite that starts at 0 and grows as the hold progresses.
                progressBar.invert = true;

                tw = openLabel.GetComponentInChildren<TweenScale>();

                // When the shrink tween finishes, the label is hidden. It gives up the
                // current-label slot only if it still holds it, so a label that has since taken
                // over is left alone.
                EventDelegate.Add(tw.onFinished, delegate
                {
                    if (tw.direction == AnimationOrTween.Direction.Reverse)
                    {
                        openLabel.SetActive(false);

                        if (GUIManager.instance.currentOpenLabel == openLabel)
                        {
                            GUIManager.instance.currentOpenLabel = null;
                        }
                    }
                });

                UpdateTextPosition();
            }
            else
            {
                openLabel.SetActive(true);
                tw.PlayForward();
            }

            // Only the label held in currentOpenLabel reacts to input in Update, so the most
            // recently entered prompt wins.
            GUIManager.instance.currentOpenLabel = openLabel;
        }
    }

    protected virtual void OnTriggerExit2D(Collider2D collider)
    {
        if (collider.name == "Character")
        {
            tw.PlayReverse();
        }
    }

    void UpdateTextPosition()
    {
        // Places the label at the top edge of a box collider, converted to NGUI space. For other
        // collider types it uses the object's own position.
        if (Camera.main == null)
        {
            return;
        }

        if (openLabel == null)
        {
            return;
        }

        if (!openLabel.gameObject.activeSelf)
        {
            return;
        }

        Vector3 colliderTopCornerPosition = Vector3.zero;

        if (GetComponent<Collider2D>() is BoxCollider2D)
        {
            BoxCollider2D boxCollider2D = (BoxCollider2D)GetComponent<Collider2D>();
            // Example: offset y 0.5 and size y 2 place the label 0.5 + 1 = 1.5 units above the
            // transform.
            colliderTopCornerPosition = Vector3.up * (boxCollider2D.offset.y + boxCollider2D.size.y / 2);
        }

        Vector3 nguiPosition = UIIngame.GetNGUIPosFromWorldPos(transform.position + colliderTopCornerPosition);

        openLabel.transform.position = nguiPosition;
    }

    // Update is called once per frame
    void Update()
    {
        UpdateTextPosition();
        // Input is handled only while the collider exists, the label is showing and it is the
        // current label.
        if (GetComponent<Collider2D>() != null && openLabel != null && openLabel.activeSelf &&
            openLabel == GUIManager.instance.currentOpenLabel)
        {
            if (KeyManager.GetButtonDown("Interact") || 
                (Joystick_button.instance !=null && Joystick_button.instance.Joystick_action) )
            {
                // ClearInput plus a raised lock count stop the character's input for as long as
                // the hold lasts.
                isPressing = true;
                CharController.instance.ClearInput();
                CharController.instance.IncreaseLockControllerCount();
            }

            // Releasing before completion lowers the lock and resets progress to 0.
            if (KeyManager.GetButtonUp("Interact") && isPressing)
            {
                isPressing = false;
                CharController.instance.DecreaseLockControllerCount();
                currentDuration = 0;
                progressBar.fillAmount = 0;
            }
        }

        if (progressBar != null && isPressing)
        {
            if (currentDuration < maxDuration)
            {
                // Example: with maxDuration 10, a 2.5 s hold gives a fillAmount of 0.25.
                currentDuration += RealTime.deltaTime;
            }

            progressBar.fillAmount = currentDuration / maxDuration;

            // Completion disables the collider so the Update input block no longer runs.
            // Pressing ends here, so this branch runs once and lowers the lock count once.
            if (progressBar.fillAmount >= 1)
            {
                isPressing = false;
                GetComponent<Collider2D>().enabled = false;
                tw.PlayReverse();
                doorSprite.gameObject.SetActive(false);

                CharController.instance.DecreaseLockControllerCount();
            }
        }
    }
}
