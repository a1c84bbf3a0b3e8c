/*
 * Counts the number shown in every active child SpriteText from From to To over the run, rounding
 * the eased value to a whole number each frame. An optional formatter turns the number into text;
 * without one the plain ToString form is used. Finish writes To so the final text is exact.
 */
using UnityEngine;
using System;

public class UIAnimationCountText : UIAnimation
{
	public int From = 0;
	public int To = 0;
    private Func<int, string> _formatter;
    
	public UIAnimationCountText Setup(int from, int to, float delay, float duration, EZAnimation.EASING_TYPE interpolatorType) {
        return Setup(from, to, delay, duration, interpolatorType, null);
    }
    
	public UIAnimationCountText Setup(int from, int to, float delay, float duration, EZAnimation.EASING_TYPE interpolatorType, Func<int,string> formatter) 
	{
        From = from;
        To = to;
        _formatter = formatter;
        return Setup(delay, duration, interpolatorType) as UIAnimationCountText;
	}
	
	override protected void Run()
	{
		base.Run();
	}
	
	public override void Finish()
	{
		//set text to what it should be prior to closing out
		SetNumber(To);
		
		base.Finish();
	}
	
	override protected void UpdateAnimation()
	{
		// With From 0 and To 100 the change passed is 100, and an eased value of 49.6 is shown as
		// 50.
		SetNumber(Mathf.RoundToInt(_interpolator(_time, From, To - From, Duration)));
	}
	
	private void SetNumber(int n)
	{
		// The texts are looked up on every call, so children activated during the count are picked
		// up.
		SpriteText[] texts = GetComponentsInChildren<SpriteText>(false);
		foreach(SpriteText text in texts) {
            if (_formatter != null) {
                text.Text = _formatter(n);
            } else {
                text.Text = n.ToString();
            }
		}
	}
}
