// Stand-in: keeps the maker's Zenmetor.Plugins.ACrossPromotion namespace present (src imports it, uses nothing from it).
namespace Zenmetor.Plugins.ACrossPromotion
{
	internal static class ACrossPromotionNamespace
	{
	}
}
