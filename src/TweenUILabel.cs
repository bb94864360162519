/*
 * Reveals a string one character at a time in a UILabel. The tweened value is a character count,
 * and each step shows the first that many characters of text.
 */
using UnityEngine;

public class TweenUILabel : UITweener
{
	public int from;
	public int to;

	bool mCached = false;
	UILabel mWidget;
	Material mMat;
	Light mLight;
	public string text;
	int length; 

	/// <summary>
	/// Convenience function that caches components and their initial values.
	/// </summary>

	void Cache ()
	{
		mCached = true;
		mWidget = GetComponent<UILabel>();
		
		Renderer ren = GetComponent<Renderer>();
		if (ren != null) mMat = ren.material;
		mLight = GetComponent<Light>();
		
		// If there is nothing to tween, look for a label in the children
		if (mWidget == null && mMat == null && mLight == null) mWidget = GetComponentInChildren<UILabel>();
	}

	public float value { get{
			
			if (mWidget == null) {
				mWidget = gameObject.GetComponent<UILabel>();
				if(mWidget == null) {
					mWidget = gameObject.GetComponentInChildren<UILabel>();
				}
			}
			
			
			// Reading gives the label's current text length, so Begin starts from however many
			// characters are already shown.
			return mWidget.text.Length;
			
			
			
		}
		set {
			
			if (mWidget == null) {
				mWidget = gameObject.GetComponent<UILabel>();
				if(mWidget == null) {
					mWidget = gameObject.GetComponentInChildren<UILabel>();
				}
			}
			// The float cast truncates. With text "HELLO", from 0, to 5 and factor 0.5, Lerp gives
			// 2.5, so length is 2 and the label shows "HE". text must be set and length must stay
			// within 0..text.Length, or Substring throws.
			length = (int)value;
			mWidget.text = text.Substring(0,length);

		}
	}

	/// <summary>
	/// Tween the value.
	/// </summary>

	protected override void OnUpdate (float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }

	/// <summary>
	/// Start the tweening operation.
	/// </summary>

	static public TweenUILabel Begin (GameObject go, float duration, int to)
	{
		TweenUILabel comp = UITweener.Begin<TweenUILabel>(go, duration);
		comp.from = (int)comp.value;
		comp.to = to;
		
		// A zero or negative duration shows the final prefix at once and disables the tween.
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}

	[ContextMenu("Set 'From' to current value")]
	public override void SetStartToCurrentValue () { from = (int)value; }
	
	[ContextMenu("Set 'To' to current value")]
	public override void SetEndToCurrentValue () { to = (int)value; }
	
	[ContextMenu("Assume value of 'From'")]
	void SetCurrentValueToStart () { value = from; }
	
	[ContextMenu("Assume value of 'To'")]
	void SetCurrentValueToEnd () { value = to; }
}
