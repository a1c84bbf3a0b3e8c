using UnityEngine;

/// <summary>
/// The damage boost consumable; its duration configures the DamageBooster it puts on its user.
/// </summary>
public class DamageBoost : Consumable
{
	// Seconds the boost lasts.
	public float duration = 10f;

	// Multiplies the damage its user deals.
	public float damageBoost = 2f;

	// Multiplies the damage its user takes.
	public float defenseBoost = 0.5f;

	protected override void Use(GameObject user)
	{
		user.AddComponent<DamageBooster>().Setup(this);
	}
}
