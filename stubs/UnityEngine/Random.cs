// Stands in for UnityEngine.Random: Unity's ranges, drawn from a System.Random that a test may replace to seed it.
namespace UnityEngine
{
	public static class Random
	{
		public static System.Random source = new System.Random();

		// In [0, 1], both ends included.
		public static float value { get { return source.Next(16777217) / 16777216f; } }

		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 p;
				do p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (p.x * p.x + p.y * p.y + p.z * p.z > 1f);
				return p;
			}
		}

		public static float Range(float min, float max) { return min + (max - min) * value; }

		// max excluded; min when max == min.
		public static int Range(int min, int max) { return min + (int)(source.NextDouble() * (max - min)); }

		public static float RandomRange(float min, float max) { return Range(min, max); }
	}
}
