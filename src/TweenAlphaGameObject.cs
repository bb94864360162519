/*
 * Fades an object by tweening the alpha of its Renderer material between from and to, with Begin
 * as the entry point from code.
 */
using UnityEngine;

/// <summary>
/// Tween the object's alpha.
/// </summary>

public class TweenAlphaGameObject : UITweener
{
	[Range(0f, 1f)] public float from = 1f;
	[Range(0f, 1f)] public float to = 1f;

	/// <summary>
	/// Tween's current value.
	/// </summary>

	public float value { get
		{
			
			return gameObject.GetComponent<Renderer>().material.color.a;
			
		}
		set {
			// Color is a struct, so the alpha is changed on a copy that is then assigned back.
			Color tempColor = gameObject.GetComponent<Renderer>().material.color;
			tempColor.a = value;
			gameObject.GetComponent<Renderer>().material.color = tempColor;
		}
	}

	/// <summary>
	/// Tween the value.
	/// </summary>

	protected override void OnUpdate (float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }

	/// <summary>
	/// Start the tweening operation.
	/// </summary>

	static public TweenAlphaGameObject Begin (GameObject go, float duration, float alpha)
	{
		TweenAlphaGameObject comp = UITweener.Begin<TweenAlphaGameObject>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;

		// A zero or negative duration jumps straight to the target alpha and leaves the tween
		// disabled; for example, Begin(go, 0, 0) hides the object at once.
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
