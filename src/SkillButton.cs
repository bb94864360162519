/*
 * A focusable button that crossfades between a normal and a pressed background and fades its label
 * in or out as focus changes. A selection change sets state, and the state setter calls applyState
 * to retarget and restart both alpha tweens.
 */
using LitJson;
using UnityEngine;

public class SkillButton : ButtonBase
{
	public UISprite backgroundNormal;

	public UISprite backgroundPressed;

	public TweenAlpha twnAlphaNormal;

	public TweenAlpha twnAlphaPressed;

	public float tweenDuration = 0.3f;

	public float normalScale = 0.8f;

	public EquipType equipType;

	public bool invisibleLabelWhenUnfocus = true;

	public CharWheelButtonState _state;

	private float normalAlpha = 0.6f;

	protected override void Awake()
	{
		// The children must be named BackgroundNormal and BackgroundPressed; if either is missing,
		// GetComponent is called on null and throws here.
		this.backgroundNormal = this.transform.FindChild("BackgroundNormal").GetComponent<UISprite>();
		this.backgroundPressed = this.transform.FindChild("BackgroundPressed").GetComponent<UISprite>();
		base.Awake();
		this.label = base.GetComponentInChildren<UILabel>();
		// The label starts hidden, and applyState fades it in on hover.
		this.label.alpha = 0f;
		this.widget.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
		this.twnAlphaNormal = this.backgroundNormal.gameObject.GetOrAddComponent<TweenAlpha>();
		this.twnAlphaPressed = this.backgroundPressed.gameObject.GetOrAddComponent<TweenAlpha>();
		this.twnAlphaNormal.duration = this.tweenDuration;
		this.twnAlphaPressed.duration = this.tweenDuration;
	}

	protected override void Start()
	{
		base.Start();
		this.state = CharWheelButtonState.Normal;
		this.icon.MakePixelPerfect();
	}

	public override void _render(JsonData _data)
	{
		base._render(_data);
		this.icon.MakePixelPerfect();
	}

	public CharWheelButtonState state
	{
		get
		{
			return this._state;
		}
		set
		{
			this._state = value;
			this.applyState();
		}
	}

	/// <summary>
	/// Normal fades the normal background to 0.6 and hides the pressed one, while Hovered sets them
	/// to 0 and 1. Any other state keeps the old targets but still restarts the tweens.
	/// </summary>
	public virtual void applyState()
	{
		switch (this._state)
		{
		case CharWheelButtonState.Normal:
			this.twnAlphaNormal.to = this.normalAlpha;
			this.twnAlphaPressed.to = 0f;
			if (this.invisibleLabelWhenUnfocus)
			{
				TweenAlpha.Begin(this.label.gameObject, this.twnAlphaNormal.duration, 0f);
			}
			else
			{
				this.label.alpha = 1f;
			}
			break;
		case CharWheelButtonState.Hovered:
			this.twnAlphaNormal.to = 0f;
			this.twnAlphaPressed.to = 1f;
			if (this.invisibleLabelWhenUnfocus)
			{
				TweenAlpha.Begin(this.label.gameObject, this.twnAlphaNormal.duration, 1f);
			}
			else
			{
				this.label.alpha = 1f;
			}
			break;
		}
		// Starting each tween from its current alpha lets a state change mid-fade continue
		// smoothly instead of jumping.
		this.twnAlphaNormal.from = this.twnAlphaNormal.value;
		this.twnAlphaPressed.from = this.twnAlphaPressed.value;
		this.twnAlphaNormal.ResetToBeginning();
		this.twnAlphaNormal.PlayForward();
		this.twnAlphaPressed.ResetToBeginning();
		this.twnAlphaPressed.PlayForward();
	}

	/// <summary>
	/// Being selected counts as hover here, and losing selection returns the button to Normal.
	/// </summary>
	public override void OnSelect(bool selected)
	{
		base.OnSelect(selected);
		if (selected)
		{
			this.state = CharWheelButtonState.Hovered;
		}
		else
		{
			this.state = CharWheelButtonState.Normal;
		}
	}
}
