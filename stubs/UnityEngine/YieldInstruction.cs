// Stand-in for the Unity engine's YieldInstruction (engine not available here).
namespace UnityEngine
{
	public class YieldInstruction
	{
	}
}
