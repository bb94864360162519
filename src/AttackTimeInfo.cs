/// <summary>
/// Attack timing per weapon type: a duration, plus percentages for start, preparation, end of
/// movement restriction and ground speed.
/// </summary>
public struct AttackTimeInfo {
	public string weaponType;
	public float attackTime;
	public float startPercent;
	public float preparePercent;
	public float movementRestrictEndPercent;
	public float groundSpeedPercentOnAttack;
}
