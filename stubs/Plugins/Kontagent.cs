// Stand-in for the Kontagent analytics plugin; no network: events go to the log.
using System.Collections.Generic;
using System.Text;

/// <summary>
/// StartSession ignores its key, every call writes one Unity log line, and LogEvent adds any extra
/// data to that line as key=value pairs.
/// </summary>
public static class Kontagent
{
	public static void StartSession(string apiKey)
	{
		UnityEngine.Debug.Log("[Kontagent] session start");
	}

	public static void StopSession()
	{
		UnityEngine.Debug.Log("[Kontagent] session stop");
	}

	public static void LogEvent(string name, string subtype1, string subtype2, string subtype3, int level, int value)
	{
		LogEvent(name, subtype1, subtype2, subtype3, level, value, null);
	}

	public static void LogEvent(string name, string subtype1, string subtype2, string subtype3, int level, int value, Dictionary<string, string> data)
	{
		StringBuilder text = new StringBuilder("[Kontagent] event ");
		text.Append(name).Append(" [").Append(subtype1).Append('/').Append(subtype2).Append('/').Append(subtype3)
			.Append("] level=").Append(level).Append(" value=").Append(value);
		if (data != null)
		{
			foreach (KeyValuePair<string, string> pair in data)
			{
				text.Append(' ').Append(pair.Key).Append('=').Append(pair.Value);
			}
		}
		UnityEngine.Debug.Log(text.ToString());
	}

	public static void RevenueTracking(int cents)
	{
		UnityEngine.Debug.Log("[Kontagent] revenue " + cents + " cents");
	}
}
