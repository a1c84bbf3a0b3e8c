// Stand-in for the Unity engine's AnisotropicFiltering (engine not available here).

namespace UnityEngine
{
	public enum AnisotropicFiltering
	{
		Disable = 0,
		Enable = 1
	}
}
