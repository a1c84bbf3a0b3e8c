// Settings and audio: the pause window opens the settings window, whose changes are saved on Accept and loaded on
// the next launch, the back button and info screens; volumes and quality flags.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SettingsTests
{
	/// <summary>
	/// Maps a 0..1 value onto the slider's width around its centre: at x 10 with width 4, a value
	/// of 0.25 gives 10 - 2 + 1 = 9. The ray starts at z -100 and points forward.
	/// </summary>
	static void Drag(UISimpleSlider slider, float value)
	{
		POINTER_INFO ptr = new POINTER_INFO();
		ptr.evt = POINTER_INFO.INPUT_EVENT.DRAG;
		ptr.ray = new Ray(new Vector3(slider.transform.position.x - slider.Width * 0.5f + slider.Width * value, 0f, -100f), Vector3.forward);
		slider.OnInput(ref ptr);
	}

	static SettingsWindow OpenSettingsFromPause()
	{
		Singleton.UI.ShowPauseWindow();
		Engine.RunFrames(1);
		PauseWindow pause = Util.FindObjectOfType<PauseWindow>();
		// The Settings button is found by its text; tapping it replaces the pause window with the
		// settings window.
		UIButton settings = pause.ButtonsGrid.GetComponentsInChildren<UIButton>().First(b => b.Text == "Settings");
		GameHarness.Tap(settings);
		Engine.RunFrames(1);
		Assert.Null(Util.FindObjectOfType<PauseWindow>());
		return Util.FindObjectOfType<SettingsWindow>();
	}

	// Rows in order: Sound, Music, Sensitivity sliders; Notifications, Alternative fire, swipe, Invert Y toggles.
	static UISimpleSlider[] Sliders(SettingsWindow window)
	{
		return window.ElementsLayout.GetComponentsInChildren<UISimpleSlider>();
	}

	static UIOnOffButtons[] Toggles(SettingsWindow window)
	{
		return window.ElementsLayout.GetComponentsInChildren<UIOnOffButtons>();
	}

	[Fact]
	public void SettingsChangedInWindowAreSavedOnAcceptAndLoadedOnNextLaunch()
	{
		GameHarness.Boot();
		SettingsWindow window = OpenSettingsFromPause();
		// Sensitivity starts at 0.5 on the slider; after a drag to 0.75 the saved Sensitivity
		// reads 1.5, so it is not stored as the raw slider value.
		Assert.Equal(0.5f, Sliders(window)[2].Value);

		Drag(Sliders(window)[0], 0.25f);
		Drag(Sliders(window)[1], 0.5f);
		Drag(Sliders(window)[2], 0.75f);
		// Toggle 0 is Notifications, and toggle 3 is Invert Y per the row order.
		GameHarness.Tap(Toggles(window)[0].OffButton);
		GameHarness.Tap(Toggles(window)[3].OffButton);
		// The sound volume changes live, before Accept is tapped.
		Assert.Equal(0.25f, Singleton.Settings.SoundVolume, 3);
		GameHarness.Tap(window.AcceptButton);
		Engine.RunFrames(1);

		// Accept returns to the pause window and applies Notifications off to the notification
		// manager as well.
		Assert.Null(Util.FindObjectOfType<SettingsWindow>());
		Assert.NotNull(Util.FindObjectOfType<PauseWindow>());
		Assert.False(Singleton.Settings.Notifications);
		Assert.False(ANotificationManager.IsEnabled());

		// Restart reloads every value from the saved settings file.
		GameHarness.Restart();
		Settings settings = Singleton.Settings;
		Assert.Equal(0.25f, settings.SoundVolume, 3);
		Assert.Equal(0.5f, settings.MusicVolume, 3);
		Assert.Equal(1.5f, settings.Sensitivity, 3);
		Assert.False(settings.Notifications);
		Assert.True(settings.InvertYAxis);
		// MiniZombieControls was not touched and must load as false.
		Assert.False(settings.MiniZombieControls);
	}

	[Fact]
	public void CancelDropsToggleChangesAndSavesNothing()
	{
		GameHarness.Boot();
		string file = Path.Combine(AJavaTools.GameInfo.GetFilesPath(), Const.SettingsFileName);
		// The settings file's text is captured before the window opens so it can be compared after
		// Cancel.
		string saved = File.ReadAllText(file);
		SettingsWindow window = OpenSettingsFromPause();

		GameHarness.Tap(Toggles(window)[0].OffButton);
		GameHarness.Tap(window.CancelButton);
		Engine.RunFrames(1);

		// Cancel restores the Notifications toggle and leaves the file unchanged.
		Assert.True(Singleton.Settings.Notifications);
		Assert.NotNull(Util.FindObjectOfType<PauseWindow>());
		Assert.Equal(saved, File.ReadAllText(file));
	}

	static void Back()
	{
		// Escape acts as the back button; one frame lets the UI handle it.
		Input.PressKey(KeyCode.Escape);
		Engine.RunFrames(1);
	}

	[Fact]
	public void BackButtonClosesInfoScreenAndAsksBeforeQuittingTheTutorial()
	{
		GameHarness.Boot();
		Singleton.UI.ShowPauseWindow();
		Engine.RunFrames(1);
		GameHarness.Tap(Util.FindObjectOfType<PauseWindow>().ButtonsGrid.GetComponentsInChildren<UIButton>().First(b => b.Text == "About"));
		Engine.RunFrames(1);
		Assert.Equal("About", Util.FindObjectOfType<TextWindow>().TitleText.Text);

		Back();
		Engine.RunFrames(1);
		// Back from the About screen closes it and leaves the pause window showing.
		Assert.Null(Util.FindObjectOfType<TextWindow>());
		PauseWindow pause = Util.FindObjectOfType<PauseWindow>();
		GameHarness.Tap(pause.ButtonsGrid.GetComponentsInChildren<UIButton>().First(b => b.Text == "Continue"));
		Engine.RunFrames(1);
		Assert.Null(Util.FindObjectOfType<PauseWindow>());

		// A mission's Hud and $Scene, as Loader.PreLoad makes them.
		Object.Instantiate(Resources.Load("Hud"));
		new GameObject("$Scene").AddComponent<Scene>();
		Engine.RunFrames(1);
		// With a mission's Hud and $Scene present, back brings up the localized quit prompt, and
		// answering yes leads to a quit request within a second.
		Back();
		PopupControl prompt = Util.FindObjectOfType<PopupControl>();
		Assert.Equal(AJavaTools.UI.GetString("game_are_you_sure_you_want_to_quit"), prompt._msgLabel.Text);
		GameHarness.Tap(prompt.ButtonLayout.GetComponentsInChildren<UIButton>().First(b => b.Text == AJavaTools.UI.GetString("game_yes")));
		Engine.RunSeconds(1f);
		Assert.True(Engine.QuitRequested);
	}

	static AudioSource Source(GameObject root, AudioClip clip)
	{
		// The first AudioSource under root playing the clip; First throws if none is.
		return root.GetComponentsInChildren<AudioSource>().First(s => s.clip == clip);
	}

	[Fact]
	public void MusicAndSoundVolumesFollowSettings()
	{
		GameHarness.Boot();
		Settings settings = Singleton.Settings;
		settings.MusicVolume = 0.4f;
		Singleton.MainTheme.PlayMainTheme();
		Engine.RunSeconds(2f);
		AudioSource theme = Singleton.MainTheme.GetComponentsInChildren<AudioSource>().First(s => s.clip.name == "22Khz/main_theme");
		// The main theme plays at the music volume after two seconds.
		Assert.Equal(0.4f, theme.volume, 3);

		settings.MusicVolume = 0.2f;
		Engine.RunSeconds(0.5f);
		// A later change reaches the already playing theme within half a second.
		Assert.Equal(0.2f, theme.volume, 3);

		GameObject level = new GameObject("$Scene");
		level.AddComponent<Scene>();
		MusicManager music = level.GetComponentInChildren<MusicManager>();
		MusicManager.OnSpawn(3, 0);
		Engine.RunSeconds(2.5f);
		AudioSource track = Source(music.gameObject, music.Impedence[0]);
		// A level track plays at MusicManager's own volume times the setting, for example
		// MusicVolume times 0.2; with the setting raised to 1 it equals MusicVolume with no frame
		// run.
		Assert.Equal(music.MusicVolume * 0.2f, track.volume, 3);
		settings.MusicVolume = 1f;
		Assert.Equal(music.MusicVolume, track.volume, 3);

		settings.SoundVolume = 0.3f;
		AudioClip tap = SoundManager.Play("UI/generic_button_tap", false);
		// UI sounds play at the sound volume setting.
		Assert.Equal(0.3f, Source(level, tap).volume, 3);

		// A quiet sound fading in keeps its own volume and fade under the setting.
		AudioClip quiet = SoundManager.Play("UI/shop_item_used", SoundManager.PriorityDefault, 0.5f, 0f, true, 1f, 0f);
		Engine.RunSeconds(0.5f);
		// After half a second the bounds are 0.5 × 0.4 × 0.3 = 0.06 and 0.5 × 0.6 × 0.3 = 0.09,
		// meaning the sound is at 40% to 60% of its own 0.5 volume under the 0.3 setting.
		Assert.InRange(Source(level, quiet).volume, 0.5f * 0.4f * 0.3f, 0.5f * 0.6f * 0.3f);
	}

	[Fact]
	public void LowQualityPresetTurnsOffQualityFeatures()
	{
		GameHarness.Boot();
		// The preset is restored in finally so later tests do not run at the lowest quality.
		int preset = QualitySettings.GetQualityLevel();
		try
		{
			QualitySettings.SetQualityLevel(0);
			Singleton.Quality.UpdateQualitySetup();

			Assert.True(Singleton.Quality.TrimmedLevels);
			Assert.Equal(8, Singleton.Quality.ZombiesLimit);
			GameObject garbage = new GameObject("Garbage");
			garbage.AddComponent<OptionalObject>().ObjectType = OptionalObject.Type.GARBAGE;
			Scene scene = new GameObject("$Scene").AddComponent<Scene>();
			Engine.RunFrames(1);
			// Unity's overloaded == is true for a destroyed object, so spawning the Scene removed
			// the garbage OptionalObject.
			Assert.True(garbage == null);
			Assert.Equal("EffectsManagerLowQuality(Clone)", Scene.EffectsManager.name);

			// The highest preset turns trimmed levels off and garbage back on.
			QualitySettings.SetQualityLevel(QualitySettings.names.Length - 1);
			Singleton.Quality.UpdateQualitySetup();
			Assert.False(Singleton.Quality.TrimmedLevels);
			Assert.True(Singleton.Quality.GarbageOnScene);
		}
		finally
		{
			QualitySettings.SetQualityLevel(preset);
		}
	}
}
