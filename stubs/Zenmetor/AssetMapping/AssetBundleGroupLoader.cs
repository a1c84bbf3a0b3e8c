// Stand-in for the maker's loader of an asset group from a bundle path.
namespace Zenmetor.AssetMapping
{
	public class AssetBundleGroupLoader
	{
		public AssetBundleGroupLoader(string path)
		{
		}
	}
}
