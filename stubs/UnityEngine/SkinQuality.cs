// Stand-in for the Unity engine's SkinQuality (engine not available here).

namespace UnityEngine
{
	public enum SkinQuality
	{
		Auto = 0
	}
}
