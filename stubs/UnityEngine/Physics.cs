// Stand-in for the Unity engine's Physics (engine not available here). Casts and overlaps are computed at the call
// from the enabled colliders of active objects (each Collider gives its shape; a CharacterController is its capsule),
// honouring the layer mask. As in Unity 4: rays and casts hit triggers too (raycastsHitTriggers is on by default
// there) and miss a collider they start inside; OverlapSphere tests the colliders' bounding boxes. Engine's frame
// loop calls Simulate each fixed step: non-kinematic rigidbodies move by their velocity (gravity, drag), then
// OnTriggerEnter/Stay/Exit go to both objects of a pair with a trigger and a rigidbody or character controller, and
// OnCollisionEnter to both objects where a non-kinematic body starts touching a collider; IgnoreCollision pairs
// make neither. MoveAgents, called each frame after Update, walks each NavMeshAgent straight to its destination.
// There is no collision response.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Physics
	{
		private const int DefaultRaycastLayers = -5;
		private const int AllLayers = -1;

		private static Vector3 s_Gravity = new Vector3(0f, -9.81f, 0f);

		internal static readonly List<Collider> s_colliders = new List<Collider>();
		internal static readonly List<Rigidbody> s_bodies = new List<Rigidbody>();
		internal static readonly List<NavMeshAgent> s_agents = new List<NavMeshAgent>();
		private static readonly HashSet<long> s_ignored = new HashSet<long>();
		// Pairs touching after the last step, by PairKey.
		private static Dictionary<long, Collider[]> s_triggers = new Dictionary<long, Collider[]>();
		private static Dictionary<long, Collider[]> s_contacts = new Dictionary<long, Collider[]>();

		public static Vector3 gravity
		{
			get { return s_Gravity; }
			set { s_Gravity = value; }
		}

		// Queries

		public static bool Raycast(Vector3 origin, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit hitInfo;
			return Raycast(origin, direction, out hitInfo, distance, layerMask);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Nearest(RaycastAll(origin, direction, distance, layerMask), out hitInfo);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, distance, layerMask);
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider c in Live(layerMask))
			{
				RaycastHit hit = new RaycastHit();
				if (RayHit(c, c.WorldShape(), origin, direction, distance, ref hit))
					hits.Add(hit);
			}
			return hits.ToArray();
		}

		public static RaycastHit[] RaycastAll(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return RaycastAll(ray.origin, ray.direction, distance, layerMask);
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask);
		}

		public static bool SphereCast(Ray ray, float radius, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return SweepAll(ray.origin, ray.origin, radius, ray.direction, distance, layerMask).Length > 0;
		}

		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return SweepAll(origin, origin, radius, direction, distance, layerMask);
		}

		public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Nearest(SweepAll(point1, point2, radius, direction, distance, layerMask), out hitInfo);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
		{
			List<Collider> found = new List<Collider>();
			foreach (Collider c in Live(layerMask))
			{
				Bounds b = c.bounds;
				Vector3 lo = b.min;
				Vector3 hi = b.max;
				Vector3 nearest = new Vector3(Mathf.Clamp(position.x, lo.x, hi.x), Mathf.Clamp(position.y, lo.y, hi.y), Mathf.Clamp(position.z, lo.z, hi.z));
				if ((nearest - position).sqrMagnitude <= radius * radius)
					found.Add(c);
			}
			return found.ToArray();
		}

		public static void IgnoreCollision(Collider collider1, Collider collider2)
		{
			if ((object)collider1 != null && (object)collider2 != null)
				s_ignored.Add(PairKey(collider1, collider2));
		}

		internal static bool RayHit(Collider c, Shape shape, Vector3 origin, Vector3 direction, float distance, ref RaycastHit hit)
		{
			Vector3 dir = direction.normalized;
			float t;
			Vector3 normal;
			if (dir == Vector3.zero || !shape.Ray(origin, dir, distance, out t, out normal))
				return false;
			hit.point = origin + dir * t;
			hit.normal = normal;
			hit.distance = t;
			hit.collider = c;
			return true;
		}

		static RaycastHit[] SweepAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float distance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			Vector3 dir = direction.normalized;
			if (dir == Vector3.zero)
				return hits.ToArray();
			foreach (Collider c in Live(layerMask))
			{
				float t;
				Vector3 point, normal;
				if (!c.WorldShape().Sweep(point1, point2, radius, dir, distance, out t, out point, out normal))
					continue;
				RaycastHit hit = new RaycastHit();
				hit.point = point;
				hit.normal = normal;
				hit.distance = t;
				hit.collider = c;
				hits.Add(hit);
			}
			return hits.ToArray();
		}

		static bool Nearest(RaycastHit[] hits, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (RaycastHit hit in hits)
				if (!found || hit.distance < hitInfo.distance)
				{
					hitInfo = hit;
					found = true;
				}
			return found;
		}

		static List<Collider> Live(int layerMask)
		{
			s_colliders.RemoveAll(c => c.m_destroyed);
			List<Collider> live = new List<Collider>();
			foreach (Collider c in s_colliders)
				if (c.IsLive && (layerMask & (1 << c.gameObject.layer)) != 0)
					live.Add(c);
			return live;
		}

		static long PairKey(Collider a, Collider b)
		{
			int x = a.GetInstanceID();
			int y = b.GetInstanceID();
			return x < y ? ((long)x << 32) | (uint)y : ((long)y << 32) | (uint)x;
		}

		// The simulation

		internal static void Simulate(float dt)
		{
			s_bodies.RemoveAll(b => b.m_destroyed);
			Dictionary<Rigidbody, Vector3> moves = new Dictionary<Rigidbody, Vector3>();
			foreach (Rigidbody body in s_bodies.ToArray())
				if (body.IsSimulated)
					moves[body] = body.Advance(dt);

			List<Collider> live = Live(AllLayers);
			int n = live.Count;
			Shape[] shapes = new Shape[n];
			Bounds[] boxes = new Bounds[n];
			Rigidbody[] bodies = new Rigidbody[n];
			bool[] detect = new bool[n];
			for (int i = 0; i < n; i++)
			{
				shapes[i] = live[i].WorldShape();
				boxes[i] = live[i].bounds;
				bodies[i] = live[i].attachedRigidbody;
				detect[i] = (object)bodies[i] == null || bodies[i].detectCollisions;
			}

			Dictionary<long, Collider[]> triggers = new Dictionary<long, Collider[]>();
			Dictionary<long, Collider[]> contacts = new Dictionary<long, Collider[]>();
			for (int i = 0; i < n; i++)
			{
				if (!detect[i])
					continue;
				for (int j = i + 1; j < n; j++)
				{
					Collider a = live[i];
					Collider b = live[j];
					bool trigger = a.isTrigger || b.isTrigger;
					if (trigger ? !MakesTriggers(a, bodies[i]) && !MakesTriggers(b, bodies[j]) : !Dynamic(bodies[i]) && !Dynamic(bodies[j]))
						continue;
					if (!detect[j] || a.gameObject == b.gameObject || ((object)bodies[i] != null && bodies[i] == bodies[j]))
						continue;
					long key = PairKey(a, b);
					if (s_ignored.Contains(key) || !Touch(boxes[i], boxes[j]) || !shapes[i].Overlaps(shapes[j]))
						continue;
					(trigger ? triggers : contacts)[key] = new Collider[] { a, b };
				}
			}

			Dictionary<long, Collider[]> oldTriggers = s_triggers;
			Dictionary<long, Collider[]> oldContacts = s_contacts;
			s_triggers = triggers;
			s_contacts = contacts;
			foreach (KeyValuePair<long, Collider[]> pair in triggers)
				SendTrigger(pair.Value[0], pair.Value[1], oldTriggers.Remove(pair.Key) ? "OnTriggerStay" : "OnTriggerEnter");
			foreach (Collider[] pair in oldTriggers.Values)
				if (pair[0].IsLive && pair[1].IsLive)
					SendTrigger(pair[0], pair[1], "OnTriggerExit");
			// Only OnCollisionEnter is sent, on the step where a pair starts touching; Unity also
			// sends OnCollisionStay while the pair keeps touching and OnCollisionExit when it
			// parts.
			foreach (KeyValuePair<long, Collider[]> pair in contacts)
				if (!oldContacts.ContainsKey(pair.Key))
					SendCollision(pair.Value[0], pair.Value[1], moves);
		}

		static bool MakesTriggers(Collider c, Rigidbody body)
		{
			return (object)body != null || c is CharacterController;
		}

		static bool Dynamic(Rigidbody body)
		{
			return (object)body != null && !body.isKinematic;
		}

		static bool Touch(Bounds a, Bounds b)
		{
			Vector3 alo = a.min, ahi = a.max, blo = b.min, bhi = b.max;
			return alo.x <= bhi.x && blo.x <= ahi.x && alo.y <= bhi.y && blo.y <= ahi.y && alo.z <= bhi.z && blo.z <= ahi.z;
		}

		// To each collider's object and to its rigidbody's object, with the other collider.
		static void SendTrigger(Collider a, Collider b, string message)
		{
			Deliver(a.gameObject, message, b);
			Rigidbody body = a.attachedRigidbody;
			if ((object)body != null && body.gameObject != a.gameObject)
				Deliver(body.gameObject, message, b);
			if (!b)
				return;
			Deliver(b.gameObject, message, a);
			body = b.attachedRigidbody;
			if ((object)body != null && body.gameObject != b.gameObject)
				Deliver(body.gameObject, message, a);
		}

		// To the rigidbody's object (else the collider's) on each side; the contact is where the moving body's
		// centre, on its way this step, first met the other collider, else the other collider's nearest point.
		static void SendCollision(Collider a, Collider b, Dictionary<Rigidbody, Vector3> moves)
		{
			Rigidbody bodyA = a.attachedRigidbody;
			if (!Dynamic(bodyA))
			{
				Collider swap = a;
				a = b;
				b = swap;
				bodyA = a.attachedRigidbody;
			}
			Vector3 step;
			if (!moves.TryGetValue(bodyA, out step))
				step = Vector3.zero;
			Vector3 from = a.WorldShape().Center - step;
			Shape other = b.WorldShape();
			float t;
			Vector3 point, normal;
			if (step != Vector3.zero && other.Ray(from, step.normalized, step.magnitude, out t, out normal))
				point = from + step.normalized * t;
			else
			{
				point = other.SurfacePoint(from, out normal);
				if (normal == Vector3.zero)
					normal = step != Vector3.zero ? -step.normalized : Vector3.up;
			}
			Rigidbody bodyB = b.attachedRigidbody;
			GameObject receiverA = bodyA.gameObject;
			GameObject receiverB = (object)bodyB != null ? bodyB.gameObject : b.gameObject;
			Deliver(receiverA, "OnCollisionEnter", Contact(b, point, normal));
			if (receiverB)
				Deliver(receiverB, "OnCollisionEnter", Contact(a, point, -normal));
		}

		/// <summary>
		/// Only the other collider and a single contact point are filled in here; Unity's Collision
		/// also gives the relative velocity and every contact point of the pair.
		/// </summary>
		static Collision Contact(Collider other, Vector3 point, Vector3 normal)
		{
			Collision collision = new Collision();
			collision.collider = other;
			ContactPoint contact = new ContactPoint();
			contact.point = point;
			contact.normal = normal;
			collision.contacts = new ContactPoint[] { contact };
			return collision;
		}

		static void Deliver(GameObject go, string message, object value)
		{
			if (go)
				Lifecycle.Send(go, message, value, true, SendMessageOptions.DontRequireReceiver);
		}

		internal static void MoveAgents(float dt)
		{
			s_agents.RemoveAll(a => a.m_destroyed);
			foreach (NavMeshAgent agent in s_agents.ToArray())
				agent.Advance(dt);
		}

		internal static void Reset()
		{
			s_colliders.Clear();
			s_bodies.Clear();
			s_agents.Clear();
			s_ignored.Clear();
			s_triggers.Clear();
			s_contacts.Clear();
		}
	}
}
