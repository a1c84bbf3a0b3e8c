// Missing game enum: where the player's level-up stands (PlayerData saves it as an int).
public enum LevelUpStates
{
	None,
	UpgradeInProgress
}
