// Missing game class: the game's time source; there is no time server here, so the device clock is the time.
using UnityEngine;

public static class ServerTime
{
	public static void Init(bool useDeviceClockUntilSynced)
	{
		Debug.Log("ServerTime: no time server, using the device clock");
	}
}
