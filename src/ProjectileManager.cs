/*
 * Simulates bullets for registered firearms using a fixed pool of projectile slots, each with its
 * own hidden GameObject and tracer mesh. On every frame, Update loops over the frame's time: a
 * firearm that is ready gets a step in which Generate fills slots and its cooldown is reset, while
 * the other steps move live projectiles, apply gravity and count cooldowns down. Each live
 * projectile is then line-cast from its previous to its current position, and it either bounces
 * off an obstacle or ends and reports the hit to its firearm. The visible tracers are then placed,
 * rolled toward the camera and scaled. Init must run before Update does anything, and a
 * damage-boost timer swaps tracer materials while it runs.
 */
using System;
using UnityEngine;

public class ProjectileManager : MonoBehaviour
{
	/// <summary>
	/// One pool slot. When enabled is set the slot is live, and source is the firearm that receives
	/// the hit; source is cleared after the collision is reported.
	/// </summary>
	public struct Projectile
	{
		public GameObject gameObject;

		public MeshFilter meshFilter;

		public MeshRenderer meshRenderer;

		public bool enabled;

		public float lifeTimeLeft;

		/// <summary>
		/// Tail anchor for the tracer and origin of the distance measured on a direct hit. It is
		/// moved to the impact point on each ricochet.
		/// </summary>
		public Vector3 startPos;

		public Vector3 prevPos;

		public Vector3 pos;

		public Vector3 vel;

		public int collisions;

		/// <summary>
		/// Seconds since the last ricochet, held at MaxRicochetTime once reached.
		/// </summary>
		public float ricochetTime;

		public Firearm source;
	}

	/// <summary>
	/// The same values appear inline in Update's bounce code: 0.55 of the tangential speed is kept
	/// and 0.45 of the normal speed is reflected.
	/// </summary>
	private const float BouncingFriction = 0.55f;

	private const float BouncingRestitution = 0.45f;

	private const float RicochetAngle0 = 0f;

	private const float RicochetProbability0 = 0.1f;

	private const float RicochetAngle1 = (float)Math.PI / 4f;

	private const float RicochetProbability1 = 0f;

	/// <summary>
	/// Once the time since a ricochet passes this limit, Update drags the tracer tail forward, so a
	/// bounced tracer is at most this many seconds of travel long.
	/// </summary>
	private const float MaxRicochetTime = 0.15f;

	public int MaxProjectiles = 32;

	public float MaxLifeTime = 2f;

	public Vector3 Gravity = Vector3.down * 9.8f;

	public Mesh DefaultMesh;

	public Material DefaultMaterial;

	public Material DefaultDamageBoostMaterial;

	/// <summary>
	/// Registered firearms, or null when there are none. AddFirearm and RemoveFirearm resize it one
	/// entry at a time.
	/// </summary>
	private Firearm[] _generators;

	private Projectile[] _projectiles;

	/// <summary>
	/// Live count, capped at MaxProjectiles in Generate and decremented when a slot's lifetime
	/// expires.
	/// </summary>
	private int _numActiveProjectiles;

	/// <summary>
	/// Ring index of the next slot to fill. It wraps to 0 after the last slot, so the oldest slot
	/// is reused even while it is still live.
	/// </summary>
	private int _nextProjectileID;

	/// <summary>
	/// Non-null from OnDamageBoost until Update sees that the timer has stopped.
	/// </summary>
	private CountdownTimer _damageBooster;

	private bool _isInitialized;

	public Projectile GetProjectileById(int id)
	{
		return _projectiles[id];
	}

	/// <summary>
	/// Takes the dot product, clamped to [-1, 1] so that Acos cannot return NaN, converts it to
	/// degrees, and signs the result by whether cross(v1, v2) points along axis. For example, v1 =
	/// forward, v2 = right and axis = up gives +90.
	/// </summary>
	public static float GetAngle(Vector3 v1, Vector3 v2, Vector3 axis)
	{
		float angle = Vector3.Dot(v1, v2);
		angle = ((!(angle > 1f)) ? ((!(angle < -1f)) ? (57.29578f * Mathf.Acos(angle)) : 180f) : 0f);
		Vector3 cross = Vector3.Cross(v1, v2);
		// Parallel or opposite vectors have a zero cross product, so the angle stays unsigned.
		if (!Mathf.Approximately(cross.sqrMagnitude, 0f))
		{
			angle *= Mathf.Sign(Vector3.Dot(cross, axis));
		}
		return angle;
	}

	/// <summary>
	/// Builds one hidden GameObject per slot with the default mesh and material, then marks the
	/// manager ready for Update.
	/// </summary>
	public void Init()
	{
		_projectiles = new Projectile[MaxProjectiles];
		for (int i = 0; i < MaxProjectiles; i++)
		{
			_projectiles[i].gameObject = new GameObject(string.Format("Projectile_{0}", i));
			_projectiles[i].gameObject.transform.parent = null;
			_projectiles[i].meshFilter = _projectiles[i].gameObject.AddComponent<MeshFilter>();
			_projectiles[i].meshFilter.mesh = DefaultMesh;
			_projectiles[i].meshRenderer = _projectiles[i].gameObject.AddComponent<MeshRenderer>();
			_projectiles[i].meshRenderer.material = DefaultMaterial;
			_projectiles[i].meshRenderer.transform.localScale = Vector3.one;
			_projectiles[i].meshRenderer.enabled = false;
			_projectiles[i].pos = Vector3.zero;
			_projectiles[i].startPos = Vector3.zero;
			_projectiles[i].prevPos = Vector3.zero;
			_projectiles[i].vel = Vector3.zero;
			_projectiles[i].enabled = false;
			_projectiles[i].lifeTimeLeft = 0f;
			_projectiles[i].collisions = 0;
			_projectiles[i].ricochetTime = 0f;
			_projectiles[i].source = null;
		}
		_isInitialized = true;
	}

	/// <summary>
	/// Fills NumBarrels × NumPellets consecutive ring slots for one shot. Each projectile starts at
	/// its barrel, or at a point just in front of the camera in zoom mode, and aims at ShootingTo.
	/// For multi-pellet firearms, pellet 0 flies straight and the rest form a ring; a single pellet
	/// gets a random deviation of up to spreadAngle.
	/// </summary>
	private void Generate(Firearm firearm, bool muzzleFlash)
	{
		Vector3 upAxis = Vector3.zero;
		Vector3 sideAxis = Vector3.zero;
		Quaternion rotation;
		Matrix4x4 rotationMatrix;
		Vector3 tiltAxis;
		bool isTracerVisible = true;
		// The firearm is given the first slot id before any slot is written.
		firearm.OnCreateProjectile(_nextProjectileID);
		bool isZoomShot = Scene.Camera.HUD.IsZoomMode() && firearm.OwnerAsPlayer;
		Vector3 zoomMuzzlePos = Scene.Camera.transform.position + Scene.Camera.transform.forward * 0.25f - Scene.Camera.transform.right * 0.1f - Scene.Camera.transform.up * 0.1f;
		int numBarrels = firearm.NumBarrels;
		int numPellets = firearm.NumPellets;
		bool isMultiPellet = numPellets > 1;
		Material material = (!firearm.TracerMaterial) ? DefaultMaterial : firearm.TracerMaterial;
		float muzzleVelocity = firearm.MuzzleVelocity;
		float spreadAngle = firearm.GetSpreadAngle();
		int barrelIndex = 0;
		int pelletIndex = 0;
		int shotIndex = 0;
		while (shotIndex < numBarrels * numPellets)
		{
			Transform barrel = firearm.GetBarrel(barrelIndex);
			Vector3 muzzleStart = (!isZoomShot) ? barrel.position : zoomMuzzlePos;
			Vector3 aimDir = (firearm.ShootingTo - muzzleStart).normalized;
			// The tracer is drawn only in zoom mode or when the aim direction's dot with
			// barrel.right reaches the threshold.
			isTracerVisible = isZoomShot || Vector3.Dot(aimDir, barrel.right) >= (float)Math.PI / 4f;
			// These three lines build a basis around aimDir: sideAxis is horizontal and
			// perpendicular to the aim, and upAxis is perpendicular to both.
			upAxis = Vector3.up;
			sideAxis = Vector3.Cross(upAxis, aimDir);
			upAxis = Vector3.Cross(aimDir, sideAxis);
			_projectiles[_nextProjectileID].enabled = true;
			_projectiles[_nextProjectileID].meshRenderer.enabled = isTracerVisible;
			_projectiles[_nextProjectileID].meshRenderer.material = (_damageBooster != null && DefaultDamageBoostMaterial) ? DefaultDamageBoostMaterial : material;
			_projectiles[_nextProjectileID].pos = muzzleStart;
			_projectiles[_nextProjectileID].prevPos = muzzleStart;
			_projectiles[_nextProjectileID].startPos = muzzleStart;
			_projectiles[_nextProjectileID].vel = aimDir * muzzleVelocity;
			_projectiles[_nextProjectileID].lifeTimeLeft = MaxLifeTime;
			_projectiles[_nextProjectileID].collisions = 0;
			_projectiles[_nextProjectileID].ricochetTime = 0f;
			_projectiles[_nextProjectileID].source = firearm;
			// The muzzle effect plays once per barrel, on that barrel's pellet 0.
			if (muzzleFlash && pelletIndex == 0)
			{
				EffectsManager.instance.OnBulletShot(muzzleStart, aimDir, firearm.Owner.gameObject, firearm.Ammunition);
			}
			if (isMultiPellet)
			{
				if (pelletIndex > 0)
				{
					// Pellets 1 to n-1 are spread evenly around aimDir using integer math. With 5
					// pellets, (p-1) × 360 / 4 gives -180, -90, 0 and 90. Each is then tilted by
					// 2/3 of the spread plus or minus 1/3, so its final angle lies between
					// spreadAngle/3 and spreadAngle.
					rotation = Quaternion.AngleAxis(-180 + (pelletIndex - 1) * 360 / (numPellets - 1), aimDir);
					rotationMatrix = Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one);
					tiltAxis = rotationMatrix.MultiplyVector(sideAxis);
					rotation = Quaternion.AngleAxis(spreadAngle * 2f / 3f + UnityEngine.Random.Range(0f - spreadAngle / 3f, spreadAngle / 3f), tiltAxis);
					rotationMatrix = Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one);
					_projectiles[_nextProjectileID].vel = rotationMatrix.MultiplyVector(_projectiles[_nextProjectileID].vel);
				}
			}
			else
			{
				// A random roll about the aim picks the tilt direction, and the tilt itself is
				// random within ±spreadAngle.
				rotation = Quaternion.AngleAxis(UnityEngine.Random.Range(-180, 180), aimDir);
				rotationMatrix = Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one);
				tiltAxis = rotationMatrix.MultiplyVector(sideAxis);
				rotation = Quaternion.AngleAxis(UnityEngine.Random.Range(0f - spreadAngle, spreadAngle), tiltAxis);
				rotationMatrix = Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one);
				_projectiles[_nextProjectileID].vel = rotationMatrix.MultiplyVector(_projectiles[_nextProjectileID].vel);
			}
			// Units within 30 units hear the shot, but only when Util.DoRarely allows it for the
			// "emit_sound" key.
			if (Util.DoRarely(this, "emit_sound", 1f))
			{
				Vector3 sourcePos = muzzleStart;
				foreach (Unit unit in Scene.Nearby<Unit>(sourcePos, 30f))
				{
					unit.OnHearShotSound(sourcePos);
				}
			}
			// Capped because reusing a live slot does not add a projectile.
			_numActiveProjectiles++;
			if (_numActiveProjectiles > MaxProjectiles)
			{
				_numActiveProjectiles = MaxProjectiles;
			}
			_nextProjectileID++;
			if (_nextProjectileID > MaxProjectiles - 1)
			{
				_nextProjectileID = 0;
			}
			pelletIndex++;
			// Pellets cycle within each barrel. With 2 barrels × 3 pellets the order is b0 p0 to
			// p2, then b1 p0 to p2.
			if (pelletIndex >= numPellets)
			{
				pelletIndex = 0;
				barrelIndex++;
			}
			shotIndex++;
		}
	}

	private void Update()
	{
		if (!_isInitialized)
		{
			return;
		}
		bool isDamageBoosted = _damageBooster != null && _damageBooster.IsRunning();
		for (int i = 0; i < MaxProjectiles; i++)
		{
			if (_projectiles[i].enabled)
			{
				// Snapshot taken once per frame, so the later linecast covers the whole frame's
				// movement.
				_projectiles[i].prevPos = _projectiles[i].pos;
			}
		}
		float timeLeft = Time.deltaTime;
		while (timeLeft > 0f)
		{
			Firearm firearm = null;
			int firingIndex = -1;
			// Picks the first registered firearm whose trigger is held, whose cooldown is exactly
			// 0 and whose clip is not empty.
			if (_generators != null)
			{
				for (int j = 0; j < _generators.Length; j++)
				{
					if ((_generators[j].FireTrigger || _generators[j].BurstTrigger) && _generators[j].CooldownTime == 0f && _generators[j].GetAmmoInClip() > 0)
					{
						if (!firearm || firearm && _generators[j].CooldownTime < firearm.CooldownTime)
						{
							firearm = _generators[j];
							firingIndex = j;
						}
					}
				}
			}
			float stepTime;
			if (firearm)
			{
				if (firearm.CooldownTime < 0f)
				{
					firearm.CooldownTime = 0f;
				}
				// The chosen firearm's cooldown is 0, so its step is 0 seconds long: it fires
				// without moving any projectile, and a later pass with no ready firearm consumes
				// the remaining time.
				stepTime = ((timeLeft > firearm.CooldownTime) ? firearm.CooldownTime : timeLeft);
			}
			else
			{
				stepTime = timeLeft;
			}
			for (int i = 0; i < MaxProjectiles; i++)
			{
				if (_projectiles[i].enabled)
				{
					Vector3 displacement = _projectiles[i].vel * stepTime;
					_projectiles[i].pos += displacement;
					if (_projectiles[i].collisions > 0)
					{
						// Once past the cap, the tail slides toward prevPos by the excess
						// distance. For example, a speed of 300 at 0.17 s moves it 300 × 0.02 = 6
						// units.
						_projectiles[i].ricochetTime += stepTime;
						if (_projectiles[i].ricochetTime > MaxRicochetTime)
						{
							float excessDistance = _projectiles[i].vel.magnitude * (_projectiles[i].ricochetTime - MaxRicochetTime);
							_projectiles[i].startPos += (_projectiles[i].prevPos - _projectiles[i].startPos).normalized * excessDistance;
							_projectiles[i].ricochetTime = MaxRicochetTime;
						}
					}
					// An expired slot is freed and hidden.
					_projectiles[i].lifeTimeLeft -= stepTime;
					if (_projectiles[i].lifeTimeLeft <= 0f)
					{
						_projectiles[i].enabled = false;
						_projectiles[i].meshRenderer.enabled = false;
						_numActiveProjectiles--;
					}
				}
			}
			for (int i = 0; i < MaxProjectiles; i++)
			{
				if (_projectiles[i].enabled)
				{
					// Gravity is added after the move, so each step's displacement uses the
					// velocity from the start of that step.
					Vector3 gravityStep = Physics.gravity * stepTime;
					_projectiles[i].vel += gravityStep;
				}
			}
			if (firearm)
			{
				Generate(firearm, true);
			}
			timeLeft -= stepTime;
			if (firearm)
			{
				// A firearm that just fired gets a new cooldown. In burst mode with shots left it
				// uses BurstRateOfFire; otherwise BurstShotsLeft is refilled and RateOfFire is
				// used, so a rate of 10 gives 0.1 s. BurstShotsLeft is not decremented here.
				if (firearm.CooldownTime == 0f)
				{
					if (firearm.BurstModeEnabled && firearm.BurstShotsLeft > 0)
					{
						firearm.CooldownTime = 1f / firearm.BurstRateOfFire;
					}
					else
					{
						if (firearm.BurstModeEnabled)
						{
							firearm.BurstShotsLeft = firearm.BurstNumShots;
						}
						firearm.CooldownTime = 1f / firearm.RateOfFire;
					}
				}
				else
				{
					firearm.CooldownTime -= stepTime;
				}
			}
			if (_generators == null)
			{
				continue;
			}
			// Every firearm except the one that just fired counts down by the step, floored at 0.
			// When nothing fired, firingIndex is -1, so all of them count down.
			for (int j = 0; j < _generators.Length; j++)
			{
				if (j != firingIndex)
				{
					_generators[j].CooldownTime = Mathf.Clamp(_generators[j].CooldownTime - stepTime, 0f, float.MaxValue);
				}
			}
		}
		for (int i = 0; i < MaxProjectiles; i++)
		{
			RaycastHit hitInfo;
			// Skips free slots, segments that hit nothing, and hits on the Human that owns the
			// firing firearm.
			if (!_projectiles[i].enabled || !Physics.Linecast(_projectiles[i].prevPos, _projectiles[i].pos, out hitInfo, Const.LayerMaskHitByProjectile) || hitInfo.transform.gameObject.GetComponent<Human>() == _projectiles[i].source.Owner)
			{
				continue;
			}
			// The projectile is placed just off the surface so that its next linecast does not
			// start inside the collider.
			_projectiles[i].pos = hitInfo.point + hitInfo.normal * 0.01f;
			float normalDot = Vector3.Dot(hitInfo.normal, _projectiles[i].vel.normalized);
			// For a projectile moving into the surface the dot is negative, so t clamps to 0 and
			// ricochetChance is 0.1.
			float t = normalDot / ((float)Math.PI / 4f);
			t = Mathf.Clamp01(t);
			float ricochetChance = 0.1f * (1f - t) + 0f;
			GameObject hitObject = hitInfo.transform.gameObject.gameObject;
			// Only hits on the obstacle layers can bounce. Once a projectile has bounced, it
			// bounces off every later obstacle it hits.
			if (((1 << hitObject.layer) & Const.LayerMaskObstacles) != 0)
			{
				if (UnityEngine.Random.Range(0f, 1f) <= ricochetChance || _projectiles[i].collisions > 0)
				{
					Vector3 normalVel = hitInfo.normal * Vector3.Dot(hitInfo.normal, _projectiles[i].vel);
					Vector3 tangentVel = _projectiles[i].vel - normalVel;
					// For example, velocity (0, -10, 10) hitting a floor with normal (0, 1, 0)
					// becomes (0, 4.5, 5.5).
					_projectiles[i].vel = normalVel * -0.45f + tangentVel * 0.55f;
					_projectiles[i].startPos = _projectiles[i].pos;
					_projectiles[i].collisions++;
					_projectiles[i].ricochetTime = 0f;
					// The hit effect plays on the first bounce only.
					if (_projectiles[i].collisions < 2)
					{
						Scene.EffectsManager.OnHit(hitInfo.collider, hitInfo.point, hitInfo.normal, _projectiles[i].vel, true, false, null);
					}
					continue;
				}
			}
			_projectiles[i].enabled = false;
			_projectiles[i].meshRenderer.enabled = false;
			// On a direct hit this is the straight line from startPos. After a bounce startPos has
			// moved, so the distance is elapsed life × muzzle velocity: with a MaxLifeTime of 2,
			// 1.9 left and a velocity of 300, that gives 30.
			float travelDistance = (_projectiles[i].startPos - _projectiles[i].pos).magnitude;
			if (_projectiles[i].collisions > 0)
			{
				travelDistance = (MaxLifeTime - _projectiles[i].lifeTimeLeft) * _projectiles[i].source.MuzzleVelocity;
			}
			// pos and vel are passed by ref, so the firearm's handler writes straight into the
			// slot before source is cleared.
			_projectiles[i].source.OnCollideProjectile(hitObject, ref hitInfo, travelDistance, ref _projectiles[i].pos, ref _projectiles[i].vel);
			_projectiles[i].source = null;
		}
		Vector3 eulerAngles = new Vector3(0f, 0f, 0f);
		Vector3 localScale = new Vector3(0f, 0f, 0f);
		Vector3 cameraPos = Scene.MainCamera.transform.position;
		for (int i = 0; i < MaxProjectiles; i++)
		{
			if (!_projectiles[i].enabled || !_projectiles[i].meshRenderer.enabled)
			{
				continue;
			}
			GameObject tracerObject = _projectiles[i].gameObject;
			Transform tracer = tracerObject.transform;
			Vector3 tailPos = _projectiles[i].prevPos;
			// The tail sits halfway between startPos and prevPos. During a boost it sits a quarter
			// of the way from startPos, which makes the tracer longer.
			tailPos = ((!isDamageBoosted) ? ((tailPos + _projectiles[i].startPos) / 2f) : (_projectiles[i].startPos + (tailPos - _projectiles[i].startPos) / 4f));
			Vector3 tracerSpan = _projectiles[i].pos - tailPos;
			tracer.position = tailPos + tracerSpan / 2f;
			tracer.right = _projectiles[i].vel.normalized;
			Vector3 toCamera = cameraPos - _projectiles[i].pos;
			// Projects the direction to the camera onto the plane across the tracer, then rolls
			// the tracer about its length so its face turns toward the camera.
			Vector3 toCameraAcross = tracer.up * Vector3.Dot(toCamera, tracer.up) + tracer.forward * Vector3.Dot(toCamera, tracer.forward);
			toCameraAcross = toCameraAcross.normalized;
			float angle = GetAngle(toCameraAcross, tracer.forward, tracer.right);
			eulerAngles.x = 0f - angle;
			tracer.Rotate(eulerAngles);
			// Width blends from TracerWidth toward TracerProgressiveWidth as camera distance
			// approaches TracerProgressiveDistance, and is fully progressive beyond it. At 50 of
			// 100 the two widths are averaged.
			float distanceFactor = toCamera.magnitude / _projectiles[i].source.TracerProgressiveDistance;
			distanceFactor = ((!(distanceFactor > 1f)) ? distanceFactor : 1f);
			float width = _projectiles[i].source.TracerWidth * (1f - distanceFactor) + _projectiles[i].source.TracerProgressiveWidth * distanceFactor;
			localScale.x = _projectiles[i].source.TracerLengthScale * tracerSpan.magnitude;
			localScale.y = width;
			localScale.z = width;
			tracer.localScale = localScale;
		}
		// Materials are restored once, on the first frame after the timer stops.
		if (_damageBooster != null && !_damageBooster.IsRunning())
		{
			OnDamageBoostExpire();
			_damageBooster = null;
		}
	}

	/// <summary>
	/// Appends the firearm unless it is already registered, growing the array by one.
	/// </summary>
	public void AddFirearm(Firearm source)
	{
		bool isRegistered = false;
		if (_generators != null)
		{
			for (int i = 0; i < _generators.Length; i++)
			{
				if (_generators[i] == source)
				{
					isRegistered = true;
					break;
				}
			}
		}
		if (!isRegistered)
		{
			if (_generators != null)
			{
				Array.Resize(ref _generators, _generators.Length + 1);
			}
			else
			{
				_generators = new Firearm[1];
			}
			_generators[_generators.Length - 1] = source;
		}
	}

	/// <summary>
	/// Removes the first match by shifting later entries down. Removing the last entry sets the
	/// array to null.
	/// </summary>
	public void RemoveFirearm(Firearm source)
	{
		if (_generators == null)
		{
			return;
		}
		for (int i = 0; i < _generators.Length; i++)
		{
			if (_generators[i] != source)
			{
				continue;
			}
			if (_generators.Length > 1)
			{
				for (int j = i + 1; j < _generators.Length; j++)
				{
					_generators[j - 1] = _generators[j];
				}
				Array.Resize(ref _generators, _generators.Length - 1);
			}
			else
			{
				_generators = null;
			}
			break;
		}
	}

	/// <summary>
	/// A new timer replaces any running one, and every slot, idle ones included, gets the boost
	/// material at once.
	/// </summary>
	public void OnDamageBoost(float duration)
	{
		_damageBooster = new CountdownTimer(duration);
		if (DefaultDamageBoostMaterial)
		{
			for (int i = 0; i < MaxProjectiles; i++)
			{
				_projectiles[i].gameObject.renderer.material = DefaultDamageBoostMaterial;
			}
		}
	}

	/// <summary>
	/// Slots that still have a source take that firearm's TracerMaterial; the others take
	/// DefaultMaterial.
	/// </summary>
	private void OnDamageBoostExpire()
	{
		if (DefaultDamageBoostMaterial)
		{
			for (int i = 0; i < MaxProjectiles; i++)
			{
				if (_projectiles[i].source)
				{
					_projectiles[i].gameObject.renderer.material = _projectiles[i].source.TracerMaterial;
				}
				else
				{
					_projectiles[i].gameObject.renderer.material = DefaultMaterial;
				}
			}
		}
	}
}
