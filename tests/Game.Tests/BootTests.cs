/*
 * Tests boot the game through GameHarness and check first-start data, a save file under
 * persistentDataPath, and that force-saved currency survives Restart.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class BootTests
{
	[Fact]
	public void BootReachesFirstLevelChangeWithFirstStartData()
	{
		GameHarness.Boot();

		Assert.True(Singleton.Exists());
		Assert.Equal(1, Singleton.PlayerData.XP);
		Assert.Equal(Singleton.GameData.GetPlayerLevelData(1).LevelUpSC, Singleton.PlayerData.SoftCurrency);
		Assert.NotNull(Singleton.ShopData.GetShopItem("MedkitLarge"));
		Assert.NotNull(Singleton.Loader.LevelToLoad.sceneName);
		Assert.NotEmpty(Directory.GetFiles(Application.persistentDataPath));
	}

	[Fact]
	public void SecondLaunchLoadsSavedProgress()
	{
		GameHarness.Boot();
		Singleton.PlayerData.ChangeSoftCurrency(1234, null, "test");
		// Read after the change, so the test expects whatever ChangeSoftCurrency actually produced
		// rather than an assumed sum.
		int soft = Singleton.PlayerData.SoftCurrency;
		Singleton.PlayerData.ForceSave();

		GameHarness.Restart();

		Assert.Equal(soft, Singleton.PlayerData.SoftCurrency);
	}
}
