/// <summary>
/// Facing as a sign, with Left -1 and Right 1, usable as an int multiplier.
/// </summary>
public enum Direct {
	None 		= 0,
	Left 		= -1,
	Right		= 1
}
