// Stands in for UnityEngine's renderers, TextMesh, Light, GL and Graphics: values are stored and given back, nothing is drawn.
namespace UnityEngine
{
	public class Renderer : Component
	{
		[System.NonSerialized] Material[] mats;

		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; }
		/// <summary>
		/// Gives the stored material itself; Unity's getter hands back an instance copied from the
		/// shared material on first use.
		/// </summary>
		public Material material { get { return materials[0]; } set { mats = new[] { value }; } }
		public Material[] materials { get { return mats ?? (mats = new[] { new Material() }); } set { mats = value; } }
		// Nothing is drawn, so a renderer covers only its position.
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; }
	}

	public class ParticleSystemRenderer : Renderer
	{
		public float lengthScale { get; set; }
	}

	public class TextMesh : Component
	{
		public string text { get; set; }
	}

	public class Light : Behaviour
	{
		public float intensity { get; set; }
		public float range { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public static class GL
	{
		public const int QUADS = 7;

		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadOrtho() { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Vertex3(float x, float y, float z) { }
	}

	public static class Graphics
	{
		public static void DrawTexture(Rect screenRect, Texture texture) { }
	}
}
