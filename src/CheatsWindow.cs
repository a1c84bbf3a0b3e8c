/*
 * Builds a developer cheat and debug menu at runtime by cloning a hidden template button into
 * pages of buttons. Each page method first calls Clear to destroy the previous page's clones, then
 * calls AddCheatButton once per entry with a label function and a click action. Labels are re-read
 * after every click, so toggle buttons show their new state. Some actions open a sub-page, which
 * replaces the current buttons, and others close the window. Which entries appear depends on
 * whether Loader reports a game scene.
 */
using System.Collections.Generic;
using Zenmetor.Localization;
using UnityEngine;

public class CheatsWindow : UIWindow
{
	/// <summary>
	/// Used only by OpenMissions to size a page as 20 mission buttons plus one "Next Page" button;
	/// AddCheatButton does not enforce it.
	/// </summary>
	private const int MaxButtons = 21;
	/// <summary>
	/// Template that every menu button is cloned from; clones are parented under its parent so they
	/// share its layout space.
	/// </summary>
	public UIButton SourceButton;
	public UIButton CheatsButton;
	public UIButton DebugButton;
	public UIButton MissionsButton;
	public UIButton CloseButton;

	/// <summary>
	/// Produces a button label; called once when the button is created and again after each click.
	/// </summary>
	private delegate string TextSetter();

	/// <summary>
	/// Grid slot of the next button to be added; Clear resets it so each page starts at the
	/// top-left slot.
	/// </summary>
	private int _buttonsCount;
	/// <summary>
	/// Tracks every cloned button so Clear can destroy the whole page.
	/// </summary>
	private List<GameObject> _createdObjects = new List<GameObject>();

	protected override void Start()
	{
		base.Start();
		// Hides the template so only the clones are visible.
		SourceButton.gameObject.SetActiveRecursively(false);
		Close();
	}

	void OpenCheats()
	{
		Clear();
		bool isGameScene = Loader.IsGameScene();
		if (isGameScene)
		{
			// These labels read the current setting, so after a click the label refresh shows the
			// toggled value.
			AddCheatButton(() => string.Format("Invulnerable (O): {0}", Singleton.Settings.InvulnerablePlayer), () => Cheat.InvulnerablePlayer());
			AddCheatButton(() => string.Format("Invuln. survivor (P): {0}", Singleton.Settings.InvulnerableSurvivor), () => Cheat.InvulnerableSurvivor());
			AddCheatButton(() => "Kill enemies (K)", () =>
			{
				Cheat.KillEnemies();
				Close();
			});
			AddCheatButton(() => "Complete mission (M)", () =>
			{
				Cheat.CompleteMission();
				Close();
			});
			AddCheatButton(() => "Complete task (N)", () =>
			{
				Cheat.CompleteTask();
				Close();
			});
			AddCheatButton(() => "Resupply ammo (,)", () =>
			{
				Cheat.Resupply();
				Close();
			});
		}
		else
		{
			// Toggles infection between zero and the maximum defined in game data; the label
			// changes to match.
			AddCheatButton(() => Singleton.PlayerData.InfectionLevel > 0 ? "Disinfect!" : "Infect!", () =>
			{
				Singleton.PlayerData.InfectionLevel = Singleton.PlayerData.InfectionLevel > 0 ? 0f : Singleton.GameData.InfectionLevel.Max;
			});
		}
		AddCheatButton(() => "Add 1kk cash", () => Singleton.PlayerData.ChangeSoftCurrency(1000000, null, "Cheat"));
		AddCheatButton(() => "Add 1kk hard", () => Singleton.PlayerData.CheatHardCurrency += 1000000);
		// Adding the difference sets XP exactly to the target, e.g. XP 150 with NextLevelXP 200
		// adds 50, giving 200.
		AddCheatButton(() => "+1 Level", () => Singleton.PlayerData.XP += Singleton.PlayerData.NextLevelXP - Singleton.PlayerData.XP);
		AddCheatButton(() => "-1 Level", () => Singleton.PlayerData.XP += Singleton.PlayerData.PrevLevelXP - Singleton.PlayerData.XP);
		AddCheatButton(() => "Finish tutorial", () =>
		{ 
			// Does nothing if no tutorial is present; in a game scene it also completes the
			// mission and closes.
			if (Singleton.Tutorial)
			{
				Singleton.Tutorial.Finish();
				if (isGameScene)
				{
					Cheat.CompleteMission();
					Close();
				}
			}});
		AddCheatButton(() => "Reset progress", () => Singleton.PlayerData.ResetProgress());
		AddCheatButton(() => "Restart app", () => Application.LoadLevel(0));
		AddCheatButton(() => "Complete goal (.)", () =>
		{
			Cheat.CompleteGoal();
			Close();
		});
		AddCheatButton(() => "Simplify achievements", () =>
		{foreach (var achievement in Singleton.GameData.Achievements) achievement.Count = 5;});
	}

	void OpenDebug()
	{
		Clear();
		bool generalScene = Loader.IsGameScene();
		AddCheatButton(() => string.Format("Show full fps stats: {0}", Singleton.FpsCounter.showFullFpsInfo),
		              () => Util.Invert(ref Singleton.FpsCounter.showFullFpsInfo));
		AddCheatButton(() => string.Format("Show fps: {0}", Singleton.FpsCounter.enabled),
		               () => Singleton.FpsCounter.enabled = !Singleton.FpsCounter.enabled);
		AddCheatButton(() => string.Format("Show debug info: {0}", Singleton.FpsCounter.showDebugInfo),
		               () => Util.Invert(ref Singleton.FpsCounter.showDebugInfo));
		AddCheatButton(() => "Fill memory",
		               () =>
		{
			// Creates at most one MemoryFiller object, however many times the button is pressed.
			if (!Util.FindObjectOfType<MemoryFiller>())
			{
				new GameObject("MemoryFiller", typeof(MemoryFiller));
			}
			Close();	
		});
		AddCheatButton(() => string.Format("{0} strings decoration", Boot.DecorationOfLocalizedStringsEnabled ? "Disable" : "Enable"),
		               () => Boot.EnableDecorationOfLocalizedStrings(!Boot.DecorationOfLocalizedStringsEnabled));
		AddCheatButton(() => "Quality Setup...", OpenQuality);
		AddCheatButton(() => string.Format("Language: {0}", Strings.Locale), 
		               () =>
		{
			// Cycles to the next supported locale and wraps, e.g. with 3 locales, index 2 becomes
			// (2+1)%3=0. An unknown locale gives IndexOf -1, which maps to index 0. Asset mapping
			// is rebuilt afterwards for the new locale.
			Strings.Locale = Const.supportedLocales[(Const.supportedLocales.IndexOf(Strings.Locale) + 1) % Const.supportedLocales
				.Count];
			Singleton.InitAssetMapping();
		});
		AddCheatButton(() => "Load arena stage...", OpenArenaStages);
		AddCheatButton(() => "Complete all arena goals", () => { ArenaWaves.CompleteAllCurrentGoals(); });
		if (generalScene)
		{
			AddCheatButton(() => string.Format("Change visual effect: {0}", Scene.Camera.CameraEffect), () =>
			{
				MiniZombieCamera.Effect cameraEffect = Scene.Camera.CameraEffect;
				Scene.Camera.CameraEffect = cameraEffect + 1;
				// Stepping past the last effect reaches the Count sentinel, so the effect wraps
				// back to Normal.
				if (Scene.Camera.CameraEffect >= MiniZombieCamera.Effect.Count) Scene.Camera.CameraEffect = MiniZombieCamera.Effect.Normal;
				Close();
			});
			AddCheatButton(() => string.Format("Combo Counter: {0}", Scene.inst.GetComponent<ComboCounter>() != null), () =>
			{
				if (!Scene.inst.GetComponent<ComboCounter>())
				{
					Scene.inst.gameObject.AddComponent<ComboCounter>();
				}
				else
				{
					Destroy(Scene.inst.GetComponent<ComboCounter>());
				}
			});
			AddCheatButton(() => string.Format("Zombie Update: {0}", Singleton.Settings.ZombieUpdate), () =>
			{
				Util.Invert(ref Singleton.Settings.ZombieUpdate);
				// The spawner is told to reapply its settings so the flipped flag takes effect on
				// existing zombies.
				Scene.Spawner.UpdateZombieSettings();
			});
			AddCheatButton(() => string.Format("Zombie Render: {0}", Singleton.Settings.ZombieRender), () =>
			{
				Util.Invert(ref Singleton.Settings.ZombieRender);
				Scene.Spawner.UpdateZombieSettings();
			});
			AddCheatButton(() => string.Format("Zombie Animations: {0}", Singleton.Settings.ZombieAnimations), () =>
			{
				Util.Invert(ref Singleton.Settings.ZombieAnimations);
				Scene.Spawner.UpdateZombieSettings();
			});
			AddCheatButton(() => "Launch wave of zombies (L)", () =>
			{
				Cheat.LaunchWave();
				Close();
			});
			AddCheatButton(() => "Launch specific wave...", OpenWaves);
		}
	}

	private void OpenArenaStages()
	{
		Clear();
		foreach (var pair in Singleton.GameData.arenaWaves)
		{
			// Copied into a local inside the loop so each button's closure keeps its own wave
			// number.
			int wave = pair.Key;
			AddCheatButton(() => string.Format("wave {0}", wave), () =>
			{
				// Clears the current location and passes the chosen wave as a string before
				// loading the survival arena level.
				PlayerData.Instance.CurrentLocation = string.Empty;
				PlayerData.Instance.startFrom = wave.ToString();
				Singleton.Game.GoToGameLevel("Indoor_Survival_grey", Mission.Type.SurvivalArena);
			});
		}
	}

	void OpenWaves()
	{
		Clear();
		// Reuses an existing root WavesList object. Otherwise it loads the prefab and renames it,
		// because Instantiate appends "(Clone)" and the path lookup would then fail next time.
		GameObject wavesList = Util.Find("/WavesList");
		if (!wavesList)
		{
			wavesList = (GameObject) Instantiate(Resources.Load("WavesList"));
			wavesList.name = "WavesList";
		}
		foreach (var wave in wavesList.GetComponent<WavesList>().waves)
		{
			if (!wave)
				continue;
			GameObject wavePrefab = wave;
			AddCheatButton(() => wavePrefab.name, () =>
			{
				// Reuses an already spawned wave of this name. Otherwise it instantiates the
				// prefab under the list and strips the clone suffix so this name lookup matches on
				// later clicks.
				GameObject currentWaveSpawn = Util.QuickFindChild(wavesList, wavePrefab.name);
				if (!currentWaveSpawn)
				{
					currentWaveSpawn = (GameObject) Instantiate(wavePrefab);
					currentWaveSpawn.transform.parent = wavesList.transform;
					Util.RemoveClonePostfix(currentWaveSpawn);
				}
				// Places the wave 3 units ahead of the player along the camera's forward direction
				// before activating it.
				currentWaveSpawn.transform.position = Scene.Player.transform.position + Scene.MainCamera.transform.forward*3f;
				currentWaveSpawn.SendMessage("OnActivate");
				Close();
			});
		}
	}

	void OpenMissions()
	{
		OpenMissions(0);
	}

	void OpenMissions(int page)
	{
		Clear();
		// Pages hold 20 missions. For example, with 45 missions, page 0 shows 0–19 and "Next Page
		// (21-40)". Page 1 shows 20–39 and "Next Page (41-45)". Page 2 shows 40–44 and has no next
		// button because the loop ends first.
		const int count = MaxButtons - 1;
		int start = count * page;
		for (int i = start; i < Singleton.GameData.Missions.Length; ++i)
		{
			if (i >= start + count)
			{
				AddCheatButton(() => string.Format("Next Page ({0}-{1})", (page + 1) * count + 1, Mathf.Min((page + 2) * count, Singleton.GameData.Missions.Length)), () =>
				{
					OpenMissions(page + 1);
				});
				break;
			}
			GameData.MissionData data = Singleton.GameData.Missions[i];
			// Underscores in mission descriptors are shown as hyphens.
			AddCheatButton(() => data.Descriptor.Replace("_", "-"), () =>
			{
				PlayerData.Instance.CurrentLocation = string.Empty;
				Singleton.Game.GoToGameLevel(data.Scene, data.Type);
			});
		}
	}

	void OpenQuality()
	{
		Clear();
		// Cycles through the named presets and wraps. After the quality setup is reapplied, the
		// whole page is rebuilt so every label reflects the values the preset changed.
		AddCheatButton(() => "Preset:" + QualitySettings.names[QualitySettings.GetQualityLevel()], () =>
		{
			QualitySettings.SetQualityLevel((QualitySettings.GetQualityLevel() + 1) % QualitySettings.names.Length);
			Singleton.Quality.UpdateQualitySetup();
			OpenQuality();
		});
		AddCheatButton(() => "CustomTextureQuality:" + Singleton.Quality.CustomTextureQuality, () => Singleton.Quality.CustomTextureQuality = IterateEnum(Singleton.Quality.CustomTextureQuality));
		AddCheatButton(() => "BloomEffect:" + Singleton.Quality.BloomEffect, () =>
		{
			Singleton.Quality.BloomEffect = !Singleton.Quality.BloomEffect;
			// Reapplies the normal camera post effect so the toggled bloom setting is used.
			Scene.Camera.SetEffect(PostEffectManager.PostEffect.Normal, -1f);
		});
		AddCheatButton(() => "LowHealthEffect:" + Singleton.Quality.LowHealthEffect, () =>
		{
			Singleton.Quality.LowHealthEffect = !Singleton.Quality.LowHealthEffect;
			Scene.Camera.SetEffect(PostEffectManager.PostEffect.Normal, -1f);
		});
		AddCheatButton(() => "VolumeLightOnScene:" + Singleton.Quality.VolumeLightOnScene, () =>
		{
			Singleton.Quality.VolumeLightOnScene = !Singleton.Quality.VolumeLightOnScene;
		});
		AddCheatButton(() => "GarbageOnScene:" + Singleton.Quality.GarbageOnScene, () =>
		{
			Singleton.Quality.GarbageOnScene = !Singleton.Quality.GarbageOnScene;
		});
		AddCheatButton(() => "MiscObjectsOnScene:" + Singleton.Quality.MiscObjectsOnScene, () =>
		{
			Singleton.Quality.MiscObjectsOnScene = !Singleton.Quality.MiscObjectsOnScene;
		});
		AddCheatButton(() => "DecalsOnScene:" + Singleton.Quality.DecalsOnScene, () =>
		{
			Singleton.Quality.DecalsOnScene = !Singleton.Quality.DecalsOnScene;
		});
		AddCheatButton(() => "HitEffectsOnScene:" + Singleton.Quality.HitEffectsOnScene, () =>
		{
			Singleton.Quality.HitEffectsOnScene = !Singleton.Quality.HitEffectsOnScene;
		});
		AddCheatButton(() => "ShellEffectsOnScene:" + Singleton.Quality.ShellEffectsOnScene, () =>
		{
			Singleton.Quality.ShellEffectsOnScene = !Singleton.Quality.ShellEffectsOnScene;
		});
		AddCheatButton(() => "RagdollsOnScene:" + Singleton.Quality.RagdollsOnScene, () =>
		{
			Singleton.Quality.RagdollsOnScene = !Singleton.Quality.RagdollsOnScene;
		});
		AddCheatButton(() => "ComplexShadows:" + Singleton.Quality.ComplexShadows, () =>
        {
            Singleton.Quality.ComplexShadows = !Singleton.Quality.ComplexShadows;
        });
		AddCheatButton(() => "HitSoundsOnScene:" + Singleton.Quality.HitSoundsOnScene, () =>
        {
            Singleton.Quality.HitSoundsOnScene = !Singleton.Quality.HitSoundsOnScene;
        });
		AddCheatButton(() => "NewZombies:" + Singleton.Quality.NewZombies, () =>
        {
            Singleton.Quality.NewZombies = !Singleton.Quality.NewZombies;
        });
        AddCheatButton(() => "ZombiesLimit:" + Singleton.Quality.ZombiesLimit, () =>
        {
			// Steps the limit by one and wraps from 15 back to 0.
			Singleton.Quality.ZombiesLimit = (++Singleton.Quality.ZombiesLimit)%16;
        });
        AddCheatButton(() => "HudBloodSplashes:" + Singleton.Quality.HudBloodSplashes, () =>
        {
            Singleton.Quality.HudBloodSplashes = !Singleton.Quality.HudBloodSplashes;
        });
        AddCheatButton(() => "AdvancedUIAnimations:" + Singleton.Quality.AdvancedUIAnimations, () =>
        {
            Singleton.Quality.AdvancedUIAnimations = !Singleton.Quality.AdvancedUIAnimations;
        });
        AddCheatButton(() => "Shader LOD:" + Shader.globalMaximumLOD, () => NextShaderLODLevel());
        AddCheatButton(() => "AnisotropicFiltering:" + QualitySettings.anisotropicFiltering,
		               () => QualitySettings.anisotropicFiltering = IterateEnum(QualitySettings.anisotropicFiltering));
		AddCheatButton(() => "AntiAliasing:" + QualitySettings.antiAliasing,
		               () =>
		{
			// Cycles 0→2→4→8→0, e.g. 4 gives 2^(4/2+1)=8.
			QualitySettings.antiAliasing = QualitySettings.antiAliasing == 8 ? 0 : (int)Mathf.Pow(2, QualitySettings.antiAliasing/2 + 1);
		});
		AddCheatButton(() => "MasterTextureLimit:" + QualitySettings.masterTextureLimit,
		               () => QualitySettings.masterTextureLimit = QualitySettings.masterTextureLimit > 10 ? 0 : QualitySettings.masterTextureLimit + 1);
		AddCheatButton(() => "BlendWeights:" + QualitySettings.blendWeights, () => QualitySettings.blendWeights = IterateEnum(QualitySettings.blendWeights));
	}

	void Clear()
	{
		// Destroys every button of the current page before a new page is built.
		foreach (GameObject createdObject in _createdObjects)
		{
			Destroy(createdObject);
		}
		_createdObjects.Clear();
		_buttonsCount = 0;
	}

	void AddCheatButton(TextSetter textSetter, System.Action action)
	{
		UIButton button = ((GameObject)Instantiate(SourceButton.gameObject)).GetComponent<UIButton>();
		button.spriteText.isClone = true;
		_createdObjects.Add(button.gameObject);
		button.gameObject.SetActiveRecursively(true);
		button.transform.parent = SourceButton.transform.parent;
		// Three columns with x of -85, 0 and 85, and rows 22 units apart. For example, button 4
		// goes to column 4%3=1 (x 0) and row 4/3=1 (y -22).
		button.transform.localPosition = new Vector3((_buttonsCount%3 - 1)*85, -(_buttonsCount/3)*22);
		button.spriteText.Text = textSetter();
		// Runs the action and then re-reads the label, which is how toggle buttons update their
		// text.
		GUIUtils.HookButton(button, () =>
		{
			action();
			button.spriteText.Text = textSetter();
		});
		_buttonsCount++;
	}

	/// <summary>
	/// Raises the global shader LOD by 100 below 600, jumps from 600 to 650, and wraps anything
	/// above 600 to 200, e.g. 500→600→650→200.
	/// </summary>
	void NextShaderLODLevel()
	{
		int level = Shader.globalMaximumLOD;
		if (level < 600)
			level += 100;
		else if (level == 600)
			level = 650;
		else level = 200;
		Shader.globalMaximumLOD = level;
	}

	/// <summary>
	/// Returns the value after the given one, in the order Enum.GetValues lists them, and wraps
	/// from the last back to the first. A value not in the list gives IndexOf -1 and returns the
	/// first value.
	/// </summary>
	private T IterateEnum<T>(T value) where T : struct, System.IConvertible
	{
		T[] values = (T[])System.Enum.GetValues(value.GetType());
		return values[(System.Array.IndexOf(values, value) + 1) % values.Length];
	}
}
