// Stand-in for the Unity engine's Invoke/InvokeRepeating scheduling (engine not available here).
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
			public float repeat;
			public bool cancelled;
		}

		static readonly List<Entry> s_entries = new List<Entry>();

		internal static void Add(MonoBehaviour owner, string method, float time, float repeat)
		{
			Entry e = new Entry();
			e.owner = owner;
			e.method = method;
			e.due = Time.time + time;
			e.repeat = repeat;
			s_entries.Add(e);
		}

		internal static void Cancel(MonoBehaviour owner, string method)
		{
			foreach (Entry e in s_entries.ToArray())
				if (ReferenceEquals(e.owner, owner) && (method == null || e.method == method))
				{
					e.cancelled = true;
					s_entries.Remove(e);
				}
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			foreach (Entry e in s_entries)
				if (ReferenceEquals(e.owner, owner) && (method == null || e.method == method))
					return true;
			return false;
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
				if (e.repeat > 0f)
					e.due += e.repeat;
				else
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
