/*
 * Teaches the player to switch to the sniper weapon, zoom and kill an enemy with it. Awake adds
 * blinkers at frequency 12 to the switch button and to the sprite of the "Sniper" slot, and
 * subscribes to enemy kills. Update keeps the arrow moving through the steps. A kill with a weapon
 * whose shop item sits in the sniper slot calls Finish, which stops both blinkers, unsubscribes
 * and destroys the component.
 */
using UnityEngine;
using Zenmetor.Localization;

public class IAmASniperTutorial : TutorialScript
{
	#region Init
	
	void Awake()
	{
		_switchBlinker = Singleton.UI.Hud._switchButton.AddComponent<UISpriteBlinker>();
		_switchBlinker.BlinkColor = UIBlinkColor1;
		_switchBlinker.Freq = 12;
		
		_weaponBlinker = Util.FindChild(Singleton.UI.Hud._hudWeaponSelector.Slots.gameObject, "Sniper").FindChildWithComponent<UISingleSprite>().gameObject.AddComponent<UISpriteBlinker>();
		_weaponBlinker.BlinkColor = UIBlinkColor1;
		_weaponBlinker.Freq = 12;
		
		Singleton.GameEvents.OnEnemyKill += OnEnemyKill;
	}
	
	#endregion
	
	//======================================
	
	void Update()
	{
		var selected = Scene.Player.Inventory.GetCurrentSlot() == PlayerData.Slots.sniper;
		
		var weaponBlinkerActive = _weaponBlinker.gameObject.active;
		
		var zoomMode = Singleton.UI.Hud.IsZoomMode();
		
		// The switch button blinks only while the slot selector is hidden and the sniper is not
		// yet selected.
		_switchBlinker.Play(!weaponBlinkerActive && !selected);
		
		// Arrow priority: the fire button in zoom mode, the zoom button when the sniper is held
		// and has a scope model, the sniper slot while the selector is shown, otherwise the switch
		// button.
		if (zoomMode)
		{
			Singleton.Tutorial.Arrow.SetTarget(Singleton.UI.Hud._fireButton.GetComponent<UIButton>(), 255, 10);
		}
		else if (selected)
		{
			if (Scene.Player.Inventory.Weapon && Scene.Player.Inventory.Weapon.ScopeModel != null)
			{
				Singleton.Tutorial.Arrow.SetTarget(Singleton.UI.Hud._zoomModeButton.GetComponent<UIButton>(), 255, 10);
			}
			else
			{
				Singleton.Tutorial.Arrow.Hide();
			}
		}
		else if (weaponBlinkerActive)
		{
			Singleton.Tutorial.Arrow.SetTarget(_weaponBlinker.transform.position, 45, 10);
		}
		else 
		{
			Singleton.Tutorial.Arrow.SetTarget(_switchBlinker.GetComponent<UIButton>(), 225, 5);
		}
	}
	
	//======================================
	
	public void OnEnemyKill(Character s, Unit u, Weapon w, Consumable c)
	{
		// A destroyed component compares as false, so a late event removes this handler and does
		// nothing else.
		if (!this)
		{
			Singleton.GameEvents.OnEnemyKill -= OnEnemyKill;
			
			return;
		}
		
		if (w != null)
		{
			// The weapon's object name is mapped back to its shop item to read its slot; a null
			// result is ignored.
			WeaponShopItem item = Singleton.ShopData.GetWeaponShopItemByItem(w.name);
			
			if (item != null && item.Slot == PlayerData.Slots.sniper)
			{
				Finish();
			}
		}
	}
	
	//======================================
	
	protected override void Finish()
	{
		Singleton.Tutorial.Arrow.Hide();
		
		_switchBlinker.Finish();
		
		_weaponBlinker.Finish();
		
		// Without this, later kills would keep calling Finish.
		Singleton.GameEvents.OnEnemyKill -= OnEnemyKill;
		
		Singleton.Tutorial.Arrow.Hide();
		
		Destroy(this);
	}
	
	//======================================
	
	UISpriteBlinker _switchBlinker, _weaponBlinker;
}
