/*
 * Fires physics projectiles, such as rockets, loaded from a resource path. Update handles firing
 * itself: it counts down the cooldown, checks the owner's trigger state and ammo, then spawns the
 * projectile with muzzle fire, guidance setup, sound and events. A dummy round on the barrel is
 * shown when loaded, hidden on each shot and shown again on reload. Awake reads the explosion
 * radius from the projectile prefab's ExplosiveProjectile component.
 */
using UnityEngine;

public class Launcher : Weapon
{
	public 	float MuzzleVelocity = 30.0f;
	public 	float RateOfFire = 0.5f;
	public 	float SpreadAngle = 5.0f;
	public  int MaxAmmo = -1;
	public  int AmmoClip = 1;

	public 	GameObject MuzzleFirePrefab = null;

	public 	string ProjectilePrefabPath;
	private 	GameObject _projectilePrefab = null;
    /// <summary>
    /// Loaded from Resources on first access and cached after that; it reloads only while the
    /// result is null.
    /// </summary>
    public 	GameObject ProjectilePrefab
    {
        get 
        {
            if(_projectilePrefab == null)
            {
                _projectilePrefab = Resources.Load(ProjectilePrefabPath) as GameObject;
            }
            return _projectilePrefab;
        }
    }
	
	public 	string DummyPrefabPath;
	private 	GameObject _dummyPrefab = null;
    /// <summary>
    /// An empty path skips loading and returns null, which turns off the dummy round.
    /// </summary>
    public 	GameObject DummyPrefab
    {
        get 
		{
	        if (DummyPrefabPath.Length > 0 && _dummyPrefab == null) 
			{
            	_dummyPrefab = Resources.Load(DummyPrefabPath) as GameObject;
			}
            return _dummyPrefab;
        }
    }
    public override bool IsExplosive()
    {
         return true;
    }

	GameObject _dummyAmmo;
	int _ammo;
	int _totalAmmo = -1;
	float _explosionRadius; 
	float _cooldownTime;
	
	public override int GetMaxAmmo()
	{
		return MaxAmmo;
	}
	
	public override int GetAmmoInBackpack()
	{
		return _totalAmmo;
	}
	
	/// <summary>
	/// Adds rounds straight into the clip, capped at AmmoClip.
	/// </summary>
	public override void AddAmmo(int ammo)
	{
		if (AmmoClip < 0) return;
		_ammo = Mathf.Min(_ammo + ammo, AmmoClip);	
	}
	
	/// <summary>
	/// A negative MaxAmmo means no backpack limit, so pickups are ignored.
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
	
	public override float GetRateOfFire()
	{
		return RateOfFire;
	}
	
	public override float GetTimeToNextShot()
	{
		return _cooldownTime;
	}
	
	public override float GetExplosionRadius()
    {
        return _explosionRadius;	
    }

	public override float GetSpreadAngle()
	{
		return SpreadAngle;
	}
	
	public override void OnReloadBegins()
	{
		Transform t = this.Owner.GetComponent<HumanWeapon>().GetBarrel(0);
	 	SoundManager.Play(ReloadingSound, t, 5, 25);
	}
	
	public override void OnReloadCycle()
	{
		
	}
	
	/// <summary>
	/// Moves only the missing rounds from the backpack, limited by what it holds: clip 1, empty,
	/// backpack 5 gives clip 1 and backpack 4.
	/// </summary>
	public override void OnReloadCompleted()
	{
		int ammoCountToAdd = AmmoClip - _ammo;
		ammoCountToAdd = ammoCountToAdd > _totalAmmo ? _totalAmmo : ammoCountToAdd;
		_totalAmmo -= ammoCountToAdd;
		_ammo += ammoCountToAdd;
		ShowDummyAmmo(true);
	}
	
	/// <summary>
	/// The dummy is created once, parented to the first barrel with its forward along the barrel's
	/// right; after that only its renderers are switched.
	/// </summary>
	void ShowDummyAmmo(bool flag)
	{
		if (!DummyPrefab) return;
		if (!_dummyAmmo)
		{
			Transform t = this.Owner.GetComponent<HumanWeapon>().GetBarrel(0);
			_dummyAmmo = GameObject.Instantiate(DummyPrefab) as GameObject;
			_dummyAmmo.transform.position = t.position;
			_dummyAmmo.transform.forward  = t.right;
			_dummyAmmo.transform.parent  = t;
		}
		
		MeshRenderer[] renderers = _dummyAmmo.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer rend in renderers)
		{
			rend.enabled = flag;
		}
	}
	
	protected override void Awake()
	{
		base.Awake();
		

		_totalAmmo = MaxAmmo;
		_ammo = AmmoClip;

		// Stays zero when the projectile prefab has no ExplosiveProjectile.
		_explosionRadius = 0.0f;
		ExplosiveProjectile launcherProjectile = ProjectilePrefab.GetComponent<ExplosiveProjectile>();
		if (launcherProjectile)
		{
			_explosionRadius = launcherProjectile.ActionRadius;
		}
	}
	
	protected override void Start()
	{
		ShowDummyAmmo(true);
	}
	
	void Update()
	{
		bool fireTrigger = Owner.IsShooting && !Owner.IsDyingOrAppearing();
		fireTrigger = fireTrigger && Owner.GetComponent<HumanAnimation>().IsReadyToShoot();

		float rateOfFire = RateOfFire;
				
		_cooldownTime -= Time.deltaTime;
		_cooldownTime = _cooldownTime < 0 ? 0: _cooldownTime;
		
		if (_cooldownTime == 0 && fireTrigger && ProjectilePrefab)
		{
			// A negative MaxAmmo fires without using the clip; a positive one needs a round in it;
			// with zero neither holds and nothing fires.
			if (MaxAmmo < 0 || (MaxAmmo > 0 && _ammo > 0) )
			{
				Singleton.TimeControl.ThisIsSparta(0.0f);
				ShowDummyAmmo(false);
				
				if (_damageBooster == null ||  _damageBooster != null && !_damageBooster.IsRunning())
				{
					_ammo--;
				}
				// A RateOfFire of 0.5 gives a 2 second cooldown.
				_cooldownTime = 1.0f / rateOfFire;
				
				Transform barrelTransform = this.Owner.GetComponent<HumanWeapon>().GetBarrel(0);
				
				Vector3 startDirection = (Owner.ShootingTo - barrelTransform.position).normalized;
				
				if (MuzzleFirePrefab)
				{
					// Builds a rotation whose forward is the barrel's right. A helper vector made
					// by rotating x's components is crossed twice to get the two other axes.
					Vector3 x = barrelTransform.right;
					Vector3 y = new Vector3(x.y, x.z, x.x);
					Vector3 z = Vector3.Cross(y, x);
					y = Vector3.Cross(x, z);
					Matrix4x4 mrotation = Matrix4x4.identity;
					mrotation.SetColumn(0, z);
					mrotation.SetColumn(1, y);
					mrotation.SetColumn(2, x);
				
					Quaternion qrot = Dismemberment.QuaternionFromMatrix(mrotation);

					GameObject muzzleFire = GameObject.Instantiate(MuzzleFirePrefab, barrelTransform.position, qrot)  as GameObject;
					muzzleFire.transform.parent = barrelTransform;
					// The muzzle effect is removed after 10 seconds.
					Destroy(muzzleFire, 10);
				}
				
				// Spawns at the first barrel, moving toward the owner's aim point at
				// MuzzleVelocity; guidance gets the aimed object and point.
				GameObject go = AbstractProjectile.Create(ProjectilePrefab, barrelTransform.position, startDirection * MuzzleVelocity, Owner, null);
				
				go.transform.forward = startDirection;
		
				GuidedProjectile gp = go.GetComponent<GuidedProjectile>();
				if (gp)
				{
					gp.InitiateGuidance(Owner.ShootingToObject, Owner.ShootingTo);
				}
		
				go.rigidbody.SetMaxAngularVelocity(100.0f);
				SoundManager.Play(ShotSound, barrelTransform.position, 5, 25);
		  		OwnerAnimation.OnWeaponShot();
				Singleton.GameEvents.OnWeaponShot(Owner, this, 1);
			}
    	}
	}

	public override Launcher IsLauncher()
	{
		return this;
	}
}
