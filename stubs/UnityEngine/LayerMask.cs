// Stands in for UnityEngine.LayerMask: the game's layers at fixed indices (a name not listed gives -1, as in Unity).
namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] layers = { "Default", null, null, null, null, "UI", null, null,
			"Flatform", "RoomBounder", "FlatformTrigger", "Character", "Enemy", "EnemyFree", "EnemySticky", "Bullet",
			"Lighting", "UI3D", "Bg", "Coin", "CoinAttracted", "Breakable" };

		public int value { get; set; }

		public static int NameToLayer(string layerName) { return System.Array.IndexOf(layers, layerName); }

		public static implicit operator int(LayerMask mask) { return mask.value; }
		public static implicit operator LayerMask(int intVal) { return new LayerMask { value = intVal }; }
	}
}
