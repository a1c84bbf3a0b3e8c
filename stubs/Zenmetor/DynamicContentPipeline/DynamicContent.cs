// Stand-in for the maker's content update pipeline (content server, A/B test, asset bundle index): no network; it reaches
// success over a few frames with the default A/B group and an index that lists nothing to download.
using System;
using System.Collections;
using Zenmetor.AssetBundles;

namespace Zenmetor.DynamicContentPipeline
{
	/// <summary>
	/// StartContentUpdate resets the results and runs Update: the default A/B variant is ready at
	/// Progress 0.2, Progress is 0.5 once the index downloads, then 1 with OnSuccess, or OnFail if
	/// the index fails.
	/// </summary>
	public static class DynamicContent
	{
		const string DefaultVariantId = "default";

		static string[] s_urls;

		public static Action OnForcedBinariesUpdate;
		public static Func<bool> OnAvailableBinariesUpdate;
		public static Action OnFail;
		public static Action OnSuccess;

		public static float Progress { get; private set; }
		public static IndexInfo AssetBundlesIndexInfo { get; private set; }
		public static Zenmetor.ABTesting.Resolution ABTestingResolution { get; private set; }

		public static int ThreadCount
		{
			get { return DownloadManager.ThreadCount; }
			set { DownloadManager.ThreadCount = value; }
		}

		public static void Init(string[] urls)
		{
			s_urls = urls;
			Progress = 0f;
			AssetBundlesIndexInfo = null;
			ABTestingResolution = null;
		}

		public static void StartContentUpdate()
		{
			Progress = 0f;
			AssetBundlesIndexInfo = null;
			ABTestingResolution = null;
			ContentRunner.Run(Update());
		}

		static IEnumerator Update()
		{
			yield return null;
			Zenmetor.ABTesting.Resolution resolution = new Zenmetor.ABTesting.Resolution();
			ABTestingResolution = resolution;
			yield return null;
			resolution.VariantId = DefaultVariantId;
			resolution.Ready = true;
			Progress = 0.2f;

			IndexInfo info = Zenmetor.AssetBundles.AssetBundles.DownloadAll(s_urls);
			AssetBundlesIndexInfo = info;
			while (info.state == IndexInfo.State.InProgress)
			{
				if (info.downloadInfo != null && info.downloadInfo.state == DownloadManager.Info.State.Downloaded)
					Progress = 0.5f;
				yield return null;
			}

			if (info.state == IndexInfo.State.Succeeded)
			{
				Progress = 1f;
				if (OnSuccess != null)
					OnSuccess();
			}
			else if (OnFail != null)
			{
				OnFail();
			}
		}
	}
}
