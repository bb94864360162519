// Stands in for UnityEngine.Camera: an orthographic camera looking along +z from its position (rotation ignored); nothing is rendered.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		Rect? rect;

		// The camera tagged "MainCamera", else the first one found.
		public static Camera main
		{
			get
			{
				Camera[] all = allCameras;
				foreach (Camera c in all)
					if (c.gameObject.tag == "MainCamera")
						return c;
				return all.Length > 0 ? all[0] : null;
			}
		}

		public static Camera[] allCameras { get { return FindObjectsOfType<Camera>(); } }

		public float orthographicSize { get; set; } = 5f;
		public RenderTexture targetTexture { get; set; }
		public Rect pixelRect { get { return rect ?? new Rect(0f, 0f, Screen.width, Screen.height); } set { rect = value; } }
		public float pixelWidth { get { return pixelRect.width; } }
		public float pixelHeight { get { return pixelRect.height; } }

		// World units a pixel covers: orthographicSize is half the view's height.
		float unit { get { return 2f * orthographicSize / pixelHeight; } }

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3((p.x - c.x) / unit + pixelWidth / 2f, (p.y - c.y) / unit + pixelHeight / 2f, p.z - c.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - pixelWidth / 2f) * unit, c.y + (p.y - pixelHeight / 2f) * unit, c.z + p.z);
		}

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 s = WorldToScreenPoint(p);
			return new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 p) { return ScreenToWorldPoint(new Vector3(p.x * pixelWidth, p.y * pixelHeight, p.z)); }

		public Ray ScreenPointToRay(Vector3 p) { return new Ray(ScreenToWorldPoint(p), Vector3.forward); }
	}
}
