// Stand-in for the Unity engine's MeshFilter (engine not available here).

namespace UnityEngine
{
	public sealed class MeshFilter : Component
	{
		[SerializeField] private Mesh m_Mesh;
		// Instance id of the filter that made its own copy of the mesh (Unity's meshFilter.mesh).
		private int m_InstancedFor;

		public Mesh sharedMesh
		{
			get { return m_Mesh; }
			set { m_Mesh = value; }
		}

		public Mesh mesh
		{
			get
			{
				if (m_Mesh == null)
				{
					m_Mesh = new Mesh();
					m_InstancedFor = GetInstanceID();
				}
				else if (m_InstancedFor != GetInstanceID())
				{
					string meshName = m_Mesh.name;
					m_Mesh = m_Mesh.Copy();
					m_Mesh.name = meshName + " Instance";
					m_InstancedFor = GetInstanceID();
				}
				return m_Mesh;
			}
			set
			{
				m_Mesh = value;
				m_InstancedFor = GetInstanceID();
			}
		}
	}
}
