/*
 * Wing part of the boss that flashes when hit and, on death, tells its BattleShip to leave the
 * current stage. SetKnockBack starts a one-second timer that Update runs down through
 * UpdateKnockBack.
 */
using UnityEngine;

public class BattleShipWings : MonoBehaviour
{
    public BattleShip battleShip;
    public Animator animator;
    private float knockingBackTime = 0f;
    public Renderer[] renderers;
    protected Color defaultColor = Color.white;

	// Use this for initialization
	void Start ()
    {
	}
	
	// Update is called once per frame
	void Update ()
    {
        if (knockingBackTime > 0f)
            UpdateKnockBack();
	}

    public void SetKnockBack(Vector3 position)
    {
        // Each hit restarts the flash at a full second; the position argument is not used.
        knockingBackTime = 1f;
    }

    private void UpdateKnockBack()
    {
        knockingBackTime -= Time.deltaTime;
        if (knockingBackTime > 0f)
        {
            // The colour alternates every 0.2 s. With 0.9 s left, floor(4.5)=4 is even, giving
            // red; with 0.7 s left, floor(3.5)=3 is odd, giving the default colour.
            Color c = Mathf.FloorToInt(knockingBackTime / 0.2f) % 2 == 1 ? defaultColor : Color.red;
            foreach (Renderer renderer in renderers)
            {
                if (renderer == null)
                    continue;
                renderer.material.color = c;
            }
        }
        else
        {
            // When the timer runs out, the last frame restores the default colour.
            foreach (Renderer renderer in renderers)
            {
                if (renderer == null)
                    continue;
                renderer.material.color = defaultColor;
            }
        }
    }

    public void SetDie()
    {
        Destroy(GetComponent<Collider>());
        Destroy(gameObject);

        // Destroy takes effect at the end of the frame, so this call still runs and moves the boss
        // to its next stage.
        battleShip.OnWingsDestroyed();
    }
}
