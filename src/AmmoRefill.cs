using UnityEngine;

/// <summary>
/// The consumable that fills the ammo of every weapon its user carries.
/// </summary>
public class AmmoRefill : Consumable
{
	protected override void Use(GameObject user)
	{
		ResupplyAmmo.ResupplyAll(user.GetComponent<Human>().Inventory, 1f);
	}
}
