// Stand-in for the Unity engine's RenderTextureFormat (engine not available here).

namespace UnityEngine
{
	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Depth = 1,
		ARGBHalf = 2,
		Default = 7
	}
}
