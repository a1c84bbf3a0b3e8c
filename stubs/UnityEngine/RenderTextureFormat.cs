// Stand-in for the Unity engine's RenderTextureFormat (engine not available here).

namespace UnityEngine
{
	public enum RenderTextureFormat
	{
		Default = 7
	}
}
