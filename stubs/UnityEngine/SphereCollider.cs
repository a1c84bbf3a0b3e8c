// Stand-in for the Unity engine's SphereCollider (engine not available here): a sphere for Physics.

namespace UnityEngine
{
	public sealed class SphereCollider : Collider
	{
		[SerializeField] private float m_Radius = 0.5f;

		public float radius { get { return m_Radius; } set { m_Radius = value; } }

		internal override Bounds LocalBounds()
		{
			return new Bounds(Vector3.zero, Vector3.one * (m_Radius * 2f));
		}

		internal override Shape WorldShape()
		{
			Transform t = transform;
			Vector3 scale = t.lossyScale;
			Vector3 c = t.position;
			return Shape.Capsule(c, c, m_Radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z))));
		}
	}
}
