/*
 * Builds the weapon comparison view: when the shop holds a different comparison item for the same
 * slot, it shows old and new info plates side by side, otherwise one centred plate with the arrow
 * hidden.
 */
using UnityEngine;
using Zenmetor;

public class WeaponCompare : MonoBehaviour {
	public GameObject Weapon1;
	public GameObject Weapon2;
	public GameObject WeaponCenter;
	
	public GameObject Arrow;

	private void Awake() {
	
	}
	
	public void Init(WeaponShopItem weaponItem) {
		WeaponShopItem previousWeapon = Singleton.ShopData.GetCompareItemForSlot(weaponItem.Slot) as WeaponShopItem;
			
		// Created before the branch so both paths use it, as the old plate or the single centred
		// one.
		WeaponInfoPlate preInfoPlate = Util.CreateGameObject("WeaponInfoPlate").GetComponent<WeaponInfoPlate>();
			
		if(previousWeapon != null && weaponItem != previousWeapon) {
			preInfoPlate.transform.parent = Weapon1.transform;			
			preInfoPlate.transform.localPosition = new Vector3(0,0,0);

			preInfoPlate.Init(previousWeapon, null);

			WeaponInfoPlate curInfoPlate = Util.CreateGameObject("WeaponInfoPlate").GetComponent<WeaponInfoPlate>();
			curInfoPlate.transform.parent = Weapon2.transform;
			curInfoPlate.transform.localPosition = new Vector3(0,0,0);
			
			curInfoPlate.Init(weaponItem, previousWeapon);
		} else {
			Arrow.SetActiveRecursively(false);
			
			preInfoPlate.transform.parent = WeaponCenter.transform;
			preInfoPlate.transform.localPosition = new Vector3(0,0,0);
			
			preInfoPlate.Init(weaponItem, null);
		}
	}
}
