/// <summary>
/// Provides the loaded shop config (ShopData implements it).
/// </summary>
public interface IShopConfigProvider
{
	ShopConfig shopConfig { get; }
}
