// Stand-in for the Unity engine's FixedJoint (engine not available here).

namespace UnityEngine
{
	public sealed class FixedJoint : Joint
	{
	}
}
