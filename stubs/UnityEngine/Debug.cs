// Stands in for UnityEngine.Debug: one console line a message, warnings and errors marked.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(Line(message)); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + Line(message)); }
		public static void LogError(object message) { Console.WriteLine("Error: " + Line(message)); }
		static string Line(object m) { return m == null ? "Null" : m.ToString().Replace("\r", "").Replace('\n', ' '); }
	}
}
