/// <summary>
/// Byte-sized spike orientation, either horizontal or vertical.
/// </summary>
public enum SpikeType : byte {
	Horizontal,
	Vertical
}
