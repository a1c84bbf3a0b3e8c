/*
 * Base cut-scene command that walks the character given by a subclass toward this command's
 * transform on the XZ plane while turning it to the command's rotation. Begin sets up the walk,
 * Next runs until the target is passed, and End stops the character.
 */
using UnityEngine;

public abstract class CutSceneCommandMoveCharacter : CutSceneCommand
{
	protected abstract Character Character { get; }

	private Character m_Character;

	public float Speed = 3.0f;

	private float m_InitialTime;
	private Vector3 m_InitialDelta;
	private Quaternion m_InitialRotation;
	private float m_InvTime;

	public override void Begin()
	{
		m_Character = Character;

		if (m_Character == null)
			return;

		m_InitialTime = TimeControl.RealTime;
		m_InitialDelta = GetDelta();
		m_InitialRotation = m_Character.transform.rotation;

		// Scales elapsed time so the rotation blend hits 1 when the walk should end: at Speed 3
		// and 6 units away this is 0.5, so the full turn takes 2 seconds.
		m_InvTime = Speed / m_InitialDelta.magnitude;

		m_Character.Direction = m_InitialDelta.normalized;
		m_Character.Speed = Speed;
	}

    public override void End()
    {
        base.End();

        if (m_Character != null)
        {
            m_Character.Speed = 0;
        }
    }

    public override bool Next()
	{
		if (m_Character == null)
			return false;

		float delta = TimeControl.RealTime - m_InitialTime;

		m_Character.transform.rotation = Quaternion.Slerp(m_InitialRotation, transform.rotation, delta * m_InvTime);

		// Once the character crosses the target, the current offset points against the initial
		// one, the dot product drops below 0.01 and the command ends.
		return Vector3.Dot(m_InitialDelta, GetDelta()) >= 0.01f;
	}

	private Vector3 GetDelta()
	{
		return ProjectToXZ(transform.position) - ProjectToXZ(m_Character.transform.position);
	}

	private static Vector3 ProjectToXZ(Vector3 vector)
	{
		return new Vector3(vector.x, 0, vector.z);
	}
}
