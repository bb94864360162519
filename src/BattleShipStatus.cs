/// <summary>
/// Byte-sized battleship states: flying, falling, walking or in a bunker.
/// </summary>
public enum BattleShipStatus : byte
{
	Flying,
	Falling,
	Walking,
	Bunker
}
