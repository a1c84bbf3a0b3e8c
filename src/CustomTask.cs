// Missing game class: a task completed by its own scenarios rather than by its type's condition:
// once every Scenario under it has completed (and, for a KillAll task, no enemy is left alive).
using UnityEngine;

public class CustomTask : Task
{
	protected override bool IsConditionMet()
	{
		Scenario[] scenarios = GetComponentsInChildren<Scenario>(true);
		if (scenarios.Length == 0 || !System.Array.TrueForAll(scenarios, s => s.Completed))
			return false;
		if (type == Type.KillAll)
		{
			foreach (Unit enemy in Scene.Enemies)
			{
				if (enemy && !enemy.IsDying())
					return false;
			}
		}
		return true;
	}
}
