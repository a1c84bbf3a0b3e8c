/*
 * Remembers the button's colour from before its first press, or the colour SetBaseColor gives.
 * While the control is enabled, a PRESS tints the button OnPressColor, and a RELEASE, TAP or
 * RELEASE_OFF after a press puts that colour back. UIButton then handles every event.
 */
using UnityEngine;

/// <summary>
/// A button tinted OnPressColor while pressed and its base colour otherwise.
/// </summary>
public class UIPressableButton : UIButton
{
	public Color OnPressColor = new Color(0.5f, 0.5f, 0.5f, 1f);

	private Color _baseColor;
	private bool _baseColorSet;
	private bool _pressed;

	public void SetBaseColor(Color c)
	{
		_baseColor = c;
		_baseColorSet = true;
		// A base colour set mid-press is shown only when the release comes.
		if (!_pressed)
		{
			SetColor(c);
		}
	}

	public override void OnInput(ref POINTER_INFO ptr)
	{
		if (enabled && controlIsEnabled)
		{
			switch (ptr.evt)
			{
				case POINTER_INFO.INPUT_EVENT.PRESS:
					if (!_baseColorSet)
					{
						_baseColor = Color;
						_baseColorSet = true;
					}
					_pressed = true;
					SetColor(OnPressColor);
					break;
				case POINTER_INFO.INPUT_EVENT.RELEASE:
				case POINTER_INFO.INPUT_EVENT.TAP:
				case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
					if (_pressed)
					{
						_pressed = false;
						SetColor(_baseColor);
					}
					break;
			}
		}
		base.OnInput(ref ptr);
	}
}
