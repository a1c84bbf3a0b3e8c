// Stand-in for the Unity engine's Instantiate (engine not available here): copies a GameObject tree and its serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>
	/// Copies a GameObject tree in two passes. The first builds the objects with empty components,
	/// and the second fills their fields through a map from each source object to its copy, so
	/// references inside the tree point at the copies, as in Unity.
	/// </summary>
	internal static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		const int MaxDepth = 7;

		internal static Object Instantiate(Object original, bool placed, Vector3 position, Quaternion rotation)
		{
			if (!original)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject;
			Component sourceComponent = original as Component;
			if ((object)sourceComponent != null)
				source = sourceComponent.gameObject;
			if ((object)source == null)
			{
				// Objects that are neither a GameObject nor a Component get a shallow field copy
				// here, so their arrays and other reference fields stay shared with the original,
				// whereas Unity's Instantiate copies serialized data.
				Object copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
				copy.m_instanceId = Object.NewInstanceId();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			bool previous = Engine.s_assetMode;
			Engine.s_assetMode = true;
			GameObject clone;
			try
			{
				clone = CloneTree(source, null, map);
			}
			finally
			{
				Engine.s_assetMode = previous;
			}
			clone.name = source.name + "(Clone)";
			foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
			{
				Component from = pair.Key as Component;
				if ((object)from != null && !(from is Transform))
					CopyComponent(from, (Component)pair.Value, map);
			}
			Transform t = clone.m_transform;
			t.m_localPosition = placed ? position : source.m_transform.position;
			t.m_localRotation = placed ? rotation : source.m_transform.rotation;
			t.m_localScale = source.m_transform.m_localScale;
			if (!Engine.s_assetMode)
			{
				AddToScene(clone);
				Lifecycle.RefreshTree(clone);
			}
			if ((object)sourceComponent != null)
				return (Object)map[sourceComponent];
			return clone;
		}

		static void AddToScene(GameObject go)
		{
			go.m_inScene = true;
			Engine.s_objects.Add(go);
			foreach (Transform child in go.m_transform.m_children)
				AddToScene(child.gameObject);
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(source.name);
			map[source] = go;
			map[source.m_transform] = go.m_transform;
			go.m_activeSelf = source.m_activeSelf;
			go.tag = source.tag;
			go.layer = source.layer;
			go.hideFlags = source.hideFlags;
			Transform t = go.m_transform;
			t.m_localPosition = source.m_transform.m_localPosition;
			t.m_localRotation = source.m_transform.m_localRotation;
			t.m_localScale = source.m_transform.m_localScale;
			if ((object)parent != null)
			{
				t.m_parent = parent;
				parent.m_children.Add(t);
			}
			foreach (Component c in source.m_components)
			{
				if (c is Transform || c.m_destroyed)
					continue;
				Component copy = Component.Create(c.GetType(), go);
				go.m_components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in source.m_transform.m_children)
				CloneTree(child.gameObject, t, map);
			return go;
		}

		static bool IsEngineType(Type t)
		{
			return t.Namespace == "UnityEngine" && t.Assembly == typeof(Object).Assembly;
		}

		static void CopyComponent(Component from, Component to, Dictionary<object, object> map)
		{
			to.hideFlags = from.hideFlags;
			for (Type t = from.GetType(); t != null && t != typeof(Component); t = t.BaseType)
			{
				if (t == typeof(MonoBehaviour))
					continue;
				if (t == typeof(Behaviour))
				{
					((Behaviour)to).m_enabled = ((Behaviour)from).m_enabled;
					continue;
				}
				CopyFields(t, from, to, map, IsEngineType(t), 0);
			}
		}

		static void CopyFields(Type t, object from, object to, Dictionary<object, object> map, bool engine, int depth)
		{
			foreach (FieldInfo f in t.GetFields(Fields))
			{
				if (!engine && !IsSerialized(f))
					continue;
				bool copied;
				object value = CopyValue(f.GetValue(from), map, engine, depth, out copied);
				if (copied)
					f.SetValue(to, value);
			}
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized)
				return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
				return false;
			return IsSerializableType(f.FieldType, true);
		}

		static bool IsSerializableType(Type t, bool allowCollection)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.IsArray)
				return allowCollection && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return allowCollection && IsSerializableType(t.GetGenericArguments()[0], false);
			if (t.IsValueType)
				return true;
			return t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t)
				&& (t.Namespace == null || !t.Namespace.StartsWith("System"));
		}

		static object CopyValue(object value, Dictionary<object, object> map, bool engine, int depth, out bool copied)
		{
			copied = true;
			// A null array, list or serializable class field stays null on the copy here, where
			// Unity's serializer gives a script an empty or new one instead.
			if (value == null)
				return null;
			object mapped;
			Object obj = value as Object;
			if ((object)obj != null)
				return map.TryGetValue(obj, out mapped) ? mapped : obj;
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || value is string || t.IsValueType)
				return value;
			if (t.IsArray)
			{
				Array source = (Array)value;
				if (source.Rank != 1)
					return value;
				Array array = Array.CreateInstance(t.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++)
				{
					bool ok;
					array.SetValue(CopyValue(source.GetValue(i), map, engine, depth + 1, out ok), i);
				}
				return array;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value)
				{
					bool ok;
					list.Add(CopyValue(item, map, engine, depth + 1, out ok));
				}
				return list;
			}
			if (engine && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				IDictionary dict = (IDictionary)Activator.CreateInstance(t);
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					bool ok;
					dict[CopyValue(entry.Key, map, true, depth + 1, out ok)] = CopyValue(entry.Value, map, true, depth + 1, out ok);
				}
				return dict;
			}
			if (t.Namespace != null && t.Namespace.StartsWith("System"))
			{
				copied = engine;
				return value;
			}
			if (engine)
			{
				if (map.TryGetValue(value, out mapped))
					return mapped;
				object clone = RuntimeHelpers.GetUninitializedObject(t);
				map[value] = clone;
				for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
					CopyFields(bt, value, clone, map, true, depth + 1);
				return clone;
			}
			// Nested serialized classes deeper than MaxDepth levels are left at their defaults
			// here, where Unity stops at 10 levels.
			if (depth >= MaxDepth || !IsSerializableType(t, false))
			{
				copied = false;
				return null;
			}
			object copy;
			try
			{
				copy = Activator.CreateInstance(t, true);
			}
			catch (MissingMethodException)
			{
				copy = RuntimeHelpers.GetUninitializedObject(t);
			}
			for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
				CopyFields(bt, value, copy, map, false, depth + 1);
			return copy;
		}
	}
}
