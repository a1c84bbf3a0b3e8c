using UnityEngine;

/// <summary>
/// The widget over a character's head: health bar, status icon and the texts the character reports
/// with.
/// </summary>
public class CharInfo : MonoBehaviour
{
	public UIProgressBar HealthBar;
	public GameObject HealthBarParent;
	public UISingleSprite StatusIcon;
	public SpriteText BasicText;
	public SpriteText QuickText;
}
