/*
 * Forwards game analytics to AStats.Flurry: event parameters are flattened into one alternating
 * key, value string array, and sessions are started and ended on request.
 */
using System.Collections.Generic;

public static class CFlurry
{
    public static void LogEvent(string eventTypeId, Dictionary<string, object> eventParams)
    {
        var keyVals = new List<string>(eventParams.Count * 2);
        foreach(KeyValuePair<string,object> kvp in eventParams)
        {
            keyVals.Add(kvp.Key);
            // Values are sent as their ToString text, so { "level": 3 } becomes [ "level", "3" ].
            keyVals.Add(kvp.Value.ToString());
        }
        AStats.Flurry.LogEvent(eventTypeId,keyVals.ToArray());
    }
    public static void StartSession(string a)
    {
        // Extras use the same flat key, value form: "rooted" followed by "True" or "False".
        AStats.Flurry.SetExtras(new string[] { "rooted", AJavaTools.DeviceInfo.IsDeviceRooted().ToString() });
        AStats.Flurry.StartSession();
    }
    public static void StopSession()
    {
        AStats.Flurry.EndSession();
    }
}
