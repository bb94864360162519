/*
 * Switches a block between top, middle and ground looks by enabling one of three GameObject
 * groups, disabling the other two and setting the matching isTop/isMid/isGround flag. Unity's
 * OnDisable hides all three groups and clears every flag, including isActive, which only OnActive
 * sets back. OnInvulnerable and OnVulnerable switch the hitbox group off and on.
 */
using UnityEngine;
public class BlockController : MonoBehaviour {
	public GameObject[] groupTop;
	public GameObject[] groupMid;
    public GameObject[] groupGround;
	public GameObject[] groupHitBox;
	public bool isTop;
    public bool isMid;
    public bool isGround;
    public Animator anim;
    public Animator topAnim;
    public int transCount;

    public GameObject topObject;
    public bool isActive = true;
    float delayTime = 0.5f;
    // Use this for initialization
    public void Start () {
	}

	// Update is called once per frame
	public void Update () {
        
	}

    void SetKnockBack()
    {
       
    }

    void SetDie()
    {
       
        // Destroy only takes effect at the end of the frame, so transform.position is still valid
        // for the three items dropped just above the block.
        Destroy(gameObject);
        for (int i = 0; i < 3; i++)
        {
            GameManager.instance.CreateRandomItem(transform.position + Vector3.up);
        }
    }

    public void OnTop()
    {
        isGround = false;
        isMid = false;
        isTop = true;

        foreach(GameObject go in groupMid)
        {
            go.SetActive(false);
        }

        foreach (GameObject go in groupGround)
        {
            go.SetActive(false);
        }
        
        // The wanted group is enabled last, so an object listed in more than one group still ends
        // up active.
        foreach (GameObject go in groupTop)
        {
            go.SetActive(true);
        }
    }
    public void OnMid()
    {
        isTop = false;
        isGround = false;
        isMid = true;

        foreach (GameObject go in groupTop)
        {
            go.SetActive(false);
        }

        foreach (GameObject go in groupGround)
        {
            go.SetActive(false);
        }

        foreach (GameObject go in groupMid)
        {
            go.SetActive(true);
        }
    }
    public void OnGround()
    {
        isMid = false;
        isTop = false;
        isGround = true;


        foreach (GameObject go in groupTop)
        {
            go.SetActive(false);
        }

        foreach (GameObject go in groupMid)
        {
            go.SetActive(false);
        }

        foreach (GameObject go in groupGround)
        {
            go.SetActive(true);
        }
    }

    /// <summary>
    /// Runs when this component or its GameObject is disabled, leaving the block with no appearance
    /// flag set.
    /// </summary>
    public void OnDisable()
    {
        isMid = false;
        isTop = false;
        isGround = false;
        isActive = false;

        foreach (GameObject go in groupTop)
        {
            go.SetActive(false);
        }

        foreach (GameObject go in groupMid)
        {
            go.SetActive(false);
        }

        foreach (GameObject go in groupGround)
        {
            go.SetActive(false);
        }
    }

    public void OnActive()
    {
        isActive = true;
    }

    public void OnInvulnerable()
    {
        // Disabling these objects removes the hitboxes until OnVulnerable enables them again.
        foreach (GameObject go in groupHitBox)
        {
            go.SetActive(false);
        }
    }

    public void OnVulnerable()
    {
        foreach (GameObject go in groupHitBox)
        {
            go.SetActive(true);
        }
    }
}
