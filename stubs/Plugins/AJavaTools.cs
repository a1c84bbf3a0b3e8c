// Stand-in for the AJavaTools Android plugin (device, build properties, alerts); no device here: plain settings.
using System.Collections.Generic;
using System.IO;

public static class AJavaTools
{
	// The plugin starts with the app: the device locale is back to its setting.
	public static void Init(object activity)
	{
		DeviceInfo.ResetLocale();
		UnityEngine.Debug.Log("[AJavaTools] init (stand-in, first launch: " + Util.IsFirstLaunch() + ")");
	}

	public static class Properties
	{
		private static readonly Dictionary<string, string> _settings = new Dictionary<string, string>
		{
			{ "LOCALE_EN", "enabled" },
		};

		public static string GetProperty(string key, string defaultValue = null)
		{
			string value;
			return _settings.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static bool IsBuildAmazon()
		{
			return false;
		}

		public static bool IsBuildGoogle()
		{
			return true;
		}

		public static string GetBuildType()
		{
			return "google";
		}

		public static string GetBuildLocale()
		{
			return "default";
		}

		public static string GetBuildTag()
		{
			return "standin";
		}

		public static string GetTapjoyPPASubscription()
		{
			return GetProperty("TAPJOY_PPA_SUBSCRIPTION", string.Empty);
		}
	}

	public static class DeviceInfo
	{
		private const string DefaultLocale = "en";
		private static string _locale = DefaultLocale;

		internal static void ResetLocale()
		{
			_locale = DefaultLocale;
		}

		public static bool IsDeviceRooted()
		{
			return false;
		}

		public static bool IsTablet()
		{
			return false;
		}

		// Same form as the device reports it: language, plus the country for "zhtw"/"zhcn".
		public static string GetDeviceLocale()
		{
			return _locale;
		}

		public static void SetDeviceLocale(string language, string country)
		{
			_locale = (language + country).ToLowerInvariant();
		}

		public static string GetAndroidID()
		{
			return "0000000000000000";
		}
	}

	public static class UI
	{
		// Device string lookup: no device strings here, the id comes back.
		public static string GetString(string id)
		{
			return id;
		}

		public static void ShowAlert(string gameObjectName, string callbackMethod, string title, string message, string positiveButton, string neutralButton, string negativeButton)
		{
			UnityEngine.Debug.Log("[AJavaTools] alert \"" + title + "\": " + message + " [" + positiveButton + "]");
		}
	}

	public static class Util
	{
		public static void VerifySignature()
		{
			UnityEngine.Debug.Log("[AJavaTools] VerifySignature: no signed application package on this machine to check");
		}

		// First launch until the program has saved once: the persistent data folder holds no file yet.
		public static bool IsFirstLaunch()
		{
			string path = UnityEngine.Application.persistentDataPath;
			return !Directory.Exists(path) || Directory.GetFiles(path, "*", SearchOption.AllDirectories).Length == 0;
		}

		public static void LogEventOBB()
		{
			UnityEngine.Debug.Log("[AJavaTools] event OBB");
		}

		public static void LogEventDataRestored()
		{
			UnityEngine.Debug.Log("[AJavaTools] event DataRestored");
		}
	}

	public static class Backup
	{
		public static void DataChanged()
		{
		}
	}

	public static class GameInfo
	{
		public static string GetVersionName()
		{
			return "1.0";
		}

		public static string GetFilesPath()
		{
			return UnityEngine.Application.persistentDataPath;
		}
	}

	public static class Internet
	{
		public static string GetMoreGamesURL()
		{
			return "http://studio-site.example/more-games";
		}

		public static string GetGameURL()
		{
			return "http://studio-site.example/game";
		}
	}
}
