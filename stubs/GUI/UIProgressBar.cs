// Stand-in for the GUI add-on's UIProgressBar (add-on not available here): a sprite holding a 0..1 value.
using UnityEngine;

public class UIProgressBar : SpriteRoot
{
	[SerializeField]
	float m_value;

	public float Value
	{
		get { return m_value; }
		set { m_value = Mathf.Clamp01(value); }
	}
}
