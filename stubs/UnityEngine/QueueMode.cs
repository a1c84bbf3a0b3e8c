// Stand-in for the Unity engine's QueueMode (engine not available here).

namespace UnityEngine
{
	public enum QueueMode
	{
		CompleteOthers = 0,
		PlayNow = 5
	}
}
