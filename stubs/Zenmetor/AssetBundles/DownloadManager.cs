// Stand-in for the maker's download manager: thread count setting and per-file download state.
namespace Zenmetor.AssetBundles
{
	public static class DownloadManager
	{
		public static int ThreadCount = 1;

		public class Info
		{
			public enum State
			{
				Queued,
				Receiving,
				Downloaded
			}

			public State state { get; internal set; }
			public string LatestError { get; internal set; }
		}
	}
}
