/*
 * Tweens the float color of a TintColorEffect on the same object between from and to; Begin starts
 * it from the effect's current value.
 */
using UnityEngine;

public class TweenTintColorEffect : UITweener
{
	private TintColorEffect tintColor;
	public float from = 1f;
	public float to = 1f;

	private void Awake(){
		tintColor = gameObject.GetComponent<TintColorEffect>();
	}

	public float value { 
		get{
			return tintColor.color;
		}
		set{
			tintColor.color = value;
		}
	}

	protected override void OnUpdate (float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }

	static public TweenTintColorEffect Begin (GameObject go, float duration, float tintColor)
	{
		TweenTintColorEffect comp = UITweener.Begin<TweenTintColorEffect>(go, duration);
		comp.from = comp.value;
		comp.to = tintColor;

		if (duration <= 0f)
		{
			// A zero or negative duration sets the target at once and disables the tween instead
			// of animating it.
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}

	public override void SetStartToCurrentValue () { from = value; }
	public override void SetEndToCurrentValue () { to = value; }
}
