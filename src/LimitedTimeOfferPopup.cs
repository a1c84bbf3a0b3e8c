/*
 * Popup for a limited-time bundle offer, set up by Init in one of two modes. In welcome mode it
 * marks the offer as seen, sends the buy button to the store's currency group, and refreshes a
 * countdown once a second in Update. Otherwise it congratulates the player, its button just
 * closes, and the timer text is blank. Both modes show the bundle in demo mode.
 */
using System;
using UnityEngine;

public class LimitedTimeOfferPopup : UIWindow {
	public UIButton CloseButton;
	public UIButton BuyButton;
	public SpriteText MainText;
	public SpriteText TimerText;
	public ShopItemWidget ItemWidget;
	private bool _isWelcome;

	protected override void Awake() {
		base.Awake();

		GUIUtils.HookButton(CloseButton, Close);
	}

	protected override void Start() {
		base.Start();

		// Reposition close button to follow the scaling
		CloseButton.GetComponent<UIAlign>().UpdateAlignment();
	}

	public void Init(bool isWelcome, BundleShopItem item, int price) {
		// A null item leaves the popup without text and with the buy button unhooked.
		if (item == null) return;
		
		_isWelcome = isWelcome;

		if (isWelcome) {
			// The player-data flag is set as soon as the welcome version is set up, before any
			// button is pressed.
			Singleton.PlayerData.IsLimitedTimeOfferPopupShown = true;
			GUIUtils.HookButton(BuyButton, () => {
				Singleton.UI.Store.SelectCurrencyGroup();
				Close();
			});
			int price_hard = price;
			BuyButton.spriteText.Text = Zenmetor.Localization.Strings.GetString("BUY");
			// The price is formatted as hard currency, and Color.white follows it to change the
			// color of the text after it.
			MainText.Text = string.Format(Zenmetor.Localization.Strings.GetString("Complete any purchase in Bank and get {0}{1} worth of items FREE!!!"), GUIUtils.FormatHardCurrencyString(price_hard), Color.white);
		}
		else {
			GUIUtils.HookButton(BuyButton, Close);
			BuyButton.spriteText.Text = Zenmetor.Localization.Strings.GetString("OK");
			TimerText.Text = string.Empty;
			MainText.Text = Zenmetor.Localization.Strings.GetString("CONGRATULATION!\nYou have completed the purchase from the Bank and receive following items for FREE!");
		}

		ItemWidget.SetItem(item, false);

		BundleStoreFrontItemPlate bundlePlate = ItemWidget.StoreFrontItem as BundleStoreFrontItemPlate;
		if (bundlePlate != null) {
			bundlePlate.EnableDemoMode();
			// The bundle plate is shifted 20 units along x after demo mode is enabled.
			bundlePlate.transform.Translate(20f, 0, 0);
		}
	}

	private void Update() {
		// Only in welcome mode, and only when Util.DoRarely allows it for the "update_lto" key
		// with 1.0f; the countdown is left unchanged once the offer stops running.
		if (_isWelcome && Util.DoRarely(this, "update_lto", 1.0f)) {
			if (!Singleton.ShopData.LimitedTimeOffer.IsRunning()) return;
			TimeSpan timeLeft = Singleton.ShopData.LimitedTimeOffer.GetTimeLeft();
			// Whole hours come from TotalHours, so 26 h 5 m 9 s left is shown as "26:05:09" rather
			// than rolling over into days.
			this.TimerText.Text = string.Format(Zenmetor.Localization.Strings.GetString("Offer ends in: {0}{1}"), Color.red, string.Format("{0:00}:{1:00}:{2:00}", (int)timeLeft.TotalHours, timeLeft.Minutes, timeLeft.Seconds));
		}
	}
}
