/*
 * Turns the object about Axis from angle From to angle To, replacing its local rotation outright
 * each frame and setting To exactly on finish.
 */
using UnityEngine;

public class UIAnimationRotate : UIAnimation
{
    public float From = -180;
	public float To = 0;
    public Vector3 Axis = Vector3.right;
    
	public UIAnimationRotate Setup(float from, float to, Vector3 axis, float delay, float duration, EZAnimation.EASING_TYPE interpolatorType) {
        From = from;
        To = to;
        Axis = axis;
        return Setup(delay, duration, interpolatorType) as UIAnimationRotate;
    }
    
	protected override void Run()
	{
		base.Run();
	}
	
	public override void Finish()
	{
		//set Rotation to what it should be prior to closing out
		SetRotation(To);
		
		base.Finish();
	}
	
	protected override void UpdateAnimation()
	{
		SetRotation(_interpolator(_time, From, To - From, Duration));
	}
	
	private void SetRotation(float r)
	{
		// AngleAxis takes degrees, so the defaults of -180 to 0 about the x axis flip the object
		// up to rest.
		transform.localRotation = Quaternion.AngleAxis(r, Axis);
	}
}
