// The tutorial of a first launch: Loader takes the new player into the first tutorial level, whose tutorial steps
// are played through the HUD.
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using UnityEngine;
using Xunit;
using static Level;

public class TutorialTests
{
	[Fact]
	public void FirstLaunchPlaysTheTutorialLevelThroughItsStepsToItsEnd()
	{
		NoExceptionLogged(() =>
		{
			// The level as its scene holds it: the first infected's wave, the helicopter's cut scene, the heal, the
			// survivor to walk to, the switch to the bat and back to the handgun.
			GameObject survivor = null;
			Dictionary<string, Action> scenes = new Dictionary<string, Action>();
			scenes["Loading"] = BuildLoadingScene;
			scenes["Green_Tutorial"] = () => BuildLevelScene(m =>
			{
				// The player starts facing the first infected's spawn point, 25 m ahead within the yaw the tutorial's
				// camera keeps: the infected falls before it reaches the player, whom the tutorial leaves at half health.
				m.transform.Find("0) Start [Init]/Player").rotation = Quaternion.Euler(0f, 300f, 0f);
				GameObject zombies = Node(m, "1) Zombies [Task]");
				zombies.AddComponent<Task>().type = Task.Type.KillAll;
				GameObject wave = Node(zombies, "Wave");
				wave.SetActive(false);
				wave.AddComponent<KillQuantity>();
				ScenarioWave one = wave.AddComponent<ScenarioWave>();
				one.difficulty = ScenarioWave.Difficulty.One;
				one.specialQuantity = 0f;
				GameObject point = new GameObject("SpawnPoint");
				point.transform.position = new Vector3(-21.6f, 0f, 12.5f);
				one.specificPoints = new SpawnPoint[] { point.AddComponent<SmartSpawnPoint>() };
				Node(m, "2) Helicopter [Task]").AddComponent<Task>().type = Task.Type.CutScene;
				WaitTask(m, "3) Heal [Task]", WaitForAction.Type.UsePowerUp);
				GameObject rescue = Node(m, "4) Survivor [Task]");
				rescue.AddComponent<Task>().type = Task.Type.RescueSurvivor;
				survivor = Place("Survivor1", rescue, new Vector3(10f, 0f, -10f), Vector3.forward);
				WaitTask(m, "5) Bat [Task]", WaitForAction.Type.ChangeWeapon).GetComponentInChildren<WaitForAction>().argument = "melee";
				WaitTask(m, "6) Handgun [Task]", WaitForAction.Type.ChangeWeapon);
			});
			GameHarness.Fresh();
			GameHarness.Restart(scenes);
			EndLoading();
			HudController hud = Singleton.UI.Hud;
			Assert.NotNull(Singleton.Tutorial.GetComponent<HowToAimTutorial>());

			// Held, the right stick aims at the infected of the wave, and the handgun fires until it falls.
			Assert.True(GameHarness.RunUntil(() => Scene.Zombies.Count > 0, 300));
			Zombie zombie = Scene.Zombies.First();
			Hold(hud._rightStick);
			Assert.True(GameHarness.RunUntil(() => hud.IsAimMode(), 60));
			Assert.True(GameHarness.RunUntil(() => Steer(zombie.Center()) >= 0f && zombie.IsDying(), 600));
			Hold(hud._rightStick, false);
			Assert.True(GameHarness.RunUntil(() => Singleton.Tutorial.GetComponent<HealSurvivorTutorial>() != null, 300));

			// A tap on the medkit heals; the left stick walks the player, the mission arrow showing the way, to the
			// survivor; the weapon selector takes the bat, then the handgun again, which ends the level.
			TapList(hud._consumablesScrollList);
			Assert.NotNull(Singleton.Tutorial.GetComponent<HowToMoveTutorial>());
			Assert.True(GameHarness.RunUntil(() => Walk(survivor.transform.position) && Singleton.Tutorial.GetComponent<SwitchTutorial>() != null, 300));
			Hold(hud._leftStick, false);
			Tap(hud._switchButton);
			Tap(hud._hudWeaponSelector.Slots.transform.Find("Melee").gameObject);
			Assert.NotNull(Singleton.Tutorial.GetComponent<MeleeTutorial>());
			Tap(hud._switchButton);
			Tap(hud._hudWeaponSelector.Slots.transform.Find("Handgun").gameObject);
			Assert.NotNull(Util.FindObjectOfType<MissionCompletePopup>());
			Assert.Equal(1, Singleton.PlayerData.TutorialState);

			// The next launch resumes the tutorial at its next state, on the city map.
			GameHarness.Restart();
			Assert.Equal("CityMap", Singleton.Loader.LevelToLoad.sceneName);
		});
	}

	[Fact]
	public void SecondTutorialLevelAimsAtOnceAtAnInfectedAheadThenTeachesTheBeacon()
	{
		NoExceptionLogged(() =>
		{
			// The tutorial's second story mission, started from the map's choice; its horde task comes after the
			// player takes the bat.
			Play("RedLab", 1, m =>
			{
				WaitTask(m, "1) Bat [Task]", WaitForAction.Type.ChangeWeapon).GetComponentInChildren<WaitForAction>().argument = "melee";
				WaitTask(m, "2) Horde BeaconTutorial [Task]", WaitForAction.Type.UsePowerUp);
			}, () => Singleton.PlayerData.TutorialState = 2);
			HudController hud = Singleton.UI.Hud;
			Player player = Scene.Player;
			Assert.NotNull(Singleton.Tutorial.GetComponent<HowToMove2Tutorial>());

			// A walk ends the move step; with no infected near, fast aim is off, and an attacking infected 4 m behind the
			// player does not turn it on.
			Assert.True(GameHarness.RunUntil(() => Walk(player.transform.position + Ahead()) && Singleton.Tutorial.GetComponent<HowToAim2Tutorial>() != null, 300));
			Hold(hud._leftStick, false);
			Engine.RunFrames(2);
			Assert.False(hud.FastAimMode);
			Vector3 ahead = Ahead();
			Zombie behind = Place("Zombie1", Scene.Mission.gameObject, player.transform.position - ahead * 4f, ahead).GetComponent<Zombie>();
			Assert.True(GameHarness.RunUntil(() => behind.IsAttacking(), 60));
			Assert.False(GameHarness.RunUntil(() => hud.FastAimMode, 10));

			// One 5 m ahead turns it on: the aim tip shows, and a press on the right stick aims at once.
			Zombie zombie = Place("Zombie1", Scene.Mission.gameObject, player.transform.position + ahead * 5f, -ahead).GetComponent<Zombie>();
			Assert.True(GameHarness.RunUntil(() => hud.FastAimMode, 60));
			Assert.True(hud.AimTipEnabled);
			Hold(hud._rightStick);
			Engine.RunFrames(1);
			Assert.True(hud.IsAimMode());

			// Once it falls, fast aim goes off and the beacon step waits for the horde task, which the bat brings.
			Assert.True(GameHarness.RunUntil(() => Steer(zombie.Center()) >= 0f && zombie.IsDying(), 600));
			Hold(hud._rightStick, false);
			Assert.True(GameHarness.RunUntil(() => !hud.FastAimMode, 30));
			Engine.RunFrames(1);
			BeaconTutorial beacon = Singleton.Tutorial.GetComponent<BeaconTutorial>();
			Assert.NotNull(beacon);
			Tap(hud._switchButton);
			Tap(hud._hudWeaponSelector.Slots.transform.Find("Melee").gameObject);
			Assert.True(GameHarness.RunUntil(() => Scene.Mission.GetCurrentTask().name.Contains("BeaconTutorial"), 30));

			// The beacon thrown from the HUD's consumable list ends that step.
			Engine.RunFrames(2);
			TapList(hud._consumablesScrollList);
			Assert.True(GameHarness.RunUntil(() => !beacon, 120));
		});
	}
}
