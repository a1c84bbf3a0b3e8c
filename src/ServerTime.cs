using UnityEngine;

/// <summary>
/// The game's time source, started on the device clock.
/// </summary>
public static class ServerTime
{
	public static void Init(bool useDeviceClockUntilSynced)
	{
		Debug.Log("ServerTime: no time server, using the device clock");
	}
}
