namespace AnimationOrTween
{
/// <summary>
/// Direction the tween will play in when the OnClick event triggers.
/// </summary>

public enum Direction
{
	/// <summary>
	/// Values are signs: Reverse -1, Toggle 0, Forward 1.
	/// </summary>
	Reverse = -1,
	Toggle = 0,
	Forward = 1,
}
}
