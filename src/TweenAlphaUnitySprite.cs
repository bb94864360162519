/*
 * Fades a sprite by tweening the alpha of a SpriteRenderer found on the object or, failing that,
 * in its children, with Begin as the entry point from code.
 */
using UnityEngine;

/// <summary>
/// Tween the object's alpha.
/// </summary>

public class TweenAlphaUnitySprite : UITweener
{
	private SpriteRenderer _spriteRenderer;
	[Range(0f, 1f)] public float from = 1f;
	[Range(0f, 1f)] public float to = 1f;

	/// <summary>
	/// Convenience function that returns the spriteRenderer.
	/// </summary>

	public SpriteRenderer spriteRenderer { get
		{
			
			// Looked up lazily and kept: first the object's own SpriteRenderer, then the first one
			// in its children. If neither exists it stays null and is searched for again on the
			// next read.
			if (_spriteRenderer == null)
			{
				_spriteRenderer = GetComponent<SpriteRenderer>();
			}
			if (_spriteRenderer == null)
			{
				_spriteRenderer = GetComponentInChildren<SpriteRenderer>();
			}
			return _spriteRenderer;
			
		}
		set { }
	}

	/// <summary>
	/// Tween's current value.
	/// </summary>

	public float value { get
		{
			
			if (spriteRenderer == null) {
				spriteRenderer = GetComponent<SpriteRenderer>();
				if(spriteRenderer == null) {
					spriteRenderer = GetComponentInChildren<SpriteRenderer>();
				}
			}


			// With no SpriteRenderer anywhere under the object, this throws
			// NullReferenceException.
			return spriteRenderer.color.a;
			
			
			
		}
		set {
			Color tempColor = spriteRenderer.color;
			tempColor.a = value;
			spriteRenderer.color = tempColor;
		}
	}

	/// <summary>
	/// Tween the value.
	/// </summary>

	protected override void OnUpdate (float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }

	/// <summary>
	/// Start the tweening operation.
	/// </summary>

	static public TweenAlphaUnitySprite Begin (GameObject go, float duration, float alpha)
	{
		TweenAlphaUnitySprite comp = UITweener.Begin<TweenAlphaUnitySprite>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;

		// A zero or negative duration applies the target alpha at once and disables the tween.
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
