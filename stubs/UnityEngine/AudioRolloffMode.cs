// Stand-in for the Unity engine's AudioRolloffMode (engine not available here).

namespace UnityEngine
{
	public enum AudioRolloffMode
	{
		Logarithmic = 0,
		Linear = 1
	}
}
