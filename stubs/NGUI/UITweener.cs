// Stands in for NGUI's UITweener: the base of the tweens, run in Update on the engine's frames.
using System.Collections.Generic;
using UnityEngine;
using AnimationOrTween;

public abstract class UITweener : MonoBehaviour
{
	public enum Style { Once, PingPong }

	/// <summary>
	/// The tween whose onFinished is being called.
	/// </summary>
	static public UITweener current;

	public Style style = Style.Once;
	public AnimationCurve animationCurve;
	public bool ignoreTimeScale = true;
	public float delay = 0f;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	float mFactor = 0f;
	float mSign = 1f;
	bool mStarted = false;
	float mWait = 0f;

	public Direction direction { get { return mSign < 0f ? Direction.Reverse : Direction.Forward; } }

	/// <summary>
	/// Waits delay after the first frame of a play (from ResetToBeginning or Begin), then moves the
	/// factor by delta / duration; a Once tween that reaches its end stops and calls onFinished.
	/// The curve is art and not applied: the tween is linear.
	/// </summary>
	void Update ()
	{
		float delta = ignoreTimeScale ? RealTime.deltaTime : Time.deltaTime;
		if (!mStarted)
		{
			mStarted = true;
			mWait = delay;
		}
		if (mWait > 0f)
		{
			mWait -= delta;
			return;
		}
		mFactor += (duration > 0f ? delta / duration : 1f) * mSign;
		if (style == Style.PingPong && (mFactor > 1f || mFactor < 0f))
		{
			mFactor = mFactor > 1f ? 2f - mFactor : -mFactor;
			mSign = -mSign;
		}
		if (style == Style.Once && (mSign > 0f ? mFactor >= 1f : mFactor <= 0f))
		{
			mFactor = Mathf.Clamp(mFactor, 0f, 1f);
			Sample(mFactor, true);
			enabled = false;
			UITweener before = current;
			current = this;
			EventDelegate.Execute(onFinished);
			current = before;
		}
		else Sample(mFactor, false);
	}

	public void Sample (float factor, bool isFinished) { OnUpdate(Mathf.Clamp(factor, 0f, 1f), isFinished); }

	public void Play (bool forward = true)
	{
		mSign = forward ? 1f : -1f;
		enabled = true;
	}

	public void PlayForward () { Play(true); }

	public void PlayReverse () { Play(false); }

	/// <summary>
	/// Goes back to the start of the current direction (from forward, to in reverse); the delay
	/// applies again.
	/// </summary>
	public void ResetToBeginning ()
	{
		mStarted = false;
		mFactor = mSign < 0f ? 1f : 0f;
		Sample(mFactor, false);
	}

	protected abstract void OnUpdate (float factor, bool isFinished);

	public virtual void SetStartToCurrentValue () { }

	public virtual void SetEndToCurrentValue () { }

	/// <summary>
	/// Adds or reuses a T on go and starts it forward from the beginning, Once, over duration.
	/// </summary>
	static public T Begin<T> (GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.mStarted = false;
		comp.mFactor = 0f;
		comp.mSign = 1f;
		comp.duration = duration;
		comp.style = Style.Once;
		comp.enabled = true;
		return comp;
	}
}
