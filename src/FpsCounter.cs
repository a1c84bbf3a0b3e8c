using System;
using System.Text;
using UnityEngine;

/// <summary>
/// The frame-rate counter: measures frames per second every half second of real time (with
/// min/avg/max since Reset) and shows them in its Text, with the debugInfo lines when showDebugInfo
/// is on.
/// </summary>
public class FpsCounter : MonoBehaviour
{
	const float Interval = 0.5f;

	public bool showFullFpsInfo;
	public bool showDebugInfo;
	public Func<string> debugInfo;
	public SpriteText Text;

	float _intervalStart = -1f;
	int _frames;
	float _fps;
	float _min;
	float _max;
	float _sum;
	int _samples;

	void Update()
	{
		float now = Time.realtimeSinceStartup;
		if (_intervalStart < 0f)
			_intervalStart = now;
		_frames++;
		if (now - _intervalStart >= Interval)
		{
			_fps = _frames / (now - _intervalStart);
			_frames = 0;
			_intervalStart = now;
			_min = _samples == 0 ? _fps : Mathf.Min(_min, _fps);
			_max = _samples == 0 ? _fps : Mathf.Max(_max, _fps);
			_sum += _fps;
			_samples++;
			if (Text)
				Text.Text = GetText(showFullFpsInfo);
		}
	}

	void OnDisable()
	{
		if (Text)
			Text.Text = string.Empty;
	}

	public void Reset()
	{
		_intervalStart = -1f;
		_frames = 0;
		_samples = 0;
		_sum = 0f;
		_min = 0f;
		_max = 0f;
	}

	public string GetText(bool full)
	{
		StringBuilder text = new StringBuilder();
		text.AppendFormat("{0:0.0} fps", _fps);
		if (full && _samples > 0)
			text.AppendFormat(" (min {0:0.0}, avg {1:0.0}, max {2:0.0})", _min, _sum / _samples, _max);
		if (showDebugInfo && debugInfo != null)
		{
			foreach (Func<string> line in debugInfo.GetInvocationList())
				text.Append("\n").Append(line());
		}
		return text.ToString();
	}
}
