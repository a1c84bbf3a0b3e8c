using UnityEngine;

public class CustomInterpolators
{
	public enum EASING_TYPE
	{
		Default = -1,
		Linear = 0,
		CubicIn = 1, 
		CubicOut = 2, 
		ExponentialIn = 3, 
		ExponentialOut = 4, 
		QuinticIn = 5, 
		QuinticOut = 6,
		ExpInOut1,
		ExpInOut2,
		ExpInOut3,
		ExpInOut4,
		ExpInOut5,
		ExpInOut6,
		Ladder1,
		Ladder2,
		Ladder3,
		Ladder4,
		Ladder5
	}

	public static float ExpInOut1(float time, float start, float delta, float duration) {
		return ExpInOutN(1, time, start, delta, duration);
	}
	
	public static float ExpInOut2(float time, float start, float delta, float duration) {
		return ExpInOutN(2, time, start, delta, duration);
	}
	
	public static float ExpInOut3(float time, float start, float delta, float duration) {
		return ExpInOutN(3, time, start, delta, duration);
	}
	
	public static float ExpInOut4(float time, float start, float delta, float duration) {
		return ExpInOutN(4, time, start, delta, duration);
	}
	
	public static float ExpInOut5(float time, float start, float delta, float duration) {
		return ExpInOutN(5, time, start, delta, duration);
	}
	
	public static float ExpInOut6(float time, float start, float delta, float duration) {
		return ExpInOutN(6, time, start, delta, duration);
	}
	
	/// <summary>
	/// Splits the run into n equal segments, each an expInOut over delta / n and duration / n, then
	/// adds the finished segments' share of delta. The offset uses delta, as each segment does.
	/// </summary>
	public static float ExpInOutN(int n, float time, float start, float delta, float duration) {
		// Each step begins at its segment boundary. For n = 2, duration = 1: time 0.5 gives
		// floor(1.0) = 1, so step 2; time 0.56 gives floor(1.12) = 1, so still step 2, and the
		// cap keeps step at most n.
		float step = Mathf.Min(Mathf.FloorToInt(time / duration * n), n - 1) + 1;
		return EZAnimation.expInOut(time - (duration / n) * (step - 1), start, delta / n, duration / n) + (delta / n) * (step - 1);
	}
	
	public static float Ladder1(float time, float start, float delta, float duration) {
		return LadderN(1, time, start, delta, duration);
	}
	
	public static float Ladder2(float time, float start, float delta, float duration) {
		return LadderN(2, time, start, delta, duration);
	}
	
	public static float Ladder3(float time, float start, float delta, float duration) {
		return LadderN(3, time, start, delta, duration);
	}
	
	public static float Ladder4(float time, float start, float delta, float duration) {
		return LadderN(4, time, start, delta, duration);
	}
	
	public static float Ladder5(float time, float start, float delta, float duration) {
		return LadderN(5, time, start, delta, duration);
	}
	
	/// <summary>
	/// Returns a staircase from start to start + delta in n steps. For n = 4, start = 0, delta = 1,
	/// duration = 1, time 0.3: floor(2.15) = 2, so the result is 0.5.
	/// </summary>
	public static float LadderN(int n, float time, float start, float delta, float duration) {
		float step = Mathf.Min(Mathf.FloorToInt(time / duration * n + 0.95f), n);
		return start + (delta / n) * step;
	}
	
	/// <summary>
	/// ExponentialIn and Default have no case and, like any unknown value, fall back to linear.
	/// </summary>
	public static EZAnimation.Interpolator GetInterpolator(EASING_TYPE type)
	{
		switch (type)
		{
			case EASING_TYPE.CubicIn: return new EZAnimation.Interpolator(EZAnimation.cubicIn);
			case EASING_TYPE.CubicOut: return new EZAnimation.Interpolator(EZAnimation.cubicOut);
			case EASING_TYPE.ExponentialOut: return new EZAnimation.Interpolator(EZAnimation.expOut);
			case EASING_TYPE.Linear: return new EZAnimation.Interpolator(EZAnimation.linear);
			case EASING_TYPE.QuinticIn: return new EZAnimation.Interpolator(EZAnimation.quinticIn);
			case EASING_TYPE.QuinticOut: return new EZAnimation.Interpolator(EZAnimation.quinticOut);
			case EASING_TYPE.ExpInOut1: return new EZAnimation.Interpolator(ExpInOut1);
			case EASING_TYPE.ExpInOut2: return new EZAnimation.Interpolator(ExpInOut2);
			case EASING_TYPE.ExpInOut3: return new EZAnimation.Interpolator(ExpInOut3);
			case EASING_TYPE.ExpInOut4: return new EZAnimation.Interpolator(ExpInOut4);
			case EASING_TYPE.ExpInOut5: return new EZAnimation.Interpolator(ExpInOut5);
			case EASING_TYPE.ExpInOut6: return new EZAnimation.Interpolator(ExpInOut6);
			case EASING_TYPE.Ladder1: return new EZAnimation.Interpolator(Ladder1);
			case EASING_TYPE.Ladder2: return new EZAnimation.Interpolator(Ladder2);
			case EASING_TYPE.Ladder3: return new EZAnimation.Interpolator(Ladder3);
			case EASING_TYPE.Ladder4: return new EZAnimation.Interpolator(Ladder4);
			case EASING_TYPE.Ladder5: return new EZAnimation.Interpolator(Ladder5);
		}
		return new EZAnimation.Interpolator(EZAnimation.linear);
	}
	
}
