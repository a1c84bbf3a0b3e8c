// Stand-in for the Unity engine's Joint (engine not available here): holds its values.

namespace UnityEngine
{
	public class Joint : Component
	{
		[SerializeField] private Rigidbody m_ConnectedBody;

		public Rigidbody connectedBody { get { return m_ConnectedBody; } set { m_ConnectedBody = value; } }
	}
}
