/*
 * Debug shortcuts that flip invulnerability settings, kill every Unit in the scene, refill ammo,
 * and force mission, task, wave and goal progress through the game's singletons and scene
 * messages.
 */
using UnityEngine;

public static class Cheat
{
	public static void InvulnerablePlayer()
	{
		Util.Invert(ref Singleton.Settings.InvulnerablePlayer);
	}

	public static void InvulnerableSurvivor()
	{
		Util.Invert(ref Singleton.Settings.InvulnerableSurvivor);
	}

	public static void KillEnemies()
	{
		Unit[] units = Util.FindObjectsOfType<Unit>();

		foreach(Unit unit in units)
		{
			// Each unit gets a hit of 1e6 with a random DamageInfo.Type cast from 0 to 3, since
			// the integer Random.Range excludes its upper bound, and a random vector of length 20
			// to 800.
			unit.OnDamage(
				new HitInfo(1e6f, (DamageInfo.Type)UnityEngine.Random.Range(0, 4), Scene.Player, Util.Range(20f, 800f) * Util.RandomInCircle(), 80f, 20f, 100f, 1f, unit.Center(), null, 80f)
			);
		}
	}

	public static void Resupply()
	{
		ResupplyAmmo.ResupplyAll(Scene.Player.Inventory, 1);
	}

	public static void CompleteMission()
	{
		Scene.Mission.SendMessage("MissionCompleted");
	}

	public static void CompleteTask()
	{
		Scene.Mission.BroadcastMessage("OnTaskCompleted");
	}

	public static void LaunchWave()
	{
		// The ScenarioWave component is added if missing so the OnActivate message has a receiver.
		if(!Scene.inst.gameObject.GetComponent<ScenarioWave>())
			Scene.inst.gameObject.AddComponent(typeof(ScenarioWave));
		Scene.inst.gameObject.SendMessage("OnActivate");
	}

	public static void ShowLog()
	{
	}

	public static void CompleteGoal()
	{
		Goal.Type[] goalsAvailable = Singleton.PlayerData.GetGoals();

		if (goalsAvailable.Length > 0)
		{
			Goal completeGoal = Singleton.PlayerData.GetGoal(goalsAvailable[UnityEngine.Random.Range(0, goalsAvailable.Length)]);
			// Progresses the goal by exactly what remains: a target of 10 with progress 4 adds 6.
			Singleton.PlayerData.ProgressGoal(completeGoal.GoalType, completeGoal.Target - completeGoal.Progress);
			Singleton.PlayerData.SendMessage("ApplyLocalProgress");

			// The popup is shown only if a CommonGUI clone is found by name.
			GameObject commongui = GameObject.Find("CommonGUI(Clone)");
			if (commongui)
			{
				Singleton.UI.PopupManager.ShowGoalAnimationPopup(commongui.GetComponent<CommonGUI>());
			}
		}
	}
}
