// Stand-in for the Unity engine's BlendWeights (engine not available here).

namespace UnityEngine
{
	public enum BlendWeights
	{
		OneBone = 1,
		TwoBones = 2,
		FourBones = 4
	}
}
