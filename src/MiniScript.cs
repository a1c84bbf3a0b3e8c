using System;
using UnityEngine;

/// <summary>
/// A one-shot timed behaviour: calls onStart when charged, onUpdate each frame while its timer runs
/// and onFinish when it is up, then removes itself.
/// </summary>
public class MiniScript : MonoBehaviour
{
	private CountdownTimer _timer;
	private object _param;
	private Action<MiniScript> _onUpdate;
	private Action<MiniScript> _onFinish;

	public CountdownTimer Timer
	{
		get { return _timer; }
	}

	public T Param<T>()
	{
		return (T)_param;
	}

	public void Charge(float time, object param, Action<MiniScript> onStart, Action<MiniScript> onUpdate, Action<MiniScript> onFinish)
	{
		_timer = CreateTimer(time);
		_param = param;
		_onUpdate = onUpdate;
		_onFinish = onFinish;
		if (onStart != null)
		{
			onStart(this);
		}
	}

	protected virtual CountdownTimer CreateTimer(float time)
	{
		return new CountdownTimer(time);
	}

	private void Update()
	{
		if (_timer == null)
		{
			return;
		}
		if (_timer.IsRunning())
		{
			if (_onUpdate != null)
			{
				_onUpdate(this);
			}
			return;
		}
		Action<MiniScript> onFinish = _onFinish;
		_timer = null;
		if (onFinish != null)
		{
			onFinish(this);
		}
		Destroy(this);
	}
}
