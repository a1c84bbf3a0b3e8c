// Stand-in for the Unity engine's SphereCollider (engine not available here).

namespace UnityEngine
{
	public sealed class SphereCollider : Collider
	{
		[SerializeField] private Vector3 m_Center;
		[SerializeField] private float m_Radius = 0.5f;

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public float radius { get { return m_Radius; } set { m_Radius = value; } }

		internal override Bounds LocalBounds()
		{
			return new Bounds(m_Center, Vector3.one * (m_Radius * 2f));
		}
	}
}
