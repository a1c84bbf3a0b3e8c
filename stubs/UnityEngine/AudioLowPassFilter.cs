// Stand-in for the Unity engine's AudioLowPassFilter (engine not available here).

namespace UnityEngine
{
	public sealed class AudioLowPassFilter : Behaviour
	{
		[SerializeField] private float m_CutoffFrequency = 5000f;

		public float cutoffFrequency { get { return m_CutoffFrequency; } set { m_CutoffFrequency = value; } }
	}
}
