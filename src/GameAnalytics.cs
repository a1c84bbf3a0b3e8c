/*
 * Turns game happenings into analytics events for two sinks. Dictionary events go through the
 * private LogEvent wrapper to CFlurry, and most economy, mission and button events also go
 * straight to Kontagent.LogEvent, stamped with the stored group ID and the current player level.
 * Shared static state links some calls: LogABTesting sets the group ID used by later Kontagent
 * events, LogAssetBundlesStarted must come before LogAssetBundlesCompleted for the download to be
 * timed, and SetNextSCSourceType tags only the next LogSCReceived. Purchase logs inspect the live
 * UI to record where a buy happened. The CacheLog methods queue weapon-usage events in
 * _cachedEvents, and FlushCachedEvents sends them later in arrival order.
 */
using UnityEngine;
using System.Collections.Generic;

public static class GameAnalytics
{
    // PUBLIC ---------------------------------------------------------------------------------------
    public enum AfterTutorialEvent
    {
        InternalSystemInitialized,
        FirstPoolMissionStarted,
        FirstPoolMissionCompleted,
        TapjoyButtonTapped,
        ReturnedFromTJOfferwall,
        SurvivalModeStarted,
        SurvivalModeCompleted,
        ArenaModeStarted,
        ArenaModeCompleted,
        SpecialHuntStarted,
        SpecialHuntCompleted
    }
    
    public enum NotificationType
    {
        Local,
        Push
    }

	/// <summary>
	/// Sent by LogJailbroken as the IntegrityType field.
	/// </summary>
	public enum IntegrityType
	{
		Genuine,
		Jailbroken
	}
	
    /// <summary>
    /// Selects the Kontagent sub-type string in LogHCReceived.
    /// </summary>
    public enum HCSourceType
    {
        IAP,
        Game,
        Tapjoy
    }
    
    /// <summary>
    /// Stored in _nextSCSourceType to tag the next LogSCReceived credit.
    /// </summary>
    public enum SCSourceType
    {
        IAP,
        Other
    }
    
    /// <summary>
    /// LogOneTimeOffer and LogDailyDeal send the numeric value, so Accepted, Rejected and Unlucky
    /// arrive as 0, 1 and 2. Reordering the members changes what the recorded numbers mean.
    /// </summary>
    public enum OfferChoice
    {
        Accepted,
        Rejected,
        Unlucky
    }

    /// <summary>
    /// Sent whole as the Reason field of IAP_FAILED.
    /// </summary>
    public enum IAPFailed
    {
        ResumeTimeoutFailed,
        ParentialSettingsOn,
        Other
    }

    /// <summary>
    /// The consumable, durable and bundle purchase logs send this as an int, with Shop as 0 and
    /// UncertainMenu as 10. The Kontagent calls send its name instead. Inserting or reordering
    /// members therefore shifts the numbers but not the names.
    /// </summary>
    public enum PurchaseScreenType
    {
        Shop,                       // the player is in the shop
        RecommendedMission,         // normal mission's gates
        RecommendedSurvival,        // survival mission's gates
        RecommendedHardMission,     // hard mission's gates
        Upsell,                     // after escaping
        ItemUnlock,                 // after failing (new item)
        ConsumablesOffer,           // after failing
        TooDifficult,               // after failing
        HCSample,                   // after failing
        UncertainGameplay,          // either survival arcade or special hunt
        UncertainMenu               // not enough context
    };
    
    /// <summary>
    /// Attached to every Kontagent event. It stays empty until LogABTesting receives a non-null ID,
    /// and afterwards it keeps the last ID given.
    /// </summary>
    private static string _abTestingGroupID = string.Empty;
    
    /// <summary>
    /// Sole path to CFlurry. Events queued in _cachedEvents reach it later through
    /// FlushCachedEvents.
    /// </summary>
    private static void LogEvent ( string id, Dictionary<string, object> data)
    {
        CFlurry.LogEvent(id,data);
    }
    private static int GetPlayerLevel()
    {
        // Returns -1 when Singleton does not exist yet, so Kontagent events sent early in startup
        // carry a level of -1 instead of failing on a missing PlayerData.
        return Singleton.Exists() ? Singleton.PlayerData.Level : -1;
    }
    private static Mission.Type GetNextStorylineMission()
    {
        // Assumes the story missions are consecutive enum members starting at Story1. For example,
        // a StorylineTicket of 2 with a storyline length of 10 gives Story1 + 2. Once the ticket
        // reaches the storyline length, or when there is no Singleton, the result falls back to
        // Story1.
        if ( Singleton.Exists() && PlayerData.Instance.StorylineTicket < Singleton.GameData.GetStorylineLength() )
        {
            return (Mission.Type)(Mission.Type.Story1 + PlayerData.Instance.StorylineTicket);
        }
        else
        {
            return Mission.Type.Story1;
        }
    }


    // Lifecycle logging ----------------------------------------------------------------------------

    public static void LogAppStart()
    {
        LogEvent("APP_START",new Dictionary<string, object>());
    }
    
    /// <summary>
    /// Real-time stamp written by LogAssetBundlesStarted. If that call never happened it stays 0,
    /// and the completion delta becomes the whole time since startup.
    /// </summary>
    static float _ABDownloadingStartTime = 0;

	public static void LogJailbrokenAppStart()
	{
		LogEvent("JB_APP_START", new Dictionary<string, object>());
	}

    public static void LogAppStop(int playerLevel, float activityTime, int missionsCompleted)
    {
        // Level, activity time and mission count come from the caller, not from PlayerData.
        LogEvent("APP_STOP",new Dictionary<string,object>() { 
            { "PlayerLevel", playerLevel }, 
            { "ActivityTime", activityTime }, 
            { "MissionsCompleted", missionsCompleted } } );
    }

    public static void LogGameStart()
    {
        LogEvent("GAME_START",new Dictionary<string, object>());
    }

    public static void LogGameStop(int playerLevel, float activityTime, int missionsCompleted)
    {
        // Carries the same three fields as APP_STOP under a separate event name.
        LogEvent("GAME_STOP",new Dictionary<string,object>() { 
            { "PlayerLevel", playerLevel }, 
            { "ActivityTime", activityTime }, 
            { "MissionsCompleted", missionsCompleted } } );
    }

    public static void LogNotificationStart(NotificationType notificationType)
    {
        // The enum is boxed into the dictionary as is, not converted to an int.
        LogEvent("NOTIFICATION_START",new Dictionary<string,object>() { 
            { "NotificationType", notificationType } } );
    }

    public static void LogNotificationSettingsChanged(bool enabled)
    {
        // The settings change goes only to Kontagent, with the new state as the value 1 or 0.
        Kontagent.LogEvent("Push_enabled","PUSH_TOKEN",string.Empty,_abTestingGroupID,GetPlayerLevel(),enabled ? 1 : 0);
    }

    public static void LogCrash()
    {
        // Sends the local date and time as six separate integer fields rather than one timestamp.
        LogEvent("CRASH",new Dictionary<string,object>() 
            { { "Year", System.DateTime.Now.Year },
              { "Month", System.DateTime.Now.Month },              
              { "Day", System.DateTime.Now.Day },              
              { "Hour", System.DateTime.Now.Hour },              
              { "Minute", System.DateTime.Now.Minute },              
              { "Second", System.DateTime.Now.Second } } );
    }
    
    public static void LogJailbroken(IntegrityType integrity)
    {
        LogEvent("JAILBROKEN",new Dictionary<string,object>() 
            { { "IntegrityType", integrity } } );
    }
    
    public static void LogPushToken ( string deviceToken, bool enabled )
    {
        // Both the device token and the enabled flag go to CFlurry only.
        LogEvent("PUSH_NOTIFICATION",new Dictionary<string,object>() {
            { "DeviceToken", deviceToken },
            { "Enabled", enabled } } );
    }

    public static void LogABTesting ( string groupID )
    {
        // A null ID is ignored and the previous group stays in force. An empty string is accepted
        // and stored.
        if ( groupID != null ) {
            _abTestingGroupID = groupID;
            // The group ID is both the event name and the group argument here. The field is
            // assigned first, so the same value appears in both places.
            Kontagent.LogEvent(groupID,"AB_TESTING",string.Empty,_abTestingGroupID,GetPlayerLevel(),0);
        }
    }
    
    public static void LogFirstStart(string meleeWeapon, string handgunWeapon, string consumable, int consumableCount)
    {
        // Records the starting loadout handed in by the caller.
        LogEvent("FIRST_START", new Dictionary<string,object>() 
            { { "MeleeWeapon", meleeWeapon },
              { "HandgunWeapon", handgunWeapon },              
              { "Consumable", consumable },              
              { "ConsumableCount", consumableCount } } );
    }
    
    public static void LogAssetBundlesStarted()
    {
        // Time.realtimeSinceStartup is not scaled by Time.timeScale, so a paused game still counts
        // toward the measured span.
        _ABDownloadingStartTime = Time.realtimeSinceStartup;
        Kontagent.LogEvent("Bundles_load_start","ASSET_BUNDLE",string.Empty,_abTestingGroupID,0,0);
    }

    public static void LogAssetBundlesCompleted(bool success)
    {
        // Truncates to whole seconds: a start at 12.4 s and an end at 47.9 s gives 35.
        int deltaSeconds = (int)(Time.realtimeSinceStartup - _ABDownloadingStartTime);
        Kontagent.LogEvent("Bundles_load_end","ASSET_BUNDLE",string.Empty,_abTestingGroupID,0,deltaSeconds);
    }
    
    public static void LogGameRated ( bool isRated )
    {
        // The flag is sent as 1 or 0, not as a bool.
        LogEvent("GAME_RATED",new Dictionary<string,object>() 
            { { "IsRated", isRated ? 1 : 0 } } );
    }
    
    public static void LogDailyBonus(int daysPlayed, string giftReceived)
    {
        LogEvent("DAILY_BONUS", new Dictionary<string,object>() 
            { { "DaysPlayed", daysPlayed },
              { "GiftReceived", giftReceived } } );
        // Also sent to Kontagent, with the day count as the value.
        Kontagent.LogEvent("Bonus_received","DAILY_BONUS",string.Empty,_abTestingGroupID,GetPlayerLevel(), daysPlayed);
    }
    
    public static void LogTapjoyPointsReceived(int numberOfUnits, string currencyType)
    {
        // Goes to CFlurry only, with no Kontagent source event. Amounts credited this way are
        // logged separately through LogHCReceived with the Tapjoy source.
        LogEvent("TAPJOY_HC_RECEIVED",new Dictionary<string,object>() 
            { { "NumberOfUnits", numberOfUnits },
              { "CurrencyType", currencyType } } );
    }
    
    public static void LogHCReceived(int amount,HCSourceType sourceType)
    {
        // Each source maps to its own Kontagent sub-type string. A value outside the three members
        // sends nothing.
        switch (sourceType)
        {
        case HCSourceType.IAP: Kontagent.LogEvent("Source","SINK_SOURCE","HC_IAP",_abTestingGroupID,GetPlayerLevel(),amount); break;
        case HCSourceType.Game: Kontagent.LogEvent("Source","SINK_SOURCE","HC_GAME",_abTestingGroupID,GetPlayerLevel(),amount); break;
        case HCSourceType.Tapjoy: Kontagent.LogEvent("Source","SINK_SOURCE","HC_TAPJOY",_abTestingGroupID,GetPlayerLevel(),amount); break;
        }
    }
    
    /// <summary>
    /// One-shot tag that applies only to the next LogSCReceived call, which resets it to Other
    /// afterwards.
    /// </summary>
    public static void SetNextSCSourceType(SCSourceType sourceType)
    {
        _nextSCSourceType = sourceType;
    }
    
    public static void LogSCReceived(int amount)
    {
        // Reads the pending tag. For example, SetNextSCSourceType(IAP) followed by two
        // LogSCReceived calls logs SC_IAP for the first amount and plain SC for the second.
        switch (_nextSCSourceType)
        {
        case SCSourceType.IAP: Kontagent.LogEvent("Source","SINK_SOURCE","SC_IAP",_abTestingGroupID,GetPlayerLevel(),amount); break;
        case SCSourceType.Other: Kontagent.LogEvent("Source","SINK_SOURCE","SC",_abTestingGroupID,GetPlayerLevel(),amount); break;
        }
        // Resetting here keeps a single SetNextSCSourceType from tagging every later credit.
        _nextSCSourceType = SCSourceType.Other;
    }
    
    public static void LogSCSpent(int amount, string itemName)
    {
        // Spending is logged as a Sink under the same SINK_SOURCE category used for incoming
        // amounts, with the item name as an extra string attribute.
        Kontagent.LogEvent("Sink","SINK_SOURCE","SC",_abTestingGroupID,GetPlayerLevel(), amount, new System.Collections.Generic.Dictionary<string, string>() { { "itemName", itemName }});
    }

    public static void LogHCSpent(int amount, string itemName)
    {
        // Same shape as LogSCSpent with the HC sub-type.
        Kontagent.LogEvent("Sink","SINK_SOURCE","HC",_abTestingGroupID,GetPlayerLevel(), amount, new System.Collections.Generic.Dictionary<string, string>() { { "itemName", itemName }});
    }
    
    /// <summary>
    /// Defaults to Other, so credits with no preceding SetNextSCSourceType are logged under plain
    /// SC.
    /// </summary>
    static SCSourceType _nextSCSourceType = SCSourceType.Other;

    // IAP helpers ---------------------------------------------------------------------------------

    public static void LogIAPBuyClicked(string itemName, int numberOfUnits, string currencyType, int playerLevel, decimal price)
    {
        // The playerLevel argument goes only to this CFlurry event. The Kontagent events below
        // read the level themselves through GetPlayerLevel.
        LogEvent("IAP_BUY_CLICKED",new Dictionary<string,object>() 
            { { "ItemName", itemName },
              { "NumberOfUnits", numberOfUnits },              
              { "CurrencyType", currencyType },              
              { "PlayerLevel", playerLevel },
              { "Price", price } } );
        // The screen type is read from the live UI at click time, so this must run while the shop
        // or popup that led to the purchase is still present.
        PurchaseScreenType screenType = GetPurchaseScreenType();
        Kontagent.LogEvent("IAP_clicked","ADD_CURRENCY",screenType.ToString(), _abTestingGroupID,GetPlayerLevel(),0);
        // The item name becomes the Kontagent event name, and the unit count is the value.
        Kontagent.LogEvent(itemName,"ECONOMY","IAP_CLICKED",_abTestingGroupID,GetPlayerLevel(),numberOfUnits);
    }
    
    public static void LogIAPCompleted(string itemName, int numberOfUnits, string currencyType, int playerLevel, decimal price, bool limitedTimeOffer)
    {
        // The decimal price is converted to float and always tagged with the fixed "USD" code.
        Zenmetor.MobileAppTracking.MobileAppTracking.TrackAction("iap_purchased",itemName,(float)price,"USD");
        // Cancel Kontagent IAP tracking if device is jailbroken
        if ( !AJavaTools.DeviceInfo.IsDeviceRooted() )
        {
            // Converts the price to whole cents, truncating toward zero: 4.99 becomes 499 and
            // 0.995 becomes 99.
            Kontagent.RevenueTracking((int)(price*100.0m));
        }
        else
        {
            // On rooted devices only the revenue call is skipped. The tracking action above and
            // the CFlurry and Kontagent events below are still sent.
            Debug.Log("Revenue tracking cancelled (jailbroken device)");
        }
        // LimitedTimeOffer is sent as 1 or 0.
        LogEvent("IAP_COMPLETED",new Dictionary<string,object>() 
            { { "ItemName", itemName },
              { "NumberOfUnits", numberOfUnits },              
              { "CurrencyType", currencyType },              
              { "PlayerLevel", playerLevel },
              { "Price", price },
              { "LimitedTimeOffer", ( limitedTimeOffer ? 1 : 0 ) } } );
        Kontagent.LogEvent(itemName,"ECONOMY","IAP_SUCCESS",_abTestingGroupID,GetPlayerLevel(),numberOfUnits);
    }
    
    public static void LogJBIAPCompleted(string itemName, int numberOfUnits, string currencyType, int playerLevel, decimal price, bool limitedTimeOffer)
    {
        // Counterpart of LogIAPCompleted that sends only a CFlurry event under its own name. It
        // has no revenue call, no tracking action and no Kontagent event.
        LogEvent("JB_IAP_COMPLETED",new Dictionary<string,object>() 
            { { "ItemName", itemName },
              { "NumberOfUnits", numberOfUnits },              
              { "CurrencyType", currencyType },              
              { "PlayerLevel", playerLevel },
              { "Price", price },
              { "LimitedTimeOffer", ( limitedTimeOffer ? 1 : 0 ) } } );
    }

    public static void LogIAPPurchaseCancelled(string itemName, int numberOfUnits, string currencyType, int playerLevel, decimal price)
    {
        // Reported to both sinks, like the click and failure events around it.
        LogEvent("IAP_PURCHASE_CANCELLED",new Dictionary<string,object>() 
            { { "ItemName", itemName },
              { "NumberOfUnits", numberOfUnits },              
              { "CurrencyType", currencyType },              
              { "PlayerLevel", playerLevel },
              { "Price", price } } );
        Kontagent.LogEvent(itemName,"ECONOMY","IAP_CANCELLED",_abTestingGroupID,GetPlayerLevel(),numberOfUnits);
    }
    
    public static void LogIAPFailed(string itemName, int numberOfUnits, string currencyType, int playerLevel, decimal price, IAPFailed reason)
    {
        // The reason enum is boxed whole into the CFlurry data. The Kontagent event records only
        // the item and unit count.
        LogEvent("IAP_FAILED",new Dictionary<string,object>() 
            { { "ItemName", itemName },
              { "NumberOfUnits", numberOfUnits },              
              { "CurrencyType", currencyType },              
              { "PlayerLevel", playerLevel },
              { "Price", price },
              { "Reason", reason } } );
        Kontagent.LogEvent(itemName,"ECONOMY","IAP_FAILED",_abTestingGroupID,GetPlayerLevel(),numberOfUnits);
    }
    
    public static void LogOneTimeOffer(string iapName, OfferChoice choice, int playerLevel)
    {
        // UserNumber is always 0, and UserChoice is the numeric OfferChoice.
        LogEvent("ONE_TIME_OFFER",new Dictionary<string,object>() 
            { { "IAPName", iapName },
              { "UserNumber", 0 },
              { "UserChoice", (int)choice },              
              { "PlayerLevel", playerLevel } } );
    }
    
    public static void LogDailyDeal(string offerID, OfferChoice choice, int playerLevel)
    {
        // Shares the choice encoding of LogOneTimeOffer, keyed by offer ID instead of IAP name.
        LogEvent("DAILY_DEAL",new Dictionary<string,object>() 
            { { "OfferID", offerID },
              { "UserChoice", (int)choice },              
              { "PlayerLevel", playerLevel } } );
    }
    
    public static void LogAdShown(string adId)
    {
        // The "always" field is the constant 1 on every event.
        LogEvent("EVT_TYPE_AD_SHOWN", new Dictionary<string,object>()
            { { "always", 1 },
              { "AdID", adId } } );
    }
    
    public static void LogItemBuyClicked ( string itemName, int price, string currencyType )
    {
        // Reported before the spend event, so one purchase produces an ITEM_BUY_CLICKED event and
        // a Sink event.
        LogEvent("ITEM_BUY_CLICKED",new Dictionary<string,object>() 
            { { "ItemName", itemName },
              { "Price", price },              
              { "CurrencyType", currencyType } } );
        // This is an exact, case-sensitive match. Only "soft" goes to LogSCSpent; any other
        // string, including "Soft" or null, is logged through LogHCSpent.
        if ( currencyType == "soft" ) { LogSCSpent(price, itemName); }
        else { LogHCSpent(price, itemName); }
    }
    
    public static void LogStoreStats ( string itemName )
    {
        LogEvent("STORE_STATS",new Dictionary<string,object>() 
            { { "ItemName", itemName } } );
        // Sends a value of 1 per call, so Kontagent can count occurrences per item name.
        Kontagent.LogEvent(itemName,"STORE_STATS",string.Empty,_abTestingGroupID,GetPlayerLevel(),1);
    }
    
    private static PurchaseScreenType GetPurchaseScreenType()
    {
        // Echoes the computed screen type to the Unity log on every call.
        PurchaseScreenType theScreenType = GetPurchaseScreenTypeEx();
        Debug.Log("PurchaseScreenType: " + theScreenType);
        return theScreenType;
    }
    
    /// <summary>
    /// Checks are made in priority order: open shop, then game scene, then menu popups. Within the
    /// menus, selected mission gates come first, then the item-unlock popup, the upsell popup and
    /// the after-death popup. The first match wins.
    /// </summary>
    private static PurchaseScreenType GetPurchaseScreenTypeEx ()
    {
        // the player is in the shop
        if ( StoreScreen.ShopIsOpen )
        {
            return PurchaseScreenType.Shop;
        }
        // If the player is in the loading screen or the in-game pause menu
        else if ( Loader.IsGameScene() )
        {
            // the player ran out of S.C. and is on a survival mission's gates
            if ( Mission.IsSurvivalGates(PlayerData.Instance.CurrentMissionType) )
            {
                return PurchaseScreenType.RecommendedSurvival;
            }
            else
            {
                return PurchaseScreenType.UncertainGameplay;
            }
        }
        else
        {
            // All three popups are looked up before any of them is tested, even when the gates
            // branch returns first.
            NewItemAvailablePopup itemUnlockPopup = Util.FindObjectOfType<NewItemAvailablePopup>();
            WeaponSellPopup upsell = Util.FindObjectOfType<WeaponSellPopup>();
            ProposalAfterDeathPopup afterDeath = Util.FindObjectOfType<ProposalAfterDeathPopup>();
            // A selected map location counts as mission gates only while neither an item-unlock
            // popup nor an upsell popup is present. An after-death popup does not override it, so
            // with a location selected and such a popup open the result is still a Recommended
            // type.
            if ( MapNarrative.Instance && MapNarrative.Instance.SelectedLocation != string.Empty &&
                !itemUnlockPopup && !upsell )
            {
                if ( MapNarrative.Instance.SelectedMissionDifficulty == Mission.Difficulty.Hard )
                {
                    return PurchaseScreenType.RecommendedHardMission;
                }
                else
                {
                    return PurchaseScreenType.RecommendedMission;
                }
            }
            else if ( itemUnlockPopup )
            {
                return PurchaseScreenType.ItemUnlock;
            }
            else if ( upsell )
            {
                return PurchaseScreenType.Upsell;
            }
            else if ( afterDeath )
            {
                // Maps each known proposal type. Any other proposal type falls to UncertainMenu.
                switch (afterDeath.PopupType)
                {
                case ProposalAfterDeathPopup.ProposalType.SpecialOffer: return PurchaseScreenType.HCSample;
                case ProposalAfterDeathPopup.ProposalType.ConsumablesOffer: return PurchaseScreenType.ConsumablesOffer;
                case ProposalAfterDeathPopup.ProposalType.TooDifficult: return PurchaseScreenType.TooDifficult;
                default: return PurchaseScreenType.UncertainMenu;
                }
            }
        }
        // otherwise it is unknown - this will not happen if all popups are handled
        return PurchaseScreenType.UncertainMenu;
    }
    
    private static int GetInfectionLevel()
    {
        // Returns 1 only when infection is enabled in game data, affects difficulty and is
        // critical for the player; any false condition gives 0. It reads Singleton.GameData
        // without an Exists check.
        if ( Singleton.GameData.InfectionLevel.Enabled && 
             Singleton.GameData.InfectionLevel.InfectionAffectsDifficulty &&
             PlayerData.Instance.IsInfectionLevelCritical() )
        {
            return 1;
        }
        else
        {
            return 0;
        }
    }
    public static void LogHCConsumable(string itemName, int price, string currencyType, int playerLevel)
    {
        // The item name is appended to the CFlurry event name, so each item becomes its own event.
        // The Kontagent event keeps a fixed type and uses the item as its name.
        LogEvent("HC_CONSUMABLE_PURCHASED_" + itemName,new Dictionary<string,object>() 
            { { "ItemName", itemName },
              { "Price", price },              
              { "CurrencyType", currencyType },              
              { "PlayerLevel", playerLevel },
              { "ScreenType", (int)GetPurchaseScreenType() },
              { "InfectionLevel", GetInfectionLevel() } } );
        // GetPurchaseScreenType runs twice per call, once for the int field above and once for the
        // menu attribute here, so the Unity log shows the screen type twice. Here the Kontagent
        // value is 0, while the other three purchase variants send 1.
        Kontagent.LogEvent(itemName,"HC_CONSUMABLE_PURCHASED",string.Empty,_abTestingGroupID,GetPlayerLevel(),0,new System.Collections.Generic.Dictionary<string, string>() { { "next_smission", GetNextStorylineMission().ToString() }, { "menu", GetPurchaseScreenType().ToString() } });
    }
    
    public static void LogSCConsumable(string itemName, int price, string currencyType, int playerLevel)
    {
        // Same pattern as LogHCConsumable with SC names, and a Kontagent value of 1.
        LogEvent("SC_CONSUMABLE_PURCHASED_" + itemName,new Dictionary<string,object>() 
            { { "ItemName", itemName },
              { "Price", price },              
              { "CurrencyType", currencyType },              
              { "PlayerLevel", playerLevel },
              { "ScreenType", (int)GetPurchaseScreenType() },
              { "InfectionLevel", GetInfectionLevel() } } );
        Kontagent.LogEvent(itemName,"SC_CONSUMABLE_PURCHASED",string.Empty,_abTestingGroupID,GetPlayerLevel(),1,new System.Collections.Generic.Dictionary<string, string>() { { "next_smission", GetNextStorylineMission().ToString() }, { "menu", GetPurchaseScreenType().ToString() } });
    }
    
    public static void LogHCDurable(string itemName, int price, string currencyType, int playerLevel)
    {
        // Same pattern with HC durable names.
        LogEvent("HC_DURABLE_PURCHASED_" + itemName,new Dictionary<string,object>() 
            { { "ItemName", itemName },
              { "Price", price },              
              { "CurrencyType", currencyType },              
              { "PlayerLevel", playerLevel },
              { "ScreenType", (int)GetPurchaseScreenType() },
              { "InfectionLevel", GetInfectionLevel() } } );
        Kontagent.LogEvent(itemName,"HC_DURABLE_PURCHASED",string.Empty,_abTestingGroupID,GetPlayerLevel(),1,new System.Collections.Generic.Dictionary<string, string>() { { "next_smission", GetNextStorylineMission().ToString() }, { "menu", GetPurchaseScreenType().ToString() } });
    }
    
    public static void LogSCDurable(string itemName, int price, string currencyType, int playerLevel)
    {
        // Same pattern with SC durable names.
        LogEvent("SC_DURABLE_PURCHASED_" + itemName,new Dictionary<string,object>() 
            { { "ItemName", itemName },
              { "Price", price },              
              { "CurrencyType", currencyType },              
              { "PlayerLevel", playerLevel },
              { "ScreenType", (int)GetPurchaseScreenType() },
              { "InfectionLevel", GetInfectionLevel() } } );
        Kontagent.LogEvent(itemName,"SC_DURABLE_PURCHASED",string.Empty,_abTestingGroupID,GetPlayerLevel(),1,new System.Collections.Generic.Dictionary<string, string>() { { "next_smission", GetNextStorylineMission().ToString() }, { "menu", GetPurchaseScreenType().ToString() } });
    }
    
    public static void LogHCBundle(string itemName, int price, string currencyType, int playerLevel)
    {
        // Same pattern with HC bundle names.
        LogEvent("HC_BUNDLE_PURCHASED_" + itemName,new Dictionary<string,object>() 
            { { "ItemName", itemName },
              { "Price", price },              
              { "CurrencyType", currencyType },              
              { "PlayerLevel", playerLevel },
              { "ScreenType", (int)GetPurchaseScreenType() },
              { "InfectionLevel", GetInfectionLevel() } } );
        Kontagent.LogEvent(itemName,"HC_BUNDLE_PURCHASED",string.Empty,_abTestingGroupID,GetPlayerLevel(),1,new System.Collections.Generic.Dictionary<string, string>() { { "next_smission", GetNextStorylineMission().ToString() }, { "menu", GetPurchaseScreenType().ToString() } });
    }
    
    public static void LogLevelAchieved(int level, int scAmount, int hcAmount)
    {
        LogEvent("LEVEL_ACHIEVED",new Dictionary<string,object>() 
            { { "Level", level },
              { "SCAmount", scAmount },              
              { "HCAmount", hcAmount } } );
        // The Kontagent event reads the level through GetPlayerLevel rather than from the level
        // argument, so it reflects whatever PlayerData holds at call time.
        Kontagent.LogEvent("LEVEL_ACHIEVED","LEVEL_UP",string.Empty,_abTestingGroupID,GetPlayerLevel(),1);
    }
    
    public static void LogLevelTime(int level, float time)
    {
        // Time is the float passed by the caller, sent unchanged.
        LogEvent("LEVEL_TIME",new Dictionary<string,object>() 
            { { "Level", level },
              { "Time", time } } );
    }
    
    public static void LogAchievementCompleted(string achievement)
    {
        // The achievement name is the Kontagent event name, and nothing goes to CFlurry.
        Kontagent.LogEvent(achievement,"CHALLENGE","CHALLENGE_UNLOCKED",_abTestingGroupID,GetPlayerLevel(),0);
    }

    public static void LogGoalCompleted(int playerLevel, int ticket)
    {
        LogEvent("GOAL_COMPLETED",new Dictionary<string,object>() 
            { { "PlayerLevel", playerLevel },
              { "GoalID", ticket } } );
        // The ticket must be a valid key into Singleton.GameData.Goals. The CFlurry event above
        // has already been sent by the time this lookup runs.
        GameData.GoalData goal = Singleton.GameData.Goals[ticket];
        // The Kontagent name is built from the goal's Type and Target joined by an underscore, not
        // from the numeric ticket.
        string goalID = goal.Type.ToString() + "_" + goal.Target.ToString();
        Kontagent.LogEvent(goalID,"CHALLENGE","CHALLENGE_COMPLETED",_abTestingGroupID,GetPlayerLevel(),0);
    }

    public static void LogPunchcardCompleted(int playerLevel, int ticket)
    {
        LogEvent("PUNCHCARD_COMPLETED",new Dictionary<string,object>() 
            { { "PlayerLevel", playerLevel },
              { "PunchcardID", ticket } } );
        // As with goals, the ticket must be a valid key into CumulativeGoals. The punchcard's
        // Title becomes the Kontagent name.
        GameData.CumulativeGoalData punchcard = Singleton.GameData.CumulativeGoals[ticket];
        string punchcardID = punchcard.Title;
        Kontagent.LogEvent(punchcardID,"CHALLENGE","PUNCHCARD_COMPLETED",_abTestingGroupID,GetPlayerLevel(),0);
    }
    
    public static void LogKillUncommonZombie ( string zombie, string weaponOrConsumable, bool isConsumable, int numKills )
    {
        // The zombie name is part of the event name. WeaponType is 1 when a consumable made the
        // kills and 0 for a weapon.
        LogEvent("KILL_UNCOMMON_ZOMBIE_" + zombie, new Dictionary<string,object>() 
            { { "Weapon", weaponOrConsumable },
              { "WeaponType", (isConsumable ? 1 : 0) },              
              { "NumberOfKills", numKills } } );
    }
    
    public static void LogKillSpecialZombie ( string zombie, string weaponOrConsumable, bool isConsumable, int numKills )
    {
        // Same encoding as LogKillUncommonZombie under a separate event prefix.
        LogEvent("KILL_SPECIAL_ZOMBIE_" + zombie, new Dictionary<string,object>() 
            { { "Weapon", weaponOrConsumable },
              { "WeaponType", (isConsumable ? 1 : 0) },              
              { "NumberOfKills", numKills } } );
    }
    
    public static void LogHeadshot ( string zombie, string weaponOrConsumable, bool isConsumable, int numHeadshots )
    {
        // Same encoding again, counting headshots instead of kills.
        LogEvent("HEADSHOT_" + zombie, new Dictionary<string,object>() 
            { { "Weapon", weaponOrConsumable },
              { "WeaponType", (isConsumable ? 1 : 0) },              
              { "NumberOfHeadshots", numHeadshots } } );
    }
    
    public static void LogReviveUsed(Mission.Type missionType, int playerLevel, bool isPurchased)
    {
        LogEvent("MISSION_REVIVE_USED", new Dictionary<string,object>() 
            { { "MissionType", missionType },
              { "PlayerLevel", playerLevel },              
              { "Purchased", ( isPurchased ? 1 : 0 ) } } );
        // The mission type is the Kontagent sub-type, and purchased revives carry the value 1.
        Kontagent.LogEvent("Revive","CONSUMABLE_USED",missionType.ToString(),_abTestingGroupID,GetPlayerLevel(),(isPurchased ? 1 : 0));
    }
    
    public static void LogConsumableUsed(string itemName)
    {
        // Reads the current mission from Singleton.PlayerData with no Exists check, so Singleton
        // must be set up when this is called.
        Mission.Type missionType = Singleton.PlayerData.CurrentMissionType;
        Kontagent.LogEvent(itemName,"CONSUMABLE_USED",missionType.ToString(),_abTestingGroupID,GetPlayerLevel(),0);
    }
    
    public static void LogSurvivalWaveCompleted(int playerLevel, int wave, int score, int toolkits)
    {
        LogEvent("SM_FINISHED_WAVE", new Dictionary<string,object>() 
            { { "PlayerLevel", playerLevel },
              { "Wave", wave },              
              { "Score", score },              
              { "Toolkits", toolkits } } );
        // The Kontagent value is the wave number, not a count.
        Kontagent.LogEvent("Wave_finished","SM_WAVE",string.Empty,_abTestingGroupID,GetPlayerLevel(),wave);
    }
    
    public static void LogTutorialStepCompleted(Tutorial.AnalyticEvents tutorialStep)
    {
        // The numeric value of the step decides its order in the check below.
        int intStep = (int)tutorialStep;
        // Acts as a high-water mark. A step is sent only if its value is greater than the last one
        // stored, and with no Singleton nothing is sent or stored.
        if ( Singleton.Exists() && Singleton.PlayerData.TutorialAnalyticsStep < intStep )
        {
            // The "00" format pads to at least two digits: step 3 gives "03_" plus the member
            // name, while 123 stays "123".
            string stepID = intStep.ToString("00") + "_" + tutorialStep.ToString();
            Debug.Log("LOG TUTORIAL STEP: " + stepID);
            LogEvent("TUTORIAL_STEP_COMPLETED", new Dictionary<string,object>() 
                { { "StepID", stepID },
                  { "Mission#", Singleton.PlayerData.PlayerStatistics.NumMissionsCompleted } } );
            Kontagent.LogEvent(intStep.ToString(),"TUTORIAL_STEPS",string.Empty,_abTestingGroupID,GetPlayerLevel(),0);
            // Stored after sending. A repeated step, or any lower step later, is then dropped, and
            // skipping ahead leaves the skipped steps unlogged.
            Singleton.PlayerData.TutorialAnalyticsStep = intStep;
        }
    }
    
    public static void LogMissionStarted(Mission.Type missionType, int missionID, int playerLevel, Mission.Difficulty difficulty)
    {
        // InfectionLevel is recorded on start and on failure but not on completion.
        LogEvent("MISSION_STARTED", new Dictionary<string,object>() 
            { { "MissionType", missionType },
              { "MissionID", missionID },
              { "PlayerLevel", playerLevel },              
              { "InfectionLevel", GetInfectionLevel() },
              { "Difficulty", (int)difficulty },
              { "Mission#", Singleton.PlayerData.PlayerStatistics.NumMissionsCompleted } } );
        // The difficulty name is the Kontagent event name, and the mission type is the sub-type.
        Kontagent.LogEvent(difficulty.ToString(),"MISSION_START",missionType.ToString(),_abTestingGroupID,GetPlayerLevel(),0);
    }
    
    public static void LogMissionCompleted(Mission.Type missionType, int missionID, int playerLevel, Mission.Difficulty difficulty)
    {
        LogEvent("MISSION_COMPLETED", new Dictionary<string,object>() 
            { { "MissionType", missionType },
              { "MissionID", missionID },
              { "PlayerLevel", playerLevel },
              { "Difficulty", (int)difficulty },
              { "Mission#", Singleton.PlayerData.PlayerStatistics.NumMissionsCompleted } } );
        Kontagent.LogEvent(difficulty.ToString(),"MISSION_COMPLETE",missionType.ToString(),_abTestingGroupID,GetPlayerLevel(),0);
        // LAST_MISSION_PLAYED is sent on completion and on failure, so Kontagent holds the latest
        // mission whichever way it ended.
        Kontagent.LogEvent(string.Empty,"LAST_MISSION_PLAYED",missionType.ToString(),_abTestingGroupID,GetPlayerLevel(),0);
    }
    
    public static void LogMissionFailed(Mission.Type missionType, int missionID, int playerLevel, GameEvents.MissionFailure failureType, string playerKiller, Mission.Difficulty difficulty)
    {
        LogEvent("MISSION_FAILED", new Dictionary<string,object>() 
            { { "MissionType", missionType },
              { "MissionID", missionID },
              { "PlayerLevel", playerLevel },
              { "FailureType", (int)failureType },
              { "PlayerKiller", playerKiller },
              { "InfectionLevel", GetInfectionLevel() },
              { "Difficulty", (int)difficulty },
              { "Mission#", Singleton.PlayerData.PlayerStatistics.NumMissionsCompleted } } );
        // Any failure type other than the enum's default member, value 0, is sent as 1. The
        // default member gives 0.
        int isInfected = ( failureType != default(GameEvents.MissionFailure) ) ? 1 : 0;
        Kontagent.LogEvent(difficulty.ToString(),"MISSION_FAILED",missionType.ToString(),_abTestingGroupID,GetPlayerLevel(),isInfected);
        Kontagent.LogEvent(string.Empty,"LAST_MISSION_PLAYED",missionType.ToString(),_abTestingGroupID,GetPlayerLevel(),0);
    }
    
    public static void LogAllBonusCratesFound(Mission.Type missionType, int missionID, int playerLevel)
    {
        LogEvent("ALL_BONUS_CRATES_FOUND", new Dictionary<string,object>() 
            { { "MissionType", missionType },
              { "MissionID", missionID },
              { "PlayerLevel", playerLevel },              
              { "Mission#", Singleton.PlayerData.PlayerStatistics.NumMissionsCompleted } } );
    }
    
    public static void LogSurvivorDelivered(int playerLevel, int terminalNumber)
    {
        LogEvent("MISSION_SURVIVOR_DELIVERED", new Dictionary<string,object>() 
            { { "PlayerLevel", playerLevel },
              { "TerminalNumber", terminalNumber },              
              { "Mission#", Singleton.PlayerData.PlayerStatistics.NumMissionsCompleted } } );
    }

    public static void LogInfectionLevelPopup(int playerLevel, bool bombWasUsed, int hcAmount)
    {
        // PopupCancelled is always the negation of BombUsed. Both fields are sent.
        LogEvent("INFECTION_LEVEL_BOMB_POPUP", new Dictionary<string,object>() 
            { { "PlayerLevel", playerLevel },
              { "PopupCancelled", !bombWasUsed },              
              { "BombUsed", bombWasUsed },
              { "AmountOfHC", hcAmount } } );
    }
    
    public static void LogCompletelyOutOfAmmo(Mission.Type missionType, Mission.Difficulty difficulty)
    {
        // Sent immediately to Kontagent, while the cached out-of-ammo events wait for a flush.
        Kontagent.LogEvent(difficulty.ToString(),"MISSION_NO_AMMO",missionType.ToString(),_abTestingGroupID,GetPlayerLevel(),0);
    }
    
    public static void LogNextStoryMission()
    {
        // Uses the same next-mission lookup as the purchase attributes, with value 1.
        Kontagent.LogEvent(string.Empty,"NEXT_STORY_MISSION",GetNextStorylineMission().ToString(),_abTestingGroupID,GetPlayerLevel(),1);
    }


    // Mission weapon usage logging -----------------------------------------------------------------
    // The event should be cached until mission failed/completed sequence is studied

    private static string WeaponName(List<Weapon> weapons, int index)
    {
        // An index past the end yields an empty string, so the fixed five-slot event can be built
        // from a shorter list.
        return index < weapons.Count ? weapons[index].gameObject.name : string.Empty;
    }

    /// <summary>
    /// FIFO queue of event-name and data pairs. Each dictionary is built at caching time, so fields
    /// such as Mission# hold their values from when the event was cached, not from when it is
    /// flushed.
    /// </summary>
    private static List<KeyValuePair<string,Dictionary<string, object>>> _cachedEvents = new List<KeyValuePair<string,Dictionary<string, object>>>();

    /// <summary>
    /// Lets callers see how much is queued before choosing a FlushCachedEvents limit.
    /// </summary>
    public static int NumCachedEvents
    {
        get
        {   
            return _cachedEvents.Count;
        }
    }
    
    public static void FlushCachedEvents(int maxNumEvents)
    {
        // Sends at most maxNumEvents entries from the front, in the order they were cached, and a
        // limit of zero or less sends nothing. With five queued and a limit of 2, the first two go
        // out and three remain.
        while ( maxNumEvents > 0 && _cachedEvents.Count > 0 )
        {
            // Builds a readable dump of the head entry for the Unity log before it is sent.
            string cacheLog = "FLUSH:" + _cachedEvents[0].Key + "(";
            foreach ( KeyValuePair<string, object> pair in _cachedEvents[0].Value )
            {
                cacheLog += pair.Key + ":" + pair.Value.ToString() + ", ";
            }
            cacheLog += ")";
            Debug.Log(cacheLog);
            LogEvent(_cachedEvents[0].Key, _cachedEvents[0].Value);
            // The entry is removed only after LogEvent returns, so an exception in LogEvent leaves
            // it at the front for the next flush.
            _cachedEvents.RemoveAt(0);
            maxNumEvents--;
            if ( _cachedEvents.Count == 0 ) { break; }
        }
    }
    
    public static void CacheLogMissionWeaponsAtEnd(List<Weapon> weapons)
    {
        // Always fills five slots. A list of three weapons gives empty Weapon4 and Weapon5, and
        // weapons past the fifth are not recorded.
        _cachedEvents.Add(new KeyValuePair<string,Dictionary<string, object>>("MISSION_WEAPONS_AT_END", new Dictionary<string, object>() { { "Weapon1", WeaponName(weapons,0) }, 
            { "Weapon2", WeaponName(weapons,1) },
            { "Weapon3", WeaponName(weapons,2) },
            { "Weapon4", WeaponName(weapons,3) },
            { "Weapon5", WeaponName(weapons,4) } } ) );
    }

    public static void CacheLogWeaponSwitched(Mission.Type missionType, int missionID, int playerLevel, string switchedTo, string switchedFrom)
    {
        // Only queued here. Like the out-of-ammo, ammo-crate and autofire events below, nothing
        // reaches CFlurry until FlushCachedEvents runs.
        _cachedEvents.Add(new KeyValuePair<string,Dictionary<string, object>>("MISSION_WEAPON_SWITCHED", new Dictionary<string, object>() 
            { { "MissionType", missionType },
              { "MissionID", missionID },
              { "PlayerLevel", playerLevel },              
              { "SwitchedTo", switchedTo },
              { "SwitchedFrom", switchedFrom },
              { "Mission#", Singleton.PlayerData.PlayerStatistics.NumMissionsCompleted } } ) );
    }
    
    public static void CacheLogWeaponOutOfAmmo(Mission.Type missionType, int missionID, int playerLevel, string itemName)
    {
        _cachedEvents.Add(new KeyValuePair<string,Dictionary<string, object>>("MISSION_OUT_OF_AMMO", new Dictionary<string, object>() 
            { { "MissionType", missionType },
              { "MissionID", missionID },
              { "PlayerLevel", playerLevel },              
              { "ItemName", itemName },
              { "Mission#", Singleton.PlayerData.PlayerStatistics.NumMissionsCompleted } } ) );
    }

    public static void CacheLogWeaponOutOfAmmoCompletely(Mission.Type missionType, int missionID, int playerLevel, string meeleeWeapon)
    {
        // Queued for CFlurry, while LogCompletelyOutOfAmmo sends the matching Kontagent event
        // immediately.
        _cachedEvents.Add(new KeyValuePair<string,Dictionary<string, object>>("MISSION_OUT_OF_AMMO_COMPLETELY", new Dictionary<string, object>() 
            { { "MissionType", missionType },
              { "MissionID", missionID },
              { "PlayerLevel", playerLevel },              
              { "MeeleeWeapon", meeleeWeapon },
              { "Mission#", Singleton.PlayerData.PlayerStatistics.NumMissionsCompleted } } ) );
    }
    
    public static void CacheLogAmmoCrateFound(Mission.Type missionType, int missionID, int playerLevel)
    {
        _cachedEvents.Add(new KeyValuePair<string,Dictionary<string, object>>("MISSION_AMMO_CRATE_FOUND", new Dictionary<string, object>() 
            { { "MissionType", missionType },
              { "MissionID", missionID },
              { "PlayerLevel", playerLevel },              
              { "Mission#", Singleton.PlayerData.PlayerStatistics.NumMissionsCompleted } } ) );
    }

    public static void CacheLogAutofireWrongUsage(int playerLevel)
    {
        // The Always field is the constant 1, so every cached occurrence carries a countable
        // value.
        _cachedEvents.Add(new KeyValuePair<string,Dictionary<string, object>>("AUTOFIRE_IS_UNCLEAR", new Dictionary<string, object>() 
            { { "Always", 1 },
              { "PlayerLevel", playerLevel } } ) );
    }
    
    public static void LogAMFinishedWave(int playerLevel, int wave, int score, int revives, int mercenaries)
    {
        LogEvent("AM_FINISHED_WAVE", new Dictionary<string,object>() 
            { { "PlayerLevel", playerLevel },
              { "Wave", wave },              
              { "Score", score },
              { "Revives", revives },
              { "Mercenaries", mercenaries } } );
        // The Kontagent value is the wave reached, under the AM_WAVE type, matching the survival
        // wave event.
        Kontagent.LogEvent("Wave_finished","AM_WAVE",string.Empty,_abTestingGroupID,GetPlayerLevel(),wave);
    }
    
    public static void LogFacebookLogin()
    {
        // The login press goes to both sinks. The completion and the other Facebook and iCloud
        // presses below go only to Kontagent.
        LogEvent("FACEBOOK_LOGIN", new Dictionary<string,object>());
        Kontagent.LogEvent("PRESSED","FACEBOOK","LOGIN",_abTestingGroupID,GetPlayerLevel(),0);
    }
    
    public static void LogFacebookLoginCompleted()
    {
        Kontagent.LogEvent("COMPLETED","FACEBOOK","LOGIN",_abTestingGroupID,GetPlayerLevel(),0);
    }
    
    public static void LogFacebookSurvivalPressed()
    {
        Kontagent.LogEvent("PRESSED","FACEBOOK","SURVIVAL",_abTestingGroupID,GetPlayerLevel(),0);
    }

    public static void LogFacebookLevelUpPressed()
    {
        Kontagent.LogEvent("PRESSED","FACEBOOK","LEVELUP",_abTestingGroupID,GetPlayerLevel(),0);
    }
    
    public static void LogICloudButtonPressed()
    {
        Kontagent.LogEvent("PRESSED","ICLOUD",string.Empty,_abTestingGroupID,GetPlayerLevel(),0);
    }
    
    public static void LogICloudSaveButtonPressed()
    {
        Kontagent.LogEvent("SAVE","ICLOUD",string.Empty,_abTestingGroupID,GetPlayerLevel(),0);
    }
    
    public static void LogICloudLoadButtonPressed()
    {
        Kontagent.LogEvent("LOAD","ICLOUD",string.Empty,_abTestingGroupID,GetPlayerLevel(),0);
    }
    
    public static bool IsRepeatableAfterTutorialEvent(AfterTutorialEvent afterTutorialEvent)
    {
        // Only TapjoyButtonTapped and ReturnedFromTJOfferwall count as repeatable. Every other
        // member, including any added later, falls to the false default.
        switch (afterTutorialEvent)
        {
        case AfterTutorialEvent.TapjoyButtonTapped: return true;
        case AfterTutorialEvent.ReturnedFromTJOfferwall: return true;
        default: return false;
        }
    }
    
    public static void LogAfterTutorial(AfterTutorialEvent afterTutorialEvent)
    {
        // No repeat check is made here. IsRepeatableAfterTutorialEvent is a separate query for
        // callers to consult.
        LogEvent("AFTER_TUTORIAL", new Dictionary<string,object>() 
            { { "Event", afterTutorialEvent } } );
    }
}
