/// <summary>
/// Byte-sized enemy attack phases: none, preparing, attacking and after the attack.
/// </summary>
public enum EnemyAttackStatus : byte {
	NONE,
	PREPARE_ATTACK,
	ATTACK,
	AFTER_ATTACK
}
