/// <summary>
/// Byte-sized enemy states: starting, idle and following a target.
/// </summary>
public enum EnemyStatusEnum : byte {
	STARTING,
	IDLE,
	FOLLOW_TARGET
}
