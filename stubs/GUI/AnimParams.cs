// Stand-in for the GUI add-on's AnimParams (add-on not available here): one step of a panel transition.
using System;
using UnityEngine;

[Serializable]
public class AnimParams
{
	public EZAnimation.ANIM_MODE mode;
	public Vector3 vec;
	public Vector3 vec2;
}
