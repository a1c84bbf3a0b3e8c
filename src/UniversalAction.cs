// Missing game class: base of mission actions (such as PlaySound) that do their one thing when
// their node is activated.
using UnityEngine;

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
