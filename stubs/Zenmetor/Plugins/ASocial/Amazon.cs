// Stand-in for the maker's Amazon GameCircle plugin (no network): calls are written to the log.
namespace Zenmetor.Plugins.ASocial
{
	public static class Amazon
	{
		public enum GameCircleFeatures
		{
			Leaderboards
		}

		public static void Init(GameCircleFeatures features)
		{
			UnityEngine.Debug.Log("Amazon GameCircle: Init " + features);
		}

		public static void Sync(string description, string conflictStrategy)
		{
			UnityEngine.Debug.Log("Amazon GameCircle: Sync " + description + " " + conflictStrategy);
		}

		public static void SyncOnExit()
		{
			UnityEngine.Debug.Log("Amazon GameCircle: SyncOnExit");
		}
	}
}
