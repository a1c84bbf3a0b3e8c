/*
 * Holds Inspector-assigned references to a button, a count label and a text object.
 */
using UnityEngine;

public class GGNBehavior : MonoBehaviour
{
	public UIButton _ggnClick;
	public SpriteText _ggnCountText;
	public GameObject _ggnTextObject;
}
