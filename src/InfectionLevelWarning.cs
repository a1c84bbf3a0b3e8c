/*
 * Shows a localized critical-infection warning. Update shows or hides it each frame, following the
 * player's critical state.
 */
using System.Text;
using UnityEngine;

public class InfectionLevelWarning : MonoBehaviour
{
	public SpriteText Text = null;
	
	private void Awake()
	{
		Text.Text = Zenmetor.Localization.Strings.GetString("Infection level is critical!");
		gameObject.SetActiveRecursively(Singleton.GameData.InfectionLevel.Enabled);
	}

	private void Update()
	{
		gameObject.SetActiveRecursively(Singleton.PlayerData.IsInfectionLevelCritical());
	}
}
