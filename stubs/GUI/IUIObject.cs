// Stand-in for the GUI add-on's IUIObject (add-on not available here): a control that takes pointer input.
using UnityEngine;

public interface IUIObject
{
	GameObject gameObject { get; }
}
