namespace AnimationOrTween
{
/// <summary>
/// Condition that must be met in order for the Disable If event to be executed.
/// </summary>

public enum DisableCondition
{
	/// <summary>
	/// Signs match Direction: -1 after reverse, 1 after forward, 0 never.
	/// </summary>
	DisableAfterReverse = -1,
	DoNotDisable = 0,
	DisableAfterForward = 1,
}
}
