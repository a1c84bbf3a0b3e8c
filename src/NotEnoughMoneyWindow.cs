/*
 * Shown when the player cannot afford a shop item. It states the shortfall, previews the item with
 * its buttons hidden, and offers up to three in-app packs of the same currency that cover the
 * shortfall. When GWalletHelper recommendations are available, the configured in-app items are
 * replaced with entries carrying the recommended SKU, price, amount and sale flag. Each frame the
 * balance is rechecked, and once it covers the price the window closes and the purchase proceeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class NotEnoughMoneyWindow : UIWindow
{
	public IAPBuyButton IAPBuyButtonPrefab;
	public UIButton CloseButton;

	public SpriteText Title;
	public UIGridLayout IAPContainer;
	public SpriteText Text1;
	public SpriteText TextIAP;
	public SpriteText Text2;

	public ShopItemWidget ItemWidget;
	
	public UISingleSprite ImageLeft;

	private CommonShopItem _item;

	protected override void Awake()
	{
		base.Awake();

		if (Singleton.Quality.ShowLoadingScreenBackgrounds)
		{
			ImageLeft.SetTexture(Resources.Load("LoadingScreens/loading_back_1") as Texture2D);
		}

		GUIUtils.HookButton(CloseButton, Close);
	}

	public void Init(CommonShopItem item)
	{
		_item = item;

		// Update treats a non-negative MoneyDelta as affordable, so negating it here yields the
		// positive amount still missing.
		int delta = -Singleton.PlayerData.MoneyDelta(item.currency, item.Price);		

		Title.Text = string.Format(Zenmetor.Localization.Strings.GetString("YOU NEED {0}{1} MORE"),
			GUIUtils.GetPriceStringForCurrency(delta, item.currency), Color.white);

		ItemWidget.SetItem(item);
		foreach (UIButton button  in ItemWidget.StoreFrontItem.gameObject.GetComponentsInChildren<UIButton>())
		{
			// Zero scale hides the preview's buttons, leaving the item display only.
			button.transform.localScale = Vector3.zero;
		}

		var iapItems = Singleton.ShopData.shopConfig.FindGroup("currency").itemRefs;

		if (GWalletHelper.IsIAPRecommendationAvailable())
		{
			var iaps = GWalletHelper.iap_recommendations;

			Dictionary<string, IAPShopItem> local = new Dictionary<string, IAPShopItem>();
			foreach( var iapItem in iapItems)
			{
				if(!(iapItem.item is IAPShopItem))
					continue;

				var iap = iapItem.item.Clone() as IAPShopItem;
				// Keyed by id; two configured items with the same id would make Dictionary.Add
				// throw.
				local.Add(iap.id, iap);
			}
			
			if(local.Count() != 0)
			{
				// Configured in-app entries are removed only when at least one was found, so the
				// group is never emptied when recommendations cannot be matched.
				iapItems.RemoveAll(iapItem => iapItem.item is IAPShopItem);

				foreach(var iap in iaps)
				{
					IAPShopItem localItem;
					local.TryGetValue(iap.m_itemName, out localItem);
					
					if (localItem == null)
					{
						Debug.Log("missing gwallet sku: " + iap.m_itemName);
						continue;
					}
					
					localItem.productId = iap.m_storeSkuCode;
					
					// The divisor is decimal 100.0 (1000 with scale 1), so a value of 499 becomes
					// a price of 4.99.
					localItem.defaultPrice = iap.m_currencyValue / new decimal(1000, 0,0,false, 1);
					// Convert.ToInt32 throws if the recommendation's display URL field is not
					// numeric.
					localItem.amount = Convert.ToInt32(iap.m_displayUrl);
					localItem.defaultIsOnSale = iap.m_sale.m_isPresent;
					
					ShopConfigGroup.Reference reference = new ShopConfigGroup.Reference();
					reference.item = localItem;
					
					iapItems.Add(reference);
				}
			}
		}

			
		List<IAPShopItem> items = new List<IAPShopItem>(iapItems.Count);

		foreach (ShopConfigGroup.Reference reference in iapItems)
		{
			IAPShopItem iapItem = reference.item as IAPShopItem;

			if (iapItem == null || iapItem.currency != item.currency)
				continue;

			// Packs without an amount are kept; packs smaller than the shortfall are dropped.
			if(iapItem.amount.HasValue && iapItem.amount.Value < delta)
				continue;

			items.Add(iapItem);
		}

		TextIAP.Text = string.Empty;

		// Ascending by amount, so the smallest qualifying pack comes first and sets the reference
		// ratio.
		items.Sort((IAPShopItem a, IAPShopItem b) => a.Amount - b.Amount);

		if(items.Count == 0)
			return;

		Text1.Text = string.Empty;
		TextIAP.Text = string.Empty;
		Text2.Text = string.Empty;

		// Currency per price unit of the first pack; later packs with a better ratio show a bonus,
		// for example 100 for 1.00 against 550 for 5.00 gives 110/100, shown as 10% more.
		var firstratio = items.Count > 0 && items[0].defaultPrice.HasValue ? items[0].Amount/(double)items[0].defaultPrice.Value : 0;
		for (int i = 0; i < 3 && i < items.Count; i++)
		{
			var ratio = items[i].defaultPrice.HasValue ? items[i].Amount/(double)items[i].defaultPrice.Value : 0;
			var moreInfo = "";
			if(ratio > firstratio)
			{
				moreInfo = string.Format(Zenmetor.Localization.Strings.GetString("({0}% more)"), 
					Mathf.FloorToInt((float)(ratio/firstratio)*100-100));
			}

			IAPBuyButton iapBuyButton = (Instantiate(IAPBuyButtonPrefab.gameObject) as GameObject).GetComponent<IAPBuyButton>();
			iapBuyButton.Init(items[i], moreInfo);
			IAPContainer.AddItem(iapBuyButton.gameObject, i, 0);
		}
	}

	void Update()
	{
		if (_item != null)
		{
			int delta = Singleton.PlayerData.MoneyDelta(_item.currency, _item.Price);
		
			if (delta >= 0) // the missing amount of money has been received so close the window and proceed to buying the item		
			{
				Close();
				// The window is closed before the purchase is triggered.
				_item.Purchase();
			}
		}
	}
}
