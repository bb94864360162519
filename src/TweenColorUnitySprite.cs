using UnityEngine;

/// <summary>
/// Tween the object's color.
/// </summary>

public class TweenColorUnitySprite : UITweener {
	public Color from = Color.white;
	public Color to = Color.white;

	/// <summary>
	/// Lookups run lazily on first get or set of value.
	/// </summary>
	bool mCached = false;
	SpriteRenderer mWidget;
	Material mMat;
	Light mLight;

	/// <summary>
	/// Convenience function that caches components and their initial values.
	/// </summary>

	void Cache ()
	{
		mCached = true;
		mWidget = GetComponent<SpriteRenderer>();

		Renderer ren = GetComponent<Renderer>();
		if (ren != null && ren != mWidget) mMat = ren.material;
		// A sprite or a material, and a light, can be present; the setter writes to each found.
		mLight = GetComponent<Light>();

		// If there is nothing to tween, look for a sprite in the children
		if (mWidget == null && mMat == null && mLight == null) mWidget = GetComponentInChildren<SpriteRenderer>();
	}

	/// <summary>
	/// Tween's current value.
	/// </summary>
	[System.Obsolete("Use 'value' instead")]
	public Color color { get { return this.value; } set { this.value = value; } }

	/// <summary>
	/// Tween's current value.
	/// </summary>

	public Color value { get {
			if (!mCached) Cache();
			// When reading, the sprite wins over the light, and the light wins over the material.
			if (mWidget != null) return mWidget.color;
			if (mLight != null) return mLight.color;
			if (mMat != null) return mMat.color;
			// Black is returned when nothing to tween was found.
			return Color.black;
		}
		set {
			if (!mCached) Cache();
			if (mWidget != null) mWidget.color = value;
			if (mMat != null) mMat.color = value;
			if (mLight != null) {
				mLight.color = value;
				// The light is switched off when its colour is near black; for example (0,0,0.005)
				// sums below 0.01.
				mLight.enabled = (value.r + value.g + value.b) > 0.01f;
			}
		} }

	/// <summary>
	/// Tween the value.
	/// </summary>

	protected override void OnUpdate (float factor, bool isFinished) { value = Color.Lerp(from, to, factor); }

	/// <summary>
	/// Start the tweening operation.
	/// </summary>

	static public TweenColorUnitySprite Begin (GameObject go, float duration, Color color)
	{
		TweenColorUnitySprite comp = UITweener.Begin<TweenColorUnitySprite>(go, duration);
		comp.from = comp.value;
		comp.to = color;

		// A zero or negative duration applies the colour at once and disables the tween.
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}

	[ContextMenu("Set 'From' to current value")]
	public override void SetStartToCurrentValue () { from = value; }

	[ContextMenu("Set 'To' to current value")]
	public override void SetEndToCurrentValue () { to = value; }

	[ContextMenu("Assume value of 'From'")]
	void SetCurrentValueToStart () { value = from; }

	[ContextMenu("Assume value of 'To'")]
	void SetCurrentValueToEnd () { value = to; }
}
