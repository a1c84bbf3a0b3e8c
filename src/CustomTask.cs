/// <summary>
/// A task completed by its own scenarios: once every Scenario under it has completed (and, for a
/// KillAll task, no enemy is left alive).
/// </summary>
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
