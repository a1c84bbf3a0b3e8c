// Stand-in for the Unity engine's CollisionFlags (engine not available here).

namespace UnityEngine
{
	public enum CollisionFlags
	{
		None = 0,
		Below = 4
	}
}
