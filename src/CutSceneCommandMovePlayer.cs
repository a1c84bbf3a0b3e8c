/// <summary>
/// Moves the scene's player as this cut-scene command's character.
/// </summary>
public sealed class CutSceneCommandMovePlayer : CutSceneCommandMoveCharacter
{
	protected override Character Character
	{
		get
		{
			return Scene.Player;
		}
	}
}
