// Stand-in for the Unity engine's prefab deserialisation (engine not available here): reads the JSON prefab files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	internal static class PrefabLoader
	{
		static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

		internal static GameObject Load(string fullPath, string assetPath, Dictionary<string, GameObject> cache)
		{
			JObject root;
			try
			{
				root = JObject.Parse(File.ReadAllText(fullPath));
			}
			catch (Exception e)
			{
				Debug.LogError("Prefab " + assetPath + " couldn't be read: " + e.Message);
				return null;
			}
			List<KeyValuePair<Component, JObject>> fills = new List<KeyValuePair<Component, JObject>>();
			bool previous = Engine.s_assetMode;
			Engine.s_assetMode = true;
			GameObject go;
			try
			{
				go = Build(root, null, fills, Path.GetFileNameWithoutExtension(assetPath));
			}
			finally
			{
				Engine.s_assetMode = previous;
			}
			cache[assetPath] = go;
			JsonSerializer serializer = CreateSerializer(go, assetPath);
			foreach (KeyValuePair<Component, JObject> fill in fills)
			{
				JObject values = (JObject)fill.Value.DeepClone();
				values.Remove("type");
				try
				{
					using (JsonReader reader = values.CreateReader())
						serializer.Populate(reader, fill.Key);
				}
				catch (Exception e)
				{
					Debug.LogError("Prefab " + assetPath + ", " + fill.Key.GetType().Name + ": " + e.Message);
				}
			}
			return go;
		}

		// A .asset file holding JSON fills the fields of its placeholder object.
		internal static void FillAsset(Object asset, string fullPath)
		{
			try
			{
				JObject values = JObject.Parse(File.ReadAllText(fullPath));
				using (JsonReader reader = values.CreateReader())
					CreateSerializer(null, fullPath).Populate(reader, asset);
			}
			catch (Exception e)
			{
				Debug.LogError("Asset " + fullPath + ": " + e.Message);
			}
		}

		static GameObject Build(JObject node, Transform parent, List<KeyValuePair<Component, JObject>> fills, string defaultName)
		{
			GameObject go = new GameObject((string)node["name"] ?? defaultName ?? "GameObject");
			if (node["active"] != null)
				go.m_activeSelf = (bool)node["active"];
			if (node["tag"] != null)
				go.tag = (string)node["tag"];
			JToken layer = node["layer"];
			if (layer != null)
				go.layer = layer.Type == JTokenType.String ? LayerMask.NameToLayer((string)layer) : (int)layer;
			if ((object)parent != null)
			{
				go.m_transform.m_parent = parent;
				parent.m_children.Add(go.m_transform);
			}
			List<Component> claimed = new List<Component>();
			JArray components = node["components"] as JArray;
			if (components != null)
			{
				foreach (JObject entry in components)
				{
					string typeName = (string)entry["type"];
					Type type = ResolveType(typeName);
					if (type == null)
					{
						Debug.LogError("Prefab object '" + go.name + "': unknown component type '" + typeName + "'");
						continue;
					}
					Component c = null;
					if (type == typeof(Transform))
						c = go.m_transform;
					else
					{
						foreach (Component existing in go.m_components)
							if (existing.GetType() == type && !(existing is Transform) && !claimed.Contains(existing))
							{
								c = existing;
								break;
							}
						if ((object)c == null)
							c = go.AddComponent(type);
					}
					claimed.Add(c);
					fills.Add(new KeyValuePair<Component, JObject>(c, entry));
				}
			}
			JArray children = node["children"] as JArray;
			if (children != null)
				foreach (JObject child in children)
					Build(child, go.m_transform, fills, null);
			return go;
		}

		internal static Type ResolveType(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			Type found;
			if (s_types.TryGetValue(name, out found) && found != null)
				return found;
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = asm.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (Type t in types)
				{
					if (t == null || !typeof(Component).IsAssignableFrom(t) || (t.Name != name && t.FullName != name))
						continue;
					if (found == null || t.Namespace == null || t.Namespace == "UnityEngine")
						found = t;
				}
			}
			s_types[name] = found;
			return found;
		}

		static JsonSerializer CreateSerializer(GameObject root, string source)
		{
			JsonSerializerSettings settings = new JsonSerializerSettings();
			settings.ContractResolver = new FieldResolver();
			settings.ObjectCreationHandling = ObjectCreationHandling.Replace;
			settings.Converters.Add(new ReferenceConverter(root));
			settings.Error = delegate (object sender, Newtonsoft.Json.Serialization.ErrorEventArgs args)
			{
				Debug.LogError("Prefab " + source + ": " + args.ErrorContext.Error.Message);
				args.ErrorContext.Handled = true;
			};
			return JsonSerializer.Create(settings);
		}

		internal static Object Resolve(GameObject root, string path, Type type)
		{
			bool wantsObject = type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type == typeof(Object);
			GameObject target;
			if (path.StartsWith("Assets/"))
			{
				Object asset = Engine.LoadAsset(path, wantsObject ? typeof(Object) : type);
				if (type.IsInstanceOfType(asset))
					return asset;
				target = asset as GameObject;
			}
			else
			{
				if ((object)root == null)
					return null;
				Transform t = path.Length == 0 || path == "." ? root.m_transform : root.m_transform.Find(path);
				target = (object)t != null ? t.gameObject : null;
				if ((object)target == null)
					Debug.LogError("Prefab " + root.name + ": no object at path '" + path + "'");
			}
			if ((object)target == null)
				return null;
			if (type.IsInstanceOfType(target))
				return target;
			if (typeof(Component).IsAssignableFrom(type))
				return target.GetComponent(type);
			return null;
		}

		// Public and [SerializeField] fields (inherited private ones too), and public settable properties.
		sealed class FieldResolver : DefaultContractResolver
		{
			protected override JsonContract CreateContract(Type objectType)
			{
				if (typeof(Object).IsAssignableFrom(objectType))
					return CreateObjectContract(objectType);
				return base.CreateContract(objectType);
			}

			/// <summary>
			/// Unity's serializer fills fields only, but the base resolver's list kept here also
			/// lets a prefab set public settable properties.
			/// </summary>
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				List<MemberInfo> members = base.GetSerializableMembers(objectType);
				HashSet<string> names = new HashSet<string>();
				foreach (MemberInfo m in members)
					names.Add(m.Name);
				for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (f.IsDefined(typeof(SerializeField), false) && names.Add(f.Name))
							members.Add(f);
				return members;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty p = base.CreateProperty(member, memberSerialization);
				FieldInfo f = member as FieldInfo;
				if (f != null && !f.IsInitOnly && !f.IsStatic)
				{
					p.Writable = true;
					p.Readable = true;
				}
				return p;
			}
		}

		// Unity object references: a path inside the prefab, or an asset path ("Assets/...").
		sealed class ReferenceConverter : JsonConverter
		{
			readonly GameObject m_root;

			public ReferenceConverter(GameObject root)
			{
				m_root = root;
			}

			public override bool CanConvert(Type objectType)
			{
				return typeof(Object).IsAssignableFrom(objectType);
			}

			public override bool CanWrite { get { return false; } }

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				if (reader.TokenType == JsonToken.Null)
					return null;
				if (reader.TokenType != JsonToken.String)
				{
					JToken.Load(reader);
					Debug.LogError("Prefab: a " + objectType.Name + " reference must be a path string");
					return existingValue;
				}
				return Resolve(m_root, (string)reader.Value, objectType);
			}

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				throw new NotSupportedException();
			}
		}
	}
}
