/*
 * Places a shop item's plate under this widget. It loads the item's prefab by resource name,
 * initialises its StoreFrontItem, and centres the plate on the widget using its sprite size. A
 * second path loads a weapon info plate that shows an item next to a comparison item.
 */
using System;
using Zenmetor.Localization;
using UnityEngine;

public class ShopItemWidget : MonoBehaviour {

	public StoreFrontItem StoreFrontItem { get; private set; }

	public void SetItem(string shopItemId)
	{
		ShopConfigItem item = Singleton.ShopData.shopConfig.FindItemById(shopItemId);
		SetItem(item);
	}
	
	public void SetItem(ShopConfigItem item)
	{
		SetItem(item, true);
	}
	
	public void SetItem(ShopConfigItem item, bool minimizeBundle)
	{
		// A null item, including an id that FindItemById does not resolve, returns at once and
		// leaves StoreFrontItem unchanged.
		if (item == null) return;
		
		string itemPrefab = (string)item.prefab;
		
		// Bundles use a smaller plate by default; passing false for minimizeBundle keeps the
		// bundle's own prefab.
		if(item is BundleShopItem && minimizeBundle)
			itemPrefab = "NewBundleItemPlate";
		
		UnityEngine.Object prefab = Resources.Load(itemPrefab);
		var shopItem = GameObject.Instantiate(prefab) as GameObject;
		StoreFrontItem = shopItem.GetComponent<StoreFrontItem>();
		StoreFrontItem.Init(item);
		
		Vector3 size = GUIUtils.FindSizeOfGameObjectUsingSpriteRoot(shopItem);
		// Flipping y moves the plate up rather than down. Example: a size of (100, 40, 0) gives a
		// local position of (-50, 20, 0).
		size.y = -size.y;
		shopItem.transform.parent = transform;
		shopItem.transform.localPosition = -size / 2;
	}
	
	public void SetWeaponInfoItem(string shopItemId, string compareShopItemId)
	{
		// Ids that do not resolve to weapon items become null through the as casts and are passed
		// on to Init as null.
		WeaponShopItem item = Singleton.ShopData.shopConfig.FindItemById(shopItemId) as WeaponShopItem;
		WeaponShopItem compareItem = Singleton.ShopData.shopConfig.FindItemById(compareShopItemId) as WeaponShopItem;
		SetWeaponInfoItem(item, compareItem);
	}
	
	public void SetWeaponInfoItem(WeaponShopItem item, WeaponShopItem compareItem)
	{
		UnityEngine.Object prefab = Resources.Load("WeaponInfoPlate"); 
		var shopItem = GameObject.Instantiate(prefab) as GameObject;
		WeaponInfoPlate widget = shopItem.GetComponent<WeaponInfoPlate>();
		widget.Init(item, compareItem);
		
		shopItem.transform.parent = transform;
		shopItem.transform.localPosition = Vector3.zero;
	}
}
