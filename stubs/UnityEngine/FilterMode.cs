// Stand-in for the Unity engine's FilterMode (engine not available here).

namespace UnityEngine
{
	public enum FilterMode
	{
		Point = 0
	}
}
