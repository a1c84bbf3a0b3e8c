// Stand-in for the Unity engine's Component (engine not available here).
using System;

namespace UnityEngine
{
	/// <summary>
	/// Ties a component to its GameObject, to which lookups and messages are forwarded. Create puts
	/// the owner in a thread-static field that the constructor reads, so gameObject is already set
	/// while a derived constructor runs, and a component made by new alone has no GameObject.
	/// </summary>
	public class Component : Object
	{
		[ThreadStatic] static GameObject s_constructingOwner;

		internal GameObject m_gameObject;

		public Component()
		{
			m_gameObject = s_constructingOwner;
			s_constructingOwner = null;
		}

		internal static Component Create(Type type, GameObject owner)
		{
			GameObject previous = s_constructingOwner;
			s_constructingOwner = owner;
			try
			{
				Component c = (Component)Activator.CreateInstance(type, true);
				c.m_gameObject = owner;
				return c;
			}
			finally
			{
				s_constructingOwner = previous;
			}
		}

		public GameObject gameObject { get { return m_gameObject; } }

		// Not destroyed, on an active object of the scene: what Physics queries and moves.
		internal bool InActiveScene
		{
			get
			{
				GameObject go = m_gameObject;
				return !m_destroyed && (object)go != null && go.m_inScene && !go.m_destroyed && go.activeInHierarchy;
			}
		}
		public Transform transform { get { return (object)m_gameObject != null ? m_gameObject.m_transform : null; } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }

		public override string name
		{
			get { return (object)m_gameObject != null ? m_gameObject.name : base.name; }
			set { if ((object)m_gameObject != null) m_gameObject.name = value; else base.name = value; }
		}

		public bool CompareTag(string tag)
		{
			return m_gameObject.CompareTag(tag);
		}

		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }

		public void SendMessage(string methodName) { m_gameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { m_gameObject.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { m_gameObject.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName) { m_gameObject.BroadcastMessage(methodName); }
		public void BroadcastMessage(string methodName, object parameter) { m_gameObject.BroadcastMessage(methodName, parameter); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { m_gameObject.BroadcastMessage(methodName, options); }
		public void SendMessageUpwards(string methodName, object value) { m_gameObject.SendMessageUpwards(methodName, value); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { m_gameObject.SendMessageUpwards(methodName, options); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessageUpwards(methodName, value, options); }
	}
}
