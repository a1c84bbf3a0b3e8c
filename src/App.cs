/*
 * Bootstraps the game's platform, ad, analytics and notification services and stays alive across
 * scene loads as a lazily created singleton. Awake runs the one-time setup and hooks the Facebook
 * login handler. Update polls state the SDKs do not push, such as the offerwall closing, the push
 * token arriving and the Facebook login, and it drains cached analytics. OnApplicationPause and
 * OnApplicationQuit drive session analytics and local notifications: reminders are scheduled on
 * suspend or quit and cancelled again on startup and restore. The same component also routes the
 * back key to the top-most UI window.
 */
using System.Collections;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using Zenmetor.Plugins.ASocial;
using Zenmetor.Plugins.ACrossPromotion;
using Zenmetor.Services;
using Zenmetor.Localization;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class App : MonoBehaviour
{
    /// <summary>
    /// Set by the Instance getter and cleared in OnDestroy, so a later Instance access after
    /// destruction builds a fresh object.
    /// </summary>
    private static App _instance = null;

    /// <summary>
    /// Last pause state seen by OnApplicationPause, used to drop repeated notifications of the same
    /// state.
    /// </summary>
    bool _suspended;
    private float _appStartTime;
    /// <summary>
    /// Reset on every restore, so the game-stop event logged on suspend measures only the latest
    /// foreground stretch, while _appStartTime covers the whole run.
    /// </summary>
    private float _gameStartTime;

    private bool _flushCachedAnalytics;
    /// <summary>
    /// Created only when FlushCachedAnalytics is set to true and nulled when it is set to false;
    /// Update reads it only while the flag is true.
    /// </summary>
    private CountdownTimer _flushTimer;

    private static bool _playHavenGameLaunch = false;
    public static bool PlayHavenGameLaunch { get { return _playHavenGameLaunch; } set { _playHavenGameLaunch = value; } }

    public static bool FirstGameLaunch = false;
    public static bool NoNetworkWarningWasShown = false;
	public static bool FBlogin = false;

    /// <summary>
    /// Set by GetFreeGold and cleared by Update once the offerwall reports closed, turning the
    /// SDK's open state into a one-shot "closed" event.
    /// </summary>
    private bool _tapjoyInterfaceOpened;
    /// <summary>
    /// Captured in OnSuspend and read in OnRestore to tell whether the app was left for an in-app
    /// purchase dialog.
    /// </summary>
    private bool _isIAPBuyInProcess = false;
    private bool _facebookLoginCompleted;

    /// <summary>
    /// Set at the end of Awake after push registration starts; Update polls until a token or a
    /// registration error appears.
    /// </summary>
    private bool _waitDeviceToken = false;
    private NetworkReachability _cachedNetworkReachability;
    /// <summary>
    /// Countdown of Update calls before GetNetworkReachability reads the platform value again.
    /// </summary>
    private int _updatesTillNetworkReachabilityUpdate;

    public static bool Exists()
    {
        return _instance != null;
    }

    public static App Instance
    {
        get
        {
            // Unity's overloaded bool conversion is false for a destroyed component as well as for
            // null, so a destroyed instance is also replaced here.
            if (!_instance)
            {
                GameObject go = new GameObject("App");
                _instance = go.AddComponent<App>();
                // Keeps the App object through scene changes, so services and handlers set up in
                // Awake stay in place.
                DontDestroyOnLoad(go);
            }
            return _instance;
        }
    }
	
	public void Create()
	{
	}
    
    /// <summary>
    /// Reads Application.internetReachability at most once per three Update calls and returns the
    /// cached value otherwise. For example, a read at one frame sets the counter to 3, Update
    /// decrements it to 0 over three frames, and only a call after that reads the platform again.
    /// </summary>
    public NetworkReachability GetNetworkReachability()
    {
        if (_updatesTillNetworkReachabilityUpdate <= 0)
        {
            _cachedNetworkReachability = Application.internetReachability;
            _updatesTillNetworkReachabilityUpdate = 3;
        }

        return _cachedNetworkReachability;
    }

    void Awake()
    {
        _appStartTime = Time.time;
		_gameStartTime = Time.time;
        
        // The order matters to the rest of Awake: the Java tools, stats, ads and services layers
        // are set up before anything below logs events or queries device properties through them.
        AJavaTools.Init(null);
		AJavaTools.Util.VerifySignature();
        AStats.Init();
        AStats.MobileAppTracking.Init();
        AAds.Init(null);
        AAds.ChartBoost.Init();
        Zenmetor.Services.ServicesManager.Initialize();
        Facebook.Init();
        Amazon.Init(Amazon.GameCircleFeatures.Leaderboards);
        
        // In debug builds the first DebugLogHandler on the root logger is replaced by a
        // LoggingConsoleHandler. The break also stops the loop after the handler list has changed
        // under the cached count.
        if (Debug.isDebugBuild)
        {
            Logging.ILogger logger = Logging.GetLogger(string.Empty);

            for( int i = 0, total = logger.GetHandlerCount(); i < total; ++i )
            {
                var handler = logger.GetHandler(i);

                if( handler as Logging.DebugLogHandler != null )
                {
                    logger.RemoveHandler(handler);
                    logger.AddHandler(new LoggingConsoleHandler());
                    break;
                }
            }
        }

		CFlurry.StartSession(null);
		Kontagent.StartSession(null);
        AJavaTools.Util.LogEventOBB();
        AJavaTools.Util.LogEventDataRestored();
        Zenmetor.Facebook.Init();
        // A rooted device logs the jailbroken app-start event instead of the normal one, and the
        // integrity type is logged separately below.
        if( AJavaTools.DeviceInfo.IsDeviceRooted() )
        {
            GameAnalytics.LogJailbrokenAppStart();
        }
        else
        {
            GameAnalytics.LogAppStart();
        }
        GameAnalytics.LogJailbroken( AJavaTools.DeviceInfo.IsDeviceRooted() ? GameAnalytics.IntegrityType.Jailbroken : GameAnalytics.IntegrityType.Genuine );
        GameAnalytics.LogGameStart();

        if( QualitySetter.PlayHavenEnabled )
        {
            PlayHavenInterface.Init( "YOUR_PLAYHAVEN_TOKEN", "YOUR_PLAYHAVEN_SECRET" );
            // The purchase callback is ignored until the Singleton exists, and it buys only a shop
            // item that maps to the product id and is still available for purchase.
            PlayHavenInterface.OnPurchaseInitiated += (productId) =>
            {
                if( !Singleton.Exists() )
                    return;
                Debug.Log(productId);
                var m = Singleton.ShopData.GetIAPShopItemByProductId(productId);
                if (m != null && m.state == IAPShopConfigItem.State.AvailableForPurchase)
                {
                    m.Buy(true);
                }
            };
        }
        TapjoyInterface.Initialize("YOUR_TAPJOY_APP_ID", "YOUR_TAPJOY_SECRET_KEY", QualitySetter.TapjoyVideoEnabled);
        TapjoyFeaturedApplicationManager.Initialize();
        TapjoyFeaturedApplicationManager.IsEnabled = false;
        PushNotificationsAndroidInterface.Initialize();
        PushNotifications.GetInstance().SetUrbanAirshipCredentials("YOUR_URBAN_AIRSHIP_APP_KEY","YOUR_URBAN_AIRSHIP_APP_SECRET");
        PushNotifications.GetInstance().RegisterForRemoteNotificationTypes(PushNotifications.NotificationType.Alert | PushNotifications.NotificationType.Badge | PushNotifications.NotificationType.Sound);
        // Update polls for the device token from this point on.
        _waitDeviceToken = true;

        // Wallet helper
        ServicesManager.AddComponent<GWalletHelper>();
		
		//Cancel all local notifications
		CancelLocalNotifications();
        
        // Services resource cache
        ServicesManager.AddComponent<ServicesResourceCache>();

        // Removed again in OnDestroy so the static event keeps no reference to a destroyed App.
        Facebook.FacebookLoginHandler += onFacebookLoginComplete;
    }

    void OnSocialAuthentication( bool success )
    {
        Debug.Log( "Social authentication: " + success );
    }

    /// <summary>
    /// Unity calls this with a bool that gives the new pause state; a call that repeats the
    /// current state is ignored, so suspend and restore run once per real change.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (pause == _suspended) return;
        _suspended = pause;
        if (_suspended)
        {
            // Session length is the time since the last start or restore, and level and mission
            // counts are taken from the current session.
            GameAnalytics.LogGameStop(PlayerData.Session.Level, Time.time - _gameStartTime, PlayerData.Session.MissionsCompleted);
			CFlurry.StopSession();
			Kontagent.StopSession();
            if( AJavaTools.Properties.IsBuildAmazon() )
            {
                Amazon.SyncOnExit();
            }
			OnSuspend();

        }
        else
        {
			CFlurry.StartSession(null);
			Kontagent.StartSession(null);
            // Restore restarts the same sessions that the suspend branch stopped and starts a new
            // game-time measurement.
            Facebook.ExtendAccess();
            _gameStartTime = Time.time;

            GameAnalytics.LogGameStart();
            OnRestore();
        }
    }

    void Update()
    {
        if (_updatesTillNetworkReachabilityUpdate > 0)
        {
            _updatesTillNetworkReachabilityUpdate--;
        }

        // While flushing is on, one cached event is sent each time the 0.5 s timer is not running,
        // which works out to about two events per second until the flag is cleared.
        if (_flushCachedAnalytics && !_flushTimer.IsRunning())
        {
            GameAnalytics.FlushCachedEvents(1);
            _flushTimer.Run(0.5f);
        }
        // The offerwall counts as closed on the first Update where it was opened and the SDK no
        // longer reports it open; the follow-up request and tutorial event then fire once.
        if (_tapjoyInterfaceOpened && !TapjoyInterface.InterfaceIsOpen())
        {
            if ( QualitySetter.PlayHavenEnabled )
            {
                PlayHavenInterface.StartPublisherContentRequest( "tj_closed", false, false );
            }
            _tapjoyInterfaceOpened = false;
            if (Singleton.Exists())
            {
                Singleton.PlayerData.TryLogAfterTutorialEvent(GameAnalytics.AfterTutorialEvent.ReturnedFromTJOfferwall);
            }
        }
        // Polling stops on either outcome. On success the token is logged with a flag telling
        // whether any remote notification types are enabled.
        if (_waitDeviceToken)
        {
            if (PushNotifications.GetInstance().GetDeviceToken() != null)
            {
                GameAnalytics.LogPushToken(PushNotifications.GetInstance().GetDeviceToken(), PushNotifications.GetInstance().GetEnabledRemoteNotificationTypes() != PushNotifications.NotificationType.None);
                _waitDeviceToken = false;
            }
            else if (PushNotifications.GetInstance().GetRegistrationError() != null)
            {
                _waitDeviceToken = false;
            }
        }

        HandleInputEvents();

        // Logged once per App lifetime, the first time Update sees a logged-in Facebook session.
        if( !_facebookLoginCompleted && Facebook.IsLoggedIn() )
        {
            _facebookLoginCompleted = true;
            GameAnalytics.LogFacebookLoginCompleted();
        }
    }

    /// <summary>
    /// SortedDictionary.Add throws on a duplicate key, so a clashing fire time is moved forward one
    /// second at a time until it is free. Two reminders at 17:00:00 end up at 17:00:00 and
    /// 17:00:01. The dictionary's order later decides the badge numbers.
    /// </summary>
    private void SafeSchedule<T>(SortedDictionary<System.DateTime, T> schedule, System.DateTime dateTime, T val)
    {
        while (schedule.ContainsKey(dateTime))
        {
            dateTime = dateTime.AddSeconds(1);
        }
        schedule.Add(dateTime, val);
    }
	
	/// <summary>
	/// Builds one daily-bonus reminder for the given time and adds it to the schedule; nothing is
	/// sent to the OS until ScheduleLocalNotifications walks the schedule.
	/// </summary>
	private void ScheduleNewDailyBonusAvailable(SortedDictionary<System.DateTime, PushNotifications.ILocalNotification> schedule, System.DateTime fireDate)
	{
		{
			var n = PushNotifications.GetInstance().CreateLocalNotification();
            n.fireDate = fireDate;
            n.alertBody = Strings.GetString("New daily bonus available! Complete any mission to claim it!");
            n.alertAction = Strings.GetString(string.Empty);
            SafeSchedule(schedule, n.fireDate, n);
            Debug.Log("ScheduleNewDailyBonusAvailable " + fireDate);
		}
	}
	
	/// <summary>
	/// Same as the reminder above, with the expiry text.
	/// </summary>
	private void ScheduleDailyBonusIsAboutToExpire(SortedDictionary<System.DateTime, PushNotifications.ILocalNotification> schedule, System.DateTime fireDate)
	{
		{
			var n = PushNotifications.GetInstance().CreateLocalNotification();
            n.fireDate = fireDate;
            n.alertBody = Strings.GetString("You daily bonus is about to expire! Return and comoplete any mission to claim it!");
            n.alertAction = Strings.GetString(string.Empty);
            SafeSchedule(schedule, n.fireDate, n);
            Debug.Log("ScheduleDailyBonusIsAboutToExpire " + fireDate);
		}
	}

    /// <summary>
    /// Collects all pending reminders in a date-sorted schedule and then hands them to the OS with
    /// rising badge numbers. Nothing is scheduled without the Singleton or when the player has
    /// turned notifications off.
    /// </summary>
    void ScheduleLocalNotifications()
    {
        if (!Singleton.Exists()) return;
        if (!Singleton.Settings.Notifications) return; 

        bool ackToday = false;
        int cdays = 0;
        int ucdays = 0;

        cdays = DailyBonus.GetTotalConsecutiveDays();
        ucdays = DailyBonus.GetUnclaimedConsecutiveDays();

        // One consecutive day that is also unclaimed is treated as no streak, which sends this
        // case to the plain reminder branch below.
        if (cdays == 1 && ucdays == 1) cdays = 0;

        if (cdays > 0)
        {
            // Tells whether the last reward was given on today's local date; it is only checked
            // when a streak exists.
            ackToday = DailyBonus.GetLastRewardedLocalTime().Date == System.DateTime.Now.Date;
        }

		Debug.Log("DailyBonus consecutive days: " + cdays + " aknowledged today: " + ackToday);
		
		SortedDictionary<System.DateTime,PushNotifications.ILocalNotification> schedule = new SortedDictionary<System.DateTime, PushNotifications.ILocalNotification>();

        #region InfectionLevel
        
        //This should always be executed before setBadgeNumber
        if( Singleton.GameData.InfectionLevel.Enabled && Singleton.GameData.InfectionLevel.InfectionAffectsDifficulty && PlayerData.Instance.IsInfectionLevelCritical() )
        {
            // Fires when the infection level should have dropped far enough to allow another
            // mission, i.e. to Max minus one mission's worth. The result is in minutes and is
            // turned into seconds for the fire date.
            var timeToLowlevel = PlayerData.Instance.MinutesLeftTillInfectionLevel(Singleton.GameData.InfectionLevel.Max - Singleton.GameData.GetCurrentPlayerLevelData().InfectionLevelPerMission);
            var notification = PushNotifications.GetInstance().CreateLocalNotification();
            notification.fireDate = System.DateTime.Now.AddSeconds(timeToLowlevel*60);
            notification.alertBody = Strings.GetString("Infection level is low again! Return to the game to blast more zombie heads!");
            notification.alertAction = Zenmetor.Localization.Strings.GetString(string.Empty);
            SafeSchedule(schedule, notification.fireDate, notification);
        }
        #endregion
		
		#region DailyBonus

        // Three cases: reward already taken today, where both reminders go to 17:00 and 21:00
        // tomorrow; a streak not yet extended today, where reminders are set for today's times
        // still ahead; and no streak, where only the availability reminder is set for the next
        // 17:00.
        if (ackToday)
        {
			ScheduleNewDailyBonusAvailable(schedule, System.DateTime.Now.Date.AddHours(17 + 24));
			ScheduleDailyBonusIsAboutToExpire(schedule, System.DateTime.Now.Date.AddHours(21 + 24));
        }
        else if (cdays > 0)
        {
            if (System.DateTime.Now < System.DateTime.Now.Date.AddHours(17))
            {
				ScheduleNewDailyBonusAvailable(schedule, System.DateTime.Now.Date.AddHours(17));
			}
			
            if (System.DateTime.Now < System.DateTime.Now.Date.AddHours(21))
            {
				ScheduleDailyBonusIsAboutToExpire(schedule, System.DateTime.Now.Date.AddHours(21));
			}
            else if (System.DateTime.Now < System.DateTime.Now.Date.AddHours(21+2).AddMinutes(45))
            {
                var minutes = System.DateTime.Now.Date.AddHours(23).AddMinutes(59) - System.DateTime.Now;
                var minutesLeft = minutes.Hours * 60 + minutes.Minutes;
				ScheduleDailyBonusIsAboutToExpire(schedule, System.DateTime.Now.AddMinutes(minutesLeft / 2));
            }
        }
		else
		{
            if (System.DateTime.Now < System.DateTime.Now.Date.AddHours(17))
            {
				ScheduleNewDailyBonusAvailable(schedule, System.DateTime.Now.Date.AddHours(17));
			}
			else
			{
				ScheduleNewDailyBonusAvailable(schedule, System.DateTime.Now.Date.AddHours(17 + 24));
			}
		}
		
		#endregion
		
		#region SpecialHunt
		// The special-hunt reminder fires at the midpoint of the hunt's availability window, only
		// while that midpoint is still ahead and the hunt has not been played.
		bool isTimeToNotifyForSpecialHunt = Singleton.Exists () 
			&& System.DateTime.Now < Singleton.PlayerData.SpecialHuntStartTime.AddHours (Singleton.ShopData.SpecialHunt.availabilityInHours / 2);

        if (Singleton.Exists() && isTimeToNotifyForSpecialHunt && !Singleton.PlayerData.IsSpecialHuntPlayed)
        {
            var notification = PushNotifications.GetInstance().CreateLocalNotification();
            notification.fireDate = Singleton.PlayerData.SpecialHuntStartTime.AddHours(Singleton.ShopData.SpecialHunt.availabilityInHours / 2);
            notification.alertBody = Strings.GetString("Special hunt is about to expire! Return and test a sample of \"")
                + Strings.GetString(Singleton.ShopData.GetShopItem(Singleton.ShopData.SpecialHunt.saleWeapon).nameId) + Strings.GetString("\" for FREE!");
            notification.alertAction = Zenmetor.Localization.Strings.GetString(string.Empty);
            SafeSchedule(schedule, notification.fireDate, notification);
        }
        #endregion
		
		int b = 1;
		// SortedDictionary iterates by ascending fire time, so the badge counts 1, 2, 3 in the
		// same order the reminders fire.
		foreach (var n in schedule)
		{
	        var notification = n.Value;
	        notification.applicationIconBadgeNumber = b;
	        PushNotifications.GetInstance().ScheduleLocalNotification(notification);
	        b++;
		}
    }

    void OnSuspend()
    {
        Debug.Log("App::OnSuspend");

        //Check if we need to schedule local notifications
        ScheduleLocalNotifications();

        // The purchase window is checked only outside a gameplay scene; in a scene, or without the
        // Singleton, the flag is cleared.
        if (Singleton.Exists() && !Scene.Exists())
        {
            _isIAPBuyInProcess = Singleton.UI.OpenedWindows.Find(w => w is IAPBuyWindow) != null;
        }
        else
        {
            _isIAPBuyInProcess = false;
        }
    }

    void OnRestore()
    {
        Debug.Log("App::Restore");
        // Returning to a running mission opens the pause window, unless the game is already
        // paused.
        if (Singleton.Exists() && Loader.IsGameScene() && !TimeControl.IsPaused())
        {
            Singleton.UI.ShowPauseWindow();
        }

        // The PlayHaven launch flag survives only a suspend caused by an in-app purchase or by the
        // offerwall; any other return clears it.
        if (!_isIAPBuyInProcess && !_tapjoyInterfaceOpened)
        {
            _playHavenGameLaunch = false;
        }
        if (Singleton.Exists() && !Scene.Exists() && !Singleton.UI.PopupManager.IsQueued<PlayhavenPopup>())
        {
            Singleton.UI.PopupManager.ShowPlayhavenPopup();
        }
        if (QualitySetter.FacebookEnabled)
        {
            FacebookManager.CheckRewardForFirstLogin();
        }

        TapjoyInterface.OnResume();
        // Reminders scheduled on suspend are removed once the player is back, so they only fire
        // while the app is away.
        CancelLocalNotifications();
    }
	
	/// <summary>
	/// Cancels each scheduled local notification one by one, then clears local and remote
	/// notifications, resets the badge and cancels all local ones. Runs in Awake and OnRestore.
	/// </summary>
	private void CancelLocalNotifications()
	{
        var ln = PushNotifications.GetInstance().GetScheduledLocalNotifications();
        if (ln != null && ln.Length > 0)
        {
	        for (int i=0; i<ln.Length; i++) 
	        {
	        	PushNotifications.GetInstance().CancelLocalNotification( ln[i] );
	        }
        }
        if (PushNotifications.GetInstance().GetLocalNotificationCount() > 0)
        {
	        PushNotifications.GetInstance().ClearLocalNotifications();
	    }

	    //Remove all remote and local notifications
        if (PushNotifications.GetInstance().GetRemoteNotificationCount() > 0)
        {
            PushNotifications.GetInstance().ClearRemoteNotifications();
        }
        PushNotifications.GetInstance().SetBadgeNumber(-1);
        PushNotifications.GetInstance().SetBadgeNumber(-1);
	    PushNotifications.GetInstance().CancelAllLocalNotifications();
        PushNotifications.GetInstance().ClearLocalNotifications();
        PushNotifications.GetInstance().ClearRemoteNotifications();
	}
	
	void OnApplicationQuit()
	{
        // Quitting schedules the same reminders as suspending does.
        ScheduleLocalNotifications();
	}

    void OnDestroy()
    {
        Facebook.FacebookLoginHandler -= onFacebookLoginComplete;

        _instance = null;
        // Logs the whole run time since Awake, unlike the per-foreground time logged on suspend.
        GameAnalytics.LogAppStop( PlayerData.Session.Level, Time.time - _appStartTime, PlayerData.Session.MissionsCompleted );
        CFlurry.StopSession();
        Kontagent.StopSession();
        if( AJavaTools.Properties.IsBuildAmazon() )
        {
            Amazon.SyncOnExit();
        }
        if( QualitySetter.PlayHavenEnabled )
        {
            PlayHavenInterface.Destroy();
        }
		TapjoyInterface.Destroy();
    }

	/// <summary>
	/// Does nothing unless PlayHaven is enabled; Amazon builds open the more-games URL in the
	/// browser, and other builds request the "more_games" placement.
	/// </summary>
	public void GetMoreGames()
	{
		if( QualitySetter.PlayHavenEnabled )
		{
			string moreGamesText = "more_games";
            if( AJavaTools.Properties.IsBuildAmazon() )
            {
                Application.OpenURL(AJavaTools.Internet.GetMoreGamesURL());
            }
            else
            {
				PlayHavenInterface.StartPublisherContentRequest( moreGamesText, true, true );
			}
        }
    }
	
	public void GetFreeGold()
	{
        if( Singleton.Exists() )
        {
            Singleton.PlayerData.TryLogAfterTutorialEvent(GameAnalytics.AfterTutorialEvent.TapjoyButtonTapped);
        }
		TapjoyInterface.OpenTapjoyInterface();
        // Lets Update detect the offerwall closing and keeps OnRestore from clearing the PlayHaven
        // launch flag.
        _tapjoyInterfaceOpened = true;
    }

    public bool FlushCachedAnalytics
    {
        get
        {
            return _flushCachedAnalytics;
        }
        // Turning flushing on creates the 0.5 s timer that Update relies on. Turning it off sends
        // every remaining cached event at once and drops the timer.
        set
        {
            if (value)
            {
                _flushTimer = new CountdownTimer(0.5f);
            }
            else
            {
                if (GameAnalytics.NumCachedEvents > 0)
                {
                    GameAnalytics.FlushCachedEvents(GameAnalytics.NumCachedEvents);
                }
                _flushTimer = null;
            }
            _flushCachedAnalytics = value;
        }
    }

    /// <summary>
    /// Handles the back key, which Unity reports as Escape. A visible HUD takes it first; otherwise
    /// the top-most UIWindow decides. At most one action runs per press.
    /// </summary>
    void HandleInputEvents()
    {
        KeyCode backButtonCode = KeyCode.Escape;
        if( !Input.GetKeyDown( backButtonCode ) )
            return;

        Object hudControllerObject = FindObjectOfType( typeof( HudController ) );
        if( hudControllerObject != null && Loading.IsReady )
        {
            HudController hudController = (HudController)hudControllerObject;
            // A positive local z on the HUD is treated as the pause-visible state. Early in the
            // tutorial (state 0 or 1) the key asks to exit, and later it opens the pause window.
            bool pauseIsVisible = hudController.transform.localPosition.z > 0.0f;
            if( pauseIsVisible )
            {
                if( Tutorial.IsRunning() && Singleton.PlayerData.TutorialState <= 1 )
                {
                    PopupManager.ShowExitPrompt();
                }
                else
                {
                    Singleton.UI.ShowPauseWindow();
                }
                return;
            }
        }

        Object[] allWindowObjects = FindObjectsOfType( typeof( UIWindow ) );
        if( allWindowObjects.Any() )
        {
            IEnumerable<UIWindow> allWindows = allWindowObjects.Cast<UIWindow>();
            // The top-most window is the one with the smallest world z. On equal z the later
            // window in the list wins, because the comparison keeps top only when it is strictly
            // smaller.
            UIWindow topMostWindow = allWindows.Aggregate( (UIWindow top, UIWindow cur) => top.transform.position.z < cur.transform.position.z ? top : cur );
            System.Type topMostWindowType = topMostWindow.GetType();

            if( topMostWindowType == typeof( MapWindow ) )
            {
                if( Loading.IsReady )
                {
                    PopupManager.ShowExitPrompt();
                }
            }
            else if( topMostWindowType == typeof( MissionInfoPopup ) )
            {
                topMostWindow.Close();
                Singleton.MainTheme.StopVoiceOver();
            }
            else if( topMostWindowType == typeof( CheatsWindow ) || topMostWindowType == typeof( SettingsWindow ) || topMostWindowType == typeof( TextWindow ) )
            {
                topMostWindow.Close();
                Singleton.UI.ShowPauseWindow();
            }
            else if( topMostWindowType == typeof( MissionCompletePopup ) )
            {
                topMostWindow.Close();
                Singleton.Game.GoToCityMap();
            }
            else if( topMostWindowType == typeof( MissionFailPopup ) )
            {
                topMostWindow.Close();
                if (Scene.Mission)
                    Scene.Mission.OnRevived(false, false);
            }
            else if( topMostWindowType == typeof( WeaponSellPopup ) )
            {
                var w = topMostWindow as WeaponSellPopup;
                // The close button being active is what allows backing out; the mission info popup
                // behind it is closed too.
                if (w.CloseButton.gameObject.active)
                {
                     //This means that we can close this weapon sell popup
                     var p = Singleton.UI.OpenedWindows.Find(a => a is MissionInfoPopup) as MissionInfoPopup;
                     if (p)
                     {
                         p.Close();
                     }
                     w.Close();
                }
            }
            else if( topMostWindowType == typeof( PopupControl ) )
            {
                var popup = topMostWindow as PopupControl;
                if (popup != null)
                {
                    popup.TryClose();
                }
            }
            else if (topMostWindowType == typeof(LevelUpPopup))
            {
                int level = Singleton.PlayerData.Level;

                //We can't let user to skip level up popups that notify him about unlocked weapons and perks
                if (Singleton.ShopData.GetItemsUnlockedOnLevel(level).Count == 0)
                {
                    topMostWindow.Close();
                }
            }
            else if (topMostWindowType == typeof(SurvivalModeFailPopup))
            {
                if (Scene.Mission != null)
                {
                    Scene.Mission.OnRevived(false, false);
                }
                // Declines the revive, then increments the purchased-toolkit statistic before
                // closing the popup.
                Singleton.PlayerData.LastMissionStatistics.NumToolkitsPurchased++;
                topMostWindow.Close();
            }
            else if (topMostWindowType == typeof(IAPBuyWindow) || topMostWindowType == typeof(NewItemAvailablePopup))
            {
            }
            else
            {
                topMostWindow.Close();
            }

            return;
        }
    }

    /// <summary>
    /// Quits after a 0.5 s delay in a coroutine, so this App object must be active for the quit to
    /// happen.
    /// </summary>
    public void Quit()
    {
        StartCoroutine(QuitImpl());
    }

    IEnumerator QuitImpl()
    {
        yield return new UnityEngine.WaitForSeconds(0.5f);
        UnityEngine.Application.Quit();
    }

    void onFacebookLoginComplete( object sender, FacebookEventArgs args )
    {
        // On success the first-login reward is checked. When FBlogin is set, a post dialog opens
        // with the key/value pairs below. Cancel and failure are only logged.
        if( args.GetStatus() == FacebookEventArgs.FaceBookLoginStatus.Success )
        {
            Debug.Log( "Facebook login success!!!" );
			
			FacebookManager.CheckRewardForFirstLogin();

            if (FBlogin)
            {
                Facebook.PostWithDialog( new string[]
                {
                    "message", "Contract Killer Zombies 2",
                    "link", "http://www.game-studio.example/game/contract-killer-zombies-2",
                    "caption", FacebookManager.post_caption,
                    "description", FacebookManager.post_description,
                    "name", FacebookManager.post_name,
                    "picture", "https://cdn.game-studio.example/CKZ2_1.1_512icon.png"
                } );
            }
        }
        else if( args.GetStatus() == FacebookEventArgs.FaceBookLoginStatus.Cancelled )
        Debug.Log( "Facebook login cancelled!!!" );
        else if( args.GetStatus() == FacebookEventArgs.FaceBookLoginStatus.Failed )
        Debug.Log( "Facebook login failed!!!" );
    }

    void onGWalletIAPRecommendationsChanged()
    {
        GWalletHelper.Log("onGWalletIAPRecommendationsChanged()");
        // Refreshes the store only when it is open and showing the "currency" group.
        StoreScreen store = FindObjectOfType(typeof(StoreScreen)) as StoreScreen;
        if (store != null && store._currentGroup == "currency")
        {
            store.SelectCurrencyGroup();
        }
    }

    void onGWalletSubscriptionRecommendationsChanged()
    {
    }
}
