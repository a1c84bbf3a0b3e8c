using System;
using UnityEngine;

/// <summary>
/// Fades the sprite, text or packable on its object in (alpha 0 to 1, after activating the object)
/// or out (alpha 1 to 0, then deactivating the object) over a duration in real seconds, then calls
/// OnFadeComplete with the fade that ended.
/// </summary>
public class SpriteFader : MonoBehaviour
{
	public enum State
	{
		FadeIn,
		FadeOut
	}

	public Action<State> OnFadeComplete;

	private State _state;
	private bool _fading;
	private float _startTime;
	private float _duration;
	private Color _color;

	public bool IsFading()
	{
		return _fading;
	}

	public bool IsFadingIn()
	{
		return _fading && _state == State.FadeIn;
	}

	public bool IsFadingOut()
	{
		return _fading && _state == State.FadeOut;
	}

	public void FadeIn(float duration)
	{
		FadeIn(duration, UISpriteBlinker.GetColor(gameObject));
	}

	public void FadeIn(float duration, Color color)
	{
		gameObject.SetActive(true);
		Begin(State.FadeIn, duration, color);
	}

	public void FadeOut(float duration)
	{
		FadeOut(duration, UISpriteBlinker.GetColor(gameObject));
	}

	public void FadeOut(float duration, Color color)
	{
		gameObject.SetActive(true);
		Begin(State.FadeOut, duration, color);
	}

	private void Begin(State state, float duration, Color color)
	{
		_state = state;
		_duration = duration;
		_color = color;
		_startTime = Time.realtimeSinceStartup;
		_fading = true;
		Step();
	}

	private void Update()
	{
		if (_fading)
		{
			Step();
		}
	}

	private void Step()
	{
		float t = _duration > 0f ? Mathf.Clamp01((Time.realtimeSinceStartup - _startTime) / _duration) : 1f;
		Color c = _color;
		c.a = _state == State.FadeIn ? t : 1f - t;
		UISpriteBlinker.SetColor(gameObject, c);
		if (t < 1f)
			return;
		_fading = false;
		if (_state == State.FadeOut)
		{
			gameObject.SetActive(false);
		}
		if (OnFadeComplete != null)
		{
			OnFadeComplete(_state);
		}
	}
}
