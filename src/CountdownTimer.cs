using UnityEngine;

/// <summary>
/// A countdown on game time, running from Run until its time is used up.
/// </summary>
public class CountdownTimer
{
	private float _totalTime;
	private float _endTime = float.NegativeInfinity;

	public CountdownTimer()
	{
	}

	public CountdownTimer(float time)
	{
		Run(time);
	}

	protected virtual float Now
	{
		get { return Time.time; }
	}

	public void Run(float time)
	{
		_totalTime = time;
		_endTime = Now + time;
	}

	public bool IsRunning()
	{
		return Now < _endTime;
	}

	// Stops the countdown: the time is used up.
	public void Reset()
	{
		_endTime = Now;
	}

	public float LeftTime()
	{
		return Mathf.Max(0f, _endTime - Now);
	}

	public float TotalTime()
	{
		return _totalTime;
	}

	// 0 when started, 1 when the time is used up.
	public float Progress()
	{
		if (_totalTime <= 0f)
		{
			return 1f;
		}
		return Mathf.Clamp01(1f - LeftTime() / _totalTime);
	}
}
