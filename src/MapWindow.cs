// The city map window (MapScene's MapWindowPrefab). It holds the MapNarrative,
// the MapLocations and the CommonGUI bar, registers itself as UI.MapWindow and shows tutorial tips.
// It turns input back on, which AppGame.GoToCityMap cut off for the load.
// On opening it updates the limited-time offer and the special hunt before the plot is built (a
// stopped hunt takes its location off the map), and plays the main theme while it is open.
// On start it shows what the last missions left pending: the goal animation that stamps and pays
// completed goals, the level-up popup (clearing PlayerData.LevelUpState) with the new shop item and
// rate-me prompts of that level, the daily bonus of an unclaimed streak day, the tutorial's city-map
// popup, and then the animation controller that resumes the MapLocations' paused button animations.
using System;
using UnityEngine;

public class MapWindow : UIWindow
{
	public Vector3 TipOffset = new Vector3(0f, -88.5f, -20f);

	protected override void Awake()
	{
		base.Awake();
		Singleton.UI.MapWindow = this;

		Singleton.ShopData.LimitedTimeOffer.UpdateState();
		if (Singleton.ShopData.SpecialHunt.UpdateState() == OffersConfig.SpecialHunt.UpdateStateResult.HuntStopped)
			BroadcastMessage("SpecialHuntStopped");
	}

	protected override void Start()
	{
		base.Start();
		GUIUtils.InputEnabled = true;
		Singleton.MainTheme.PlayMainTheme();

		PopupManager popups = Singleton.UI.PopupManager;
		popups.ShowGoalAnimationPopup(GetComponentInChildren<CommonGUI>());
		if (Singleton.PlayerData.LevelUpState == (int)LevelUpStates.UpgradeInProgress)
		{
			Singleton.PlayerData.LevelUpState = (int)LevelUpStates.None;
			popups.ShowLevelUpPopup();

			CommonShopItem newItem = Singleton.ShopData.GetNewAvailableItemToNotify();
			if (newItem != null)
				popups.ShowNewItemAvailablePopup(newItem);

			int[] rateMeLevels = Singleton.GameData.RateMeLevels;
			if (rateMeLevels != null && Array.IndexOf(rateMeLevels, Singleton.PlayerData.Level) >= 0 && !Singleton.PlayerData.HasUserRatedGame)
				popups.ShowRateMePopup();
		}
		if (DailyBonus.GetUnclaimedConsecutiveDays() > 0)
		{
			DailyBonus.SetRewarded();
			popups.ShowDailyBonusPopup(DailyBonus.GetTotalConsecutiveDays() - 1);
		}
		if (Tutorial.IsRunning())
			Singleton.Tutorial.State.ShowCityMapPopup();
		popups.ShowMapWindowAnimationController();
	}

	protected override void OnDestroy()
	{
		if (Singleton.Exists())
			Singleton.MainTheme.StopMainTheme();
		if (Singleton.Exists() && Singleton.UI.MapWindow == this)
			Singleton.UI.MapWindow = null;
		base.OnDestroy();
	}

	public void ShowTip(string text)
	{
		Singleton.Tutorial.Tip.SetTip(text, transform.position + TipOffset);
	}

	public void HideTip()
	{
		Singleton.Tutorial.Tip.Hide();
	}
}
