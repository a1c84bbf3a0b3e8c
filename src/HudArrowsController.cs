/*
 * Update does nothing until RegisterPlayer has given it the player and the HudController on the
 * same object. Each frame it first drops the arrows of zombies that are no longer a danger. Then
 * it walks Scene.AttackingZombies, creating an arrow for each new danger and turning every kept
 * arrow. It also gathers the fast-aim test on the way. The _arrows map is the only state kept
 * between frames, one arrow per zombie.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps a danger arrow on the HUD for each attacking zombie off screen within MinDistanceToDanger
/// of the player, and FastAimMode on while a living attacking zombie is within MinDistanceToFastAim
/// of the player and MinAbsAngleToFastAim degrees of the view's forward.
/// </summary>
public class HudArrowsController : MonoBehaviour
{
	Player _player;
	HudController _hud;
	Dictionary<Zombie, GameObject> _arrows = new Dictionary<Zombie, GameObject>();
	/// <summary>
	/// Removal is done through this list because removing keys from _arrows inside the foreach over
	/// it would throw.
	/// </summary>
	List<Zombie> _toRemove = new List<Zombie>();

	public void RegisterPlayer(Player player)
	{
		_player = player;
		_hud = GetComponent<HudController>();
	}

	void Update()
	{
		if (!_player || !Scene.MainCamera)
			return;

		_toRemove.Clear();
		foreach (var pair in _arrows)
		{
			if (!IsDanger(pair.Key))
				_toRemove.Add(pair.Key);
		}
		foreach (var zombie in _toRemove)
		{
			Destroy(_arrows[zombie]);
			_arrows.Remove(zombie);
		}

		bool fastAim = false;
		foreach (var zombie in Scene.AttackingZombies)
		{
			fastAim |= IsFastAimTarget(zombie);
			if (!IsDanger(zombie))
				continue;
			GameObject arrow;
			if (!_arrows.TryGetValue(zombie, out arrow))
			{
				arrow = _hud.CreateDamageArrow();
				arrow.transform.GetComponentInChildren<PackedSprite>().hideAtStart = false;
				Util.SetGameObjectVisible(arrow, true);
				_arrows[zombie] = arrow;
			}
			// This turns the camera's forward into the direction from the player to the zombie, so
			// the arrow shows the zombie's bearing relative to the view.
			arrow.transform.rotation = Quaternion.FromToRotation(Util.XyzToXz0(Scene.MainCamera.transform.forward),
				Util.XyzToXz0(zombie.transform.position - _player.transform.position));
		}
		// Fast aim stays off while the player is dying, even with a target in range.
		_hud.FastAimMode = fastAim && !_player.IsDying();
	}

	bool IsFastAimTarget(Zombie zombie)
	{
		if (!zombie || zombie.IsDying())
			return false;
		Vector3 toZombie = Util.XyzToXz0(zombie.transform.position - _player.transform.position);
		return toZombie.magnitude <= _hud.MinDistanceToFastAim
			&& Vector3.Angle(Util.XyzToXz0(Scene.MainCamera.transform.forward), toZombie) <= _hud.MinAbsAngleToFastAim;
	}

	bool IsDanger(Zombie zombie)
	{
		if (!zombie || zombie.IsDying())
			return false;
		if ((zombie.transform.position - _player.transform.position).magnitude > _hud.MinDistanceToDanger)
			return false;
		Vector3 point = Scene.MainCamera.WorldToViewportPoint(zombie.transform.position);
		// A negative z puts the point behind the camera, for example (0.5, 0.5, -3), so it counts
		// as off screen like x or y outside 0..1.
		return point.z <= 0f || point.x < 0f || point.x > 1f || point.y < 0f || point.y > 1f;
	}
}
