/*
 * Runs the weapon-selection popup. RegisterPlayer builds one button per inventory slot and hides
 * the popup; Show opens it with an animation and a global pointer listener; Close animates it
 * away. A slot press reports the slot through OnWeaponSelected when its weapon has ammo, then
 * closes. Any other press closes the popup once 2 seconds of game time have passed since opening,
 * unless the control animation is alive or the ammo refill button was hit.
 */
using UnityEngine;
using System;

public class HudWeaponSelector : MonoBehaviour 
{
    public System.Action<PlayerData.Slots> OnWeaponSelected = s => {};
	public HudAmmoRefill AmmoRefillButton;
	public GameObject Slots;

	private const float AnyTouchClosingEnabledDelay = 2.0f;

	private Player _player;
	private HudWeaponSelectorElement[] _elements;
	private bool _isShowing;
	private float _openTime;
	private bool _allInputDelegateSubscribed;
	private UIAnimation _controlAnimation;
	private bool _weaponWasJustSelected;

	public bool IsShowing()
	{
		return _isShowing;
	}

	void Awake()
	{
		_elements = GetComponentsInChildren<HudWeaponSelectorElement>(true);
		AmmoRefillButton.OnRefill += OnAmmoRefill;
	}

	public void Show()
	{
		if (_isShowing) return;
		// Pending animations are completed first so opening does not overlap a closing animation.
		GUIUtils.FinishAllAnimations(gameObject);
		_openTime = TimeControl.GameTime;
		_weaponWasJustSelected = false;
		RefreshWeaponsInfo();
		if (AmmoRefillButton)
			AmmoRefillButton.Refresh();
		Singleton.TimeControl.ThisIsMassEffect();
		gameObject.SetActiveRecursively(true);
		SubscribeAllInputDelegate();
		BringIn();
		_isShowing = true;
	}

	private void SubscribeAllInputDelegate()
	{
		// The flag keeps the listener from being added twice or removed when it is absent.
		if (_allInputDelegateSubscribed) return;
		UIManager.instance.AddMouseTouchPtrListener(AllInputDelegate);
		_allInputDelegateSubscribed = true;

	}

	private void UnsubscribeAllInputDelegate()
	{
		if (!_allInputDelegateSubscribed) return;
		UIManager.instance.RemoveMouseTouchPtrListener(AllInputDelegate);
		_allInputDelegateSubscribed = false;
	}
	
	public void Close()
	{
		if (!_isShowing) return;
		GUIUtils.FinishAllAnimations(gameObject);
		UnsubscribeAllInputDelegate();
		Dismiss();
		_isShowing = false;
	}

	public void AllInputDelegate(POINTER_INFO info)
	{
		if (info.evt == POINTER_INFO.INPUT_EVENT.PRESS)
		{
			bool ammoRefillPressed = AmmoRefillButton && AmmoRefillButton.IsAvailable() && info.targetObj == AmmoRefillButton.gameObject.GetComponent<UIButton>();

			// _controlAnimation tests true while its component is still alive, and during that
			// time outside presses are ignored.
			if (!_controlAnimation && !ammoRefillPressed && TimeControl.GameTime - _openTime > AnyTouchClosingEnabledDelay)
			{
				Close();
			}
		}
	}

	public void RegisterPlayer(Player player)
	{
		_player = player;
		RefreshWeapons();
		gameObject.SetActiveRecursively(false);
	}

	public void RefreshWeapons()
	{
		UIButton[] buttons = Slots.GetComponentsInChildren<UIButton>(true);
		foreach (var button in buttons)
		{
			// Each button's name must match a PlayerData.Slots name, ignoring case, or Enum.Parse
			// throws.
			var s = (PlayerData.Slots) Enum.Parse(typeof (PlayerData.Slots), button.name, true);
			var weapon = _player.Inventory.WeaponsBySlot[(int) s];
			button.GetComponent<HudWeaponSelectorElement>().SetWeapon(s, weapon);

			// s and weapon are declared inside the loop, so each handler keeps its own slot.
			// Pressing an empty slot or a weapon without ammo only refreshes and closes.
			GUIUtils.HookButton(button, delegate 
			{	
				if (weapon && !weapon.IsAmmoEmpty()){
					_weaponWasJustSelected = true;
                    OnWeaponSelected.Invoke(s);
				}
				RefreshWeaponsInfo();
				Close();
			}, POINTER_INFO.INPUT_EVENT.PRESS, false, false);
		}
	}

	public void RefreshWeaponsInfo()
	{
		var currentSlot = Scene.Player.Inventory.GetCurrentSlot();
		foreach (var button in _elements)
			button.Refresh(button.Slot == currentSlot);
	}

	private void Animate(bool appear)
	{
		float textTurnoffTime = 0.120000005f;
		foreach (var button in _elements)
		{
			button.gameObject.active = true;
			if (appear)
			{
				// On opening, every button starts at its original position and gets a 0.3 s move
				// plus a fade-in to its color's alpha.
				button.transform.localPosition = button.OriginalPosition;
				button.gameObject
					.AddComponent<UIAnimationMove>()
					.Setup(-button.transform.localPosition.x, -button.transform.localPosition.y, 0, 0.3f, EZAnimation.EASING_TYPE.ExponentialOut);
				button.gameObject
					.AddComponent<UIAnimationAlpha>()
					.Setup(0, button.GetColor().a, 0, 0.06f, EZAnimation.EASING_TYPE.Linear, false);
			}
			else if (button.IsSelected() && _weaponWasJustSelected)
			{
				// The just-selected button is placed on the HUD weapon icon and moved by the
				// offset to its original spot, then faded.
				Transform trans = button.transform;
				trans.localPosition = button.OriginalPosition;
				var pos = trans.position;
				button.transform.position = Singleton.UI.Hud._hudWeapon.transform.position;
				Vector3 diff = pos - button.transform.position;
				button.gameObject
					.AddComponent<UIAnimationMove>()
					.Setup(diff.x, diff.y, 0.25f, 0.4f, EZAnimation.EASING_TYPE.ExponentialIn);
				button.gameObject
					.AddComponent<UIAnimationAlpha>()
					.Setup(button.GetColor().a, 0, 0.45f, 0.2f, EZAnimation.EASING_TYPE.Linear, false);
			}
			else
			{
				// The other buttons start at the centre, keeping their original depth, and are
				// moved by their original offset while fading out.
				button.transform.localPosition = new Vector3(0, 0, button.OriginalPosition.z);
				button.gameObject
					.AddComponent<UIAnimationMove>()
					.Setup(button.OriginalPosition.x, button.OriginalPosition.y, 0, 0.3f, EZAnimation.EASING_TYPE.Linear);
				button.gameObject
					.AddComponent<UIAnimationAlpha>()
					.Setup(button.GetColor().a, 0, 0.15f, textTurnoffTime, EZAnimation.EASING_TYPE.Linear, false);
			}
			button.SendMessage("RunAnimation");
		}
		// This move on the selector itself acts as the timer that gates outside presses.
		_controlAnimation = gameObject
			.AddComponent<UIAnimationMove>()
			.Setup(0, 0.7f, EZAnimation.EASING_TYPE.Linear)
			.RunAnimation();

		if (AmmoRefillButton != null)
		{
			if (appear)
			{
				AmmoRefillButton.gameObject
					.AddComponent<UIAnimationAlpha>()
					.Setup(0, AmmoRefillButton.GetAlpha(), 0, 0.15f, EZAnimation.EASING_TYPE.Linear, false);
			}
			else
			{
				AmmoRefillButton.gameObject
					.AddComponent<UIAnimationAlpha>()
					.Setup(AmmoRefillButton.GetAlpha(), 0, 0, 0.27f, EZAnimation.EASING_TYPE.Linear, false);		
			}
			AmmoRefillButton.gameObject.SendMessage("RunAnimation", SendMessageOptions.DontRequireReceiver);
		}

		// Deactivation waits for the control animation and is skipped if Show ran again before it
		// finished.
		if (!appear)
			_controlAnimation.OnFinishDelegate = delegate { if (!_isShowing) gameObject.SetActiveRecursively(false); };
	}

	private void OnAmmoRefill()
	{
		foreach (var e in _elements)
		{
			// Only visible elements holding a non-melee weapon pulse from scale 1.5 down to 1.
			if (e.gameObject.active && e.GetWeapon() && !e.GetWeapon().IsMelee())
			{
				e.gameObject
					.AddComponent<UIAnimationScale>()
					.Setup(1.5f, 1f, 0, 0.5f, EZAnimation.EASING_TYPE.BackOut)
					.RunAnimation();
			}
		}
		RefreshWeaponsInfo();
	}

	private void BringIn()
	{
		Animate(true);
	}
	
	private void Dismiss()
	{
		Animate(false);
	}

	void OnDestroy()
	{
		// The listener is removed only while Singleton.Exists() is true.
		if (Singleton.Exists())
			UnsubscribeAllInputDelegate();
	}
}
