/*
 * Unblocks the move control, shows the move tip and records the start position. Once the player is
 * more than one unit away, the tip is removed, the left stick is made dynamic again and
 * NavigationTutorial takes over.
 */
using Zenmetor.Localization;
using UnityEngine;

public class HowToMoveTutorial : TutorialScript
{
	private Vector3 _startPos;

	void Awake()
	{
		Singleton.UI.Hud.MoveButtonBlocked = false;

		Singleton.UI.Hud.MoveTipEnabled = true;
		Singleton.UI.Hud._leftStick.IsDynamic = false;
		_startPos = Scene.Player.transform.position;
		Singleton.UI.Hud.SetMissionInfo(Strings.GetString("Move to next area"));
		Scene.Camera.SetAngleYLock(false);
	}

	void Update()
	{
		// Comparing the squared distance with 1 is the same as comparing the distance with 1. A
		// move of 0.8 gives 0.64, which does not finish the step.
		if ((_startPos - Scene.Player.transform.position).sqrMagnitude > 1.0f)
			Finish();
	}

	override protected void Finish()
	{
		Singleton.UI.Hud.MoveTipEnabled = false;
		Singleton.UI.Hud._leftStick.IsDynamic = true;
		GameAnalytics.LogTutorialStepCompleted(Tutorial.AnalyticEvents.Pressed_Left_Part_To_Move);
		GoToNextScript<NavigationTutorial>();
	}
}
