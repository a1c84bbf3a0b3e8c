using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// A shop group (a store tab) of Stores.xml, listing shop items by id.
/// </summary>
public class ShopConfigGroup
{
	public class Reference
	{
		[XmlAttribute("item")]
		public string itemId;

		private ShopConfigItem _item;

		// The shop item this reference names; ShopConfig resolves it by id when the config is built.
		public ShopConfigItem item
		{
			get { return _item; }
			set
			{
				_item = value;
				itemId = value != null ? value.id : null;
			}
		}

		internal void Resolve(ShopConfig config)
		{
			_item = config.FindItemById(itemId);
		}
	}

	[XmlAttribute("id")]
	public string id;

	[XmlAttribute("nameId")]
	public string nameId;

	[XmlAttribute("prefab")]
	public string prefab;

	public List<Reference> itemRefs = new List<Reference>();
}
