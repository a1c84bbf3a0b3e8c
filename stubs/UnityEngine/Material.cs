// Stand-in for the Unity engine's Material (engine not available here): holds its properties.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private Dictionary<string, object> m_Properties = new Dictionary<string, object>();

		public Shader shader { get; set; }

		public Material()
		{
		}

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			m_Properties = new Dictionary<string, object>(source.m_Properties);
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		/// <summary>
		/// The scale has its own property key and defaults to (1, 1). In Unity it shares the
		/// texture's _ST vector with the offset. Setting that vector here leaves this value
		/// unchanged.
		/// </summary>
		public Vector2 mainTextureScale
		{
			get { return (Vector4)Get("_MainTex_Scale", new Color(1f, 1f, 0f, 0f)); }
			set { m_Properties["_MainTex_Scale"] = (Color)(Vector4)value; }
		}

		private T Get<T>(string key, T fallback)
		{
			object v;
			if (m_Properties.TryGetValue(key, out v) && v is T)
				return (T)v;
			return fallback;
		}

		public void SetFloat(string propertyName, float value) { m_Properties[propertyName] = value; }
		public void SetColor(string propertyName, Color color) { m_Properties[propertyName] = color; }
		// Vectors and colors share one store, as in Unity.
		public void SetVector(string propertyName, Vector4 vector) { m_Properties[propertyName] = (Color)vector; }
		public void SetTexture(string propertyName, Texture texture) { m_Properties[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }

		// Nothing is drawn here.
		public bool SetPass(int pass)
		{
			return true;
		}
	}
}
