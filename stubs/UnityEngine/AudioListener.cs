// Stand-in for the Unity engine's AudioListener (engine not available here).

namespace UnityEngine
{
	public sealed class AudioListener : Behaviour
	{
		private static float s_Volume = 1f;

		public static float volume
		{
			get { return s_Volume; }
			set { s_Volume = value; }
		}
	}
}
