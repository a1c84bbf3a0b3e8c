using UnityEngine;

/// <summary>
/// A wait condition under a mission task, met when the player does the reported action
/// (Mission.ReportAction, handed on by the current Task).
/// </summary>
public class WaitForAction : MonoBehaviour
{
	public enum Type
	{
		CollectAmmo,
		EnterZoomMode,
		ChangeWeapon,
		UsePowerUp
	}

	public Type action;
	/// <summary>
	/// Empty accepts any argument; otherwise it must equal the reported one (slot or item name),
	/// ignoring case.
	/// </summary>
	public string argument = string.Empty;

	public bool Done { get; private set; }

	public void ReportAction(Type reported, string reportedArgument)
	{
		if (reported == action && (argument == string.Empty || string.Equals(argument, reportedArgument, System.StringComparison.OrdinalIgnoreCase)))
			Done = true;
	}
}
