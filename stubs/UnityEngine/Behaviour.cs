// Stand-in for the Unity engine's Behaviour (engine not available here).
namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value)
					return;
				m_enabled = value;
				if ((object)m_gameObject != null && m_gameObject.m_inScene && !m_destroyed)
					Lifecycle.Refresh(this);
			}
		}
	}
}
