// Stand-in for the maker's component that localizes a text on its GameObject (nothing to translate here).
namespace Zenmetor.Localization
{
	public class LocalizationComponent : UnityEngine.MonoBehaviour
	{
	}
}
