// Stand-in for the Unity engine's RenderTexture (engine not available here).

namespace UnityEngine
{
	public sealed class RenderTexture : Texture
	{
		internal RenderTexture()
		{
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_Width = width;
			m_Height = height;
		}

		public RenderTexture(int width, int height, int depth)
			: this(width, height, depth, RenderTextureFormat.Default)
		{
		}

		// Nothing is drawn here.
		public bool Create()
		{
			return true;
		}

		public void Release()
		{
		}
	}
}
