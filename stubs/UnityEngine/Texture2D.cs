// Stand-in for the Unity engine's Texture2D (engine not available here): a blank picture that keeps its pixels.

namespace UnityEngine
{
	public sealed class Texture2D : Texture
	{
		private Color[] m_Pixels;

		// The blank picture that stands in for a texture file that is not here.
		internal Texture2D()
		{
			m_Width = 256;
			m_Height = 256;
		}

		public Texture2D(int width, int height)
		{
			m_Width = width;
			m_Height = height;
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
				return;
			if (m_Pixels == null)
				m_Pixels = new Color[m_Width * m_Height];
			m_Pixels[y * m_Width + x] = color;
		}

		public void Apply()
		{
		}
	}
}
