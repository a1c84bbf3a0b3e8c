// Stand-in for the Unity engine's Light (engine not available here); the scripts only find and remove lights.

namespace UnityEngine
{
	public sealed class Light : Behaviour
	{
	}
}
