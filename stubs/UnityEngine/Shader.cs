// Stand-in for the Unity engine's Shader (engine not available here).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		private static readonly HashSet<string> s_Keywords = new HashSet<string>();

		public static int globalMaximumLOD { get; set; }

		public bool isSupported { get { return true; } }

		// No shaders are here: every name gives a blank shader of that name.
		public static Shader Find(string name)
		{
			Shader shader = new Shader();
			shader.name = name;
			return shader;
		}

		public static void EnableKeyword(string keyword)
		{
			s_Keywords.Add(keyword);
		}

		public static void DisableKeyword(string keyword)
		{
			s_Keywords.Remove(keyword);
		}
	}
}
