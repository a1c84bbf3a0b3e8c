// Stand-in for the maker's asset bundle access: bundle paths are served from Assets/ through the engine stand-in; no download.
using System;
using System.IO;

namespace Zenmetor.AssetBundles
{
	public static class AssetBundles
	{
		public static UnityEngine.Object Load(string path)
		{
			return Load(path, typeof(UnityEngine.Object));
		}

		public static UnityEngine.Object Load(string path, Type type)
		{
			return UnityEngine.Engine.LoadAsset(path, type);
		}

		public static bool Contains(string path)
		{
			return !string.IsNullOrEmpty(path) && File.Exists(Path.Combine(UnityEngine.Engine.ProjectRoot, path));
		}

		// The content server stand-in: the index comes in over a few frames and lists nothing to download.
		public static IndexInfo DownloadAll(string[] urls)
		{
			IndexInfo info = new IndexInfo();
			ContentRunner.Run(info.Download());
			return info;
		}
	}
}
