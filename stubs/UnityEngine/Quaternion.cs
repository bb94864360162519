// Stands in for UnityEngine.Quaternion (Unity's Euler order: z, then x, then y).
using System;

namespace UnityEngine
{
	public struct Quaternion
	{
		/// <summary>
		/// Internal in this stub, as is the four-value constructor; Unity's x, y, z and w fields
		/// and its constructor are public.
		/// </summary>
		internal float x, y, z, w;
		internal Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			axis = axis.normalized;
			double h = angle * Math.PI / 360.0, s = Math.Sin(h);
			return new Quaternion((float)(axis.x * s), (float)(axis.y * s), (float)(axis.z * s), (float)Math.Cos(h));
		}

		public static Quaternion Euler(float x, float y, float z)
		{
			return AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
		}

		public static Quaternion Euler(Vector3 e) { return Euler(e.x, e.y, e.z); }

		public static Quaternion EulerAngles(Vector3 e) { return Euler(e * Mathf.Rad2Deg); }

		/// <summary>
		/// Get-only in this stub; Unity's eulerAngles can also be set.
		/// </summary>
		public Vector3 eulerAngles
		{
			get
			{
				double m10 = 2.0 * (x * y + w * z), m11 = 1.0 - 2.0 * (x * x + z * z), c = Math.Sqrt(m10 * m10 + m11 * m11);
				double ax = Math.Atan2(-2.0 * (y * z - w * x), c), ay, az = 0.0;
				if (c > 1E-06) {
					ay = Math.Atan2(2.0 * (x * z + w * y), 1.0 - 2.0 * (x * x + y * y));
					az = Math.Atan2(m10, m11);
				} else ay = Math.Atan2(-2.0 * (x * z - w * y), 1.0 - 2.0 * (y * y + z * z));
				return new Vector3(Wrap(ax), Wrap(ay), Wrap(az));
			}
		}

		static float Wrap(double r)
		{
			float d = (float)((r * 180.0 / Math.PI + 360.0) % 360.0);
			return d >= 360f ? 0f : d;
		}

		public static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }

		static float Dot(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

		static Quaternion Normal(Quaternion q)
		{
			float m = (float)Math.Sqrt(Dot(q, q));
			return m < 1E-06f ? identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
		}

		public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
		{
			t = Mathf.Clamp01(t);
			float s = Dot(a, b) < 0f ? -t : t, r = 1f - t;
			return Normal(new Quaternion(a.x * r + b.x * s, a.y * r + b.y * s, a.z * r + b.z * s, a.w * r + b.w * s));
		}

		public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			t = Mathf.Clamp01(t);
			double d = Dot(a, b), sign = 1.0;
			if (d < 0.0) { d = -d; sign = -1.0; }
			if (d > 0.9995) return Lerp(a, b, t);
			double th = Math.Acos(d), sn = Math.Sin(th), ra = Math.Sin((1.0 - t) * th) / sn, rb = sign * Math.Sin(t * th) / sn;
			return new Quaternion((float)(a.x * ra + b.x * rb), (float)(a.y * ra + b.y * rb), (float)(a.z * ra + b.z * rb), (float)(a.w * ra + b.w * rb));
		}

		public static Quaternion FromToRotation(Vector3 from, Vector3 to)
		{
			Vector3 axis = Vector3.Cross(from, to);
			if (axis.magnitude < 1E-06f) {
				if (Vector3.Dot(from, to) >= 0f) return identity;
				axis = Vector3.Cross(from, Vector3.right);
				if (axis.magnitude < 1E-06f) axis = Vector3.Cross(from, Vector3.up);
			}
			return AngleAxis(Vector3.Angle(from, to), axis);
		}

		public static Quaternion LookRotation(Vector3 forward, Vector3 up)
		{
			Vector3 f = forward.normalized, r = Vector3.Cross(up, f).normalized;
			if (f == Vector3.zero) return identity;
			if (r == Vector3.zero) return FromToRotation(Vector3.forward, f);
			Vector3 u = Vector3.Cross(f, r);
			double tr = r.x + u.y + f.z, s;
			if (tr > 0.0) {
				s = Math.Sqrt(tr + 1.0) * 2.0;
				return new Quaternion((float)((u.z - f.y) / s), (float)((f.x - r.z) / s), (float)((r.y - u.x) / s), (float)(s / 4.0));
			}
			if (r.x > u.y && r.x > f.z) {
				s = Math.Sqrt(1.0 + r.x - u.y - f.z) * 2.0;
				return new Quaternion((float)(s / 4.0), (float)((u.x + r.y) / s), (float)((f.x + r.z) / s), (float)((u.z - f.y) / s));
			}
			if (u.y > f.z) {
				s = Math.Sqrt(1.0 + u.y - r.x - f.z) * 2.0;
				return new Quaternion((float)((u.x + r.y) / s), (float)(s / 4.0), (float)((f.y + u.z) / s), (float)((f.x - r.z) / s));
			}
			s = Math.Sqrt(1.0 + f.z - r.x - u.y) * 2.0;
			return new Quaternion((float)((f.x + r.z) / s), (float)((f.y + u.z) / s), (float)(s / 4.0), (float)((r.y - u.x) / s));
		}

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			Vector3 u = new Vector3(q.x, q.y, q.z), t = Vector3.Cross(u, v) * 2f;
			return v + t * q.w + Vector3.Cross(u, t);
		}
	}
}
