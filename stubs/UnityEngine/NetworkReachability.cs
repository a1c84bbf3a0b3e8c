// Stand-in for the Unity engine's NetworkReachability (engine not available here).

namespace UnityEngine
{
	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaLocalAreaNetwork = 2
	}
}
