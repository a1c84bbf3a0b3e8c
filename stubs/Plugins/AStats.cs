// Stand-in for the AStats analytics plugin (Flurry, MobileAppTracking); no network: events go to the log.
using System.Text;

public static class AStats
{
	public static void Init()
	{
		UnityEngine.Debug.Log("[AStats] init (stand-in, events go to the log)");
	}

	public static class Flurry
	{
		public static void LogEvent(string eventId, string[] keyValues)
		{
			UnityEngine.Debug.Log("[Flurry] event " + eventId + Pairs(keyValues));
		}

		public static void LogEvent(string eventId, string parameter)
		{
			UnityEngine.Debug.Log("[Flurry] event " + eventId + " " + parameter);
		}

		public static void SetExtras(string[] keyValues)
		{
			UnityEngine.Debug.Log("[Flurry] extras" + Pairs(keyValues));
		}

		public static void StartSession()
		{
			UnityEngine.Debug.Log("[Flurry] session start");
		}

		public static void EndSession()
		{
			UnityEngine.Debug.Log("[Flurry] session end");
		}

		// Alternating keys and values: " {a=1, b=x}".
		private static string Pairs(string[] keyValues)
		{
			StringBuilder text = new StringBuilder(" {");
			for (int i = 0; i < keyValues.Length; i += 2)
			{
				if (i > 0)
				{
					text.Append(", ");
				}
				text.Append(keyValues[i]).Append('=').Append(i + 1 < keyValues.Length ? keyValues[i + 1] : string.Empty);
			}
			return text.Append('}').ToString();
		}
	}

	public static class MobileAppTracking
	{
		public static void Init()
		{
			UnityEngine.Debug.Log("[MobileAppTracking] init");
		}

		public static void TrackAction(string action)
		{
			UnityEngine.Debug.Log("[MobileAppTracking] action " + action);
		}
	}
}
