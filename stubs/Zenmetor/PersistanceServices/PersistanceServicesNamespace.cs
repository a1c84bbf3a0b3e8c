// Stand-in: keeps the maker's Zenmetor.PersistanceServices namespace present (src imports it, uses nothing from it).
namespace Zenmetor.PersistanceServices
{
	internal static class PersistanceServicesNamespace
	{
	}
}
