// Stand-in for the Unity engine's Handheld (engine not available here): movies are not played.

namespace UnityEngine
{
	public sealed class Handheld
	{
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
		{
			Debug.Log("Handheld.PlayFullScreenMovie: " + path + " (not played)");
			return true;
		}
	}
}
