// Area B: a mission level built in code as a level scene holds it (jobs 7, 12, 13, 14).
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class MissionTests
{
	// Boots (with the tutorial done and the player at the level), opens the city map, picks the
	// mission at the location and starts it from its briefing; then loads the level, built in code
	// as the level scene holds it ($Scene, the main camera, the Mission tree with its [Init] path), and runs
	// Scene.Init as the level's AutoLoader does.
	public static Mission Play(string location, int level, Action<GameObject> route)
	{
		GameHarness.Boot();
		Singleton.Tutorial.Finish();
		while (Singleton.PlayerData.Level < level)
			Singleton.PlayerData.XP = Singleton.PlayerData.NextLevelXP;
		MapNarrative map = MapTests.OpenMap();
		MapLocation spot = MapTests.Location(map, location);
		string scene = spot.MissionData.Scene;
		GameHarness.Tap(spot.Button.GetComponent<UIButton>());
		GameHarness.Tap(Util.FindObjectOfType<MissionInfoPopup>().StartButton);
		Assert.True(GameHarness.RunUntil(() => !Singleton.UI.Fader.IsFading(), 300));

		Mission mission = null;
		Engine.RegisterScene(scene, () =>
		{
			new GameObject("$Scene").AddComponent<Scene>();
			GameObject camera = new GameObject("Main Camera");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			camera.AddComponent<MiniZombieCamera>();
			GameObject missionGo = new GameObject("Mission");
			mission = missionGo.AddComponent<Mission>();
			GameObject path = Node(Node(missionGo, "0) Start [Init]"), "Path");
			path.AddComponent<Path_>();
			Node(path, "P1");
			Node(path, "P2").transform.position = new Vector3(0f, 0f, 20f);
			route(missionGo);
		});
		Application.LoadLevel(scene);
		Scene.inst.Init();
		Engine.RunFrames(1);
		return mission;
	}

	public static GameObject Node(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	// A task that waits for the player's action, as the tutorial-style levels use.
	public static GameObject WaitTask(GameObject parent, string name, WaitForAction.Type action)
	{
		GameObject node = Node(parent, name);
		node.AddComponent<Task>().type = Task.Type.WaitForAction;
		Node(node, "Wait").AddComponent<WaitForAction>().action = action;
		return node;
	}

	// The player's kills as the game reports them: a shot, then the kill (and a headshot).
	public static void Kill(int zombies, int headshots)
	{
		Player player = Inactive("Player").AddComponent<Player>();
		Weapon weapon = Inactive("Uzi1").AddComponent<Firearm>();
		for (int i = 0; i < zombies; i++)
		{
			Zombie zombie = Inactive("Zombie1").AddComponent<Zombie>();
			Singleton.GameEvents.OnWeaponShot(player, weapon, 1);
			if (i < headshots)
				Singleton.GameEvents.OnEnemyHeadshot(player, zombie, weapon, null);
			Singleton.GameEvents.OnEnemyKill(player, zombie, weapon, null);
		}
	}

	// The player's death as Character reports it upwards to the mission.
	public static void PlayerDies()
	{
		Scene.Mission.SendMessage("OnCharacterDead", Inactive("Player").AddComponent<Player>().gameObject);
		Engine.RunFrames(1);
	}

	static GameObject Inactive(string name)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		return go;
	}

	[Fact]
	public void RouteFollowsTheMissionTypeAndLastTaskCompletesTheMission()
	{
		GameObject supplies = null, plain = null, sweep = null;
		Mission mission = Play("YellowArea", 1, m =>
		{
			GameObject route = Node(m, "1) Route [Selector]");
			sweep = WaitTask(route, "1) Sweep {Type:KillAll} [Task]", WaitForAction.Type.ChangeWeapon);
			for (int i = 1; i <= 3; i++)
				Node(sweep, "AmmoBox " + i);
			Node(sweep, "BonusBox 1");
			Node(sweep, "BonusBox 2");
			supplies = WaitTask(route, "2) Supplies {Type:GetItems} [Task]", WaitForAction.Type.ChangeWeapon);
			plain = WaitTask(route, "3) Plain [Task]", WaitForAction.Type.ChangeWeapon);
			WaitTask(m, "2) Exit [Task]", WaitForAction.Type.EnterZoomMode);
		});

		Assert.Same(sweep, mission.GetCurrentTask().gameObject);
		Assert.True(supplies == null && plain == null);
		Assert.Equal(2, Array.FindAll(sweep.GetComponentsInChildren<Transform>(true), t => t.name.StartsWith("AmmoBox")).Length);
		Assert.Equal(1, mission.bonusesTotal);

		mission.ReportAction(WaitForAction.Type.EnterZoomMode);
		Engine.RunFrames(1);
		Assert.Same(sweep, mission.GetCurrentTask().gameObject);
		mission.ReportAction(WaitForAction.Type.ChangeWeapon, "shotgun");
		Engine.RunFrames(1);
		Assert.Contains("Exit", mission.GetCurrentTask().name);
		mission.ReportAction(WaitForAction.Type.EnterZoomMode);
		Engine.RunFrames(1);

		Assert.Null(mission.GetCurrentTask());
		Assert.False(Singleton.PlayerData.HasMission("YellowArea"));
		Assert.Equal("YellowArea", Singleton.PlayerData.LastCompletedMissionLocation);
		Assert.NotNull(Util.FindObjectOfType<MissionCompletePopup>());
	}

	static void Tap(UIButton button)
	{
		GameHarness.Tap(button);
		Engine.RunFrames(1);
	}

	[Fact]
	public void CompletedMissionPaysItsRewardAndReturnsToTheMap()
	{
		Mission mission = Play("YellowArea", 1, m => WaitTask(m, "1) Exit [Task]", WaitForAction.Type.EnterZoomMode));
		int xp = Singleton.PlayerData.XP, soft = Singleton.PlayerData.SoftCurrency;
		GameData.RewardInfo rates = Singleton.GameData.RewardUsual;
		Kill(3, 1);
		mission.ReportAction(WaitForAction.Type.EnterZoomMode);
		Engine.RunFrames(1);

		int level = Singleton.GameData.GetPlayerLevelData(1).KillAllXP;
		int experience = level + 3 * rates.XPPerZombie + rates.XPPerHeadshot;
		// Kills add to the experience only; the soft bonus counts headshots, not kills.
		int softCurrency = Singleton.GameData.GetPlayerLevelData(1).KillAllSC + rates.SCPerHeadshot;
		Assert.Equal(xp + experience, Singleton.PlayerData.XP);
		Assert.Equal(soft + softCurrency, Singleton.PlayerData.SoftCurrency);
		MissionCompletePopup popup = Util.FindObjectOfType<MissionCompletePopup>();
		Assert.EndsWith(experience.ToString(), popup.RewardXP.Text);
		Assert.EndsWith(softCurrency.ToString(), popup.RewardCash.Text);

		Tap(popup.OkButton);
		Assert.Equal("CityMap", Singleton.Loader.LevelToLoad.sceneName);
	}

	[Fact]
	public void FailedMissionRevivesWithDefibrillatorOrPaysNothing()
	{
		Mission mission = Play("YellowArea", 1, m => WaitTask(m, "1) Exit [Task]", WaitForAction.Type.EnterZoomMode));
		int xp = Singleton.PlayerData.XP, soft = Singleton.PlayerData.SoftCurrency;
		int defibrillators = Singleton.PlayerData.GetConsumableCount("Defibrillator");

		PlayerDies();
		MissionFailPopup popup = Util.FindObjectOfType<MissionFailPopup>();
		Tap(popup.ReviveWidget.GetComponentInChildren<ConsumableStoreFrontItemPlate>().UseButton);
		Assert.True(popup == null);
		Assert.Equal(defibrillators - 1, Singleton.PlayerData.GetConsumableCount("Defibrillator"));
		Assert.NotNull(mission.GetCurrentTask());

		PlayerDies();
		Tap(Util.FindObjectOfType<MissionFailPopup>().CloseButton);
		Assert.Equal(xp, Singleton.PlayerData.XP);
		Assert.Equal(soft, Singleton.PlayerData.SoftCurrency);
		Assert.True(Singleton.PlayerData.HasMission("YellowArea"));
		Assert.Equal("CityMap", Singleton.Loader.LevelToLoad.sceneName);
	}

	[Fact]
	public void SurvivalGatesPayWaveRewardsWhenTheRepairIsDeclined()
	{
		Mission mission = Play("GreenLab", 2, m =>
		{
			GameObject gate = Inactive("Gate");
			Node(gate, "Fence");
			gate.AddComponent<CharacterController>();
			Gate component = gate.AddComponent<Gate>();
			component.PainSound = new string[0];
			component.DeathSound = new string[0];
			// Only its repair count and health are read here: it takes no part in the fight.
			component.enabled = false;
			gate.SetActive(true);
			WaitTask(m, "1) Wave 1 [Task]", WaitForAction.Type.ChangeWeapon);
			Node(m, "2) Stats [Action]").AddComponent<ShowPopup>();
			WaitTask(m, "3) Wave 2 [Task]", WaitForAction.Type.EnterZoomMode);
		});
		int xp = Singleton.PlayerData.XP, soft = Singleton.PlayerData.SoftCurrency, hard = Singleton.PlayerData.HardCurrency;
		GameData.RewardInfo rates = Singleton.GameData.RewardSurvivalGates;
		int experience = 3 * rates.XPPerZombie + rates.XPPerHeadshot, softCurrency = rates.SCPerHeadshot;
		Kill(3, 1);
		mission.ReportAction(WaitForAction.Type.ChangeWeapon);
		Engine.RunFrames(1);
		SurvivalModeBetweenPopup between = Util.FindObjectOfType<SurvivalModeBetweenPopup>();
		Assert.Equal(experience.ToString(), between.RewardXP.Text);
		Tap(between.NextButton);

		// The first repair costs 1, bought with hard currency, and the defence goes on.
		PlayerDies();
		SurvivalModeFailPopup fail = Util.FindObjectOfType<SurvivalModeFailPopup>();
		ConsumableShopItem toolbox = Singleton.ShopData.GetConsumableShopItemByItem("Toolbox");
		Assert.Equal(1, toolbox.Price);
		Tap(fail.ReviveWidget.GetComponentInChildren<ConsumableStoreFrontItemPlate>().BuyButton);
		Assert.True(fail == null);
		Assert.Equal(hard - 1, Singleton.PlayerData.HardCurrency);
		Assert.Equal(xp, Singleton.PlayerData.XP);

		// The next repair costs more; declining it pays the waves' rewards and ends the mission.
		PlayerDies();
		Assert.Equal(2, toolbox.Price);
		Tap(Util.FindObjectOfType<SurvivalModeFailPopup>().CloseButton);
		Assert.Equal(xp + experience, Singleton.PlayerData.XP);
		Assert.Equal(soft + softCurrency, Singleton.PlayerData.SoftCurrency);
		Assert.False(Singleton.PlayerData.HasMission("GreenLab"));
		Assert.Equal("CityMap", Singleton.Loader.LevelToLoad.sceneName);
	}

	[Fact]
	public void ArenaRunIsPaidOnQuitAndItsGoalsMoveOnWhenCompleted()
	{
		ArenaWaves arena = null;
		Play("BlueLab", 3, m =>
		{
			// The arena's score keeper, idle until its waves start; the test gives it a run's results.
			arena = m.AddComponent<ArenaWaves>();
			WaitTask(m, "1) Waves [Task]", WaitForAction.Type.EnterZoomMode);
		});
		arena.scoreTotal = 900;
		arena.xpTotal = 40;
		arena.softTotal = 120;
		arena.hardTotal = 1;
		PlayerData player = Singleton.PlayerData;
		int xp = player.XP, soft = player.SoftCurrency, hard = player.HardCurrency;

		PlayerDies();
		ArenaRevivePopup revive = Util.FindObjectOfType<ArenaRevivePopup>();
		Assert.Equal("900", revive.ScoreText.Text);
		Tap(revive.CloseButton);
		ArenaModeFinishPopup finish = Util.FindObjectOfType<ArenaModeFinishPopup>();
		Assert.EndsWith("40", finish.RewardXp.Text);
		// The finish screen issues the first goals: a daily one and three of tier a in table order.
		Assert.Equal(4, player.ArenaGoals.Count);
		string daily = Assert.Single(player.ArenaGoals, g => g.Value.type == "d").Key;
		List<string> ordered = new List<string>(Singleton.GameData.arenaGoals.Keys);
		ordered.Sort((a, b) => Util.CompareNatural(Singleton.GameData.arenaGoals[a].Order, Singleton.GameData.arenaGoals[b].Order));
		List<string> first = ordered.FindAll(k => k != daily).GetRange(0, 3);
		Assert.Equal(first, ArenaGoalKeys(player, "a"));
		Tap(finish.CloseButton);

		Assert.Equal(xp + 40, player.XP);
		Assert.Equal(soft + 120, player.SoftCurrency);
		Assert.Equal(hard + 1, player.HardCurrency);
		Assert.False(player.HasMission("BlueLab"));
		Assert.Equal("CityMap", Singleton.Loader.LevelToLoad.sceneName);

		// Completed goals are not issued again at that tier, and no second daily comes the same day.
		ArenaWaves.CompleteAllCurrentGoals();
		Assert.Empty(player.ArenaGoals);
		Assert.Contains(first[0] + "~a", player.CompletedArenaGoals);
		ArenaWaves.RefreshGoals();
		Assert.Equal(3, player.ArenaGoals.Count);
		Assert.Equal(ordered.FindAll(k => !first.Contains(k)).GetRange(0, 3), ArenaGoalKeys(player, "a"));
	}

	// The player as the level holds it under its [Init] node: controller, animation with the hip and
	// thigh bones, inventory, and the ground and foot triggers its body ignores.
	static void PlayerAt(GameObject init)
	{
		GameObject go = Node(init, "Player");
		go.AddComponent<CharacterController>();
		go.AddComponent<Animation>();
		go.AddComponent<HumanInventory>();
		go.AddComponent<HumanAnimation>();
		GameObject hip = Node(go, "Bip01hip_Bone");
		Node(hip, "Bip01spine_Bone");
		Node(hip, "Bip01L_thigh_Bone");
		Node(hip, "Bip01R_thigh_Bone");
		Player player = go.AddComponent<Player>();
		player.PainSound = new string[0];
		player.DeathSound = new string[0];
		player.groundTrigger = Node(go, "Ground");
		player.leftFootCollider = Node(go, "FootL");
		player.rightFootCollider = Node(go, "FootR");
		foreach (GameObject trigger in new[] { player.groundTrigger, player.leftFootCollider, player.rightFootCollider })
			trigger.AddComponent<SphereCollider>();
	}

	[Fact]
	public void ArenaGoalsCountThePlayersKillsAndCompleteAtTheirLimit()
	{
		ArenaWaves arena = null;
		Play("BlueLab", 3, m =>
		{
			// The Hud the loader puts up for a game scene, the arena's combo counter on the mission, and the
			// bonus crate that a wave's bonus roll copies.
			Util.RemoveClonePostfix((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Hud")));
			m.AddComponent<ComboCounter>();
			Node(m, "BonusBox_");
			PlayerAt(m.transform.Find("0) Start [Init]").gameObject);
			arena = Node(WaitTask(m, "1) Waves [Task]", WaitForAction.Type.EnterZoomMode), "Arena").AddComponent<ArenaWaves>();
		});
		// The waves started with the player in the level, on the goals the briefing issued.
		Assert.NotNull(Scene.Player);
		Dictionary<string, PlayerData.ArenaGoalInfo> goals = Singleton.PlayerData.ArenaGoals;
		PlayerData.ArenaGoalInfo kills = goals["kill_common"], headshots = goals["headshot"];
		GameData.ArenaGoalsData headshot = Singleton.GameData.arenaGoals["headshot"];
		int limit = PlayerData.ArenaGoalInfo.LimitForType(headshots.type, headshot);

		Kill(3, 1);
		Assert.Equal(3, kills.counter);
		Assert.Equal(1, headshots.counter);

		// The goal that reaches its limit completes on the next recheck and pays into the run.
		Kill(limit - 1, limit - 1);
		Engine.RunSeconds(0.6f);
		Assert.False(goals.ContainsKey("headshot"));
		Assert.Contains("headshot~" + headshots.type, Singleton.PlayerData.CompletedArenaGoals);
		Assert.Equal(limit, Singleton.PlayerData.LastCompletedArenaGoals["headshot"].counter);
		Assert.Equal(headshot.Xp, arena.xpTotal);
		Assert.Same(kills, goals["kill_common"]);
		Assert.Equal(limit + 2, kills.counter);
	}

	static List<string> ArenaGoalKeys(PlayerData player, string type)
	{
		List<string> keys = new List<string>();
		foreach (KeyValuePair<string, PlayerData.ArenaGoalInfo> goal in player.ArenaGoals)
			if (goal.Value.type == type)
				keys.Add(goal.Key);
		keys.Sort((a, b) => Util.CompareNatural(Singleton.GameData.arenaGoals[a].Order, Singleton.GameData.arenaGoals[b].Order));
		return keys;
	}
}
