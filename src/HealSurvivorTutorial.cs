/*
 * Teaches healing. Awake grants one large medkit, blinks the HUD consumable sprite and aims the
 * arrow at it. The first mission task change ends the step, logs it and hands over to
 * HowToMoveTutorial.
 */
using Zenmetor.Localization;
using UnityEngine;

public class HealSurvivorTutorial : TutorialScript
{
	UISpriteBlinker _healBlinker;

	void Awake()
	{
		Scene.Player.Inventory.AddConsumable("MedkitLarge", 1, false, true);
		_healBlinker = Singleton.UI.Hud.GetComponentInChildren<HudConsumable>()._sprite.gameObject.AddComponent<UISpriteBlinker>();
		_healBlinker.BlinkColor = UIBlinkColor1;
		_healBlinker.Freq = 12.0f;
		Singleton.Tutorial.Arrow.SetTarget(_healBlinker.gameObject.transform.position, -45.0f, 10.0f);
		Scene.Mission.OnTaskChanged += OnTaskChanged;
	}

	public void OnTaskChanged(Task newTask)
	{
		Finish();
	}

	override protected void Finish()
	{
		Singleton.Tutorial.Arrow.Hide();
		// Unity's bool test also fails for a destroyed blinker, so Finish never touches one whose
		// object is already gone.
		if (_healBlinker)
			_healBlinker.Finish();
		Scene.Mission.OnTaskChanged -= OnTaskChanged;

		GameAnalytics.LogTutorialStepCompleted(Tutorial.AnalyticEvents.Healing_Button_Tapped);
		GoToNextScript<HowToMoveTutorial>();
	}
}
