// Stand-in for the Unity engine's ParticleSystem (engine not available here): holds its values, shows nothing.

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		[SerializeField] private float m_StartLifetime = 5f;
		[SerializeField] private float m_StartSpeed = 5f;
		[SerializeField] private bool m_EnableEmission = true;

		public float startLifetime { get { return m_StartLifetime; } set { m_StartLifetime = value; } }
		public float startSpeed { get { return m_StartSpeed; } set { m_StartSpeed = value; } }
		public bool enableEmission { get { return m_EnableEmission; } set { m_EnableEmission = value; } }

		public void Play()
		{
		}
	}
}
