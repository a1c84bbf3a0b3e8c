/*
 * Runs the grenade beacon tutorial step as a three-state machine driven from Update. Once the
 * current mission task's object name contains "BeaconTutorial", it pins the camera, blocks the
 * move and switch buttons, slows time to 0.2 for one second, points the arrow at the consumables
 * list, and makes sure a GrenadeBeacon is present and selected. When the timer ends it restores
 * normal speed and pauses as a cut scene. A drop in the beacon count below the recorded value, or
 * a missing entry, calls Finish, which undoes all of this and removes the component.
 */
using UnityEngine;
using Zenmetor.Localization;
using System;

public class BeaconTutorial: TutorialScript
{
	enum State
	{
		Pre,
		Slow,
		Stop,
	}
	
	void Update()
	{	
		var ci = Scene.Player.Inventory.Consumables;
		
		if (state == State.Pre && Scene.Mission.GetCurrentTask().gameObject.name.Contains("BeaconTutorial"))
		{
			state = State.Slow;
			
			// Min and max are the same value, so each axis is pinned; yaw is fixed 95 degrees
			// below the current yaw.
			Scene.Camera.SetAngleXLock(true, Scene.Camera.transform.eulerAngles.x, Scene.Camera.transform.eulerAngles.x);
            Scene.Camera.SetAngleYLock(true, Scene.Camera.transform.eulerAngles.y - 95, Scene.Camera.transform.eulerAngles.y - 95);
			
			Singleton.UI.Hud.MoveButtonBlocked = true;
			Singleton.UI.Hud.SwitchButtonBlocked = true;

			timer.Run(1f);
            TimeControl.TimeScale(0.2f);
            Singleton.Tutorial.Arrow.SetTarget(Singleton.UI.Hud._consumablesScrollList.transform.position, -45, 12);
			
			// Tops up an absent or empty beacon stack so there is something to throw.
			if (!ci.ContainsKey("GrenadeBeacon") || ci["GrenadeBeacon"].GetComponent<Consumable>().Count < 1)
			{
				Scene.Player.Inventory.AddConsumable("GrenadeBeacon", 1, false, true);
			}
			
			// Baseline for the throw check at the end of Update, e.g. a count of 1 here and 0
			// later ends the step.
			quantityBefore = ci["GrenadeBeacon"].GetComponent<Consumable>().Count;
			
			var list = Singleton.UI.Hud._consumablesScrollList;
			list.SetCurrentItem(list.Items.FindIndex(o => {return o.GetComponent<HudConsumable>().Consumable.name == "GrenadeBeacon";}));
			
			GameAnalytics.LogTutorialStepCompleted(Tutorial.AnalyticEvents.Zombies_Horde_Appeared);
		}
		
		if (state == State.Slow && !timer.IsRunning())
		{
			state = State.Stop;
			
			TimeControl.TimeScale(1);
			
			var list = Singleton.UI.Hud._consumablesScrollList;
			// The beacon is selected again before the pause, in case the selection moved during
			// slow motion.
			list.SetCurrentItem(list.Items.FindIndex(o => {return o.GetComponent<HudConsumable>().Consumable.name == "GrenadeBeacon";}));
			
			TimeControl.Pause(true, TimeControl.PauseTypes.CutScene);
		}
		
        if ((state == State.Slow || state == State.Stop))
        {
			// Checked in both Slow and Stop, so a throw during the slowed second also finishes the
			// step.
			if (!ci.ContainsKey("GrenadeBeacon") || ci["GrenadeBeacon"].GetComponent<Consumable>().Count < quantityBefore)
			{
            	Finish();
			}
        }
	}
	
	protected override void Finish()
	{
		Singleton.Tutorial.Arrow.Hide();
		
		Scene.Camera.SetAngleXLock(false, 0, 0);
		Scene.Camera.SetAngleYLock(false, 0, 0);
		
		Singleton.UI.Hud.MoveButtonBlocked = false;
		Singleton.UI.Hud.SwitchButtonBlocked = false;
		
		TimeControl.Pause(false, TimeControl.PauseTypes.CutScene);
		
		GameAnalytics.LogTutorialStepCompleted(Tutorial.AnalyticEvents.Beacon_Grenade_Thrown);
		
		// Removes only this component, so Update stops running.
		Destroy(this);
	}
	
	CountdownTimer timer = new CountdownTimer();
	
	int quantityBefore;
	
	State state;
}
