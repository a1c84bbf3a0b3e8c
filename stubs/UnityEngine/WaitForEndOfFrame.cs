// Stand-in for the Unity engine's WaitForEndOfFrame (engine not available here).
namespace UnityEngine
{
	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}
}
