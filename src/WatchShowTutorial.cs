/*
 * Waits for a WaitForAction task, checking once in Awake and again on each task change. It then
 * logs Helicopter_Explosion and hands over to HealSurvivorTutorial.
 */
using Zenmetor.Localization;
using UnityEngine;

public class WatchShowTutorial : TutorialScript
{
	void Awake()
	{
		Scene.Mission.OnTaskChanged += OnTaskChanged;
		Check();
	}

	public void OnTaskChanged(Task newTask)
	{
		Check();
	}

	void Check()
	{
		if (Scene.Mission.GetCurrentTask() && Scene.Mission.GetCurrentTask().type == Task.Type.WaitForAction)
			Finish();
	}

	override protected void Finish()
	{
		Scene.Mission.OnTaskChanged -= OnTaskChanged;

		GameAnalytics.LogTutorialStepCompleted(Tutorial.AnalyticEvents.Helicopter_Explosion);
		GoToNextScript<HealSurvivorTutorial>();
	}
}
