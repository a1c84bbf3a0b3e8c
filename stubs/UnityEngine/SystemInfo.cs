// Stand-in for the Unity engine's SystemInfo (engine not available here): fixed values of a mid-range Android device.

namespace UnityEngine
{
	public sealed class SystemInfo
	{
		public static string operatingSystem { get { return "Android OS 4.0.4 / API-15"; } }
		public static string deviceModel { get { return "Stand-in Device"; } }
		public static string deviceUniqueIdentifier { get { return "00000000000000000000000000000000"; } }
		public static int systemMemorySize { get { return 1024; } }
		public static int graphicsMemorySize { get { return 256; } }
		public static bool supportsImageEffects { get { return true; } }
		public static bool supportsRenderTextures { get { return true; } }
	}
}
