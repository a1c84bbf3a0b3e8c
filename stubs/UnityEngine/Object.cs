// Stand-in for the Unity engine's Object (engine not available here).
using System;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextInstanceId = 1;

		internal int m_instanceId;
		internal bool m_destroyed;
		string m_name = "";

		public Object()
		{
			m_instanceId = s_nextInstanceId++;
		}

		public virtual string name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID()
		{
			return m_instanceId;
		}

		internal static int NewInstanceId()
		{
			return s_nextInstanceId++;
		}

		public override int GetHashCode()
		{
			return m_instanceId;
		}

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
				return false;
			return CompareObjects(this, other as Object);
		}

		public override string ToString()
		{
			if (m_destroyed)
				return "null";
			return name + " (" + GetType().FullName + ")";
		}

		static bool CompareObjects(Object a, Object b)
		{
			bool aNull = (object)a == null || a.m_destroyed;
			bool bNull = (object)b == null || b.m_destroyed;
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator ==(Object a, Object b)
		{
			return CompareObjects(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !CompareObjects(a, b);
		}

		public static implicit operator bool(Object o)
		{
			return (object)o != null && !o.m_destroyed;
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (obj)
				Engine.ScheduleDestroy(obj, t);
		}

		public static void DestroyObject(Object obj, float t)
		{
			Destroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (obj)
				Engine.DestroyNow(obj);
		}

		/// <summary>
		/// The flag is ignored, so assets are destroyed like any other object. Unity refuses to
		/// destroy an asset unless allowDestroyingAssets is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (obj)
				Engine.DestroyNow(obj);
		}

		public static Object Instantiate(Object original)
		{
			return Cloner.Instantiate(original, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Instantiate(original, true, position, rotation);
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = Engine.FindSceneObjects(type, 1);
			return all.Length > 0 ? all[0] : null;
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return Engine.FindSceneObjects(type, int.MaxValue);
		}

		public static Object[] FindSceneObjectsOfType(Type type)
		{
			return Engine.FindSceneObjects(type, int.MaxValue);
		}

		/// <summary>
		/// Any GameObject gets the flag, including one that has a parent. Unity accepts only root
		/// objects and logs a warning for others.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			Component c = target as Component;
			if ((object)c != null)
				go = c.gameObject;
			if ((object)go != null)
				go.m_dontDestroyOnLoad = true;
		}

		internal virtual void DestroyInternal()
		{
			m_destroyed = true;
		}
	}
}
