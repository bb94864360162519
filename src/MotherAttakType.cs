/// <summary>
/// Byte-sized attack kinds numbered 1 to 4, so a value of 0 matches none of them.
/// </summary>
public enum MotherAttakType : byte {
	Hand = 1,
	Blow = 2,
	Brick = 3,
	ThrowBomb = 4
}
