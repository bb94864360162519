/// <summary>
/// Byte-sized movement kinds: static, one-way, horizontal, vertical, circle, around and ghost.
/// </summary>
public enum MoveType : byte {
	Static,
	OneWay,
	Horizontal,
	Vertical,
	Circle,
	Around,
	Ghost
}
