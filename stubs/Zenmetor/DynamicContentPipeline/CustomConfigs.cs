// Stand-in for the maker's A/B tested config downloads: keeps what is registered; nothing is downloaded, so readers fall back to Assets/.
using System.Collections.Generic;

namespace Zenmetor.DynamicContentPipeline
{
	public static class CustomConfigs
	{
		sealed class DownloadableFile
		{
			public string Name;
			public string CachePath;
			public string DefaultAssetPath;
		}

		static readonly Dictionary<string, DownloadableFile> s_files = new Dictionary<string, DownloadableFile>();

		public static void RegisterABTestedDownloadableFile(string name, string cachePath)
		{
			RegisterABTestedDownloadableFile(name, cachePath, null);
		}

		public static void RegisterABTestedDownloadableFile(string name, string cachePath, string defaultAssetPath)
		{
			DownloadableFile file = new DownloadableFile();
			file.Name = name;
			file.CachePath = cachePath;
			file.DefaultAssetPath = defaultAssetPath;
			s_files[name] = file;
		}
	}
}
