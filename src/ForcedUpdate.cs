/// <summary>
/// Whether this app version must be updated before play goes on, and where the update is.
/// </summary>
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
