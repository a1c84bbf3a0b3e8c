using UnityEngine;

/// <summary>
/// One cut-scene step: Begin once, then Next each frame until it returns false, then End.
/// </summary>
public abstract class CutSceneCommand : MonoBehaviourAndLog
{
	// Returns true if animation is not completed
	public abstract bool Next();
	
	public virtual void Begin() {}
	public virtual void End() {}
}
