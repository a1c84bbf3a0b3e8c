/*
 * Moves and turns the scene camera from its pose at Begin to this object's transform at a constant
 * Speed, as a cut-scene step. Begin disables the Scene.Camera component and fixes the duration.
 * Next interpolates by elapsed real time and returns false after snapping to the end pose.
 */
using UnityEngine;

public sealed class CutSceneCommandMoveCamera : CutSceneCommand
{
	private float m_InitialTime;
	private Vector3 m_InitialCameraPosition;
	private Quaternion m_InitialCameraRotation;
	private float m_InvTime;
	private float m_Time;
	public float Speed = 3.0f;

	public override void Begin()
	{
		m_InitialTime = TimeControl.RealTime;
		m_InitialCameraPosition = Scene.Camera.transform.position;
		m_InitialCameraRotation = Scene.Camera.transform.rotation;

		// Duration is distance over Speed, so 6 units at Speed 3 gives 2 s.
		m_Time = (transform.position - m_InitialCameraPosition).magnitude / Speed;

		m_InvTime = 1.0f / m_Time;

		Scene.Camera.enabled = false;
	}

	public override bool Next()
	{
		// A zero distance gives zero duration, so this snaps to the end pose instead of using the
		// infinite m_InvTime.
		if (m_Time < 0.001)
		{
			Interpolate (1.0f);
			return false;
		}

		float currentTime = TimeControl.RealTime;
		float relativeTime = currentTime - m_InitialTime;
		
		if (relativeTime >= m_Time)
		{
			Interpolate (1.0f);
			return false;
		}

		Interpolate(relativeTime * m_InvTime);
		
		return true;
	}

	void Interpolate(float t)
	{
		Transform cameraTransform = Scene.Camera.transform;
		cameraTransform.rotation = Quaternion.Slerp(m_InitialCameraRotation, transform.rotation, t);
		cameraTransform.position = Vector3.Lerp(m_InitialCameraPosition, transform.position, t);
	}
}
