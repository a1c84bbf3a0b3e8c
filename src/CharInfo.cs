// Missing game class: the widget over a character's head (Resources "CharInfo"): health bar, status
// icon and the texts Character reports with. The fields are set in the prefab.
using UnityEngine;

public class CharInfo : MonoBehaviour
{
	public UIProgressBar HealthBar;
	public GameObject HealthBarParent;
	public UISingleSprite StatusIcon;
	public SpriteText BasicText;
	public SpriteText QuickText;
}
