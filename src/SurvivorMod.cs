/*
 * Sets a survivor character's speed, attractiveness and starting weapons when OnUnstub receives
 * its game object. Weapons left at Default become a shotgun primary and a baseball bat secondary,
 * and None leaves a slot empty. Each remaining enum name is used as the shop item name.
 */
using UnityEngine;

using System.Collections.Generic;

public class SurvivorMod : MonoBehaviour
{
	/// <summary>
	/// A crippled survivor gets attractiveness 1/3 and base speed 2.5 in OnUnstub.
	/// </summary>
	private const float crippledAttractiveness = 1f/3f;
	public enum Weapon
	{
		None = 0,

		Default,

		BaseballBat1,
		FireAxe,
		Chainsaw,

		SurvivorPistols,
		SurvivorShotgun,

		AssaultRifle3,
	}

	public bool crippled = false;
	public Weapon weaponPrimary = Weapon.Default;
	public Weapon weaponSecondary = Weapon.Default;

	HumanInventory.StartWeapon WeaponNameToStartWeapon(string name)
	{
		WeaponShopItem wsi = Singleton.ShopData.GetWeaponShopItemByItem(name);
		PlayerData.Slots slot;
		// Names the shop data does not know fall back to a slot: SurvivorShotgun to shotgun, and
		// anything else to handgun.
		if (wsi == null)
		{
			if (name == "SurvivorShotgun")
				slot = PlayerData.Slots.shotgun;
			else if (name == "SurvivorPistols")
				slot = PlayerData.Slots.handgun;
			else
				slot = PlayerData.Slots.handgun;
		} else
			slot = wsi.Slot;

		return new HumanInventory.StartWeapon
		{
			Name = name,
			Slot = slot
		};
	}

	private void OnUnstub(GameObject obj)
	{
		if (crippled)
		{
			obj.GetComponent<Human>().baseSpeed = 2.5f;
			obj.GetComponent<Human>().attractiveness = crippledAttractiveness;
		}

		if (weaponPrimary == Weapon.Default) weaponPrimary = Weapon.SurvivorShotgun;
		if (weaponSecondary == Weapon.Default) weaponSecondary = Weapon.BaseballBat1;

		List<HumanInventory.StartWeapon> list = new List<HumanInventory.StartWeapon>();
		if (weaponPrimary != Weapon.None)
			list.Add(WeaponNameToStartWeapon(weaponPrimary.ToString()));
		if (weaponSecondary != Weapon.None)
			list.Add(WeaponNameToStartWeapon(weaponSecondary.ToString()));

		HumanInventory inventory = obj.GetComponent<HumanInventory>();
		inventory.startWeapons = list.ToArray();
	}
}
