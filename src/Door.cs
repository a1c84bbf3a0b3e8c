using UnityEngine;

/// <summary>
/// A hinged door that swings open and shut around its local Y axis.
/// </summary>
public class Door : MonoBehaviour
{
	public float openAngle = 90f;
	/// <summary>
	/// Seconds for a full swing.
	/// </summary>
	public float swingTime = 0.5f;

	/// <summary>
	/// Time.time of the last Open; SpawnDoor sets it to zero once it has closed the door.
	/// </summary>
	protected float lastOpeningTime;

	Quaternion _closedRotation;
	bool _open;
	float _openness;

	protected virtual void Awake()
	{
		_closedRotation = transform.localRotation;
	}

	public void Open()
	{
		_open = true;
		lastOpeningTime = Time.time;
	}

	public void Close()
	{
		_open = false;
	}

	protected virtual void Update()
	{
		float target = _open ? 1f : 0f;
		if (_openness == target)
			return;
		_openness = Mathf.MoveTowards(_openness, target, swingTime > 0f ? Time.deltaTime / swingTime : 1f);
		transform.localRotation = _closedRotation * Quaternion.Euler(0f, openAngle * _openness, 0f);
	}
}
