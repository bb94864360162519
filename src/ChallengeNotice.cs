/*
 * Pop-up notice that fades in while moving from y -1000 to -1010. When its timed destruction
 * fires, it fades out and destroys its GameObject once the reverse fade ends.
 */
using UnityEngine;
using System;

public class ChallengeNotice : DestroyByTime {
	public TweenAlpha twAlpha;
	public TweenPosition twPos;

	// Use this for initialization
	void Start () {
	    base.Start();
	    twAlpha = GetComponent<TweenAlpha>();
	    twPos = GetComponent<TweenPosition>();
	    twAlpha.enabled = true;
	    twPos.enabled = true;
	    twAlpha.PlayForward();
	    twPos.from = new Vector3(0,-1000,0);
	    twPos.to = new Vector3(0,-1010,0);
	}
	
	// Update is called once per frame
	void Update () {
		base.Update();
	}

	override public void OnDestroyObject()
	{
		base.OnDestroyObject();
		twAlpha.PlayReverse();
		EventDelegate.Add(twAlpha.onFinished, delegate() {
			// The direction check means only the end of the reverse fade destroys the object.
			if (twAlpha.direction == AnimationOrTween.Direction.Reverse) Destroy(gameObject);
		});
	}
}
