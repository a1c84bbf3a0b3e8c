/*
 * Guides the player to buy the store item with id "MedkitLargeX3". Start blocks the store's group
 * button, finds that item's plate, subscribes to the item's state change and adds a blinker to its
 * buy button. Update keeps the arrow on that button. Any state change of the item calls Finish,
 * which unsubscribes, unblocks the map and store buttons and removes the blinker.
 */
using System;
using Zenmetor.Localization;
using UnityEngine;

public class BuyGrenade : TutorialScript
{
	#region Init

	void Start()
	{
		Singleton.UI.Store.BlockGroupButton(true);
		// Stops at the first match; if no plate matches, _item and _buyBlinker stay null.
		foreach (var plate in Singleton.UI.Store.GetComponentsInChildren<ConsumableStoreFrontItemPlate>())
		{
			if (plate.ShopItem.id == "MedkitLargeX3")
			{
				_item = plate.ShopItem as ConsumableShopItem;
				
				_item.OnStateChange += OnItemStateChange;

				_buyBlinker = plate.BuyButton.gameObject.AddComponent<UISpriteBlinker>();
				_buyBlinker.BlinkColor = UIBlinkColor1;
				_buyBlinker.SetOriginalColor(Color.white);
				
				break;
			}
		}
	}
	
	#endregion
	
	//======================================
	
	void Update()
	{
		if (_buyBlinker != null)
		{
			Singleton.Tutorial.Arrow.SetTarget(_buyBlinker.transform.position, 0, 10);
		}
	}
	
	//======================================

	private void OnItemStateChange()
	{
		Finish();
	}
	
    protected override void Finish()
    {
		// Releases every button blocker under the map window.
		Array.ForEach(Util.Find("MapWindow").GetComponentsInChildren<UIButtonBlocker>(), b => {b.Unblock();});

		_item.OnStateChange -= OnItemStateChange;
		Singleton.UI.Store.BlockGroupButton(false);
		Singleton.UI.Store.BlockBackButton(false);
		Singleton.UI.Store.BlockAddCurrencyButtons(false);
		// Only the blinker component is destroyed here, not this script.
		Destroy(_buyBlinker);
    }

	//======================================
	
	private UISpriteBlinker _buyBlinker;
	private ConsumableShopItem _item;
}
