/*
 * Durable shop entry bound to a player slot, handled as a weapon. Owned items always show and are
 * never on sale, so once bought their Price is BasePrice. Buying adds the weapon if it is missing,
 * may grant an ammo refill, runs the common purchase path and equips the weapon. While the game is
 * playing, each instance listens for weapon equips and turns them into OnStateChange.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using Zenmetor.Localization;
using UnityEngine;

[XmlType("inventoryItem")]
public class InventoryShopItem : CommonShopItem
{
	[XmlAttribute("slot")]
	public PlayerData.Slots? slot;

	[XmlAttribute("lockedTextId")]
	public string lockedTextId;

	public PlayerData.Slots Slot
	{
		get
		{
			PlayerData.Slots valueOrDefault = slot.GetValueOrDefault();
			if (!slot.HasValue)
			{
				// An unset slot defaults to handgun.
				valueOrDefault = PlayerData.Slots.handgun;
			}
			return valueOrDefault;
		}
	}

	public override bool readyToShow
	{
		get
		{
			if (IsAvailableForEquipment())
			{
				return true;
			}
			return base.readyToShow;
		}
	}

	public InventoryShopItem()
	{
		// Guarded so instances created outside play mode do not subscribe to Singleton.PlayerData.
		if (Application.isPlaying)
		{
			Singleton.PlayerData.OnWeaponEquipped += OnItemEquipped;
		}
	}

	public override void Override(ShopConfigItem other)
	{
		base.Override(other);
		InventoryShopItem inventoryShopItem = other as InventoryShopItem;
		CommonShopItem.OverrideValue(ref inventoryShopItem.slot, slot);
		CommonShopItem.OverrideValue(ref inventoryShopItem.lockedTextId, lockedTextId);
	}

	public override ShopConfigItem Clone()
	{
		InventoryShopItem inventoryShopItem = new InventoryShopItem();
		Override(inventoryShopItem);
		return inventoryShopItem;
	}

	public override string GetDescription()
	{
		string text = base.GetDescription();
		return text;
	}

	public override void OnPurchase(bool isPartOfBundle)
	{
		// Read before AddWeapon, because owning the weapon ends IsOnSale and switches Price to
		// BasePrice. With sale price 0 and base price 500 in hard currency, flag is true and no
		// ammo refill is given.
		bool flag = Price == 0;
		if (!isPartOfBundle)
		{
			if (currency.Equals("soft"))
			{
				GameAnalytics.LogSCDurable(item, Price, currency, PlayerData.Session.Level);
			}
			else if (currency.Equals("hard"))
			{
				GameAnalytics.LogHCDurable(item, Price, currency, PlayerData.Session.Level);
			}
		}
		if (!Singleton.PlayerData.HasWeapon(item))
		{
			Singleton.PlayerData.AddWeapon(item);
		}
		if (currency.Equals("hard") && !flag && !isPartOfBundle)
		{
			Singleton.PlayerData.AddConsumable("AmmoRefill", 1);
			Singleton.UI.PopupManager.ShowInfoPopup(Strings.GetString("You received a free ammo refill for buying this weapon!"));
		}
		base.OnPurchase(isPartOfBundle);
		// Equip runs last, after the base path has fired OnStateChange and OnActualPurchase.
		Equip();
	}

	public virtual void Equip()
	{
		Singleton.PlayerData.EquipWeapon(Slot, item);
		SoundManager.PlayExclusive("UI/shop_item_equiped", false);
	}

	public virtual bool IsEquipped()
	{
		return Singleton.PlayerData.IsEquipped(Slot, item);
	}

	public virtual bool IsAvailableForEquipment()
	{
		return Singleton.PlayerData.HasWeapon(item);
	}

	public void OnItemEquipped(string item)
	{
		OnStateChange();
	}

	private void OnDestroy()
	{
		// Removes the constructor's subscription only while Singleton still exists.
		if (Singleton.Exists())
		{
			Singleton.PlayerData.OnWeaponEquipped -= OnItemEquipped;
		}
	}

	public override bool IsOnSale()
	{
		return base.IsOnSale() && !IsAvailableForEquipment();
	}
}
