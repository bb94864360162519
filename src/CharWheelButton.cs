/*
 * Wheel button that cross-fades a normal and a pressed background and tweens its width between a
 * reduced and a full size. Awake locates the child sprites, records the widget's width as the full
 * hovered width, and creates tweens for both alphas and the width. Setting state reruns all three
 * tweens toward that state's targets. OnSelect flips the state between Hovered and Normal.
 */
using UnityEngine;

// this form is state based
// 1. normal : unselected state
// 2. hovered : selected state

public class CharWheelButton : ButtonBase {

    public UISprite backgroundNormal;
    public UISprite backgroundPressed;

    public TweenAlpha twnAlphaNormal;
    public TweenAlpha twnAlphaPressed;
    public TweenWidth twnWidth;

    protected override void Awake() {
        // Children named BackgroundNormal and BackgroundPressed, each holding a UISprite, must
        // exist, or Awake fails here.
        backgroundNormal = transform.FindChild("BackgroundNormal").GetComponent<UISprite>();
        backgroundPressed = transform.FindChild("BackgroundPressed").GetComponent<UISprite>();
        base.Awake();

        if (label == null) label = GetComponentInChildren<UILabel>();
        // The label starts invisible; applyState later fades it or makes it opaque.
        if (label) label.alpha = 0f;

        pressedWidth = widget.width;
        // For example, a 200 px wide widget with normalScale 0.8 gives normalWidth 160.
        normalWidth = (int)(pressedWidth * normalScale);

        // Height follows width, so the width tween scales the whole button proportionally.
        widget.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;

        // init tween anim
        twnAlphaNormal = backgroundNormal.gameObject.GetOrAddComponent<TweenAlpha>();
        twnAlphaPressed = backgroundPressed.gameObject.GetOrAddComponent<TweenAlpha>();
        twnWidth = this.gameObject.GetOrAddComponent<TweenWidth>();

        twnAlphaNormal.duration = tweenDuration;
        twnAlphaPressed.duration = tweenDuration;
        twnWidth.duration = tweenDuration;
    }

    protected override void Start() {
        base.Start();

        state = CharWheelButtonState.Normal;
    }

    public CharWheelButtonState _state;
    public CharWheelButtonState state {
        get { return _state; }
        set {
            _state = value;
            applyState();
        }
    }

    public virtual void applyState() {

        switch (_state) {
            case CharWheelButtonState.Normal:
                twnAlphaNormal.to = normalAlpha;
                twnAlphaPressed.to = 0f;
                twnWidth.to = normalWidth;
                // With invisibleLabelWhenUnfocus set, the label fades out over the tween duration;
                // otherwise it stays fully opaque.
                if (invisibleLabelWhenUnfocus)
                    TweenAlpha.Begin(label.gameObject, twnAlphaNormal.duration, 0f);
                else
                    label.alpha = 1f;
                break;
            case CharWheelButtonState.Hovered:
                twnAlphaNormal.to = 0f;
                twnAlphaPressed.to = 1f;
                twnWidth.to = pressedWidth;
                if (invisibleLabelWhenUnfocus)
                    TweenAlpha.Begin(label.gameObject, twnAlphaNormal.duration, 1f);
                else
                    label.alpha = 1f;
                break;
        }
        // Starting each tween from its current value lets a state change interrupt a running
        // animation without a jump.
        twnAlphaNormal.from = twnAlphaNormal.value;
        twnAlphaPressed.from = twnAlphaPressed.value;
        twnWidth.from = twnWidth.value;

        twnAlphaNormal.ResetToBeginning();
        twnAlphaNormal.PlayForward();

        twnAlphaPressed.ResetToBeginning();
        twnAlphaPressed.PlayForward();

        twnWidth.ResetToBeginning();
        twnWidth.PlayForward();
    }

    public override void OnSelect(bool selected) {
        base.OnSelect(selected);
        if (selected) {
            state = CharWheelButtonState.Hovered;
        } else {
            state = CharWheelButtonState.Normal;
        }
    }

    public override bool OnKeyPressed() {
        return base.OnKeyPressed();
    }

    public EquipType equipType;
    public float tweenDuration = .3f;
    public float normalScale = 0.8f;
    public bool invisibleLabelWhenUnfocus = true;

    private int normalWidth, pressedWidth;
    /// <summary>
    /// Unselected buttons keep the normal background at 60% alpha.
    /// </summary>
    private float normalAlpha = 0.6f;
}
