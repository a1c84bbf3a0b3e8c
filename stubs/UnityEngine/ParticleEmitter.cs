// Stand-in for the Unity engine's legacy ParticleEmitter (engine not available here): holds its values, shows nothing.

namespace UnityEngine
{
	public class ParticleEmitter : Component
	{
		[SerializeField] private float m_MinSize = 0.1f;
		[SerializeField] private float m_MaxSize = 0.1f;
		[SerializeField] private float m_MinEnergy = 3f;
		[SerializeField] private float m_MaxEnergy = 3f;
		[SerializeField] private float m_RndAngularVelocity;

		public float minSize { get { return m_MinSize; } set { m_MinSize = value; } }
		public float maxSize { get { return m_MaxSize; } set { m_MaxSize = value; } }
		public float minEnergy { get { return m_MinEnergy; } set { m_MinEnergy = value; } }
		public float maxEnergy { get { return m_MaxEnergy; } set { m_MaxEnergy = value; } }
		public float rndAngularVelocity { get { return m_RndAngularVelocity; } set { m_RndAngularVelocity = value; } }

		/// <summary>
		/// The body is empty, so no particle appears, whereas Unity's legacy emitter spawns one
		/// particle with these values.
		/// </summary>
		public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color, float rotation, float angularVelocity)
		{
		}
	}
}
