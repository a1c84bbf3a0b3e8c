using UnityEngine;

/// <summary>
/// A horizontal slider Width GUI units long, centred on its object, holding a 0..1 Value. A press
/// or drag sets the value from the pointer's x and calls the value-changed delegates; setting Value
/// from code calls none.
/// </summary>
public class UISimpleSlider : MonoBehaviour, IUIObject
{
	public float Width = 60f;

	private float _value;
	private EZValueChangedDelegate _changeDelegate;

	public float Value
	{
		get { return _value; }
		set { _value = Mathf.Clamp01(value); }
	}

	public void OnInput(ref POINTER_INFO ptr)
	{
		if (!enabled)
			return;
		if (ptr.evt != POINTER_INFO.INPUT_EVENT.PRESS && ptr.evt != POINTER_INFO.INPUT_EVENT.DRAG)
			return;
		float left = transform.position.x - Width * 0.5f;
		float value = Mathf.Clamp01((ptr.ray.origin.x - left) / Width);
		if (value != _value)
		{
			_value = value;
			if (_changeDelegate != null)
				_changeDelegate(this);
		}
	}

	public void AddValueChangedDelegate(EZValueChangedDelegate del)
	{
		_changeDelegate += del;
	}
}
