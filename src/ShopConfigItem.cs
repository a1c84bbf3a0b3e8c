using System;
using System.Xml.Serialization;

/// <summary>
/// The base entry of the shop config (Stores.xml), with the fields every shop item has.
/// </summary>
public class ShopConfigItem
{
	[XmlAttribute("id")]
	public string id;

	[XmlAttribute("prefab")]
	public string prefab;

	[XmlAttribute("nameId")]
	public string nameId;

	// End of the time an override (StoresOverride.xml) gives this entry, in UTC; timed sales run until it.
	[XmlAttribute("overrideEndTime")]
	public DateTime? overrideEndTime;

	public virtual bool readyToShow
	{
		get { return true; }
	}

	public TimeSpan overrideTimeLeft
	{
		get
		{
			if (!overrideEndTime.HasValue)
			{
				return TimeSpan.Zero;
			}
			return overrideEndTime.Value - DateTime.UtcNow;
		}
	}

	public virtual void Override(ShopConfigItem other)
	{
		CommonShopItem.OverrideValue(ref other.id, id);
		CommonShopItem.OverrideValue(ref other.prefab, prefab);
		CommonShopItem.OverrideValue(ref other.nameId, nameId);
		CommonShopItem.OverrideValue(ref other.overrideEndTime, overrideEndTime);
	}

	public virtual ShopConfigItem Clone()
	{
		ShopConfigItem item = (ShopConfigItem)Activator.CreateInstance(GetType());
		Override(item);
		return item;
	}

	public virtual string GetDescription()
	{
		return GetType().Name + ": id = " + id + " prefab = " + prefab + " nameId = " + nameId;
	}
}
