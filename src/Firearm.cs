/*
 * Defines a configurable gun that fires bullets and works out their damage on impact. Awake copies
 * the five distance fields into a damage falloff table, fills the clip and backpack, and registers
 * the gun with Scene.ProjectileManager; OnDestroy unregisters it. Update tracks the owner's speed
 * each frame and widens or narrows the current spread angle. OnCreateProjectile runs per shot to
 * use ammo, count down the burst and play feedback. OnCollideProjectile turns a hit into
 * falloff-scaled damage, a push on physics bodies and hit effects. The reload callbacks move
 * rounds between the clip and the backpack count.
 */
using UnityEngine;

[System.Serializable]
public class Firearm : Weapon
{
	/// <summary>
	/// One point of the falloff curve: at this travelled distance a bullet keeps this percentage of
	/// Damage.
	/// </summary>
	private struct DamageAtDistance
	{
		public float distance;
		public float percents;
	}

	public  float TracerWidth = 1.0f;
	public  float SmokeWidth = 0.1f;
	public  float SmokeTime = 0.5f;
	public  float TracerLengthScale = 1.0f;
	
	public  float TracerProgressiveWidth = 2.0f;
	public  float TracerProgressiveDistance = 100.0f;
	
	public  UnityEngine.Material TracerMaterial;
	public 	UnityEngine.Mesh TracerMesh;
	
	public  int NumPellets = 1;
	public  float MuzzleVelocity = 150.0f;
	public  float BulletMass = 0.02f;
	private const float BouncingFriction = 0.33f;
	private const float BouncingRestitution = 0.66f;
	public  float RateOfFire = 2.0f;
	public  int MaxAmmo = -1;
	public  int AmmoClip = 10;
	public  float SpreadAngleRunning = 6.0f;
	public  float SpreadAngleStanding = 3.0f;
	public  float SpreadAngleAiming = 1.5f;
	public  float Damage = 100.0f;
	public  float StunProbability = 0;

	public 	float DistanceWhenDamagePercent100 = 100.0f;
	public 	float DistanceWhenDamagePercent75 = 101.0f;
	public 	float DistanceWhenDamagePercent50 = 102.0f;
	public 	float DistanceWhenDamagePercent25 = 103.0f;
	public 	float DistanceWhenDamagePercent0 = 104.0f;
	
	public 	int BurstNumShots = 1;
	public 	float BurstRateOfFire = 1.0f;
	
	/// <summary>
	/// Five points built in Awake, with percents 100, 75, 50, 25 and 0; the lookup in
	/// OnCollideProjectile assumes their distances rise with the index.
	/// </summary>
	private DamageAtDistance[] DamageByDistance;

	const float RicochetAngle0 = 0.0f;
	const float RicochetProbability0 = 0.05f;

	const float RicochetAngle1 = 45.0f * Mathf.Deg2Rad;
	const float RicochetProbability1 = 0.0f;
	int _ammo;
	int _totalAmmo = -1;
	float _cooldownTime;
	UnityEngine.Vector3 _currPos = Vector3.zero;
	UnityEngine.Vector3 _prevPos = Vector3.zero;
	UnityEngine.Vector3 _currVel = Vector3.zero;
	int _burstShotsLeft;
	float _currSpreadAngle;
	
	Vector3 VectorZero = new Vector3(0, 0, 0);
	Vector3 VectorUniform = new Vector3(1, 1, 1);
	
	public bool BurstModeEnabled
    {
  	  get { return BurstNumShots > 0; }
    }
	
	/// <summary>
	/// A non-automatic gun with more than one pellet gets the shotgun start sound; any other gun
	/// plays ReloadingSound at the first barrel.
	/// </summary>
	public override void OnReloadBegins()
	{
		bool ShotGunSelected = NumPellets > 1 && false == IsAutomatic;
		if (ShotGunSelected)
		{
			SoundManager.Play("shotgun_reload_start", GetBarrel(0).position, 5.0f, 25.0f );
		}
		else
	 		SoundManager.Play(ReloadingSound, GetBarrel(0), 5, 25);
	}
	
	/// <summary>
	/// With more than one pellet, each cycle loads one shell. When MaxAmmo is positive it is taken
	/// from the backpack only if one is left; otherwise it is free. The clip never goes above
	/// AmmoClip.
	/// </summary>
	public override void OnReloadCycle()
	{
		bool ShotGunSelected = NumPellets > 1;
		if (ShotGunSelected)
		{
			if (MaxAmmo > 0)
			{
				if (_totalAmmo > 0)
				{
					_ammo++;
					_totalAmmo--;
				}
			}
			else
			{
				_ammo++;
			}
			_ammo = _ammo > AmmoClip ? AmmoClip : _ammo;
			SoundManager.Play( Util.Chance(50)? "shotgun_reload_bullet1" : "shotgun_reload_bullet2", GetBarrel(0).position, 5.0f, 25.0f );
		}
	}
	
	/// <summary>
	/// Weapons that do not count as shotguns here refill the whole clip at once. The rounds still
	/// in the clip go back to the backpack first, so none are lost: clip 10, 3 left, backpack 20
	/// gives backpack 23, then clip 10 and backpack 13.
	/// </summary>
	public override void OnReloadCompleted()
	{
		bool ShotGunSelected = NumPellets > 1 && AnimationPrefix == "shotgun";
		if (false == ShotGunSelected)
		{
			if (MaxAmmo > 0)
			{
				_totalAmmo += _ammo;	
				_ammo = (AmmoClip <= _totalAmmo) ?AmmoClip : _totalAmmo;
				_totalAmmo -= _ammo;
			}
			else _ammo = AmmoClip;
		}
	}
	
	public override int GetMaxAmmo()
	{
		return MaxAmmo;
	}
	
	public override int GetAmmoInBackpack()
	{
		return _totalAmmo;
	}
	
	/// <summary>
	/// A negative MaxAmmo means no backpack limit, so pickups are ignored; otherwise the backpack
	/// is capped at MaxAmmo.
	/// </summary>
	public override void AddTotalAmmo(int ammo)
	{
		if (MaxAmmo < 0) return;
		_totalAmmo = Mathf.Min(_totalAmmo + ammo, MaxAmmo);	
	}
	
	public override int GetAmmoInClip()
	{
		return _ammo;
	}
	
	public override int GetAmmoClipSize()
	{
		return AmmoClip;
	}
	
	/// <summary>
	/// Adds rounds straight into the clip, capped at AmmoClip.
	/// </summary>
	public override void AddAmmo(int ammo)
	{
		if (AmmoClip < 0) return;
		_ammo = Mathf.Min(_ammo + ammo, AmmoClip);	
	}
	
	public override float GetSpreadAngle()
	{
		return _currSpreadAngle;
	}

	public override float GetRateOfFire()
	{
		return RateOfFire;
	}
	
	public override float GetTimeToNextShot()
	{
		return _cooldownTime;
	}

	/// <summary>
	/// True only in the middle of a burst, when at least one shot of it has fired and at least one
	/// is left.
	/// </summary>
	public override bool IsShooting()
	{
		if (BurstModeEnabled)
		{
   			return (BurstShotsLeft < BurstNumShots && BurstShotsLeft > 0);	
		}
		return false;
	}
	
	protected override void Awake()
	{
		base.Awake();

		DamageByDistance = new DamageAtDistance[5];
		DamageByDistance[0].percents =  100.0f;
		DamageByDistance[0].distance =  DistanceWhenDamagePercent100;
		DamageByDistance[1].percents =  75.0f;
		DamageByDistance[1].distance =  DistanceWhenDamagePercent75;
		DamageByDistance[2].percents =  50.0f;
		DamageByDistance[2].distance =  DistanceWhenDamagePercent50;
		DamageByDistance[3].percents =  25.0f;
		DamageByDistance[3].distance =  DistanceWhenDamagePercent25;
		DamageByDistance[4].percents =  0.0f;
		DamageByDistance[4].distance =  DistanceWhenDamagePercent0;
		
		// Keeps SpreadAngleStanding below SpreadAngleRunning, so the spread rate in Update stays
		// positive.
		if (SpreadAngleStanding >= SpreadAngleRunning)
		{
			SpreadAngleStanding = SpreadAngleRunning - 0.001f;
		}
		
		_ammo = AmmoClip;
		_totalAmmo = MaxAmmo;
		_currPos = _prevPos = transform.position;
		_currSpreadAngle = SpreadAngleStanding;
		
		// A burst count of 1 or less starts the counter at zero, so BurstTrigger and IsShooting
		// stay false.
		_burstShotsLeft = (BurstNumShots > 1) ? BurstNumShots : 0;
		
		SoundManager.Preload(this.ShotSound);
		SoundManager.Preload(this.ReloadingSound);
		
		Scene.ProjectileManager.AddFirearm(this);
	}
	
	/// <summary>
	/// Unregisters only while the scene and its projectile manager still exist.
	/// </summary>
	void OnDestroy()
	{
		if (Scene.inst && Scene.ProjectileManager)
		{
			Scene.ProjectileManager.RemoveFirearm(this);	
		}
	}
	
	/// <summary>
	/// Returns the signed angle in degrees from v1 to v2. The dot product is read as a cosine, so
	/// both vectors should be unit length. A value above 1 is taken as 0 degrees and one below -1
	/// as 180. The sign comes from whether their cross product points along axis: from forward to
	/// right about up gives +90.
	/// </summary>
	public static float GetAngle(Vector3 v1, Vector3 v2, Vector3 axis)
	{
		float angle = Vector3.Dot(v1, v2) ;
		if (angle > 1.0f) angle = 0.0f;
		else if (angle < -1.0f) angle = 180.0f;
		else angle = Mathf.Rad2Deg * Mathf.Acos(angle);
		
		Vector3 sign = Vector3.Cross(v1, v2);
		if (false == Mathf.Approximately(sign.sqrMagnitude, 0.0f))
			angle *= Mathf.Sign(Vector3.Dot(sign, axis));
		return angle;
	}
	
	/// <summary>
	/// The owner's position is sampled once per frame to estimate speed, and spread drifts between
	/// the minimum and SpreadAngleRunning. With running 6 and standing 3, it shrinks at 15 degrees
	/// per second, taking 0.2 s to settle, and grows at 22.5 degrees per second.
	/// </summary>
	protected void Update()
	{
		_prevPos = _currPos;
		_currPos = Owner ? Owner.transform.position : transform.position;
		_currVel = (_currPos - _prevPos) / Time.deltaTime;
		
		// A zoomed player may narrow the spread down to SpreadAngleAiming; every other owner
		// bottoms out at SpreadAngleStanding.
		float spreadAngleMin = (Owner is Player)? ((Owner as Player).IsZoomMode() ? SpreadAngleAiming : SpreadAngleStanding) : SpreadAngleStanding;
		
		// Speeds up to 1 unit per second count as standing still.
		if (_currVel.magnitude <= 1.0f)
		{
			_currSpreadAngle -= 5.0f * (SpreadAngleRunning - spreadAngleMin) * Time.deltaTime;		
		}
		else
		{
			_currSpreadAngle += 7.5f * (SpreadAngleRunning - spreadAngleMin) * Time.deltaTime;		
		}
		
   		_currSpreadAngle = Mathf.Clamp(_currSpreadAngle, spreadAngleMin, SpreadAngleRunning);
	}
	
	/// <summary>
	/// A shot is allowed only if this is the owner's current weapon, the owner is shooting, alive
	/// and not reloading, and the animation is ready.
	/// </summary>
	public bool FireTrigger
	{
		get 
		{
			bool fireTrigger = (Owner.Inventory.Weapon == this) && 
				               Owner.IsShooting && 
				               !Owner.IsDyingOrAppearing() &&
				               !Owner.IsReloading;			
			fireTrigger = fireTrigger && Owner.GetComponent<HumanAnimation>().IsReadyToShoot();
			
			return fireTrigger;	
		}
	}

	public bool BurstTrigger
    {
        get
		{
			return BurstModeEnabled && (BurstShotsLeft < BurstNumShots && BurstShotsLeft > 0);
		}
    }

	public int BurstShotsLeft
    {
        get
		{
			return _burstShotsLeft;	
		}
       set
		{
			_burstShotsLeft = value;		
		}
    }

	public float CooldownTime
    {
        get
		{
			return _cooldownTime;
		}
       set
		{
			_cooldownTime = value;
		}
    }

	public Vector3 ShootingTo
	{
		get
		{
			return Owner.ShootingTo;
		}
	}
	
	/// <summary>
	/// Dual wield uses two barrels; every other operation type uses one.
	/// </summary>
	public int NumBarrels 
	{
		get
		{
			return Operation == OperationType.DualWield ? 2 : 1;
		}
	}

	public Transform GetBarrel(int barrelID)
	{
		return this.Owner.GetComponent<HumanWeapon>().GetBarrel(barrelID);
	}
	
	/// <summary>
	/// Runs once per fired shot. A player's camera reacts, shaking and flinching for sniper
	/// cartridges and shaking for shotgun shells.
	/// </summary>
	public void OnCreateProjectile(int projectileId)
	{
		if (Owner is Player)
		{
			Scene.Camera.OnWeaponShot();
			switch (Ammunition)
			{
				case AmmoType.SniperRifleCartridge: Scene.Camera.Shake(0.3f, 0.055f, 50, 2.5f); Scene.Camera.Flinch(0.4f, new Vector3(Random.Range(-1.0f, -2.0f), Random.Range(-1.0f, 1.0f), 0));break;
				case AmmoType.ShotgunShell: Scene.Camera.Shake(0.25f, 0.0375f, 50, 2.5f);break;
			}
		}
		
		OwnerAnimation.OnWeaponShot();
		Singleton.GameEvents.OnWeaponShot(Owner, this, NumPellets);
		
		// No clip ammo is used while a damage booster is running.
		if (_damageBooster == null ||  _damageBooster != null && !_damageBooster.IsRunning())
		{
			_ammo--;
			_ammo = _ammo < 0 ? 0 : _ammo;
		}
		// Counts down the burst, never below zero: with a burst of 3 the counter goes 3, 2, 1, 0,
		// and BurstTrigger holds at 2 and 1.
		_burstShotsLeft--;
		_burstShotsLeft = _burstShotsLeft < 0 ? 0 : _burstShotsLeft;
		
		SoundManager.Play(ShotSound, GetBarrel(0).position, 5, 25);
	}
	
	/// <summary>
	/// Damage is linearly interpolated between the two table points around travelledDistance. With
	/// Damage 100 and the default points at 101 (75%) and 102 (50%), a hit at 101.5 gives t 0.5 and
	/// 37.5 + 25 = 62.5 damage.
	/// </summary>
	public void OnCollideProjectile(GameObject hitObject, ref RaycastHit hit, float travelledDistance, ref Vector3 projectilePos, ref Vector3 projectileVel)
	{
		float damageValue = Damage;
		float stunProbability = StunProbability;
		if (null != DamageByDistance && DamageByDistance.Length > 0)
		{
			int count = DamageByDistance.Length;
			// Before the first point, damage blends from full Damage toward the first point's
			// percentage; with that at 100% it stays full.
			if (travelledDistance < DamageByDistance[0].distance)
			{
				float t = travelledDistance / DamageByDistance[0].distance;
				damageValue = Damage * (1.0f - t) + Damage * DamageByDistance[0].percents * t  * 0.01f;
			}
			else if (travelledDistance > DamageByDistance[count - 1].distance)
			{
				damageValue = Damage * DamageByDistance[count - 1].percents  * 0.01f;
			}
			else
			{
				for (int i = 0; i < count - 1; i++)
				{
					if (travelledDistance >= (DamageByDistance[i].distance) &&
						travelledDistance < (DamageByDistance[i+1].distance))
					{
						float t = (travelledDistance - DamageByDistance[i].distance) /
								  (DamageByDistance[i+1].distance - DamageByDistance[i].distance);
						damageValue = Damage * (1.0f - t) * DamageByDistance[i].percents  * 0.01f + 
						              Damage * t * DamageByDistance[i+1].percents  * 0.01f;
						break;
					}
				}
			}
			
			// Hits past the 75% distance cannot stun.
			if (travelledDistance > DistanceWhenDamagePercent75)
				stunProbability = 0;
		}
		
		// Passes bullet momentum to a non-kinematic body: 150 m/s at 0.02 kg is 3 units, which
		// adds 0.3 m/s to a 10 kg body.
		if (null != hitObject.rigidbody && false == hitObject.rigidbody.isKinematic)
		{
			hitObject.rigidbody.velocity += (projectileVel * BulletMass) / hitObject.rigidbody.mass;
		
			// DefragProbability is a percentage, rolled only for bodies the bullet can push.
			if (Random.Range(0.0f, 100.0f) <= DefragProbability)
			{
				Dismemberment dismemberment = Util.FindComponentUpwards<Dismemberment>(hitObject);
				if (dismemberment)
				{
					dismemberment.Dismember(hitObject);
				}
			}
		}

		// The hit force points along the main camera's forward, not the bullet's path, with a size
		// of speed times BulletMass.
		HitInfo hitInfo = new HitInfo(
			damageValue,
			DamageInfo.Type.Bullet,
			this.Owner,
			Scene.MainCamera.transform.forward * (projectileVel.magnitude * BulletMass),									  
			DefragProbability,
			MutilationProbability,
			stunProbability,
			CriticalMultiplier,
			projectilePos,
			hitObject, 
			0.0f);

		// The Character is searched up the hierarchy, so hitting a child collider still damages
		// its owner; hit effects play even without one.
		Character targetchar = Util.FindComponentUpwards<Character>(hitObject);
		if (damageValue > 0 && targetchar != null)
		{
			targetchar.OnDamage(hitInfo);
		}

		bool isLocalHit = targetchar != null ? targetchar.LocalHitEffects() : false;
		Scene.EffectsManager.OnHit(hit.collider, hit.point, hit.normal, projectileVel, false, isLocalHit, hitInfo);
	}

	public override Firearm IsFirearm()
	{
		return this;
	}
}
