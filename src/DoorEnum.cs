/// <summary>
/// Byte-sized door sides: left, right, down and top.
/// </summary>
public enum DoorEnum : byte {
	LEFT,
	RIGHT,
	DOWN,
	TOP
}
