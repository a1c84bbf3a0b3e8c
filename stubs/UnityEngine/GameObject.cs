// Stand-in for the Unity engine's GameObject (engine not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal Transform m_transform;
		internal bool m_activeSelf = true;
		internal bool m_inScene;
		internal bool m_dontDestroyOnLoad;
		internal bool m_dying;
		string m_tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, null)
		{
		}

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			m_inScene = !Engine.s_assetMode;
			if (m_inScene)
				Engine.s_objects.Add(this);
			AddComponent(typeof(Transform));
			if (components != null)
				foreach (Type t in components)
					AddComponent(t);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return m_transform; } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }

		public string tag
		{
			get { return m_tag; }
			// Any string is stored as the tag in this stub, unlike Unity, which throws when the
			// tag is not defined in the project.
			set { m_tag = value; }
		}

		/// <summary>
		/// Any int is kept as the layer in this stub, unlike Unity, which logs an error and rejects
		/// a layer outside 0..31.
		/// </summary>
		public int layer { get; set; }

		public bool CompareTag(string tag)
		{
			// A tag that is not defined simply gives false in this stub, unlike Unity, which also
			// logs an error for it.
			return m_tag == tag;
		}

		// Active state

		public bool activeSelf { get { return m_activeSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				if (!m_activeSelf)
					return false;
				Transform p = m_transform != null ? m_transform.m_parent : null;
				return (object)p == null || p.gameObject.activeInHierarchy;
			}
		}

		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			if (m_destroyed || m_activeSelf == value)
				return;
			m_activeSelf = value;
			Lifecycle.RefreshTree(this);
		}

		public void SetActiveRecursively(bool state)
		{
			if (m_destroyed)
				return;
			SetActiveRecursivelyNoRefresh(state);
			Lifecycle.RefreshTree(this);
		}

		void SetActiveRecursivelyNoRefresh(bool state)
		{
			m_activeSelf = state;
			foreach (Transform child in m_transform.m_children.ToArray())
				child.gameObject.SetActiveRecursivelyNoRefresh(state);
		}

		// Components

		public Component AddComponent(Type componentType)
		{
			if (m_destroyed)
				return null;
			// Only m_Type0 of each RequireComponent is added in this stub, unlike Unity, which
			// also adds the types in m_Type1 and m_Type2.
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if ((object)GetComponentRaw(req.m_Type0) == null)
					AddComponent(req.m_Type0);
			}
			Component c = Component.Create(componentType, this);
			m_components.Add(c);
			if (c is Transform && (object)m_transform == null)
				m_transform = (Transform)c;
			if (m_inScene)
				Lifecycle.Refresh(c);
			return c;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		internal Component GetComponentRaw(Type type)
		{
			foreach (Component c in m_components)
				if (!c.m_destroyed && type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public Component GetComponent(Type type)
		{
			return GetComponentRaw(type);
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponentRaw(typeof(T));
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in m_components)
			{
				if (c.m_destroyed)
					continue;
				for (Type t = c.GetType(); t != null; t = t.BaseType)
					if (t.Name == type)
						return c;
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			CollectComponents(list);
			return list.ToArray();
		}

		void CollectComponents(Type type, List<Component> list)
		{
			foreach (Component c in m_components)
				if (!c.m_destroyed && type.IsInstanceOfType(c))
					list.Add(c);
		}

		void CollectComponents<T>(List<T> list)
		{
			foreach (Component c in m_components)
				if (!c.m_destroyed && c is T)
					list.Add((T)(object)c);
		}

		public Component GetComponentInChildren(Type type)
		{
			if (activeInHierarchy)
			{
				Component c = GetComponentRaw(type);
				if ((object)c != null)
					return c;
			}
			foreach (Transform child in m_transform.m_children)
			{
				Component c = child.gameObject.GetComponentInChildren(type);
				if ((object)c != null)
					return c;
			}
			return null;
		}

		public T GetComponentInChildren<T>()
		{
			return (T)(object)GetComponentInChildren(typeof(T));
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return GetComponentsInChildren(type, false);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(type, includeInactive, list);
			return list.ToArray();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(typeof(T), includeInactive, list);
			T[] result = new T[list.Count];
			for (int i = 0; i < result.Length; i++)
				result[i] = (T)(object)list[i];
			return result;
		}

		void CollectInChildren(Type type, bool includeInactive, List<Component> list)
		{
			if (!includeInactive && !activeInHierarchy)
				return;
			CollectComponents(type, list);
			foreach (Transform child in m_transform.m_children)
				child.gameObject.CollectInChildren(type, includeInactive, list);
		}

		// Messages

		public void SendMessage(string methodName)
		{
			Lifecycle.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			Lifecycle.Send(this, methodName, value, true, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			Lifecycle.Send(this, methodName, null, false, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			Lifecycle.Send(this, methodName, value, true, options);
		}

		public void BroadcastMessage(string methodName)
		{
			Lifecycle.Broadcast(this, methodName, null, false, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			Lifecycle.Broadcast(this, methodName, parameter, true, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			Lifecycle.Broadcast(this, methodName, null, false, options);
		}

		public void SendMessageUpwards(string methodName, object value)
		{
			Lifecycle.Upwards(this, methodName, value, true, SendMessageOptions.RequireReceiver);
		}

		public void SendMessageUpwards(string methodName, SendMessageOptions options)
		{
			Lifecycle.Upwards(this, methodName, null, false, options);
		}

		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			Lifecycle.Upwards(this, methodName, value, true, options);
		}

		// Finding

		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			bool rootOnly = name.StartsWith("/");
			string path = rootOnly ? name.Substring(1) : name;
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			string rest = slash < 0 ? null : path.Substring(slash + 1);
			foreach (GameObject go in Engine.s_objects.ToArray())
			{
				if (go.m_destroyed || go.name != first)
					continue;
				if (rootOnly && (object)go.m_transform.m_parent != null)
					continue;
				GameObject found = go;
				if (rest != null)
				{
					Transform t = go.m_transform.Find(rest);
					found = (object)t != null ? t.gameObject : null;
				}
				if ((object)found != null && found.activeInHierarchy)
					return found;
			}
			return null;
		}

		internal override void DestroyInternal()
		{
			base.DestroyInternal();
			Engine.s_objects.Remove(this);
		}
	}
}
