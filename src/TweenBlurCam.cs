/*
 * Tweens the aperture of the DepthOfFieldScatter on the same object, so a camera blur can ramp
 * between from and to.
 */
using UnityEngine;

public class TweenBlurCam : UITweener
{
	private DepthOfFieldScatter depth;
	public float from = 1f;
	public float to = 1f;

	private void Awake(){
		// Fetched once; value reads and writes through depth, so the component must be on this
		// object.
		depth = gameObject.GetComponent<DepthOfFieldScatter>();
	}

	public float value { 
		get{
			return depth.aperture;
		}
		set{
			depth.aperture = value;
		}
	}

	protected override void OnUpdate (float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }

	static public TweenBlurCam Begin (GameObject go, float duration, float aperture)
	{
		TweenBlurCam comp = UITweener.Begin<TweenBlurCam>(go, duration);
		comp.from = comp.value;
		comp.to = aperture;

		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}

	public override void SetStartToCurrentValue () { from = value; }
	public override void SetEndToCurrentValue () { to = value; }
}
