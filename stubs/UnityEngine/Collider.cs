// Stand-in for the Unity engine's Collider (engine not available here): holds its values and gives Physics its shape
// in world space (a collider kind without a shape of its own counts as its bounds).

namespace UnityEngine
{
	public class Collider : Component
	{
		[SerializeField] private bool m_Enabled = true;
		[SerializeField] private bool m_IsTrigger;
		[SerializeField] private PhysicMaterial m_Material;
		// Instance id of the collider that made its own copy of the material (Unity's collider.material).
		private int m_InstancedFor;

		public Collider()
		{
			Physics.s_colliders.Add(this);
		}

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

		public PhysicMaterial material
		{
			get
			{
				if (m_InstancedFor != GetInstanceID())
				{
					PhysicMaterial copy = new PhysicMaterial();
					if (m_Material != null)
					{
						copy.name = m_Material.name + " (Instance)";
						copy.dynamicFriction = m_Material.dynamicFriction;
						copy.staticFriction = m_Material.staticFriction;
						copy.bounciness = m_Material.bounciness;
						copy.frictionCombine = m_Material.frictionCombine;
						copy.bounceCombine = m_Material.bounceCombine;
					}
					m_Material = copy;
					m_InstancedFor = GetInstanceID();
				}
				return m_Material;
			}
			set
			{
				m_Material = value;
				m_InstancedFor = GetInstanceID();
			}
		}

		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody body = t.GetComponent<Rigidbody>();
					if (body != null)
						return body;
				}
				return null;
			}
		}

		// World-space box around the collider's shape.
		public Bounds bounds
		{
			get
			{
				Transform t = transform;
				Bounds local = LocalBounds();
				Vector3 scale = t.lossyScale;
				Vector3 ext = Vector3.Scale(local.extents, new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
				Vector3 r = t.rotation * Vector3.right * ext.x;
				Vector3 u = t.rotation * Vector3.up * ext.y;
				Vector3 f = t.rotation * Vector3.forward * ext.z;
				Vector3 world = new Vector3(
					Mathf.Abs(r.x) + Mathf.Abs(u.x) + Mathf.Abs(f.x),
					Mathf.Abs(r.y) + Mathf.Abs(u.y) + Mathf.Abs(f.y),
					Mathf.Abs(r.z) + Mathf.Abs(u.z) + Mathf.Abs(f.z));
				return new Bounds(t.TransformPoint(local.center), world * 2f);
			}
		}

		// A ray against this collider alone (enabled, on an active object), whatever its layer.
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			return IsLive && Physics.RayHit(this, WorldShape(), ray.origin, ray.direction, distance, ref hitInfo);
		}

		// Enabled, on an active object of the scene.
		internal bool IsLive { get { return m_Enabled && InActiveScene; } }

		internal virtual Bounds LocalBounds()
		{
			return new Bounds(Vector3.zero, Vector3.zero);
		}

		internal virtual Shape WorldShape()
		{
			Bounds b = bounds;
			return Shape.Box(b.center, Quaternion.identity, b.extents);
		}

		// The capsule of a Y-axis capsule collider or character controller.
		internal Shape CapsuleShape(Vector3 center, float radius, float height)
		{
			Transform t = transform;
			Vector3 scale = t.lossyScale;
			float r = radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.z));
			float half = Mathf.Max(0f, height * Mathf.Abs(scale.y) * 0.5f - r);
			Vector3 c = t.TransformPoint(center);
			Vector3 up = t.rotation * Vector3.up;
			return Shape.Capsule(c - up * half, c + up * half, r);
		}
	}
}
