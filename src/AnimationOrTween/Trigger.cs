namespace AnimationOrTween
{
/// <summary>
/// What triggers the tween to start playing.
/// </summary>

public enum Trigger
{
	/// <summary>
	/// Values follow declaration order from zero; OnClick is the default.
	/// </summary>
	OnClick,
	OnHover,
	OnPress,
	OnHoverTrue,
	OnHoverFalse,
	OnPressTrue,
	OnPressFalse,
	OnActivate,
	OnActivateTrue,
	OnActivateFalse,
	OnDoubleClick,
	OnSelect,
	OnSelectTrue,
	OnSelectFalse,
}
}
