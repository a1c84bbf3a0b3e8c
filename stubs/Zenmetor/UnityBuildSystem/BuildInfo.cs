// Stand-in for the maker's build information (plain settings instead of values baked in at build time).
namespace Zenmetor.UnityBuildSystem
{
	public static class BuildInfo
	{
		public static string bundleId = "com.example.game";
		public static string buildTag = "default";
	}
}
