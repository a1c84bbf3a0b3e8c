// Stand-in for the Unity engine's Rigidbody (engine not available here): forces change its velocity; when it is not
// kinematic, Physics.Simulate moves it by that velocity, with gravity and drag, each fixed step.

namespace UnityEngine
{
	public sealed class Rigidbody : Component
	{
		[SerializeField] private float m_Mass = 1f;
		[SerializeField] private float m_Drag;
		[SerializeField] private float m_AngularDrag = 0.05f;
		[SerializeField] private bool m_UseGravity = true;
		[SerializeField] private bool m_IsKinematic;
		[SerializeField] private CollisionDetectionMode m_CollisionDetection;
		private Vector3 m_Velocity;
		private Vector3 m_AngularVelocity;
		private bool m_Sleeping;
		private float m_MaxAngularVelocity = 7f;

		public Vector3 velocity
		{
			get { return m_Velocity; }
			set
			{
				m_Velocity = value;
				m_Sleeping = false;
			}
		}

		public Vector3 angularVelocity
		{
			get { return m_AngularVelocity; }
			set
			{
				m_AngularVelocity = value;
				m_Sleeping = false;
			}
		}

		public float mass { get { return m_Mass; } set { m_Mass = value; } }
		public float drag { get { return m_Drag; } set { m_Drag = value; } }
		public float angularDrag { get { return m_AngularDrag; } set { m_AngularDrag = value; } }
		public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }
		public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
		public CollisionDetectionMode collisionDetectionMode { get { return m_CollisionDetection; } set { m_CollisionDetection = value; } }
		public bool detectCollisions { get; set; }
		public float sleepVelocity { get; set; }
		public float sleepAngularVelocity { get; set; }

		public Rigidbody()
		{
			detectCollisions = true;
			sleepVelocity = 0.14f;
			sleepAngularVelocity = 0.14f;
			Physics.s_bodies.Add(this);
		}

		// Not kinematic, awake, on an active object of the scene.
		internal bool IsSimulated { get { return !m_IsKinematic && !m_Sleeping && InActiveScene; } }

		// One fixed step of flight; returns the displacement.
		internal Vector3 Advance(float dt)
		{
			if (m_UseGravity)
				m_Velocity += Physics.gravity * dt;
			if (m_Drag > 0f)
				m_Velocity *= Mathf.Clamp01(1f - m_Drag * dt);
			Vector3 step = m_Velocity * dt;
			transform.position += step;
			return step;
		}

		public void SetMaxAngularVelocity(float a)
		{
			m_MaxAngularVelocity = a;
		}

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		public void AddForce(Vector3 force)
		{
			AddForce(force, ForceMode.Force);
		}

		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (m_IsKinematic)
				return;
			switch (mode)
			{
				// The velocity changes at once here; Unity gathers forces and applies them in its
				// next physics step, so velocity read right after AddForce is unchanged there.
				case ForceMode.Force: velocity += force / m_Mass * Time.fixedDeltaTime; break;
				case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
				case ForceMode.Impulse: velocity += force / m_Mass; break;
				case ForceMode.VelocityChange: velocity += force; break;
			}
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
		{
			// The position is ignored, so no torque results, unlike Unity, where a force off the
			// centre of mass also spins the body.
			AddForce(force, mode);
		}

		public bool IsSleeping()
		{
			return m_Sleeping;
		}

		public void Sleep()
		{
			m_Sleeping = true;
			m_Velocity = Vector3.zero;
			m_AngularVelocity = Vector3.zero;
		}
	}
}
