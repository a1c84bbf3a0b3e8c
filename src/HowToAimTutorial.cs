/*
 * Runs the first step of the opening mission. Awake hides or blocks HUD parts, halves player
 * health and locks camera yaw. Update reveals the task text on the first right-stick press and
 * refills empty ammo. A cut-scene task ends the step and hands over to WatchShowTutorial.
 */
using UnityEngine;
using Zenmetor.Localization;
using Vector3 = UnityEngine.Vector3;

public class HowToAimTutorial : TutorialScript
{
	bool _taskShowed = false;

	void Awake()
	{
		Singleton.UI.Hud.MissionArrowHidden = true;
		Singleton.UI.Hud.MoveButtonBlocked = true;
		Singleton.UI.Hud.SwitchButtonBlocked = true;
		Singleton.UI.Hud.AimTipEnabled = true;
		Singleton.Tutorial.Arrow.Hide();
		Singleton.UI.Hud.SetMissionInfo(string.Empty);
		
		// With a healthTotal of 100, the player starts this step at 50.
		Scene.Player.Health = Scene.Player.healthTotal * 0.5f;
		Scene.Mission.OnTaskChanged += OnTaskChanged;
		Scene.Camera.SetAngleYLock(true, 250f, 365f);

		GameAnalytics.LogTutorialStepCompleted(Tutorial.AnalyticEvents.First_Mission_Started);
		if (App.FirstGameLaunch && QualitySetter.PlayHavenEnabled)
			PlayHavenInterface.StartPublisherContentRequest("tutorial_start", false, false);
	}

	public void OnTaskChanged(Task newTask)
	{
		if (newTask.type == Task.Type.CutScene)
			Finish();
	}

	void Update()
	{
		// _taskShowed makes the reveal and its analytics event happen once, not on every frame the
		// stick is held.
		if (!_taskShowed && Singleton.UI.Hud._rightStick.IsPressed())
		{
			_taskShowed = true;
			GameAnalytics.LogTutorialStepCompleted(Tutorial.AnalyticEvents.Pressed_Right_Part_To_Aim);
			Singleton.UI.Hud.SetMissionInfo(Scene.Mission.GetCurrentTask().GetText());
		}

		if (Scene.Player.Inventory.Weapon.GetAmmoInBackpack() == 0)
		{
			ResupplyAmmo.Resupply(Scene.Player.Inventory.Weapon, 1.0f);
		}
	}

	override protected void Finish()
	{
		Scene.Mission.OnTaskChanged -= OnTaskChanged;
		Singleton.UI.Hud.AimTipEnabled = false;
		GameAnalytics.LogTutorialStepCompleted(Tutorial.AnalyticEvents.Killed_First_Zombies);
		GoToNextScript<WatchShowTutorial>();
	}
}
