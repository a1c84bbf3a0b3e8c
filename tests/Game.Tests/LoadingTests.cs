// Loading: a level change through Loader and the Loading scene, the intro movie.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class LoadingTests
{
	/// <summary>
	/// Builds scene CityMap as one bare root object that the tests can find by name once it loads;
	/// unlike Level's version, it puts up no map window.
	/// </summary>
	static void BuildCityMapScene()
	{
		new GameObject("CityMapRoot");
	}

	[Fact]
	public void GoToCityMapPassesThroughLoadingScreenAndWaitsForTap()
	{
		GameHarness.Boot();
		// This state is saved before the restart so the second launch reads it from the persistent
		// folder; the next assertion shows that boot then aims its first level change at CityMap.
		Singleton.PlayerData.TutorialState = 5;
		Singleton.PlayerData.ForceSave();

		Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		scenes["Loading"] = Level.BuildLoadingScene;
		scenes["CityMap"] = BuildCityMapScene;
		// Restart returns only once Loader has a level to load, so LevelToLoad is set here, with
		// Loading and CityMap registered beside _Start.
		GameHarness.Restart(scenes);
		Assert.Equal("CityMap", Singleton.Loader.LevelToLoad.sceneName);

		// LevelToLoad goes back to null when the change is complete; 300 frames is the limit.
		Assert.True(GameHarness.RunUntil(() => Singleton.Loader.LevelToLoad == null, 300), "the level was not loaded");
		Assert.Equal("CityMap", Application.loadedLevelName);
		Assert.True(Loader.IsCityMapScene());
		Assert.Equal(Loader.LoaderState.Ready, Loader.State);
		Assert.True(Singleton.PlayerData.UpdateAllowed);
		Assert.NotNull(GameObject.Find("CityMapRoot"));

		Loading loading = Util.FindObjectOfType<Loading>();
		// The new save has no storyline progress, so the count reads 0 out of the storyline's
		// length.
		Assert.Equal("0/" + Singleton.GameData.GetStorylineLength(), loading.StoryProgressText.Text);
		Assert.False(string.IsNullOrEmpty(loading.WhiteHeader.Text));
		// Until the loading screen is tapped, Loading is not ready and time stays paused.
		Assert.False(Loading.IsReady);
		Assert.True(TimeControl.IsPaused());

		// This runs 6 frames, taps, then runs 2 more; after it the Loading object is gone and time
		// runs again.
		Level.TapLoadingScreen();

		Assert.True(Loading.IsReady);
		Assert.False(TimeControl.IsPaused());
		Assert.Null(Util.FindObjectOfType<Loading>());
	}

	[Fact]
	public void GameLevelKeepsHudAndSceneUntilLeftForCityMap()
	{
		GameHarness.Boot();
		Singleton.Tutorial.Finish();

		Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		scenes["Loading"] = Level.BuildLoadingScene;
		scenes["CityMap"] = BuildCityMapScene;
		scenes["Level1"] = () => new GameObject("LevelRoot");
		// These scenes are added to the engine Boot started, with no restart, so the launch's
		// statics and save stay as Boot left them.
		GameHarness.RegisterScenes(scenes);
		Singleton.Game.GoToGameLevel("Level1", Mission.Type.GetItems);
		Assert.True(GameHarness.RunUntil(() => Singleton.Loader.LevelToLoad == null, 300), "the level was not loaded");

		Assert.Equal("Level1", Application.loadedLevelName);
		Assert.True(Loader.IsGameScene());
		Assert.NotNull(GameObject.Find("LevelRoot"));
		Assert.NotNull(GameObject.Find("Hud").GetComponent<HudController>());
		// The Hud found by name is the same controller that the UI singleton holds.
		Assert.Same(GameObject.Find("Hud").GetComponent<HudController>(), Singleton.UI.Hud);
		Assert.True(Scene.Exists());
		// UpdateAllowed is false inside a game level and true again after leaving for the map, as
		// checked further down.
		Assert.False(Singleton.PlayerData.UpdateAllowed);
		Assert.Equal(Mission.Type.GetItems, Singleton.MetaMission.missionType);

		// The loading screen is dismissed and the fade allowed to finish before the level is left.
		Level.TapLoadingScreen();
		Assert.True(GameHarness.RunUntil(() => !Singleton.UI.Fader.IsFading(), 100));
		Singleton.Game.GoToCityMap();
		Assert.True(GameHarness.RunUntil(() => Singleton.Loader.LevelToLoad == null, 300), "the city map was not loaded");

		Assert.Equal("CityMap", Application.loadedLevelName);
		// Leaving for CityMap removes the Hud object, and Scene no longer exists.
		Assert.Null(GameObject.Find("Hud"));
		Assert.False(Scene.Exists());
		Assert.True(Singleton.PlayerData.UpdateAllowed);
		Level.TapLoadingScreen();
		Assert.True(Loading.IsReady);
	}

	[Fact]
	public void TrimmedLevelsLoadTheTrimmedVariantOfGameScenesOnly()
	{
		GameHarness.Boot();
		Singleton.Tutorial.Finish();
		// This is set on the running game: GoToGameLevel("Level1") then loads Level1_trimmed,
		// while CityMap keeps its plain name.
		Singleton.Quality.TrimmedLevels = true;

		Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		scenes["Loading"] = Level.BuildLoadingScene;
		scenes["CityMap"] = BuildCityMapScene;
		scenes["Level1_trimmed"] = () => new GameObject("TrimmedLevelRoot");
		GameHarness.RegisterScenes(scenes);
		Singleton.Game.GoToGameLevel("Level1", Mission.Type.GetItems);
		Assert.True(GameHarness.RunUntil(() => Singleton.Loader.LevelToLoad == null, 300), "the level was not loaded");
		Assert.Equal("Level1_trimmed", Application.loadedLevelName);
		Assert.True(Loader.IsGameScene());
		Level.TapLoadingScreen();
		Assert.True(GameHarness.RunUntil(() => !Singleton.UI.Fader.IsFading(), 100));

		Singleton.Game.GoToCityMap();
		Assert.True(GameHarness.RunUntil(() => Singleton.Loader.LevelToLoad == null, 300), "the city map was not loaded");
		Assert.Equal("CityMap", Application.loadedLevelName);
		Level.TapLoadingScreen();
	}

	[Fact]
	public void IntroPlaysMovieThenLoadsStart()
	{
		// Fresh resets the engine and picks a new folder but loads nothing, so the test loads
		// _Intro itself.
		GameHarness.Fresh();
		StartScene.Register();
		Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		scenes["_Intro"] = () => new GameObject("Intro").AddComponent<Intro>();
		GameHarness.RegisterScenes(scenes);
		Application.LoadLevel("_Intro");
		// The movie call shows only in the log captured over these 15 frames.
		string log = ServicesTests.CaptureLog(() => Engine.RunFrames(15));

		Assert.Contains("Handheld.PlayFullScreenMovie: Movies/", log);
		Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
		Assert.Equal("_Intro", Application.loadedLevelName);

		// After the movie, _Start follows within 30 frames, and boot goes on to the first level
		// change as in Restart.
		Assert.True(GameHarness.RunUntil(() => Application.loadedLevelName == "_Start", 30), "_Start was not loaded");
		Assert.True(GameHarness.RunUntil(() => Singleton.Exists() && Singleton.Loader.LevelToLoad != null, 900), "boot did not reach the first level change");
	}
}
