// Missing game class: the consumable that fills the ammo of every weapon its user carries.
using UnityEngine;

public class AmmoRefill : Consumable
{
	protected override void Use(GameObject user)
	{
		ResupplyAmmo.ResupplyAll(user.GetComponent<Human>().Inventory, 1f);
	}
}
