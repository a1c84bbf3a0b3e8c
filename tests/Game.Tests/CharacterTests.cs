// Area D, characters: a wave spawning the infected the game loads by name (job 10), survivors and
// mercenaries (job 11), in a mission level reached through the map and Loader.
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
			Play("YellowArea", 1, m =>
			{
				// A spawn point of the level's own, 15 m ahead, and a wave with a special.
				GameObject point = new GameObject("SpawnPoint");
				point.transform.position = new Vector3(0f, 0f, 15f);
				GameObject node = Node(WaitTask(m, "1) Wave [Task]", WaitForAction.Type.EnterZoomMode), "Wave");
				node.SetActive(false);
				wave = node.AddComponent<ScenarioWave>();
				wave.specificPoints = new SpawnPoint[] { point.AddComponent<SmartSpawnPoint>() };
				wave.specialType = Spawner.SpecialType.Thrower;
				wave.specialQuantity = 1;
			});

			// The spawner puts the wave's infected and its thrower into the level, the infected chasing the player.
			Assert.True(GameHarness.RunUntil(() => wave.Completed, 600));
			Assert.Equal(wave.GetQuantity(), Scene.Zombies.Count);
			Assert.IsType<Thrower>(Assert.Single(Scene.Specials));
			foreach (Zombie zombie in Scene.Zombies)
				Assert.Same(Scene.Player.gameObject, zombie.AttackingWhom());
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

			// The player walks into the survivor's rescue area, and from then on the survivor follows.
			Scene.Player.transform.position = new Vector3(0f, 0f, 8f);
			Engine.RunFrames(2);
			Assert.Contains("Exit", mission.GetCurrentTask().name);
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
