/// <summary>
/// Byte-sized rescue steps numbered from 1: Talk, then Challenge, then Rescue.
/// </summary>
public enum RescueEnum : byte {
	Talk = 1,
	Challenge,
	Rescue
}
