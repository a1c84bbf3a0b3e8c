// Stand-in for the maker's entry of one asset bundle in the index (the index here lists none).
namespace Zenmetor.AssetBundles
{
	public class AssetBundleInfo
	{
		public string Filename { get; internal set; }
		public DownloadManager.Info downloadInfo { get; internal set; }
		public UnityEngine.Object assetBundle { get; internal set; }
	}
}
