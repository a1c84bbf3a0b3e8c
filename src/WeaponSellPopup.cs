/*
 * Popup that recommends three weapons (good, better, best) laid out in a grid, optionally with
 * simulated discounts, and closes itself once the player owns any of them. Init sets the texts,
 * sizes the text background, lays out the widgets and resolves the three shop items. SimulateSale
 * must come after Init because it writes to those items. Update polls ownership while the popup is
 * on top, and closing after a purchase selects a mission on the stored location. When sales were
 * simulated, the shop config is reloaded as the popup deactivates.
 */
using UnityEngine;
using Zenmetor.GUICore;
using Zenmetor.Localization;

public class WeaponSellPopup : UIWindow
{
	private const float topOffset = 19f;
	private const int moneyBackWidth = 120;
	private const int moneyBackHeight = 12;
	
	public UIExpandSprite Back;
	public UIExpandSprite BackMoney;
	
	public ShopItemWidget RecWeapon1Widget;
	public ShopItemWidget RecWeapon2Widget;
	public ShopItemWidget RecWeapon3Widget;

	public SpriteText TitleText;
	public UIButton CloseButton;
	public SpriteText MainText;
	
	CommonShopItem _goodWeapon;
	CommonShopItem _betterWeapon;
	CommonShopItem _bestWeapon;
	
	bool _salesSimulated;
	
	MapLocation _location;
	
	protected override void Awake()
	{
		_position = new Vector2(0, -9.5f);
		base.Awake();
	}
	
	protected override void Start()
	{
		base.Start();
		
		// Closes any open mission info popup so this one replaces it.
		MissionInfoPopup popup = Singleton.UI.OpenedWindows.Find(w => w is MissionInfoPopup) as MissionInfoPopup;
		if (popup)
		{
			popup.Close();
		}

		Back.SetSize(GUIUtils.ScreenWidth(), GUIUtils.ScreenHeight() - topOffset);
	}

	public void Init(MapLocation location, string title, string text, string goodWeapon, string betterWeapon, string bestWeapon, bool canClose)
	{
		_location = location;
		
		TitleText.Text = title;
		MainText.Text = text;
		
		// Sizes the money background to the text: 10 units wider than the text and half a line
		// taller than its displayed lines. For example, 3 lines with a span of 8 give a height of
		// 28.
		BackMoney.SetSize(MainText.TotalWidth + 10, MainText.LineSpan * (MainText.GetDisplayLineCount() + 0.5f));

		CloseButton.gameObject.SetActiveRecursively(canClose);

		if (canClose)
		{
			GUIUtils.HookButton(CloseButton, () => Close(false));
		}

		GameObject gridObject = new GameObject ("Weapons");
        UIGridLayout grid = gridObject.AddComponent<UIGridLayout>();
        grid.Width = GUIUtils.ScreenWidth();
        grid.Height = 1;
        
        RecWeapon1Widget.SetWeaponInfoItem(goodWeapon, null);
        // The better and best weapons are both compared against the good weapon.
        RecWeapon2Widget.SetWeaponInfoItem(betterWeapon, goodWeapon);
		RecWeapon3Widget.SetWeaponInfoItem(bestWeapon, goodWeapon);
		
        grid.AddItem(RecWeapon1Widget.gameObject, 0, 0);
        grid.AddItem(RecWeapon2Widget.gameObject, 1, 0);
		grid.AddItem(RecWeapon3Widget.gameObject, 2, 0);        
        
        gridObject.transform.parent = transform;
        gridObject.transform.localPosition = new Vector3(0, -15, -5);

		_goodWeapon   = Singleton.ShopData.GetShopItem(goodWeapon)   as CommonShopItem;
		_betterWeapon = Singleton.ShopData.GetShopItem(betterWeapon) as CommonShopItem;
		_bestWeapon   = Singleton.ShopData.GetShopItem(bestWeapon)   as CommonShopItem;
	}
	
	public void SimulateSale(int discount1, int discount2, int discount3)
	{
		if (discount1 > 0)
		{
			_goodWeapon.isSale = true;
			_goodWeapon.saleDiscount = discount1;
			_goodWeapon.isSaleWithTimer = false;
			// The discount is a percentage: a base price of 1000 at 25 gives 1000*0.01*75 = 750. A
			// zero or negative discount leaves the item unchanged.
			_goodWeapon.salePrice = Mathf.RoundToInt(_goodWeapon.BasePrice * 0.01f * (100 - discount1));
		}

		if (discount2 > 0)
		{
			_betterWeapon.isSale = true;
			_betterWeapon.saleDiscount = discount2;
			_betterWeapon.isSaleWithTimer = false;
			_betterWeapon.salePrice = Mathf.RoundToInt(_betterWeapon.BasePrice * 0.01f * (100 - discount2));
		}
		
		if (discount3 > 0)
		{
			_bestWeapon.isSale = true;
			_bestWeapon.saleDiscount = discount3;
			_bestWeapon.isSaleWithTimer = false;
			_bestWeapon.salePrice = Mathf.RoundToInt(_bestWeapon.BasePrice * 0.01f * (100 - discount3));
		}
		
		_salesSimulated = true;
	}
	
	int _updatesTopmost;
	
	void Update()
	{
		bool topmost = IsTopmost();
		if (topmost)
		{
			_updatesTopmost++;
		}
		else
		{
			_updatesTopmost = 0;
		}
		
		// Ownership is checked only from the third consecutive frame on top. It is checked in
		// good, better, best order, so the first owned weapon decides which tutorial step is
		// logged.
		if (topmost && _updatesTopmost > 2)
		{
			//check if weapon is bought if/when player returns to the window
			bool isShotgunGun = (_goodWeapon as InventoryShopItem).Slot == PlayerData.Slots.shotgun;
			
			if (Singleton.PlayerData.HasWeapon(_goodWeapon.item))
			{
				if (isShotgunGun)
				{
					GameAnalytics.LogTutorialStepCompleted(Tutorial.AnalyticEvents.Buy_Shotgun_1);
				}
				Close(true);
			}
			else if (Singleton.PlayerData.HasWeapon(_betterWeapon.item))
			{
				if (isShotgunGun)
				{
					GameAnalytics.LogTutorialStepCompleted(Tutorial.AnalyticEvents.Buy_Shotgun_2);
				}
				Close(true);
			}
			else if (Singleton.PlayerData.HasWeapon(_bestWeapon.item))
			{
				if (isShotgunGun)
				{
					GameAnalytics.LogTutorialStepCompleted(Tutorial.AnalyticEvents.Buy_Shotgun_3);
				}
				Close(true);
			}
		}
	}
	
	public void Close(bool weaponWasSold)
	{
		// Only a close after a purchase, with a location set, selects that location's mission.
		if (weaponWasSold && _location != null)
		{
			_location.SelectMission();
		}
		
		Close();
	}
	
	protected override void Deactivate()
	{
		if (_salesSimulated)
		{
			Singleton.ShopData.ReloadConfig();
		}
		
		base.Deactivate();
	}
}
