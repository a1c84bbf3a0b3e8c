/*
 * Offers one shop item after a mission. That is a medkit or beacon grenade pack when the player
 * has none, or a hard-currency weapon after repeated failures. ShouldBeShown runs the same
 * recommendation as Init, so callers can skip the popup when nothing applies. SimulateSale writes
 * sale fields into the shop item itself, and Deactivate reloads the shop config to drop them.
 * CompleteInit picks the texts and PopupType, and Update closes the popup once the offered
 * consumable is owned or the offered equipment is equipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using static AJavaTools;
using Zenmetor.Localization;

public class ProposalAfterDeathPopup : UIWindow
{
    private const string MedkitToRecommend = "MedkitLargeX3";
    private const string GrenadeToRecommend = "GrenadeBeaconX3";
    /// <summary>
    /// Percent discount that the parameterless Init applies after more than two failed missions in
    /// a row.
    /// </summary>
    private const int SalesDiscount = 50;

    public enum ProposalType
    {
        Unknown,
        SpecialOffer,
        TooDifficult,
        ConsumablesOffer
    }

    public UIButton CloseButton;
    public SpriteText DifficultText;
    public SpriteText BuyBetterWeaponText;
    public ShopItemWidget ItemWidget;

    private bool _salesSimulated;
    private ProposalType _popupType;
    
        #region MonoBehaviour methods

    protected override void Awake()
    {
        base.Awake();

        GUIUtils.HookButton(CloseButton, delegate
                                             {
            Close();

        });
    }

    protected override void Start()
    {
        base.Start();
        CloseButton.GetComponent<UIAlign>().UpdateAlignment();
    }

  

    #endregion

    public static bool ShouldBeShown()
    {
        return GetRecommendedItem() != null;
    }

    public void Init(string itemName, int discountPercents)
    {
        // The item is cast to WeaponShopItem, so a name that is not a weapon yields null, and the
        // popup then destroys itself without filling any text.
        ShopConfigItem item = Singleton.ShopData.GetShopItem(itemName) as WeaponShopItem;
        if (item != null && item is CommonShopItem)
        {
            SimulateSale(item as CommonShopItem, discountPercents);
        }

        if (item == null)
        {
            Destroy(gameObject);
            return;
        }

        CompleteInit(item);
    }

    public void Init()
    {
        ShopConfigItem item = GetRecommendedItem();
        int failedMissionsInRow = Singleton.PlayerData.PlayerStatistics.NumMissionsFailedInRow;

        // The sale starts only from the third failure in a row; with fewer failures the item keeps
        // its normal price.
        if (item != null && item is CommonShopItem && failedMissionsInRow > 2)
        {
            SimulateSale(item as CommonShopItem, SalesDiscount);
        }

        CompleteInit(item);
    }

    /// <summary>
    /// The on-sale test comes first, so a simulated sale shows the special-offer texts even for a
    /// consumable. A null item fails every type test and gets the too-difficult texts.
    /// </summary>
    private void CompleteInit(ShopConfigItem item)
    {
        ItemWidget.SetItem(item);

        if (item is CommonShopItem && (item as CommonShopItem).IsOnSale())
        {
            DifficultText.Text = Strings.GetString("SPECIAL OFFER FIREPOWER!");
            BuyBetterWeaponText.Text = Strings.GetString("On sale just for you!");
            _popupType = ProposalType.SpecialOffer;
        }
        else if (item is ConsumableShopItem)
        {
            if (item.id == MedkitToRecommend)
            {
                if (Singleton.PlayerData.PlayerStatistics.LastPlayedMissionWasCompletedWithLowHP)
                    DifficultText.Text = Strings.GetString("ALMOST GOT YOU!");
                else
                    DifficultText.Text = Strings.GetString("BUY MORE MEDKITS!");
                BuyBetterWeaponText.Text = Strings.GetString("You have run out of medkits. Replenish your supply.");
            }
            else
            {
                DifficultText.Text = Strings.GetString("COME EQUIPPED!");
                BuyBetterWeaponText.Text = Strings.GetString("Get yourself some long life insurance! Buy beacon grenade now!");
            }
            _popupType = ProposalType.ConsumablesOffer;
        }
        else
        {
            DifficultText.Text = Strings.GetString("TOO DIFFICULT?!");
            BuyBetterWeaponText.Text = Strings.GetString("Use better equipment to deal with greater challenge.");
            _popupType = ProposalType.TooDifficult;
        }
    }

    /// <summary>
    /// Returns null unless both consumables exist in the shop. After a completed mission, at level
    /// 4 or higher with an odd completed-mission count, it offers the medkit if none is owned,
    /// otherwise the beacon if none is owned. After one failure in a row it offers a missing
    /// medkit, and after two or more it offers a weapon. For example, 5 completed missions at level
    /// 4 with no medkits yields the medkit.
    /// </summary>
    private static ShopConfigItem GetRecommendedItem()
    {
        bool missionWasCompleted = Singleton.PlayerData.PlayerStatistics.LastPlayedMissionWasCompleted;
        int failedMissionsInRow = Singleton.PlayerData.PlayerStatistics.NumMissionsFailedInRow;

        ConsumableShopItem medkit = Singleton.ShopData.GetShopItem(MedkitToRecommend) as ConsumableShopItem;
        ConsumableShopItem beacon = Singleton.ShopData.GetShopItem(GrenadeToRecommend) as ConsumableShopItem;

		if(medkit == null || beacon == null){
			return null;
		}
		
		if (missionWasCompleted)
		{
            if (Singleton.PlayerData.Level >= 4 &&
                    Singleton.PlayerData.PlayerStatistics.NumMissionsCompleted % 2 == 1)
			{

				if (medkit.GetCountInPlayersInventory() == 0)
				{
					return medkit;
				}
				if (beacon.GetCountInPlayersInventory() == 0)
				{
					return beacon;
				}
			}
		}
		else
		{
			if (failedMissionsInRow == 1)
			{
				if (medkit.GetCountInPlayersInventory() == 0)
				{
					return medkit;
				}
			}
			if (failedMissionsInRow >= 2)
			{
				return GetCheapestAvailableHCWeaponFromTypes(new List<PlayerData.Slots>(new[]
				                                                                        	{
				                                                                        		PlayerData.Slots.assault,
				                                                                        		PlayerData.Slots.shotgun,
				                                                                        		PlayerData.Slots.handgun,
				                                                                        		PlayerData.Slots.exotic,
				                                                                        	}));
			}
		}
		
		return null;
    }

    /// <summary>
    /// Shuffling the caller's list in place makes the first slot tried random. The first slot that
    /// yields a weapon wins.
    /// </summary>
    private static ShopConfigItem GetCheapestAvailableHCWeaponFromTypes(List<PlayerData.Slots> types)
    {
        Util.Shuffle(types);
        while (types.Count > 0)
        {
            var weapon = GetCheapestAvailableHCWeaponOfType(types[0]);
            if (weapon != null)
            {
                return weapon;
            }

            types.RemoveAt(0);
        }
        return null;
    }

    private static WeaponShopItem GetCheapestAvailableHCWeaponOfType(PlayerData.Slots slot)
    {
        WeaponShopItem result = null;
        int minCost = Int32.MaxValue;
        // The threshold starts at twice the hard-currency balance plus one. It then rises to the
        // highest base price among this slot's hard-currency weapons already available. With 10
        // held and one available weapon at 40, the threshold becomes 40.
        int maxCost = Mathf.RoundToInt((Singleton.PlayerData.HardCurrency / 0.5f + 1));
        foreach (var item in Singleton.ShopData.shopConfig.items)
        {
            var weapon = item as WeaponShopItem;
            if (weapon != null && weapon.slot == slot && weapon.currency == "hard" && weapon.IsAvailableForEquipment())
            {
                maxCost = Math.Max(weapon.BasePrice, maxCost);
            }
        }
        foreach (var item in Singleton.ShopData.shopConfig.items)
        {
            var weapon = item as WeaponShopItem;
            // Among weapons not yet available and marked ready to show, the cheapest one priced
            // strictly above the threshold is chosen. With a threshold of 40 and prices 35, 50 and
            // 80, the 50 one is picked.
            if (weapon != null && weapon.slot == slot && weapon.currency == "hard" && !weapon.IsAvailableForEquipment() && weapon.readyToShow)
            {
                if (weapon.BasePrice > maxCost && weapon.BasePrice < minCost)
                {
                    result = weapon;
                    minCost = weapon.BasePrice;
                }
            }
        }

        

        return result;
    }

    public void SimulateSale(CommonShopItem item, int discount)
    {
        item.isSale = true;
        item.saleDiscount = discount;
        item.isSaleWithTimer = false;
        // The cast truncates the price. A base price of 120 at 50% gives 60, while 99 at 50% gives
        // 49.
        item.salePrice = (int)(item.BasePrice * 0.01f * (100 - discount));
        _salesSimulated = true;
    }

    /// <summary>
    /// The config is reloaded only if this popup simulated a sale, and only while the singleton
    /// still exists.
    /// </summary>
    protected override void Deactivate()
    {
        if (_salesSimulated && Singleton.Exists())
        {
            Singleton.ShopData.ReloadConfig();
        }

        base.Deactivate();
    }

    private void Update()
    {
        if (!Hidden)
        {
            // The popup closes as soon as the offer is met: the offered consumable is now in the
            // inventory, or the offered inventory item is now equipped.
            bool close = false;
            if (ItemWidget.StoreFrontItem is ConsumableStoreFrontItemPlate &&
                ((ItemWidget.StoreFrontItem as ConsumableStoreFrontItemPlate).ShopItem as ConsumableShopItem).GetCountInPlayersInventory() > 0)
            {
                close = true;
            }
            else if (ItemWidget.StoreFrontItem is InventoryStoreFrontItemPlate &&
                ((ItemWidget.StoreFrontItem as InventoryStoreFrontItemPlate).ShopItem as InventoryShopItem).IsEquipped())
            {
                close = true;
            }

            if (close)
            {
                Close();
            }
        }
    }

    #region Properties

    /// <summary>
    /// The text set chosen by CompleteInit; it stays Unknown until CompleteInit runs.
    /// </summary>
    public ProposalType PopupType
    {
        get
        {
            return _popupType;
        }
    }

    #endregion
}
