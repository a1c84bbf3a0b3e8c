using UnityEngine;

/// <summary>
/// Base of mission actions (such as PlaySound) that do their one thing when their node is
/// activated.
/// </summary>
public class UniversalAction : MonoBehaviour
{
	protected virtual void OnActivate()
	{
		Play();
	}

	protected virtual void Play()
	{
	}
}
