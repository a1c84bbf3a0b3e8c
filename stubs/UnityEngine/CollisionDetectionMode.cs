// Stand-in for the Unity engine's CollisionDetectionMode (engine not available here).

namespace UnityEngine
{
	public enum CollisionDetectionMode
	{
		Discrete = 0,
		Continuous = 1
	}
}
