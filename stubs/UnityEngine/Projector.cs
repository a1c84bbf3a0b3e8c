// Stand-in for the Unity engine's Projector (engine not available here).

namespace UnityEngine
{
	public sealed class Projector : Behaviour
	{
		[SerializeField] private float m_FarClipPlane = 100f;
		[SerializeField] private float m_OrthographicSize = 10f;

		public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
		public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
	}
}
