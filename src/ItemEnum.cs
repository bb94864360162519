/// <summary>
/// Byte-sized item kinds, where NONE, COIN and KEY alias None, Coin and Key.
/// </summary>
public enum ItemEnum : byte {
	None,
	Coin,
	Battery0,
	Battery1,
	Battery2,
	DuctTape0,
	DuctTape1,
	DuctTape2,
	Key,
	Chest_Challenge,
	NONE = None, COIN = Coin, KEY = Key
}
