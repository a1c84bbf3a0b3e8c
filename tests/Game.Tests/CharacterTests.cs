// Area D, characters: a wave spawning the infected the game loads by name (job 10), survivors and
// mercenaries (job 11), in a mission level built in code.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CharacterTests
{
	// What every level holds: its Hud, the player under [Init] and a spawn point of the level's own,
	// 15 m ahead.
	static SmartSpawnPoint Level(GameObject mission)
	{
		Util.RemoveClonePostfix((GameObject)Object.Instantiate(Resources.Load("Hud")));
		MissionTests.PlayerAt(mission.transform.Find("0) Start [Init]").gameObject);
		GameObject point = new GameObject("SpawnPoint");
		point.transform.position = new Vector3(0f, 0f, 15f);
		return point.AddComponent<SmartSpawnPoint>();
	}

	// A character of the game's own placed in the level, as a level scene holds its prefab instances.
	static GameObject Place(string name, GameObject parent, Vector3 position, Vector3 facing)
	{
		GameObject go = Util.RemoveClonePostfix((GameObject)Object.Instantiate(Resources.Load(name), position, Quaternion.LookRotation(facing)));
		go.transform.parent = parent.transform;
		return go;
	}

	[Fact]
	public void WavePutsItsZombiesIntoTheLevel()
	{
		ScenarioWave wave = null;
		MissionTests.Play("YellowArea", 1, m =>
		{
			SmartSpawnPoint point = Level(m);
			GameObject node = MissionTests.Node(MissionTests.WaitTask(m, "1) Wave [Task]", WaitForAction.Type.EnterZoomMode), "Wave");
			node.SetActive(false);
			wave = node.AddComponent<ScenarioWave>();
			wave.specificPoints = new SpawnPoint[] { point };
			wave.specialType = Spawner.SpecialType.Charger;
			wave.specialQuantity = 1;
		});
		Assert.NotNull(Scene.Player);

		Assert.True(GameHarness.RunUntil(() => wave.Completed, 600));
		List<Zombie> zombies = new List<Zombie>(Scene.Zombies);
		Assert.Equal(wave.GetQuantity(), zombies.Count);
		Assert.IsType<Charger>(Assert.Single(Scene.Specials));
		foreach (Zombie zombie in zombies)
		{
			Assert.Same(Scene.Groups.Spawned, zombie.transform.parent);
			Assert.Same(Scene.Player.gameObject, zombie.AttackingWhom());
		}
	}

	[Fact]
	public void SurvivorKilledByZombiesFailsTheMission()
	{
		MissionTests.Play("YellowArea", 1, m =>
		{
			Level(m);
			GameObject task = MissionTests.WaitTask(m, "1) Rescue [Task]", WaitForAction.Type.EnterZoomMode);
			GameObject survivor = Place("Survivor1", task, new Vector3(0f, 0f, 20f), Vector3.back);
			// Three of the infected close around the survivor, far from the player.
			foreach (Vector3 side in new[] { Vector3.forward, Vector3.left, Vector3.right })
				Place("Zombie1", task, survivor.transform.position + side, -side);
		});

		Assert.True(GameHarness.RunUntil(() => Util.FindObjectOfType<MissionFailPopup>() != null, 600));
		Assert.Equal("Survivor was killed", Util.FindObjectOfType<MissionFailPopup>().TitleText.Text);
		Assert.True(Singleton.PlayerData.HasMission("YellowArea"));
	}

	[Fact]
	public void ArenaHiresMercenariesForHardCurrencyWhenNoSurvivorIsAlive()
	{
		GameObject template = null;
		Mission mission = MissionTests.Play("BlueLab", 3, m =>
		{
			Level(m);
			m.AddComponent<ComboCounter>();
			MissionTests.Node(m, "BonusBox_");
			GameObject waves = MissionTests.WaitTask(m, "1) Waves [Task]", WaitForAction.Type.EnterZoomMode);
			template = Place("Survivor2a", waves, new Vector3(2f, 0f, 2f), Vector3.forward);
			MissionTests.Node(waves, "Arena").AddComponent<ArenaWaves>();
		});
		int hard = Singleton.PlayerData.HardCurrency;
		ConsumableShopItem mercenary = Singleton.ShopData.GetConsumableShopItemByItem("Mercenary");

		// The placed survivor waits as the template, and the first wave offers to hire.
		Assert.False(template.active);
		Assert.Empty(Scene.Survivors);
		MercenaryHiringPopup popup = Util.FindObjectOfType<MercenaryHiringPopup>();
		GameHarness.Tap(popup.YesButton);
		Engine.RunFrames(1);

		Assert.True(popup == null);
		Assert.Equal(hard - mercenary.Price, Singleton.PlayerData.HardCurrency);
		Assert.Equal(0, mercenary.GetCountInPlayersInventory());
		Survivor hired = Assert.Single(Scene.Survivors);
		Assert.NotSame(template, hired.gameObject);
		Assert.True(Vector3.Distance(template.transform.position, hired.transform.position) < 0.01f);
		Assert.False(mission.ShouldResurrect(hired.gameObject));
	}
}
