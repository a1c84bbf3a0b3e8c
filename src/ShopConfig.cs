/*
 * Loads the shop config from XML by reflection. Load parses the document and builds each item by
 * matching its element name to the [XmlType] of a type listed on items. It fills public
 * [XmlAttribute] fields from attributes, then reads the groups and their itemRef children. Groups
 * hold only item ids, so ResolveReferences must run after every item exists to link each reference
 * to its item. Override builds a separate config from cloned items with the override entries laid
 * over them. Its group references are resolved against the clones, so this config is left as it
 * was.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// The shop config read from Stores.xml: the items and the store groups that list them. Load reads
/// the items' [Xml...] attributes itself, as XmlSerializer cannot read their nullable ones.
/// </summary>
public class ShopConfig
{
	/// <summary>
	/// ReadItem picks the item class from this list, so an item type needs both an entry here and
	/// an [XmlType] name to be readable.
	/// </summary>
	[XmlArrayItem(typeof(CommonShopItem))]
	[XmlArrayItem(typeof(InventoryShopItem))]
	[XmlArrayItem(typeof(WeaponShopItem))]
	[XmlArrayItem(typeof(ConsumableShopItem))]
	[XmlArrayItem(typeof(BundleShopItem))]
	[XmlArrayItem(typeof(IAPShopItem))]
	[XmlArrayItem(typeof(GetMoreShopItem))]
	public List<ShopConfigItem> items = new List<ShopConfigItem>();

	public List<ShopConfigGroup> groups = new List<ShopConfigGroup>();

	public static ShopConfig Load(Stream stream)
	{
		XmlElement root = LoadXml(stream);
		ShopConfig config = new ShopConfig();
		// All items are read before any group, because the references are resolved against the
		// finished item list.
		foreach (XmlElement itemElement in ChildElements(root, "items"))
		{
			ShopConfigItem item = ReadItem(itemElement);
			if (item != null)
			{
				config.items.Add(item);
			}
		}
		// A group's own attributes come from ReadAttributes; of its child elements only itemRef
		// elements become references, and others are skipped.
		foreach (XmlElement groupElement in ChildElements(root, "groups"))
		{
			ShopConfigGroup group = new ShopConfigGroup();
			ReadAttributes(group, groupElement);
			foreach (XmlNode node in groupElement.ChildNodes)
			{
				XmlElement refElement = node as XmlElement;
				if (refElement != null && refElement.Name == "itemRef")
				{
					ShopConfigGroup.Reference reference = new ShopConfigGroup.Reference();
					ReadAttributes(reference, refElement);
					group.itemRefs.Add(reference);
				}
			}
			config.groups.Add(group);
		}
		config.ResolveReferences();
		return config;
	}

	public ShopConfigGroup FindGroup(string id)
	{
		// Returns the first group with that id, or null when none matches; with duplicate ids the
		// earlier one wins.
		return groups.Find(group => group.id == id);
	}

	public ShopConfigItem FindItemById(string id)
	{
		return items.Find(item => item.id == id);
	}

	// A copy of this config with each override entry laid over the item of the same id.
	public ShopConfig Override(ShopOverride shopOverride)
	{
		ShopConfig result = new ShopConfig();
		foreach (ShopConfigItem item in items)
		{
			// Items are cloned, so laying overrides over them leaves this config's items
			// unchanged.
			result.items.Add(item.Clone());
		}
		foreach (ShopConfigItem entry in shopOverride.overrides)
		{
			ShopConfigItem target = result.FindItemById(entry.id);
			// The target must be of the entry's class or a class derived from it; an unknown id or
			// a mismatched kind is logged and skipped.
			if (target == null || !entry.GetType().IsInstanceOfType(target))
			{
				Debug.LogWarning("Shop override " + entry.id + " (" + entry.GetType().Name + ") matches no item of its kind");
				continue;
			}
			entry.Override(target);
		}
		foreach (ShopConfigGroup group in groups)
		{
			ShopConfigGroup copy = new ShopConfigGroup();
			copy.id = group.id;
			copy.nameId = group.nameId;
			copy.prefab = group.prefab;
			// The copies carry only the id, because the old references point at this config's
			// items; ResolveReferences below links them to the clones.
			foreach (ShopConfigGroup.Reference reference in group.itemRefs)
			{
				ShopConfigGroup.Reference refCopy = new ShopConfigGroup.Reference();
				refCopy.itemId = reference.itemId;
				copy.itemRefs.Add(refCopy);
			}
			result.groups.Add(copy);
		}
		result.ResolveReferences();
		return result;
	}

	private void ResolveReferences()
	{
		foreach (ShopConfigGroup group in groups)
		{
			foreach (ShopConfigGroup.Reference reference in group.itemRefs)
			{
				// A reference whose id matches no item keeps a null item and stays in the group,
				// with a warning.
				reference.Resolve(this);
				if (reference.item == null)
				{
					Debug.LogWarning("Shop group " + group.id + " names unknown item " + reference.itemId);
				}
			}
		}
	}

	internal static XmlElement LoadXml(Stream stream)
	{
		XmlReaderSettings settings = new XmlReaderSettings();
		// A document with a DOCTYPE makes Load throw an XmlException instead of being read.
		settings.DtdProcessing = DtdProcessing.Prohibit;
		settings.IgnoreComments = true;
		XmlDocument document = new XmlDocument();
		using (XmlReader reader = XmlReader.Create(stream, settings))
		{
			document.Load(reader);
		}
		return document.DocumentElement;
	}

	private static List<XmlElement> ChildElements(XmlElement parent, string listName)
	{
		List<XmlElement> result = new List<XmlElement>();
		// Children of every element named listName are merged in document order, and text and
		// whitespace nodes are dropped. With no such element the result is empty.
		foreach (XmlNode listNode in parent.ChildNodes)
		{
			if (listNode is XmlElement && listNode.Name == listName)
			{
				foreach (XmlNode node in listNode.ChildNodes)
				{
					if (node is XmlElement)
					{
						result.Add((XmlElement)node);
					}
				}
			}
		}
		return result;
	}

	// The item class is the one whose [XmlType] name is the element's name, among the [XmlArrayItem] types of items.
	internal static ShopConfigItem ReadItem(XmlElement element)
	{
		foreach (XmlArrayItemAttribute arrayItem in typeof(ShopConfig).GetField("items").GetCustomAttributes(typeof(XmlArrayItemAttribute), false))
		{
			XmlTypeAttribute xmlType = (XmlTypeAttribute)Attribute.GetCustomAttribute(arrayItem.Type, typeof(XmlTypeAttribute), false);
			// Types without an [XmlType] attribute never match.
			if (xmlType != null && xmlType.TypeName == element.Name)
			{
				ShopConfigItem item = (ShopConfigItem)Activator.CreateInstance(arrayItem.Type);
				ReadAttributes(item, element);
				return item;
			}
		}
		Debug.LogWarning("Shop config: unknown item element <" + element.Name + ">");
		return null;
	}

	// Sets each public field marked [XmlAttribute] from the element's attribute of that name; absent ones stay as they are.
	internal static void ReadAttributes(object target, XmlElement element)
	{
		foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			XmlAttributeAttribute xmlAttribute = (XmlAttributeAttribute)Attribute.GetCustomAttribute(field, typeof(XmlAttributeAttribute));
			if (xmlAttribute == null)
			{
				continue;
			}
			// The attribute is looked up under the name given in [XmlAttribute], or under the
			// field name when that name is empty.
			string name = string.IsNullOrEmpty(xmlAttribute.AttributeName) ? field.Name : xmlAttribute.AttributeName;
			XmlAttribute attribute = element.Attributes[name];
			if (attribute != null)
			{
				field.SetValue(target, ParseValue(field.FieldType, attribute.Value));
			}
		}
	}

	private static object ParseValue(Type type, string text)
	{
		// Nullable fields are parsed as their underlying type, so overrideEndTime takes a plain
		// date string.
		Type valueType = Nullable.GetUnderlyingType(type) ?? type;
		if (valueType == typeof(string))
		{
			return text;
		}
		// Only non-string values are trimmed, so string fields keep surrounding spaces.
		text = text.Trim();
		if (valueType.IsEnum)
		{
			// Enum names are matched case-sensitively; an unknown name throws.
			return Enum.Parse(valueType, text);
		}
		if (valueType == typeof(bool))
		{
			// Lowercasing first lets "True" and "TRUE" read as true.
			return XmlConvert.ToBoolean(text.ToLowerInvariant());
		}
		if (valueType == typeof(DateTime))
		{
			return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.Utc);
		}
		// The invariant culture makes "1.5" read as 1.5 whatever the device locale; text that does
		// not parse throws.
		return Convert.ChangeType(text, valueType, CultureInfo.InvariantCulture);
	}
}
