/// <summary>
/// Special attack kinds, with None as the zero value.
/// </summary>
public enum SpecialAttackEnum {
	None,
	Beam,
	Telekines,
	TelekinesUp,
	Sweep,
	FlyAttack,
	LongCharger
}
