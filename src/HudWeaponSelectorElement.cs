/*
 * One slot button in the weapon selector. It shows the slot's weapon icon, or a placeholder
 * texture for an empty slot, and tints the button by weapon state. The selector calls SetWeapon
 * from RefreshWeapons and Refresh from RefreshWeaponsInfo.
 */
using UnityEngine;

public class HudWeaponSelectorElement : MonoBehaviour
{
	private static readonly Color NoWeaponColor = new Color(0, 0.51953125f, 0.7265625f, 1f);
	private static readonly Color WithWeaponColor = new Color(0.109375f, 0.51953125f, 0.53125f, 1f);
	private static readonly Color WithEmptyWeaponColor = new Color(0.109375f, 0.51953125f, 0.53125f, 0.5f);
	private static readonly Color SelectedWeaponColor = new Color(0, 0.71484375f, 0.99609375f, 1f);

	private Weapon _weapon;
	private PlayerData.Slots _slot;
	public PlayerData.Slots Slot { get { return _slot; } }
	public Vector3 OriginalPosition { get; private set; }
	private UIButton _button;
	private bool _isSelected;
	private HudBulletAmmo _hudBulletAmmo;

	public bool IsSelected()
	{
		return _isSelected;
	}

	public Weapon GetWeapon()
	{
		return _weapon;
	}

	void Awake()
	{
		OriginalPosition = transform.localPosition;
		_button = GetComponent<UIButton>();
	}

	public void SetWeapon(PlayerData.Slots slot, Weapon weapon)
	{
		// Once a weapon is set, later calls are ignored; an empty slot can still be set again.
		if (_weapon != null) return;
		_weapon = weapon;
		_slot = slot;

		float textScale = 1f;
		Texture2D icon = null;
		if (_weapon != null)
		{
			icon = _weapon.ShopIconTexture;
			// Weapon icons are drawn at 0.6 of their pixel size, and empty-slot placeholders at
			// 1.2.
			textScale = 0.6f;

			var bulletsText = GetComponentsInChildren<SpriteText>(true);
			foreach (var text in bulletsText)
				text.renderer.enabled = false;

			// Only non-melee weapons get an ammo display, created as an inactive child.
			if (!_weapon.IsMelee())
			{
				_hudBulletAmmo = Util.CreateGameObject("HudBulletAmmo").GetComponent<HudBulletAmmo>();
				_hudBulletAmmo.Init(_weapon);
				_hudBulletAmmo.transform.parent = this.transform;
				_hudBulletAmmo.transform.localPosition = new Vector3(-10f, -10f, -2);
				_hudBulletAmmo.gameObject.SetActiveRecursively(false);
			}
		}
		else
		{
			icon = GetEmptyTextureForSlot(slot);
			textScale = 1.2f;
		}
		
		// The first UISingleSprite child, inactive ones included, shows the icon.
		var sprite = GetComponentsInChildren<UISingleSprite>(true)[0];
		sprite.renderer.enabled = true;
		sprite.SetTexture(icon);
		sprite.SetSize(GUIUtils.Pixels2GUIUnits(icon.width)*textScale, GUIUtils.Pixels2GUIUnits(icon.height)*textScale);
		
		Refresh(false);
	}

	public void Refresh(bool isSelected)
	{
		_isSelected = isSelected;
		_button.Color = GetColor();
		if (_hudBulletAmmo != null)
			_hudBulletAmmo.Refresh();
	}

	public Color GetColor()
	{
			// Checks run in order: no weapon, then empty ammo, then selection. So a selected
			// weapon without ammo still shows the half-alpha color.
			if (_weapon == null)
			return NoWeaponColor;

		if (_weapon.IsAmmoEmpty())
			return WithEmptyWeaponColor;

		if (_isSelected)
			return SelectedWeaponColor;

		return WithWeaponColor;
	}

	private static Texture2D GetEmptyTextureForSlot(PlayerData.Slots slot)
	{
		// Placeholders load from Resources under WeaponSlots/ plus the slot's enum name.
		var slotName = "WeaponSlots/" + slot;
		return Resources.Load(slotName) as Texture2D;
	}
}
