// Stands in for UnityEngine.Application: the save folder, quitting and scene loads (StandIn.scenes).
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public static string persistentDataPath
		{
			get
			{
				Directory.CreateDirectory(StandIn.dataPath);
				return StandIn.dataPath;
			}
		}

		/// <summary>
		/// Always true here, unlike Unity's editor outside Play mode.
		/// </summary>
		public static bool isPlaying { get { return true; } }
		public static void Quit() { StandIn.Quit(); }
		public static void LoadLevel(string name) { StandIn.LoadLevel(name, false); }
		public static AsyncOperation LoadLevelAsync(int index) { return StandIn.LoadLevel(index.ToString(), false); }
		public static AsyncOperation LoadLevelAdditiveAsync(string levelName) { return StandIn.LoadLevel(levelName, true); }
	}
}
