/*
 * Places a tutorial speech bubble over a target and, for tutorial id 0, walks the player through
 * moving, jumping and dropping through a platform. Update destroys the bubble when showTime runs
 * out or the target is gone or inactive; otherwise it moves the bubble to follow the target each
 * frame. Steps show text from the tutorial's actions table. Reaching the distance goal fires
 * OnComplete once and deactivates the bubble.
 */
using LitJson;
using UnityEngine;

public class Tutorial : MonoBehaviour {
    public CutSceneScreen cutsceneScreen;

    public JsonData tutorialData;
    public UILabel tutorialText;
    public UISprite tutorialBubble;
    public Transform bubbleRotate;

    string action = null;
    public System.Action OnComplete;
    public System.Action onDestroy;

    private bool isJumpedDown = false;
    private bool isJumped= false;

    public Transform target;
    public GameObject textGroup;
    public float showTime;
    public bool isMovable;

    /// <summary>
    /// -1 means no scripted steps; only id 0 runs CheckBasicMovement.
    /// </summary>
    private int id=-1;
    // Use this for initialization
    void Start () {
        if (target != null)
        {
            SetPosition(target.position + Vector3.left * 0.5f);
        }
    }
    void OnEnable()
    {
        if (target != null)
        {
            SetPosition(target.position + Vector3.left * 0.5f);
        }

    }

    void OnDestroy()
    {
        if(onDestroy != null)
        {
            onDestroy();
            onDestroy = null;
        }
    }
	
	// Update is called once per frame
	void Update () {
        // A showTime of zero or less means no timeout. Scaled time is used, so the countdown
        // pauses with the game.
        if (showTime > 0)
        {
            showTime -= Time.deltaTime;
            if (showTime <= 0)
            {
                Destroy(gameObject);
            }
        }
        
        if(id == 0)
        {
            CheckBasicMovement();
        }

        if (target == null || !target.gameObject.activeSelf)
        {
            Destroy(gameObject);
        }
        else {
            SetPosition(target.position + Vector3.left * 0.5f);
        }
    }

    /// <summary>
    /// Distances are measured from the room's horizontal centre, width times block size over 2. For
    /// width 20 and block size 1 the centre is x = 10, so the move step ends at x ≤ 4 or x ≥ 16.
    /// </summary>
    void CheckBasicMovement()
    {
        if (action == null)
        {
            SetTutorialStep("move");
        }
        if (action.Equals("move"))
        {
            if (Mathf.Abs(Character.instance.transform.position.x - Room.instance.roomData.width * Map.blockSize / 2) >= 6)
            {
                SetTutorialStep("jump");
            }

        }
        if (action.Equals("jump"))
        {
            // The jump step ends on upward speed over 1, or at 10 from centre; isJumped then
            // enables the final check below.
            if (Character.instance.GetComponent<Rigidbody2D>().velocity.y > 1 || Mathf.Abs(Character.instance.transform.position.x - Room.instance.roomData.width * Map.blockSize / 2) >= 10)
            {
                SetTutorialStep("none");
                isJumped = true;
            }
        }

        // Between steps, standing on the FlatformTrigger layer shows the jump-down hint, until
        // that hint has been completed once.
        if (action.Equals("none") && !isJumpedDown && Character.instance.GetFlatformTrigger().gameObject.layer == LayerMask.NameToLayer("FlatformTrigger"))
        {
            SetTutorialStep("jumpDown");
        }

        if (action.Equals("jumpDown"))
        {
            // Falling with no sideways speed counts as dropping through.
            if (Character.instance.GetComponent<Rigidbody2D>().velocity.y < 0)
            {
                if (Character.instance.GetComponent<Rigidbody2D>().velocity.x == 0)
                {
                    SetTutorialStep("none");
                    isJumpedDown = true;
                }
            }
        }

        if (isJumped)
        {
            // Finishing needs 35 from centre while grounded.
            if (Mathf.Abs(Character.instance.transform.position.x - Room.instance.roomData.width * Map.blockSize / 2) >= 35 && Character.instance.isGrounded)
            {
                SetTutorialStep("none");
                if (OnComplete != null)
                    OnComplete();
                OnComplete = null;
                gameObject.SetActive(false);
            }
        }
    }

    public void SetTutorialId(int id,System.Action OnCompelte)
    {
        this.id = id;
        tutorialData = ConfigManager.cutSceneConfig["tutorial"][id];
        OnComplete = OnCompelte;
    }

    public void SetTutorialText(string text)
    {
        // Setting id to -1 stops the movement steps, so they do not replace this text.
        this.id = -1;
        tutorialText.text = text;
        textGroup.SetActive(!string.IsNullOrEmpty(text));
    }

    public void SetTutorialStep(string action)
    {
        this.action = action;
        string text = (string)tutorialData["actions"][action];
        tutorialText.text = text;
        // An empty action text hides the bubble's text group.
        textGroup.SetActive(!string.IsNullOrEmpty(text));
    }

    public void SetPosition(Vector3 worldPos) {
        // Without a BoxCollider2D the target is treated as 0.5 tall and zero wide.
        Vector2 targetSize = Vector2.up * 0.5f;
        if (target.GetComponent<Collider2D>() is BoxCollider2D)
        {
            BoxCollider2D bCol2D = (BoxCollider2D)target.GetComponent<Collider2D>();
            targetSize = bCol2D.size;
        }

        // Anchors at the target's top-left corner, on top of the 0.5 leftward shift that callers
        // already add.
        Vector2 pos = Camera.main.WorldToScreenPoint(worldPos + new Vector3(-targetSize.x/2, targetSize.y, 0));
        // Keeps the bubble on screen. Above the top edge it is pinned 0.6 bubble heights below
        // that edge and flipped vertically. Left of the screen it is moved in 0.75 bubble widths
        // and flipped horizontally.
        if (isMovable)
        {
            if (pos.y > Screen.height)
            {
                pos.y = Screen.height - tutorialBubble.height * 0.6f;
                Vector3 tempScale = bubbleRotate.localScale;
                tempScale.y = -1;
                bubbleRotate.localScale = tempScale;
            }
            else
            {
                Vector3 tempScale = bubbleRotate.localScale;
                tempScale.y = 1;
                bubbleRotate.localScale = tempScale;
            }

            if (pos.y < 0)
            {
                pos.y = 0;
            }

            if (pos.x > Screen.width)
            {
                pos.x = Screen.width;
            }

            if (pos.x < 0)
            {
                pos.x = tutorialBubble.width * 0.75f;
                Vector3 tempScale = bubbleRotate.localScale;
                tempScale.x = -1;
                bubbleRotate.localScale = tempScale;
            }
            else
            {
                Vector3 tempScale = bubbleRotate.localScale;
                tempScale.x = 1;
                bubbleRotate.localScale = tempScale;
            }
        }

        // Converts screen pixels to UI units centred on the screen, scaled by manualHeight over
        // screen height; Flexible scaling gives 1:1. With a 1920×1080 screen and manualHeight 720,
        // pixel (1440, 810) becomes (320, 180).
        float visibleWidth = GameManager.instance.uiRoot.manualHeight;
        if (GameManager.instance.uiRoot.scalingStyle == UIRoot.Scaling.Flexible)
            visibleWidth = Screen.height;
        float y = (pos.y - Screen.height/2) / Screen.height * visibleWidth;
        float x = (pos.x - Screen.width/2) / Screen.height * visibleWidth;
        transform.localPosition = new Vector3(x,y,0);
    }
}
