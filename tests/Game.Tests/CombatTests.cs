// Combat in a mission level reached through the map and Loader, through the HUD's input and the game's own scene
// queries: the player's aimed fire, scope, melee and grenades against the infected the game loads by name, the
// beacon that draws them, and their chase and attack.
using System;
using UnityEngine;
using Xunit;
using static Level;

public class CombatTests
{
	// A level whose one task waits at its exit; placed fills the task.
	public static Player PlayLevel(Action prepare, Action<GameObject> placed = null)
	{
		Play("YellowArea", 1, m =>
		{
			GameObject task = WaitTask(m, "1) Exit [Task]", WaitForAction.Type.CollectAmmo);
			if (placed != null)
				placed(task);
		}, prepare);
		return Scene.Player;
	}

	// A level with one of the game's infected standing at the position, facing the given way.
	static Zombie PlayWith(Vector3 position, Vector3 facing, Action prepare = null)
	{
		Zombie zombie = null;
		PlayLevel(prepare, task => zombie = Place("Zombie1", task, position, facing).GetComponent<Zombie>());
		return zombie;
	}

	[Fact]
	public void AimedFireLocksOnTheZombieAheadAndKillsIt()
	{
		NoExceptionLogged(() =>
		{
			// An infected 20 m ahead with its back turned.
			Zombie zombie = PlayWith(new Vector3(0f, 0f, 20f), Vector3.forward);
			Player player = Scene.Player;
			Weapon uzi = player.Inventory.Weapon;
			int ammo = uzi.GetTotalAmmo();
			Unit killed = null;
			Weapon killer = null;
			Singleton.GameEvents.OnEnemyKill += (source, unit, weapon, consumable) => { killed = unit; killer = weapon; };

			// Held, the right stick aims, and its drags keep the zombie in the crosshair: it is locked on, and the Uzi
			// fires at it until it falls.
			Hold(Singleton.UI.Hud._rightStick);
			Assert.True(GameHarness.RunUntil(() => Singleton.UI.Hud.IsAimMode(), 60));
			Assert.True(GameHarness.RunUntil(() => Steer(zombie.Center()) >= 0f && player.IsVictimLocked, 300));
			Assert.True(GameHarness.RunUntil(() => Steer(zombie.Center()) >= 0f && zombie.IsDying(), 600));
			Assert.Same(zombie, killed);
			Assert.Same(uzi, killer);
			Assert.True(uzi.GetTotalAmmo() < ammo);
			Assert.True(GameHarness.RunUntil(() => zombie.IsDead(), 120));
			Assert.DoesNotContain(zombie, Scene.Zombies);
		});
	}

	[Fact]
	public void ScopedShotInTheHeadCountsDouble()
	{
		NoExceptionLogged(() =>
		{
			PlayLevel(() => Buy("SniperRifle1"));
			Firearm rifle = (Firearm)Scene.Player.Inventory.Weapon;
			HudController hud = Singleton.UI.Hud;

			// Through the scope of the bought sniper rifle, the crosshair goes on the head of an armoured infected 8 m
			// ahead, its back turned; one shot takes twice the rifle's damage.
			Tap(hud._zoomModeButton);
			Zombie zombie = PlaceAhead("Uncommon1", 8f);
			AimAt(() => zombie.HeadHitzone.transform.position, 0.2f);
			Tap(hud._fireButton);
			Engine.RunFrames(10);
			Assert.Equal(zombie.healthTotal - 2f * rifle.Damage, zombie.Health, 3);
		});
	}

	[Fact]
	public void MeleeAtCloseRangeHurts()
	{
		NoExceptionLogged(() =>
		{
			// An infected 8 m behind the player, who has the melee button on, runs at it and strikes it; hurt, the player
			// aims with the right stick a moment.
			Zombie zombie = PlayWith(new Vector3(0f, 0f, -8f), Vector3.forward, () =>
			{
				Singleton.Settings.MeleeButton = true;
				Singleton.Settings.Save();
			});
			Player player = Scene.Player;
			HudController hud = Singleton.UI.Hud;
			float health = player.Health;
			Assert.True(GameHarness.RunUntil(() => player.Health < health, 300));
			Hold(hud._rightStick);
			Assert.True(GameHarness.RunUntil(() => hud.IsAimMode(), 60));
			Hold(hud._rightStick, false);

			// Another infected 6 m ahead walks up; the weapon selector switches to the bat, and the left stick walks the
			// player at it; within reach, the bat swings and strikes it once, while it is still a step ahead.
			Vector3 ahead = player.transform.forward;
			zombie = Place("Zombie1", Scene.Mission.gameObject, player.transform.position + ahead * 6f, -ahead).GetComponent<Zombie>();
			Tap(hud._switchButton);
			Tap(hud._hudWeaponSelector.Slots.transform.Find("Melee").gameObject);
			MeleeWeapon bat = player.Inventory.MeleeWeapon;
			Assert.Same(bat, player.Inventory.Weapon);
			Func<float> distance = () => Vector3.Distance(zombie.transform.position, player.transform.position);
			Assert.True(GameHarness.RunUntil(() => Walk(zombie.transform.position) && distance() < 2.6f, 120));
			Tap(hud._meleeButton);
			Assert.True(bat.IsPerformingAttack);
			Assert.True(GameHarness.RunUntil(() => Walk(zombie.transform.position) && (zombie.Health < zombie.healthTotal || distance() < 1.5f), 20));
			Assert.Equal(zombie.healthTotal - bat.Damage, zombie.Health);
		});
	}

	// The consumable next in the HUD's list leaves the player's hand; the projectile once it first lands.
	static AbstractProjectile Throw()
	{
		TapList(Singleton.UI.Hud._consumablesScrollList);
		AbstractProjectile thrown = null;
		Assert.True(GameHarness.RunUntil(() => (thrown = Util.FindObjectOfType<AbstractProjectile>()) && thrown.NumCollisions > 0, 120));
		return thrown;
	}

	[Fact]
	public void ThrownGrenadeExplodesAndDamagesTheZombiesWithinItsRadius()
	{
		NoExceptionLogged(() =>
		{
			PlayLevel(() => Buy("GrenadeExplosive"));
			AbstractProjectile grenade = Throw();

			// Where it lands, one infected stands 2 m on and another 10 m on; after its fuse, the blast reaches the
			// first only.
			Vector3 on = Vector3.Scale(grenade.rigidbody.velocity, new Vector3(1f, 0f, 1f)).normalized;
			Zombie near = Place("Zombie1", Scene.Mission.gameObject, grenade.transform.position + on * 2f, on).GetComponent<Zombie>();
			Zombie far = Place("Zombie1", Scene.Mission.gameObject, grenade.transform.position + on * 10f, on).GetComponent<Zombie>();
			Assert.True(GameHarness.RunUntil(() => !grenade.Active, 60));
			Assert.True(GameHarness.RunUntil(() => near.IsDying(), 30));
			Assert.Equal(far.healthTotal, far.Health);
			Assert.False(grenade);
		});
	}

	[Fact]
	public void BeaconDrawsTheZombiesAroundIt()
	{
		NoExceptionLogged(() =>
		{
			PlayLevel(() => Buy("GrenadeBeacon"));
			AbstractProjectile beacon = Throw();

			// Of two infected idling with their backs to it, 8 m and 20 m on, the one within its reach runs to it.
			Vector3 on = Vector3.Scale(beacon.rigidbody.velocity, new Vector3(1f, 0f, 1f)).normalized;
			Zombie near = Place("Zombie1", Scene.Mission.gameObject, beacon.transform.position + on * 8f, on).GetComponent<Zombie>();
			Zombie far = Place("Zombie1", Scene.Mission.gameObject, beacon.transform.position + on * 20f, on).GetComponent<Zombie>();
			Assert.True(GameHarness.RunUntil(() => Vector3.Distance(near.transform.position, beacon.transform.position) < 2f, 150));
			Assert.Same(beacon.gameObject, near.AttackingWhom());
			Assert.Null(far.AttackingWhom());

			// After its fuse it bursts, hurting the first, and is gone: an infected placed 8 m on from it later is not drawn.
			Vector3 spot = beacon.transform.position;
			Assert.True(GameHarness.RunUntil(() => !beacon.Active, 150));
			Zombie late = Place("Zombie1", Scene.Mission.gameObject, spot + on * 8f, on).GetComponent<Zombie>();
			Engine.RunFrames(30);
			Assert.True(near.Health < near.healthTotal);
			Assert.False(beacon);
			Assert.Null(late.AttackingWhom());
		});
	}

	[Fact]
	public void ZombieChasesAndAttacksThePlayer()
	{
		NoExceptionLogged(() =>
		{
			// An infected 8 m ahead, facing the player, runs at it and strikes: the player loses the infected's melee damage.
			Zombie zombie = PlayWith(new Vector3(0f, 0f, 8f), -Vector3.forward);
			Player player = Scene.Player;
			float health = player.Health;
			Assert.True(GameHarness.RunUntil(() => player.Health < health, 300));
			Assert.Same(player.gameObject, zombie.AttackingWhom());
			Assert.True(Vector3.Distance(zombie.transform.position, player.transform.position) < 2f);
			Assert.Equal(health - zombie.meleeDamage, player.Health, 0);
		});
	}
}
