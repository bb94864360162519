// Stands in for UnityEngine's Screen, Resolution, QualitySettings, Cursor and Event: one 1920x1080 display; settings are stored.
namespace UnityEngine
{
	public struct Resolution
	{
		public int width, height, refreshRate;
	}

	public static class Screen
	{
		static readonly Resolution display = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

		public static int width { get; private set; } = display.width;
		public static int height { get; private set; } = display.height;
		public static Resolution currentResolution { get { return display; } }
		public static Resolution[] resolutions { get { return new[] { display }; } }

		/// <summary>
		/// Applies at once and ignores fullscreen; Unity switches resolution only when the current
		/// frame is finished.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
	}

	public static class QualitySettings
	{
		public static string[] names { get { return new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }
		public static int vSyncCount { get; set; }

		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { }
	}

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
	}

	public enum EventType { Repaint = 7 }

	public class Event
	{
		public static Event current { get; } = new Event();
		public EventType type { get; }
	}
}
