using UnityEngine;
using Zenmetor.Localization;

/// <summary>
/// Player has the pistol selected. The player is already in leftside mode. Highlight joystick.
/// Once the player moves, click Next, and move on to the next part of the tutorial.
/// When the player clicks next, highlight the shooting joystick and radar.
/// </summary>
public class HowToMove2Tutorial: TutorialScript
{
	#region Init
	
	void Awake()
	{
		// Set when the step starts, before any movement check runs.
		Scene.Player.minHealthPercent = 0.1f;
		
		Singleton.UI.Hud.MoveTipEnabled = true;
		// The left stick stays fixed during this step; Finish makes it dynamic again.
		Singleton.UI.Hud._leftStick.IsDynamic = false;
		
		//Player creator player can setup the player's position in this case we just need to remember it
		_startPos = Scene.Player.transform.position;
		
		GameAnalytics.LogTutorialStepCompleted(Tutorial.AnalyticEvents.Second_Mission_Started);
	}
	
	#endregion
	
	//======================================
	
	void Update()
	{
		// Runs on the first Update only, not in Awake; see the note on _weaponGiven.
		if (!_weaponGiven)
		{
			WeaponShopItem wItem = Singleton.ShopData.GetShopItem(Singleton.GameData.TutorialDemoWeaponShopId) as WeaponShopItem;
		
			//Give the player a pistol to shoot with
			if (wItem != null && Scene.Player.Inventory.WeaponsBySlot[(int)wItem.Slot] == null)
			{
				// The weapon is added only when its slot is empty, so a weapon already in that
				// slot is kept.
				Scene.Player.Inventory.AddEquippable(wItem.item, wItem.Slot);
				Singleton.UI.Hud.SelectWeapon(wItem.Slot);
			}
			// The flag is set even if the shop item is missing, so the weapon is never retried.
			_weaponGiven = true;
		}
		
		//Check that the player has moved without depending on the joystick.
		if ((_startPos - Scene.Player.transform.position).sqrMagnitude > 2)
		{
			Finish();
		}
	}
	
	protected override void Finish()
	{
		Singleton.UI.Hud.MoveTipEnabled = false;
		Singleton.UI.Hud._leftStick.IsDynamic = true;
		GameAnalytics.LogTutorialStepCompleted(Tutorial.AnalyticEvents.Pressed_Left_Part_To_Move_2nd_Mission);
		GoToNextScript<HowToAim2Tutorial>();
	}
	
	//======================================
	
	private Vector3 _startPos;
	
	/// <summary> If we do not give delay then consumables and ammo are not displayed in HUD </summary>
	private bool _weaponGiven;
}
