// Characters: a wave spawning the infected the game loads by name, as many as the player's story progress asks for,
// survivors and mercenaries, in a mission level reached through the map and Loader.
using UnityEngine;
using Xunit;
using static Level;

public class CharacterTests
{
	[Fact]
	public void WavePutsItsZombiesIntoTheLevel()
	{
		NoExceptionLogged(() =>
		{
			ScenarioWave wave = null;
			Play("AmberArea", 1, m =>
			{
				// A spawn point of the level's own, 15 m ahead, and a small wave with a special, the player two story
				// missions on.
				GameObject point = new GameObject("SpawnPoint");
				point.transform.position = new Vector3(0f, 0f, 15f);
				GameObject node = Node(WaitTask(m, "1) Wave [Task]", WaitForAction.Type.EnterZoomMode), "Wave");
				node.SetActive(false);
				wave = node.AddComponent<ScenarioWave>();
				wave.difficulty = ScenarioWave.Difficulty.Small;
				wave.specificPoints = new SpawnPoint[] { point.AddComponent<SmartSpawnPoint>() };
				wave.specialType = Spawner.SpecialType.Thrower;
				wave.specialQuantity = 1;
			}, () => Singleton.PlayerData.StorylineTicket = 2);

			// The spawner puts the wave's infected, as many as a small wave has at that story progress, and its thrower
			// into the level, the infected chasing the player.
			Assert.True(GameHarness.RunUntil(() => wave.Completed, 600));
			Assert.Equal(Singleton.GameData.Waves[1].SmallCommon, Scene.Zombies.Count);
			Assert.IsType<Thrower>(Assert.Single(Scene.Specials));
			foreach (Zombie zombie in Scene.Zombies)
				Assert.Same(Scene.Player.gameObject, zombie.AttackingWhom());

			// A special of any type may be the last type, the spitter.
			System.Func<Spawner.SpawnInfo> anySpecial = Scene.Spawner.SpecialZombie(Spawner.SpecialType.Any, 0f);
			Assert.Contains(System.Linq.Enumerable.Range(0, 200), i => anySpecial().prefab.name == "Spitter");
		});
	}

	[Fact]
	public void StoryMissionWavesTakeTheStorylineSizes()
	{
		NoExceptionLogged(() =>
		{
			// The third story mission's wave, at a spawn point of the level's own, is as large as the storyline's table
			// has it.
			ScenarioWave wave = null;
			Play("RedLab", 2, m =>
			{
				GameObject node = Node(WaitTask(m, "1) Wave [Task]", WaitForAction.Type.EnterZoomMode), "Wave");
				node.SetActive(false);
				wave = node.AddComponent<ScenarioWave>();
				wave.specificPoints = new SpawnPoint[] { new GameObject("SpawnPoint").AddComponent<SmartSpawnPoint>() };
			}, () =>
			{
				Singleton.PlayerData.StorylineTicket = 2;
				Singleton.PlayerData.StorylineProgress = Singleton.GameData.Acts[2].Required;
			});
			Assert.Equal(Singleton.GameData.WavesStoryline[2].MediumCommon, wave.GetQuantity());
		});
	}

	[Fact]
	public void RescuedSurvivorFollowsThePlayerAndItsDeathFailsTheMission()
	{
		NoExceptionLogged(() =>
		{
			GameObject survivor = null;
			Mission mission = Play("YellowArea", 1, m =>
			{
				GameObject rescue = Node(m, "1) Rescue [Task]");
				rescue.AddComponent<Task>().type = Task.Type.RescueSurvivor;
				survivor = Place("Survivor1", rescue, new Vector3(0f, 0f, 10f), -Vector3.forward);
				WaitTask(m, "2) Exit [Task]", WaitForAction.Type.EnterZoomMode);
			});

			// The left stick walks the player into the survivor's rescue area, which completes the rescue; from then on
			// the survivor follows.
			Assert.True(GameHarness.RunUntil(() => Walk(survivor.transform.position) && mission.GetCurrentTask().name.Contains("Exit"), 150));
			Hold(Singleton.UI.Hud._leftStick, false);
			Assert.InRange(Vector3.Distance(survivor.transform.position, Scene.Player.transform.position), 2f, 3.5f);
			Scene.Player.transform.position = new Vector3(10f, 0f, 30f);
			Engine.RunSeconds(8f);
			Assert.InRange(Vector3.Distance(survivor.transform.position, Scene.Player.transform.position), 1f, 4f);

			// Three of the infected close around the survivor: its death fails the mission.
			foreach (Vector3 side in new[] { Vector3.forward, -Vector3.right, Vector3.right })
				Place("Zombie1", mission.gameObject, survivor.transform.position + side, -side);
			Assert.True(GameHarness.RunUntil(() => Util.FindObjectOfType<MissionFailPopup>() != null, 600));
			Assert.Equal("Survivor was killed", Util.FindObjectOfType<MissionFailPopup>().TitleText.Text);
			Assert.True(Singleton.PlayerData.HasMission("YellowArea"));
		});
	}

	[Fact]
	public void ArenaHiresMercenariesForHardCurrencyWhenNoSurvivorIsAlive()
	{
		NoExceptionLogged(() =>
		{
			GameObject template = null;
			Mission mission = Play("BlueLab", 3, m =>
			{
				m.AddComponent<ComboCounter>();
				Node(m, "BonusBox_");
				GameObject waves = WaitTask(m, "1) Waves [Task]", WaitForAction.Type.EnterZoomMode);
				template = Place("Survivor2a", waves, new Vector3(2f, 0f, 2f), Vector3.forward);
				Node(waves, "Arena").AddComponent<ArenaWaves>();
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
		});
	}
}
