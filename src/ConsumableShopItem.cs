/*
 * Shop item that grants a stack of a consumable. A purchase adds Count units to saved player data
 * and, when a scene with a player is live, to that player's inventory, then runs the common
 * purchase path. Use removes one unit and fires OnUse.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[XmlType("consumableItem")]
public class ConsumableShopItem : CommonShopItem
{
	[XmlAttribute("count")]
	public int? count;

	[XmlIgnore]
	public Action OnUse = delegate
	{
	};

	public int Count
	{
		get
		{
			int valueOrDefault = count.GetValueOrDefault();
			if (!count.HasValue)
			{
				// An unset count means a single unit.
				valueOrDefault = 1;
			}
			return valueOrDefault;
		}
	}

	public override ShopConfigItem Clone()
	{
		ConsumableShopItem consumableShopItem = new ConsumableShopItem();
		Override(consumableShopItem);
		return consumableShopItem;
	}

	public override void Override(ShopConfigItem other)
	{
		base.Override(other);
		ConsumableShopItem consumableShopItem = other as ConsumableShopItem;
		CommonShopItem.OverrideValue(ref consumableShopItem.count, count);
	}

	public override void OnPurchase(bool isPartOfBundle)
	{
		if (!isPartOfBundle)
		{
			// currency must be non-null here; only soft and hard currencies get a spend log.
			if (currency.Equals("soft"))
			{
				GameAnalytics.LogSCConsumable(item, Price, currency, PlayerData.Session.Level);
			}
			else if (currency.Equals("hard"))
			{
				GameAnalytics.LogHCConsumable(item, Price, currency, PlayerData.Session.Level);
			}
		}
		Singleton.PlayerData.AddConsumable(item, Count);
		// The cast to UnityEngine.Object uses Unity's null comparison, so a destroyed player is
		// treated as absent and skipped.
		if (Scene.Exists() && (UnityEngine.Object)Scene.Player != (UnityEngine.Object)null)
		{
			Scene.Player.Inventory.AddConsumable(item, Count, true);
		}
		base.OnPurchase(isPartOfBundle);
	}

	public void Use()
	{
		Singleton.PlayerData.ChangeConsumableCount(item, -1);
		OnUse();
	}

	public int GetCountInPlayersInventory()
	{
		return Singleton.PlayerData.GetConsumableCount(item);
	}
}
