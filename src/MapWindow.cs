// The city map window (MapScene's MapWindowPrefab). It holds the MapNarrative,
// the MapLocations and the CommonGUI bar, registers itself as UI.MapWindow and shows tutorial tips.
// It turns input back on, which AppGame.GoToCityMap cut off for the load.
// On start it shows what the last missions left pending: the level-up popup (clearing
// PlayerData.LevelUpState) with the new shop item and rate-me prompts of that level, and then the
// animation controller that resumes the MapLocations' paused button animations.
using System;
using UnityEngine;

public class MapWindow : UIWindow
{
	public Vector3 TipOffset = new Vector3(0f, -88.5f, -20f);

	protected override void Awake()
	{
		base.Awake();
		Singleton.UI.MapWindow = this;
	}

	protected override void Start()
	{
		base.Start();
		GUIUtils.InputEnabled = true;

		PopupManager popups = Singleton.UI.PopupManager;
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
		popups.ShowMapWindowAnimationController();
	}

	protected override void OnDestroy()
	{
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
