/*
 * When a Human causes the death, this credits the general special-infected goal, the goal for the
 * first matching subtype, and the melee goal for melee or laceration kills. It then runs the base
 * dying logic.
 */
using UnityEngine;

public class Special : Unit
{
	protected override void OnDying(DamageInfo info)
	{
		if (info is {source: Human})
		{
			PlayerData.Instance.ProgressGoal(Goal.Type.KillSpecialInfected);
			
			// The chain stops at the first type that matches, so at most one subtype goal is
			// credited per kill.
			if (this is PiperMinion)
				PlayerData.Instance.ProgressGoal(Goal.Type.KillPiperMinion);
			else if (this is Piper)
				PlayerData.Instance.ProgressGoal(Goal.Type.KillPiper);
			else if (this is Thrower)
				PlayerData.Instance.ProgressGoal(Goal.Type.KillThrower);
			else if (this is Bomber)
				PlayerData.Instance.ProgressGoal(Goal.Type.KillBomber);
			else if (this is Charger)
				PlayerData.Instance.ProgressGoal(Goal.Type.KillCharger);
			else if (this is Spitter)
				PlayerData.Instance.ProgressGoal(Goal.Type.KillSpitter);
			
			if (info.type == DamageInfo.Type.Melee || info.type == DamageInfo.Type.Laceration)
				PlayerData.Instance.ProgressGoal(Goal.Type.MeleeKillSpecial);
		}
		
		base.OnDying(info);
	}

	public virtual void UpdateTarget(GameObject newTarget)
	{}
}
