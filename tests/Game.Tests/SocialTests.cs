// Social: the Facebook first-login reward and the rate-me prompt.
using System.Linq;
using UnityEngine;
using Xunit;
using Zenmetor.Plugins.ASocial;

public class SocialTests
{
	/// <summary>
	/// Sets the XP to the level 3 threshold and the level-up state to None, then opens the map and
	/// returns the CommonGUI under the map window.
	/// </summary>
	static CommonGUI BootToMapAtLevel3()
	{
		GameHarness.Boot();
		Singleton.Tutorial.Finish();
		Singleton.PlayerData.XP = Singleton.PlayerData.GetLevelXP(3);
		Singleton.PlayerData.LevelUpState = (int)LevelUpStates.None;
		MapTests.OpenMap();
		return Singleton.UI.MapWindow.GetComponentInChildren<CommonGUI>();
	}

	[Fact]
	public void FacebookFirstLoginRewardIsPaidOnce()
	{
		CommonGUI commonGUI = BootToMapAtLevel3();
		PlayerData player = Singleton.PlayerData;
		int hard = player.HardCurrency;
		try
		{
			// With the default test login answer, a tap grants no reward and sets no flag.
			GameHarness.Tap(commonGUI.FacebookLoginButton);
			Assert.Equal(hard, player.HardCurrency);
			Assert.False(player.FacebookLoggedInOnce);

			Facebook.TestLoginAnswer = FacebookEventArgs.FaceBookLoginStatus.Success;
			// Two seconds of frames run after Success is chosen, before the button is tapped
			// again.
			Engine.RunSeconds(2f);
			GameHarness.Tap(commonGUI.FacebookLoginButton);

			Assert.Equal(hard + Singleton.GameData.FacebookRewardHC, player.HardCurrency);
			Assert.True(player.FacebookLoggedInOnce);
			FacebookRewardPopup popup = Singleton.UI.OpenedWindows.OfType<FacebookRewardPopup>().Single();
			Assert.Equal(Singleton.GameData.FacebookRewardHC.ToString(), popup.RewardText.Text);
			Engine.RunFrames(1);
			Assert.False(commonGUI.FacebookLoginButton.gameObject.activeSelf);

			// Calling the first-login check again, before and after a restart, leaves exactly one
			// reward, so the paid state survives the reload.
			FacebookManager.CheckRewardForFirstLogin();
			GameHarness.Restart();
			FacebookManager.CheckRewardForFirstLogin();
			Assert.Equal(hard + Singleton.GameData.FacebookRewardHC, Singleton.PlayerData.HardCurrency);
		}
		finally
		{
			// Runs even when an assertion fails: the test login answer goes back to Cancelled and
			// a login is run with it.
			Facebook.TestLoginAnswer = FacebookEventArgs.FaceBookLoginStatus.Cancelled;
			Facebook.Login(null);
		}
	}

	[Fact]
	public void RateMeYesPaysHardCurrencyAndMarksTheGameRated()
	{
		GameHarness.Boot();
		PlayerData player = Singleton.PlayerData;
		int hard = player.HardCurrency;
		Singleton.UI.PopupManager.ShowRateMePopup();
		RateMePopup popup = Util.FindObjectOfType<RateMePopup>();
		Engine.RunFrames(1);

		GameHarness.Tap(popup.YesButton);

		// The rate-me reward is a fixed 5 hard currency here, not read from game data.
		Assert.Equal(hard + 5, player.HardCurrency);
		Assert.True(player.HasUserRatedGame);
		Engine.RunFrames(1);
		Assert.Null(Util.FindObjectOfType<RateMePopup>());
		// The flag still holding after a restart shows it is kept across launches.
		GameHarness.Restart();
		Assert.True(Singleton.PlayerData.HasUserRatedGame);
	}
}
