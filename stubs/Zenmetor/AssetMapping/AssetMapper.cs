// Stand-in for the maker's asset mapper (localized asset replacement): the groups here hold no replacements, so an object maps to the default.
namespace Zenmetor.AssetMapping
{
	public class AssetMapper
	{
		static readonly AssetMapper s_instance = new AssetMapper();

		public static AssetMapper Instance
		{
			get { return s_instance; }
		}

		public void Reset()
		{
		}

		public void TagGroup(AssetGroup group)
		{
		}

		public void AddGroup(AssetBundleGroupLoader loader)
		{
		}

		public T MapObjectOrDefault<T>(T obj, T defaultObject) where T : UnityEngine.Object
		{
			return defaultObject;
		}
	}
}
