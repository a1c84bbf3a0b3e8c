// Stand-in for the Unity engine's BlendWeights (engine not available here).

namespace UnityEngine
{
	public enum BlendWeights
	{
		TwoBones = 2
	}
}
