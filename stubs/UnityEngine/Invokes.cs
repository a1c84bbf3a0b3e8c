// Stand-in for the Unity engine's Invoke scheduling (engine not available here).
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Invokes
	{
		sealed class Entry
		{
			public MonoBehaviour owner;
			public string method;
			public float due;
			public bool cancelled;
		}

		static readonly List<Entry> s_entries = new List<Entry>();

		internal static void Add(MonoBehaviour owner, string method, float time)
		{
			Entry e = new Entry();
			e.owner = owner;
			e.method = method;
			e.due = Time.time + time;
			s_entries.Add(e);
		}

		internal static void Cancel(MonoBehaviour owner)
		{
			foreach (Entry e in s_entries.ToArray())
				if (ReferenceEquals(e.owner, owner))
				{
					e.cancelled = true;
					s_entries.Remove(e);
				}
		}

		internal static void Run()
		{
			foreach (Entry e in s_entries.ToArray())
			{
				if (e.cancelled)
					continue;
				if (e.owner.m_destroyed)
				{
					s_entries.Remove(e);
					continue;
				}
				if (Time.time < e.due)
					continue;
				s_entries.Remove(e);
				MethodInfo m = Lifecycle.FindMethod(e.owner.GetType(), e.method, 0);
				if (m == null)
				{
					Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
					continue;
				}
				Lifecycle.Call(e.owner, m, null);
			}
		}

		internal static void Clear()
		{
			s_entries.Clear();
		}
	}
}
