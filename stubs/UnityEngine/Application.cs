// Stand-in for the Unity engine's Application (engine not available here).
namespace UnityEngine
{
	/// <summary>
	/// OpenURL only logs the address and Quit only sets Engine.QuitRequested, where Unity opens the
	/// URL and exits the player.
	/// </summary>
	public sealed class Application
	{
		public static bool isPlaying { get { return true; } }
		public static string unityVersion { get { return "4.3.4f1"; } }
		public static string loadedLevelName { get { return Engine.s_loadedLevelName; } }
		public static string persistentDataPath { get { return Engine.PersistentDataPath; } }
		public static string temporaryCachePath { get { return Engine.TemporaryCachePath; } }
		public static NetworkReachability internetReachability { get { return Engine.InternetReachability; } }
		public static ThreadPriority backgroundLoadingPriority { get; set; }

		public static void LoadLevel(string name)
		{
			Engine.LoadLevel(name);
		}

		public static void LoadLevel(int index)
		{
			Engine.LoadLevel(Engine.SceneName(index));
		}

		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			return Engine.LoadLevelAsync(levelName);
		}

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			Engine.QuitRequested = true;
		}

		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}
	}
}
