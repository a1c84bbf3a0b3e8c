/*
 * Stores the item in shared shop data, then closes once that reference is cleared or half a second
 * of real time has passed.
 */
using UnityEngine;

public class IAPBuyWindow : UIWindow
{
	IAPShopItem _item;
	
	float _timer;

	public void Init(IAPShopItem item)
	{
		_item = item;
		Singleton.ShopData._item = item;
		
		_timer = Time.realtimeSinceStartup;
	}

	void Update()
	{
		if(Singleton.ShopData._item == null || Time.realtimeSinceStartup - _timer > 0.5f)
			Close();
	}
}
