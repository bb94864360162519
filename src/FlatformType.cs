/// <summary>
/// Byte-sized flatform kinds; WardBullet rides the Horizontal, Vertical and Circle ones.
/// </summary>
public enum FlatformType : byte {
	Static,
	OneWay,
	Horizontal,
	Vertical,
	Drop,
	Breakabe,
	Ghost,
	Circle,
	DropSpike
}
