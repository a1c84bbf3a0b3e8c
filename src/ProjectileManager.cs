using System;
using UnityEngine;

/// <summary>
/// Fixed pool of tracer objects used as a ring buffer. Firing while the pool is full overwrites the
/// oldest slot and keeps the active count capped at MaxProjectiles.
/// </summary>
public class ProjectileManager : MonoBehaviour
{
	public struct Projectile
	{
		public GameObject gameObject;

		public MeshFilter meshFilter;

		public MeshRenderer meshRenderer;

		public bool enabled;

		public float lifeTimeLeft;

		public Vector3 startPos;

		public Vector3 prevPos;

		public Vector3 pos;

		public Vector3 vel;

		public int collisions;

		public float ricochetTime;

		public Firearm source;
	}

	private const float BouncingFriction = 0.55f;

	private const float BouncingRestitution = 0.45f;

	private const float RicochetAngle0 = 0f;

	private const float RicochetProbability0 = 0.1f;

	private const float RicochetAngle1 = (float)Math.PI / 4f;

	private const float RicochetProbability1 = 0f;

	/// <summary>
	/// After a ricochet the tracer tail keeps at most 0.15 s of travel behind the head.
	/// </summary>
	private const float MaxRicochetTime = 0.15f;

	public int MaxProjectiles = 32;

	public float MaxLifeTime = 2f;

	public Vector3 Gravity = Vector3.down * 9.8f;

	public Mesh DefaultMesh;

	public Material DefaultMaterial;

	public Material DefaultDamageBoostMaterial;

	private Firearm[] _generators;

	private Projectile[] _projectiles;

	private int _numActiveProjectiles;

	private int _nextProjectileID;

	private CountdownTimer _damageBooster;

	private bool _isInitialized;

	public Projectile GetProjectileById(int id)
	{
		return _projectiles[id];
	}

	/// <summary>
	/// Signed angle in degrees from v1 to v2, sign taken from the axis. Inputs are expected to be
	/// unit vectors; dot products beyond ±1 from rounding are clamped to 0 or 180. Parallel vectors
	/// keep a positive sign.
	/// </summary>
	public static float GetAngle(Vector3 v1, Vector3 v2, Vector3 axis)
	{
		float num = Vector3.Dot(v1, v2);
		num = ((!(num > 1f)) ? ((!(num < -1f)) ? (57.29578f * Mathf.Acos(num)) : 180f) : 0f);
		Vector3 lhs = Vector3.Cross(v1, v2);
		if (!Mathf.Approximately(lhs.sqrMagnitude, 0f))
		{
			num *= Mathf.Sign(Vector3.Dot(lhs, axis));
		}
		return num;
	}

	/// <summary>
	/// Must be called before Update does anything; it builds every pool object once so firing never
	/// allocates.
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

	private void Generate(Firearm firearm, bool muzzleFlash)
	{
		Vector3 vector = Vector3.zero;
		Vector3 a = Vector3.zero;
		Quaternion q;
		Matrix4x4 matrix4x;
		Vector3 pt;
		bool flag = true;
		firearm.OnCreateProjectile(_nextProjectileID);
		// In zoom mode a player's shots start from a point just in front of and below the camera
		// instead of the barrel.
		bool flag3 = Scene.Camera.HUD.IsZoomMode() && (bool)firearm.OwnerAsPlayer;
		Vector3 vector3 = Scene.Camera.transform.position + Scene.Camera.transform.forward * 0.25f - Scene.Camera.transform.right * 0.1f - Scene.Camera.transform.up * 0.1f;
		int numBarrels = firearm.NumBarrels;
		int numPellets = firearm.NumPellets;
		bool flag4 = numPellets > 1;
		Material material = (!firearm.TracerMaterial) ? DefaultMaterial : firearm.TracerMaterial;
		float muzzleVelocity = firearm.MuzzleVelocity;
		float spreadAngle = firearm.GetSpreadAngle();
		int num = 0;
		int num2 = 0;
		int num3 = 0;
		while (num3 < numBarrels * numPellets)
		{
			Transform barrel = firearm.GetBarrel(num);
			Vector3 vector4 = (!flag3) ? barrel.position : vector3;
			Vector3 normalized = (firearm.ShootingTo - vector4).normalized;
			// Tracers start hidden unless in zoom or the shot direction leans along the barrel's
			// right axis by at least a dot of about 0.785.
			flag = flag3 || Vector3.Dot(normalized, barrel.right) >= (float)Math.PI / 4f;
			vector = Vector3.up;
			a = Vector3.Cross(vector, normalized);
			vector = Vector3.Cross(normalized, a);
			_projectiles[_nextProjectileID].enabled = true;
			_projectiles[_nextProjectileID].meshRenderer.enabled = flag;
			_projectiles[_nextProjectileID].meshRenderer.material = (_damageBooster != null && (bool)DefaultDamageBoostMaterial) ? DefaultDamageBoostMaterial : material;
			_projectiles[_nextProjectileID].pos = vector4;
			_projectiles[_nextProjectileID].prevPos = vector4;
			_projectiles[_nextProjectileID].startPos = vector4;
			_projectiles[_nextProjectileID].vel = normalized * muzzleVelocity;
			_projectiles[_nextProjectileID].lifeTimeLeft = MaxLifeTime;
			_projectiles[_nextProjectileID].collisions = 0;
			_projectiles[_nextProjectileID].ricochetTime = 0f;
			_projectiles[_nextProjectileID].source = firearm;
			if (muzzleFlash && num2 == 0)
			{
				EffectsManager.instance.OnBulletShot(vector4, normalized, firearm.Owner.gameObject, firearm.Ammunition);
			}
			if (flag4)
			{
				if (num2 > 0)
				{
					// Pellet 0 flies straight. The remaining pellets are spaced evenly around the
					// aim axis: with 5 pellets they sit at -180, -90, 0 and 90 degrees. Each is
					// tilted about two thirds of the spread angle, give or take one third.
					q = Quaternion.AngleAxis(-180 + (num2 - 1) * 360 / (numPellets - 1), normalized);
					matrix4x = Matrix4x4.TRS(Vector3.zero, q, Vector3.one);
					pt = matrix4x.MultiplyVector(a);
					q = Quaternion.AngleAxis(spreadAngle * 2f / 3f + UnityEngine.Random.Range(0f - spreadAngle / 3f, spreadAngle / 3f), pt);
					matrix4x = Matrix4x4.TRS(Vector3.zero, q, Vector3.one);
					_projectiles[_nextProjectileID].vel = matrix4x.MultiplyVector(_projectiles[_nextProjectileID].vel);
				}
			}
			else
			{
				// A single projectile gets a random direction around the axis and a random tilt
				// within plus or minus the spread angle.
				q = Quaternion.AngleAxis(UnityEngine.Random.Range(-180, 180), normalized);
				matrix4x = Matrix4x4.TRS(Vector3.zero, q, Vector3.one);
				pt = matrix4x.MultiplyVector(a);
				q = Quaternion.AngleAxis(UnityEngine.Random.Range(0f - spreadAngle, spreadAngle), pt);
				matrix4x = Matrix4x4.TRS(Vector3.zero, q, Vector3.one);
				_projectiles[_nextProjectileID].vel = matrix4x.MultiplyVector(_projectiles[_nextProjectileID].vel);
			}
			if (Util.DoRarely(this, "emit_sound", 1f))
			{
				Vector3 sourcePos = vector4;
				foreach (Unit item in Scene.Nearby<Unit>(sourcePos, 30f))
				{
					item.OnHearShotSound(sourcePos);
				}
			}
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
			num2++;
			if (num2 >= numPellets)
			{
				num2 = 0;
				num++;
			}
			num3++;
		}
	}

	private void Update()
	{
		if (!_isInitialized)
		{
			return;
		}
		bool flag = _damageBooster != null && _damageBooster.IsRunning();
		for (int i = 0; i < MaxProjectiles; i++)
		{
			if (_projectiles[i].enabled)
			{
				_projectiles[i].prevPos = _projectiles[i].pos;
			}
		}
		// The frame time is split at each firearm's cooldown boundary, so fast-firing guns can
		// emit several shots per frame at the right sub-frame positions.
		float num = Time.deltaTime;
		while (num > 0f)
		{
			Firearm firearm = null;
			int num2 = -1;
			if (_generators != null)
			{
				for (int j = 0; j < _generators.Length; j++)
				{
					if ((_generators[j].FireTrigger || _generators[j].BurstTrigger) && _generators[j].CooldownTime == 0f && _generators[j].GetAmmoInClip() > 0)
					{
						// Only a firearm with zero cooldown passes the filter above, so the first
						// ready firearm in the list is chosen.
						if (!firearm || (bool)firearm && _generators[j].CooldownTime < firearm.CooldownTime)
						{
							firearm = _generators[j];
							num2 = j;
						}
					}
				}
			}
			float num3;
			if ((bool)firearm)
			{
				if (firearm.CooldownTime < 0f)
				{
					firearm.CooldownTime = 0f;
				}
				num3 = ((num > firearm.CooldownTime) ? firearm.CooldownTime : num);
			}
			else
			{
				num3 = num;
			}
			for (int k = 0; k < MaxProjectiles; k++)
			{
				if (_projectiles[k].enabled)
				{
					Vector3 b = _projectiles[k].vel * num3;
					_projectiles[k].pos += b;
					if (_projectiles[k].collisions > 0)
					{
						_projectiles[k].ricochetTime += num3;
						if (_projectiles[k].ricochetTime > MaxRicochetTime)
						{
							// Drags the tail forward by the distance travelled past the ricochet
							// window, so the tracer length stays bounded.
							float d = _projectiles[k].vel.magnitude * (_projectiles[k].ricochetTime - MaxRicochetTime);
							_projectiles[k].startPos += (_projectiles[k].prevPos - _projectiles[k].startPos).normalized * d;
							_projectiles[k].ricochetTime = MaxRicochetTime;
						}
					}
					_projectiles[k].lifeTimeLeft -= num3;
					if (_projectiles[k].lifeTimeLeft <= 0f)
					{
						_projectiles[k].enabled = false;
						_projectiles[k].meshRenderer.enabled = false;
						_numActiveProjectiles--;
					}
				}
			}
			for (int l = 0; l < MaxProjectiles; l++)
			{
				if (_projectiles[l].enabled)
				{
					// This uses the physics engine gravity, not the Gravity field.
					Vector3 b2 = Physics.gravity * num3;
					_projectiles[l].vel += b2;
				}
			}
			if ((bool)firearm)
			{
				Generate(firearm, true);
			}
			num -= num3;
			if ((bool)firearm)
			{
				// Zero cooldown here means a shot was just fired this step, so the next interval
				// is set: the burst rate while burst shots remain, otherwise the normal rate,
				// refilling the burst count.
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
					firearm.CooldownTime -= num3;
				}
			}
			if (_generators == null)
			{
				continue;
			}
			for (int m = 0; m < _generators.Length; m++)
			{
				if (m != num2)
				{
					_generators[m].CooldownTime = Mathf.Clamp(_generators[m].CooldownTime - num3, 0f, float.MaxValue);
				}
			}
		}
		for (int n = 0; n < MaxProjectiles; n++)
		{
			RaycastHit hitInfo;
			// Hits on the shooter's own Human are ignored so the bullet can leave the owner's
			// collider.
			if (!_projectiles[n].enabled || !Physics.Linecast(_projectiles[n].prevPos, _projectiles[n].pos, out hitInfo, Const.LayerMaskHitByProjectile) || hitInfo.transform.gameObject.GetComponent<Human>() == _projectiles[n].source.Owner)
			{
				continue;
			}
			// Nudged off the surface along the normal so the next linecast does not start inside
			// the hit collider.
			_projectiles[n].pos = hitInfo.point + hitInfo.normal * 0.01f;
			float num4 = Vector3.Dot(hitInfo.normal, _projectiles[n].vel.normalized);
			float t = num4 / ((float)Math.PI / 4f);
			t = Mathf.Clamp01(t);
			// Obstacle hits ricochet with at most 10% chance. Any projectile that has already
			// bounced always bounces again.
			float num5 = 0.1f * (1f - t) + 0f;
			GameObject gameObject = hitInfo.transform.gameObject.gameObject;
			if (((1 << gameObject.layer) & Const.LayerMaskObstacles) != 0)
			{
				if (UnityEngine.Random.Range(0f, 1f) <= num5 || _projectiles[n].collisions > 0)
				{
					Vector3 vector = hitInfo.normal * Vector3.Dot(hitInfo.normal, _projectiles[n].vel);
					Vector3 b3 = _projectiles[n].vel - vector;
					// The normal part is reversed and scaled by restitution 0.45; the tangential
					// part keeps 55%.
					_projectiles[n].vel = vector * -0.45f + b3 * 0.55f;
					_projectiles[n].startPos = _projectiles[n].pos;
					_projectiles[n].collisions++;
					_projectiles[n].ricochetTime = 0f;
					// Only the first bounce spawns a hit effect.
					if (_projectiles[n].collisions < 2)
					{
						Scene.EffectsManager.OnHit(hitInfo.collider, hitInfo.point, hitInfo.normal, _projectiles[n].vel, true, false, null);
					}
					continue;
				}
			}
			_projectiles[n].enabled = false;
			_projectiles[n].meshRenderer.enabled = false;
			float num6 = (_projectiles[n].startPos - _projectiles[n].pos).magnitude;
			if (_projectiles[n].collisions > 0)
			{
				// After bouncing, the straight start-to-hit distance is too short, so travelled
				// distance is estimated from elapsed life times muzzle speed.
				num6 = (MaxLifeTime - _projectiles[n].lifeTimeLeft) * _projectiles[n].source.MuzzleVelocity;
			}
			_projectiles[n].source.OnCollideProjectile(gameObject, ref hitInfo, num6, ref _projectiles[n].pos, ref _projectiles[n].vel);
			// Cleared after the callback because OnCollideProjectile needs the source.
			_projectiles[n].source = null;
		}
		Vector3 eulerAngles = new Vector3(0f, 0f, 0f);
		Vector3 localScale = new Vector3(0f, 0f, 0f);
		Vector3 position = Scene.MainCamera.transform.position;
		for (int num7 = 0; num7 < MaxProjectiles; num7++)
		{
			if (!_projectiles[num7].enabled || !_projectiles[num7].meshRenderer.enabled)
			{
				continue;
			}
			GameObject gameObject2 = _projectiles[num7].gameObject;
			Transform transform = gameObject2.transform;
			Vector3 startPos = _projectiles[num7].prevPos;
			// During a damage boost the tail reaches back to a quarter of the way from the start,
			// giving a longer streak; otherwise it starts halfway between start and previous
			// position.
			startPos = ((!flag) ? ((startPos + _projectiles[num7].startPos) / 2f) : (_projectiles[num7].startPos + (startPos - _projectiles[num7].startPos) / 4f));
			Vector3 vector2 = _projectiles[num7].pos - startPos;
			transform.position = startPos + vector2 / 2f;
			transform.right = _projectiles[num7].vel.normalized;
			Vector3 from = position - _projectiles[num7].pos;
			// The camera vector is projected onto the plane across the tracer, and the tracer is
			// then rolled about its length so its face turns toward the camera.
			Vector3 to = transform.up * Vector3.Dot(from, transform.up) + transform.forward * Vector3.Dot(from, transform.forward);
			to = to.normalized;
			float angle = GetAngle(to, transform.forward, transform.right);
			eulerAngles.x = 0f - angle;
			transform.Rotate(eulerAngles);
			// Width blends from TracerWidth near the camera to TracerProgressiveWidth at
			// TracerProgressiveDistance and beyond.
			float num8 = from.magnitude / _projectiles[num7].source.TracerProgressiveDistance;
			num8 = ((!(num8 > 1f)) ? num8 : 1f);
			float num9 = _projectiles[num7].source.TracerWidth * (1f - num8) + _projectiles[num7].source.TracerProgressiveWidth * num8;
			localScale.x = _projectiles[num7].source.TracerLengthScale * vector2.magnitude;
			localScale.y = num9;
			localScale.z = num9;
			transform.localScale = localScale;
		}
		// Checked after drawing so boosted tracers still render on the frame the timer runs out.
		if (_damageBooster != null && !_damageBooster.IsRunning())
		{
			OnDamageBoostExpire();
			_damageBooster = null;
		}
	}

	/// <summary>
	/// Adding a firearm that is already registered does nothing.
	/// </summary>
	public void AddFirearm(Firearm source)
	{
		bool flag = false;
		if (_generators != null)
		{
			for (int i = 0; i < _generators.Length; i++)
			{
				if (_generators[i] == source)
				{
					flag = true;
					break;
				}
			}
		}
		if (!flag)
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
	/// A new boost replaces any running timer, so durations do not stack. The boost material is
	/// applied to every pool slot, including idle ones.
	/// </summary>
	public void OnDamageBoost(float duration)
	{
		_damageBooster = new CountdownTimer(duration);
		if ((bool)DefaultDamageBoostMaterial)
		{
			for (int i = 0; i < MaxProjectiles; i++)
			{
				_projectiles[i].gameObject.renderer.material = DefaultDamageBoostMaterial;
			}
		}
	}

	/// <summary>
	/// Restores each slot's source tracer material, or the default for slots with no source.
	/// </summary>
	private void OnDamageBoostExpire()
	{
		if ((bool)DefaultDamageBoostMaterial)
		{
			for (int i = 0; i < MaxProjectiles; i++)
			{
				if ((bool)_projectiles[i].source)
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
