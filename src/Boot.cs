using System.IO;
using System.Collections;
using static Logging;
using Zenmetor.AssetBundles;
using Zenmetor.DynamicContentPipeline;

public class BootLoggerHandler : Logging.HandlerBase
{
	private SpriteText _text = null;

	public BootLoggerHandler(SpriteText text) { _text = text; }

	public override void Emit (ref LogRecord record)
	{
		string line = Format(ref record);

		_text.Text = _text.Text + '\n' + line;
        }
}

public class Boot : MonoBehaviourAndLog
{
	public  SpriteText 		DebugText;
	public  UIProgressBar 	BootMeter;
	public 	UISingleSprite	Background;
	public 	UnityEngine.Camera	UICamera;

	private ILogger            _logger        = null;
	private BootLoggerHandler  _handler       = null;

	private string             _previousBundleState = string.Empty;
	private bool               _done                = false;
	private static bool _forcedUpdatePause = false;

    public static bool ForcedUpdatePause {
        get {return _forcedUpdatePause;}
        set {_forcedUpdatePause = value;}
    }

	private void Awake()
	{
		LogTo( "App.Boot" );

		// Redirect log
		_handler = new BootLoggerHandler(DebugText);
		_logger  = Logging.GetLogger("App.Boot");
		_logger.AddHandler(_handler);

		TimeControl.Restart();
		UIWindow.Restart();
		ForcedUpdatePause = false;

		if ( Singleton.Exists() ) 
		{
			DestroyImmediate( Singleton.inst.gameObject, false );
		}

		if ( DecorationOfLocalizedStringsEnabled )
		{
			EnableDecorationOfLocalizedStrings( true );
		}
		
		if (QualitySetter.BootLogoEnabled)
		{
			string androidLocale = AJavaTools.DeviceInfo.GetDeviceLocale();
	
			if (androidLocale == "zhtw")
			{
				Zenmetor.Localization.Strings.Locale = "zh-Hant";
			}
			else if (androidLocale == "zhcn")
			{
				Zenmetor.Localization.Strings.Locale = "zh-Hans";
			}
				
			UnityEngine.Texture2D loadingTexture = UnityEngine.Resources.Load("Loading_" + Zenmetor.Localization.Strings.Locale) as UnityEngine.Texture2D;
            UnityEngine.Debug.Log("loading screen ::: " + Zenmetor.Localization.Strings.Locale);
			
			bool localeEnEnabled = AJavaTools.Properties.GetProperty("LOCALE_EN", "enabled") == "enabled";
			
			if (AJavaTools.Properties.IsBuildGoogle() && AJavaTools.Properties.GetBuildLocale() == "default")
			{
				if (!localeEnEnabled || androidLocale == "en" || androidLocale == "ja" ||
				    	androidLocale == "ko" || androidLocale == "zhtw" || androidLocale == "zhcn")
				{
					loadingTexture = UnityEngine.Resources.Load("Loading_en") as UnityEngine.Texture2D;					
				}
			}

			if (!loadingTexture)
			{
				loadingTexture = UnityEngine.Resources.Load("Loading_en") as UnityEngine.Texture2D;
			}

			Background.SetTexture(loadingTexture);
		}
		Background.transform.position = new UnityEngine.Vector3(0, 0, -1);
	}

	private void OnDestroy()
	{
		// NOTE: This eventually is called by the scene manager after the app destroys the scene.

		// Stop logging into the dialog.
		_logger.RemoveHandler(_handler);
	}

	private void Start()
	{
		App.Instance.Create();
	
		// Start loading process
		BootMeter.Value = 0.0f;
		
		// Setup override paths
		CustomConfigs.RegisterABTestedDownloadableFile("StoresUrls",         Path.Combine(StorageManager.TemporaryCachePath, Util.GetFileNameWithBuildTag("Stores.xml")));
		CustomConfigs.RegisterABTestedDownloadableFile("OffersUrls",         Path.Combine(StorageManager.TemporaryCachePath, Util.GetFileNameWithBuildTag("Offers.xml")));
		CustomConfigs.RegisterABTestedDownloadableFile("StoresOverrideUrls", Path.Combine(StorageManager.TemporaryCachePath, Util.GetFileNameWithBuildTag("StoresOverride.xml")), "Assets/Configs/StoresOverride.xml" );
		
		#if UNITY_ANDROID
		DynamicContent.ThreadCount = 1;
		#else
		DynamicContent.ThreadCount = 2;
		#endif
		DynamicContent.OnForcedBinariesUpdate   = () => { PopupManager.ShowForcedUpdateAppDialog(); };
		DynamicContent.OnAvailableBinariesUpdate= () => { PopupManager.ShowRecommendUpdateAppDialog(); ForcedUpdatePause = true; return false; };

		DynamicContent.OnFail    = Fail;
		DynamicContent.OnSuccess = () => { _done = true; };
		
		if (AJavaTools.Properties.GetBuildType() == "amazon")
		{
			DynamicContent.Init(new[] { "http://content.example/ckzombies2-live/amazon" });
		}
		else
		{
			DynamicContent.Init(new[] { "http://content.example/ckzombies2-live/" + AJavaTools.Properties.GetBuildLocale() });
		}
		DynamicContent.StartContentUpdate();

        GameAnalytics.LogAssetBundlesStarted();
	}

	private void Update()
	{
        BootMeter.Value = DynamicContent.Progress;

		string bundleState = null;

		if (ForcedUpdate.IsCheckInProgress())
		{
			bundleState = "Checking for new version...";
		}
		else if (ForcedUpdate.NeedToQuit())
		{
			bundleState = "Forced update";
		}
		else
		{
			Zenmetor.ABTesting.Resolution res = DynamicContent.ABTestingResolution;
			if (res == null)
			{
				bundleState = "Waiting for ABTesting...";
			}
			else if (!res.Ready)
			{
				bundleState = "ABTesting...";
			}
			else
		{
			Zenmetor.AssetBundles.IndexInfo info = DynamicContent.AssetBundlesIndexInfo;

			if ( info != null )
			{
				bundleState = "Checking for asset bundles...";

				if ( info.state == IndexInfo.State.InProgress )
				{
					if ( info.downloadInfo == null )
					{
						bundleState = "Preparing to start to download index...";
					}
					else
					if ( info.downloadInfo.state != DownloadManager.Info.State.Downloaded )
					{
						bundleState = "Loading index file...";
					}
					else
					if ( info.downloadInfo.state == DownloadManager.Info.State.Downloaded )
					{
						foreach ( AssetBundleInfo abundle in info.assetBundleInfo )
						{
							if ( abundle.downloadInfo.state == DownloadManager.Info.State.Receiving )
							{
								bundleState = "Loading asset bundle " + abundle.Filename + "...";
							}
						}
					}
				}

				if ( info.state == IndexInfo.State.Failed )
				{
					bundleState = "Cannot load asset bundles";
				}

				if ( info.state == IndexInfo.State.Succeeded )
				{
					bundleState = "Asset bundles are loaded";
				}
			}
		}
		}

		if ( string.IsNullOrEmpty(bundleState) ) bundleState = "Unknown state";

		if ( _previousBundleState != bundleState )
		{
			_previousBundleState = bundleState;
		}

		// Automatically load the game level upon finish
		if ( _done && !ForcedUpdatePause )
		{
			Done();
		}
	}

	private void Fail()
	{
		bool noAbDownloaded = true;
		foreach ( AssetBundleInfo abundle in DynamicContent.AssetBundlesIndexInfo.assetBundleInfo )
		{
			// Check if everything is actually downloaded.
			if (abundle.assetBundle != null)
				continue;
			if (!(noAbDownloaded &= string.IsNullOrEmpty(abundle.downloadInfo.LatestError)))
				break;
		}

		if ( noAbDownloaded )
		{
			string info = AJavaTools.UI.GetString("game_no_space_msg");
			string title = AJavaTools.UI.GetString("game_no_space_title");
			string ok = AJavaTools.UI.GetString("game_ok");

			AJavaTools.UI.ShowAlert(name, "OnNoSpace", title, info, ok, string.Empty, string.Empty);
		}
		else
		{
            string info = "Unable to connect to the server. 3G, Edge or Wi-Fi internet connection is required.";
			AJavaTools.UI.ShowAlert(name, "OnNoSpace", "Network Error", info, "OK", string.Empty, string.Empty);
		}

		GameAnalytics.LogAssetBundlesCompleted(false);
	}

	public void OnNoSpace(string info)
	{
		// Just load the start level which will check for assets bundle
		// again once you hit the 'Retry' button.
		UnityEngine.Application.LoadLevel( "_Start" );
	}

	private void Done()
	{
		_done = false;
		StartCoroutine( LoadComplete() );
	}
	
	private IEnumerator LoadComplete()
	{
		yield return null;

		if ( UIManager.instance != null )
		{
			DestroyImmediate( UIManager.instance.gameObject );
		}

        GameAnalytics.LogAssetBundlesCompleted(true);

		// Set algorithm for locale vs. build locale
		string androidLocale = AJavaTools.DeviceInfo.GetDeviceLocale();
		
		bool localeEnEnabled = AJavaTools.Properties.GetProperty("LOCALE_EN", "enabled") == "enabled";
		
		if (AJavaTools.Properties.IsBuildGoogle() && AJavaTools.Properties.GetBuildLocale() == "default")
		{
			if (!localeEnEnabled || androidLocale == "en" || androidLocale == "ja" ||
		    	androidLocale == "ko" || androidLocale == "zhtw" || androidLocale == "zhcn")
			{
				Zenmetor.Localization.Strings.Locale = "en";
			}
			else
			{
				if (androidLocale == "zhtw")
				{
					Zenmetor.Localization.Strings.Locale = "zh-Hant";
				}
				else if (androidLocale == "zhcn")
				{
					Zenmetor.Localization.Strings.Locale = "zh-Hans";
				}
				else
				{
					Zenmetor.Localization.Strings.Locale = androidLocale.Substring(0, 2);
				}
			}
		}
		else
		{
			if (androidLocale == "zhtw")
			{
				Zenmetor.Localization.Strings.Locale = "zh-Hant";
			}
			else if (androidLocale == "zhcn")
			{
				Zenmetor.Localization.Strings.Locale = "zh-Hans";
			}
			else
			{
				Zenmetor.Localization.Strings.Locale = androidLocale.Substring(0, 2);
			}
		}
		
		// Pass the locale to the device as language and country codes;
		// non 2-letter language codes like zh-Hans are split up.
		string strAndroidLocale = Zenmetor.Localization.Strings.Locale;
		string strAndroidCountry = string.Empty;
				
		switch (strAndroidLocale)
		{
			case "zh-Hans":
			strAndroidLocale = "zh";
			strAndroidCountry = "CN";
			break;			
			case "zh-Hant":
			strAndroidLocale = "zh";
			strAndroidCountry = "TW";
			break;
		}	
		
		AJavaTools.DeviceInfo.SetDeviceLocale(strAndroidLocale, strAndroidCountry);
		
		// Preload resources
		foreach ( object y in PreloadAssets()) yield return y;
		
		// We need to make sure that the singleton is created.
		Singleton.MakeSureItExists();

		if ( Singleton.Settings.Notifications )
		{
			Zenmetor.Services.PushNotificationsAndroidInterface.IsEnabled = true;
		}
		
		bool firstSet = false;
		
		System.Action action = delegate() {
			bool enabledOld = Zenmetor.Services.PushNotificationsAndroidInterface.IsEnabled;
			bool enabledNew = Singleton.Settings.Notifications;
			if ((enabledOld && !enabledNew) || (!enabledOld && enabledNew))
			{
				Zenmetor.Services.PushNotificationsAndroidInterface.IsEnabled = enabledNew;
				AStats.Flurry.LogEvent("NOTIFICATIONS_TOGGLED", enabledNew ? "true" : "false");
			}
			firstSet = true;
		};
		
		Singleton.Settings.OnSettingsChanged += action;
			
		if (AJavaTools.Util.IsFirstLaunch())
		{
			//alert dialog
			PopupManager.ShowNotificationPrompt();			
			
			while (!firstSet)
			{
				yield return null;
			}	
		}
		
		Singleton.Tutorial.Init();
		
		if ( Tutorial.IsRunning() && Singleton.Tutorial.State.AutoStartMission()!=null )
		{
			Singleton.Game.GoToGameLevel(Singleton.Tutorial.State.AutoStartMission(), false);
		}
		else
		{
			Singleton.Game.GoToCityMap(false);
		}
	}
	
	IEnumerable PreloadAssets()
	{
		yield return null;

		ServicesResourceCache cache = Zenmetor.Services.ServicesManager.GetComponent<ServicesResourceCache>();

		UnityEngine.Object popup = UnityEngine.Resources.Load("LevelUpPopup", typeof(UnityEngine.GameObject) );

		cache.Add( popup );
	}

	#region Localized strings decoration

	public static bool DecorationOfLocalizedStringsEnabled
	{
		get { return File.Exists( DecorationFilePath ); }
	}

	public static void EnableDecorationOfLocalizedStrings( bool decorate )
	{
		SetLocalizedStringsDecorator(decorate);

        string filePath = DecorationFilePath;

		if ( decorate  )
		{
			File.WriteAllText( filePath, string.Empty );
		}
		else
		{
			if ( File.Exists(filePath) )
			{
				File.Delete( filePath );
			}
		}
	}

	private static void SetLocalizedStringsDecorator( bool decorate )
	{
		Zenmetor.Localization.LocalizationManager locManager = Zenmetor.Localization.Strings.Manager;

		if ( decorate )
		{
			locManager.StringDecorator = ( context, id, returnString ) =>
				{
					for ( int i = 0; i < returnString.Length; i++ )
					{
						if( returnString[i] != '%' )
						{
							return ReplaceStringContentsWithChar( returnString, ' ' );
						}
					}
					return returnString;
				};

			locManager.UntranslatedStringHandler = ( context, id ) => ReplaceStringContentsWithChar( id, ' ' );
		}
		else
		{
			locManager.StringDecorator           = null;
			locManager.UntranslatedStringHandler = null;
		}
	}

	private static string ReplaceStringContentsWithChar( string str, char ch)
	{
		var sb = new System.Text.StringBuilder();
		sb.Append( ch, (str ?? string.Empty).Length );
		return sb.ToString();
	}
	
	private const string DECORATION_FILE_NAME = "localization_decorate_strings.txt";

	private static string DecorationFilePath
	{
		get { return Path.Combine( StorageManager.PersistentDataPath, DECORATION_FILE_NAME ); }
	}

	#endregion
}
