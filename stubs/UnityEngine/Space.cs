// Stand-in for the Unity engine's Space (engine not available here).
namespace UnityEngine
{
	public enum Space
	{
		World = 0,
		Self = 1
	}
}
