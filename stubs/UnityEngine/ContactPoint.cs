// Stand-in for the Unity engine's ContactPoint (engine not available here).

namespace UnityEngine
{
	public struct ContactPoint
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
	}
}
