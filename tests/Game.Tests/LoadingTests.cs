// Area D, loading: a level change through Loader and the Loading scene (job 2), the intro movie (job 3).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class LoadingTests
{
	// Scene "Loading" as the Unity scene holds it: the Loading component and the sprites and texts it fills.
	public static void BuildLoadingScene()
	{
		GameObject root = new GameObject("Loading");
		root.SetActive(false);
		Loading loading = root.AddComponent<Loading>();
		loading.ImageLeftTextureName = "loading_back_1";
		loading.ImageRightTextureName = "loading_back_r";
		loading.ImageLeft = Child<UISingleSprite>(root, "ImageLeft");
		loading.ImageRight = Child<UISingleSprite>(root, "ImageRight");
		loading.ImageConsumable = Child<UISingleSprite>(root, "ImageConsumable");
		loading.ImageLeftArrow = Child<UISingleSprite>(root, "ImageLeftArrow");
		loading.ImageRightArrow = Child<UISingleSprite>(root, "ImageRightArrow");
		loading.ImageCharacter = Child<UISingleSprite>(root, "ImageCharacter");
		loading.ImageLoadingLogo1 = Child<UISingleSprite>(root, "ImageLoadingLogo1");
		loading.ImageLoadingLogo2 = Child<UISingleSprite>(root, "ImageLoadingLogo2");
		loading.ImageLoadingGlow = Child<UISingleSprite>(root, "ImageLoadingGlow");
		loading.TipLabel = Child<SpriteText>(root, "TipLabel");
		loading.RedHeader = Child<SpriteText>(root, "RedHeader");
		loading.RedText = Child<SpriteText>(root, "RedText");
		loading.WhiteHeader = Child<SpriteText>(root, "WhiteHeader");
		loading.WhiteText = Child<SpriteText>(root, "WhiteText");
		loading.LoadingText = Child<SpriteText>(root, "LoadingText");
		loading.StoryProgressText = Child<SpriteText>(root, "StoryProgressText");
		loading.StoryProgressTitle = Child<SpriteText>(root, "StoryProgressTitle");
		root.SetActive(true);
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		child.AddComponent<UIAlign>();
		return child.AddComponent<T>();
	}

	// The tap that dismisses the loading screen once the level is in.
	public static void TapLoadingScreen()
	{
		Engine.RunFrames(6);
		Util.FindObjectOfType<Loading>().AllInputDelegate(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP });
		Engine.RunFrames(2);
	}

	static void BuildCityMapScene()
	{
		new GameObject("CityMapRoot");
	}

	[Fact]
	public void GoToCityMapPassesThroughLoadingScreenAndWaitsForTap()
	{
		GameHarness.Boot();
		Singleton.PlayerData.TutorialState = 5;
		Singleton.PlayerData.ForceSave();

		Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		scenes["Loading"] = BuildLoadingScene;
		scenes["CityMap"] = BuildCityMapScene;
		GameHarness.Restart(scenes);
		Assert.Equal("CityMap", Singleton.Loader.LevelToLoad.sceneName);

		Assert.True(GameHarness.RunUntil(() => Singleton.Loader.LevelToLoad == null, 300), "the level was not loaded");
		Assert.Equal("CityMap", Application.loadedLevelName);
		Assert.True(Loader.IsCityMapScene());
		Assert.Equal(Loader.LoaderState.Ready, Loader.State);
		Assert.True(Singleton.PlayerData.UpdateAllowed);
		Assert.NotNull(GameObject.Find("CityMapRoot"));

		Loading loading = Util.FindObjectOfType<Loading>();
		Assert.Equal("0/" + Singleton.GameData.GetStorylineLength(), loading.StoryProgressText.Text);
		Assert.False(string.IsNullOrEmpty(loading.WhiteHeader.Text));
		Assert.False(Loading.IsReady);
		Assert.True(TimeControl.IsPaused());

		TapLoadingScreen();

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
		scenes["Loading"] = BuildLoadingScene;
		scenes["CityMap"] = BuildCityMapScene;
		scenes["Level1"] = () => new GameObject("LevelRoot");
		GameHarness.RegisterScenes(scenes);
		Singleton.Game.GoToGameLevel("Level1", Mission.Type.GetItems);
		Assert.True(GameHarness.RunUntil(() => Singleton.Loader.LevelToLoad == null, 300), "the level was not loaded");

		Assert.Equal("Level1", Application.loadedLevelName);
		Assert.True(Loader.IsGameScene());
		Assert.NotNull(GameObject.Find("LevelRoot"));
		Assert.NotNull(GameObject.Find("Hud").GetComponent<HudController>());
		Assert.Same(GameObject.Find("Hud").GetComponent<HudController>(), Singleton.UI.Hud);
		Assert.True(Scene.Exists());
		Assert.False(Singleton.PlayerData.UpdateAllowed);
		Assert.Equal(Mission.Type.GetItems, Singleton.MetaMission.missionType);

		TapLoadingScreen();
		Assert.True(GameHarness.RunUntil(() => !Singleton.UI.Fader.IsFading(), 100));
		Singleton.Game.GoToCityMap();
		Assert.True(GameHarness.RunUntil(() => Singleton.Loader.LevelToLoad == null, 300), "the city map was not loaded");

		Assert.Equal("CityMap", Application.loadedLevelName);
		Assert.Null(GameObject.Find("Hud"));
		Assert.False(Scene.Exists());
		Assert.True(Singleton.PlayerData.UpdateAllowed);
		TapLoadingScreen();
		Assert.True(Loading.IsReady);
	}

	[Fact]
	public void TrimmedLevelsLoadTheTrimmedVariantOfGameScenesOnly()
	{
		GameHarness.Boot();
		Singleton.Tutorial.Finish();
		Singleton.Quality.TrimmedLevels = true;

		Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		scenes["Loading"] = BuildLoadingScene;
		scenes["CityMap"] = BuildCityMapScene;
		scenes["Level1_trimmed"] = () => new GameObject("TrimmedLevelRoot");
		GameHarness.RegisterScenes(scenes);
		Singleton.Game.GoToGameLevel("Level1", Mission.Type.GetItems);
		Assert.True(GameHarness.RunUntil(() => Singleton.Loader.LevelToLoad == null, 300), "the level was not loaded");
		Assert.Equal("Level1_trimmed", Application.loadedLevelName);
		Assert.True(Loader.IsGameScene());
		TapLoadingScreen();
		Assert.True(GameHarness.RunUntil(() => !Singleton.UI.Fader.IsFading(), 100));

		Singleton.Game.GoToCityMap();
		Assert.True(GameHarness.RunUntil(() => Singleton.Loader.LevelToLoad == null, 300), "the city map was not loaded");
		Assert.Equal("CityMap", Application.loadedLevelName);
		TapLoadingScreen();
	}

	[Fact]
	public void IntroPlaysMovieThenLoadsStart()
	{
		GameHarness.Fresh();
		StartScene.Register();
		Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		scenes["_Intro"] = () => new GameObject("Intro").AddComponent<Intro>();
		GameHarness.RegisterScenes(scenes);
		Application.LoadLevel("_Intro");
		string log = ServicesTests.CaptureLog(() => Engine.RunFrames(15));

		Assert.Contains("Handheld.PlayFullScreenMovie: Movies/", log);
		Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
		Assert.Equal("_Intro", Application.loadedLevelName);

		Assert.True(GameHarness.RunUntil(() => Application.loadedLevelName == "_Start", 30), "_Start was not loaded");
		Assert.True(GameHarness.RunUntil(() => Singleton.Exists() && Singleton.Loader.LevelToLoad != null, 900), "boot did not reach the first level change");
	}
}
