// Stand-in for the maker's asset replacement group asset (holds no replacements here).
namespace Zenmetor.AssetMapping
{
	public class AssetGroup : UnityEngine.Object
	{
	}
}
