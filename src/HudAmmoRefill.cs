using System;
using UnityEngine;

/// <summary>
/// The weapon selector's ammo refill button: a tap uses one AmmoRefill consumable from the player's
/// inventory and raises OnRefill.
/// </summary>
public class HudAmmoRefill : MonoBehaviour
{
	const string ItemName = "AmmoRefill";

	public Action OnRefill = delegate { };
	public SpriteText CountText;

	UIButton _button;

	void Awake()
	{
		_button = GetComponent<UIButton>();
		GUIUtils.HookButton(_button, Refill);
	}

	Consumable GetConsumable()
	{
		return Scene.Player ? Scene.Player.Inventory.GetConsumableByItemName(ItemName) : null;
	}

	public bool IsAvailable()
	{
		Consumable consumable = GetConsumable();
		return consumable && consumable.Count > 0;
	}

	public void Refresh()
	{
		Consumable consumable = GetConsumable();
		_button.Color = new Color(1f, 1f, 1f, IsAvailable() ? 1f : 0.5f);
		if (CountText)
			CountText.Text = string.Empty + (consumable ? consumable.Count : 0);
	}

	public float GetAlpha()
	{
		return _button.Color.a;
	}

	void Refill()
	{
		if (!IsAvailable())
			return;
		Scene.Player.TryConsume(ItemName);
		OnRefill();
		Refresh();
	}
}
