/*
 * Weapon shop entry that adds stat attributes to the inventory item, each stat getter returning 0
 * when its attribute is absent. Override chains through the inventory and common copies before the
 * stats. Clone creates a WeaponShopItem, so the full chain runs on the right type.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[XmlType("weaponItem")]
public class WeaponShopItem : InventoryShopItem
{
	[XmlAttribute("power")]
	public int? power;

	[XmlAttribute("dmg")]
	public int? dmg;

	[XmlAttribute("acc")]
	public int? acc;

	[XmlAttribute("range")]
	public int? range;

	[XmlAttribute("rate")]
	public int? rate;

	[XmlAttribute("cap")]
	public int? cap;

	[XmlAttribute("speed")]
	public int? speed;

	/// <summary>
	/// The seven stat getters share one pattern: an unset attribute reads as 0, so callers cannot
	/// tell a missing stat from an explicit 0.
	/// </summary>
	public int Power
	{
		get
		{
			int valueOrDefault = power.GetValueOrDefault();
			if (!power.HasValue)
			{
				valueOrDefault = 0;
			}
			return valueOrDefault;
		}
	}

	public int Dmg
	{
		get
		{
			int valueOrDefault = dmg.GetValueOrDefault();
			if (!dmg.HasValue)
			{
				valueOrDefault = 0;
			}
			return valueOrDefault;
		}
	}

	public int Acc
	{
		get
		{
			int valueOrDefault = acc.GetValueOrDefault();
			if (!acc.HasValue)
			{
				valueOrDefault = 0;
			}
			return valueOrDefault;
		}
	}

	public int Range
	{
		get
		{
			int valueOrDefault = range.GetValueOrDefault();
			if (!range.HasValue)
			{
				valueOrDefault = 0;
			}
			return valueOrDefault;
		}
	}

	public int Rate
	{
		get
		{
			int valueOrDefault = rate.GetValueOrDefault();
			if (!rate.HasValue)
			{
				valueOrDefault = 0;
			}
			return valueOrDefault;
		}
	}

	public int Cap
	{
		get
		{
			int valueOrDefault = cap.GetValueOrDefault();
			if (!cap.HasValue)
			{
				valueOrDefault = 0;
			}
			return valueOrDefault;
		}
	}

	public int Speed
	{
		get
		{
			int valueOrDefault = speed.GetValueOrDefault();
			if (!speed.HasValue)
			{
				valueOrDefault = 0;
			}
			return valueOrDefault;
		}
	}

	public override ShopConfigItem Clone()
	{
		WeaponShopItem weaponShopItem = new WeaponShopItem();
		Override(weaponShopItem);
		return weaponShopItem;
	}

	/// <summary>
	/// other must be a WeaponShopItem: base.Override works for any InventoryShopItem, but the cast
	/// here then gives null and the first stat copy throws. Only set stats replace other's, so this
	/// dmg=30 with no acc leaves other's acc untouched.
	/// </summary>
	public override void Override(ShopConfigItem other)
	{
		base.Override(other);
		WeaponShopItem weaponShopItem = other as WeaponShopItem;
		CommonShopItem.OverrideValue(ref weaponShopItem.power, power);
		CommonShopItem.OverrideValue(ref weaponShopItem.dmg, dmg);
		CommonShopItem.OverrideValue(ref weaponShopItem.acc, acc);
		CommonShopItem.OverrideValue(ref weaponShopItem.range, range);
		CommonShopItem.OverrideValue(ref weaponShopItem.rate, rate);
		CommonShopItem.OverrideValue(ref weaponShopItem.cap, cap);
		CommonShopItem.OverrideValue(ref weaponShopItem.speed, speed);
	}
}
