// Stand-in for the maker's asset bundle index: fetched over a few frames from no server, it lists nothing and succeeds.
using System.Collections;
using System.Collections.Generic;

namespace Zenmetor.AssetBundles
{
	/// <summary>
	/// Download, run by ContentRunner, marks downloadInfo Downloaded and copies BuildInfo's
	/// buildTag before its last yield, then sets state to Succeeded.
	/// </summary>
	public class IndexInfo
	{
		public enum State
		{
			InProgress,
			Succeeded,
			Failed
		}

		public State state { get; internal set; }
		public DownloadManager.Info downloadInfo { get; internal set; }
		public List<AssetBundleInfo> assetBundleInfo { get; internal set; }
		public string BuildTag { get; internal set; }

		internal IndexInfo()
		{
			state = State.InProgress;
			assetBundleInfo = new List<AssetBundleInfo>();
		}

		internal IEnumerator Download()
		{
			yield return null;
			downloadInfo = new DownloadManager.Info();
			downloadInfo.state = DownloadManager.Info.State.Receiving;
			yield return null;
			downloadInfo.state = DownloadManager.Info.State.Downloaded;
			BuildTag = Zenmetor.UnityBuildSystem.BuildInfo.buildTag;
			yield return null;
			state = State.Succeeded;
		}

		public UpdateInfo CheckForUpdates()
		{
			UpdateInfo info = new UpdateInfo();
			info.state = UpdateInfo.State.UpToDate;
			return info;
		}
	}
}
