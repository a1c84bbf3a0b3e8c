// Stand-in for the maker's update check result (no server: always up to date).
namespace Zenmetor.AssetBundles
{
	public class UpdateInfo
	{
		public enum State
		{
			InProgress,
			UpToDate,
			Outdated,
			Unreachable
		}

		public State state { get; internal set; }
	}
}
