// Stand-in for the GUI add-on's EZAnimation (add-on not available here): its enums and the easing curves
// (Penner's equations; time, start, change, duration).
using UnityEngine;

public class EZAnimation
{
	public enum ANIM_TYPE
	{
		Translate,
		TranslateScreen
	}

	public enum ANIM_MODE
	{
		To,
		By,
		FromTo
	}

	public enum EASING_TYPE
	{
		Linear,
		CubicIn,
		CubicOut,
		ExponentialIn,
		ExponentialOut,
		ExponentialInOut,
		SinusoidalInOut,
		BackIn,
		BackOut,
		BounceInOut,
		Spring
	}

	public delegate float Interpolator(float time, float start, float delta, float duration);

	const float BackOvershoot = 1.70158f;

	public static Interpolator GetInterpolator(EASING_TYPE type)
	{
		switch (type)
		{
			case EASING_TYPE.CubicIn: return cubicIn;
			case EASING_TYPE.CubicOut: return cubicOut;
			case EASING_TYPE.ExponentialIn: return expIn;
			case EASING_TYPE.ExponentialOut: return expOut;
			case EASING_TYPE.ExponentialInOut: return expInOut;
			case EASING_TYPE.SinusoidalInOut: return sinusInOut;
			case EASING_TYPE.BackIn: return backIn;
			case EASING_TYPE.BackOut: return backOut;
			case EASING_TYPE.BounceInOut: return bounceInOut;
			case EASING_TYPE.Spring: return spring;
		}
		return linear;
	}

	public static float linear(float t, float b, float c, float d)
	{
		return c * t / d + b;
	}

	public static float cubicIn(float t, float b, float c, float d)
	{
		t /= d;
		return c * t * t * t + b;
	}

	public static float cubicOut(float t, float b, float c, float d)
	{
		t = t / d - 1f;
		return c * (t * t * t + 1f) + b;
	}

	public static float quinticIn(float t, float b, float c, float d)
	{
		t /= d;
		return c * t * t * t * t * t + b;
	}

	public static float quinticOut(float t, float b, float c, float d)
	{
		t = t / d - 1f;
		return c * (t * t * t * t * t + 1f) + b;
	}

	static float expIn(float t, float b, float c, float d)
	{
		return t == 0f ? b : c * Mathf.Pow(2f, 10f * (t / d - 1f)) + b;
	}

	public static float expOut(float t, float b, float c, float d)
	{
		return t == d ? b + c : c * (1f - Mathf.Pow(2f, -10f * t / d)) + b;
	}

	public static float expInOut(float t, float b, float c, float d)
	{
		if (t == 0f)
			return b;
		if (t == d)
			return b + c;
		t /= d * 0.5f;
		if (t < 1f)
			return c * 0.5f * Mathf.Pow(2f, 10f * (t - 1f)) + b;
		t -= 1f;
		return c * 0.5f * (2f - Mathf.Pow(2f, -10f * t)) + b;
	}

	static float sinusInOut(float t, float b, float c, float d)
	{
		return -c * 0.5f * (Mathf.Cos(Mathf.PI * t / d) - 1f) + b;
	}

	static float backIn(float t, float b, float c, float d)
	{
		t /= d;
		return c * t * t * ((BackOvershoot + 1f) * t - BackOvershoot) + b;
	}

	static float backOut(float t, float b, float c, float d)
	{
		t = t / d - 1f;
		return c * (t * t * ((BackOvershoot + 1f) * t + BackOvershoot) + 1f) + b;
	}

	static float bounceOut(float t, float b, float c, float d)
	{
		t /= d;
		if (t < 1f / 2.75f)
			return c * (7.5625f * t * t) + b;
		if (t < 2f / 2.75f)
		{
			t -= 1.5f / 2.75f;
			return c * (7.5625f * t * t + 0.75f) + b;
		}
		if (t < 2.5f / 2.75f)
		{
			t -= 2.25f / 2.75f;
			return c * (7.5625f * t * t + 0.9375f) + b;
		}
		t -= 2.625f / 2.75f;
		return c * (7.5625f * t * t + 0.984375f) + b;
	}

	static float bounceIn(float t, float b, float c, float d)
	{
		return c - bounceOut(d - t, 0f, c, d) + b;
	}

	static float bounceInOut(float t, float b, float c, float d)
	{
		if (t < d * 0.5f)
			return bounceIn(t * 2f, 0f, c, d) * 0.5f + b;
		return bounceOut(t * 2f - d, 0f, c, d) * 0.5f + c * 0.5f + b;
	}

	// Overshoots and settles: sin wave damped by (1 - v)^2.2.
	static float spring(float t, float b, float c, float d)
	{
		float v = Mathf.Clamp01(t / d);
		v = (Mathf.Sin(v * Mathf.PI * (0.2f + 2.5f * v * v * v)) * Mathf.Pow(1f - v, 2.2f) + v) * (1f + 1.2f * (1f - v));
		return b + c * v;
	}
}
