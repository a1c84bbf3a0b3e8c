// Stand-in for the maker's build-time field override: sets `field` of component `component` to `value`.
namespace Zenmetor.UnityBuildSystem
{
	public class FieldModification
	{
		public string component;
		public string field;
		public string value;
	}
}
