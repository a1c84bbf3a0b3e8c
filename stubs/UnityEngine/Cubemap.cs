// Stand-in for the Unity engine's Cubemap (engine not available here).

namespace UnityEngine
{
	public sealed class Cubemap : Texture
	{
	}
}
