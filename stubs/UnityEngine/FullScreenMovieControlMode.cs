// Stand-in for the Unity engine's FullScreenMovieControlMode (engine not available here).

namespace UnityEngine
{
	public enum FullScreenMovieControlMode
	{
		CancelOnInput = 2
	}
}
