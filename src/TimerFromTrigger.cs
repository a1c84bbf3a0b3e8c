using UnityEngine;

/// <summary>
/// On an item under a recharging Trigger: the item stays in place after use and shows this
/// countdown until the trigger is charged again.
/// </summary>
public class TimerFromTrigger : MonoBehaviour
{
	Trigger _trigger;

	void Awake()
	{
		_trigger = Util.GetParent(gameObject).GetComponent<Trigger>();
	}

	public string GetText()
	{
		int seconds = Mathf.CeilToInt(_trigger.TimeToCharge);
		return string.Format("{0}:{1:00}", seconds / 60, seconds % 60);
	}
}
