// Stand-in for the Unity engine's TextureWrapMode (engine not available here).

namespace UnityEngine
{
	public enum TextureWrapMode
	{
		Repeat = 0
	}
}
