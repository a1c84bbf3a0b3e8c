using System;
using UnityEngine;

/// <summary>
/// A stack of one consumable item in a human's inventory (medkits, grenades, boosts...).
/// </summary>
public class Consumable : Item
{
	// Seconds after a use before the next one.
	public float Cooldown = 1f;

	// False for items used outside a mission (revive, zombie bomb...): the inventory only credits them.
	public bool UsedInGame = true;

	public string HudIconPrefab = "Assets/Prefabs/Hud/ConsumableScrollItem.prefab";

	// The count mirrors the player's saved count of this item (the object's name).
	[NonSerialized]
	public bool SyncWithPlayer;

	public event Action OnConsume;

	private int _count;
	private float _lastUseTime = float.NegativeInfinity;

	public int Count
	{
		get { return _count; }
		set { _count = value; }
	}

	public bool IsUsedInGame()
	{
		return UsedInGame;
	}

	public void Stack(int count)
	{
		_count += count;
		Sync();
	}

	public void Sync()
	{
		if (SyncWithPlayer)
		{
			Singleton.PlayerData.SetConsumableCount(name, _count);
		}
	}

	public float GetRechargeTimeLeft()
	{
		return Mathf.Max(0f, _lastUseTime + Cooldown - Time.time);
	}

	public virtual bool IsReadyToConsume(GameObject user)
	{
		return _count > 0 && GetRechargeTimeLeft() <= 0f;
	}

	public void Consume(GameObject user)
	{
		_count--;
		_lastUseTime = Time.time;
		Sync();
		Use(user);
		if (OnConsume != null)
		{
			OnConsume();
		}
	}

	// What the item does to its user; the plain consumable only counts down.
	protected virtual void Use(GameObject user)
	{
	}

	public override GameObject CreateHudIcon()
	{
		GameObject prefab = Zenmetor.AssetBundles.AssetBundles.Load(HudIconPrefab) as GameObject;
		return prefab ? UnityEngine.Object.Instantiate(prefab) as GameObject : null;
	}
}
