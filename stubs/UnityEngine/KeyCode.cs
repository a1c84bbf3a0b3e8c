// Stand-in for the Unity engine's KeyCode (engine not available here).

namespace UnityEngine
{
	public enum KeyCode
	{
		Escape = 27,
		LeftShift = 304
	}
}
