using UnityEngine;

/// <summary>
/// The component of a "[Trigger]" mission node: it fires when the player enters its area or uses an
/// item under it, sending OnActivate to its children, then stays spent or recharges after
/// rechargeTime seconds.
/// </summary>
public class Trigger : MonoBehaviour
{
	/// <summary>
	/// Negative: fires once.
	/// </summary>
	public float rechargeTime = -1f;

	bool _fired;
	CountdownTimer _recharge = new CountdownTimer();

	public bool Charged
	{
		get { return !_fired || (rechargeTime >= 0f && !_recharge.IsRunning()); }
	}

	/// <summary>
	/// Seconds until the trigger can fire again (0 when charged).
	/// </summary>
	public float TimeToCharge
	{
		get { return Charged ? 0f : rechargeTime < 0f ? float.PositiveInfinity : _recharge.LeftTime(); }
	}

	void OnUse(GameObject item)
	{
		Fire();
	}

	void OnEnterArea(AreaVisitInfo info)
	{
		// Items under the trigger fire it through OnUse; their own areas only show the button.
		if (info.visitor is Player && !GetComponentInChildren<ActivateItem>())
			Fire();
	}

	void Fire()
	{
		if (!Charged)
			return;
		_fired = true;
		if (rechargeTime >= 0f)
			_recharge.Run(rechargeTime);
		BroadcastMessage("OnActivate", SendMessageOptions.DontRequireReceiver);
	}
}
