/*
 * Shows a consumable's cooldown on the HUD: each consume re-enables this component, whose
 * per-frame update fades the sprite, fills the circular bar and then hides the bar and disables
 * itself once recharge ends.
 */
using UnityEngine;

public class HudConsumable : MonoBehaviour
{
	private Consumable _consumable;
	private readonly Color FadeColor = new Color(1f, 1f, 1f, .5f);
	public SimpleSprite _sprite;
	public UICircularBar _circularBar;

	public Consumable Consumable {
		get { return _consumable; }
		set
		{
			// Detaching from the previous consumable keeps one handler per assignment.
			if (_consumable) _consumable.OnConsume -= OnConsume;
			_consumable = value;
			_consumable.OnConsume += OnConsume;
		}
	}

	private void Start()
	{
		var name = gameObject.name;
		Util.TryRemovePostfix(ref name, "(Clone)");
	}

	private void OnConsume()
	{
		enabled = true;
		_circularBar.renderer.enabled = true;
	}

	private void Update()
	{
		var timeLeft = _consumable.GetRechargeTimeLeft();
		_sprite.SetColor(timeLeft > 0 ? FadeColor : Color.white);
		if (timeLeft <= 0)
		{
			enabled = false;
			_circularBar.renderer.enabled = false;
		}
		// This still runs on the disabling frame. For example, 2s left of an 8s cooldown gives
		// 0.25.
		_circularBar.Value = timeLeft/_consumable.Cooldown;
	}

	private void OnDestroy()
	{
		// This stops the consumable from calling back into a destroyed element.
		if (_consumable) _consumable.OnConsume -= OnConsume;
	}
}
