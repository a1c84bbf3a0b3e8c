// Stand-in for the Unity engine's AsyncOperation (engine not available here).
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_isDone;

		public bool isDone { get { return m_isDone; } }
	}
}
