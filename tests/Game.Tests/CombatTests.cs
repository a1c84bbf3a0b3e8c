// Area D, combat: damage, headshot and death of a Character in a level reached through the map and Loader (job 8),
// waves for the player's level (job 10), in a game scene built in code.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CombatTests
{
	// A level's main camera and its $Scene object as Loader.PreLoad makes it (Awake creates the scene
	// managers); Init runs as AutoLoader runs it and takes the level's Mission object if there is one.
	static Scene BuildGameScene()
	{
		GameObject camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.AddComponent<MiniZombieCamera>();
		Scene scene = new GameObject("$Scene").AddComponent<Scene>();
		scene.Init();
		return scene;
	}

	// An armoured infected as the game loads it by name, with its head and armour hitzones, 30 m ahead in a level.
	static Zombie PlayWithZombie()
	{
		Zombie zombie = null;
		Level.Play("YellowArea", 1, m =>
		{
			GameObject task = Level.WaitTask(m, "1) Exit [Task]", WaitForAction.Type.CollectAmmo);
			zombie = Level.Place("Uncommon1", task, new Vector3(0f, 0f, 30f), Vector3.forward).GetComponent<Zombie>();
		});
		return zombie;
	}

	static HitInfo Bullet(float damage, GameObject hit)
	{
		return new HitInfo(damage, DamageInfo.Type.Bullet, null, Vector3.forward, 0, 0, 0, 2f, Vector3.zero, hit);
	}

	[Fact]
	public void BulletsHurtHeadshotDoublesAndKills()
	{
		Zombie zombie = PlayWithZombie();
		List<string> events = new List<string>();
		Singleton.GameEvents.OnEnemyHit += (source, unit, weapon, consumable, damage) => events.Add("hit " + damage);
		Singleton.GameEvents.OnEnemyKill += (source, unit, weapon, consumable) => events.Add("kill");
		Singleton.GameEvents.OnEnemyHeadshot += (source, unit, weapon, consumable) => events.Add("headshot");

		zombie.OnDamage(Bullet(100f, zombie.gameObject));
		Assert.Equal(zombie.healthTotal - 100f, zombie.Health);
		Assert.False(zombie.IsDying());

		// A bullet in the head hitzone counts double (criticalMod 2): 100 takes the last 200.
		zombie.OnDamage(Bullet(100f, zombie.HeadHitzone));
		Assert.True(zombie.IsDying());
		Assert.Equal(0f, zombie.Health);
		Assert.Null(zombie.HeadHitzone);
		Assert.Equal(new[] { "hit 100", "hit 100", "kill", "headshot" }, events);

		// The death animation plays out, then the zombie is dead.
		Assert.True(GameHarness.RunUntil(() => zombie.IsDead(), 60));
		Assert.DoesNotContain(zombie, Scene.Zombies);
	}

	[Fact]
	public void OnlyBulletsCritOnTheHeadArmorHalvesAndTheDeadTakeNoDamage()
	{
		Zombie zombie = PlayWithZombie();
		GameObject armor = zombie.ArmorHitzone1;
		int kills = 0;
		Singleton.GameEvents.OnEnemyKill += (source, unit, weapon, consumable) => kills++;

		zombie.OnDamage(new HitInfo(100f, DamageInfo.Type.Melee, null, Vector3.forward, 0, 0, 0, 2f, Vector3.zero, zombie.HeadHitzone));
		Assert.Equal(zombie.healthTotal - 100f, zombie.Health);
		Assert.NotNull(zombie.HeadHitzone);

		zombie.OnDamage(Bullet(100f, armor));
		Assert.Equal(zombie.healthTotal - 150f, zombie.Health);

		zombie.OnDamage(Bullet(float.PositiveInfinity, zombie.gameObject));
		Assert.True(zombie.IsDying());
		zombie.OnDamage(Bullet(100f, zombie.HeadHitzone));
		Assert.Equal(0f, zombie.Health);
		Assert.Equal(1, kills);
	}

	// A level whose mission route is one wave of the given size.
	static ScenarioWave BuildLevelWithWave(Mission.Type type, ScenarioWave.Difficulty size)
	{
		Singleton.MetaMission.NewMission(type);
		GameObject mission = new GameObject("Mission");
		mission.AddComponent<Mission>();
		GameObject start = new GameObject("1 Start [Init]");
		start.transform.parent = mission.transform;
		foreach (string marker in new[] { "$LevelStart", "~LevelEnd" })
		{
			GameObject point = new GameObject(marker);
			point.transform.parent = start.transform;
			point.transform.position = marker == "$LevelStart" ? Vector3.zero : new Vector3(0f, 0f, 20f);
			point.AddComponent<Path_>();
		}
		GameObject node = new GameObject("2 Wave [Action]");
		node.transform.parent = mission.transform;
		ScenarioWave wave = node.AddComponent<ScenarioWave>();
		wave.difficulty = size;
		BuildGameScene();
		return wave;
	}

	[Fact]
	public void WaveSizeFollowsPlayersStoryProgress()
	{
		GameHarness.Boot();
		Singleton.PlayerData.StorylineTicket = 2;

		ScenarioWave wave = BuildLevelWithWave(Mission.Type.GetItems, ScenarioWave.Difficulty.Medium);

		Assert.Same(Scene.Mission, Util.FindObjectOfType<Mission>());
		Assert.Same(Singleton.GameData.Waves[1], Singleton.GameData.GetCurrentPlayerLevelWaveData());
		Assert.Equal(Singleton.GameData.Waves[1].MediumCommon, wave.GetQuantity());
		Assert.Equal(Singleton.GameData.Waves[1].Specials, Mission.AmountForTag("Special", Mission.Type.GetItems, Mission.Difficulty.Normal));
	}

	[Fact]
	public void StoryMissionsTakeTheirOwnWaves()
	{
		GameHarness.Boot();
		Singleton.PlayerData.StorylineTicket = 2;

		ScenarioWave wave = BuildLevelWithWave(Mission.Type.Story3, ScenarioWave.Difficulty.Small);

		Assert.Equal(Singleton.GameData.WavesStoryline[2].SmallCommon, wave.GetQuantity());
	}
}
