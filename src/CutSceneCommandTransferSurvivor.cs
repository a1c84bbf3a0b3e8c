/*
 * Stops the survivor at Index when begun, then in one step places it at this command's position
 * and rotation.
 */
using System.Linq;
using UnityEngine;

public sealed class CutSceneCommandTransferSurvivor : CutSceneCommand
{
	public int Index;
	
	private Survivor m_Survivor;

	public override void Begin()
	{
		base.Begin();

		Survivor[] survivors = Scene.Survivors.ToArray();

		// An out-of-range index leaves m_Survivor null, so Next does nothing.
		if (Index < survivors.Length)
		{
			m_Survivor = survivors[Index];
			m_Survivor.Speed = 0;
		}
	}

	public override bool Next()
	{
		if (m_Survivor != null)
		{
			m_Survivor.transform.position = transform.position;
			m_Survivor.transform.rotation = transform.rotation;
		}

		return false;
	}
}
