/*
 * Acts as a cut-scene step that turns the scene camera toward the player's position plus
 * AimPointOffset for Time seconds of real time. Begin stores the start time and disables the
 * Scene.Camera component so the camera transform can be driven here. Each later Next call rotates
 * the camera toward the target and returns false once the window has passed.
 */
using System;

using UnityEngine;

// Don't forgot to add this command to begin of the CameraCutSceneController's command queue
public sealed class CutSceneCommandFollowUpPlayerCamera : CutSceneCommand
{
	private float m_InitialTime;
	public float Time = 3.0f;
	public float AimSpeedDegreePerSecond = 15;
	public Vector3 AimPointOffset;

	public override void Begin()
	{
		base.Begin();
		m_InitialTime = TimeControl.RealTime;
		Scene.Camera.enabled = false;
	}

	public override bool Next()
	{
		float currentTime = TimeControl.RealTime;
		float initTime = m_InitialTime;
		
		if (currentTime > initTime + Time)
		{
			return false;
		}
		
		// Aiming
		Vector3 target = Target;

		float remainedAngle = GetAngle();
		// The allowed turn is AimSpeedDegreePerSecond in radians times the time since Begin,
		// capped at the remaining angle. At 15°/s and 2 s elapsed it is about 0.52 rad, so with 1
		// rad left the Slerp moves about 52% of the way.
		if (remainedAngle > 0.01)
		{
			float deltaTime = currentTime - initTime;
			float aimSpeed = AimSpeedDegreePerSecond * Mathf.Deg2Rad;
			float travelAngle = aimSpeed * deltaTime;
			float angle = Math.Min(remainedAngle, travelAngle);

			Quaternion rotationPreviosValue = CameraTransform.rotation;
			CameraTransform.LookAt(target);
			Quaternion rotationValue = CameraTransform.rotation;
			
			CameraTransform.rotation = Quaternion.Slerp(rotationPreviosValue, rotationValue, angle / remainedAngle);
		}
		else
		{
			CameraTransform.LookAt(target);
		}

		return true;
	}

	private Transform CameraTransform
	{
		get
		{
			return Scene.Camera.transform;
		}
	}

	private Vector3 Target
	{
		get
		{
			return Scene.Player.transform.position + AimPointOffset;
		}
	}

	private float GetAngle()
	{
		Vector3 forward = CameraTransform.forward;
		Vector3 vectorTo = (Target - CameraTransform.position).normalized;
		
		float cosine = Vector3.Dot(forward, vectorTo);

		return (float)Math.Acos(cosine);
	}
}
