// Stand-in for the Unity engine's MeshRenderer (engine not available here).

namespace UnityEngine
{
	public sealed class MeshRenderer : Renderer
	{
	}
}
