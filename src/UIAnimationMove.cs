/*
 * Slides the object into its current local position from an offset. X and Y start DeltaX and
 * DeltaY away and ease back, while Z is left unchanged.
 */
using UnityEngine;

public class UIAnimationMove : UIAnimation
{
    public float DeltaX;
    public float DeltaY;
	
	private Vector3 _initialPosition;
	
    public UIAnimationMove Setup(float deltaX, float deltaY, float delay, float duration, EZAnimation.EASING_TYPE interpolatorType) {
        DeltaX = deltaX;
        DeltaY = deltaY;
        return Setup(delay, duration, interpolatorType) as UIAnimationMove;
    }
    
	protected override void Run()
	{
		_initialPosition = transform.localPosition;
		base.Run();
	}
	
	public override void Finish()
	{		
		// The captured position is the end of the slide, so Finish snaps back to it.
		transform.localPosition = _initialPosition;
		base.Finish();
	}
	
	protected override void UpdateAnimation()
	{
		// The start is the offset point and the change is the negative delta. For example, x 0
		// with DeltaX 50 goes from 50 to 0.
		float newX = _interpolator(_time, _initialPosition.x + DeltaX, - DeltaX, Duration);
		
		float newY = _interpolator(_time, _initialPosition.y + DeltaY, - DeltaY, Duration);
		
		transform.localPosition = new Vector3(
			newX,
			newY,
			transform.localPosition.z);
	}	
}
