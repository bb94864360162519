/// <summary>
/// Byte-sized quest action kinds, such as moving, talking, killing and collecting.
/// </summary>
public enum QuestActionEnum : byte {
	Move,
	Talk,
	SpawnNPC,
	Kill,
	ClearEnemies,
	PlayTalk,
	Collect
}
