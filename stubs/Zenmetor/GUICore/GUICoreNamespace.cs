// Stand-in: keeps the maker's Zenmetor.GUICore namespace present (src imports it, uses nothing from it).
namespace Zenmetor.GUICore
{
	internal static class GUICoreNamespace
	{
	}
}
