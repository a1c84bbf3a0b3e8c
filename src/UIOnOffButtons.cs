/*
 * Two-button toggle. OnButton and OffButton swap places and labels as Toggle changes. Only
 * OffButton is hooked, and clicking it flips Toggle. Awake records both starting positions before
 * the first refresh. Labels come from the localized "ON" and "OFF" strings.
 */
using Zenmetor.Localization;
using UnityEngine;

public class UIOnOffButtons : MonoBehaviour {
	public UIButton OnButton;
	public UIButton OffButton;
	
	public bool Toggle
	{
		get { return _toggle; }
		set 
		{
			_toggle = value;
			UpdateToggle();
		}
	}
	
	private bool _toggle;
	
	private Vector3 _pos1;
	private Vector3 _pos2;
	
	private void Awake()
	{
		_pos1 = OnButton.transform.localPosition;
		_pos2 = OffButton.transform.localPosition;
		
		GUIUtils.HookButton(OffButton, delegate() {
			Toggle = !Toggle;
		});
		
		UpdateToggle();
	}
	
	private void UpdateToggle()
	{
		// When the toggle is on, each button stays at its starting spot. When it is off, the two
		// swap.
		OnButton.transform.localPosition  = _toggle ? _pos1 : _pos2;
		OffButton.transform.localPosition = _toggle ? _pos2 : _pos1;

		string onString  = Strings.GetString("ON");
		string offString = Strings.GetString("OFF");
		
		OnButton.Text  = (_toggle ? onString : offString);
		OffButton.Text = (_toggle ? offString : onString);
	}
}
