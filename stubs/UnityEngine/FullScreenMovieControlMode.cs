// Stand-in for the Unity engine's FullScreenMovieControlMode (engine not available here).

namespace UnityEngine
{
	public enum FullScreenMovieControlMode
	{
		Full = 0,
		Minimal = 1,
		CancelOnInput = 2,
		Hidden = 3
	}
}
