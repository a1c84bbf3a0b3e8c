// Shop and money: store purchases, equipping, in-app purchases, the mercenary offer and the limited-time offer and
// special hunt.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test boots the game with GameHarness, adjusts the player's balances, drives the store and
/// popups with taps and frame runs, and then asserts on PlayerData and on which widgets are active.
/// </summary>
public class ShopTests
{
	// A finger's tap as the GUI add-on reports it: press, then tap.
	// Opens the store (UI.Store creates it) on one group and lets it start.
	static StoreScreen OpenStore(string group)
	{
		StoreScreen store = Singleton.UI.Store;
		// The store is given two frames before a group is selected, and two more afterwards so the
		// group's plates exist when Plate searches for them.
		Engine.RunFrames(2);
		store.SelectGroup(group);
		Engine.RunFrames(2);
		return store;
	}

	/// <summary>
	/// Looks through every plate of type T under the store and returns the first whose shop item id
	/// matches, or null if there is none.
	/// </summary>
	static T Plate<T>(StoreScreen store, string shopItemId) where T : CommonStoreFrontItemPlate
	{
		foreach (T plate in store.GetComponentsInChildren<T>())
			if (plate.ShopItem.id == shopItemId)
				return plate;
		return null;
	}

	static T Opened<T>() where T : UIWindow
	{
		// Returns the first opened window of type T, or null when none is open, which is how the
		// tests assert that a window has closed.
		return Singleton.UI.OpenedWindows.Find(w => w is T && w != null) as T;
	}

	static List<PopupControl> InfoPopups()
	{
		// Copies every PopupControl in the scene into a List so that tests can use Find and
		// predicate-based Assert.Contains on it.
		return new List<PopupControl>(Util.FindObjectsOfType<PopupControl>());
	}

	[Fact]
	public void BuyingWeaponForSoftAndConsumableForHardCurrency()
	{
		GameHarness.Boot();
		PlayerData player = Singleton.PlayerData;
		// The 1000 soft currency makes the 800 shotgun affordable whatever the starting balance.
		// Balances are read afterwards, so the assertions below check deltas.
		player.ChangeSoftCurrency(1000, null, "test");
		int soft = player.SoftCurrency;
		int hard = player.HardCurrency;

		StoreScreen store = OpenStore("shotgun");
		WeaponStoreFrontItemPlate shotgun = Plate<WeaponStoreFrontItemPlate>(store, "Shotgun1");
		GameHarness.Tap(shotgun.BuyButton);
		Engine.RunFrames(1);

		// The purchase charges 800, grants the weapon and equips it into the shotgun slot, and the
		// plate swaps its Buy button for Equipped.
		Assert.Equal(soft - 800, player.SoftCurrency);
		Assert.True(player.HasWeapon("Shotgun1"));
		Assert.Equal("Shotgun1", player.GetEquippedItem(PlayerData.Slots.shotgun));
		Assert.True(shotgun.EquippedButton.gameObject.activeSelf);
		Assert.False(shotgun.BuyButton.gameObject.activeSelf);

		store.SelectGroup("consumables");
		Engine.RunFrames(2);
		ConsumableStoreFrontItemPlate boost = Plate<ConsumableStoreFrontItemPlate>(store, "DamageBoost");
		GameHarness.Tap(boost.BuyButton);
		Engine.RunFrames(1);

		// The boost is paid in hard currency at 2, and its power text ends with the owned count,
		// which is 1 after this first purchase.
		Assert.Equal(hard - 2, player.HardCurrency);
		Assert.Equal(1, player.GetConsumableCount("DamageBoost"));
		Assert.EndsWith("1", boost.PowerText.Text);
		// Both balances covered their prices, so no shortfall window opened.
		Assert.Null(Opened<NotEnoughMoneyWindow>());
	}

	[Fact]
	public void NotEnoughMoneyOpensWindowOfCoveringPacksAndBuysOnceMoneyArrives()
	{
		GameHarness.Boot();
		PlayerData player = Singleton.PlayerData;
		// Changing by 1 minus the balance leaves exactly 1. For example, 7 changes by -6 to give
		// 1. With the Defibrillator at 3, the shortfall is 2.
		player.ChangeHardCurrency(1 - player.HardCurrency, null, "test");
		int defibs = player.GetConsumableCount("Defibrillator");

		StoreScreen store = OpenStore("consumables");
		GameHarness.Tap(Plate<ConsumableStoreFrontItemPlate>(store, "Defibrillator").BuyButton);
		Engine.RunFrames(2);

		NotEnoughMoneyWindow window = Opened<NotEnoughMoneyWindow>();
		Assert.NotNull(window);
		Assert.Equal(1, player.HardCurrency);
		Assert.Equal(defibs, player.GetConsumableCount("Defibrillator"));
		// The title names the missing amount, 2 hard, in the same price format the store uses.
		Assert.Contains(GUIUtils.GetPriceStringForCurrency(2, "hard"), window.Title.Text);
		// Only hard-currency packs that cover the shortfall of 2, smallest first.
		IAPBuyButton[] packs = window.IAPContainer.GetComponentsInChildren<IAPBuyButton>();
		Assert.Equal(new[] { "GoldPack1", "GoldPack2" }, System.Array.ConvertAll(packs, p => p.ShopItem.id));
		// Each pack's price text shows its shop item's price string.
		Assert.Equal(packs[0].ShopItem.GetPriceAsString(), packs[0].PriceText.Text);

		// The pack's purchase is reported by the store: the window closes and buys the item.
		GameHarness.Tap(packs[0].BuyButton);
		// The tap alone delivers nothing. TestReportPurchase stands in for the store confirming
		// the product id.
		AInAppPurchase.TestReportPurchase(packs[0].ShopItem.productId);
		Engine.RunFrames(2);

		Assert.Null(Opened<NotEnoughMoneyWindow>());
		// 1 to start, plus 10 from GoldPack1, minus 3 for the Defibrillator, which is bought
		// automatically once the money arrives.
		Assert.Equal(1 + 10 - 3, player.HardCurrency);
		Assert.Equal(defibs + 1, player.GetConsumableCount("Defibrillator"));
	}

	[Fact]
	public void SaleFromStoresOverrideChargesSalePriceUntilItsTimerEnds()
	{
		GameHarness.Boot();
		PlayerData player = Singleton.PlayerData;
		player.ChangeSoftCurrency(1000, null, "test");
		int soft = player.SoftCurrency;

		StoreScreen store = OpenStore("consumables");
		ConsumableStoreFrontItemPlate beacons = Plate<ConsumableStoreFrontItemPlate>(store, "GrenadeBeaconX3");
		// The sale shows a badge and the old price of 250, while the purchase below is charged at
		// the sale price of 200.
		Assert.NotNull(beacons.GetComponentInChildren<ShopItemSaleBadge>());
		Assert.Equal(GUIUtils.GetPriceStringForCurrency(250, "soft"), beacons.SaleOldPriceText.Text);
		GameHarness.Tap(beacons.BuyButton);

		Assert.Equal(soft - 200, player.SoftCurrency);
		// The exact count of 3 assumes the booted player held no GrenadeBeacon, since the pack
		// grants three.
		Assert.Equal(3, player.GetConsumableCount("GrenadeBeacon"));

		// Making the sale timed and setting its end one second in the past expires it. One frame
		// later, Price returns to 250 and the old price text is hidden.
		beacons.ShopItem.isSaleWithTimer = true;
		beacons.ShopItem.overrideEndTime = System.DateTime.UtcNow.AddSeconds(-1);
		Engine.RunFrames(1);
		Assert.Equal(250, beacons.ShopItem.Price);
		Assert.False(beacons.SaleOldPriceText.gameObject.activeSelf);
	}

	[Fact]
	public void BundleWithOwnedItemsIsBoughtOnlyAfterConfirming()
	{
		GameHarness.Boot();
		PlayerData player = Singleton.PlayerData;
		// Owning Shotgun3 puts an owned item in StarterBundle. The extra 20 hard covers the
		// bundle's price of 15.
		player.AddWeapon("Shotgun3");
		player.ChangeHardCurrency(20, null, "test");
		int hard = player.HardCurrency;
		int grenades = player.GetConsumableCount("GrenadeExplosive");

		// The store hides a bundle whose only weapon is owned; other screens still offer it.
		((BundleShopItem)Singleton.ShopData.GetShopItem("StarterBundle")).Purchase();
		Engine.RunFrames(1);
		// Purchase first opens a confirmation popup mentioning "already own" and charges nothing
		// until it is answered.
		PopupControl confirm = InfoPopups().Find(p => p._msgLabel.Text.Contains("already own"));
		Assert.Equal(hard, player.HardCurrency);

		// The confirming button is found by its "Yes" label among the popup's buttons.
		UIButton yes = System.Array.Find(confirm.ButtonLayout.GetComponentsInChildren<UIButton>(), b => b.Text == "Yes");
		GameHarness.Tap(yes);
		Engine.RunFrames(1);

		// Confirming charges 15, grants the bundle's 2 explosive grenades and closes the popup.
		Assert.Equal(hard - 15, player.HardCurrency);
		Assert.Equal(grenades + 2, player.GetConsumableCount("GrenadeExplosive"));
		Assert.Null(Opened<PopupControl>());
	}

	[Fact]
	public void EquippingOwnedWeaponFromStoreIsSaved()
	{
		GameHarness.Boot();
		PlayerData player = Singleton.PlayerData;
		// Magnum1 is owned without being bought, so its plate offers Equip instead of Buy.
		player.AddWeapon("Magnum1");

		StoreScreen store = OpenStore("handgun");
		WeaponStoreFrontItemPlate magnum = Plate<WeaponStoreFrontItemPlate>(store, "Magnum1");
		WeaponStoreFrontItemPlate uzi = Plate<WeaponStoreFrontItemPlate>(store, "Uzi1");
		Assert.True(magnum.EquipButton.gameObject.activeSelf);
		int soft = player.SoftCurrency;

		GameHarness.Tap(magnum.EquipButton);
		Engine.RunFrames(1);

		Assert.Equal("Magnum1", player.GetEquippedItem(PlayerData.Slots.handgun));
		// Equipping is free. Uzi1, the previously equipped handgun, goes back to offering Equip.
		Assert.Equal(soft, player.SoftCurrency);
		Assert.True(magnum.EquippedButton.gameObject.activeSelf);
		Assert.True(uzi.EquipButton.gameObject.activeSelf);

		// A weapon the player does not own is never equipped.
		((InventoryShopItem)Singleton.ShopData.GetShopItem("Shotgun3")).Equip();
		Assert.NotEqual("Shotgun3", player.GetEquippedItem(PlayerData.Slots.shotgun));

		// The save is written before Restart, so the reloaded PlayerData is what shows Magnum1
		// still equipped in the handgun slot.
		player.ForceSave();
		GameHarness.Restart();
		Assert.Equal("Magnum1", Singleton.PlayerData.GetEquippedItem(PlayerData.Slots.handgun));
	}

	[Fact]
	public void InAppPurchaseIsAnsweredUnpaidAndAReportedPurchaseIsDeliveredOnce()
	{
		GameHarness.Boot();
		PlayerData player = Singleton.PlayerData;
		int hard = player.HardCurrency;

		StoreScreen store = OpenStore("currency");
		IAPStoreFrontItemPlate pack = null;
		foreach (IAPStoreFrontItemPlate p in store.GetComponentsInChildren<IAPStoreFrontItemPlate>())
			if (p.ShopItem.id == "GoldPack1")
				pack = p;
		GameHarness.Tap(pack.BuyButton);
		// Within the harness the purchase is answered as unpaid. After 30 frames there is no
		// currency and no delivery, the buy window is closed, the pending item is cleared and a
		// "cancelled" popup is shown.
		Engine.RunFrames(30);

		Assert.Equal(hard, player.HardCurrency);
		Assert.False(pack.ShopItem.Delivered);
		Assert.Null(Opened<IAPBuyWindow>());
		Assert.Null(Singleton.ShopData._item);
		Assert.Contains(InfoPopups(), p => p._msgLabel.Text.Contains("cancelled"));

		// A later report of the pack's product id still delivers it: 10 hard, Delivered set, and a
		// success popup.
		AInAppPurchase.TestReportPurchase("gold_pack_1");
		Engine.RunFrames(30);

		Assert.Equal(hard + 10, player.HardCurrency);
		Assert.True(pack.ShopItem.Delivered);
		Assert.Contains(InfoPopups(), p => p._msgLabel.Text.Contains("successfully purchased"));

		// After a restart the balance is still exactly 10 higher, so the purchase was not
		// delivered again.
		GameHarness.Restart();
		Assert.Equal(hard + 10, Singleton.PlayerData.HardCurrency);
	}

	// ArenaWaves.SuggestMerc as a wave start calls it, with no mercenary templates in the level.
	static MercenaryHiringPopup SuggestMerc()
	{
		ArenaWaves arena = new GameObject("Arena").AddComponent<ArenaWaves>();
		// Both the field and the method are non-public, hence the reflection. The field is set
		// before the invoke so that the call sees the empty list.
		typeof(ArenaWaves).GetField("mercenaries", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(arena, new List<Survivor>());
		typeof(ArenaWaves).GetMethod("SuggestMerc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(arena, null);
		Engine.RunFrames(2);
		return Opened<MercenaryHiringPopup>();
	}

	[Fact]
	public void HiringMercenaryChargesHardCurrencyAndUsesTheHire()
	{
		GameHarness.Boot();
		PlayerData player = Singleton.PlayerData;
		int hard = player.HardCurrency;

		MercenaryHiringPopup popup = SuggestMerc();
		// The Yes label ends with the hire's cost, 2 hard.
		Assert.EndsWith("(^2)", popup.YesButtonLabel.Text);
		GameHarness.Tap(popup.YesButton);
		Engine.RunFrames(2);

		Assert.Equal(hard - 2, player.HardCurrency);
		// Hiring buys the Mercenary consumable and uses it at once, so none remains in stock.
		Assert.Equal(0, player.GetConsumableCount("Mercenary"));
		Assert.Null(Opened<MercenaryHiringPopup>());
	}

	[Fact]
	public void DecliningMercenaryLeavesLaterMercenaryPurchasesUnused()
	{
		GameHarness.Boot();
		PlayerData player = Singleton.PlayerData;

		GameHarness.Tap(SuggestMerc().NoButton);
		Engine.RunFrames(2);
		Assert.Null(Opened<MercenaryHiringPopup>());

		((CommonShopItem)Singleton.ShopData.GetShopItem("Mercenary")).Purchase();
		// After a decline, a Mercenary bought later stays in stock as 1 instead of being used.
		Assert.Equal(1, player.GetConsumableCount("Mercenary"));
	}

	// From minXP the map starts the offer and shows its countdown, whose tap opens the offer.
	[Fact]
	public void LimitedTimeOfferRunsFromMinXPAndAnyInAppPurchaseGrantsItsBundleOnce()
	{
		GameHarness.Boot();
		Singleton.Tutorial.Finish();
		MapWindow map = MapTests.LaunchToMap();
		OffersConfig.LimitedTimeOffer offer = Singleton.ShopData.LimitedTimeOffer;
		LimitedTimeOfferIndicator countdown = map.GetComponentInChildren<LimitedTimeOfferIndicator>();
		// Below minXP the offer is not running and its countdown is hidden.
		Assert.False(offer.IsRunning());
		Assert.False(countdown.Root.activeSelf);

		PlayerData player = Singleton.PlayerData;
		player.XP = offer.minXP;
		player.LevelUpState = (int)LevelUpStates.None; // its level-up popup seen
		// Returning to the map rebuilds it, so the indicator is fetched again. The 40 frames give
		// the map time to start the offer.
		countdown = MapTests.ReturnToMap().GetComponentInChildren<LimitedTimeOfferIndicator>();
		Engine.RunFrames(40);
		Assert.True(offer.IsRunning());
		Assert.True(countdown.Root.activeSelf);
		// A fresh offer counts down from its hours minus one. For example, 24 hours shows a timer
		// starting with "23:59:".
		Assert.StartsWith((offer.hours - 1) + ":59:", countdown.TimerText.Text);

		GameHarness.Tap(countdown.OpenButton);
		Engine.RunFrames(40);
		LimitedTimeOfferPopup welcome = Opened<LimitedTimeOfferPopup>();
		Assert.True(player.IsLimitedTimeOfferPopupShown);
		Assert.Contains((offer.hours - 1) + ":59:", welcome.TimerText.Text);
		GameHarness.Tap(welcome.BuyButton);
		Engine.RunFrames(2);
		// Buy in the offer popup closes it and switches the store to its currency group.
		Assert.Equal("currency", Singleton.UI.Store._currentGroup);
		Assert.Null(Opened<LimitedTimeOfferPopup>());

		int medkits = player.GetConsumableCount("MedkitLarge");
		// Reporting an in-app purchase grants the bundle (Shotgun3 and 3 large medkits), marks the
		// offer received, stops it and opens its popup again.
		AInAppPurchase.TestReportPurchase("cash_pack_1");
		Engine.RunFrames(2);

		Assert.True(player.HasWeapon("Shotgun3"));
		Assert.Equal(medkits + 3, player.GetConsumableCount("MedkitLarge"));
		Assert.True(player.IsLimitedTimeOfferReceived);
		Assert.False(offer.IsRunning());
		Assert.NotNull(Opened<LimitedTimeOfferPopup>());

		// A second report, followed by a relaunch, grants no more medkits and does not restart the
		// offer.
		AInAppPurchase.TestReportPurchase("cash_pack_1");
		MapTests.LaunchToMap();
		Assert.Equal(medkits + 3, Singleton.PlayerData.GetConsumableCount("MedkitLarge"));
		Assert.False(offer.IsRunning());
	}

	// From minXP the map places the hunt on a location, whose briefing starts it; once its weapon is owned the
	// location goes.
	[Fact]
	public void SpecialHuntStartsStopsAndItsPopupStartsTheMission()
	{
		GameHarness.Boot();
		Singleton.Tutorial.Finish();
		OffersConfig.SpecialHunt hunt = Singleton.ShopData.SpecialHunt;
		// XP is raised before the map loads so that the first load places the hunt.
		Singleton.PlayerData.XP = hunt.minXP;
		Singleton.PlayerData.LevelUpState = (int)LevelUpStates.None; // its level-up popup seen
		MapTests.LaunchToMap();
		PlayerData player = Singleton.PlayerData;
		Assert.False(player.IsSpecialHuntReceived);
		MapLocation spot = HuntLocation();
		Assert.NotNull(spot);

		GameHarness.Tap(spot.Button.GetComponent<UIButton>());
		Engine.RunFrames(2);
		SpecialHuntPopup popup = Opened<SpecialHuntPopup>();
		Assert.Contains("XP", popup.RewardXP.Text);
		// The popup shows the hunt's sale weapon in a weapon plate, with Equipped active and Buy
		// hidden.
		WeaponStoreFrontItemPlate weapon = (WeaponStoreFrontItemPlate)popup.WeaponWidget.StoreFrontItem;
		Assert.Equal(hunt.saleWeapon, weapon.ShopItem.id);
		Assert.True(weapon.EquippedButton.gameObject.activeSelf);
		Assert.False(weapon.BuyButton.gameObject.activeSelf);

		GameHarness.Tap(popup.StartButton);
		// Start points the loader at the hunt mission's scene.
		Assert.Equal(Singleton.GameData.Missions[hunt.missionIndex].Scene, Singleton.Loader.LevelToLoad.sceneName);

		player.AddWeapon(hunt.saleWeapon);
		// The location's name is taken before relaunching because spot belongs to the map being
		// replaced.
		string location = spot.name;
		MapTests.LaunchToMap();
		Assert.True(Singleton.PlayerData.IsSpecialHuntReceived);
		Assert.False(Singleton.PlayerData.HasMission(hunt.missionIndex));
		// Once the weapon is owned, a relaunch marks the hunt received, holds no hunt mission and
		// removes its location.
		Assert.Null(MapTests.Location(MapNarrative.Instance, location));
	}

	static MapLocation HuntLocation()
	{
		// Returns the first map location whose mission index is the hunt's, or null if none
		// matches.
		foreach (MapLocation location in MapNarrative.Instance.GetComponentsInChildren<MapLocation>())
			if (location.MissionIndex == Singleton.ShopData.SpecialHunt.missionIndex)
				return location;
		return null;
	}
}
