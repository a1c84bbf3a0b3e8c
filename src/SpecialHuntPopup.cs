/*
 * Popup offering a special hunt mission configured in the shop data, showing its hard-difficulty
 * cash and XP rewards and the weapon on sale. Start removes the popup if the hunt was already
 * received or its mission index is outside the mission list. Init hooks the Start button to load
 * that mission's scene. On the first Update, the weapon widget's buy, price, discount and stats
 * children are hidden and its equipped button is shown, leaving the weapon for display only.
 */
using UnityEngine;
using Zenmetor.Localization;
using Zenmetor.GUICore;
using Zenmetor.AssetBundles;
using Zenmetor.PersistanceServices;
using Zenmetor.Localization.messages;

public class SpecialHuntPopup : UIWindow
{
	public UIButton CloseButton;
	public UIButton StartButton;
	public ShopItemWidget WeaponWidget;

	public SpriteText RewardCash;
	public SpriteText RewardXP;
	bool _firstRun = true;

	protected override void Awake ()
	{
		GUIUtils.HookButton(CloseButton, Close);
		
		base.Awake ();
	}
	
	protected override void Start ()
	{
		if (Singleton.PlayerData.IsSpecialHuntReceived)
		{
			Destroy(gameObject);
			return;
		}
		
		int missionId = Singleton.ShopData.SpecialHunt.missionIndex;
		if (missionId >= Singleton.GameData.Missions.Length)
		{
			Destroy(gameObject);
			return;
		}

		GameData.MissionData mission = Singleton.GameData.Missions[missionId];
		// Rewards use the Hard difficulty base values with the final flag set to true, whatever
		// the mission's own difficulty is.
		int experience = Mission.ExperienceBase(mission.Type, Mission.Difficulty.Hard, true);
		int cash = Mission.SoftCurrencyBase(mission.Type, Mission.Difficulty.Hard, true);

		RewardCash.Text = GUIUtils.GetPriceStringForCurrency(cash, "soft");
		RewardXP.Text = string.Format("XP {0}", experience);
		WeaponWidget.SetItem(Singleton.ShopData.SpecialHunt.saleWeapon);
		
		base.Start();
	}

	public void Init(MapNarrative mapNarrative, MapLocation mapLocation)
	{
		int missionId = Singleton.ShopData.SpecialHunt.missionIndex;

		GameData.MissionData mission = Singleton.GameData.Missions[missionId];
		
		Debug.Log("Special hunt on " + mission.Type + "/" + mission.Difficulty + " (" + missionId + ")");

		// The closure captures mission and mapNarrative, and reads the selected location when the
		// button is pressed, not at Init.
		GUIUtils.HookButton(StartButton, () => 
		{
			Singleton.PlayerData.IsSpecialHuntPlayed = false;
			
            PlayerData.Instance.CurrentLocation = mapNarrative.SelectedLocation;
			Singleton.Game.GoToGameLevel(mission.Scene, mission.Type);
		});
	}

	protected void Update()
	{
		if (_firstRun)
		{
			GameObject buyButton = Util.FindChildInHierarchy(WeaponWidget, "BuyButton");
			buyButton.SetActiveRecursively(false);

			GameObject equippedButton = Util.FindChildInHierarchy(WeaponWidget, "EquippedButton");
			equippedButton.SetActiveRecursively(true);

			GameObject price = Util.FindChildInHierarchy(WeaponWidget, "PriceLabel");
			price.SetActiveRecursively(false);

			GameObject discountPrice = Util.FindChildInHierarchy(WeaponWidget, "DiscountPrice");
			discountPrice.SetActiveRecursively(false);

			GameObject statsButton = Util.FindChildInHierarchy(WeaponWidget, "StatsButton");
			statsButton.SetActiveRecursively(false);
			
			_firstRun = false;
		}
	}
}
