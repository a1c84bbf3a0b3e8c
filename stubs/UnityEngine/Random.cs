// Stand-in for the Unity engine's Random (engine not available here).

namespace UnityEngine
{
	public sealed class Random
	{
		private static System.Random s_Random = new System.Random();
		// In [0, 1], both ends inclusive.
		public static float value
		{
			get { return (float)(s_Random.Next(0, 16777217) / 16777216.0); }
		}

		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		// Max is exclusive; when max <= min, min is returned.
		public static int Range(int min, int max)
		{
			if (max <= min)
				return min;
			return s_Random.Next(min, max);
		}
	}
}
