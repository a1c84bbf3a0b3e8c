/*
 * Drives the user-controlled human. On each unpaused frame, Update reads aim and zoom modes from
 * the HUD, lets Aim pick a target point and decide whether to fire, and lets Move turn
 * camera-relative stick input into facing and speed. It then advances mission navigation and
 * finally runs the base Update. Autofire depends on a per-frame history of the character under the
 * crosshair, and a short hold keeps the last detected target after the cone search loses it. Task
 * code keeps a nav mesh path to static task targets and moves a dummy object along its corners,
 * while Start rebuilds the inventory from saved player data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Zenmetor.Localization;

public class Player : Human
{
	/// <summary>
	/// Speed multipliers chosen in Move by priority: zoom first, then aiming, then the run key. The
	/// chosen value is eased into _speedCoeff rather than applied at once.
	/// </summary>
	public float fireStateSpeedCoeff = 0.5f;
	public float runningSpeedCoeff = 2.0f;
	public float ZoomModeSpeedCoeff = 0.1f;
	/// <summary>
	/// Rate of the per-frame lerp of _speedCoeff toward its target; with 1.0 at 60 fps each frame
	/// closes about 1/60 of the gap.
	/// </summary>
	public float speedDamping = 1.0f;
	/// <summary>
	/// Lock delay for the closest targets in Aim, and the value the countdown restarts from while
	/// standing still, so GetFireDelayCountDownPercent runs from 1 down to 0.
	/// </summary>
	public const float fireDelaySec = 0.01f;
	public const float ZoomModeStopCoeff = 0.7f;
	public GameObject fireSourceObject;
	public bool strafeInAimStateOnly = true;
	public float fireStateDelaySec = 0.4f;
	/// <summary>
	/// Seconds of standing still without aiming before Move starts turning the body toward the
	/// camera forward, eased at AutoRotationDamping per second.
	/// </summary>
	public float AutoRotationDelay = 0.5f;
	public float AutoRotationDamping = 10.0f;
	public float CharacterFreeRunRotationDamping = 1.0f;
	public string[] footStepSound;
	/// <summary>
	/// The body is set to ignore collisions with these in Awake; PlayerGround reports foot contacts
	/// with the ground trigger as footsteps.
	/// </summary>
	public GameObject groundTrigger;
	public GameObject leftFootCollider;
	public GameObject rightFootCollider;

	[HideInInspector]
	public bool IgnoreUserInput = false;
	/// <summary>
	/// Smoothed speed multiplier, eased each frame toward the target picked in Move.
	/// </summary>
	private float _speedCoeff = 1.0f;
	private HudController hud = null;
	/// <summary>
	/// Set in Aim when a locked character passes the range and friendly checks; cleared at the
	/// start of every Update.
	/// </summary>
	bool _isVictimLocked = false;
	/// <summary>
	/// Counts down while a victim stays locked; autofire starts once it is no longer above zero.
	/// </summary>
	float _fireDelayCountDown;

	public Unit MeleeTarget;

	/// <summary>
	/// One frame of aiming: the character under the crosshair, or null, and that frame's delta
	/// time. Aim sums these to measure how long the same target has been held.
	/// </summary>
	struct AimingTarget
	{
		public GameObject target;
		public float dt;
		public AimingTarget(GameObject _target, float _dt) { target = _target; dt = _dt; }
	};
	List<AimingTarget> _aimingHistory = new List<AimingTarget>();

	public bool IsVictimLocked
	{
		get { return _isVictimLocked; }
	}

	public float GetFireDelayCountDownPercent()
	{
		// Example: 0.005 s left of the 0.01 s delay gives 0.5; while moving without a lock the
		// countdown is reset to 0, giving 0.
		return _fireDelayCountDown / fireDelaySec;
	}

	bool _zoomMode = false;
	bool _aimMode = false;

	public bool IsZoomMode()
	{
		return _zoomMode;
	}

	public float GetRelativeSpeed()
	{
		// Ratio of current to base speed, e.g. 2.0 at full stick with the run key once the
		// multiplier has settled at the default runningSpeedCoeff.
		return speed / baseSpeed;
	}

	public int Level
	{
		get { return Singleton.PlayerData.Level; }
	}

	/// <summary>
	/// Creates the path object and the waypoint dummy used by the task code, placing the dummy at
	/// the spawn point. It also turns off collision between the body and the ground-trigger and
	/// foot colliders, so they can overlap it without pushing it.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		LogTo("Char.Player");
		_pathToTask = new NavMeshPath();
		_subTaskDummy = new GameObject("PlayerSubTaskDummy");
		_subTaskDummy.transform.position = transform.position;

		hud = Util.Find("/Hud").GetComponent<HudController>();

		GetComponent<HumanAnimation>().ProceduralOrthopedistEnabled = true;
		GetComponent<HumanAnimation>().ProceduralAimingEnabled = true;

		Physics.IgnoreCollision(collider, groundTrigger.collider);
		Physics.IgnoreCollision(collider, leftFootCollider.collider);
		Physics.IgnoreCollision(collider, rightFootCollider.collider);
	}

	float _stillStayTime = 0.0f;

	// Use this for initialization
	protected override void Start ()
	{
		base.Start ();
		
		// Equips each saved slot item; slots with no saved item return null and are skipped.
		foreach (PlayerData.Slots slot in Enum.GetValues(typeof(PlayerData.Slots)))
		{
			string name = Singleton.PlayerData.GetEquippedItem(slot);
			if (name != null)
				Inventory.AddEquippable(name, slot);
		}

		// Restores the last slot the player chose, which SetCurrentSlot stores; if that fails, any
		// weapon is made current.
		if (!Inventory.SetCurrentSlot(PlayerData.Instance.RecentlyEquipped))
		{
			Inventory.SetAnyCurrentWeapon();
		}

		// mainly for special huns
		if (!Singleton.PlayerData.IsSpecialHuntReceived && Singleton.PlayerData.CurrentMissionIndex == Singleton.ShopData.SpecialHunt.missionIndex)
		{
			// On the special hunt mission, before its reward has been received, the sale weapon is
			// added and made current, and the played flag is set.
			Singleton.PlayerData.IsSpecialHuntPlayed = true;
			string itemName = Singleton.ShopData.SpecialHunt.saleWeapon;
			var weaponItem = Singleton.ShopData.GetShopItem(itemName) as WeaponShopItem;
			Inventory.AddEquippable(weaponItem.item, weaponItem.Slot);
			Inventory.SetCurrentSlot(weaponItem.Slot);
		}

		foreach (var pair in Singleton.PlayerData.GetConsumables())
		{
			Inventory.AddConsumable(pair.Key, pair.Value, true);
		}

		// A negative carried-over health means none was set, so the prefab's health stays.
		if (Singleton.MetaMission.playerHealth >= 0)
		{
			health = Singleton.MetaMission.playerHealth;
		}

		// A carried-over weapon name replaces the slot chosen above.
		if (Singleton.MetaMission.playerWeapon != null)
		{
			SetCurrentWeapon(Singleton.MetaMission.playerWeapon);
		}

		hud.RegisterPlayer(this);

		Singleton.Visual.ShowOutline(gameObject, Color.black, 2);

		if (sourceOfInput == InputFrom.User)
		{
			Scene.Camera.LookAt(transform);
		}

		{
			// Collects the Weapon components of the inventory entries for the end-of-mission
			// analytics record.
			List<Weapon> playerWeapons = new List<Weapon>();
			foreach (var weapon in Inventory.Weapons)
			{
				if (weapon.GetComponent<Weapon>())
				{
					playerWeapons.Add(weapon.GetComponent<Weapon>());
				}
			}
			GameAnalytics.CacheLogMissionWeaponsAtEnd(playerWeapons);
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	float _lastTargetDetectionTime = 0f, _lastTargetDetectionDistance = 0f;
	Vector3 _lastTargetDetectionPoint = Vector3.zero;
	GameObject _lastTargetDetectionObject = null;
	Vector3 _lastTargetDetectionObjectPos = Vector3.zero;

	// Update is called once per frame
	protected override void Update()
	{
		if (TimeControl.IsPaused())
			return;

		if (!hud)
			return;

		// Aim and zoom state come from the HUD every frame; either one means the player wants to
		// shoot.
		_aimMode = hud.IsAimMode();
		_zoomMode = hud.IsZoomMode();
		wantToShoot = _aimMode || _zoomMode;

		// Empty-clip click while trying to fire a non-launcher, throttled by Util.DoRarely with a
		// period of one shot: 10 shots per second gives 0.1 s.
		if (wantToShoot && IsShooting && Inventory.Weapon.GetAmmoInClip() == 0 && !Inventory.Weapon.IsLauncher() &&
		    !IsReloading && Util.DoRarely(this, "Clang-Clang", 1.0f / Inventory.Weapon.GetRateOfFire()))
		{
			SoundManager.Play("gun_all_empty_click");
			// Analytics are sent once per empty weapon; the stored reference only changes when a
			// different weapon is found empty.
			if (_lastLoggedOutOfAmmoWeapon != Inventory.Weapon)
			{
				_lastLoggedOutOfAmmoWeapon = Inventory.Weapon;

				// Completely out of ammo means no non-melee weapon has ammo in its clip; the melee
				// weapon's name is reported as the one left.
				bool isOutOfAmmo = true;
				Weapon currentPassiveWeapon = null;
				foreach (var weapon in Inventory.Weapons)
				{
					var wpnComponent = weapon.GetComponent<Weapon>();
					if (wpnComponent && !(wpnComponent is MeleeWeapon) && wpnComponent.GetAmmoInClip() > 0)
					{
						isOutOfAmmo = false;
					}
					if (wpnComponent && wpnComponent is MeleeWeapon)
					{
						currentPassiveWeapon = wpnComponent;
					}
				}
				// Defaults used when the current location has no mission: Story1, Normal and index
				// -1.
				Mission.Type missionType = Mission.Type.Story1;
				Mission.Difficulty missionDifficulty = Mission.Difficulty.Normal;
				int missionIndex = -1;
				if (Singleton.PlayerData.HasMission(Singleton.PlayerData.CurrentLocation))
				{
					missionIndex = Singleton.PlayerData.GetMission(Singleton.PlayerData.CurrentLocation);
					missionType = Singleton.GameData.Missions[missionIndex].Type;
					missionDifficulty = Singleton.PlayerData.CurrentMissionDifficulty;
				}
				if (isOutOfAmmo)
				{
					GameAnalytics.CacheLogWeaponOutOfAmmoCompletely(missionType, missionIndex, Singleton.PlayerData.Level,
						(currentPassiveWeapon ? currentPassiveWeapon.gameObject.name : string.Empty));
					GameAnalytics.LogCompletelyOutOfAmmo(missionType, missionDifficulty);
				}
				else
				{
					GameAnalytics.CacheLogWeaponOutOfAmmo(missionType, missionIndex, Singleton.PlayerData.Level,
						(Inventory.Weapon ? Inventory.Weapon.gameObject.name : string.Empty));
				}
			}
		}

		// Fire and lock flags are cleared every frame, so Aim must set them again for firing to
		// continue.
		isShooting = false;
		_isVictimLocked = false;
		
		// Aim runs only in Moving, while Move also runs during pain, reload and throw. Move runs
		// after Aim, so the fire-delay reset in Aim sees last frame's direction.
		if (state == State.Moving)
		{
			Aim();
		}
		if (state == State.Moving || state == State.Pain || state == State.Reloading || state == State.Throwing)
		{
			Move();
		}

		UpdateTask();

		// The base Update runs after this frame's isShooting, shootingTo and speed have been set.
		base.Update();
	}

	/// <summary>
	/// Decides where the weapon points and whether it fires this frame. The default target is the
	/// far end of the ray through the screen center.
	/// </summary>
	public override void Aim()
	{
		var weapon = Inventory.Weapon;
		if (!weapon) return;

		Ray targetRay;
		{
			Ray r = Scene.Camera.camera.ScreenPointToRay(new Vector2(Screen.width / 2, Screen.height / 2));

			shootingTo = r.origin + r.direction * Scene.Camera.camera.far;
			shootingToObject = null;
			targetRay = r;
		}

		// Autofire path: outside zoom and reload, the cone search in SpreadAim finds what to aim
		// at.
		if (wantToShoot && !IsReloading && !_zoomMode)
		{
			GameObject shootingToObject;
			bool trueAim = SpreadAim(this, targetRay.origin, targetRay.direction * Scene.Camera.camera.far, Inventory.Weapon.GetSpreadAngle(), out shootingTo, out shootingToObject);
			this.shootingToObject = shootingToObject;

			if (trueAim)
			{
				_lastTargetDetectionTime = Time.time;
				_lastTargetDetectionDistance = (shootingTo - targetRay.origin).magnitude;

				_lastTargetDetectionPoint = shootingTo;
				_lastTargetDetectionObject = shootingToObject;
				_lastTargetDetectionObjectPos = shootingToObject.transform.position;
			}
			else
			{
				// When the cone search loses its target, the last one is held briefly, longer when
				// it was close: t = (distance - 1)/24 clamped, and hold = 0.125 + 0.25t + 0.5(1 -
				// t). Distance 1 gives 0.625 s, 13 gives 0.5 s, and 25 or more gives 0.375 s.
				float t = Mathf.Clamp01((_lastTargetDetectionDistance - 1.0f) / (25.0f - 1.0f));
				float holdDur = 0.5f * 0.25f + 0.5f * 0.5f * t + 0.5f * 1.0f * (1.0f - t);
				if (Time.time - _lastTargetDetectionTime <= holdDur)
				{
					trueAim = _lastTargetDetectionObject != null;
					// The held point follows the held object by the offset it has moved since
					// detection.
					shootingTo = _lastTargetDetectionPoint +
					             (_lastTargetDetectionObject
						             ? _lastTargetDetectionObject.transform.position - _lastTargetDetectionObjectPos
						             : Vector3.zero);
					shootingToObject = _lastTargetDetectionObject;
					this.shootingToObject = _lastTargetDetectionObject;
				}
			}

			// Compares fire and body directions on the ground plane. A dot of at least 0.96 means
			// within about 16 degrees, so lock-on only proceeds while the body faces the
			// crosshair.
			Vector3 fireDirectionXZ = targetRay.direction;
			fireDirectionXZ.y = 0;
			fireDirectionXZ.Normalize();
			Vector3 characterDirectionXZ = gameObject.transform.forward;
			characterDirectionXZ.y = 0;
			characterDirectionXZ.Normalize();
			
			if (Vector3.Dot(fireDirectionXZ, characterDirectionXZ) >= 0.96f)
			{
				GameObject go = shootingToObject;
				while (go && !go.GetComponent<Character>())
					go = Util.GetParent(go);

				float factor = 0.0f;
				if (go)
				{
					// The lock delay grows with distance: factor = (distance - 2.5)/47.5 clamped,
					// and wait = 0.01(1 - factor) + 0.24 factor. A character 26.25 away needs
					// 0.125 s and one at 50 or more needs 0.24 s; a hit that is not on a character
					// uses factor 0.
					factor = ((go.transform.position - transform.position).magnitude - 2.5f) / (50 - 2.5f);
				}
				factor = Mathf.Clamp01(factor);
				float waitTime = fireDelaySec * (1.0f - factor) + 240.0f / 1000.0f * factor;

				// One entry is added per frame. If any entry differs from the oldest, the history
				// restarts. Otherwise, once the summed time reaches the wait, the oldest entry is
				// dropped and the target counts as held, so the window slides instead of growing.
				_aimingHistory.Add(new AimingTarget(go, Time.deltaTime));

				bool aimingAtObjectPersistently = true;
				float historyLength = 0.0f;
				GameObject initialAimingObject = _aimingHistory[0].target;
				foreach (var past in _aimingHistory)
				{
					if (past.target != initialAimingObject)
						aimingAtObjectPersistently = false;
					historyLength += past.dt;
				}
				if (!aimingAtObjectPersistently)
				{
					// target changed, history is dropped
					_aimingHistory.Clear();
				}
				else
				{
					if (historyLength >= waitTime)
					{
						if (_aimingHistory.Count > 0)
						{
							_aimingHistory.RemoveAt(0);
						}
					}
					else
					{
						aimingAtObjectPersistently = false;
					}
				}

				// walk up the tree to find character
				for (; go && !go.GetComponent<Character>(); go = Util.GetParent(go))
				{}

				// A lock needs a character, a true aim and a held target. The checks run in order:
				// beyond autofire range (compared squared), any Human (bots get a protect hint),
				// an explosive within about 1.054 times its blast radius (0.9 applied to the
				// squared distance). Only if all pass does the lock count down to fire.
				if (go && trueAim && aimingAtObjectPersistently)
				{
					float distance2 = (go.transform.position - transform.position).sqrMagnitude;
					var victim = go.GetComponent<Character>();

					if (distance2 > weapon.MaxAutofireDistance * weapon.MaxAutofireDistance)
					{
						if (!weapon.IsMelee())
							hud.ShowCursorInfo(Strings.GetString("out of range"));
					}
					else if (victim && victim is Human)
					{
						if (victim is Bot)
							hud.ShowCursorInfo(Strings.GetString("protect"));
					}
					else if (weapon.IsExplosive() && distance2 * 0.9f < weapon.GetExplosionRadius() * weapon.GetExplosionRadius())
					{
						hud.ShowCursorInfo(Strings.GetString("too close"));
					}
					else
					{
						hud.ClearCursorInfo();

						_isVictimLocked = true;
						if (_fireDelayCountDown > 0)
						{
							_fireDelayCountDown -= Time.deltaTime;
						}
						else
						{
							isShooting = true;
						}
					}
				}

				// With this setting, fire is set whenever the body faces the crosshair while
				// aiming, whether or not a lock passed.
				if (Singleton.Settings.MiniZombieControls)
				{
					isShooting = true;
				}
			}
		}
		else
		{
			// History is cleared whenever the player is not aiming, so each new aim starts its
			// hold timing from zero.
			_aimingHistory.Clear();
		}

		// Zoom mode fires on a tap or while the weapon is still firing, aiming at the nearest hit
		// along the center ray other than the player's own object.
		if (_zoomMode)
		{
			if (hud.ConsumeShootTap() || weapon.IsShooting())
			{
				isShooting = true;

				RaycastHit[] hits = Physics.RaycastAll(targetRay.origin, targetRay.direction, Scene.MainCamera.far, Const.LayerMaskHitByProjectile);
				if (hits.Length > 0)
				{
					RaycastHit closest;
					closest = new RaycastHit(); closest.distance = float.PositiveInfinity;
					int numHits = 0;
					foreach (var h in hits)
					{
						if (h.collider.gameObject == gameObject)
							continue;
						if (closest.distance > h.distance)
						{
							closest = h;
						}
						++numHits;
					}

					if (numHits > 0)
					{
						shootingTo = closest.point;
						shootingToObject = closest.collider.gameObject;
					}
				}
			}
		}

		// With the melee button setting, a tap fires a melee weapon in any mode.
		if (Singleton.Settings.MeleeButton && Inventory.Weapon.IsMelee() && hud.ConsumeShootTap())
		{
			isShooting = true;
		}

		// Without a lock the countdown restarts: 0 while moving, so a new lock can fire at once,
		// and the full delay while standing.
		if (!_isVictimLocked)
			_fireDelayCountDown = (direction.magnitude > 0.001f) ? 0 : fireDelaySec;
	}

	// True if we aim to solid object, false otherwise
	private static bool SpreadAim(Character shooter, Vector3 origin, Vector3 dir, float spreadAngle, out Vector3 hitPoint, out GameObject hitObject)
	{
		// The far end of the ray is the result for the case with no hit.
		hitPoint = origin + dir;

		RaycastHit hit;

		Ray ray = new Ray(origin, dir.normalized);
		float maxDistance = dir.magnitude;

		// Half the spread in radians. The cone radius at a character's distance is distance times
		// tan(alpha); a 10 degree spread at 20 units gives about 1.75.
		float alpha = Mathf.Deg2Rad * (spreadAngle / 2.0f);
		float beta = Mathf.Deg2Rad * (90.0f - spreadAngle / 2.0f);

		Vector3 center;
		Vector3 normal = dir.normalized;

		Collider[] colliders;
		int numFit = 0;
		float minDistance = float.PositiveInfinity;
		Vector3 minPoint = Vector3.zero;
		GameObject minObject = null;

		// Only characters that pass the scene filter, are not the shooter, lie in front of the
		// origin and are within range get tested.
		foreach (var c in Scene.Chars)
		{
			if (!Scene.FilterChar(c, false) || c == shooter)
				continue;
			float angle = Vector3.Dot(normal, (c.gameObject.transform.position - origin).normalized);

			if (angle <= 0)
				continue;

			float distance = (c.gameObject.transform.position - origin).magnitude;
			if (distance > maxDistance)
				continue;

			float radius1 = distance * Mathf.Tan(alpha);

			center = origin + (normal * distance);

			// Each hittable collider in the sphere centered on the ray at that character's
			// distance is a candidate. Its point is the ray hit on it, or else the midpoint
			// between the sphere center and the collider's bounds center.
			colliders = Physics.OverlapSphere(center, radius1, Const.LayerMaskAllHitable);
			foreach (Collider collider in colliders)
			{
				hitPoint = (center + collider.bounds.center) / 2;
				if (collider.Raycast(ray, out hit, maxDistance))
				{
					hitPoint = hit.point;
				}

				// exclude shooter
				if (minDistance > distance && collider.gameObject != shooter.gameObject)
				{
					minDistance = distance;
					minPoint = hitPoint;
					minObject = collider.gameObject;
					++numFit;
				}
			}
		}

		if (numFit > 0)
		{
			Vector3 fireDirection = minPoint - origin;
			float magnitude = fireDirection.magnitude;
			fireDirection.Normalize();
			// The chosen point is accepted when no obstacle lies between, or when the first
			// obstacle is within 0.1 of the point.
			bool more = Physics.Raycast(origin, fireDirection, out hit, magnitude, Const.LayerMaskObstacles);
			if (!more || Mathf.Abs(magnitude - hit.distance) < 0.1f)
			{
				hitPoint = minPoint;
				hitObject = minObject;

				return true;
			}
		}

		// Fallback: the nearest hit along the center ray, ignoring the shooter. It counts as a
		// true aim only when its layer is in the all-hittable mask.
		RaycastHit[] hits = Physics.RaycastAll(ray, maxDistance, Const.LayerMaskHitByProjectile);

		RaycastHit closest;
		closest = new RaycastHit(); closest.distance = float.PositiveInfinity;
		minObject = null;
		numFit = 0;
		foreach (RaycastHit h in hits)
		{
			if (h.collider.gameObject.GetComponent<Character>() == shooter)
				continue;
			if (closest.distance > h.distance)
			{
				closest = h;
				minObject = h.collider.gameObject;
				++numFit;
			}
		}

		if (numFit > 0)
		{
			hitPoint = closest.point;
			hitObject = minObject;

			return ((1 << closest.collider.gameObject.layer) & Const.LayerMaskAllHitable) != 0;
		}

		hitObject = null;
		return false;
	}

	// should move?
	private void Move()
	{
		if (IgnoreUserInput)
			return;
		if (state == State.Throwing)
		{
			// stop
			speed = 0.0f;
			return;
		}

		// Camera axes are turned by the camera's yaw offset and flattened, so pushing the stick up
		// moves along the view on the ground plane.
		Transform camT = Scene.MainCamera.transform;
		Vector3 forward = Util.ZeroY(Quaternion.Euler(0, Scene.Camera.angleYOffset, 0) * camT.forward).normalized;
		Vector3 right = Util.ZeroY(Quaternion.Euler(0, Scene.Camera.angleYOffset, 0) * camT.right).normalized;
		Vector2 input = hud.GetCharacterMovementInput();
		// dir keeps the stick magnitude for speed, while direction is unit length for facing; the
		// body turns toward movement only when not aiming.
		Vector3 dir = input.x * right + input.y * forward;
		direction = dir.normalized;
		if (!wantToShoot && direction.magnitude > 1e-3)
		{
			transform.eulerAngles = Quaternion.LookRotation(direction).eulerAngles;
		}

		// Idle and not aiming: after AutoRotationDelay seconds the body eases toward the camera
		// forward.
		if (!wantToShoot && direction.magnitude < 1e-3)
		{
			_stillStayTime += Time.deltaTime;
			if (_stillStayTime > AutoRotationDelay)
			{
				transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(forward), AutoRotationDamping * Time.deltaTime);
			}
		}
		else
		{
			_stillStayTime = 0.0f;
		}

		// The melee recovery multiplier rises linearly from meleeRecoveryMinSpeedMod to 1. With a
		// minimum of 0.4 and a duration of 2 s, 1 s after a hit gives 0.7.
		float speedCoeff = 1f;
		if (_zoomMode)
		{
			speedCoeff = ZoomModeSpeedCoeff;
		}
		else if (wantToShoot)
		{
			speedCoeff = fireStateSpeedCoeff;
		}
		else if (Input.GetKey(KeyCode.LeftShift))
		{
			speedCoeff = runningSpeedCoeff;
		}
		else if (lastMeleeDamageTime != 0f && Time.time - lastMeleeDamageTime <= meleeRecoveryDuration)
		{
			speedCoeff = meleeRecoveryMinSpeedMod + (1f - meleeRecoveryMinSpeedMod) * (Time.time - lastMeleeDamageTime) / meleeRecoveryDuration;
		}

		_speedCoeff = Mathf.Lerp(_speedCoeff, speedCoeff, Time.deltaTime * speedDamping);
		// Partial stick gives partial speed, and full deflection caps at 1; half stick with a 0.5
		// multiplier moves at a quarter of baseSpeed.
		speed = Mathf.Min(dir.magnitude, 1.0f) * baseSpeed * _speedCoeff;
	}

	#region Tasks
	/// <summary>
	/// Index of the path corner the dummy sits on; -1 before any path exists.
	/// </summary>
	int _currentPathCorner = -1;
	/// <summary>
	/// Static task target snapped onto the nav mesh; used by path and visibility updates.
	/// </summary>
	Vector3 _currentMissionTargetCachedPos;
	/// <summary>
	/// Waypoint object moved along the path corners; GetCurrentMissionTarget returns it for static
	/// targets.
	/// </summary>
	GameObject _subTaskDummy;
	NavMeshPath _pathToTask;
	float _pathLength;
	bool _isMissionTargetVisible = false;

	/// <summary>
	/// Static targets are snapped to the nav mesh within 10 units and a path is computed. Dynamic
	/// targets get no path, because GetCurrentMissionTarget returns their transform directly.
	/// </summary>
	public void OnTaskChanged(Task newTask)
	{
		hud.SetMissionInfo(newTask.GetText());

		_isMissionTargetVisible = false;

		if (newTask.GetTarget() && !newTask.IsTargetDynamic())
		{
			NavMeshHit hit;
			NavMesh.SamplePosition(Scene.Mission.GetCurrentTask().GetTarget().transform.position, out hit, 10.0f, -1);
			if (hit.hit)
				_currentMissionTargetCachedPos = hit.position;
			else
				log.Error(Scene.Mission.GetCurrentTask().GetTarget(), "Task object is far from nav mesh");

			UpdatePathToTask();
			if (_pathToTask.corners.Length <= 0)
			{
				log.Error("No path to task");
				return;
			}
			_subTaskDummy.transform.position = _pathToTask.corners[_currentPathCorner];
		}
	}

	public Transform GetCurrentMissionTarget()
	{
		if (Scene.Mission && Scene.Mission.GetCurrentTask() && Scene.Mission.GetCurrentTask().GetTarget())
		{
			if (Scene.Mission.GetCurrentTask().IsTargetDynamic())
				return Scene.Mission.GetCurrentTask().GetTarget().transform;
			else
				return _subTaskDummy.transform;
		}
		else
			return null;
	}

	public float GetMissionTargetPathLength()
	{
		return _pathLength;
	}

	public bool IsMissionTargetVisible()
	{
		return _isMissionTargetVisible;
	}

	void UpdateTask()
	{
		Task task = Scene.Mission ? Scene.Mission.GetCurrentTask() : null;
		if (!task)
			return;

		var currentPos = transform.position;

		// Repathing every 3 s and the line-of-sight check every 1 s each use their own
		// Util.DoRarelyReal key; the check aims 1 unit above the cached target.
		if (Util.DoRarelyReal(this, "task_path_update", 3.0f))
		{
			UpdatePathToTask();
		}

		if (Util.DoRarelyReal(this, "target_visible_update", 1.0f))
		{
			_isMissionTargetVisible = !Util.AnyObstacles(currentPos, _currentMissionTargetCachedPos + Vector3.up);
		}

		if (task.IsTextDynamic())
		{
			if (Util.DoRarely(this, "update_text", 0.3f))
			{
				hud.SetMissionInfo(task.GetText(), false);
			}
		}
		// Within 3.873 units of the dummy, it jumps to the next corner and stops at the last one.
		// The reported length is the distance to the dummy plus PathHelper.GetPathLength from the
		// current corner.
		float distanceToTask = (_subTaskDummy.transform.position - currentPos).magnitude;
		if (distanceToTask < 3.873f)
		{
			++_currentPathCorner;
			if (_currentPathCorner >= _pathToTask.corners.Length)
			{
				_currentPathCorner = _pathToTask.corners.Length - 1;
			}
			if (_currentPathCorner >= 0)
			{
				_subTaskDummy.transform.position = _pathToTask.corners[_currentPathCorner];
			}
		}
		_pathLength = distanceToTask + PathHelper.GetPathLength(_pathToTask, _currentPathCorner);
	}

	/// <summary>
	/// Only static targets are routed. On failure, the old path and corner stay and a warning is
	/// logged; on success, the dummy restarts at the first corner.
	/// </summary>
	void UpdatePathToTask()
	{
		if (Scene.Mission && Scene.Mission.GetCurrentTask() && Scene.Mission.GetCurrentTask().GetTarget() && !Scene.Mission.GetCurrentTask().IsTargetDynamic())
		{
			NavMeshHit hit;
			NavMesh.SamplePosition(_currentMissionTargetCachedPos, out hit, 3.0f, -1);
			bool hitOk = hit.hit;

			bool pathOk = false;
			if (hitOk)
			{
				pathOk = NavMesh.CalculatePath(transform.position, _currentMissionTargetCachedPos, -1, _pathToTask);
			}

			if (!hitOk || !pathOk || _pathToTask.corners.Length == 0)
			{
				log.Warn(Scene.Mission.GetCurrentTask(), "can not find path to '{0}'", Scene.Mission.GetCurrentTask().GetTarget().name);
			}
			else
			{
				_currentPathCorner = 0;
				_subTaskDummy.transform.position = _pathToTask.corners[_currentPathCorner];
			}
		}
	}
	#endregion

	// record last weapon that user was trying to fire and had no clips for
	private Weapon _lastLoggedOutOfAmmoWeapon;

	/// <summary>
	/// The player is not hurt while throwing or when player invulnerability is on in settings.
	/// </summary>
	public override bool CanBeHurt()
	{
		return state != State.Throwing && !Singleton.Settings.InvulnerablePlayer && base.CanBeHurt();
	}

	/// <summary>
	/// The player is never stunned.
	/// </summary>
	protected override bool CanBeStunned(DamageInfo info) { return false; }

	/// <summary>
	/// Hits from sources other than a Player notify the music. A HUD arrow turns from the camera
	/// forward toward the reverse of the hit momentum on the ground plane. Its alpha is min(1, 2(1
	/// - progress)), full for the first half and 0.5 at three quarters, and it is destroyed at the
	/// end.
	/// </summary>
	protected override void OnHurt(DamageInfo info)
	{
		{
			if (!(info.source is Player))
			{
				MusicManager.OnPlayerDamage();
			}

			GameObject arrow = hud.CreateDamageArrow();
			arrow.transform.GetComponentInChildren<PackedSprite>().hideAtStart = false;
			Util.SetGameObjectVisible(arrow, true);
			arrow.AddComponent<MiniScript>();
			arrow.GetComponent<MiniScript>().Charge(0.5f, -info.momentum, null, delegate(MiniScript script)
			{
				arrow.transform.GetComponentInChildren<PackedSprite>().SetColor(new Color(1.0f, 1.0f, 1.0f, Mathf.Min(1.0f, (2.0f * (1.0f - 1.0f * script.Timer.Progress())))));
				script.gameObject.transform.rotation = Quaternion.FromToRotation(Util.XyzToXz0(Scene.MainCamera.transform.forward), Util.XyzToXz0(script.Param<Vector3>()));
			}, delegate(MiniScript script)
			{
				Destroy(script.gameObject);
			});
		}

		base.OnHurt(info);
	}

	/// <summary>
	/// Raises the kill event with the source as a Unit (null if it is not one), plays the death
	/// sound and muffles audio with a low-pass filter before the base handling.
	/// </summary>
	protected override void OnDying(DamageInfo info)
	{
		Singleton.GameEvents.OnPlayerKill.Invoke(this, info.source as Unit);
		SoundManager.Play("Evelyn/evelyn_death");

		// "tunnel view" effect
		Scene.Camera.SetLowPassFilter(550, 3);

		base.OnDying(info);
	}

	/// <summary>
	/// Plays a random entry of footStepSound at the foot's position; the step is counted in
	/// statistics even when no sounds are set.
	/// </summary>
	public void OnFootstep(Collider footCollider)
	{
		if (footStepSound != null && footStepSound.Length > 0)
		{
			SoundManager.Play(footStepSound[UnityEngine.Random.Range(0, footStepSound.Length)],
				footCollider.transform.position, 5, 25);
		}
		Singleton.PlayerData.PlayerStatistics.OnFootstep();
	}
	public void TryConsume(string itemName)
	{
		Consumable c = Inventory.TryConsume(itemName);
		if (c)
			Singleton.GameEvents.OnConsumableUsed.Invoke(this, c);
	}
	/// <summary>
	/// Weapon changes first leave Reloading for Moving, ending the reload in progress.
	/// </summary>
	public void SetCurrentWeapon(string itemName)
	{
		if (state == State.Reloading)
			ChangeState(State.Moving);

		Inventory.SetCurrentWeapon(itemName);
	}
	/// <summary>
	/// Choosing the current slot does nothing. Otherwise the slot is saved as RecentlyEquipped,
	/// which Start restores next time.
	/// </summary>
	public void SetCurrentSlot(PlayerData.Slots slot)
	{
		if (Inventory.GetCurrentSlot() == slot)
		{
			return;
		}

		if (state == State.Reloading)
			ChangeState(State.Moving);

		Inventory.SetCurrentSlot(slot);
		PlayerData.Instance.RecentlyEquipped = slot;
	}

	public void SwitchWeapon()
	{
		if (state == State.Reloading)
			ChangeState(State.Moving);

		Inventory.SwitchWeapon();
	}

	/// <summary>
	/// Goes through Appearing into Moving.
	/// </summary>
	public void StandUp()
	{
		ChangeState(State.Appearing, State.Moving, 0.0f);
	}

	/// <summary>
	/// In play mode, draws the task path as white lines between consecutive corners.
	/// </summary>
	protected override void OnDrawGizmos()
	{
		if (!Application.isPlaying)
			return;

		for (int i = 0; i < _pathToTask.corners.Length - 1; i++)
		{
			Gizmos.color = Color.white;
			Gizmos.DrawLine(_pathToTask.corners[i], _pathToTask.corners[i + 1]);
		}

		base.OnDrawGizmos();
	}

	/// <summary>
	/// Plays the draw animation named by HumanAnimation, then blends its weight toward 0 over the
	/// clip's length.
	/// </summary>
	void OnPlayDrawAnimation(UnityEngine.Object obj)
	{
		string drawAnim = _humanAnimation.DrawAnimationName;
		animation.Play(drawAnim);
		animation.Blend(drawAnim, 0f, animation[drawAnim].length);
	}
}
