// Stand-in for the Unity engine's AnimationBlendMode (engine not available here).

namespace UnityEngine
{
	public enum AnimationBlendMode
	{
		Blend = 0,
		Additive = 1
	}
}
