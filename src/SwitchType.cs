/// <summary>
/// Byte-sized switch kinds: Static, Attack and StandOn.
/// </summary>
public enum SwitchType : byte {
	Static,
	Attack,
	StandOn
}
