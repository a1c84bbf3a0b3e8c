using UnityEngine;

/// <summary>
/// A CountdownTimer on real time (Time.realtimeSinceStartup), which runs on through pauses and time
/// scale.
/// </summary>
public class RTCountdownTimer : CountdownTimer
{
	public RTCountdownTimer(float time) : base(time)
	{
	}

	protected override float Now
	{
		get { return Time.realtimeSinceStartup; }
	}
}
