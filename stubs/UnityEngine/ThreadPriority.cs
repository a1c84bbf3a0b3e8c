// Stand-in for the Unity engine's ThreadPriority (engine not available here).

namespace UnityEngine
{
	public enum ThreadPriority
	{
		Low = 0
	}
}
