/// <summary>
/// Damage sources, numbered Default 0, Environment 1 and Enemy 2.
/// </summary>
public enum DamageType
{
	Default = 0,
	Environment = 1,
	Enemy = 2,
}
