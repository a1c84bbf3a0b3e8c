// Stand-in for the Unity engine's NavMeshHit (engine not available here).

namespace UnityEngine
{
	public struct NavMeshHit
	{
		public Vector3 position { get; set; }
		public bool hit { get; set; }
	}
}
