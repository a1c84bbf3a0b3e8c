// Stand-in for the maker's loader of an asset group from a bundle path.
namespace Zenmetor.AssetMapping
{
	public class AssetBundleGroupLoader
	{
		public readonly string Path;

		public AssetBundleGroupLoader(string path)
		{
			Path = path;
		}
	}
}
