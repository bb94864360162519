// Stands in for UnityEngine.PlayerPrefs: ints kept in a file under Application.persistentDataPath (written through).
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		internal static Dictionary<string, int> prefs;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, int> Prefs
		{
			get
			{
				if (prefs == null) {
					prefs = new Dictionary<string, int>();
					if (File.Exists(FilePath)) {
						foreach (string line in File.ReadAllLines(FilePath)) {
							int tab = line.LastIndexOf('\t');
							// A key containing a line break is read back as just its last line,
							// unlike Unity.
							if (tab > 0) prefs[line.Substring(0, tab)] = int.Parse(line.Substring(tab + 1));
						}
					}
				}
				return prefs;
			}
		}

		public static int GetInt(string key, int defaultValue)
		{
			int v;
			return Prefs.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Prefs[key] = value;
			Save();
		}

		public static void DeleteKey(string key)
		{
			Prefs.Remove(key);
			Save();
		}

		public static void Save()
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, int> kv in Prefs) lines.Add(kv.Key + "\t" + kv.Value);
			File.WriteAllLines(FilePath, lines);
		}
	}
}
