/*
 * Creates popup windows from prefabs or bare game objects, sets them up (pause, fade, content) and
 * shows them either at once or through a one-at-a-time queue. Queued popups go through AddPopup.
 * The first is shown when nothing is current; later ones are hidden and wait in _queue. Destroying
 * a queued popup calls ShowNextPopup, which shows the next one. _currentPopup and _queue are the
 * only state, shared by all queued calls. The static ShowPopupNow path and ShowInfoPopup bypass
 * both, so those popups appear immediately, on top of whatever the queue is showing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Zenmetor.Localization;
using System;
using static AJavaTools;
using System.Linq;

public class PopupManager : MonoBehaviour
{	
    /// <summary>
    /// Queued and without pause; this is the same as ShowPopup(info, false, true).
    /// </summary>
    public UIWindow ShowPopup(PopupInfo info)
    {
        return ShowPopup(info, false); 
    }
	
	/// <summary>
	/// Keeps the queued default, so only the pause flag is chosen by the caller.
	/// </summary>
	public UIWindow ShowPopup(PopupInfo info, bool withPause)
    {
        return ShowPopup(info, withPause, true);
    }

	/// <summary>
	/// Instantiates the generic info popup prefab and always applies fade, while pause is optional.
	/// With queued true the popup goes through AddPopup, so it may be hidden and wait its turn.
	/// With false it is shown at once and never recorded in _currentPopup, so it neither blocks nor
	/// waits for queued popups. The window is returned so callers can Close it later, as the iCloud
	/// wait popup does.
	/// </summary>
	public UIWindow ShowPopup(PopupInfo info, bool withPause, bool queued)
    {
        GameObject popupGO = Util.CreateGameObject("InfoPopup");
		PopupControl popup = popupGO.GetComponent<PopupControl>();
        // Applied before the popup is shown or queued; in a game scene, queued popups also get
        // pause from ShowQueuedPopup regardless of this flag.
        if (withPause)
        {
            popup.WithPause();
        }
        popup.WithFade();
        popup.SetInfo(info);
        if (queued)
        {
            AddPopup(popup);
        }
        else
        {
            popup.Show();
        }
        return popup;
    }
    
	/// <summary>
	/// Static counterpart for callers without a PopupManager instance: fade only, no pause, shown
	/// immediately and never queued, so _currentPopup is left untouched.
	/// </summary>
	public static void ShowPopupNow(PopupInfo info) 
    {
        GameObject popupGO = Util.CreateGameObject("InfoPopup");
        PopupControl popup = popupGO.GetComponent<PopupControl>();
        popup.SetInfo(info);
        popup.WithFade();
        popup.Show();
    }

    /// <summary>
    /// Shown immediately rather than queued, so it does not wait for a popup already held by the
    /// queue.
    /// </summary>
    public void ShowMissionLockedPopup(MapNarrative mapNarrative, MapLocation mapLocation)
    {
        GameObject missionLockedPopupGO =  Util.CreateGameObject("MissionLockedPopup");
        MissionLockedPopup popup = missionLockedPopupGO.GetComponent<MissionLockedPopup>();
        popup.Init(mapNarrative, mapLocation);
        popup.WithFade();
        popup.Show();
    }

    /// <summary>
    /// Unlike the mission locked and mission info popups, this one is queued, so its child
    /// animations are started when it is shown.
    /// </summary>
    public void ShowInfectionLevelPopup(MapNarrative mapNarrative, MapLocation mapLocation)
    {
        GameObject infectionLevelPopupGO =  Util.CreateGameObject("InfectionLevelPopup");
        InfectionLevelPopup popup = infectionLevelPopupGO.GetComponent<InfectionLevelPopup>();
        popup.Init(mapNarrative, mapLocation);
        popup.WithFade();
        AddPopup(popup);
    }

    /// <summary>
    /// Chooses one of three prefabs from the selected mission's type. Each prefab is read as a
    /// MissionInfoPopup, so the same Init, fade and immediate Show serve all three.
    /// </summary>
    public void ShowMissionInfoPopup(MapNarrative mapNarrative, MapLocation mapLocation)
    {
        Mission.Type type = mapNarrative.SelectedMission.Type;

        // Fallback value: a type that matches none of the checks below still gets the usual
        // prefab.
        string missionInfoPopupPrefabName = "UsualMissionInfoPopup"; // Default
        // Checks run in order, so a type for which IsSurvivalGates holds uses the gates prefab
        // even if a later check would also match.
        if( Mission.IsSurvivalGates(type) ) {
            missionInfoPopupPrefabName = "SurvivalGatesInfoPopup";
        }
        else if( Mission.IsSurvivalArena(type) ) {
            missionInfoPopupPrefabName = "SurvivalArenaInfoPopup";
        }
        else if( Mission.IsUsualMission(type) || Mission.IsStorylineMission(type) ) {
            missionInfoPopupPrefabName = "UsualMissionInfoPopup";
        }
        GameObject missionInfoPopupGO = Util.CreateGameObject( missionInfoPopupPrefabName );
        MissionInfoPopup popup = missionInfoPopupGO.GetComponent<MissionInfoPopup>();
        popup.Init(mapNarrative, mapLocation);
        popup.WithFade();
        popup.Show();
    }

    public void ShowSpecialHuntPopup(MapNarrative mapNarrative, MapLocation mapLocation)
    {
        GameObject specialHuntPopupGO = Util.CreateGameObject("SpecialHuntPopup");
        SpecialHuntPopup popup = specialHuntPopupGO.GetComponent<SpecialHuntPopup>();
        popup.Init(mapNarrative, mapLocation);
        popup.WithFade();
        popup.Show();
    }

    /// <summary>
    /// Logs the tutorial step before creating the popup, then queues a WeaponSellPopup set up with
    /// a localized title and message and three shotgun item names.
    /// </summary>
    public void ShowTutorialShotgunSellPopup(MapLocation location)
    {
        GameAnalytics.LogTutorialStepCompleted( Tutorial.AnalyticEvents.Shotgun_Screen_Loaded );

        GameObject sellPopupGO = Util.CreateGameObject("WeaponSellPopup");
        WeaponSellPopup popup = sellPopupGO.GetComponent<WeaponSellPopup>();
        popup.Init(location, Strings.GetString("GET A SHOTGUN"),
                   Strings.GetString("Take this SHOTGUN.\nYou're going to need it to take out more zombie. If you need a better one, I'm sure we can make a deal."),
                   "Shotgun1", "Shotgun3", "Shotgun5", false);
        // Called before AddPopup, so whatever SimulateSale sets is already in place when the popup
        // is shown, whether at once or after waiting in the queue.
        popup.SimulateSale(100, 0, 0);
        AddPopup(popup);
    }

    /// <summary>
    /// Uses the same prefab as the shotgun variant but is shown immediately, with no simulated sale
    /// and no analytics event. The last Init argument is true here and false there.
    /// </summary>
    public void ShowTutorialSniperRifleSellPopup(MapLocation location)
    {
        GameObject sellPopupGO = Util.CreateGameObject("WeaponSellPopup");
        WeaponSellPopup popup = sellPopupGO.GetComponent<WeaponSellPopup>();
        popup.Init(location, Strings.GetString("BUY A SNIPER RIFLE"),
                   Strings.GetString("Get a SNIPER RIFLE.\nYou're going to need it to snipe more zombie. If you need a better one, I'm sure we can make a deal."),
                   "SniperRifle1", "SniperRifle2", "SniperRifle6", true);
        popup.Show();
    }

    /// <summary>
    /// This popup and the fail, survival and arena result popups below share one pattern: Init with
    /// the reward, pause, fade, then queue, so each follows any queued popup already showing.
    /// </summary>
    public void ShowMissionCompletePopup(BasicMissionReward reward)
    {
        GameObject missionTierPopupGO = Util.CreateGameObject("MissionCompletePopup");
        MissionCompletePopup popup = missionTierPopupGO.GetComponent<MissionCompletePopup>();
        popup.Init(reward);
        popup.WithPause();
        popup.WithFade();
        AddPopup(popup);
    }
    
    public void ShowMissionFailPopup(GameEvents.MissionFailure failure, BasicMissionReward reward)
    {
        GameObject missionFailPopupGO = Util.CreateGameObject("MissionFailPopup");
        MissionFailPopup popup = missionFailPopupGO.GetComponent<MissionFailPopup>();
        popup.Init(failure, reward);
        popup.WithPause();
        popup.WithFade();
        AddPopup(popup);        
    }

    public void ShowSurvivalModeFailPopup(SurvivalGatesMissionReward reward)
    {
        GameObject gameObject = Util.CreateGameObject("SurvivalModeFailPopup");
        SurvivalModeFailPopup popup = gameObject.GetComponent<SurvivalModeFailPopup>();
        popup.Init(reward);
        popup.WithPause();
        popup.WithFade();
        AddPopup(popup);
    }

    public void ShowSurvivalModeBetweenPopup(SurvivalGatesMissionReward reward)
    {
        GameObject gameObject = Util.CreateGameObject("SurvivalModeBetweenPopup");
        SurvivalModeBetweenPopup popup = gameObject.GetComponent<SurvivalModeBetweenPopup>();
        popup.Init(reward);
        popup.WithPause();
        popup.WithFade();
        AddPopup(popup);
    }
    
    public void ShowArenaModeFinishPopup(ArenaMissionReward reward)
    {
        GameObject gameObject = Util.CreateGameObject("ArenaModeFinishPopup");
        ArenaModeFinishPopup popup = gameObject.GetComponent<ArenaModeFinishPopup>();
        popup.Init(reward);
        popup.WithPause();
        popup.WithFade();
        AddPopup(popup);
    }
    
    public void ShowArenaRevivePopup(ArenaMissionReward reward)
    {
        GameObject gameObject = Util.CreateGameObject("ArenaRevivePopup");
        ArenaRevivePopup popup = gameObject.GetComponent<ArenaRevivePopup>();
        popup.Init(reward);
        popup.WithPause();
        popup.WithFade();
        AddPopup(popup);
    }
    
    /// <summary>
    /// Queued with no fade and with withAnimation false, so this manager does not start the popup's
    /// child UIAnimation components on show.
    /// </summary>
    public void ShowLevelUpPopup()
    {
        GameObject levelUpPopupGO = Util.CreateGameObject("LevelUpPopup");
        LevelUpPopup popup = levelUpPopupGO.GetComponent<LevelUpPopup>();
        
        AddPopup(popup, false);
    }

	/// <summary>
	/// Queued with fade; no content is passed in, so the prefab supplies everything shown.
	/// </summary>
	public void ShowRateMePopup()
	{
		GameObject rateMePopupGO = Util.CreateGameObject("RateMePopup");
		RateMePopup popup = rateMePopupGO.GetComponent<RateMePopup>();
		popup.WithFade();
		AddPopup(popup);
	}
    
    /// <summary>
    /// Built from an empty game object placed on the GUI layer instead of from a prefab. The
    /// component is added and initialised with the caller's CommonGUI before being queued.
    /// </summary>
    public void ShowGoalAnimationPopup(CommonGUI commonGUI)
    {
        GameObject goalAnimationGO = new GameObject("GoalAnimation");
		goalAnimationGO.layer = Const.LayerGui;
        GoalAnimationPopup goalAnimation = goalAnimationGO.AddComponent<GoalAnimationPopup>();
        goalAnimation.Init(commonGUI);
        AddPopup(goalAnimation);
    }

    /// <summary>
    /// Queued without fade; the day number is passed straight to Init.
    /// </summary>
    public void ShowDailyBonusPopup(int day)
    {
        GameObject dailyBonusPopupGO = Util.CreateGameObject("DailyBonusPopup");
        DailyBonusPopup popup = dailyBonusPopupGO.GetComponent<DailyBonusPopup>();
        popup.Init(day);
        AddPopup(popup);
    }
    
    /// <summary>
    /// Two overloads share this prefab: this one passes an item name and a discount percentage, and
    /// the other calls the parameterless Init.
    /// </summary>
    public void ShowProposalAfterDeathPopup(string itemName, int discountPercents)
    {
        GameObject gameObject = Util.CreateGameObject("ProposalAfterDeathPopup");
        ProposalAfterDeathPopup popup = gameObject.GetComponent<ProposalAfterDeathPopup>();
        popup.Init(itemName, discountPercents);
        popup.WithFade();
        AddPopup(popup);
    }
    
    public void ShowProposalAfterDeathPopup()
    {
        GameObject gameObject = Util.CreateGameObject("ProposalAfterDeathPopup");
        ProposalAfterDeathPopup popup = gameObject.GetComponent<ProposalAfterDeathPopup>();
        popup.Init();
        popup.WithFade();
        AddPopup(popup);
    }
    
    /// <summary>
    /// Reads the reward bundle and the days remaining from the shop's limited time offer; the out
    /// argument replaces the initial 0.
    /// </summary>
    public void ShowLimitedTimeOfferWelcomePopup()
    {
        GameObject gameObject = Util.CreateGameObject("LimitedTimeOfferPopup");
        LimitedTimeOfferPopup popup = gameObject.GetComponent<LimitedTimeOfferPopup>();
        int daysRemaining = 0;
        
        BundleShopItem rewardItem = Singleton.ShopData.LimitedTimeOffer.GetRewardBundle(out daysRemaining);
        
        // Passes true here; ShowLimitedTimeOfferRewardPopup passes false and zero days to the same
        // prefab.
        popup.Init(true, rewardItem, daysRemaining);
        popup.WithFade();
        AddPopup(popup);
    }
    
    public void ShowLimitedTimeOfferRewardPopup(BundleShopItem item)
    {
        GameObject gameObject = Util.CreateGameObject("LimitedTimeOfferPopup");
        LimitedTimeOfferPopup popup = gameObject.GetComponent<LimitedTimeOfferPopup>();
        popup.Init(false, item, 0);
        popup.WithFade();
        AddPopup(popup);
    }

    /// <summary>
    /// Creation and component lookup share one expression; the popup is then queued with fade.
    /// </summary>
    public void ShowCkz1BannerPopup()
    {
        Ckz1BannerPopup popup = Util.CreateGameObject("Ckz1BannerPopup").GetComponent<Ckz1BannerPopup>();
        popup.WithFade();
        AddPopup(popup);
    }
    
    /// ICLOUD
    
    public void ShowICloudPopup()
    {
        // Builds one of three popups from the iCloud state: a warning when it is unsupported, a
        // warning asking the player to log in when it is unavailable, or a Save/Load choice. Each
        // choice opens a confirmation; its Yes checks reachability, uses a wait popup and reports
        // the result in an immediate info popup.
        ICloud iCloud = new ICloud();
        
        PopupInfo popupInfo = new PopupInfo();
        
        // Default title, replaced by Warning in both error branches.
        popupInfo.Title = Strings.GetString("ICloud");
        
        if (!iCloud.IsSupported)
        {
            popupInfo.Title = Strings.GetString("Warning");
            popupInfo.Message = Strings.GetString("iCloud is not supported on this device.");
            popupInfo.AddButton(Strings.GetString("Ok"), () => { });
        }
        else if (!iCloud.IsAvailable)
        {
            popupInfo.Title = Strings.GetString("Warning");
            popupInfo.Message = Strings.GetString("Please, log in to iCloud in the device settings.");
            popupInfo.AddButton(Strings.GetString("Ok"), () => { });
        }
        else
        {
            // Only the working branch enables the close button; the warnings offer just their
            // single Ok button.
            popupInfo.CloseButtonEnabled = true;
            popupInfo.Message = Strings.GetString("Would you like to save or load you game to/from your iCloud account?");
            popupInfo.AddButton(Strings.GetString("Save"), () => 
            {   /// Save
                PopupInfo saveConfirmationInfo = new PopupInfo();
                saveConfirmationInfo.Title = Strings.GetString("Save");
                saveConfirmationInfo.Message = Strings.GetString("Are you sure you want to save game to iCloud server?");
                saveConfirmationInfo.AddButton(Strings.GetString("Yes"),
                                               () =>
                                               {
                                                   // Shown before the reachability check, so the
                                                   // no-network path has to close it again before
                                                   // showing the connection error.
                                                   UIWindow waitPopup = ShowUnclosablePopup(Strings.GetString("Please Wait"), Strings.GetString("Your save file has been queued to be uploaded to the iCloud Service."));
                                                   
                                                   // This is only a local reachability check before the
                                                   // upload; a failure after the upload starts arrives
                                                   // as success false in the callback.
                                                   if (App.Instance.GetNetworkReachability() == NetworkReachability.NotReachable)
                                                   {
                                                       waitPopup.Close();
																					   ShowAssetBundlesFailDialog();
                                                   }
                                                   else
                                                   {   
                                                       // On both outcomes the callback closes the wait
                                                       // popup first and then shows an immediate info popup
                                                       // with the result.
                                                       iCloud.Save(Const.SaveFileName, (string fileName, bool success) => 
                                                       {
                                                           waitPopup.Close();
                                                           if (success)
                                                           {
                                                               ShowInfoPopup(Strings.GetString("Save Complete"), Strings.GetString("Save complete."));
                                                           }
                                                           else
                                                           {
                                                               ShowInfoPopup(Strings.GetString("Error"), Strings.GetString("Unable to store save file in the iCloud Service."));
                                                           }
                                                       });
                                                   }
                                               });
                // The No button has no action; it only dismisses the confirmation.
                saveConfirmationInfo.AddButton(Strings.GetString("No"));
                
                // The confirmation goes through the queue, so it shows at once only if no queued
                // popup is current or waiting; otherwise it waits hidden until earlier ones are
                // destroyed.
                ShowPopup(saveConfirmationInfo);
            }, true
            );
            popupInfo.AddButton(Strings.GetString("Load"), () => 
            {   /// Load
                PopupInfo loadConfirmationInfo = new PopupInfo();
                
                loadConfirmationInfo.Title = Strings.GetString("Save");
                loadConfirmationInfo.Message = Strings.GetString("Are you sure you want to load game form iCloud server?");
                loadConfirmationInfo.AddButton(Strings.GetString("Yes"), 
                                               () => 
                                               {
                                                   // Unlike Save, reachability is checked before any
                                                   // wait popup exists, so nothing needs closing on
                                                   // this path.
                                                   if (App.Instance.GetNetworkReachability() == NetworkReachability.NotReachable)
                                                   {
																					   ShowAssetBundlesFailDialog();
                                                   }
                                                   else
                                                   {
                                                       UIWindow waitPopup = ShowUnclosablePopup(Strings.GetString("Please Wait"), Strings.GetString("Your save file has been queued to be loaded from the iCloud Service."));
                                                       
                                                       // A null data array is treated as no save found.
                                                       // Anything else, even an empty array, overwrites the
                                                       // local save file.
                                                       iCloud.Load(Const.SaveFileName, (string fileName, byte[] data) => 
                                                       {
                                                           waitPopup.Close();
                                                           if (data != null)
                                                           {
                                                               // The local save is written before the info popup
                                                               // appears. Its Ok reloads scene 0, so the game
                                                               // restarts with the file just written.
                                                               StorageManager.Write(Const.SaveFileName, data);
                                                               ShowInfoPopup(Strings.GetString("Load Complete"), Strings.GetString("Your save data has been successfully loaded from the iCloud Service."), () => Application.LoadLevel(0));
                                                           }
                                                           else
                                                           {
                                                               ShowInfoPopup(Strings.GetString("Error"), Strings.GetString("Unable to find save file on the iCloud Service."));
                                                           }
                                                       });
                                                   }
                                               });
                loadConfirmationInfo.AddButton(Strings.GetString("No"));
                
                ShowPopup(loadConfirmationInfo);
            }, true
            );
        }
        
        // The main iCloud popup uses the single-argument ShowPopup, so it is queued and without
        // pause.
        UIWindow popup = ShowPopup(popupInfo);
        popup.WithFade();
    }
    
    /// <summary>
    /// Queues an animation controller on a new empty game object. Like any queued window, it holds
    /// the queue until it is destroyed.
    /// </summary>
    public void ShowMapWindowAnimationController()
    {
        GameObject gameObject = new GameObject("MapWindowAnimationController");
        
        MapWindowAnimationController animation = gameObject.AddComponent<MapWindowAnimationController>();
        
        AddPopup(animation);
    }
    
    /// Playhaven

    public void ShowPlayhavenPopup()
    {
        // Created as a bare component on a new game object, not from a prefab, then queued with
        // child animations but no fade.
        PlayhavenPopup popup = new GameObject("PlayhavenPopup").AddComponent<PlayhavenPopup>();
        AddPopup(popup);
    }

    /// <summary>
    /// Queued with fade after Init receives the shop item.
    /// </summary>
    public void ShowNewItemAvailablePopup(CommonShopItem item)
    {
        GameObject gameObject = Util.CreateGameObject("NewItemAvailablePopup");
        NewItemAvailablePopup popup = gameObject.GetComponent<NewItemAvailablePopup>();
        popup.Init(item);
        popup.WithFade();
        AddPopup(popup);
    }

    /// <summary>
    /// The Ok button and the close attempt handler both reload scene 0, so every exit this popup
    /// defines restarts the game. The popup itself is queued.
    /// </summary>
    public void ShowRestartForUpdateAppDialog()
    {
        PopupInfo popupInfo = new PopupInfo();
        
        popupInfo.Title = Strings.GetString("Info");
        popupInfo.Message = Strings.GetString("New updates are ready, the game will be restarted.");
        popupInfo.AddButton(Strings.GetString("Ok"), () => 
                            {
                                Application.LoadLevel(0);
                            }
                            );
        popupInfo.OnTryClose = () => 
        {
            Application.LoadLevel(0);
        };
        
        ShowPopup(popupInfo);
    }
    
    /// <summary>
    /// Static and not queued, so it appears even while queued popups are showing. CanClose is
    /// false, and the only action of Ok is to open the update URL from ForcedUpdate.
    /// </summary>
    public static void ShowForcedUpdateAppDialog()
    {
        PopupInfo popupInfo = new PopupInfo();
        
        popupInfo.Title = Strings.GetString("Please Update");
        popupInfo.Message = Strings.GetString("The version you currently have installed is not up to date! Please install the latest version of the game.");
        popupInfo.AddButton(Strings.GetString("Ok"),
                            () => 
                            {
                                Application.OpenURL(ForcedUpdate.GetUpdateURL());
                            },
                            false
                            );
        popupInfo.CanClose = false;

        PopupManager.ShowPopupNow (popupInfo);
    }
    
    /// <summary>
    /// Shares the forced dialog's texts and Ok action, but adds a Cancel that clears
    /// Boot.ForcedUpdatePause, and a close attempt goes to the city map; CanClose is left unchanged
    /// here.
    /// </summary>
    public static void ShowRecommendUpdateAppDialog()
    {
        PopupInfo popupInfo = new PopupInfo();
        popupInfo.Title = Strings.GetString("Please Update");
        popupInfo.Message = Strings.GetString("The version you currently have installed is not up to date! Please install the latest version of the game.");
        popupInfo.AddButton(Strings.GetString("Ok"),
                            () => 
                            {
                                Application.OpenURL(ForcedUpdate.GetUpdateURL());
                            },
                            false
                            );
        popupInfo.AddButton(Strings.GetString("Cancel"),
                            () =>
                            {
                                Boot.ForcedUpdatePause = false;
                            });
        popupInfo.OnTryClose = () => 
        {
            Singleton.Game.GoToCityMap();
        };

        PopupManager.ShowPopupNow(popupInfo);
    }

    /// <summary>
    /// Texts come from AJavaTools.UI.GetString keys rather than Strings.GetString. Each button
    /// stores its answer in the Notifications setting.
    /// </summary>
    public static void ShowNotificationPrompt()
    {
        PopupInfo popupInfo = new PopupInfo();
        popupInfo.Title = AJavaTools.UI.GetString("game_notifications");
        popupInfo.Message = AJavaTools.UI.GetString("game_do_you_wish_to_receive_notifications");
        popupInfo.AddButton(AJavaTools.UI.GetString("game_yes"),
                            () => 
                            {
                                Singleton.Settings.Notifications = true;
                            }, true
                            );
        popupInfo.AddButton(AJavaTools.UI.GetString("game_no"),
                            () => 
                            {
                                Singleton.Settings.Notifications = false;
                            }, true
                            );
        
        PopupManager.ShowPopupNow(popupInfo);
    }
    
    /// <summary>
    /// Uses the three-argument static overload to add pause as well as fade. Yes quits through
    /// App.Instance and No has an empty action.
    /// </summary>
    public static void ShowExitPrompt()
    {
        PopupInfo popupInfo = new PopupInfo();
        popupInfo.Title = AJavaTools.UI.GetString("game_quit");
        popupInfo.Message = AJavaTools.UI.GetString("game_are_you_sure_you_want_to_quit");
        popupInfo.AddButton(AJavaTools.UI.GetString("game_yes"),
                            () => 
                            {
                                App.Instance.Quit();
                            }, true
                            );
        popupInfo.AddButton(AJavaTools.UI.GetString("game_no"),
                            () => 
                            {
                            }, true
                            );
        
        PopupManager.ShowPopupNow(popupInfo, true, true);
    }	

    /// <summary>
    /// Pause and fade are applied before SetInfo and Show. Like the other static path it skips the
    /// queue, so _currentPopup is not set and nothing waits for this popup.
    /// </summary>
    public static void ShowPopupNow(PopupInfo info, bool withPause, bool withFade)
    {
        GameObject popupGO = Util.CreateGameObject("InfoPopup");
        PopupControl popup = popupGO.GetComponent<PopupControl>();
        if (withPause)
        {
            popup.WithPause();
        }
        if (withFade)
        {
            popup.WithFade();
        }
        popup.SetInfo(info);
        popup.Show();
    }

    /// <summary>
    /// Also reached from the iCloud flow when the network is unreachable; it shows an immediate,
    /// paused info popup.
    /// </summary>
    public void ShowAssetBundlesFailDialog ()
    {
        ShowInfoPopup(Strings.GetString("Unable to connect to the server. 3G, Edge or Wi-Fi internet connection is required."));
    }

	/// <summary>
	/// The purchase result popups all go through ShowInfoPopup, so they are paused, titled Info and
	/// shown without waiting for the queue.
	/// </summary>
	public void ShowIAPFailedPopup ()
	{
		ShowInfoPopup(Strings.GetString("Your purchase failed. Please try again later."));
	}
	
	public void ShowIAPCanceledPopup ()
	{
		ShowInfoPopup(Strings.GetString("Your purchase cancelled."));
	}
	
	public void ShowIAPNoNetworkPopup ()
	{
		ShowInfoPopup(Strings.GetString("Unable to connect to store. Please check your connection and try again."));
	}
	
	/// <summary>
	/// The localized format string is filled with the price text built from iap.Amount and
	/// iap.currency, not with a product name.
	/// </summary>
	public void ShowIAPBoughtPopup (IAPShopItem iap)
	{
		ShowInfoPopup(String.Format(Strings.GetString("You successfully purchased the following product: {0}."),
		                            GUIUtils.GetPriceStringForCurrency (iap.Amount, iap.currency)));
	}
	
	// Facebook
	
	public void ShowFacebookLoginForRewardPopup()
	{
		// Uses the FacebookRewardPopup prefab but drives it as a plain PopupControl with its own
		// PopupInfo, then queues it with fade. Continue calls FacebookManager.Login directly.
		GameObject popupGO = Util.CreateGameObject("FacebookRewardPopup");
		PopupControl popup = popupGO.GetComponent<PopupControl>();
		
		PopupInfo popupInfo = new PopupInfo();
		
		popupInfo.Title = Strings.GetString("Facebook");
		popupInfo.Message = Strings.GetString("Login to your Facebook account and receive free reward.");
		popupInfo.AddButton(Strings.GetString("Continue"), FacebookManager.Login);
		popupInfo.CloseButtonEnabled = true;
		popup.SetInfo(popupInfo);
		popup.WithFade();
		AddPopup(popup);
	}
	
	/// <summary>
	/// Same prefab and pattern, with a single Ok that has no action.
	/// </summary>
	public void ShowFacebookRewardGivenPopup()
	{
		GameObject popupGO = Util.CreateGameObject("FacebookRewardPopup");
		PopupControl popup = popupGO.GetComponent<PopupControl>();
		
		PopupInfo popupInfo = new PopupInfo();
		
		popupInfo.Title = Strings.GetString("Congratulations");
		popupInfo.Message = Strings.GetString("You received your reward for first login to Facebook!");
		popupInfo.AddButton(Strings.GetString("Ok"));
		popup.SetInfo(popupInfo);
		popup.WithFade();
		AddPopup(popup);
	}
    
    /// <summary>
    /// No and any close attempt both reopen the pause window, while Yes exits the mission. The
    /// popup is queued without pause through the one-argument ShowPopup.
    /// </summary>
    public void ShowQuitConfirmationPopup()
    {
        PopupInfo popupInfo = new PopupInfo();

        popupInfo.Title = Strings.GetString("Quit?");
        popupInfo.Message = Strings.GetString("Are you sure you want to quit mission? (All rewards will be lost).");
        popupInfo.AddButton(Strings.GetString("Yes"),
                            () => 
                            {
                                Scene.Mission.ExitMission();
                            }
                            );
        popupInfo.AddButton(Strings.GetString("No"),
                            () => 
                            {
                                Singleton.UI.ShowPauseWindow();
                            }
                            );
        popupInfo.OnTryClose = () => 
        {
            Singleton.UI.ShowPauseWindow();
        };
        
        ShowPopup(popupInfo);
    }
    
    /// <summary>
    /// The title defaults to the localized Info.
    /// </summary>
    public UIWindow ShowInfoPopup(string message)
    {
        return ShowInfoPopup(Strings.GetString("Info"), message);
    }

    public UIWindow ShowInfoPopup(string title, string message)
    {
        return ShowInfoPopup (title, message, null);
    }
    
    /// <summary>
    /// Adds one Ok button whose action may be null, then shows the popup paused and not queued. It
    /// therefore appears at once on top of any queued popup and is not tracked by the queue.
    /// </summary>
    public UIWindow ShowInfoPopup(string title, string message, Action okAction)
    {
        PopupInfo popupInfo = new PopupInfo();
        popupInfo.Title = title;
        popupInfo.Message = message;
        popupInfo.AddButton(Strings.GetString("Ok"), okAction);
        return ShowPopup(popupInfo, true, false);
    }
    
    /// <summary>
    /// Same as ShowInfoPopup, but no button is added, so the caller keeps the returned window and
    /// closes it itself, as the iCloud flow does with waitPopup.Close().
    /// </summary>
    public UIWindow ShowUnclosablePopup(string title, string message)
    {
        PopupInfo popupInfo = new PopupInfo();
        popupInfo.Title = title;
        popupInfo.Message = message;
        return ShowPopup(popupInfo, true, false);
    }

    /// <summary>
    /// The popup the queue is showing now, or null when none. Only ShowQueuedPopup sets it, and
    /// only ShowNextPopup or Clear reset it.
    /// </summary>
    private UIWindow _currentPopup;
    /// <summary>
    /// Queued popups waiting, hidden, in arrival order.
    /// </summary>
    private Queue<UIWindow> _queue = new Queue<UIWindow>();

    /// <summary>
    /// Forgets the current popup as well as the queue, so the next AddPopup shows its popup at
    /// once. Windows already created are neither hidden nor destroyed here.
    /// </summary>
    public void Clear()
    {
        _currentPopup = null;
        _queue.Clear();
    }
    
    /// <summary>
    /// True if a window of the given type is current or waiting. The current popup counts only if
    /// Unity's boolean conversion holds, so one already destroyed is skipped even before
    /// ShowNextPopup has run.
    /// </summary>
    public bool IsQueued<UIWindowType>()
    {
        if (_currentPopup && _currentPopup is UIWindowType)
        {
            return true;
        }
        
        foreach (var popup in _queue)
        {
            if (popup is UIWindowType)
            {
                return true;
            }
        }
        
        return false;
    }
    
    /// <summary>
    /// Unlike Clear, this keeps _currentPopup, so later popups still wait until the current one is
    /// destroyed.
    /// </summary>
    public void ClearQueue()
    {
        _queue.Clear();
    }

    /// <summary>
    /// Public entry for queuing; it always starts child animations on show.
    /// </summary>
    public void AddPopup(UIWindow popup)
    {
        AddPopup(popup, true);
    }

    /// <summary>
    /// The destroy and show handlers are attached before ShowQueuedPopup can call Show, so they
    /// take effect in both branches below.
    /// </summary>
    void AddPopup(UIWindow popup, bool withAnimation)
    {
        // Destroying this popup advances the queue; without this subscription, later popups would
        // stay hidden after it.
        popup.OnDestroyDelegate += ShowNextPopup;
        
        if (withAnimation)
        {
            popup.OnShowDelegate += () =>
            {
                // The true argument includes inactive children, so animations under disabled
                // objects are started as well.
                Array.ForEach(popup.gameObject.GetComponentsInChildren<UIAnimation>(true), c => { c.RunAnimation(); });
            };
        }
        
        // Shows the popup at once only when nothing is current and nothing waits. For example,
        // with one popup current and the queue empty, a new popup is hidden and enqueued as the
        // next to follow.
        if (_queue.Count == 0 && _currentPopup == null)
        {
            ShowQueuedPopup(popup);
        }
        else
        {
            // Hidden before enqueuing, so an instantiated prefab is not visible while it waits.
            popup.Hide();
            _queue.Enqueue(popup);
        }
    }

    /// <summary>
    /// Runs when a queued popup is destroyed. It clears the current slot, then shows the oldest
    /// waiting popup if there is one; with an empty queue, the manager stays idle until the next
    /// AddPopup.
    /// </summary>
    void ShowNextPopup()
    {
        _currentPopup = null;
        if (_queue.Count > 0)
        {
            ShowQueuedPopup(_queue.Dequeue());
        }
    }

    /// <summary>
    /// Records the popup as current before showing it, so an AddPopup made during Show sees a
    /// current popup and queues rather than showing a second one.
    /// </summary>
    void ShowQueuedPopup(UIWindow popup)
    {
        _currentPopup = popup;
        // In a game scene every queued popup is paused, whatever the caller asked for.
        if (Loader.IsGameScene())
        {
            _currentPopup.WithPause();
        }
        _currentPopup.Show();
    }
}
