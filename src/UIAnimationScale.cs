/*
 * Scales the object uniformly from From to To over the run and sets To exactly on finish.
 */
using UnityEngine;

public class UIAnimationScale : UIAnimation
{
	public float From = 1;
	public float To = 1;
	
    public UIAnimationScale Setup(float from, float to, float delay, float duration, EZAnimation.EASING_TYPE interpolatorType) {
        From = from;
        To = to;
        return Setup(delay, duration, interpolatorType) as UIAnimationScale;
    }
    
	override protected void Run()
	{
		base.Run();
	}
	
	public override void Finish()
	{
		//set Scale to what it should be prior to closing out
		SetScale(To);
		
		base.Finish();
	}
	
	override protected void UpdateAnimation()
	{

		SetScale(_interpolator(_time, From, To - From, Duration));
	}
	
	private void SetScale(float s)
	{
		// The same factor goes on all three axes and overwrites any non-uniform scale. For
		// example, 0.5 gives (0.5, 0.5, 0.5).
		transform.localScale = new Vector3(s, s, s);
	}
}
