using UnityEngine;

/// <summary>
/// A consumable that its user throws (explosive or beacon grenade).
/// </summary>
public class Grenade : Consumable
{
	// The projectile thrown (an AbstractProjectile prefab).
	public GameObject ProjectilePrefab;

	public override bool IsReadyToConsume(GameObject user)
	{
		Human human = user.GetComponent<Human>();
		return base.IsReadyToConsume(user) && human != null && human.IsReadyToThrow();
	}

	protected override void Use(GameObject user)
	{
		user.GetComponent<Human>().Throw(ProjectilePrefab, this);
	}
}
