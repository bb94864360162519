/*
 * Beam that waits prepareTime with its collider off, then grows through TweenScale with the
 * collider on for liveTime, then shrinks back with the collider off. StopFinishBeam destroys the
 * beam only while the tween runs in reverse, so calling it at the end of the grow phase leaves the
 * beam in place.
 */
using UnityEngine;

public class LazerBeam : MonoBehaviour
{
    public float prepareTime = 1f;
    public float liveTime = 3f;

	// Use this for initialization
	void Start ()
    {
        GetComponent<Collider2D>().enabled = false;
	}
	
	// Update is called once per frame
	void Update ()
    {
	    // The timers run one after the other; liveTime starts counting only once prepareTime has
	    // reached zero.
	    if (prepareTime > 0f)
        {
            prepareTime -= Time.deltaTime;
            if (prepareTime <= 0f)
            {
                GetComponent<TweenScale>().PlayForward();
                GetComponent<Collider2D>().enabled = true;
            }
        }
        else if (liveTime > 0f)
        {
            liveTime -= Time.deltaTime;
            if (liveTime <= 0f)
            {
                StartFinishBeam();
            }
        }
	}

    private void StartFinishBeam()
    {
        GetComponent<Collider2D>().enabled = false;
        GetComponent<TweenScale>().PlayReverse();
    }

    public void StopFinishBeam()
    {
        if (GetComponent<TweenScale>().direction == AnimationOrTween.Direction.Reverse)
        {
            Destroy(gameObject);
        }
    }
}
