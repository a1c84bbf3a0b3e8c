// Stand-in for the Unity engine's LightmapSettings (engine not available here): no light probes are baked.

namespace UnityEngine
{
	public sealed class LightmapSettings
	{
		public static LightProbes lightProbes { get; set; }
	}
}
