// Stand-in for the maker's A/B tested config downloads: nothing is downloaded, so readers fall back to Assets/.
namespace Zenmetor.DynamicContentPipeline
{
	public static class CustomConfigs
	{
		public static void RegisterABTestedDownloadableFile(string name, string cachePath, string defaultAssetPath = null)
		{
		}
	}
}
