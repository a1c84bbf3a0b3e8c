// Area D, combat: damage, headshot and death of a Character (job 8), consumables (job 9), waves for the
// player's level (job 10), in a game scene built in code.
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

	// An armoured infected as the game loads it by name, with its head and armour hitzones.
	static Zombie LoadZombie()
	{
		return ((GameObject)Object.Instantiate(Resources.Load("Uncommon1"))).GetComponent<Zombie>();
	}

	// A human as its prefab holds it: controller, animation and inventory (no regeneration, to see the heal).
	static Human BuildHuman()
	{
		GameObject go = new GameObject("Human");
		go.SetActive(false);
		go.AddComponent<CharacterController>();
		go.AddComponent<Animation>();
		go.AddComponent<HumanInventory>();
		Human human = go.AddComponent<Human>();
		human.PainSound = new string[0];
		human.DeathSound = new string[0];
		human.regenerationPerSecond = 0f;
		go.SetActive(true);
		return human;
	}

	static HitInfo Bullet(float damage, GameObject hit)
	{
		return new HitInfo(damage, DamageInfo.Type.Bullet, null, Vector3.forward, 0, 0, 0, 2f, Vector3.zero, hit);
	}

	[Fact]
	public void BulletsHurtHeadshotDoublesAndKills()
	{
		GameHarness.Boot();
		BuildGameScene();
		Zombie zombie = LoadZombie();
		Engine.RunFrames(1);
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
	public void MedkitHealsAndGrenadeIsUsedUp()
	{
		GameHarness.Boot();
		BuildGameScene();
		Human human = BuildHuman();
		Engine.RunFrames(1);
		human.Health = 100f;
		human.Inventory.AddConsumable("MedkitLarge", 2, false);
		human.Inventory.AddConsumable("GrenadeExplosive", 1, false);

		Consumable medkit = human.Inventory.TryConsume("MedkitLarge");
		Assert.Equal(1, medkit.Count);
		Engine.RunSeconds(1.2f);
		float heal = ((Medkit)medkit).HealthToHeal;
		Assert.InRange(human.Health, 100f + heal, 100f + heal * 1.05f);
		Assert.Null(human.GetComponent<HumanHealer>());

		Grenade grenade = (Grenade)human.Inventory.TryConsume("GrenadeExplosive");
		Assert.Equal(0, grenade.Count);
		Assert.Same(grenade.ProjectilePrefab, human.ObjectToThrow);
		Assert.False(human.IsReadyToThrow());
		Engine.RunFrames(1);
		Assert.Null(human.Inventory.GetConsumableByItemName("GrenadeExplosive"));
		Assert.Null(human.Inventory.TryConsume("GrenadeExplosive"));
	}

	[Fact]
	public void OnlyBulletsCritOnTheHeadArmorHalvesAndTheDeadTakeNoDamage()
	{
		GameHarness.Boot();
		BuildGameScene();
		Zombie zombie = LoadZombie();
		GameObject armor = zombie.ArmorHitzone1;
		Engine.RunFrames(1);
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

	[Fact]
	public void ConsumableCountFollowsPlayerDataAndCooldownBlocksReuse()
	{
		GameHarness.Boot();
		BuildGameScene();
		Human human = BuildHuman();
		Engine.RunFrames(1);
		PlayerData player = Singleton.PlayerData;
		player.SetConsumableCount("MedkitLarge", 2);
		human.Inventory.AddConsumable("MedkitLarge", player.GetConsumableCount("MedkitLarge"), true);

		Assert.NotNull(human.Inventory.TryConsume("MedkitLarge"));
		Assert.Equal(1, player.GetConsumableCount("MedkitLarge"));
		Assert.Null(human.Inventory.TryConsume("MedkitLarge"));
		Assert.Equal(1, player.GetConsumableCount("MedkitLarge"));

		Engine.RunSeconds(1.1f);
		Assert.NotNull(human.Inventory.TryConsume("MedkitLarge"));
		Assert.Equal(0, player.GetConsumableCount("MedkitLarge"));
		Engine.RunFrames(1);
		Assert.Null(human.Inventory.GetConsumableByItemName("MedkitLarge"));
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
