/*
 * Places the player at this command's position and rotation, optionally makes it stand up, and
 * finishes at once.
 */
using UnityEngine;

public sealed class CutSceneCommandTransferPlayer : CutSceneCommand
{
    public bool standUp;

    public override bool Next()
	{
		Scene.Player.transform.position = transform.position;
		Scene.Player.transform.rotation = transform.rotation;

        if (standUp)
            Scene.Player.StandUp();

		return false;
	}
}
