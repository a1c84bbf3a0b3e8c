// Stand-in for the Unity engine's CapsuleCollider (engine not available here): a capsule along its local Y axis for
// Physics.

namespace UnityEngine
{
	public sealed class CapsuleCollider : Collider
	{
		[SerializeField] private Vector3 m_Center;
		[SerializeField] private float m_Radius = 0.5f;
		[SerializeField] private float m_Height = 2f;

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public float radius { get { return m_Radius; } set { m_Radius = value; } }
		public float height { get { return m_Height; } set { m_Height = value; } }

		internal override Bounds LocalBounds()
		{
			return new Bounds(m_Center, new Vector3(m_Radius * 2f, Mathf.Max(m_Height, m_Radius * 2f), m_Radius * 2f));
		}

		internal override Shape WorldShape()
		{
			return CapsuleShape(m_Center, m_Radius, m_Height);
		}
	}
}
