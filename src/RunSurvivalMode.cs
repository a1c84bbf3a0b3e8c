/*
 * Last tutorial step on the map. It logs tutorial completion, checks hard currency spending and
 * chooses a map location to highlight. With exactly one completed mission, the first location that
 * has mission data blinks. Otherwise the first survival-gates location blinks, a tip is shown, and
 * its button is hooked to hide the tip and open the sniper rifle offer if the player owns no
 * weapon from the "sniper" group. Update keeps the arrow on the blinker while no mission popup is
 * open.
 */
using System;
using Zenmetor.Localization;
using UnityEngine;

public class RunSurvivalMode : TutorialScript
{
	#region Init
	
	void Start()
	{
		GameAnalytics.LogTutorialStepCompleted(Tutorial.AnalyticEvents.Tutorial_Completed);
		
		TutorialScript.CheckHardCurrencySpent();
		
		var locations = Singleton.UI.MapWindow.GetComponentsInChildren<MapLocation>();

		if (locations == null)
			return;
		
		// First location with any mission, used only in the one-mission case below.
		var location = Array.Find(locations, o => {return o.MissionData != null;});

		if (Singleton.PlayerData.PlayerStatistics.NumMissionsCompleted == 1 && location != null)
		{
			_missionBlinker = location.Button.AddComponent<UISpriteBlinker>();
			_missionBlinker.BlinkColor = UIBlinkColor1;
		}
		else
		{
			// Reuses location, so the hook below captures the survival location.
			location = Array.Find(locations, o => o.MissionData != null && Mission.IsSurvivalGates(o.MissionData.Type));
			
			if (location != null)
			{
				_missionBlinker = location.Button.AddComponent<UISpriteBlinker>();
				_missionBlinker.BlinkColor = UIBlinkColor1;
				
				Singleton.UI.MapWindow.ShowTip(Strings.GetString("Challenge with your friends in Survival\nmode and receive a cash reward."));
				
				GUIUtils.HookButton(location.Button.GetComponent<UIButton>(), () =>
				{
					Singleton.UI.MapWindow.HideTip();
					
					if (!Tutorial.HasPlayerAnyWeaponFromGroup("sniper"))
					{
						Singleton.UI.PopupManager.ShowTutorialSniperRifleSellPopup(location);
					}
				});
			}
		}
	}
	
	#endregion
	
	void Update()
	{
		if (!Singleton.Exists())
			return;
		
		// Stays null when no location matched, and the arrow is then never shown.
		if (_missionBlinker == null)
			return;
		
		var window = Singleton.UI.OpenedWindows.Find(w => {return w is MissionInfoPopup;}) as MissionInfoPopup;
		
		// When a mission popup opens the arrow is no longer retargeted, but this code does not
		// hide it.
		if (!window && _missionBlinker)
		{
			Singleton.Tutorial.Arrow.SetTarget(_missionBlinker.GetComponent<UIButton>(), 45, 7);
		}
	}
	
	//======================================
	
	protected override void Finish()
	{
		Destroy (this);
	}
	
	//======================================
	
	private UISpriteBlinker _missionBlinker;
}
