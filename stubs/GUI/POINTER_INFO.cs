// Stand-in for the GUI add-on's POINTER_INFO (add-on not available here): one pointer event as the add-on reports it.
using UnityEngine;

public struct POINTER_INFO
{
	public enum INPUT_EVENT
	{
		NO_CHANGE,
		PRESS,
		RELEASE,
		TAP,
		MOVE,
		MOVE_OFF,
		RELEASE_OFF,
		DRAG
	}

	public INPUT_EVENT evt;
	public int id;
	public Vector3 devicePos;
	public Vector3 inputDelta;
	public Ray ray;
	public IUIObject targetObj;
}
