// Stands in for NGUI's tweens TweenAlpha, TweenScale, TweenPosition, TweenRotation, TweenWidth, TweenHeight and TweenVolume.
using UnityEngine;

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;
	UIRect mRect;

	/// <summary>
	/// The alpha of the UIRect on this object, else in its children; 1 if there is none.
	/// </summary>
	public float value
	{
		get { return rect != null ? rect.alpha : 1f; }
		set { if (rect != null) rect.alpha = value; }
	}

	UIRect rect
	{
		get
		{
			if (mRect == null) mRect = GetComponent<UIRect>();
			if (mRect == null) mRect = GetComponentInChildren<UIRect>();
			return mRect;
		}
	}

	protected override void OnUpdate (float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }

	static public TweenAlpha Begin (GameObject go, float duration, float alpha)
	{
		TweenAlpha comp = UITweener.Begin<TweenAlpha>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

	protected override void OnUpdate (float factor, bool isFinished) { value = Vector3.Lerp(from, to, factor); }

	static public TweenScale Begin (GameObject go, float duration, Vector3 scale)
	{
		TweenScale comp = UITweener.Begin<TweenScale>(go, duration);
		comp.from = comp.value;
		comp.to = scale;
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	public Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }

	protected override void OnUpdate (float factor, bool isFinished) { value = Vector3.Lerp(from, to, factor); }

	static public TweenPosition Begin (GameObject go, float duration, Vector3 pos)
	{
		TweenPosition comp = UITweener.Begin<TweenPosition>(go, duration);
		comp.from = comp.value;
		comp.to = pos;
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}

public class TweenRotation : UITweener
{
	/// <summary>
	/// Euler angles, lerped as numbers: 0 to 360 is a full turn.
	/// </summary>
	public Vector3 from;
	public Vector3 to;

	public Quaternion value { get { return transform.localRotation; } set { transform.localRotation = value; } }

	protected override void OnUpdate (float factor, bool isFinished) { value = Quaternion.Euler(Vector3.Lerp(from, to, factor)); }

	static public TweenRotation Begin (GameObject go, float duration, Quaternion rot)
	{
		TweenRotation comp = UITweener.Begin<TweenRotation>(go, duration);
		comp.from = comp.value.eulerAngles;
		comp.to = rot.eulerAngles;
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}

public class TweenWidth : UITweener
{
	public int from = 100;
	public int to = 100;

	public int value { get { return GetComponent<UIWidget>().width; } set { GetComponent<UIWidget>().width = value; } }

	protected override void OnUpdate (float factor, bool isFinished) { value = Mathf.RoundToInt(Mathf.Lerp(from, to, factor)); }
}

public class TweenHeight : UITweener
{
	public int from = 100;
	public int to = 100;

	protected override void OnUpdate (float factor, bool isFinished) { GetComponent<UIWidget>().height = Mathf.RoundToInt(Mathf.Lerp(from, to, factor)); }
}

public class TweenVolume : UITweener
{
	public float from = 1f;
	public float to = 1f;

	public float value { get { return GetComponent<AudioSource>().volume; } set { GetComponent<AudioSource>().volume = value; } }

	/// <summary>
	/// Only sets the volume; NGUI's TweenVolume also turns the AudioSource off while its volume is
	/// near zero.
	/// </summary>
	protected override void OnUpdate (float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }

	static public TweenVolume Begin (GameObject go, float duration, float targetVolume)
	{
		TweenVolume comp = UITweener.Begin<TweenVolume>(go, duration);
		comp.from = comp.value;
		comp.to = targetVolume;
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}

	/// <summary>
	/// The game's form: fades from from to to (from 0 to 1 as a clip starts).
	/// </summary>
	static public TweenVolume Begin (GameObject go, float duration, float from, float to)
	{
		TweenVolume comp = Begin(go, duration, to);
		comp.from = from;
		return comp;
	}
}
