/// <summary>
/// Byte-sized chakram bullet phases: going forward, coming back, or following.
/// </summary>
public enum ChakramBulletStatus : byte {
	Forward,
	Back,
	Follow
}
