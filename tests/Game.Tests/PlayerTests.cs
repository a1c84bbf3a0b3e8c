// The player in a level reached through the map and Loader: controls and combat through the HUD's input,
// consumables through the HUD's list and the weapon selector.
using System;
using UnityEngine;
using Xunit;

public class PlayerTests
{
	static void Tap(GameObject button)
	{
		GameHarness.Tap(button.GetComponent<UIButton>());
		Engine.RunFrames(3);
	}

	[Fact]
	public void PlayerHoldsTheEquippedWeaponsFiresReloadsAndSwitchesSlotsThroughTheHud()
	{
		Level.NoExceptionLogged(() =>
		{
			// A sniper rifle bought in the store is equipped beside the start kit and is the one in hand.
			Player player = CombatTests.PlayLevel(() =>
			{
				Singleton.Settings.MeleeButton = true;
				Singleton.Settings.Save();
				Level.Buy("SniperRifle1");
			});
			HudController hud = Singleton.UI.Hud;
			Weapon[] slots = player.Inventory.WeaponsBySlot;
			Assert.Equal(new[] { "Uzi1", null, null, "SniperRifle1", null, "BaseballBat1" }, Array.ConvertAll(slots, w => w ? w.name : null));
			Weapon rifle = player.Inventory.Weapon;
			Assert.Same(slots[(int)PlayerData.Slots.sniper], rifle);
			foreach (HudWeaponSelectorElement element in hud._hudWeaponSelector.GetComponentsInChildren<HudWeaponSelectorElement>(true))
				Assert.Same(slots[(int)element.Slot], element.GetWeapon());

			// Its scope's zoom mode fires one shot a tap of the fire button.
			int clip = rifle.GetAmmoClipSize(), backpack = rifle.GetAmmoInBackpack();
			Assert.True(hud._zoomModeButton.activeSelf);
			Tap(hud._zoomModeButton);
			Assert.True(hud.IsZoomMode() && hud.IsScopeShowing());
			Tap(hud._fireButton);
			Assert.Equal(clip - 1, rifle.GetAmmoInClip());
			Assert.Equal(clip - 1 + " / " + backpack, hud.AmmoLabel.Text);

			// Out of zoom, the weapon selector switches to the handgun, which has no scope, and back to the rifle.
			Tap(hud._zoomModeButton);
			Assert.False(hud.IsZoomMode() || hud.IsScopeShowing());
			Tap(hud._switchButton);
			Assert.True(hud._hudWeaponSelector.IsShowing());
			Tap(hud._hudWeaponSelector.Slots.transform.Find("Handgun").gameObject);
			Assert.Same(slots[(int)PlayerData.Slots.handgun], player.Inventory.Weapon);
			Assert.Equal(PlayerData.Slots.handgun, Singleton.PlayerData.RecentlyEquipped);
			Assert.True(player.Inventory.Weapon.gameObject.activeSelf && !rifle.gameObject.activeSelf);
			Assert.False(hud._zoomModeButton.activeSelf);
			Tap(hud._switchButton);
			Tap(hud._hudWeaponSelector.Slots.transform.Find("Sniper").gameObject);
			Assert.Same(rifle, player.Inventory.Weapon);

			// With the weapon lowered, a tap on the weapon icon reloads once the shot is over: the clip is filled from
			// the backpack.
			Tap(hud._hudWeapon.gameObject);
			Assert.True(GameHarness.RunUntil(() => player.IsReloading, 120));
			Assert.True(GameHarness.RunUntil(() => !player.IsReloading, 300));
			Assert.Equal(clip, rifle.GetAmmoInClip());
			Assert.Equal(backpack - 1, rifle.GetAmmoInBackpack());

			// With the melee button set on, the bat swings at its tap.
			Tap(hud._switchButton);
			Tap(hud._hudWeaponSelector.Slots.transform.Find("Melee").gameObject);
			MeleeWeapon bat = player.Inventory.MeleeWeapon;
			Assert.Same(bat, player.Inventory.Weapon);
			Assert.True(hud._meleeButton.activeSelf);
			Tap(hud._meleeButton);
			Assert.True(bat.IsPerformingAttack);

			// The left stick walks the player.
			Vector3 start = player.transform.position;
			UIButton stick = hud._leftStick.GetComponent<UIButton>();
			POINTER_INFO ptr = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.PRESS };
			stick.OnInput(ref ptr);
			ptr.evt = POINTER_INFO.INPUT_EVENT.DRAG;
			ptr.ray = new Ray(new Vector3(0f, 40f, 0f), Vector3.forward);
			stick.OnInput(ref ptr);
			Engine.RunSeconds(1f);
			Assert.InRange((player.transform.position - start).magnitude, 1f, player.baseSpeed);
		});
	}

	[Fact]
	public void HudConsumablesHealThrowAndRefillTheWeapons()
	{
		Level.NoExceptionLogged(() =>
		{
			Player player = CombatTests.PlayLevel(() =>
			{
				Singleton.Settings.MiniZombieControls = true;
				Singleton.Settings.Save();
				Level.Buy("MedkitLarge", "MedkitLarge", "GrenadeExplosive", "AmmoRefill");
			});
			HudController hud = Singleton.UI.Hud;
			UILoopedScrollList list = hud._consumablesScrollList;
			Assert.Equal(new[] { "MedkitLarge", "GrenadeExplosive" }, list.Items.ConvertAll(i => i.GetComponent<HudConsumable>().Consumable.name));
			Assert.Equal("2", hud.PowerupCountLabel.Text);

			// A hit shows its damage arrow; a tap on the medkit heals its amount over its duration, and its
			// cooldown keeps a second tap from using another.
			player.OnDamage(new HitInfo(300f, DamageInfo.Type.Melee, null, Vector3.forward, 0, 0, 0, 1f, player.transform.position, player.gameObject));
			Assert.Equal(1, hud._centerGroup.transform.childCount - 1);
			float hurt = player.Health;
			Medkit medkit = (Medkit)list.GetCurrentItem().GetComponent<HudConsumable>().Consumable;
			Level.TapList(list);
			Level.TapList(list);
			Assert.Equal(1, Singleton.PlayerData.GetConsumableCount("MedkitLarge"));
			Engine.RunSeconds(1.2f);
			Assert.InRange(player.Health, hurt + medkit.HealthToHeal, hurt + medkit.HealthToHeal * 1.05f);
			Assert.Null(player.GetComponent<HumanHealer>());
			Assert.Equal("1", hud.PowerupCountLabel.Text);

			// The next item, the grenade, leaves the player's hand and the list.
			Tap(hud.ConsumablesNextButton.gameObject);
			Engine.RunSeconds(0.5f);
			Level.TapList(list);
			Engine.RunSeconds(0.5f);
			AbstractProjectile grenade = Util.FindObjectOfType<AbstractProjectile>();
			Assert.True(grenade.rigidbody.velocity.magnitude > 10f);
			Assert.Equal(0, Singleton.PlayerData.GetConsumableCount("GrenadeExplosive"));
			Assert.Single(list.Items);

			// Held, the fire stick fires the handgun; the weapon selector's ammo refill fills it back.
			Weapon uzi = player.Inventory.Weapon;
			UIButton fire = hud._fireStick.GetComponent<UIButton>();
			POINTER_INFO ptr = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.PRESS };
			fire.OnInput(ref ptr);
			Engine.RunSeconds(1f);
			ptr.evt = POINTER_INFO.INPUT_EVENT.RELEASE;
			fire.OnInput(ref ptr);
			Assert.InRange(uzi.GetTotalAmmo(), 1, uzi.GetTotalAmmoMax() - 4);
			Tap(hud._switchButton);
			Tap(hud._hudWeaponSelector.AmmoRefillButton.gameObject);
			Assert.Equal(uzi.GetTotalAmmoMax(), uzi.GetTotalAmmo());
			Assert.Equal(0, Singleton.PlayerData.GetConsumableCount("AmmoRefill"));
		});
	}
}
