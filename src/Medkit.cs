using UnityEngine;

/// <summary>
/// The medkit consumable: using it starts a HumanHealer on its user with the amount, duration and
/// effect set on the item.
/// </summary>
public class Medkit : Consumable
{
	public float HealthToHeal = 100f;
	public float Duration = 1f;
	public ParticleSystem HealEffect;

	protected override void Use(GameObject user)
	{
		HumanHealer healer = user.AddComponent<HumanHealer>();
		healer.HealthToHeal = HealthToHeal;
		healer.Duration = Duration;
		healer.HealEffect = HealEffect;
	}
}
