using UnityEngine;

/// <summary>
/// The ammo count (clip/backpack) shown on a weapon selector slot.
/// </summary>
public class HudBulletAmmo : MonoBehaviour
{
	Weapon _weapon;
	SpriteText _text;

	public void Init(Weapon weapon)
	{
		_weapon = weapon;
		_text = GetComponentInChildren<SpriteText>();
		Refresh();
	}

	public void Refresh()
	{
		_text.Text = string.Empty + _weapon.GetAmmoInClip() + "/" + _weapon.GetAmmoInBackpack();
	}
}
