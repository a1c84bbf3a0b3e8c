/// <summary>
/// Marks the source of the loaded shop config (ShopData implements it).
/// </summary>
public interface IShopConfigProvider
{
}
