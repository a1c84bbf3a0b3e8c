/*
 * Credits the uncommon-infected kill goal when a Human causes the death.
 */
using UnityEngine;

public class Uncommon : Zombie
{
	protected override void OnDying(DamageInfo info)
	{
		if (info is {source: Human})
		{
			PlayerData.Instance.ProgressGoal(Goal.Type.KillUncommonInfected);
		}
		
		base.OnDying(info);
	}
}
