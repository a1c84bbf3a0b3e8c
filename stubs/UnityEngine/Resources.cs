// Stand-in for the Unity engine's Resources (engine not available here): reads Assets/Resources through Engine.LoadAsset.
using System;

namespace UnityEngine
{
	public sealed class Resources
	{
		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			return Engine.LoadResource(path, systemTypeInstance);
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op.m_isDone = true;
			return op;
		}
	}
}
