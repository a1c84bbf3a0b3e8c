// Stand-in for the Unity engine's AudioClip (engine not available here): a silent clip of a set length.

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		internal float m_Length = 1f;

		public float length { get { return m_Length; } }
		public int channels { get { return 1; } }
		public int samples { get { return (int)(m_Length * 44100f); } }
	}
}
