/*
 * Moves the survivor at Index; an index past the end of the list gives null, so the command does
 * nothing.
 */
using System.Linq;
using UnityEngine;

public sealed class CutSceneCommandMoveSurvivor : CutSceneCommandMoveCharacter
{
	public int Index;

	protected override Character Character
	{
        get
        {
            Survivor[] survivors = Scene.Survivors.ToArray();

            return (Index < survivors.Length) ? survivors[Index] : null;
        }
	}
}
