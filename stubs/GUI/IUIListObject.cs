// Stand-in for the GUI add-on's IUIListObject (add-on not available here): an item a UIScrollList lays out.
using UnityEngine;

public interface IUIListObject
{
	GameObject gameObject { get; }
	Transform transform { get; }
	Vector2 TopLeftEdge { get; }
	Vector2 BottomRightEdge { get; }
}
