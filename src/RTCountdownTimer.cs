// Missing game class: a CountdownTimer on real time (Time.realtimeSinceStartup), so pauses and time scale don't stop it.
using UnityEngine;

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
