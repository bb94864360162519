// Stands in for UnityEngine's Rect, Bounds, Ray, Plane and RaycastHit.
namespace UnityEngine
{
	public struct Rect
	{
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public struct Bounds
	{
		public Vector3 center, size;

		public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

		public Vector3 min { get { return center - size * 0.5f; } }
		public Vector3 max { get { return center + size * 0.5f; } }

		public bool Contains(Vector3 p)
		{
			Vector3 lo = min, hi = max;
			return p.x >= lo.x && p.x <= hi.x && p.y >= lo.y && p.y <= hi.y && p.z >= lo.z && p.z <= hi.z;
		}
	}

	public struct Ray
	{
		public Vector3 origin, direction;

		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }

		public Vector3 GetPoint(float distance) { return origin + direction * distance; }
	}

	public struct Plane
	{
		Vector3 normal;
		float distance;

		public Plane(Vector3 inNormal, Vector3 inPoint) { normal = inNormal.normalized; distance = -Dot(normal, inPoint); }

		static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }

		public bool Raycast(Ray ray, out float enter)
		{
			float along = Dot(ray.direction, normal);
			// Only an exactly parallel ray misses here; Unity also counts a nearly parallel one as
			// a miss.
			if (along == 0f)
			{
				enter = 0f;
				return false;
			}
			enter = (-Dot(ray.origin, normal) - distance) / along;
			return enter > 0f;
		}
	}

	public struct RaycastHit
	{
		public Vector3 point;
	}
}
