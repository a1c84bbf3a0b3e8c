/*
 * Loads the shop catalog from Stores.xml and the offers from Offers.xml, applying
 * StoresOverride.xml on top of the catalog when it exists and is non-empty. Lookup helpers then
 * search that catalog's item list and groups. Awake loads the config before requesting pending
 * purchases, because purchase callbacks look items up in it. The private string-parameter methods
 * are in-app purchase callbacks. onPurchaseStateChange parses a pipe-separated response, delivers
 * or fails the purchase, and confirms the notification. _item carries the item of the purchase in
 * progress between those callbacks and is cleared once each one finishes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class ShopData : MonoBehaviour, IShopConfigProvider
{
    /// <summary>
    /// Stays null until ReloadConfig runs, so every lookup below depends on Awake having run first.
    /// </summary>
    private ShopConfig _shopConfig;
    public  ShopConfig shopConfig { get { return _shopConfig; } }
    private OffersConfig _offersConfig;
    public OffersConfig offersConfig { get { return _offersConfig; } }

    /// <summary>
    /// Both shortcuts read _offersConfig directly, so they are only usable after ReloadConfig.
    /// </summary>
    public OffersConfig.LimitedTimeOffer LimitedTimeOffer { get { return _offersConfig.limitedTimeOffer; } }
    public OffersConfig.SpecialHunt SpecialHunt { get { return _offersConfig.specialHunt; } }

    void Awake()
    {
        ReloadConfig();

        AInAppPurchase.Init(gameObject.name);

        AInAppPurchase.RequestPendingPurchases();
        CheckData();
    }

    public void ReloadConfig()
    {
        // The base files are required: if LoadConfigFile returned null here, the MemoryStream
        // constructor would throw.
        using (var stream = new MemoryStream(
            Util.LoadConfigFile("Assets/Configs/Stores.xml"))
            )
        {
            _shopConfig = ShopConfig.Load(stream);
        }
        // The override file is optional. A null result skips it, and an override file with no
        // entries leaves the base catalog unchanged.
        byte[] overrideData = Util.LoadConfigFile("Assets/Configs/StoresOverride.xml");

        if (overrideData != null)
        using (MemoryStream stream = new MemoryStream( overrideData, false ))
        {
            ShopOverride overrides = ShopOverride.Load(stream);

            if (overrides.overrides.Count > 0)
                _shopConfig = _shopConfig.Override(overrides);
        }

        using (var stream = new MemoryStream(
            Util.LoadConfigFile("Assets/Configs/Offers.xml"))
            )
        {
            _offersConfig = OffersConfig.Load(stream);
        }
    }

    public void ToggleIAPProcessor(bool toggle)
    {
        // Both branches assume an IAPProcessor component sits on the same game object.
        if (toggle) GetComponent<IAPProcessor>().ResumeProductRetrival();
        else GetComponent<IAPProcessor>().StopProductRetrival();
    }

    /// <summary>
    /// True when no referenced item is readyToShow. A group with no references counts as empty.
    /// </summary>
    public bool IsShopGroupEmpty(ShopConfigGroup group)
    {
        foreach (var item in group.itemRefs)
        {
            if (item.item.readyToShow)
                return false;
        }
        return true;
    }

    public ShopConfigItem GetShopItem(string shopItemId)
    {
        // List.Find returns the first matching item, or null if none matches.
        return _shopConfig.items.Find(shopItem =>
        {
            if (shopItem.id == shopItemId)
            {
                return true;
            }
            return false;
        });
    }

    public IAPShopItem GetIAPShopItemByProductId(string productId)
    {
        // The product id is compared exactly and case-sensitively here. The delivery lookup in
        // onPurchaseStateChange lowercases the configured id instead.
        ShopConfigItem ship = _shopConfig.items.Find(shopItem =>
        {
            if (shopItem is IAPShopItem)
                return (shopItem as IAPShopItem).productId == productId;
            return false;
        });
        return ship as IAPShopItem;
    }

    public CommonShopItem GetCommonShopItemByItem(string item)
    {
        ShopConfigItem ship = _shopConfig.items.Find(shopItem =>
        {
            if (shopItem is CommonShopItem)
                return (shopItem as CommonShopItem).item == item;
            return false;
        });
        return ship as CommonShopItem;
    }

    /// <summary>
    /// Returns null both when no common item matches and when the match is not a WeaponShopItem.
    /// </summary>
    public WeaponShopItem GetWeaponShopItemByItem(string item)
    {
        CommonShopItem csi = GetCommonShopItemByItem( item );
        if (csi != null)
        {
            return csi as WeaponShopItem;
        }

        return null;
    }

    public ConsumableShopItem GetConsumableShopItemByItem(string item)
    {
        CommonShopItem csi = GetCommonShopItemByItem(item);
        if (csi != null)
        {
            return csi as ConsumableShopItem;
        }

        return null;
    }

    public List<ShopConfigItem> GetItemsUnlockedOnLevel(int level)
    {
        // Only CommonShopItems whose unlockLevel equals level are returned. The result is an empty
        // list when none match.
        return _shopConfig.items.FindAll(shopItem =>
        {
            if (shopItem is CommonShopItem)
            {
                var commonItem = shopItem as CommonShopItem;
                return commonItem.unlockLevel == level && commonItem.unlockLevel != null;
            }
            return false;
        });
    }

    /// <summary>
    /// Returns null for an empty slot, for an equipped item missing from the catalog, and for one
    /// that is not an InventoryShopItem.
    /// </summary>
    public InventoryShopItem GetCompareItemForSlot(PlayerData.Slots slot)
    {
        // check if slot empty
        string equippedItem = Singleton.PlayerData.GetEquippedItem(slot);
        if (equippedItem == null)
            return null;

        return GetCommonShopItemByItem(equippedItem) as InventoryShopItem;
    }

    /// <summary>
    /// Groups are searched in catalog order and matched by item id, so the first group that
    /// references the item wins.
    /// </summary>
    public ShopConfigGroup FindGroupWithItem(ShopConfigItem item)
    {
        foreach (var group in _shopConfig.groups)
        {
            var reference = group.itemRefs.Find(obj => { return obj.itemId == item.id; } );
            if (reference != null)
            {
                return group;
            }
        }

        return null;
    }

    /// <summary>
    /// Counts references rather than distinct items. An on-sale timed item that appears in two
    /// groups adds 2.
    /// </summary>
    public int GetItemsCountOnSaleWithTimer()
    {
        int counter = 0;

        foreach( ShopConfigGroup group in _shopConfig.groups ) 
        {
            foreach( ShopConfigGroup.Reference reference in group.itemRefs ) 
            {
                CommonShopItem item = reference.item as CommonShopItem;

                if( item != null && item.readyToShow && item.IsOnSale() && item.IsSaleWithTimer ) 
                {
                    counter++;
                }
            }
        }

        return counter;
    }	

    void CheckData()
    {
    }

    /// <summary>
    /// Reloads the config first, then loads each item's prefab through the per-string cache under
    /// the item id. It initializes the StoreFrontItem with the config and releases the cache entry.
    /// </summary>
    public void PreloadItemPrefabs()
    {
        ReloadConfig();

        foreach( ShopConfigItem config in _shopConfig.items ) 
        {
            GameObject prefab = Singleton.Cache.PerStringCache.Load( config.id, config.prefab );
            StoreFrontItem storeItem = prefab.GetComponent<StoreFrontItem>();
            storeItem.Init( config );

            Singleton.Cache.PerStringCache.Release( config.id );
        }
    }

    /// <summary>
    /// Only an exact match on MinLevel counts. An item that became available at a lower level than
    /// the player's current level is not returned.
    /// </summary>
    public CommonShopItem GetNewAvailableItemToNotify()
    {
        int playerLevel = Singleton.PlayerData.Level;

        foreach( ShopConfigItem item in _shopConfig.items ) 
        {
            CommonShopItem csi = item as CommonShopItem;
            if( csi != null && csi.readyToShow && csi.NotifyWhenAvailable && csi.MinLevel == playerLevel )
            {
                return csi;
            }
        }
        return null;
    }

    #region InAppPurchase

    /// <summary>
    /// Holds the item of the purchase in progress. HandleIAPFailure and onPurchaseStateChange reset
    /// it to null.
    /// </summary>
    public IAPShopItem _item;

    private List<string> processedIDs = new List<string>();


    /// <summary>
    /// Does nothing without a pending item. The popups appear only on Google builds, while
    /// OnPurchaseCanceled and the failure analytics run on every build.
    /// </summary>
    void HandleIAPFailure( bool canceled )
    {
        if( _item == null ) 
        {
            return;
        }

        if( canceled) 
        {
            if( AJavaTools.Properties.IsBuildGoogle() )
            {
                Singleton.UI.PopupManager.ShowIAPCanceledPopup();
            }

            _item.OnPurchaseCanceled();
        }
        else {
            if( AJavaTools.Properties.IsBuildGoogle() )
            {
                Singleton.UI.PopupManager.ShowIAPFailedPopup();
            }
            GameAnalytics.LogIAPFailed( _item.productId, _item.Amount, _item.currency, Singleton.PlayerData.Level, _item.defaultPrice.Value, GameAnalytics.IAPFailed.Other );
        }

        _item = null;
    }

    private void onBillingSupported(string supported)
    {
        // Boolean.Parse throws on any text other than "true" or "false", ignoring case.
        AInAppPurchase.BillingSupported = Boolean.Parse(supported);
        Debug.Log("Unity: onBillingSupported: " + supported);
    }

    private void onSubscriptionSupported(string supported)
    {
        AInAppPurchase.SubscriptionSupported = Boolean.Parse(supported);
        Debug.Log("Unity: onSubscriptionSupported: " + supported);
    }

    private void onGetUserIdResponse(string userID)
    {
        AInAppPurchase.UserID = userID;
        Debug.Log("Unity: onGetUserIdResponse: " + userID);
    }

    private void onPurchaseStateChange(string response)
    {
        // Expects at least five fields: notificationID, state, productId, type and orderId. Fewer
        // fields make the indexing throw. A notificationID already in processedIDs returns early,
        // before any confirmation.
        lock (processedIDs)
        {
            Debug.Log("Unity: onPurchaseStateChange: " + response);
            string[] strings = response.Split('|');
            string notificationID = strings[0];
            string state = strings[1];
            string productId = strings[2];
            string type = strings[3];
            string orderId = strings[4];

            if (processedIDs.Contains(notificationID))
                return;

            if( state.Equals("PURCHASED") || state.Equals("SUCCESSFUL" ) ) 
            {

                AStats.Flurry.LogEvent( "IAP_PURCHASED", new string[] {"product", productId, "device", ( AJavaTools.DeviceInfo.IsTablet() ? "tablet" : "phone" )} );
                // RequestedIAP is false when no purchase was requested before this callback, so
                // the purchase is also logged as recovered.
                if( !AInAppPurchase.RequestedIAP )
                {
                    AStats.Flurry.LogEvent( "IAP_RECOVERED", new string[] {"product", productId, "device", ( AJavaTools.DeviceInfo.IsTablet() ? "tablet" : "phone" )} );
                }

                AAds.PlayHaven.ReportResolution( productId, 1, "buy" );

                // Subscriptions are not delivered as shop items. Only product ids containing
                // "gold" also report a Tapjoy action.
                if (type.ToLower().Equals("subscription"))
                {
                    AStats.Flurry.LogEvent( "SUBSCRIPTION_PURCHASED", productId );
                    if (productId.ToLower().Contains("gold"))
                    {
                        AAds.Tapjoy.ActionComplete( AJavaTools.Properties.GetTapjoyPPASubscription() );
                    }
                }
                else
                {
                    Debug.Log("HANDLE PURCHASED: " + productId + ": " + type);
                    // With no pending item, as in a recovered purchase, the item is looked up by
                    // exact type IAPShopItem, so subclasses are skipped. The lowercased configured
                    // id is compared to the incoming id as received: a config id "Gold_Pack"
                    // matches only an incoming "gold_pack".
                    if( _item == null ) 
                    {
                        _item = (IAPShopItem)_shopConfig.items.Find( shopItem =>
                        {
                            return shopItem.GetType() == typeof(IAPShopItem) && ((IAPShopItem)shopItem).productId.ToLower() == productId;
                        });
                    }

                    if (_item != null)
                        _item.Deliver();
                    else
                        Debug.Log("HANDLE PURCHASED (not found???): " + productId + ": " + type);
                }

            }
            else if (state.Equals("CANCELED"))
            {
                AAds.PlayHaven.ReportResolution( productId, 1, "error" );
                HandleIAPFailure( true );
                Debug.Log("TODO HANDLE CANCELED BY GOOGLE: " + productId + ": " + type);
            }
            else if (state.Equals("REFUNDED"))
            {

            }
            else if (state.Equals("FAILED"))
            {
                AAds.PlayHaven.ReportResolution( productId, 1, "error" );
                HandleIAPFailure( false );
            }

            // Every state that reaches this point, including REFUNDED and unrecognized ones, is
            // confirmed and clears RequestedIAP and _item.
            AInAppPurchase.RequestedIAP = false;
            AInAppPurchase.ConfirmPurchase(notificationID);

            _item = null;
        }
    }

    private void onRequestPurchaseResponse(string response)
    {
        Debug.Log("onRequestPurchaseResponse: " + response);
        // A successful request does nothing here, because delivery happens later in
        // onPurchaseStateChange.
        if (response.Equals("RESULT_OK"))
        {

        }
        else if (response.Equals("RESULT_USER_CANCELED"))
        {
            AAds.PlayHaven.ReportResolution( string.Empty, 1, "cancel" );
            // A cancel or error clears _item through HandleIAPFailure, so a later state change has
            // to look the item up again.
            HandleIAPFailure( true );
            Debug.Log("TODO HANDLE REQUEST CANCELED BY USER");
        }
        else
        {
            AAds.PlayHaven.ReportResolution( string.Empty, 1, "error" );
            HandleIAPFailure( false );
            Debug.Log("TODO HANDLE REQUEST ERRORED OUT");
        }
    }

    private void onRestoreTransactionsResponse(string response)
    {
        Debug.Log("onRestoreTransactionsResponse: " + response);
        // Both outcomes are only logged. Restored purchases arrive through onPurchaseStateChange.
        if (response.Equals("RESULT_OK") || response.Equals("SUCCESSFUL") )
        {
            Debug.Log("TODO HANDLE RESTORE TRANSACTIONS SUCCESSFUL");
        }
        else
        {
            Debug.Log("TODO HANDLE RESTORE TRANSACTIONS FAILED");
        }
    }
    #endregion
}
