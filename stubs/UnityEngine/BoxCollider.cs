// Stand-in for the Unity engine's BoxCollider (engine not available here).

namespace UnityEngine
{
	public sealed class BoxCollider : Collider
	{
		[SerializeField] private Vector3 m_Center;
		[SerializeField] private Vector3 m_Size = Vector3.one;

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Size; } set { m_Size = value; } }
		public Vector3 extents { get { return m_Size * 0.5f; } set { m_Size = value * 2f; } }

		internal override Bounds LocalBounds()
		{
			return new Bounds(m_Center, m_Size);
		}
	}
}
