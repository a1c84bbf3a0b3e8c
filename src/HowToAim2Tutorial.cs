using Zenmetor.Localization;

/// <summary>
/// Player has just selected a pistol. Tell the player to use the right joystick to aim and shoot. Add overlays.
/// Once the player uses the right joystick is moved range and fires the gun by moving the joystick outside it's circle,
/// then end this part of the tutorial. Then player will be asked to aim and shoot zombie, zombie will be killed
/// </summary>
public class HowToAim2Tutorial: TutorialScript
{
	#region Init
	
	void Awake()
	{
	}
	
	#endregion

	//======================================
	
	void Update()
	{
		// Counts changes of FastAimMode. Entering aim and then leaving it gives 2, which ends the
		// step.
		var aim = Singleton.UI.Hud.FastAimMode;
		
		Singleton.UI.Hud.AimTipEnabled = aim;
		
		// _aim starts false, so a player already aiming on the first frame counts as one change.
		if (_aim != aim)
		{
			_showCount++;
		}
		
		_aim = aim;
		
		if (_showCount >= 2)
		{
			Finish();
		}
	}
	
	//======================================
	
	protected override void Finish()
	{
		GameAnalytics.LogTutorialStepCompleted(Tutorial.AnalyticEvents.Pressed_Right_Part_To_Aim_2nd_Mission);
		GoToNextScript<BeaconTutorial>();
	}
	
	//======================================
	
	bool _aim;
	int _showCount;
}
