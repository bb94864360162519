/// <summary>
/// Enemy attack styles, with Any as the zero value.
/// </summary>
public enum EnemyAttackingEnum {
	Any,
	Shooter,
	Charger,
	Tumbler,
	Lunger,
	Ranger,
	Exploder,
	Emiter
}
