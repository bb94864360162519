namespace AnimationOrTween
{
/// <summary>
/// Condition that must be met in order for the Enabled If event to be executed.
/// </summary>

public enum EnableCondition
{
	/// <summary>
	/// DoNothing is zero, the default for an unset field.
	/// </summary>
	DoNothing = 0,
	EnableThenPlay = 1,
}
}
