// Missing game class: the check whether this app version must be updated; with no version server, no update
// is ever needed.
public static class ForcedUpdate
{
	public static bool IsCheckInProgress()
	{
		return false;
	}

	public static bool NeedToQuit()
	{
		return false;
	}

	public static string GetUpdateURL()
	{
		return AJavaTools.Internet.GetGameURL();
	}
}
