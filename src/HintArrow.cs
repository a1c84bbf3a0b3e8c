using UnityEngine;

/// <summary>
/// The arrow bobbing over a mission item; while it is active the HUD points at the item from
/// OriginalPosition, the arrow's rest point.
/// </summary>
public class HintArrow : MonoBehaviour
{
	const float Height = 1.0f;
	const float Amplitude = 0.15f;
	const float Frequency = 4f;

	Vector3 _restLocal;

	public Vector3 OriginalPosition
	{
		get { return transform.parent ? transform.parent.TransformPoint(_restLocal) : _restLocal; }
	}

	public static GameObject Create(GameObject target)
	{
		GameObject arrow = new GameObject("HintArrow");
		arrow.transform.parent = target.transform;
		arrow.transform.localPosition = Vector3.up * Height;
		arrow.AddComponent<HintArrow>();
		return arrow;
	}

	void Awake()
	{
		_restLocal = transform.localPosition;
	}

	public void Show(bool show)
	{
		gameObject.SetActiveRecursively(show);
	}

	void Update()
	{
		transform.localPosition = _restLocal + Vector3.up * Amplitude * Mathf.Sin(Time.time * Frequency);
		if (Scene.MainCamera)
			Util.RotateToCamera(transform);
	}
}
