// Stand-in helper for the maker's download threads: a hidden, kept GameObject that runs the content coroutines frame by frame.
using System.Collections;

namespace Zenmetor.AssetBundles
{
	internal class ContentRunner : UnityEngine.MonoBehaviour
	{
		static ContentRunner s_instance;

		public static void Run(IEnumerator routine)
		{
			if (!s_instance)
			{
				UnityEngine.GameObject go = new UnityEngine.GameObject("$ContentRunner");
				go.hideFlags = UnityEngine.HideFlags.HideAndDontSave;
				UnityEngine.Object.DontDestroyOnLoad(go);
				s_instance = go.AddComponent<ContentRunner>();
			}
			s_instance.StartCoroutine(routine);
		}
	}
}
