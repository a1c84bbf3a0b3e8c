// Stand-in for the Unity engine's BoxCollider (engine not available here): an oriented box for Physics (a negative
// size counts as its size).

namespace UnityEngine
{
	public sealed class BoxCollider : Collider
	{
		[SerializeField] private Vector3 m_Center;
		[SerializeField] private Vector3 m_Size = Vector3.one;

		// As in Unity, a box added to an object that shows a mesh takes the mesh's bounds.
		public BoxCollider()
		{
			Renderer shown = (object)m_gameObject != null ? m_gameObject.GetComponent<Renderer>() : null;
			if ((object)shown == null)
				return;
			Bounds mesh = shown.LocalMeshBounds();
			if (mesh.size != Vector3.zero)
			{
				m_Center = mesh.center;
				m_Size = mesh.size;
			}
		}

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Size; } set { m_Size = value; } }
		public Vector3 extents { get { return m_Size * 0.5f; } set { m_Size = value * 2f; } }

		internal override Bounds LocalBounds()
		{
			return new Bounds(m_Center, Abs(m_Size));
		}

		internal override Shape WorldShape()
		{
			Transform t = transform;
			Vector3 scale = t.lossyScale;
			Vector3 half = Vector3.Scale(Abs(m_Size) * 0.5f, Abs(scale));
			return Shape.Box(t.TransformPoint(m_Center), t.rotation, half);
		}

		static Vector3 Abs(Vector3 v)
		{
			return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
		}
	}
}
