// Stands in for UnityEngine.Time: simulated frame time, scaled by timeScale.
namespace UnityEngine
{
	public static class Time
	{
		internal static double now, real;
		internal static float delta;
		internal static bool fixedStep;

		public static float time { get { return (float)now; } }
		public static float deltaTime { get { return fixedStep ? fixedDeltaTime : delta; } }
		public static float timeScale { get; set; } = 1f;
		public static float realtimeSinceStartup { get { return (float)real; } }
		/// <summary>
		/// Always 0.02 here; Unity lets fixedDeltaTime be set.
		/// </summary>
		public static float fixedDeltaTime { get { return 0.02f; } }
		public static int frameCount { get; internal set; }
	}
}
