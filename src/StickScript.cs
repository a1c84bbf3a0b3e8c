using UnityEngine;

/// <summary>
/// An on-screen touch stick on a UIButton: GetVector is the offset from the stick centre (1 at
/// Radius), GetDelta the drag since the last ResetDelta. A dynamic stick is centred where the
/// finger goes down, a fixed one on itself.
/// </summary>
public class StickScript : MonoBehaviour
{
	public float Radius = 40f;
	public bool IsDynamic = true;

	bool _pressed;
	Vector2 _pressPoint;
	Vector2 _currentPoint;
	Vector2 _delta;
	bool _visible = true;

	void Awake()
	{
		GetComponent<UIButton>().AddInputDelegate(InputDelegate);
	}

	void InputDelegate(ref POINTER_INFO info)
	{
		switch (info.evt)
		{
			case POINTER_INFO.INPUT_EVENT.PRESS:
				_pressed = true;
				_currentPoint = new Vector2(info.ray.origin.x, info.ray.origin.y);
				_pressPoint = IsDynamic ? _currentPoint : new Vector2(transform.position.x, transform.position.y);
				break;
			case POINTER_INFO.INPUT_EVENT.DRAG:
				_currentPoint = new Vector2(info.ray.origin.x, info.ray.origin.y);
				_delta += new Vector2(info.inputDelta.x, info.inputDelta.y);
				break;
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
			case POINTER_INFO.INPUT_EVENT.TAP:
				_pressed = false;
				_currentPoint = _pressPoint;
				break;
		}
	}

	public bool IsPressed()
	{
		return _pressed;
	}

	public Vector2 GetVector()
	{
		if (!_pressed)
			return Vector2.zero;
		Vector2 v = (_currentPoint - _pressPoint) / Radius;
		return v.magnitude > 1f ? v.normalized : v;
	}

	public Vector2 GetDelta()
	{
		return _delta;
	}

	public void ResetDelta()
	{
		_delta = Vector2.zero;
	}

	/// <summary>
	/// Shows or hides the stick's graphics; the button keeps taking input either way.
	/// </summary>
	public bool Visible
	{
		get { return _visible; }
		set
		{
			_visible = value;
			foreach (Renderer r in GetComponentsInChildren<Renderer>())
				r.enabled = value;
		}
	}
}
