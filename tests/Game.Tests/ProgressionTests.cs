// Progression: XP and level up, goals and the punch card, achievements, the daily bonus, the tutorial state,
// save/load/reset and the cheats window.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test starts the game through GameHarness or the MapTests helpers and then asserts on the
/// Singleton player data, game data and the windows it finds in the scene.
/// </summary>
public class ProgressionTests
{
	/// <summary>
	/// True when any entry of Singleton.UI.OpenedWindows is a T; the goal test polls it to wait
	/// until GoalAnimationPopup has closed.
	/// </summary>
	static bool IsOpen<T>()
	{
		return Singleton.UI.OpenedWindows.OfType<T>().Any();
	}

	/// <summary>
	/// The save file in persistentDataPath; the unreadable-save test overwrites it and then reads
	/// the copy with ".unreadable" appended to this path.
	/// </summary>
	static string SavePath
	{
		get { return Path.Combine(Application.persistentDataPath, Const.SaveFileName); }
	}

	// Job 15
	[Fact]
	public void LevelUpPaysLevelUpSCAndTheMapShowsTheUnlocksThenTheStore()
	{
		GameHarness.Boot();
		Singleton.Tutorial.Finish();
		PlayerData player = Singleton.PlayerData;
		int soft = player.SoftCurrency;
		// Level 2's reward is read before the XP change so the payout can be checked; with 100
		// soft and a LevelUpSC of 50, the assert expects 150.
		int levelUpSC = Singleton.GameData.GetPlayerLevelData(2).LevelUpSC;

		// Setting XP to the next level's threshold is the only trigger: the asserts show the
		// setter raises Level, pays LevelUpSC and leaves LevelUpState at UpgradeInProgress.
		player.XP = player.NextLevelXP;

		Assert.Equal(2, player.Level);
		Assert.Equal(soft + levelUpSC, player.SoftCurrency);
		Assert.Equal((int)LevelUpStates.UpgradeInProgress, player.LevelUpState);

		// Opening the map shows the popup and clears the pending state to None at once, before the
		// popup's animation has shown its UI.
		MapTests.OpenMap();
		LevelUpPopup popup = Util.FindObjectOfType<LevelUpPopup>();
		Assert.NotNull(popup);
		Assert.Equal((int)LevelUpStates.None, player.LevelUpState);
		// The animation gets at most 200 frames to activate AllUI; the message names the failure.
		Assert.True(GameHarness.RunUntil(() => popup.AllUI.activeSelf, 200), "the level-up animation did not show the popup's UI");
		Assert.Contains("2", popup.MainText.Text);
		UnlockableContent[] plates = popup.RecWeaponVerticalPlacer.GetComponentsInChildren<UnlockableContent>(true);
		// The first plate must be the soft-currency reward, formatted by GUIUtils for the "soft"
		// currency.
		Assert.Equal(GUIUtils.GetPriceStringForCurrency(levelUpSC, "soft"), plates[0].Text.Text);
		// Location plates are recognised by name prefix and weapon plates by a non-null
		// WeaponWidget, counted against scenes and shop items unlocked at level 2.
		Assert.Equal(Singleton.GameData.Scenes.Count(s => s.UnlockLevel == 2), plates.Count(p => p.name.StartsWith("LocationUnlockPlate")));
		Assert.Equal(Singleton.ShopData.GetItemsUnlockedOnLevel(2).Count, plates.Count(p => p.WeaponWidget != null));

		// Close is tapped at most once per plate, with 60 frames after each tap, and the loop
		// stops once the popup is gone; the bound makes a popup that never closes fail on the
		// assert rather than loop forever.
		for (int i = 0; i < plates.Length && Util.FindObjectOfType<LevelUpPopup>() != null; i++)
		{
			GameHarness.Tap(popup.CloseButton);
			Engine.RunFrames(60);
		}
		Assert.Null(Util.FindObjectOfType<LevelUpPopup>());
		// Closing the last popup leads on to the store screen.
		Assert.NotNull(Util.FindObjectOfType<StoreScreen>());
	}

	[Fact]
	public void LosingXPLowersTheLevelWithoutPayAndXPStopsAtTheMaximum()
	{
		GameHarness.Boot();
		PlayerData player = Singleton.PlayerData;
		// Starting at level 3 with LevelUpState cleared means the None assert below reflects only
		// the XP drop.
		player.XP = player.GetLevelXP(3);
		player.LevelUpState = (int)LevelUpStates.None;
		int soft = player.SoftCurrency;

		// Dropping to level 2's threshold lowers the level but pays nothing and raises no level-up
		// state.
		player.XP = player.GetLevelXP(2);

		Assert.Equal(2, player.Level);
		Assert.Equal(soft, player.SoftCurrency);
		Assert.Equal((int)LevelUpStates.None, player.LevelUpState);

		// int.MaxValue is clamped to GameData.MaxPlayerXP, and the level follows to
		// MaxPlayerLevel.
		player.XP = int.MaxValue;
		Assert.Equal(Singleton.GameData.MaxPlayerXP, player.XP);
		Assert.Equal(Singleton.GameData.MaxPlayerLevel, player.Level);
	}

	// Job 16
	[Fact]
	public void CompletedGoalStampsThePunchCardAndAFullCardPaysHardCurrency()
	{
		GameHarness.Boot();
		Singleton.Tutorial.Finish();
		MapWindow map = MapTests.LaunchToMap();
		PlayerData player = Singleton.PlayerData;
		Goal.Type type = player.GetGoals()[0];
		Goal goal = player.GetGoal(type);
		CumulativeGoal card = player.GetCumulativeGoal();
		// The punch card is left one short of its target, so a single completed goal fills it.
		player.ProgressCumulativeGoal(card.Target - 1);
		int hard = player.HardCurrency;
		// The ticket before completion also indexes GameData.CumulativeGoals in the last assert.
		int cardTicket = player.CumulativeTicket;

		// Progress is held back until a mission completes: even Target + 5 reads 0 here, and after
		// RedLab it reads Target, so it is capped.
		player.ProgressGoal(type, goal.Target + 5);
		Assert.Equal(0, player.GetGoal(type).Progress);
		player.CompleteMission("RedLab");
		Assert.Equal(goal.Target, player.GetGoal(type).Progress);

		map = MapTests.ReturnToMap();
		// The stamp and payout are checked only after the goal animation popup closes, within 1500
		// frames.
		Assert.True(GameHarness.RunUntil(() => !IsOpen<GoalAnimationPopup>(), 1500), "the goal animation did not finish");

		// The completed goal is removed, and the map refills the goal list up to
		// MapNarrative.MaxNumGoals.
		Assert.False(player.HasGoal(type));
		Assert.Equal(map.GetComponent<MapNarrative>().MaxNumGoals, player.GetNumGoals());
		Assert.Equal(hard + card.Reward, player.HardCurrency);
		Assert.Equal(cardTicket + 1, player.CumulativeTicket);
		Assert.Equal(0, player.GetCumulativeGoal().Progress);
		// The new card's target comes from CumulativeGoals at the old ticket value: a ticket that
		// was 2 becomes 3, and the target is CumulativeGoals[2].
		Assert.Equal(Singleton.GameData.CumulativeGoals[cardTicket].Target, player.GetCumulativeGoal().Target);
	}

	[Fact]
	public void GoalProgressReachesOnlyHeldGoalsAndOnlyOnceAtACompletedMission()
	{
		MapTests.BootToMap();
		PlayerData player = Singleton.PlayerData;
		Goal.Type held = player.GetGoals()[0];
		Assert.False(player.HasGoal(Goal.Type.KillBirds));

		player.ProgressGoal(held, 1);
		// KillBirds is not held, so this progress is dropped rather than added as a goal.
		player.ProgressGoal(Goal.Type.KillBirds, 3);
		// An unknown location applies no pending progress.
		player.CompleteMission("NoSuchLocation");
		Assert.Equal(0, player.GetGoal(held).Progress);

		// Completing a real mission applies the single pending point to the held goal only.
		player.CompleteMission("RedLab");
		Assert.Equal(1, player.GetGoal(held).Progress);
		Assert.False(player.HasGoal(Goal.Type.KillBirds));

		// A second completed mission leaves the progress at 1, so pending progress is applied
		// once.
		player.AddMission("YellowArea", 1, 7);
		player.CompleteMission("YellowArea");
		Assert.Equal(1, player.GetGoal(held).Progress);
	}

	// Job 17
	[Fact]
	public void StatisticsCompleteAnAchievementWhichTheAchievementsWindowShows()
	{
		GameHarness.Boot();
		Singleton.Tutorial.Finish();
		MapTests.LaunchToMap();
		PlayerData player = Singleton.PlayerData;
		GameData.AchievementData survivor = Singleton.GameData.Achievements.First(a => a.Id == (int)GameData.AchievementData.AchievementId.character_save_survivors);
		// One mission short of the achievement's count, a return to the map must not complete it.
		player.PlayerStatistics.NumMissionsCompleted = survivor.Count - 1;
		MapTests.ReturnToMap();
		Assert.False(player.IsAchievementCompleted(survivor));

		// Reaching the count completes it on the next map return, and a toast with its name
		// appears within two frames.
		player.PlayerStatistics.NumMissionsCompleted = survivor.Count;
		MapWindow map = MapTests.ReturnToMap();
		CommonGUI commonGUI = map.GetComponentInChildren<CommonGUI>();
		Assert.True(player.IsAchievementCompleted(survivor));
		Engine.RunFrames(2);
		AchievementPlate toast = Util.FindObjectOfType<AchievementPlate>();
		Assert.NotNull(toast);
		Assert.Equal(survivor.Name, toast.TitleText.Text);

		GameHarness.Tap(commonGUI.AchievementsButton);
		AchievementsWindow window = Util.FindObjectOfType<AchievementsWindow>();
		Engine.RunFrames(1);
		// The window lists one entry per achievement in GameData, and the completed one shows its
		// EarnedDescription.
		Assert.Equal(Singleton.GameData.Achievements.Length, window.List.Count);
		AchievementPlate plate = window.List.GetComponentsInChildren<AchievementPlate>().First(p => p.TitleText.Text == survivor.Name);
		Assert.Equal(survivor.EarnedDescription, plate.DescriptionText.Text);

		GameHarness.Tap(window.StatisticsButton);
		// The statistics tab lists one plate per public property of PlayerStatistics, found by
		// reflection, so adding a property changes the expected count; one plate must show the
		// mission count set above.
		Assert.Equal(typeof(PlayerStatistics).GetProperties().Length, window.List.Count);
		Assert.Contains(window.List.GetComponentsInChildren<StatisticsPlate>(), p => p.ProgressText.Text == survivor.Count.ToString());
		GameHarness.Tap(window.GetComponentInChildren<CommonGUI>().BackButton);
		Engine.RunFrames(1);
		Assert.Null(Util.FindObjectOfType<AchievementsWindow>());
	}

	// Job 18
	static string DailyBonusPath
	{
		// DailyBonus.xml in persistentDataPath, read and rewritten by SetPlayedDays.
		get { return Path.Combine(Application.persistentDataPath, "DailyBonus.xml"); }
	}

	// Rewrites the streak file as if the game had been played from streakStart to lastDay, each day's bonus taken.
	static void SetPlayedDays(int streakStart, int lastDay)
	{
		// Offsets are days relative to today: (-5, -2) means a streak that began five days ago and
		// was last played two days ago, leaving yesterday missed. The file and its three elements
		// must already exist, which is why each caller boots first.
		XDocument doc = XDocument.Load(DailyBonusPath);
		doc.Root.Element("StreakStart").Value = XmlDate(DateTime.Now.Date.AddDays(streakStart));
		doc.Root.Element("LastDay").Value = XmlDate(DateTime.Now.Date.AddDays(lastDay));
		// LastRewarded is set equal to LastDay, so the last played day counts as already claimed.
		doc.Root.Element("LastRewarded").Value = XmlDate(DateTime.Now.Date.AddDays(lastDay));
		doc.Save(DailyBonusPath);
	}

	static string XmlDate(DateTime day)
	{
		// DateTime.Now.Date keeps its Local kind, so RoundtripKind writes the local UTC offset
		// with the date.
		return System.Xml.XmlConvert.ToString(day, System.Xml.XmlDateTimeSerializationMode.RoundtripKind);
	}

	[Fact]
	public void TheFirstMapOfANewStreakDayGrantsThatDaysBonusOnce()
	{
		GameHarness.Boot();
		Singleton.Tutorial.Finish();
		// Played and claimed only yesterday, so today is the streak's second day and pays
		// DailyBonus[1].
		SetPlayedDays(-1, -1);
		GameData.DailyBonusData bonus = Singleton.GameData.DailyBonus[1];
		int soft = Singleton.PlayerData.SoftCurrency;

		MapTests.LaunchToMap();

		Assert.Equal(soft + bonus.SoftCurrency, Singleton.PlayerData.SoftCurrency);
		DailyBonusPopup popup = Util.FindObjectOfType<DailyBonusPopup>();
		Assert.EndsWith(DailyBonusPopup.GetBonusText(bonus), popup.TodayBonusText.Text);
		DailyBonusItemPlate[] plates = popup.GetComponentsInChildren<DailyBonusItemPlate>();
		Assert.Equal(Singleton.GameData.DailyBonus.Length, plates.Length);
		// One plate per bonus day, with exactly one marked as today.
		Assert.Single(plates, p => p.IsToday);
		GameHarness.Tap(popup.OkButton);
		Engine.RunFrames(1);
		Assert.Null(Util.FindObjectOfType<DailyBonusPopup>());
		// Claiming stamps today as last rewarded and leaves no unclaimed days.
		Assert.Equal(DateTime.Now.Date, DailyBonus.GetLastRewardedLocalTime().Date);
		Assert.Equal(0, DailyBonus.GetUnclaimedConsecutiveDays());

		// Claimed today: the next map and the next launch give nothing, and the reminder waits for tomorrow.
		MapTests.ReturnToMap();
		MapTests.LaunchToMap();
		Assert.Null(Util.FindObjectOfType<DailyBonusPopup>());
		Assert.Equal(soft + bonus.SoftCurrency, Singleton.PlayerData.SoftCurrency);
		// Pausing the app schedules notifications; the reminder must fire on tomorrow's date.
		App.Instance.gameObject.SendMessage("OnApplicationPause", true);
		Assert.Contains(ANotificationManager.Notifications, n => n.Message.StartsWith("New daily bonus available!") && n.FireTime.Date == DateTime.Now.Date.AddDays(1));
	}

	[Fact]
	public void AMissedDayRestartsTheStreakAndAnOwnedWeaponBonusGivesItsAlternative()
	{
		GameHarness.Boot();
		Singleton.Tutorial.Finish();
		// Yesterday was missed, so the streak restarts at one day and pays DailyBonus[0].
		SetPlayedDays(-5, -2);
		int soft = Singleton.PlayerData.SoftCurrency;
		MapTests.LaunchToMap();
		Assert.Equal(1, DailyBonus.GetTotalConsecutiveDays());
		Assert.Equal(soft + Singleton.GameData.DailyBonus[0].SoftCurrency, Singleton.PlayerData.SoftCurrency);

		// The tenth day in a row wraps round to the last day's weapon.
		GameData.DailyBonusData bonus = Singleton.GameData.DailyBonus[Singleton.GameData.DailyBonus.Length - 1];
		// Both items are resolved to shop item names; owning the weapon first is what makes the
		// bonus give the alternative consumable instead.
		string weapon = Singleton.ShopData.GetCommonShopItemByItem(bonus.Item).item;
		string alternative = Singleton.ShopData.GetCommonShopItemByItem(bonus.AlternativeItem).item;
		Singleton.PlayerData.AddWeapon(weapon);
		int count = Singleton.PlayerData.GetConsumableCount(alternative);
		// Nine played days through yesterday make today the tenth.
		SetPlayedDays(-9, -1);
		MapTests.LaunchToMap();

		Assert.Equal(count + 1, Singleton.PlayerData.GetConsumableCount(alternative));
	}

	// Job 24
	[Fact]
	public void TutorialStateAdvancesIsSavedAndTheNextLaunchResumesIt()
	{
		GameHarness.Boot();
		Assert.Equal(0, Singleton.PlayerData.TutorialState);
		Assert.True(Tutorial.IsRunning());
		// A fresh start at tutorial state 0 loads the Story1 mission's scene first.
		Assert.Equal(Singleton.GameData.Missions.First(m => m.Type == Mission.Type.Story1).Scene, Singleton.Loader.LevelToLoad.sceneName);

		Singleton.Tutorial.NextState();
		Assert.Equal(1, Singleton.PlayerData.TutorialState);

		// After a restart the saved state 1 is kept and the loader targets CityMap instead.
		GameHarness.Restart();
		Assert.Equal(1, Singleton.PlayerData.TutorialState);
		Assert.Equal("CityMap", Singleton.Loader.LevelToLoad.sceneName);

		Singleton.Tutorial.Finish();
		Engine.RunFrames(1);
		Assert.False(Tutorial.IsRunning());
		GameHarness.Restart();
		// A finished tutorial is saved as state 5.
		Assert.Equal(5, Singleton.PlayerData.TutorialState);
	}

	[Fact]
	public void ShopTutorialStepEndsWhenTheMedkitsAreBoughtAndASavedStateOutOfRangeEndsTheTutorial()
	{
		GameHarness.Boot();
		Singleton.Tutorial.NextState();
		CommonShopItem medkits = (CommonShopItem)Singleton.ShopData.GetShopItem(Tutorial.ItemNameToBuy1);

		// Buying Tutorial.ItemNameToBuy1 while at state 1 advances the tutorial to state 2.
		medkits.Purchase();

		Assert.Equal(2, Singleton.PlayerData.TutorialState);

		// A saved state of 9, past the finished value, is reset to 5 on the next launch and the
		// tutorial does not run.
		Singleton.PlayerData.TutorialState = 9;
		Singleton.PlayerData.ForceSave();
		GameHarness.Restart();
		Engine.RunFrames(1);
		Assert.Equal(5, Singleton.PlayerData.TutorialState);
		Assert.False(Tutorial.IsRunning());
	}

	// Job 25
	[Fact]
	public void ProgressIsSavedWhenChangedLoadedOnRelaunchAndResetToAFirstStart()
	{
		GameHarness.Boot();
		PlayerData player = Singleton.PlayerData;
		int firstSoft = player.SoftCurrency;
		player.ChangeSoftCurrency(777, null, "test");
		player.AddWeapon("Shotgun1");
		// One frame runs before Restart and no ForceSave is called; the asserts after the restart
		// show both changes were saved.
		Engine.RunFrames(1);

		GameHarness.Restart();
		Assert.Equal(firstSoft + 777, Singleton.PlayerData.SoftCurrency);
		Assert.True(Singleton.PlayerData.HasWeapon("Shotgun1"));

		Singleton.PlayerData.ResetProgress();
		// ResetProgress restarts the game itself; the test waits up to 900 frames for the
		// Singleton to exist with a level to load, then expects first-start values.
		Assert.True(GameHarness.RunUntil(() => Singleton.Exists() && Singleton.Loader.LevelToLoad != null, 900), "reset did not restart the game");
		Assert.Equal(firstSoft, Singleton.PlayerData.SoftCurrency);
		Assert.False(Singleton.PlayerData.HasWeapon("Shotgun1"));
		Assert.Equal(0, Singleton.PlayerData.TutorialState);
	}

	[Fact]
	public void AnUnreadableSaveStartsAfreshAndASaveFromOlderGameDataDropsItsMissions()
	{
		GameHarness.Boot();
		PlayerData player = Singleton.PlayerData;
		int firstSoft = player.SoftCurrency;
		player.ChangeSoftCurrency(50, null, "test");
		player.AddMission("RedLab", 0, 1);
		player.QueueMission(3);
		// Marking the data as not up to date before saving makes the next load keep currency but
		// drop active and queued missions.
		player.IsUpToDate = false;
		player.ForceSave();

		GameHarness.Restart();
		Assert.Equal(firstSoft + 50, Singleton.PlayerData.SoftCurrency);
		Assert.Equal(0, Singleton.PlayerData.GetNumActiveMissions());
		Assert.Equal(0, Singleton.PlayerData.GetNumQueuedMissions());

		// Text that is not a save makes the next launch start fresh at XP 1 and move the bad
		// content to a ".unreadable" file beside the save.
		File.WriteAllText(SavePath, "not a save");
		GameHarness.Restart();
		Assert.Equal(firstSoft, Singleton.PlayerData.SoftCurrency);
		Assert.Equal(1, Singleton.PlayerData.XP);
		Assert.Equal("not a save", File.ReadAllText(SavePath + ".unreadable"));
	}

	// Job 26
	static UIButton CheatButton(CheatsWindow window, string label)
	{
		// The cheat buttons are siblings of SourceButton and are matched by label prefix; First
		// throws if no label matches.
		return window.SourceButton.transform.parent.GetComponentsInChildren<UIButton>().First(b => b.spriteText.Text.StartsWith(label));
	}

	[Fact]
	public void CheatsWindowChangesCurrencyLevelAndGoals()
	{
		MapTests.BootToMap();
		PlayerData player = Singleton.PlayerData;
		int soft = player.SoftCurrency;
		int hard = player.HardCurrency;
		Singleton.UI.ShowCheatsWindow();
		CheatsWindow window = Util.FindObjectOfType<CheatsWindow>();

		// The cheats tab is opened before any cheat button is looked up.
		GameHarness.Tap(window.CheatsButton);
		GameHarness.Tap(CheatButton(window, "Add 1kk cash"));
		GameHarness.Tap(CheatButton(window, "Add 1kk hard"));
		Assert.Equal(soft + 1000000, player.SoftCurrency);
		Assert.Equal(hard + 1000000, player.HardCurrency);

		GameHarness.Tap(CheatButton(window, "+1 Level"));
		Assert.Equal(2, player.Level);
		// The +1 Level cheat pays LevelUpSC just like a natural level-up.
		Assert.Equal(soft + 1000000 + Singleton.GameData.GetPlayerLevelData(2).LevelUpSC, player.SoftCurrency);
		GameHarness.Tap(CheatButton(window, "-1 Level"));
		Assert.Equal(1, player.Level);

		GameHarness.Tap(CheatButton(window, "Complete goal"));
		// The cheat completes exactly one of the held goals.
		Assert.Single(player.GetGoals(), g => player.GetGoal(g).IsCompleted);
	}
}
