// Stand-in for the maker's A/B test group resolution (no server: the default group).
namespace Zenmetor.ABTesting
{
	public class Resolution
	{
		public bool Ready { get; internal set; }
		public string VariantId { get; internal set; }
	}
}
