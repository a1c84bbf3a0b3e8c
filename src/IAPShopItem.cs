/*
 * Real-money shop entry that credits soft or hard currency. Buy records whether the request came
 * from the VGP path, logs the click, clears Delivered, shows the buy window and asks
 * AInAppPurchase for the lowercased product id. Deliver, OnPurchaseCanceled and OnPurchaseFailed
 * then report the outcome to GameAnalytics and, on non-rooted devices with PlayHaven enabled, to
 * PlayHaven, using the flag Buy saved. Deliver also credits Amount, completes a running limited
 * time offer and saves player data.
 */
using System;
using System.Xml.Serialization;
using Zenmetor.Localization;
using UnityEngine;

[XmlType("iapShopItem")]
public class IAPShopItem : IAPShopConfigItem
{
	[XmlAttribute("amount")]
	public int? amount;

	[XmlAttribute("currency")]
	public string currency;

	[XmlAttribute("image")]
	public string image;

	/// <summary>
	/// Set false by Buy and true by Deliver.
	/// </summary>
	public bool Delivered;

	/// <summary>
	/// Written in Buy and read by the later result callbacks, so only the most recent Buy is
	/// reflected.
	/// </summary>
	[XmlIgnore]
	private bool _isVGPBuy;

	[XmlAttribute("bonusTextId")]
	public string bonusTextId;

	private const bool IsIAPTrackingEnabled = true;

	public int Amount
	{
		get
		{
			int valueOrDefault = amount.GetValueOrDefault();
			if (!amount.HasValue)
			{
				valueOrDefault = 0;
			}
			return valueOrDefault;
		}
	}

	public decimal DefaultPrice
	{
		get
		{
			decimal valueOrDefault = defaultPrice.GetValueOrDefault();
			if (!defaultPrice.HasValue)
			{
				valueOrDefault = new decimal(0);
			}
			return valueOrDefault;
		}
	}

	/// <summary>
	/// Always listed; no level or hidden rules apply.
	/// </summary>
	public override bool readyToShow => true;

	public IAPShopConfigItem.State state
	{
		get
		{
			// Always AvailableForPurchase, whatever the purchase state.
			return IAPShopConfigItem.State.AvailableForPurchase;
		}
	}

	public IAPShopItem()
	{
		// amount starts at -1 and currency at empty, so both count as set and Override copies them
		// over other's values unless the config replaces them. Amount falls back to 0 only when
		// amount is null.
		amount = -1;
		currency = string.Empty;
	}

	public override void Override(ShopConfigItem other)
	{
		base.Override(other);
		IAPShopItem iAPShopItem = other as IAPShopItem;
		CommonShopItem.OverrideValue(ref iAPShopItem.amount, amount);
		CommonShopItem.OverrideValue(ref iAPShopItem.currency, currency);
		CommonShopItem.OverrideValue(ref iAPShopItem.image, image);
		CommonShopItem.OverrideValue(ref iAPShopItem.bonusTextId, bonusTextId);
	}

	public override ShopConfigItem Clone()
	{
		IAPShopItem iAPShopItem = new IAPShopItem();
		Override(iAPShopItem);
		return iAPShopItem;
	}

	public void Buy(bool isVGPBuy)
	{
		_isVGPBuy = isVGPBuy;
		GameAnalytics.LogIAPBuyClicked(productId, Amount, currency, PlayerData.Session.Level, DefaultPrice);
		Delivered = false;
		Singleton.UI.ShowIAPBuyWindow(this);
		AInAppPurchase.RequestPurchase(productId.ToLower(), string.Empty);
	}

	public override void Buy()
	{
		Buy(false);
	}

	public override void Deliver()
	{
		Delivered = true;
		if (AJavaTools.DeviceInfo.IsDeviceRooted())
		{
			// IsRunning is read here, before GiveRewardAndFinish below ends the offer, so the log
			// records that the purchase happened during it.
			GameAnalytics.LogJBIAPCompleted(productId, Amount, currency, PlayerData.Session.Level, DefaultPrice, Singleton.ShopData.LimitedTimeOffer.IsRunning());
		}
		else
		{
			GameAnalytics.LogIAPCompleted(productId, Amount, currency, PlayerData.Session.Level, DefaultPrice, Singleton.ShopData.LimitedTimeOffer.IsRunning());
		}
		// The first argument is true only for hard-currency packs; GetPrice gives 0 when no
		// default price is set.
		Singleton.GameEvents.OnIAPPurchase(currency.Equals("hard"), Amount, GetPrice());
		if (!AJavaTools.DeviceInfo.IsDeviceRooted())
		{
			if (QualitySetter.PlayHavenEnabled)
			{
				PlayHavenInterface.CancelCurrentContentRequest();
				if (_isVGPBuy)
				{
					PlayHavenInterface.SendVgpResolutionRequest(PlayHaven.PurchaseResolution.Buy);
				}
				PlayHavenInterface.SendIapTrackingRequest(productId, PlayHaven.PurchaseResolution.Buy);
			}
		}
		else
		{
			Debug.Log((object)"Revenue tracking cancelled (jailbroken device)");
		}
		// A currency other than soft or hard credits nothing.
		if (currency.Equals("soft"))
		{
			GameAnalytics.SetNextSCSourceType(GameAnalytics.SCSourceType.IAP);
			Singleton.PlayerData.ChangeSoftCurrency(Amount, "CREDIT_SC", productId);
		}
		else if (currency.Equals("hard"))
		{
			GameAnalytics.LogHCReceived(Amount, GameAnalytics.HCSourceType.IAP);
			Singleton.PlayerData.ChangeHardCurrency(Amount, "CREDIT_GC_PURCHASE", productId);
		}
		// Buying any IAP while the limited time offer runs grants its reward bundle and marks it
		// received.
		if (Singleton.ShopData.LimitedTimeOffer.IsRunning())
		{
			Singleton.ShopData.LimitedTimeOffer.GiveRewardAndFinish();
		}
		// Runs after the currency and offer changes above, so those are in place when it does.
		Singleton.PlayerData.SaveOnce();
		// The bought popup is only shown on Google builds.
		if (AJavaTools.Properties.IsBuildGoogle())
		{
			Singleton.UI.PopupManager.ShowIAPBoughtPopup(this);
		}
	}

	public string GetCurrencySymbol()
	{
		return defaultCurrencySymbol;
	}

	public decimal GetPrice()
	{
		decimal valueOrDefault = defaultPrice.GetValueOrDefault();
		if (!defaultPrice.HasValue)
		{
			valueOrDefault = new decimal(0);
		}
		return valueOrDefault;
	}

	public bool IsOnSale()
	{
		bool valueOrDefault = defaultIsOnSale.GetValueOrDefault();
		if (!defaultIsOnSale.HasValue)
		{
			valueOrDefault = false;
		}
		return valueOrDefault;
	}

	public string GetPriceAsString()
	{
		string text = defaultCurrencySymbol;
		decimal? num = defaultPrice;
		// A null defaultPrice prints nothing after the symbol, because a nullable without a value
		// gives an empty string; symbol "$" and price 4.99 give "$4.99".
		return text + num.ToString();
	}

	public void OnPurchaseCanceled()
	{
		// Three separate rooted checks, so a rooted device writes the debug message three times.
		if (!AJavaTools.DeviceInfo.IsDeviceRooted())
		{
			if (QualitySetter.PlayHavenEnabled)
			{
				PlayHavenInterface.CancelCurrentContentRequest();
			}
		}
		else
		{
			Debug.Log((object)"Revenue tracking cancelled (jailbroken device)");
		}
		if (!AJavaTools.DeviceInfo.IsDeviceRooted())
		{
			if (QualitySetter.PlayHavenEnabled)
			{
				// The cancel content request is only started outside the game scene.
				if (!Loader.IsGameScene())
				{
					PlayHavenInterface.StartPublisherContentRequest("iap_cancelled_in_store", false, false);
				}
			}
		}
		else
		{
			Debug.Log((object)"Revenue tracking cancelled (jailbroken device)");
		}
		if (!AJavaTools.DeviceInfo.IsDeviceRooted())
		{
			if (QualitySetter.PlayHavenEnabled)
			{
				if (_isVGPBuy)
				{
					PlayHavenInterface.SendVgpResolutionRequest(PlayHaven.PurchaseResolution.Cancel);
				}
				PlayHavenInterface.SendIapTrackingRequest(productId, PlayHaven.PurchaseResolution.Cancel);
			}
		}
		else
		{
			Debug.Log((object)"Revenue tracking cancelled (jailbroken device)");
		}
		GameAnalytics.LogIAPPurchaseCancelled(productId, Amount, currency, Singleton.PlayerData.Level, DefaultPrice);
	}

	/// <summary>
	/// Same PlayHaven reporting as Deliver, with the Error resolution, and no currency changes.
	/// </summary>
	public void OnPurchaseFailed(GameAnalytics.IAPFailed reason)
	{
		if (!AJavaTools.DeviceInfo.IsDeviceRooted())
		{
			if (QualitySetter.PlayHavenEnabled)
			{
				PlayHavenInterface.CancelCurrentContentRequest();
				if (_isVGPBuy)
				{
					PlayHavenInterface.SendVgpResolutionRequest(PlayHaven.PurchaseResolution.Error);
				}
				PlayHavenInterface.SendIapTrackingRequest(productId, PlayHaven.PurchaseResolution.Error);
			}
		}
		else
		{
			Debug.Log((object)"Revenue tracking cancelled (jailbroken device)");
		}
		GameAnalytics.LogIAPFailed(productId, Amount, currency, Singleton.PlayerData.Level, DefaultPrice, reason);
	}
}
