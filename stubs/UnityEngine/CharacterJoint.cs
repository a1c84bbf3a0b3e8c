// Stand-in for the Unity engine's CharacterJoint (engine not available here): holds its limit.

namespace UnityEngine
{
	public sealed class CharacterJoint : Joint
	{
		[SerializeField] private SoftJointLimit m_LowTwistLimit = new SoftJointLimit { limit = -20f };

		public SoftJointLimit lowTwistLimit { get { return m_LowTwistLimit; } set { m_LowTwistLimit = value; } }
	}
}
