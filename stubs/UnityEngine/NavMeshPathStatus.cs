// Stand-in for the Unity engine's NavMeshPathStatus (engine not available here).

namespace UnityEngine
{
	public enum NavMeshPathStatus
	{
		PathComplete = 0,
		PathInvalid = 2
	}
}
