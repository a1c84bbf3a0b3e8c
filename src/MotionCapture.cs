using UnityEngine;

/// <summary>
/// Records how its object moves each frame, so a released object keeps that motion.
/// </summary>
public class MotionCapture : MonoBehaviour
{
	private Vector3 _position;
	private Vector3 _velocity;
	private Quaternion _rotation;
	private Vector3 _angularVelocity;
	private bool _sampled;

	public Vector3 GetPosition()
	{
		return transform.position;
	}

	public Vector3 Velocity()
	{
		return _velocity;
	}

	// Radians per second about each world axis.
	public Vector3 AngularVelocity()
	{
		return _angularVelocity;
	}

	private void LateUpdate()
	{
		Vector3 position = transform.position;
		Quaternion rotation = transform.rotation;
		float dt = Time.deltaTime;
		if (_sampled && dt > 0f)
		{
			_velocity = (position - _position) / dt;
			Vector3 delta = (rotation * Quaternion.Inverse(_rotation)).eulerAngles;
			_angularVelocity = new Vector3(WrapAngle(delta.x), WrapAngle(delta.y), WrapAngle(delta.z)) * Mathf.Deg2Rad / dt;
		}
		_position = position;
		_rotation = rotation;
		_sampled = true;
	}

	private static float WrapAngle(float degrees)
	{
		return degrees > 180f ? degrees - 360f : degrees;
	}
}
