// Stand-in for the GUI add-on's EZTransitionList (add-on not available here): a panel's transitions.
using System;

[Serializable]
public class EZTransitionList
{
	public EZTransition[] list = new EZTransition[0];
}
