// Stands in for UnityEngine.Resources and TextAsset: text assets from StandIn.resourcesPath, blank placeholders for the rest; LoadAll gives those loaded under the path.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public string text { get; internal set; }
		public override string ToString() { return text; }
	}

	public static class Resources
	{
		internal static Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			string file = null;
			foreach (string ext in new string[] { ".json", ".txt", ".bytes", "" }) {
				string f = Path.Combine(StandIn.resourcesPath, path + ext);
				if (File.Exists(f)) {
					file = f;
					break;
				}
			}
			Type type = systemTypeInstance;
			if (type == typeof(Object)) type = file != null ? typeof(TextAsset) : typeof(GameObject);
			string key = type.FullName + ":" + path;
			Object o;
			if (cache.TryGetValue(key, out o)) return o;
			string name = Path.GetFileName(path);
			if (type == typeof(GameObject)) o = StandIn.NewPrefab(name);
			else if (typeof(Component).IsAssignableFrom(type)) o = null;
			else {
				o = (Object)Activator.CreateInstance(type, true);
				o.name = name;
				TextAsset t = o as TextAsset;
				if (t != null) t.text = file != null ? File.ReadAllText(file) : "";
			}
			return cache[key] = o;
		}

		public static Object[] LoadAll(string path) { return LoadAll<Object>(path); }

		// A folder's or a sheet's contents: the assets of that type loaded so far under path + "/".
		public static T[] LoadAll<T>(string path) where T : Object
		{
			List<T> found = new List<T>();
			foreach (KeyValuePair<string, Object> e in cache) {
				if (e.Value is T && e.Key.Substring(e.Key.IndexOf(':') + 1).StartsWith(path + "/")) found.Add((T)e.Value);
			}
			return found.ToArray();
		}

		public static ResourceRequest LoadAsync(string path)
		{
			Load(path);
			return new ResourceRequest();
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}
}
