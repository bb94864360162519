/// <summary>
/// Flatform surface materials: wood, stone, dirt, carpet and metal.
/// </summary>
public enum FlatformMaterial {
	wood,
	stone,
	dirt,
	carpet,
	metal
}
