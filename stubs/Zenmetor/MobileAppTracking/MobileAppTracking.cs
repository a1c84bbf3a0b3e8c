// Stand-in for the maker's MobileAppTracking analytics: events are written to the log.
namespace Zenmetor.MobileAppTracking
{
	public static class MobileAppTracking
	{
		public static void TrackAction(string action, string id, float revenue, string currency)
		{
			UnityEngine.Debug.Log(string.Format("MobileAppTracking: {0} {1} {2} {3}", action, id, revenue, currency));
		}
	}
}
