using System.Collections.Generic;
using System.IO;
using System.Xml;

/// <summary>
/// StoresOverride.xml: entries that change fields of Stores.xml items by id (sales, prices).
/// </summary>
public class ShopOverride
{
	// Item elements as in Stores.xml; only the attributes an entry sets are laid over the item.
	public List<ShopConfigItem> overrides = new List<ShopConfigItem>();

	public static ShopOverride Load(Stream stream)
	{
		ShopOverride result = new ShopOverride();
		foreach (XmlNode node in ShopConfig.LoadXml(stream).ChildNodes)
		{
			XmlElement element = node as XmlElement;
			if (element == null)
			{
				continue;
			}
			ShopConfigItem item = ShopConfig.ReadItem(element);
			if (item != null)
			{
				result.overrides.Add(item);
			}
		}
		return result;
	}
}
