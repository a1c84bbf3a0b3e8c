/*
 * Shop entry with no fields of its own; Clone builds a new instance and copies the base item's set
 * fields into it.
 */
using System.Xml.Serialization;

[XmlType("getMoreShopItem")]
public class GetMoreShopItem : ShopConfigItem
{
	public override void Override(ShopConfigItem dest)
	{
		base.Override(dest);
	}

	public override ShopConfigItem Clone()
	{
		GetMoreShopItem getMoreShopItem = new GetMoreShopItem();
		Override(getMoreShopItem);
		return getMoreShopItem;
	}

	public override string GetDescription()
	{
		string text = base.GetDescription();
		return text;
	}
}
