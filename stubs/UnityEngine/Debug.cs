// Stand-in for the Unity engine's Debug (engine not available here): writes to the console.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Logs to the console and ignores the context; DrawLine and DrawRay draw nothing, unlike
	/// Unity's scene-view lines, and isDebugBuild is always true.
	/// </summary>
	public sealed class Debug
	{
		public static bool isDebugBuild { get { return true; } }

		static void Write(string kind, object message)
		{
			Console.WriteLine(kind + (message != null ? message.ToString() : "Null"));
		}

		public static void Log(object message) { Write("", message); }
		public static void Log(object message, Object context) { Write("", message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void LogError(object message, Object context) { Write("Error: ", message); }
		public static void LogException(Exception exception) { Write("Exception: ", exception); }

		public static void Assert(bool condition, object message)
		{
			if (!condition)
				Write("Assert: ", message);
		}

		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
	}
}
