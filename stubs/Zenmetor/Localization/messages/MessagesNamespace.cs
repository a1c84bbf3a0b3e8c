// Stand-in: keeps the maker's Zenmetor.Localization.messages namespace present (src imports it, uses nothing from it).
namespace Zenmetor.Localization.messages
{
	internal static class MessagesNamespace
	{
	}
}
