// Stands in for UnityEngine's 2D physics: bodies and colliders keep their settings, bodies do not move by themselves, and every query finds nothing.
namespace UnityEngine
{
	public enum RigidbodyInterpolation2D { None, Interpolate }

	public class Rigidbody2D : Component
	{
		public Vector2 velocity { get; set; }
		public float angularVelocity { get; set; }
		public float gravityScale { get; set; } = 1f;
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public bool isKinematic { get; set; }
		public bool fixedAngle { get; set; }
		public RigidbodyInterpolation2D interpolation { get; set; }

		/// <summary>
		/// The force is dropped, so velocity and angularVelocity stay as set; in Unity the force
		/// changes them on the next physics step.
		/// </summary>
		public void AddForce(Vector2 force) { }
		public void AddForceAtPosition(Vector2 force, Vector2 position) { }
		public void Sleep() { }
	}

	public class Collider2D : Behaviour
	{
		public Vector2 offset { get; set; }
		public bool isTrigger { get; set; }

		public bool OverlapPoint(Vector2 point) { return false; }
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;
	}

	public class EdgeCollider2D : Collider2D { }

	public class PolygonCollider2D : Collider2D { }

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class BoxCollider : Collider { }

	public class Collision2D
	{
		public Collider2D collider;
		public GameObject gameObject;
	}

	public struct RaycastHit2D
	{
		public Collider2D collider;
		public Vector2 point;
	}

	public static class Physics2D
	{
		/// <summary>
		/// Read-only in this stub; Unity's Physics2D.gravity can also be set.
		/// </summary>
		public static Vector2 gravity { get; } = new Vector2(0f, -9.81f);

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) { return new RaycastHit2D(); }
		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask) { return new RaycastHit2D[0]; }
		public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask) { return new RaycastHit2D(); }
		public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask) { return new RaycastHit2D[0]; }
		public static Collider2D OverlapPoint(Vector2 point, int layerMask) { return null; }
		public static Collider2D OverlapArea(Vector2 pointA, Vector2 pointB, int layerMask) { return null; }
		public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask) { return new Collider2D[0]; }
		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = ~4) { return new Collider2D[0]; }
	}
}
