/*
 * Teaches weapon switching. Blinkers go on the switch button and on the melee slot's sprite in the
 * weapon selector, and Update moves the arrow between them. The next mission task change clears
 * both blinkers, logs Switched_To_The_Bat and hands over to MeleeTutorial.
 */
using Zenmetor.Localization;
using UnityEngine;

public class SwitchTutorial : TutorialScript
{
	UISpriteBlinker _switchBlinker;
	UISpriteBlinker _weaponBlinker;

	void Awake()
	{
		Singleton.UI.Hud.SwitchButtonBlocked = false;
		Singleton.UI.Hud.MissionArrowHidden = true;
		_switchBlinker = Singleton.UI.Hud._switchButton.AddComponent<UISpriteBlinker>();
		_switchBlinker.BlinkColor = UIBlinkColor1;
		_switchBlinker.Freq = 12.0f;
		_weaponBlinker = Util.FindChildWithComponent<UISingleSprite>(Util.FindChild(Singleton.UI.Hud._hudWeaponSelector.Slots.gameObject, "Melee")).gameObject.AddComponent<UISpriteBlinker>();
		_weaponBlinker.BlinkColor = UIBlinkColor1;
		_weaponBlinker.Freq = 12.0f;
		Scene.Mission.OnTaskChanged += OnTaskChanged;
		Singleton.Tutorial.Arrow.Hide();
	}

	void Update()
	{
		// When the melee slot sprite is active, the switch button stops blinking and the arrow
		// points at the slot. Otherwise the switch button blinks and the arrow points at it.
		var bat = _weaponBlinker.gameObject.active;
		_switchBlinker.Play(!bat);
		if (bat)
			Singleton.Tutorial.Arrow.SetTarget(_weaponBlinker.transform.position, 45.0f, 10.0f);
		else
			Singleton.Tutorial.Arrow.SetTarget (_switchBlinker.GetComponent<UIButton>(), 225.0f, 5.0f);
	}

	public void OnTaskChanged(Task newTask)
	{
		Finish();
	}

	override protected void Finish()
	{
		Singleton.Tutorial.Arrow.Hide();
		_switchBlinker.Finish();
		_weaponBlinker.Finish();
		Scene.Mission.OnTaskChanged -= OnTaskChanged;
		GameAnalytics.LogTutorialStepCompleted(Tutorial.AnalyticEvents.Switched_To_The_Bat);
		GoToNextScript<MeleeTutorial>();
		Singleton.Tutorial.Arrow.Hide();

	}
}
