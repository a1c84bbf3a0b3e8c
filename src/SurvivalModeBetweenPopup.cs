/*
 * Full-screen popup shown between survival waves. Init fills in the shared survival stats, the
 * optional backgrounds and the wave reward. It then recommends two fixed consumables with their
 * Buy buttons briefly delayed, and logs the completed wave to analytics. Both the Close and Next
 * buttons simply close the popup.
 */
using UnityEngine;
using Zenmetor.GUICore;
using Zenmetor.Localization;

public class SurvivalModeBetweenPopup : UIWindow
{
	public UIButton CloseButton;
	public UIButton NextButton;
	public UIExpandSprite Back;
	
	public SpriteText RewardCash;
	public SpriteText RewardXP;
	
	public ShopItemWidget RecWeapon1Widget;
	public ShopItemWidget RecWeapon2Widget;
	
	public UISingleSprite ImageLeft;
	public UISingleSprite ImageRight;
	public GameStatsWidget GameStat;
	
	protected override void Awake ()
	{
		base.Awake ();
		GUIUtils.HookButton(CloseButton, Close);
	}

	protected override void Start()
	{
		base.Start();
		// Stretches the background to the screen, then re-aligns the close button against it.
		Back.SetSize(GUIUtils.ScreenWidth(), GUIUtils.ScreenHeight());
		CloseButton.GetComponent<UIAlign>().UpdateAlignment();
	}
	
	public void Init(SurvivalGatesMissionReward reward)
	{
		SurvivalModeFailPopup.FillSurvivalStats(GameStat);
		
		if (Singleton.Quality.ShowLoadingScreenBackgrounds)
		{
			ImageLeft.SetTexture(Resources.Load("LoadingScreens/loading_back_1") as Texture2D);
			ImageRight.SetTexture(Resources.Load("LoadingScreens/loading_back_r") as Texture2D);
		}
		
		RewardXP.Text = reward.experience.ToString();
		if (RewardCash != null)
		{
			// The cash line is a white currency symbol followed by the amount in grey.
			RewardCash.Text = Color.white + GUIUtils.GetSymbolForCurrency("soft") + " " + GUIUtils.ColorGreyUI + reward.softCurrency;			
		}
		
		RecWeapon1Widget.SetItem("GrenadeBeacon");
		RecWeapon2Widget.SetItem("DamageBoost");
		
		// The casts assume both widgets hold consumable plates. Their Buy buttons stay inactive
		// for 1.3 seconds after Init.
		GUIUtils.DelayButtonFunctionality(((ConsumableStoreFrontItemPlate)RecWeapon1Widget.StoreFrontItem).BuyButton, 1.3f);
		GUIUtils.DelayButtonFunctionality(((ConsumableStoreFrontItemPlate)RecWeapon2Widget.StoreFrontItem).BuyButton, 1.3f);
		
		GUIUtils.HookButton(NextButton, Close);
		
		GameAnalytics.LogSurvivalWaveCompleted(Singleton.PlayerData.Level, Singleton.PlayerData.LastMissionStatistics.NumWavesCompleted, Singleton.PlayerData.LastMissionStatistics.SurvivalScoreTotal(), Singleton.PlayerData.LastMissionStatistics.NumToolkitsPurchased);
	}
}
