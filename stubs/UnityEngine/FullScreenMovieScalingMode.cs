// Stand-in for the Unity engine's FullScreenMovieScalingMode (engine not available here).

namespace UnityEngine
{
	public enum FullScreenMovieScalingMode
	{
		AspectFill = 2
	}
}
