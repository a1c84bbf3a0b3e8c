// Stand-in for the maker's root Facebook service (no network).
namespace Zenmetor
{
	public static class Facebook
	{
		public static void Init()
		{
			UnityEngine.Debug.Log("Zenmetor.Facebook: Init");
		}
	}
}
