// A mission level built in code as a level scene holds it.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static Level;

public class MissionTests
{
	// The player's death from a bomber that walks up to it and blows up: once the death has played out, the mission
	// puts up its popup.
	public static T PlayerDies<T>() where T : Component
	{
		Player player = Scene.Player;
		Assert.True(GameHarness.RunUntil(() => player.CanBeHurt(), 300));
		Place("Bomber", Scene.Mission.gameObject, player.transform.position + Vector3.forward * 4f, -Vector3.forward);
		Assert.True(GameHarness.RunUntil(() => Util.FindObjectOfType<T>() != null, 600));
		return Util.FindObjectOfType<T>();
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
			sweep = WaitTask(route, "1) Sweep {Type:KillAll} [Task]", WaitForAction.Type.CollectAmmo);
			for (int i = 1; i <= 3; i++)
				Node(sweep, "AmmoBox " + i);
			Node(sweep, "BonusBox 1");
			Node(sweep, "BonusBox 2");
			supplies = WaitTask(route, "2) Supplies {Type:GetItems} [Task]", WaitForAction.Type.CollectAmmo);
			plain = WaitTask(route, "3) Plain [Task]", WaitForAction.Type.CollectAmmo);
			WaitTask(m, "2) Exit [Task]", WaitForAction.Type.EnterZoomMode);
		});

		Assert.Same(sweep, mission.GetCurrentTask().gameObject);
		Assert.True(supplies == null && plain == null);
		Assert.Equal(2, Array.FindAll(sweep.GetComponentsInChildren<Transform>(true), t => t.name.StartsWith("AmmoBox")).Length);
		Assert.Equal(1, mission.bonusesTotal);

		mission.ReportAction(WaitForAction.Type.EnterZoomMode);
		Engine.RunFrames(1);
		Assert.Same(sweep, mission.GetCurrentTask().gameObject);
		mission.ReportAction(WaitForAction.Type.CollectAmmo);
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
	public void NextPartOfTheLevelKeepsThePlayersHealthAndWeapon()
	{
		NoExceptionLogged(() =>
		{
			// An infected 8 m ahead faces the player; 2 m behind, the level's loader area loads its second part.
			GameObject area = null;
			Play("YellowArea", 1, m =>
			{
				Place("Zombie1", WaitTask(m, "1) Exit [Task]", WaitForAction.Type.CollectAmmo), new Vector3(0f, 0f, 8f), -Vector3.forward);
				area = new GameObject("LoadPart2");
				area.layer = 2;
				area.transform.position = new Vector3(0f, 1f, -2f);
				BoxCollider trigger = area.AddComponent<BoxCollider>();
				trigger.isTrigger = true;
				trigger.size = new Vector3(6f, 2f, 1f);
				area.AddComponent<OnEnterLoadLevel>().levelToLoad = "GasStation2";
			});
			RegisterPart("GasStation2", m => WaitTask(m, "1) Exit [Task]", WaitForAction.Type.CollectAmmo));

			// The player takes the bat through the weapon selector; once the infected strikes, the left stick walks the
			// player back into the loader area.
			Player player = Scene.Player;
			HudController hud = Singleton.UI.Hud;
			Tap(hud._switchButton.GetComponent<UIButton>());
			Tap(hud._hudWeaponSelector.Slots.transform.Find("Melee").GetComponent<UIButton>());
			Assert.Same(player.Inventory.MeleeWeapon, player.Inventory.Weapon);
			float health = player.Health;
			Assert.True(GameHarness.RunUntil(() => player.Health < health, 300));
			Assert.True(GameHarness.RunUntil(() =>
			{
				if (Singleton.Loader.LevelToLoad != null)
					return true;
				health = player.Health;
				return !Walk(area.transform.position);
			}, 20));
			float left = Time.time;

			// After Loader and the loading screen, the player of the second part has the health it left with (and what
			// it has regained since) and holds the bat.
			EndLoading();
			Player next = Scene.Player;
			Assert.Equal("GasStation2", Application.loadedLevelName);
			Assert.NotSame(player, next);
			Assert.InRange(next.Health, health, health + next.healthTotal * next.regenerationPerSecond * (Time.time - left));
			Assert.Equal("BaseballBat1", next.Inventory.Weapon.name);
			Assert.Equal(PlayerData.Slots.melee, next.Inventory.GetCurrentSlot());
		});
	}

	[Fact]
	public void CompletedMissionPaysItsRewardAndReturnsToTheMap()
	{
		NoExceptionLogged(() =>
		{
			Mission mission = Play("YellowArea", 1, m => WaitTask(m, "1) Exit [Task]", WaitForAction.Type.CollectAmmo), () => Buy("SniperRifle1"));
			int xp = Singleton.PlayerData.XP, soft = Singleton.PlayerData.SoftCurrency;
			GameData.RewardInfo rates = Singleton.GameData.RewardUsual;
			// Two kills through the rifle's scope, one of them a headshot.
			Kill(2, 1);
			mission.ReportAction(WaitForAction.Type.CollectAmmo);
			Engine.RunFrames(1);

			int level = Singleton.GameData.GetPlayerLevelData(1).KillAllXP;
			int experience = level + 2 * rates.XPPerZombie + rates.XPPerHeadshot;
			int softCurrency = Singleton.GameData.GetPlayerLevelData(1).KillAllSC + 2 * rates.SCPerZombie + rates.SCPerHeadshot;
			Assert.Equal(xp + experience, Singleton.PlayerData.XP);
			Assert.Equal(soft + softCurrency, Singleton.PlayerData.SoftCurrency);
			MissionCompletePopup popup = Util.FindObjectOfType<MissionCompletePopup>();
			Assert.EndsWith(experience.ToString(), popup.RewardXP.Text);
			Assert.EndsWith(softCurrency.ToString(), popup.RewardCash.Text);
			// Four seconds on, the statistics rows are up, the headshots row counted up to the mission's one.
			Engine.RunFrames(120);
			Transform headshots = popup.GameStat.LastAddedStatGroup.parent.Find("Stat2");
			Assert.Equal(new[] { "Headshots", "1" }, Array.ConvertAll(headshots.GetComponentsInChildren<SpriteText>(), t => t.Text));

			// OK takes the player through Loader and the loading screen back to the city map.
			Tap(popup.OkButton);
			EndLoading();
			Assert.Equal("CityMap", Application.loadedLevelName);
			Assert.False(Scene.Exists());
			Assert.NotNull(MapNarrative.Instance);
		});
	}

	[Fact]
	public void FailedMissionRevivesWithDefibrillatorOrPaysNothing()
	{
		Mission mission = Play("YellowArea", 1, m => WaitTask(m, "1) Exit [Task]", WaitForAction.Type.EnterZoomMode));
		int xp = Singleton.PlayerData.XP, soft = Singleton.PlayerData.SoftCurrency;
		int defibrillators = Singleton.PlayerData.GetConsumableCount("Defibrillator");

		MissionFailPopup popup = PlayerDies<MissionFailPopup>();
		Tap(popup.ReviveWidget.GetComponentInChildren<ConsumableStoreFrontItemPlate>().UseButton);
		Assert.True(popup == null);
		Assert.Equal(defibrillators - 1, Singleton.PlayerData.GetConsumableCount("Defibrillator"));
		Assert.NotNull(mission.GetCurrentTask());

		Tap(PlayerDies<MissionFailPopup>().CloseButton);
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
			// The gate stands 30 m behind the player, out of the player's line of fire.
			GameObject gate = Inactive("Gate");
			gate.transform.position = new Vector3(0f, 0f, -30f);
			gate.layer = 9; // Hitable, as a character's root
			Node(gate, "Fence");
			gate.AddComponent<CharacterController>();
			Gate component = gate.AddComponent<Gate>();
			component.PainSound = new string[0];
			component.DeathSound = new string[0];
			// Only its repair count and health are read here: it takes no part in the fight.
			component.enabled = false;
			gate.SetActive(true);
			WaitTask(m, "1) Wave 1 [Task]", WaitForAction.Type.CollectAmmo);
			Node(m, "2) Stats [Action]").AddComponent<ShowPopup>();
			WaitTask(m, "3) Wave 2 [Task]", WaitForAction.Type.ChangeWeapon);
		}, () => Buy("SniperRifle1"));
		int xp = Singleton.PlayerData.XP, soft = Singleton.PlayerData.SoftCurrency, hard = Singleton.PlayerData.HardCurrency;
		GameData.RewardInfo rates = Singleton.GameData.RewardSurvivalGates;
		int experience = 2 * rates.XPPerZombie + rates.XPPerHeadshot, softCurrency = 2 * rates.SCPerZombie + rates.SCPerHeadshot;
		Kill(2, 1);
		mission.ReportAction(WaitForAction.Type.CollectAmmo);
		Engine.RunFrames(1);
		SurvivalModeBetweenPopup between = Util.FindObjectOfType<SurvivalModeBetweenPopup>();
		Assert.Equal(experience.ToString(), between.RewardXP.Text);
		Tap(between.NextButton);

		// The first repair costs 1, bought with hard currency, and the defence goes on.
		SurvivalModeFailPopup fail = PlayerDies<SurvivalModeFailPopup>();
		ConsumableShopItem toolbox = Singleton.ShopData.GetConsumableShopItemByItem("Toolbox");
		Assert.Equal(1, toolbox.Price);
		Tap(fail.ReviveWidget.GetComponentInChildren<ConsumableStoreFrontItemPlate>().BuyButton);
		Assert.True(fail == null);
		Assert.Equal(hard - 1, Singleton.PlayerData.HardCurrency);
		Assert.Equal(xp, Singleton.PlayerData.XP);

		// The next repair costs more; declining it pays the waves' rewards and ends the mission.
		SurvivalModeFailPopup declined = PlayerDies<SurvivalModeFailPopup>();
		Assert.Equal(2, toolbox.Price);
		Tap(declined.CloseButton);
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

		ArenaRevivePopup revive = PlayerDies<ArenaRevivePopup>();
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

	[Fact]
	public void ArenaGoalsCountThePlayersKillsAndCompleteAtTheirLimit()
	{
		ArenaWaves arena = null;
		Play("BlueLab", 3, m =>
		{
			// The arena's combo counter and its bonus box on the mission.
			m.AddComponent<ComboCounter>();
			Node(m, "BonusBox_");
			arena = Node(WaitTask(m, "1) Waves [Task]", WaitForAction.Type.CollectAmmo), "Arena").AddComponent<ArenaWaves>();
		}, () => Buy("SniperRifle1"));
		// The waves started with the player in the level, on the goals the briefing issued.
		Assert.NotNull(Scene.Player);
		Dictionary<string, PlayerData.ArenaGoalInfo> goals = Singleton.PlayerData.ArenaGoals;
		PlayerData.ArenaGoalInfo kills = goals["kill_common"], headshots = goals["headshot"];
		GameData.ArenaGoalsData headshot = Singleton.GameData.arenaGoals["headshot"];
		int limit = PlayerData.ArenaGoalInfo.LimitForType(headshots.type, headshot);
		// The first wave's offer of mercenaries is declined.
		MercenaryHiringPopup offer = null;
		Assert.True(GameHarness.RunUntil(() => (offer = Util.FindObjectOfType<MercenaryHiringPopup>()) != null, 300));
		Tap(offer.NoButton);

		Kill(2, 1);
		Assert.Equal(2, kills.counter);
		Assert.Equal(1, headshots.counter);

		// The goal that reaches its limit completes on the next recheck and pays into the run.
		Kill(limit - 1, limit - 1);
		Engine.RunSeconds(0.6f);
		Assert.False(goals.ContainsKey("headshot"));
		Assert.Contains("headshot~" + headshots.type, Singleton.PlayerData.CompletedArenaGoals);
		Assert.Equal(limit, Singleton.PlayerData.LastCompletedArenaGoals["headshot"].counter);
		Assert.Equal(headshot.Xp, arena.xpTotal);
		Assert.Same(kills, goals["kill_common"]);
		Assert.Equal(limit + 1, kills.counter);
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
