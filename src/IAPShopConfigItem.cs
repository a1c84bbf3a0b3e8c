/*
 * Override pushes this entry's product id, price, currency symbol and sale flag into the other
 * entry through CommonShopItem.OverrideValue, after the base fields. Concrete products supply Buy
 * and Deliver.
 */
using System.Xml.Serialization;

/// <summary>
/// The shop config entry of a real-money product: its store product id and default price.
/// </summary>
public abstract class IAPShopConfigItem : ShopConfigItem
{
	public enum State
	{
		Undefined,
		WaitingForRetrival,
		CheckingAvailability,
		AvailableForPurchase,
		UnavailableForPurchase
	}

	[XmlAttribute("productId")]
	public string productId;

	[XmlAttribute("price")]
	public decimal? defaultPrice;

	[XmlAttribute("currencySymbol")]
	public string defaultCurrencySymbol;

	[XmlAttribute("isSale")]
	public bool? defaultIsOnSale;

	public override void Override(ShopConfigItem other)
	{
		base.Override(other);
		IAPShopConfigItem item = other as IAPShopConfigItem;
		CommonShopItem.OverrideValue(ref item.productId, productId);
		CommonShopItem.OverrideValue(ref item.defaultPrice, defaultPrice);
		CommonShopItem.OverrideValue(ref item.defaultCurrencySymbol, defaultCurrencySymbol);
		CommonShopItem.OverrideValue(ref item.defaultIsOnSale, defaultIsOnSale);
	}

	public override string GetDescription()
	{
		// The symbol comes before the price, so "$" and 0.99 give "price = $0.99". A null price
		// adds nothing.
		return base.GetDescription() + " productId = " + productId + " price = " + defaultCurrencySymbol + defaultPrice;
	}

	public abstract void Buy();

	public abstract void Deliver();
}
