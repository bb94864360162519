// Stands in for UnityEngine's assets (Material, Shader, textures, Sprite, Mesh, clips, AnimationCurve): values are stored and given back, nothing is drawn or played.
namespace UnityEngine
{
	public enum FilterMode { }

	public class Material : Object
	{
		internal Material() { }
		public Material(string contents) { }

		public Color color { get; set; } = Color.white;
		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }
		public int passCount { get { return 1; } }

		/// <summary>
		/// These ignore their arguments, unlike Unity, where setting the main colour or texture by
		/// name also changes color or mainTexture.
		/// </summary>
		public void SetColor(string name, Color value) { }
		public void SetTexture(string name, Texture value) { }
		public void SetFloat(string name, float value) { }
		public void SetTextureOffset(string name, Vector2 value) { }
		public bool SetPass(int pass) { return true; }
	}

	public class Shader : Object { }

	public class Texture : Object
	{
		public FilterMode filterMode { get; set; }
		public int width { get; set; }
		public int height { get; set; }
	}

	public class Texture2D : Texture
	{
		internal Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }

		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }
	}

	public class RenderTexture : Texture
	{
		internal RenderTexture() { }
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }

		public int antiAliasing { get; set; }
	}

	public class MovieTexture : Texture
	{
		public float duration { get { return 0f; } }

		public void Play() { }
		public void Stop() { }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; } = new Texture2D();
	}

	public class Mesh : Object
	{
		public int subMeshCount { get; private set; }

		/// <summary>
		/// Only subMeshCount is set here; unlike Unity, no vertices or triangles are merged.
		/// </summary>
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices) { subMeshCount = mergeSubMeshes ? 1 : combine.Length; }
	}

	public struct CombineInstance
	{
		public Mesh mesh;
		public int subMeshIndex;
	}

	public class AnimationCurve { }

	public class AudioClip : Object
	{
		public float length { get; }
	}

	public class AnimationClip : Object { }
}
