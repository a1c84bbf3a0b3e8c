// The city map board, the mission briefing and the infection level.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using Xunit;

public class MapTests
{
	// Builds the CityMap scene's MapScene object as the scene would and lets the map window start.
	public static MapNarrative OpenMap()
	{
		Level.BuildCityMapScene();
		Engine.RunFrames(2);
		return MapNarrative.Instance;
	}

	// The game saves and starts again on a save whose tutorial state leads to the map: from the program's
	// start through Loader and the loading screen to the city map.
	public static MapWindow LaunchToMap()
	{
		// The restart reads the saved state, so anything set on PlayerData before this call
		// (infection level, tutorial state) reaches the relaunched game only through this save.
		Singleton.PlayerData.ForceSave();
		// Scene builders keyed by scene name; Restart is handed only these two, the loading screen
		// and the city map.
		Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		scenes["Loading"] = Level.BuildLoadingScene;
		scenes["CityMap"] = Level.BuildCityMapScene;
		GameHarness.Restart(scenes);
		return WaitForMap();
	}

	// Back to the city map in the running game, as after a mission.
	public static MapWindow ReturnToMap()
	{
		Singleton.Game.GoToCityMap();
		return WaitForMap();
	}

	static MapWindow WaitForMap()
	{
		// Shared by LaunchToMap and ReturnToMap: loading is finished first, so the UI's MapWindow
		// is read only after the map scene is up; it reads null when the map is not open.
		Level.EndLoading();
		return Singleton.UI.MapWindow;
	}

	public static MapNarrative BootToMap()
	{
		GameHarness.Boot();
		// The tutorial is finished before the map opens, unlike the launch test that sets
		// TutorialState to 3 to get the tutorial's map popup.
		Singleton.Tutorial.Finish();
		return OpenMap();
	}

	public static MapLocation Location(MapNarrative map, string name)
	{
		// Linear search by GameObject name; the first match wins, and an unknown name returns
		// null, so a caller then fails on the .Button access.
		foreach (MapLocation location in map.GetComponentsInChildren<MapLocation>())
			if (location.name == name)
				return location;
		return null;
	}

	[Fact]
	public void MapBoardFillsMissionsAndGoals()
	{
		MapNarrative map = BootToMap();
		PlayerData player = Singleton.PlayerData;

		Assert.Equal(0, player.Act);
		Assert.True(player.IsUpToDate);
		Assert.Equal(Singleton.GameData.Acts[0].MaxMissions, player.GetNumRegularActiveMissions());
		Assert.Equal(0, player.GetMission("RedLab"));
		Assert.Equal(map.MaxNumGoals, player.GetNumGoals());
		Assert.Equal(map.MaxNumGoals, player.Ticket);
		Assert.True(player.HasCumulativeGoal());
		// A location gets a button exactly when it holds a mission, so locations without one
		// cannot be tapped.
		foreach (MapLocation location in map.GetComponentsInChildren<MapLocation>())
			Assert.Equal(location.HasMission, location.Button != null);

		CommonGUI bar = map.GetComponentInChildren<CommonGUI>();
		GameHarness.Tap(bar.GoalButton);
		// Tapping the goal button opens one panel per goal, and each panel's title must match its
		// goal's description.
		GoalGUI[] panels = bar.GetComponentsInChildren<GoalGUI>();
		Assert.Equal(player.GetNumGoals(), panels.Length);
		foreach (GoalGUI panel in panels)
			Assert.Equal(player.GetGoal(panel.GoalType).Description, panel.Title.Text);
	}

	[Fact]
	public void BriefingStartSetsLocationAndLoadsTheLevel()
	{
		MapNarrative map = BootToMap();
		MapLocation yellow = Location(map, "YellowArea");
		GameData.MissionData mission = yellow.MissionData;

		GameHarness.Tap(yellow.Button.GetComponent<UIButton>());
		UsualMissionInfoPopup popup = Util.FindObjectOfType<UsualMissionInfoPopup>();
		// The briefing's XP is checked against Mission.ExperienceBase for the location's type and
		// difficulty, with false as its third argument.
		Assert.Equal(Mission.ExperienceBase(mission.Type, yellow.MissionDifficulty, false).ToString(), popup.RewardXP.Text);
		GameHarness.Tap(popup.StartButton);

		Assert.Equal("YellowArea", Singleton.PlayerData.CurrentLocation);
		Assert.Equal(mission.Scene, Singleton.Loader.LevelToLoad.sceneName);
		Assert.Equal(mission.Type, Singleton.MetaMission.missionType);
	}

	[Fact]
	public void InfectionDecaysWithTimeAndZombieBombClearsIt()
	{
		GameHarness.Boot();
		Singleton.Tutorial.Finish();
		Engine.RunFrames(1);
		float max = Singleton.GameData.InfectionLevel.Max;
		Singleton.PlayerData.InfectionLevel = max;
		Singleton.PlayerData.ForceSave();
		Engine.Reset();
		// An hour passes while the game is closed.
		string save = Directory.GetFiles(Application.persistentDataPath, "*.savegame")[0];
		// The save is edited on disk between ForceSave and Restart, so the restarted game loads
		// the edited time.
		XDocument xml = XDocument.Load(save);
		XElement last = xml.Root.Element("LastInfectionLevelUpdateTime");
		// The stored value is a tick count; subtracting TicksPerHour moves it back one hour, so
		// the game counts 60 minutes since the last update.
		last.Value = (long.Parse(last.Value) - TimeSpan.TicksPerHour).ToString();
		xml.Save(save);

		GameHarness.Restart();
		Engine.RunFrames(1);
		// With a Max of 100 and 0.5 per minute, the expected level would be 100 - 60 * 0.5 = 70,
		// compared to two decimal places.
		Assert.Equal(max - 60 * Singleton.GameData.InfectionLevel.DecreasePerMin, Singleton.PlayerData.InfectionLevel, 2);

		// At the critical level a regular mission offers the zombie bomb instead of its briefing.
		Singleton.PlayerData.InfectionLevel = max;
		Singleton.PlayerData.AddConsumable("ZombieBomb", 1);
		MapNarrative map = OpenMap();
		// Opening the map here puts up a daily bonus popup, which is dismissed before a location
		// is tapped; if no popup exists, this line throws.
		GameHarness.Tap(Util.FindObjectOfType<DailyBonusPopup>().OkButton);
		GameHarness.Tap(Location(map, "YellowArea").Button.GetComponent<UIButton>());
		// The warning popup is not expected at once, so frames are run for up to 300 steps until
		// it exists.
		Assert.True(GameHarness.RunUntil(() => Util.FindObjectOfType<InfectionLevelPopup>() != null, 300));
		InfectionLevelPopup popup = Util.FindObjectOfType<InfectionLevelPopup>();
		GameHarness.Tap(popup.GetComponentInChildren<ConsumableStoreFrontItemPlate>().UseButton);
		Engine.RunFrames(1);

		Assert.Equal(0f, Singleton.PlayerData.InfectionLevel);
		Assert.Equal(0, Singleton.PlayerData.GetConsumableCount("ZombieBomb"));
		// Unity's overloaded equality makes a destroyed popup compare equal to null.
		Assert.True(popup == null);
	}

	[Fact]
	public void MapKeepsItsBoardOnTheNextVisit()
	{
		BootToMap();
		string board = Board();
		// A non-empty board keeps the equality check after the restart from passing trivially.
		Assert.NotEqual(string.Empty, board);

		GameHarness.Restart();
		OpenMap();

		Assert.Equal(board, Board());
		Assert.Equal(0, Singleton.PlayerData.GetNumQueuedMissions());
	}

	static string Board()
	{
		// Each location adds "name=MissionIndex/seed ", for example "YellowArea=1/42 ", in
		// hierarchy order, so the comparison also depends on that order.
		string board = string.Empty;
		foreach (MapLocation location in MapNarrative.Instance.GetComponentsInChildren<MapLocation>())
			board += location.name + "=" + location.MissionIndex + "/" + Singleton.PlayerData.GetMissionGenerationSeed(location.name) + " ";
		return board;
	}

	[Fact]
	public void NextActLocksItsStoryMissionUntilEnoughMissionsAreDone()
	{
		GameHarness.Boot();
		Singleton.Tutorial.Finish();
		// With this ticket set before the map opens, the map comes up in act index 2, and RedLab
		// holds Story3.
		Singleton.PlayerData.StorylineTicket = 2;
		MapNarrative map = OpenMap();
		GameData.Act act = Singleton.GameData.Acts[2];
		Assert.Equal(2, Singleton.PlayerData.Act);
		Assert.Equal(Mission.Type.Story3, Location(map, "RedLab").MissionData.Type);
		Assert.InRange(Singleton.PlayerData.GetNumRegularActiveMissions(), 1, act.MaxMissions);

		GameHarness.Tap(Location(map, "RedLab").Button.GetComponent<UIButton>());
		MissionLockedPopup locked = Util.FindObjectOfType<MissionLockedPopup>();
		// The locked popup's text is built from the act's Required mission count.
		Assert.Equal("Complete " + act.Required + " missions to unlock.", locked.DescriptionText.Text);
		GameHarness.Tap(locked.OkButton);
		Engine.RunFrames(1);
		Assert.True(locked == null);

		// With the act's missions done the briefing opens, and a story mission raises the infection.
		Singleton.PlayerData.StorylineProgress = act.Required;
		GameHarness.Tap(Location(map, "RedLab").Button.GetComponent<UIButton>());
		UsualMissionInfoPopup briefing = Util.FindObjectOfType<UsualMissionInfoPopup>();
		Assert.Equal(Singleton.GameData.GetMissionStoryline(Mission.Type.Story3).RewardHC.ToString(), briefing.RewardHard.Text);
		GameHarness.Tap(briefing.StartButton);
		// The level is expected to go from this boot's starting value to exactly one mission's
		// InfectionLevelPerMission.
		Assert.Equal(Singleton.GameData.GetCurrentPlayerLevelData().InfectionLevelPerMission, Singleton.PlayerData.InfectionLevel);
		Assert.Equal("RedLab", Singleton.PlayerData.CurrentLocation);
	}

	[Fact]
	public void CriticalInfectionShowsTheWarningAndThePauseRemindsWhenAMissionIsPossibleAgain()
	{
		GameHarness.Boot();
		Singleton.Tutorial.Finish();
		Engine.RunFrames(1);
		Singleton.PlayerData.InfectionLevel = Singleton.GameData.InfectionLevel.Max;
		MapWindow map = LaunchToMap();

		InfectionLevelIndicator meter = map.GetComponentInChildren<InfectionLevelIndicator>();
		Assert.True(map.GetComponentInChildren<InfectionLevelWarning>().gameObject.activeInHierarchy);
		Assert.True(meter.ProgressBar.Value > 0.9f);

		// Sending OnApplicationPause directly imitates the app going to the background, which
		// schedules the notifications.
		App.Instance.gameObject.SendMessage("OnApplicationPause", true);
		// These are the minutes needed for one mission's worth of infection to decay; 30 per
		// mission at 0.5 per minute gives 60, and the reminder must fire between 59 and 60 minutes
		// from now.
		float minutes = Singleton.GameData.GetCurrentPlayerLevelData().InfectionLevelPerMission / Singleton.GameData.InfectionLevel.DecreasePerMin;
		ANotificationManager.Notification reminder = ANotificationManager.Notifications.First(n => n.Message.StartsWith("Infection level is low again!"));
		Assert.InRange((reminder.FireTime - DateTime.Now).TotalMinutes, minutes - 1, minutes);
	}

	[Fact]
	public void MapShowsTheCityMapPopupOfTheTutorialsState()
	{
		GameHarness.Boot();
		// This tutorial state leads to the survival-mode introduction, whose map popup offers a
		// shotgun.
		Singleton.PlayerData.TutorialState = 3;
		LaunchToMap();

		Assert.True(Singleton.Tutorial.TutorialStateIs<Tutorial.SurvivalModeIntroduction>());
		Assert.Contains(Singleton.UI.OpenedWindows.OfType<WeaponSellPopup>(), p => p.TitleText.Text == "GET A SHOTGUN");
	}

	[Fact]
	public void MainThemePlaysWhileTheMapIsOpen()
	{
		GameHarness.Boot();
		Singleton.Tutorial.Finish();
		LaunchToMap();
		Assert.True(Singleton.MainTheme.MainThemeIsPlaying);
		// Played again while it fades out, the theme fades back in and keeps playing.
		Singleton.MainTheme.StopMainTheme();
		Engine.RunSeconds(1);
		Singleton.MainTheme.PlayMainTheme();
		Engine.RunSeconds(4);
		Assert.True(Singleton.MainTheme.MainThemeIsPlaying);

		Singleton.Game.GoToGameLevel("Level1", Mission.Type.GetItems);
		// The theme is checked only once the map window is gone, up to 100 steps after the level
		// is requested.
		Assert.True(GameHarness.RunUntil(() => Singleton.UI.MapWindow == null, 100));
		Assert.False(Singleton.MainTheme.MainThemeIsPlaying);
	}
}
