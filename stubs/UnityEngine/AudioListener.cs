// Stand-in for the Unity engine's AudioListener (engine not available here).

namespace UnityEngine
{
	public sealed class AudioListener : Behaviour
	{
	}
}
