// Missing game interface: what provides the loaded shop config (ShopData implements it).
public interface IShopConfigProvider
{
	ShopConfig shopConfig { get; }
}
