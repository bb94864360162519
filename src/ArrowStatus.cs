/// <summary>
/// Arrow state, either POINT or FOLLOW, with POINT as the zero value.
/// </summary>
public enum ArrowStatus
{
	POINT,
	FOLLOW
}
