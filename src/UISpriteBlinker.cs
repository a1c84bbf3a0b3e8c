using UnityEngine;

/// <summary>
/// Blinks the sprite, button, text or packable on its object between its original colour and
/// BlinkColor, Freq radians of a sine per real second, optionally pulsing its scale too. Stopping
/// (Play(false)), Finish or removing the component puts the original colour and scale back.
/// </summary>
public class UISpriteBlinker : MonoBehaviour
{
	private const float ScalePulse = 0.2f;

	public Color BlinkColor = Color.white;
	public float Freq = 6f;
	public bool AnimateScale;

	private Color _originalColor;
	private Vector3 _originalScale;
	private bool _playing = true;

	private void Awake()
	{
		_originalColor = GetColor(gameObject);
		_originalScale = transform.localScale;
	}

	private void Update()
	{
		if (!_playing)
			return;
		float k = (Mathf.Sin(Time.realtimeSinceStartup * Freq) + 1f) * 0.5f;
		SetColor(gameObject, Color.Lerp(_originalColor, BlinkColor, k));
		if (AnimateScale)
		{
			transform.localScale = _originalScale * (1f + ScalePulse * k);
		}
	}

	private void OnDestroy()
	{
		Restore();
	}

	public void SetOriginalColor(Color c)
	{
		_originalColor = c;
		if (!_playing)
		{
			SetColor(gameObject, c);
		}
	}

	public void Play(bool play)
	{
		if (_playing && !play)
		{
			Restore();
		}
		_playing = play;
	}

	public void Finish()
	{
		Play(false);
		Destroy(this);
	}

	private void Restore()
	{
		SetColor(gameObject, _originalColor);
		if (AnimateScale)
		{
			transform.localScale = _originalScale;
		}
	}

	// The colour of whichever sprite or text the object carries; SpriteFader shares it.
	public static Color GetColor(GameObject go)
	{
		SpriteRoot sprite = go.GetComponent<SpriteRoot>();
		if (sprite != null)
			return sprite.Color;
		UIPackable packable = go.GetComponent<UIPackable>();
		if (packable != null)
			return packable.Color;
		SpriteText text = go.GetComponent<SpriteText>();
		if (text != null)
			return text.Color;
		return Color.white;
	}

	public static void SetColor(GameObject go, Color c)
	{
		SpriteRoot sprite = go.GetComponent<SpriteRoot>();
		if (sprite != null)
			sprite.SetColor(c);
		UIPackable packable = go.GetComponent<UIPackable>();
		if (packable != null)
			packable.Color = c;
		SpriteText text = go.GetComponent<SpriteText>();
		if (text != null)
			text.Color = c;
	}
}
