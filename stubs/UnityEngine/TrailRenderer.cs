// Stand-in for the Unity engine's TrailRenderer (engine not available here).

namespace UnityEngine
{
	public sealed class TrailRenderer : Renderer
	{
		[SerializeField] private float m_Time = 5f;

		public float time { get { return m_Time; } set { m_Time = value; } }
	}
}
