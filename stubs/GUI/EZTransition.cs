// Stand-in for the GUI add-on's EZTransition (add-on not available here): the animation steps of one transition.
using System;

[Serializable]
public class EZTransition
{
	public EZAnimation.ANIM_TYPE[] animationTypes = new EZAnimation.ANIM_TYPE[0];
	public AnimParams[] animParams = new AnimParams[0];
}
