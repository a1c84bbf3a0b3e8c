// Stand-in for the GWallet plugin's IAP recommendation record (what the wallet server recommends to sell).
public class GWIAPRecommendation_Unity
{
	public class Sale
	{
		public bool m_isPresent;
	}

	public string m_itemName;
	public string m_storeSkuCode;
	public int m_currencyValue;
	public string m_displayUrl;
	public Sale m_sale = new Sale();
}
