// Stand-in for the Unity engine's GL (engine not available here): immediate-mode drawing, nothing is drawn.

namespace UnityEngine
{
	public sealed class GL
	{
		public const int QUADS = 7;

		public static void Begin(int mode)
		{
		}

		public static void End()
		{
		}

		public static void Vertex3(float x, float y, float z)
		{
		}

		public static void Color(Color c)
		{
		}

		public static void PushMatrix()
		{
		}

		public static void PopMatrix()
		{
		}

		public static void LoadPixelMatrix()
		{
		}
	}
}
