// Stand-in for the Unity engine's Renderer (engine not available here): holds its materials, draws nothing.

namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] private bool m_Enabled = true;
		[SerializeField] private Material[] m_Materials = new Material[0];
		[SerializeField] private bool m_UseLightProbes;
		[SerializeField] private Transform m_LightProbeAnchor;
		// Instance id of the renderer that made its own copies of the materials (Unity's renderer.material).
		private int m_InstancedFor;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool useLightProbes { get { return m_UseLightProbes; } set { m_UseLightProbes = value; } }
		public Transform lightProbeAnchor { get { return m_LightProbeAnchor; } set { m_LightProbeAnchor = value; } }

		// Nothing is drawn; a renderer counts as seen while it is enabled and its object active.
		public bool isVisible
		{
			get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
		}

		public Material material
		{
			get
			{
				Instance();
				return m_Materials[0];
			}
			set
			{
				if (m_Materials.Length == 0)
					m_Materials = new Material[1];
				m_Materials[0] = value;
				m_InstancedFor = GetInstanceID();
			}
		}

		private void Instance()
		{
			if (m_Materials.Length == 0)
				m_Materials = new Material[] { new Material() };
			if (m_InstancedFor == GetInstanceID())
				return;
			for (int i = 0; i < m_Materials.Length; i++)
			{
				if (m_Materials[i] == null)
					continue;
				Material copy = new Material(m_Materials[i]);
				copy.name = m_Materials[i].name + " (Instance)";
				m_Materials[i] = copy;
			}
			m_InstancedFor = GetInstanceID();
		}

		// World-space box of the mesh this renderer shows (empty at the object's position when there is none).
		public Bounds bounds
		{
			get
			{
				Transform t = transform;
				Bounds local = LocalMeshBounds();
				Vector3[] corners = new Vector3[8];
				Vector3 min = local.min;
				Vector3 max = local.max;
				for (int i = 0; i < 8; i++)
					corners[i] = t.TransformPoint(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z));
				Vector3 lo = corners[0];
				Vector3 hi = corners[0];
				for (int i = 1; i < 8; i++)
				{
					lo = Vector3.Min(lo, corners[i]);
					hi = Vector3.Max(hi, corners[i]);
				}
				return new Bounds((lo + hi) * 0.5f, hi - lo);
			}
		}

		internal virtual Bounds LocalMeshBounds()
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			if (filter != null && filter.sharedMesh != null)
				return filter.sharedMesh.bounds;
			return new Bounds();
		}
	}
}
