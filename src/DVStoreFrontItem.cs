/*
 * Abstract store front item type that adds nothing to StoreFrontItem.
 */
using System.Xml.Serialization;
using UnityEngine;

public abstract class DVStoreFrontItem : StoreFrontItem
{
}
