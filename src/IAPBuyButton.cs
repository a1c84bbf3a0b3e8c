/*
 * Store-front plate that initialises from an in-app purchase item and shows its formatted price.
 */
using UnityEngine;

public class IAPBuyButton : IAPStoreFrontItemPlate
{
	protected override void Awake()
	{
		base.Awake();
	}

	public void Init(IAPShopItem iapItem, string infoText)
	{
		base.Init((ShopConfigItem)iapItem);

		PriceText.Text = iapItem.GetPriceAsString();
	}
}
