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
	private bool _controlIsEnabled = true;
	private EZInputDelegate _inputDelegate;
	private EZValueChangedDelegate _changeDelegate;

	public float Value
	{
		get { return _value; }
		set { _value = Mathf.Clamp01(value); }
	}

	public object Data { get; set; }
	public bool DetargetOnDisable { get; set; }
	public IUIContainer Container { get; set; }

	public bool controlIsEnabled
	{
		get { return _controlIsEnabled; }
		set { _controlIsEnabled = value; }
	}

	public IUIObject GetControl(ref POINTER_INFO ptr)
	{
		return this;
	}

	public bool RequestContainership(IUIContainer cont)
	{
		Container = cont;
		return true;
	}

	public bool GotFocus()
	{
		return false;
	}

	public void OnInput(POINTER_INFO ptr)
	{
		OnInput(ref ptr);
	}

	public void OnInput(ref POINTER_INFO ptr)
	{
		if (!enabled || !_controlIsEnabled)
			return;
		if (_inputDelegate != null)
			_inputDelegate(ref ptr);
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

	public void SetInputDelegate(EZInputDelegate del)
	{
		_inputDelegate = del;
	}

	public void AddInputDelegate(EZInputDelegate del)
	{
		_inputDelegate += del;
	}

	public void RemoveInputDelegate(EZInputDelegate del)
	{
		_inputDelegate -= del;
	}

	public void SetValueChangedDelegate(EZValueChangedDelegate del)
	{
		_changeDelegate = del;
	}

	public void AddValueChangedDelegate(EZValueChangedDelegate del)
	{
		_changeDelegate += del;
	}

	public void RemoveValueChangedDelegate(EZValueChangedDelegate del)
	{
		_changeDelegate -= del;
	}
}
