/*
 * Shows and blinks the radar mission arrow while the player heads to the next area. A task change
 * without a WaitForAction child logs the second-zombies event. A task change with one ends the
 * step and hands over to SwitchTutorial. Empty backpack ammo is refilled every frame.
 */
using Zenmetor.Localization;
using UnityEngine;

public class NavigationTutorial : TutorialScript
{
	UISpriteBlinker _navigationBlinker;

	void Awake()
	{
		Singleton.UI.Hud.MissionArrowHidden = false;
		Scene.Mission.OnTaskChanged += OnTaskChanged;
		_navigationBlinker = Singleton.UI.Hud._hudRadar.MissionArrow.transform.GetChild(0).gameObject.AddComponent<UISpriteBlinker>();
		_navigationBlinker.BlinkColor = UIBlinkColor1;
		_navigationBlinker.AnimateScale = true;
	}

	public void OnTaskChanged(Task newTask)
	{
		// GetComponentInChildren also looks at the task's own object, not just the objects below
		// it.
		if (newTask.GetComponentInChildren<WaitForAction>())
		{
			Finish();
		}
		else
		{
			GameAnalytics.LogTutorialStepCompleted(Tutorial.AnalyticEvents.Second_Zombies_Appeared);
		}
	}

	void Update()
	{
		if (Scene.Player.Inventory.Weapon.GetAmmoInBackpack() == 0)
		{
			ResupplyAmmo.Resupply(Scene.Player.Inventory.Weapon, 1.0f);
		}
	}

	override protected void Finish()
	{
		_navigationBlinker.Finish();
		Scene.Mission.OnTaskChanged -= OnTaskChanged;
		GameAnalytics.LogTutorialStepCompleted(Tutorial.AnalyticEvents.Killed_Second_Zombies);
		GoToNextScript<SwitchTutorial>();
	}
}
