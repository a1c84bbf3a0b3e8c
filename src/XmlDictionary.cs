/*
 * Saves the dictionary's entries as item elements, each with a key and a value child, and reads
 * them back into this dictionary. ToElement and FromElement mirror each other. Null becomes a
 * null="true" attribute, and KeyValuePairs recurse into Key and Value children. Strings,
 * primitives, enums and decimals become invariant-culture text, and any other type is nested as
 * XmlSerializer output. Reading keeps entries already present.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

/// <summary>
/// A Dictionary that XmlSerializer can save and load, as a list of items each holding a key and a
/// value.
/// </summary>
public class XmlDictionary<K, V> : Dictionary<K, V>, IXmlSerializable
{
	public XmlSchema GetSchema()
	{
		// IXmlSerializable implementations are expected to return null here.
		return null;
	}

	public void WriteXml(XmlWriter writer)
	{
		foreach (KeyValuePair<K, V> pair in this)
		{
			XElement item = new XElement("item");
			item.Add(ToElement("key", typeof(K), pair.Key));
			item.Add(ToElement("value", typeof(V), pair.Value));
			item.WriteTo(writer);
		}
	}

	public void ReadXml(XmlReader reader)
	{
		// ReadFrom takes the whole wrapping element with all its items and leaves the reader past
		// it, so XmlSerializer can go on with the next node.
		XElement element = (XElement)XNode.ReadFrom(reader);
		foreach (XElement item in element.Elements("item"))
		{
			K key = (K)FromElement(item.Element("key"), typeof(K));
			V value = (V)FromElement(item.Element("value"), typeof(V));
			// The indexer is used instead of Add, so a key read twice keeps its last value instead
			// of throwing.
			this[key] = value;
		}
	}

	// Plain values are text, KeyValuePairs a <Key/><Value/> pair, other types what XmlSerializer makes of them.
	private static XElement ToElement(string name, Type type, object value)
	{
		XElement element = new XElement(name);
		if (value == null)
		{
			element.SetAttributeValue("null", "true");
		}
		else if (IsKeyValuePair(type))
		{
			element.Add(ToElement("Key", type.GetGenericArguments()[0], type.GetProperty("Key").GetValue(value, null)));
			element.Add(ToElement("Value", type.GetGenericArguments()[1], type.GetProperty("Value").GetValue(value, null)));
		}
		else if (IsText(type))
		{
			element.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
		}
		else
		{
			XDocument document = new XDocument();
			using (XmlWriter writer = document.CreateWriter())
			{
				XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
				// Mapping the empty prefix to the empty namespace stops XmlSerializer from writing
				// its xsi and xsd namespace declarations on the nested root.
				namespaces.Add(string.Empty, string.Empty);
				new XmlSerializer(type).Serialize(writer, value, namespaces);
			}
			element.Add(document.Root);
		}
		return element;
	}

	private static object FromElement(XElement element, Type type)
	{
		// Casting a missing attribute to string gives null, so only an explicit null="true"
		// returns null here.
		if ((string)element.Attribute("null") == "true")
		{
			return null;
		}
		if (IsKeyValuePair(type))
		{
			Type[] args = type.GetGenericArguments();
			return Activator.CreateInstance(type, FromElement(element.Element("Key"), args[0]), FromElement(element.Element("Value"), args[1]));
		}
		if (IsText(type))
		{
			if (type.IsEnum)
			{
				// Convert.ToString wrote the enum as its member name, which Enum.Parse turns back
				// into the value.
				return Enum.Parse(type, element.Value);
			}
			return Convert.ChangeType(element.Value, type, CultureInfo.InvariantCulture);
		}
		// The one child is the root element that XmlSerializer wrote in ToElement.
		using (XmlReader reader = System.Linq.Enumerable.First(element.Elements()).CreateReader())
		{
			return new XmlSerializer(type).Deserialize(reader);
		}
	}

	private static bool IsKeyValuePair(Type type)
	{
		return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>);
	}

	private static bool IsText(Type type)
	{
		return type == typeof(string) || type.IsPrimitive || type.IsEnum || type == typeof(decimal);
	}
}
