/*
 * Ends the opening chain. Each frame it shows the aim tip or points the arrow at the melee button,
 * depending on settings and fast-aim mode. It also logs the first switch away from the melee slot
 * and refills an empty firearm. Finish hides the arrow and removes the step without a successor.
 */
using Zenmetor.Localization;
using UnityEngine;

public class MeleeTutorial : TutorialScript
{
	UIButton _meleeButton;
	private bool _changedWeapon;

	void Awake()
	{
		_meleeButton = Singleton.UI.Hud._meleeButton.GetComponent<UIButton>();
		Singleton.UI.Hud.MissionArrowHidden = false;
	}

	void Update()
	{
		if (!_changedWeapon && Scene.Player && Scene.Player.Inventory.GetCurrentSlot() != PlayerData.Slots.melee)
		{
			_changedWeapon = true;
			GameAnalytics.LogTutorialStepCompleted(Tutorial.AnalyticEvents.Switched_Back_To_Firearms_1);
		}
		Singleton.UI.Hud.AimTipEnabled = !Singleton.Settings.MeleeButton && Singleton.UI.Hud.FastAimMode && Scene.Player && Scene.Player.Inventory.Weapon.IsMelee();
		if (Singleton.Settings.MeleeButton && Singleton.UI.Hud.FastAimMode && _meleeButton.gameObject.active)
		{
			Singleton.Tutorial.Arrow.SetTarget(_meleeButton, 225.0f, 15.0f);
		}
		else
		{
			Singleton.Tutorial.Arrow.Hide();
		}

		// Melee weapons are excluded, since only a firearm's backpack ammo is refilled.
		if (Scene.Player && !Scene.Player.Inventory.Weapon.IsMelee() && Scene.Player.Inventory.Weapon.GetAmmoInBackpack() == 0)
		{
			ResupplyAmmo.Resupply(Scene.Player.Inventory.Weapon, 1.0f);
		}
	}

	override protected void Finish()
	{
		Singleton.Tutorial.Arrow.Hide();
		Destroy(this);
	}
}
