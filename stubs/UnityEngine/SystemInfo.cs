// Stand-in for the Unity engine's SystemInfo (engine not available here): fixed values of a mid-range Android device.

namespace UnityEngine
{
	public sealed class SystemInfo
	{
		public static string operatingSystem { get { return "Android OS 4.0.4 / API-15"; } }
		public static bool supportsImageEffects { get { return true; } }
		public static bool supportsRenderTextures { get { return true; } }
	}
}
