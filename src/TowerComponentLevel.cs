/// <summary>
/// Tower component tiers, where Level1 aliases Bottom, the zero value.
/// </summary>
public enum TowerComponentLevel	
{
	Bottom,
	Mid,
	Top,
	Level1 = Bottom
}
