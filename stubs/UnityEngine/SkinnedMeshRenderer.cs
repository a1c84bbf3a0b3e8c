// Stand-in for the Unity engine's SkinnedMeshRenderer (engine not available here).

namespace UnityEngine
{
	public sealed class SkinnedMeshRenderer : Renderer
	{
		[SerializeField] private Mesh m_Mesh;
		[SerializeField] private SkinQuality m_Quality;

		public SkinQuality quality { get { return m_Quality; } set { m_Quality = value; } }

		internal override Bounds LocalMeshBounds()
		{
			return m_Mesh != null ? m_Mesh.bounds : new Bounds();
		}
	}
}
