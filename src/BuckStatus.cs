/// <summary>
/// Buck states: following, moving to a target, or flying around.
/// </summary>
public enum BuckStatus
{
	FOLLOW,
	MOVETOTARGET,
	FLYAROUND
}
