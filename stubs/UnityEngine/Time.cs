// Stand-in for the Unity engine's Time (engine not available here); advanced by Engine's frame loop.
namespace UnityEngine
{
	public sealed class Time
	{
		internal static float s_time;
		internal static float s_deltaTime;
		internal static float s_realtime;
		internal static int s_frameCount;
		internal static float s_timeScale = 1f;
		internal static float s_fixedDeltaTime = 0.02f;
		internal static float s_levelLoadTime;

		public static float time { get { return s_time; } }
		public static float deltaTime { get { return s_deltaTime; } }
		public static float realtimeSinceStartup { get { return s_realtime; } }
		public static int frameCount { get { return s_frameCount; } }
		public static float timeSinceLevelLoad { get { return s_time - s_levelLoadTime; } }

		public static float timeScale
		{
			get { return s_timeScale; }
			set { s_timeScale = value < 0f ? 0f : value; }
		}

		public static float fixedDeltaTime
		{
			get { return s_fixedDeltaTime; }
			set { s_fixedDeltaTime = value; }
		}

		internal static void Reset()
		{
			s_time = 0f;
			s_deltaTime = 0f;
			s_realtime = 0f;
			s_frameCount = 0;
			s_timeScale = 1f;
			s_fixedDeltaTime = 0.02f;
			s_levelLoadTime = 0f;
		}
	}
}
