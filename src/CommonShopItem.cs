/*
 * Describes one priced shop entry read from XML attributes, where each attribute is nullable so an
 * unset value can be told apart from an explicit one. The public properties turn those nullables
 * into defaults, and Price, readyToShow and IsOnSale combine them with player data and the
 * inherited sale timer. Override copies only the values that are set onto another item; Clone and
 * the subclasses build on it by chaining base.Override first. Purchase checks and spends money,
 * then OnPurchase logs analytics, raises the game purchase event and fires OnStateChange and
 * OnActualPurchase.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[XmlType("commonShopItem")]
public class CommonShopItem : ShopConfigItem
{
	/// <summary>
	/// Both callbacks start as empty delegates, so OnPurchase and subclasses can invoke them
	/// without a null check, and XmlIgnore keeps them out of serialization.
	/// </summary>
	[XmlIgnore]
	public Action OnStateChange = delegate
	{
	};

	[XmlIgnore]
	public Action OnActualPurchase = delegate
	{
	};

	[XmlAttribute("item")]
	public string item;

	[XmlAttribute("price")]
	public int? basePrice;

	[XmlAttribute("currency")]
	public string currency;

	[XmlAttribute("hidden")]
	public bool? hidden;

	[XmlAttribute("isSale")]
	public bool? isSale;

	[XmlAttribute("isSaleWithTimer")]
	public bool? isSaleWithTimer;

	[XmlAttribute("salePrice")]
	public int? salePrice;

	[XmlAttribute("saleDiscount")]
	public int? saleDiscount;

	[XmlAttribute("unlockLevel")]
	public int? unlockLevel;

	[XmlAttribute("minLevel")]
	public int? minLevel;

	[XmlAttribute("maxLevel")]
	public int? maxLevel;

	[XmlAttribute("hiddenForDonators")]
	public bool? hiddenForDonators;

	[XmlAttribute("notifyWhenAvailable")]
	public bool? notifyWhenAvailable;

	[XmlAttribute("color")]
	public string color;

	[XmlAttribute("modifier")]
	public string modifier;

	[XmlAttribute("image")]
	public string image;

	public int BasePrice
	{
		get
		{
			int valueOrDefault = basePrice.GetValueOrDefault();
			if (!basePrice.HasValue)
			{
				valueOrDefault = 0;
			}
			return valueOrDefault;
		}
	}

	public bool Hidden
	{
		get
		{
			bool valueOrDefault = hidden.GetValueOrDefault();
			if (!hidden.HasValue)
			{
				valueOrDefault = false;
			}
			return valueOrDefault;
		}
	}

	public bool IsSale
	{
		get
		{
			bool valueOrDefault = isSale.GetValueOrDefault();
			if (!isSale.HasValue)
			{
				valueOrDefault = false;
			}
			return valueOrDefault;
		}
	}

	public bool IsSaleWithTimer
	{
		get
		{
			bool valueOrDefault = isSaleWithTimer.GetValueOrDefault();
			if (!isSaleWithTimer.HasValue)
			{
				valueOrDefault = false;
			}
			return valueOrDefault;
		}
	}

	public int SalePrice
	{
		get
		{
			int valueOrDefault = salePrice.GetValueOrDefault();
			if (!salePrice.HasValue)
			{
				valueOrDefault = 0;
			}
			return valueOrDefault;
		}
	}

	public int? SaleDiscount
	{
		get
		{
			int valueOrDefault = saleDiscount.GetValueOrDefault();
			if (!saleDiscount.HasValue)
			{
				valueOrDefault = 0;
			}
			return valueOrDefault;
		}
	}

	public int? UnlockLevel
	{
		get
		{
			int valueOrDefault = unlockLevel.GetValueOrDefault();
			if (!unlockLevel.HasValue)
			{
				valueOrDefault = 0;
			}
			return valueOrDefault;
		}
	}

	/// <summary>
	/// These level getters return a nullable type but never return null, because an unset field is
	/// replaced by a default first.
	/// </summary>
	public int? MinLevel
	{
		get
		{
			int valueOrDefault = minLevel.GetValueOrDefault();
			if (!minLevel.HasValue)
			{
				valueOrDefault = 0;
			}
			return valueOrDefault;
		}
	}

	public int? MaxLevel
	{
		get
		{
			int valueOrDefault = maxLevel.GetValueOrDefault();
			if (!maxLevel.HasValue)
			{
				// An unset maxLevel means no upper bound, so the level check in readyToShow always
				// passes on that side.
				valueOrDefault = int.MaxValue;
			}
			return valueOrDefault;
		}
	}

	public bool HiddenForDonators
	{
		get
		{
			bool valueOrDefault = hiddenForDonators.GetValueOrDefault();
			if (!hiddenForDonators.HasValue)
			{
				valueOrDefault = false;
			}
			return valueOrDefault;
		}
	}

	public bool NotifyWhenAvailable
	{
		get
		{
			bool valueOrDefault = notifyWhenAvailable.GetValueOrDefault();
			if (!notifyWhenAvailable.HasValue)
			{
				valueOrDefault = false;
			}
			return valueOrDefault;
		}
	}

	public string Color_
	{
		get
		{
			if (color == null)
			{
				return string.Empty;
			}
			return color;
		}
	}

	public string Modifier
	{
		get
		{
			if (modifier == null)
			{
				return string.Empty;
			}
			return modifier;
		}
	}

	public int Price
	{
		get
		{
			// The sale price applies only while IsOnSale holds. An item flagged on sale without
			// salePrice costs 0: isSale=true, price=100 and no salePrice give Price 0.
			return (!IsOnSale()) ? BasePrice : SalePrice;
		}
	}

	public override bool readyToShow
	{
		get
		{
			// Hidden items still appear while their sale is active.
			if (Hidden && !IsOnSale())
			{
				return false;
			}
			if (HiddenForDonators && Singleton.PlayerData.IsDonator())
			{
				return false;
			}
			// MinLevel and MaxLevel never return null, so both HasValue checks pass and the item
			// shows only for levels from minLevel (or 0) to maxLevel (or int.MaxValue). For
			// example, minLevel=3 with no maxLevel shows at level 5 and hides at level 2.
			return MinLevel.HasValue && !(Singleton.PlayerData.Level < MinLevel.Value) && MaxLevel.HasValue && !(Singleton.PlayerData.Level > MaxLevel.Value);
		}
	}

	/// <summary>
	/// Copies each field this item has set onto other and leaves other's value where this one is
	/// unset; base fields go first. other must be a CommonShopItem, since otherwise the as cast
	/// gives null and the first copy throws.
	/// </summary>
	public override void Override(ShopConfigItem other)
	{
		base.Override(other);
		CommonShopItem commonShopItem = other as CommonShopItem;
		OverrideValue(ref commonShopItem.item, item);
		OverrideValue(ref commonShopItem.basePrice, basePrice);
		OverrideValue(ref commonShopItem.currency, currency);
		OverrideValue(ref commonShopItem.isSale, isSale);
		OverrideValue(ref commonShopItem.isSaleWithTimer, isSaleWithTimer);
		OverrideValue(ref commonShopItem.hidden, hidden);
		OverrideValue(ref commonShopItem.salePrice, salePrice);
		OverrideValue(ref commonShopItem.saleDiscount, saleDiscount);
		OverrideValue(ref commonShopItem.unlockLevel, unlockLevel);
		OverrideValue(ref commonShopItem.minLevel, minLevel);
		OverrideValue(ref commonShopItem.maxLevel, maxLevel);
		OverrideValue(ref commonShopItem.notifyWhenAvailable, notifyWhenAvailable);
		OverrideValue(ref commonShopItem.hiddenForDonators, hiddenForDonators);
		OverrideValue(ref commonShopItem.color, color);
		OverrideValue(ref commonShopItem.image, image);
	}

	public override ShopConfigItem Clone()
	{
		CommonShopItem commonShopItem = new CommonShopItem();
		// Override writes into the fresh instance, so the clone carries every set field;
		// subclasses override Clone to create their own type.
		Override(commonShopItem);
		return commonShopItem;
	}

	public override string GetDescription()
	{
		string text = base.GetDescription();
		text = text + " price = " + basePrice;
		text = text + " currency = " + currency;
		text = text + " isSale = " + isSale;
		text = text + " isSaleWithTimer = " + isSaleWithTimer;
		text = text + " saleDiscount = " + saleDiscount;
		text = text + " unlockLevel = " + unlockLevel;
		text = text + " image = " + image;
		text = text + " item = " + item;
		return text;
	}

	public void OnPurchase()
	{
		OnPurchase(false);
	}

	/// <summary>
	/// isPartOfBundle only suppresses the click analytics; the game event and both callbacks still
	/// fire.
	/// </summary>
	public virtual void OnPurchase(bool isPartOfBundle)
	{
		if (item != null && currency != null)
		{
			if (!isPartOfBundle)
			{
				// Analytics receives BasePrice whether or not a sale price applied.
				GameAnalytics.LogItemBuyClicked(item, BasePrice, currency);
			}
		}
		else if (!(this is BundleShopItem))
		{
			// Bundles may lack item or currency, so only other types report it. The message names
			// currency when item is set, otherwise item.
			Debug.Log((object)("OnPurchase() : invalid argument value of " + ((item != null) ? "currency" : "item")));
		}
		// Runs whether or not the checks above passed, passing item as it is, possibly null.
		Singleton.GameEvents.OnItemPurchase(item);
		OnStateChange();
		OnActualPurchase();
	}

	public virtual void Purchase()
	{
		bool flag = false;
		// Money is spent only after IsEnoughMoney passes. If that check fails or PurchaseItem
		// returns false, the not-enough-money window opens and OnPurchase is skipped, so the
		// purchase side effects follow only a successful charge.
		if (Singleton.PlayerData.IsEnoughMoney(currency, Price))
		{
			string reason = string.Format("Purchase {0}", id);
			flag = Singleton.PlayerData.PurchaseItem(currency, Price, reason);
			SoundManager.PlayExclusive("UI/shop_item_bought", false);
		}
		else
		{
			SoundManager.PlayExclusive("UI/not_enough_money", false);
		}
		if (!flag)
		{
			Singleton.UI.ShowNotEnoughMoneyWindow(this);
		}
		if (flag)
		{
			OnPurchase();
		}
	}

	public bool IsEnoughMoney()
	{
		return Singleton.PlayerData.IsEnoughMoney(currency, Price);
	}

	public long GetSaleTimeLeft()
	{
		// Ticks of the inherited overrideTimeLeft; positive while time remains.
		return base.overrideTimeLeft.Ticks;
	}

	public virtual bool IsOnSale()
	{
		// Untimed sales last as long as isSale is set, while timed sales also need time left. With
		// isSaleWithTimer=true and 0 ticks left this returns false, and Price falls back to
		// BasePrice.
		if (IsSale && (!IsSaleWithTimer || GetSaleTimeLeft() > 0))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Both overloads copy thisValue into otherValue only when it is set, which is what lets
	/// Override layer a partial config over a full one.
	/// </summary>
	public static void OverrideValue<T>(ref Nullable<T> otherValue, Nullable<T> thisValue) where T : struct
	{
		if (thisValue.HasValue)
		{
			otherValue = thisValue;
		}
	}

	/// <summary>
	/// Reference-type variant: any non-null value is copied, an empty string included.
	/// </summary>
	public static void OverrideValue<T>(ref T otherValue, T thisValue) where T : class
	{
		if (thisValue != null)
		{
			otherValue = thisValue;
		}
	}
}
