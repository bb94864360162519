/// <summary>
/// Character trigger sides: bottom, top, left and right.
/// </summary>
public enum CharTriggerType
{
	BOTTOM,
	TOP,
	LEFT,
	RIGHT
}
