/*
 * Reveals the text already shown by the SpriteText on this object one character at a time. The
 * full string is captured at Run, and a growing prefix is written each frame. A positive Speed
 * derives Duration from the text length; otherwise the set Duration is kept. Finish writes the
 * whole string.
 */
using UnityEngine;

public class UIAnimationTypingText : UIAnimation
{	
	public float Speed = -1; //char per second
	
	private string		_text;
	private int 		_length;
	private SpriteText	_spriteText;
	
	public override void Finish()
	{
		//set text to what it should be prior to closing out
		if (_text != null)
			SetText(_length);
		
		base.Finish();
	}
	
    public UIAnimationTypingText Setup(float speed, float delay, float duration, EZAnimation.EASING_TYPE interpolatorType) {
        Speed = speed;
        return Setup(delay, duration, interpolatorType) as UIAnimationTypingText;
    }
    
	override protected void Run()
	{
		_spriteText = GetComponent<SpriteText>();
		_text = _spriteText.DisplayString;
		_length = _text.Length;
		
		// For example, 30 characters at Speed 15 give a 2-second run.
		if(Speed > 0)
			Duration = _length / Speed;
		
		base.Run();
	}
	
	override protected void UpdateAnimation()
	{
		if(_length > 0)
		{
			// The eased length is rounded and clamped to between 0 and the full length before it
			// is used as a prefix size.
			SetText(Mathf.Clamp(Mathf.RoundToInt(_interpolator(_time, 0, _length, Duration)), 0, _length));	
		}
	}	
	
	private void SetText(int size)
	{
		string t = _text.Substring(0, size);
		
		// While typing, if the next real character is a letter or digit, a random letter is
		// appended after the prefix, uppercase only when the real character is uppercase.
		if (size<_length && size>0 && char.IsLetterOrDigit(_text[size]))
		{
			//make the next char a "random" char
			if (char.IsUpper(_text, size)) {
				t += ((char)UnityEngine.Random.Range(65, 90)).ToString();
			} else {
				t += ((char)UnityEngine.Random.Range(97, 122)).ToString();
			}
		}
		
		_spriteText.Text = t;
	}
}
