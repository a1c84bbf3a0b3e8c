// Stand-in for the Unity engine's Screen (engine not available here): a 1024x600 device screen; SetResolution
// changes it.

namespace UnityEngine
{
	public sealed class Screen
	{
		private static int s_Width = 1024;
		private static int s_Height = 600;
		private static int s_SleepTimeout = SleepTimeout.SystemSetting;

		public static int width { get { return s_Width; } }
		public static int height { get { return s_Height; } }

		public static int sleepTimeout
		{
			get { return s_SleepTimeout; }
			set { s_SleepTimeout = value; }
		}
	}
}
