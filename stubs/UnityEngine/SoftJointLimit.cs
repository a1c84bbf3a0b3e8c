// Stand-in for the Unity engine's SoftJointLimit (engine not available here).

namespace UnityEngine
{
	public struct SoftJointLimit
	{
		public float limit { get; set; }
	}
}
