// Stand-in for the Unity engine's HideFlags (engine not available here).
namespace UnityEngine
{
	public enum HideFlags
	{
		None = 0,
		DontSave = 4,
		HideAndDontSave = 13
	}
}
