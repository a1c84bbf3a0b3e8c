// Stand-in for the Unity engine's CharacterController (engine not available here). For Physics it is its capsule,
// and like a rigidbody it makes trigger messages. Move slides the transform over a flat floor at its current height
// (downward motion is stopped by the floor) and passes through other colliders.

namespace UnityEngine
{
	public sealed class CharacterController : Collider
	{
		[SerializeField] private Vector3 m_Center;
		[SerializeField] private float m_Radius = 0.5f;
		[SerializeField] private float m_Height = 2f;
		private CollisionFlags m_Flags;

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public float radius { get { return m_Radius; } set { m_Radius = value; } }
		public float height { get { return m_Height; } set { m_Height = value; } }

		public CollisionFlags Move(Vector3 motion)
		{
			m_Flags = CollisionFlags.None;
			if (motion.y < 0f)
			{
				motion.y = 0f;
				m_Flags = CollisionFlags.Below;
			}
			transform.position += motion;
			return m_Flags;
		}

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
