/// <summary>
/// Where the player's level-up stands (PlayerData saves it as an int).
/// </summary>
public enum LevelUpStates
{
	None,
	UpgradeInProgress
}
