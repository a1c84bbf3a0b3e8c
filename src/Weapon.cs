/*
 * Base class for weapons. It holds shared settings, lazily loads icons and models from resource
 * paths or asset bundles, and remembers the owning human. It also supplies default hooks that
 * subclasses override for drawing, hiding, reloading and ammo. SetOwner must be called before
 * anything uses the owner. A static timer shared by all weapons marks a damage boost, and the
 * helpers at the end combine the overridable ammo counts into totals and a percentage.
 */
using UnityEngine;

public abstract class Weapon : Equippable
{
    public enum AmmoType
    {
        PistolCartridge,
        SMGCartridge,
        AssaultRifleCartridge,
        SniperRifleCartridge,
        MGCartridge,
        ShotgunShell,
        Grenade,
        Rocket,
        Bolt
    };
    public enum OperationType
    {
        OneHanded,
        TwoHanded,
        DualWield
    }

    /// <summary>
    /// Cached after the first successful load from HudIconTexturePath; HudIconTexture returns null
    /// when the path is empty or the load fails.
    /// </summary>
    Texture2D _hudIcon = null;
    public string HudIconTexturePath;

    Texture2D _shopIcon = null;

    GameObject _scopeModel = null;
    public string ScopeModelPath;
    public OperationType Operation;
    public AmmoType Ammunition;

    GameObject _model = null;
    public string ModelPath;
    public string ModelTexturePath;
    public string ModelTextureNormalMapPath;

    protected Human _owner;
    protected Player _ownerAsPlayer;
    protected HumanAnimation _ownerAnimation;
    public bool IsAutomatic;
    public float DefragProbability;
    public float MutilationProbability;
    public float ZoomModeFov = 10.0f;
    public float MaxAutofireDistance = float.PositiveInfinity;
    public float ReloadingTime = 1.0f;

    public string ShotSound = string.Empty;
    public string ReloadingSound = string.Empty;
    public string AnimationPrefix = string.Empty;

    public float CriticalMultiplier = 1.0f;

    public Texture2D HudIconTexture
    {
        get
        {
            if (_hudIcon == null && HudIconTexturePath != null && HudIconTexturePath.Length > 0)
            {
                _hudIcon = Resources.Load(HudIconTexturePath) as Texture2D;
            }
            return _hudIcon;
        }
    }
    public Texture2D ShopIconTexture
    {
        get
        {
            // Unlike the other lazy properties, this makes no path check, and a failed load leaves
            // the cache null, so the next access tries again.
            if(_shopIcon == null)
            {
                _shopIcon = Zenmetor.AssetBundles.AssetBundles.Load(ShopIconTexturePath) as Texture2D;
            }
            
            return _shopIcon;
        }
    }

    public string ShopIconTexturePath
    {
        get
        {
            // The shop entry is looked up by this object's name.
            return Singleton.ShopData.GetWeaponShopItemByItem(name).image;
        }
    }

    public GameObject ScopeModel
    {
        get
        {
            // ScopeModelPath must not be null, because its Length is read before the cache check.
            if (ScopeModelPath.Length > 0 && _scopeModel == null)
            {
                _scopeModel = Resources.Load(ScopeModelPath) as GameObject;
            }
            return _scopeModel;
        }
    }
    public GameObject Model
    {
        get
        {
            // The prefab is loaded once and cached; InstantiateModel clones it, so this load must
            // succeed before a model can be created.
            if (_model == null && ModelPath != null && ModelPath.Length > 0)
            {
                _model = Resources.Load(ModelPath) as GameObject;
            }
            return _model;
        }
    }

    // -------------------------------------------------------------------------------

    protected static CountdownTimer _damageBooster = null;

    public Human Owner
    {
        get { return _owner; }
    }

    public Player OwnerAsPlayer
    {
        get { return _ownerAsPlayer; }
    }

    public void SetOwner(GameObject root)
    {
        _owner = root.GetComponent<Human>();
        // Null when the owner is not a Player.
        _ownerAsPlayer = _owner as Player;
        _ownerAnimation = root.GetComponent<HumanAnimation>();
    }

    // -------------------------------------------------------------------------------
    // Instantiate 3D model from resource path
    public virtual GameObject InstantiateModel()
    {
        GameObject weaponModel = Object.Instantiate(Model) as GameObject;
        // Exchange shaders/materials if requested
        foreach (Renderer renderer in weaponModel.GetComponentsInChildren<Renderer>())
        {
            // Reading renderer.material gives each renderer its own material copy, so these
            // texture overrides leave the shared asset unchanged.
            if (ModelTexturePath != null && ModelTexturePath.Length > 0)
            {
                renderer.material.SetTexture("_MainTex", Resources.Load(ModelTexturePath) as Texture2D);
            }
            if (ModelTextureNormalMapPath != null && ModelTextureNormalMapPath.Length > 0)
            {
                renderer.material.SetTexture("_BumpMap", Resources.Load(ModelTextureNormalMapPath) as Texture2D);
            }
        }
        return weaponModel;
    }

    // -------------------------------------------------------------------------------

    public virtual bool IsMelee()
    {
        return false;
    }
	public virtual bool IsExplosive() 
	{
		return false;
	}
    // -------------------------------------------------------------------------------

    static public bool IsDamageBoosted
    {
        get { return _damageBooster != null ? _damageBooster.IsRunning() : false ; }
    }

    // -------------------------------------------------------------------------------

    public static void OnDamageBoost(float time)
    {
        // A new boost replaces any running one instead of adding to it; e.g. a 10 s boost started
        // 3 s into a 5 s boost ends 10 s later.
        _damageBooster = new CountdownTimer(time);
    }

    // -------------------------------------------------------------------------------

    protected override void Start()
    {
        base.Start();
    }

    // -------------------------------------------------------------------------------

    public virtual void OnDraw()
    {
    }

    // -------------------------------------------------------------------------------

    public virtual void OnHide()
    {
    }

    // -------------------------------------------------------------------------------

    public virtual void SetupModel(GameObject model1, GameObject model2)
    {
    }

    // -------------------------------------------------------------------------------

    public virtual void OnReloadBegins()
    {
    }

    // -------------------------------------------------------------------------------

    public virtual void OnReloadCycle()
    {
    }

    // -------------------------------------------------------------------------------

    public virtual void OnReloadCompleted()
    {
    }

    // -------------------------------------------------------------------------------

    public virtual void ResetAnimations()
    {
    }

    // -------------------------------------------------------------------------------

    public virtual int GetMaxAmmo()
    {
        // The defaults describe a weapon without ammo: -1 in reserve and a one-round clip.
        return -1;
    }
    // -------------------------------------------------------------------------------

    public virtual int GetAmmoInBackpack()
    {
        return -1;
    }

    // -------------------------------------------------------------------------------

    public virtual void AddTotalAmmo(int ammo)
    {
    }

    // -------------------------------------------------------------------------------

    public virtual int GetAmmoInClip()
    {
        return 1;
    }

    // -------------------------------------------------------------------------------

    public virtual int GetAmmoClipSize()
    {
        return 1;
    }

    // -------------------------------------------------------------------------------

    // -------------------------------------------------------------------------------

    public virtual void AddAmmo(int ammo)
    {
    }

    // -------------------------------------------------------------------------------

    public virtual float GetSpreadAngle()
    {
        return 1.0f;
    }

    // -------------------------------------------------------------------------------

    public virtual float GetRateOfFire()
    {
        return 1.0f;
    }

    // -------------------------------------------------------------------------------

    public virtual float GetTimeToNextShot()
    {
        return 0.0f;
    }

    // -------------------------------------------------------------------------------
    public virtual float GetExplosionRadius()
    {
        return 0.0f;
    }

    // -------------------------------------------------------------------------------
    public virtual bool IsShooting()
    {
        return false;
    }

    public override GameObject CreateHudIcon()
    {
        // HudIconTexture must be loaded, because its pixel size is converted to GUI units to size
        // the sprite.
        GameObject icon = Object.Instantiate(Zenmetor.AssetBundles.AssetBundles.Load("Assets/Prefabs/Hud/WeaponScrollItem.prefab")) as GameObject;
        icon.GetComponentInChildren<UISingleSprite>().SetTexture(HudIconTexture);
        icon.GetComponentInChildren<UISingleSprite>().SetSize(GUIUtils.Pixels2GUIUnits(HudIconTexture.width), GUIUtils.Pixels2GUIUnits(HudIconTexture.height));
        return icon;
    }
	
	
	/// <summary>
	/// These downcast helpers return null unless a subclass overrides them to return itself.
	/// </summary>
	public virtual MeleeWeapon IsMeleeWeapon() {
		return null;
	}
	public virtual Firearm IsFirearm() {
		return null;
	}
	public virtual Launcher IsLauncher() {
		return null;
	}
	
	public bool IsAmmoEmpty() {
		// True only when both reserve and clip are 0; with the default counts the reserve is -1,
		// so this is false.
		return GetAmmoInBackpack() == 0 && GetTotalAmmo() == 0;
	}
	
	public int GetTotalAmmo() {
		// With the defaults this is -1 + 1 = 0; e.g. 90 in reserve and 30 in the clip give 120.
		return GetAmmoInBackpack() + GetAmmoInClip();
	} 
	
	public int GetTotalAmmoMax() {
		return GetMaxAmmo() + GetAmmoClipSize();
	}
	 
	public float GetAmmoLeftPercent(){
		// E.g. 120 rounds against a maximum of 180 in reserve plus a 30-round clip gives 120 / 210
		// * 100, about 57.1.
		return (float)GetTotalAmmo() / (float)GetTotalAmmoMax() * 100.0f;
	}
}
