/// <summary>
/// Byte-sized quest kinds starting at 1: Hunting is 1 and Collection is 2.
/// </summary>
public enum QuestEnum : byte {
	Hunting = 1,
	Collection = 2
}
