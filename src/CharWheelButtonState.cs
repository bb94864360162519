/// <summary>
/// Character wheel button states, numbered 0 normal, 1 hovered and 2 pressed.
/// </summary>
public enum CharWheelButtonState
{
	Normal = 0, Hovered = 1, Pressed = 2
}
