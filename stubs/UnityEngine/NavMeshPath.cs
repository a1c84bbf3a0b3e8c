// Stand-in for the Unity engine's NavMeshPath (engine not available here).

namespace UnityEngine
{
	public sealed class NavMeshPath
	{
		internal Vector3[] m_Corners = new Vector3[0];

		public Vector3[] corners { get { return (Vector3[])m_Corners.Clone(); } }
	}
}
