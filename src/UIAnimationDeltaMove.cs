/*
 * Moves the object by MoveDelta in local space, easing each axis from the position captured at Run
 * toward that position plus the delta.
 */
using UnityEngine;

public class UIAnimationDeltaMove : UIAnimation
{
	public Vector3 MoveDelta = Vector3.zero;
	
	private Vector3 _initialPosition;
	
    public UIAnimationDeltaMove Setup(float dx, float dy, float dz, float delay, float duration, EZAnimation.EASING_TYPE interpolatorType) {
        MoveDelta = new Vector3(dx, dy, dz);
        return Setup(delay, duration, interpolatorType) as UIAnimationDeltaMove;
    }
    
	protected override void Run()
	{
		// The start is captured when each run begins, so the delta is relative to wherever the
		// object sits then; running the animation twice moves the object twice.
		_initialPosition = transform.localPosition;
		base.Run();
	}
	
	public override void Finish()
	{		
		// Snaps to the exact target, for example a start of (0,0,0) with a delta of (10,0,0) ends
		// at (10,0,0).
		transform.localPosition = _initialPosition + MoveDelta;
		base.Finish();
	}
	
	protected override void UpdateAnimation()
	{
		float newX = _interpolator(_time, _initialPosition.x, MoveDelta.x, Duration);
		float newY = _interpolator(_time, _initialPosition.y, MoveDelta.y, Duration);
		float newZ = _interpolator(_time, _initialPosition.z, MoveDelta.z, Duration);
		transform.localPosition = new Vector3(newX, newY, newZ);
	}	
}
