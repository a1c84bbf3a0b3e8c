// Missing game class: a scripted visual effect object (dust, sparks...). When its node is activated
// it sends OnEffect to its own object, where handlers such as ShakeCamera react.
using UnityEngine;

public class Effect : MonoBehaviour
{
	void OnActivate()
	{
		SendMessage("OnEffect", SendMessageOptions.DontRequireReceiver);
	}
}
