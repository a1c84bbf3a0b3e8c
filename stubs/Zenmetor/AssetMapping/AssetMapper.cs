// Stand-in for the maker's asset mapper (localized asset replacement): the groups here hold no replacements, so an object maps to the default.
using System.Collections.Generic;

namespace Zenmetor.AssetMapping
{
	public class AssetMapper
	{
		static readonly AssetMapper s_instance = new AssetMapper();

		AssetGroup _taggedGroup;
		readonly List<AssetBundleGroupLoader> _groups = new List<AssetBundleGroupLoader>();

		public static AssetMapper Instance
		{
			get { return s_instance; }
		}

		public void Reset()
		{
			_taggedGroup = null;
			_groups.Clear();
		}

		public void TagGroup(AssetGroup group)
		{
			_taggedGroup = group;
		}

		public void AddGroup(AssetBundleGroupLoader loader)
		{
			_groups.Add(loader);
		}

		public T MapObjectOrDefault<T>(T obj, T defaultObject) where T : UnityEngine.Object
		{
			return defaultObject;
		}
	}
}
