// Stand-in for the Unity engine's NavMeshAgent (engine not available here): there is no navigation mesh, so the path
// is the straight line to the destination. Each frame (Physics.MoveAgents, after Update) an agent that has a path and
// is not stopped walks its object along it at its speed until it reaches the destination, turning it to face the way
// it walks at angularSpeed; velocity is what it walked.

namespace UnityEngine
{
	public sealed class NavMeshAgent : Behaviour
	{
		[SerializeField] private float m_Speed = 3.5f;
		[SerializeField] private float m_AngularSpeed = 120f;
		[SerializeField] private float m_Acceleration = 8f;
		[SerializeField] private float m_Radius = 0.5f;
		[SerializeField] private float m_Height = 2f;
		[SerializeField] private int m_WalkableMask = -1;
		[SerializeField] private bool m_UpdatePosition = true;
		[SerializeField] private bool m_UpdateRotation = true;
		[SerializeField] private bool m_AutoRepath = true;
		[SerializeField] private ObstacleAvoidanceType m_ObstacleAvoidanceType = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
		private bool m_HasPath;
		private bool m_Stopped;
		private Vector3 m_Destination;
		private Vector3 m_Velocity;

		public NavMeshAgent()
		{
			Physics.s_agents.Add(this);
		}

		public float speed { get { return m_Speed; } set { m_Speed = value; } }
		public float angularSpeed { get { return m_AngularSpeed; } set { m_AngularSpeed = value; } }
		public float acceleration { get { return m_Acceleration; } set { m_Acceleration = value; } }
		public float radius { get { return m_Radius; } set { m_Radius = value; } }
		public float height { get { return m_Height; } set { m_Height = value; } }
		public int walkableMask { get { return m_WalkableMask; } set { m_WalkableMask = value; } }
		public bool updatePosition { get { return m_UpdatePosition; } set { m_UpdatePosition = value; } }
		public bool updateRotation { get { return m_UpdateRotation; } set { m_UpdateRotation = value; } }
		public bool autoRepath { get { return m_AutoRepath; } set { m_AutoRepath = value; } }
		public ObstacleAvoidanceType obstacleAvoidanceType { get { return m_ObstacleAvoidanceType; } set { m_ObstacleAvoidanceType = value; } }
		public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
		public bool hasPath { get { return m_HasPath; } }
		public NavMeshPathStatus pathStatus { get { return NavMeshPathStatus.PathComplete; } }

		// The next corner of the straight path: the destination itself.
		public Vector3 steeringTarget
		{
			get { return m_HasPath && !m_Stopped ? m_Destination : transform.position; }
		}

		public bool SetDestination(Vector3 target)
		{
			m_Destination = target;
			m_HasPath = true;
			return true;
		}

		public void ResetPath()
		{
			m_HasPath = false;
		}

		public void Stop()
		{
			m_Stopped = true;
			m_Velocity = Vector3.zero;
		}

		public void Resume()
		{
			m_Stopped = false;
		}

		internal void Advance(float dt)
		{
			if (!m_enabled || !InActiveScene || dt <= 0f)
				return;
			Vector3 to = m_Destination - transform.position;
			float left = to.magnitude;
			if (!m_HasPath || m_Stopped || left <= 0f || m_Speed <= 0f)
			{
				m_Velocity = Vector3.zero;
				return;
			}
			Vector3 dir = to.normalized;
			float step = Mathf.Min(m_Speed * dt, left);
			m_Velocity = dir * (step / dt);
			if (m_UpdatePosition)
				transform.position += dir * step;
			Vector3 flat = new Vector3(dir.x, 0f, dir.z);
			if (m_UpdateRotation && flat.sqrMagnitude > 1e-8f)
				transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), m_AngularSpeed * dt);
		}

		public void Move(Vector3 offset)
		{
			if (m_UpdatePosition)
				transform.position += offset;
		}
	}
}
