// Stand-in for the Unity engine's script life cycle (Awake/OnEnable/OnDisable/OnDestroy, destruction, messages).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Lifecycle
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly Dictionary<(Type, string), MethodInfo[]> s_methods = new Dictionary<(Type, string), MethodInfo[]>();

		// Methods called `name` on the type and its bases up to MonoBehaviour, most derived first.
		internal static MethodInfo[] FindMethods(Type type, string name)
		{
			(Type, string) key = (type, name);
			MethodInfo[] found;
			if (s_methods.TryGetValue(key, out found))
				return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(Flags))
					if (m.Name == name && !m.IsGenericMethodDefinition)
						list.Add(m);
			found = list.ToArray();
			s_methods[key] = found;
			return found;
		}

		// paramCount -1: a method without parameters, else one with a single parameter.
		internal static MethodInfo FindMethod(Type type, string name, int paramCount)
		{
			MethodInfo[] all = FindMethods(type, name);
			foreach (MethodInfo m in all)
				if (m.GetParameters().Length == (paramCount < 0 ? 0 : paramCount))
					return m;
			if (paramCount < 0)
				foreach (MethodInfo m in all)
					if (m.GetParameters().Length == 1)
						return m;
			return null;
		}

		internal static object Call(object target, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		internal static object CallMessage(MonoBehaviour mb, string name)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, 0);
			return m != null ? Call(mb, m, null) : null;
		}

		// Brings a script's Awake / OnEnable / OnDisable state in line with its object's activity.
		internal static void Refresh(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb == null || mb.m_destroyed)
				return;
			GameObject go = mb.m_gameObject;
			if ((object)go == null || !go.m_inScene || go.m_destroyed || Engine.s_deferAwake)
				return;
			bool active = go.activeInHierarchy;
			if (active && !mb.m_awoken)
			{
				mb.m_awoken = true;
				Engine.s_behaviours.Add(mb);
				Engine.s_pendingStart.Add(mb);
				CallMessage(mb, "Awake");
				if (mb.m_destroyed)
					return;
				active = go.activeInHierarchy;
			}
			bool live = mb.m_awoken && active && mb.m_enabled && !mb.m_destroyed;
			if (live && !mb.m_live)
			{
				mb.m_live = true;
				CallMessage(mb, "OnEnable");
			}
			else if (!live && mb.m_live)
			{
				mb.m_live = false;
				CallMessage(mb, "OnDisable");
			}
			if (!go.activeInHierarchy && !mb.m_destroyed)
				Coroutines.Stop(mb, null);
		}

		internal static void RefreshTree(GameObject go)
		{
			if (!go.m_inScene || go.m_destroyed)
				return;
			foreach (Component c in go.m_components.ToArray())
				Refresh(c);
			if ((object)go.m_transform == null)
				return;
			foreach (Transform child in go.m_transform.m_children.ToArray())
				RefreshTree(child.gameObject);
		}

		// Destruction

		internal static void Destroy(Object obj)
		{
			if (obj.m_destroyed)
				return;
			GameObject go = obj as GameObject;
			if ((object)go != null)
			{
				DestroyGameObject(go);
				return;
			}
			Component c = obj as Component;
			if ((object)c != null)
			{
				if (c is Transform)
				{
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					return;
				}
				MonoBehaviour mb = c as MonoBehaviour;
				if ((object)mb != null)
				{
					if (mb.m_live)
					{
						mb.m_live = false;
						CallMessage(mb, "OnDisable");
					}
					if (mb.m_awoken && !mb.m_destroyed)
						CallMessage(mb, "OnDestroy");
				}
				if ((object)c.m_gameObject != null)
					c.m_gameObject.m_components.Remove(c);
				ForgetComponent(c);
				return;
			}
			obj.DestroyInternal();
		}

		static void ForgetComponent(Component c)
		{
			c.DestroyInternal();
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb != null)
			{
				Coroutines.Stop(mb, null);
				Invokes.Cancel(mb);
				Engine.s_behaviours.Remove(mb);
				Engine.s_pendingStart.Remove(mb);
			}
		}

		static void CollectTree(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform child in go.m_transform.m_children)
				CollectTree(child.gameObject, list);
		}

		static void DestroyGameObject(GameObject root)
		{
			if (root.m_dying)
				return;
			List<GameObject> tree = new List<GameObject>();
			CollectTree(root, tree);
			foreach (GameObject go in tree)
				go.m_dying = true;
			foreach (GameObject go in tree)
				foreach (Component c in go.m_components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if ((object)mb != null && mb.m_live)
					{
						mb.m_live = false;
						CallMessage(mb, "OnDisable");
					}
				}
			foreach (GameObject go in tree)
				foreach (Component c in go.m_components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if ((object)mb != null && mb.m_awoken && !mb.m_destroyed)
						CallMessage(mb, "OnDestroy");
				}
			Transform parent = root.m_transform.m_parent;
			if ((object)parent != null)
				parent.m_children.Remove(root.m_transform);
			foreach (GameObject go in tree)
			{
				foreach (Component c in go.m_components.ToArray())
					ForgetComponent(c);
				go.DestroyInternal();
			}
		}

		// Messages

		static MethodInfo FindReceiver(Type type, string name, object value, bool hasValue)
		{
			MethodInfo[] all = FindMethods(type, name);
			MethodInfo noArg = null;
			MethodInfo oneArg = null;
			foreach (MethodInfo m in all)
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0 && noArg == null)
					noArg = m;
				else if (ps.Length == 1 && oneArg == null)
				{
					Type pt = ps[0].ParameterType;
					if (value == null ? (!pt.IsValueType || !hasValue) : pt.IsInstanceOfType(value))
						oneArg = m;
				}
			}
			if (hasValue)
				return oneArg ?? noArg;
			return noArg ?? oneArg;
		}

		static bool Deliver(GameObject go, string name, object value, bool hasValue)
		{
			bool received = false;
			foreach (Component c in go.m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if ((object)mb == null || mb.m_destroyed)
					continue;
				MethodInfo m = FindReceiver(mb.GetType(), name, value, hasValue);
				if (m == null)
					continue;
				received = true;
				object[] args = null;
				if (m.GetParameters().Length == 1)
				{
					Type pt = m.GetParameters()[0].ParameterType;
					args = new object[] { value ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
				}
				Call(mb, m, args);
			}
			return received;
		}

		static void NoReceiver(string name, SendMessageOptions options, GameObject go)
		{
			if (options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver! (" + go.name + ")");
		}

		internal static void Send(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
		{
			if (!go || !go.activeInHierarchy)
				return;
			if (!Deliver(go, name, value, hasValue))
				NoReceiver(name, options, go);
		}

		internal static void Broadcast(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
		{
			if (!go || !go.activeInHierarchy)
				return;
			List<GameObject> tree = new List<GameObject>();
			CollectTree(go, tree);
			bool received = false;
			foreach (GameObject g in tree)
				if (!g.m_destroyed && g.activeInHierarchy && Deliver(g, name, value, hasValue))
					received = true;
			if (!received)
				NoReceiver(name, options, go);
		}

		internal static void Upwards(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
		{
			if (!go || !go.activeInHierarchy)
				return;
			bool received = false;
			for (Transform t = go.m_transform; (object)t != null; t = t.m_parent)
				if (!t.m_destroyed && Deliver(t.gameObject, name, value, hasValue))
					received = true;
			if (!received)
				NoReceiver(name, options, go);
		}
	}
}
