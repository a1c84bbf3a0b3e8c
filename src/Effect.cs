using UnityEngine;

/// <summary>
/// A scripted visual effect (dust, sparks...). When its node is activated it sends OnEffect to its
/// own object, where handlers such as ShakeCamera react.
/// </summary>
public class Effect : MonoBehaviour
{
	void OnActivate()
	{
		SendMessage("OnEffect", SendMessageOptions.DontRequireReceiver);
	}
}
