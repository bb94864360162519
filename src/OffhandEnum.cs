/// <summary>
/// Byte-sized offhand kinds, with None at zero followed by sixteen others.
/// </summary>
public enum OffhandEnum : byte {
	None,
	Dart,
	Axe,
	Shuriken,
	Chakram,
	Kunai,
	Blast,
	Bolt,
	Shield,
	Freeze,
	Shockwave,
	Orb,
	Shadow,
	Ward,
	BladeWall,
	Blink,
	Gun
}
