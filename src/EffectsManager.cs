/*
 * Central effects singleton that turns hit, shot, explosion and death events into particles,
 * projected blood splashes, decals and sounds. Public handlers such as OnHit, OnHitEx and
 * OnBulletShot pick an EffectByMaterial preset and fan out to private Emit methods. Those methods
 * cap particle counts through a fixed ring of recent emissions and scale particles by camera
 * distance. Decals come from per-prefab pools filled in Awake and live in a DecalLimit-sized ring
 * that recycles the oldest; flesh and explosion decals are fitted by a coroutine guarded by
 * addDecalExLock. An FPS-driven effects level chooses between full, lite and no variants, and
 * Awake must run before any handler because it builds the pools, history, durations and the static
 * instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EffectsManager : MonoBehaviour {
	/// <summary>
	/// Set at the end of Awake and cleared in OnDestroy; callers reach the effects through it.
	/// </summary>
	public static EffectsManager instance = null;

	/// <summary>
	/// Number of hidden instances created per decal prefab in PrecacheDecals; DrawBloodSplash also
	/// uses it as the cap on simultaneously active blood splashes.
	/// </summary>
	private const int NumDecalsPrecached = 4;
	/// <summary>
	/// Slot count of the emission ring used for rate limiting; EmitSparks also uses it as its spark
	/// cap, and AddDecalEx as its iteration budget.
	/// </summary>
	private const int EmissionHistorySize = 16;

	/// <summary>
	/// Shell emitters per ammo family; the Lite variant is used at Lite effects level and none at
	/// Min.
	/// </summary>
	public GameObject PistolShells;
	public GameObject PistolShellsLite;
	public GameObject ShotgunShells;
	public GameObject ShotgunShellsLite;
	public GameObject RifleShells;
	public GameObject RifleShellsLite;

	/// <summary>
	/// One entry is picked at random per shot; an empty array emits nothing.
	/// </summary>
	public GameObject[] MuzzleFlash;

	public GameObject[] Flash;

	public GameObject Sparks;
	/// <summary>
	/// Spread is the largest tilt in degrees away from the surface normal; each particle's speed is
	/// Velocity plus a random value in [-Bias, Bias], so with the defaults sparks fly at 4 to 6.
	/// </summary>
	public float      SparksSpread = 45.0f;
	public float      SparksVelocity = 5.0f;
	public float      SparksVelocityBias = 1.0f;
	public GameObject SparksLite;

	public GameObject Dust;
	public float      DustSpread = 45.0f;
	public float      DustVelocity = 0.25f;
	public float      DustVelocityBias = 0.05f;

	/// <summary>
	/// A random entry is used per fragment particle; FragmentLite is used at Lite level and
	/// Fragment at Full.
	/// </summary>
	public GameObject[] Fragment;
	public float      FragmentSpread = 45.0f;
	public float      FragmentVelocity = 2.5f;
	public float      FragmentVelocityBias = 0.5f;
	public GameObject[] FragmentLite;

	/// <summary>
	/// Emitter presets picked at random per splatter particle; the blood rate-limit duration comes
	/// from the largest maxEnergy among the BloodSplatter emitters.
	/// </summary>
	public Splatter[] BloodSplatter;
	public Splatter[] GreenGooSplatter;

	/// <summary>
	/// Length of the downward and sideways linecasts in DrawBloodSplash, and the projection range
	/// of flesh decals in OnHitEx.
	/// </summary>
	public float BloodSplashDistance = 10.0f;

	public GameObject BloodSplashPrefab;
	public GameObject Bleedout;
	public GameObject SurfaceGoo;

	/// <summary>
	/// Length of the decals ring allocated in Awake.
	/// </summary>
	public int     DecalLimit = 256;
	/// <summary>
	/// Distance decals are lifted off the surface along its normal; AddDecalEx also expects its
	/// corner rays to hit at exactly this distance when testing flatness.
	/// </summary>
	public float   DecalNormalOffset = 0.01f;
	public GameObject DecalExplosion;
	/// <summary>
	/// World size of explosion scorch decals; AddDecalEx may shrink them down to DecalExplosionSize
	/// / 1.5. The fade time sets the span written into the decal shader's _Time0/_Time1 window.
	/// </summary>
	public float   DecalExplosionSize = 1.5f;
	public float   DecalExplosionFadeTime = 10.0f;
	/// <summary>
	/// These prefabs are spawned with a fixed 180-degree yaw and destroyed after their Lifetime
	/// seconds.
	/// </summary>
	public GameObject HeadshotPrefab;
	public float   HeadshotLifetime = 5.0f;
	public GameObject BodyblowPrefab;
	public float   BodyblowLifetime = 5.0f;
	public GameObject BomberBlowPrefab;
	public float   BomberblowLifetime = 5.0f;
	public GameObject ThrowerExplosionPrefab;
	public float      ThrowerExplosionLifeTime = 5.0f;

	[System.Serializable]
	public class ScaleByDistance {
		public bool  Enabled;
		public float MinDistance;
		public float MinScale = 1.0f;
		public float MaxDistance = 1.0f;
		public float MaxScale = 2.0f;
	}

	/// <summary>
	/// Upper bound on a blood splash projector radius; DrawBloodSplash overwrites it with each
	/// spawned prefab's orthographicSize before it resizes the projector.
	/// </summary>
	private float defaultBloodSplashRadius = 0.5f;

	[System.Serializable]
	public class EffectByMaterial {
		public PhysicMaterial PhysicsMaterial;

		public string[]      HitSound;
		public string[]      ImpactSound;

		public int NumFlashParticles;
		public int NumSparkParticles;
		public int NumDustParticles;
		public int NumFragmentParticles;
		public int NumBloodSplatterParticles;

		/// <summary>
		/// Candidate decal prefabs; each is precached in Awake, and GetRandomCachedPrefab prefers
		/// one whose pool still holds instances.
		/// </summary>
		public GameObject[]   DecalPrefab;

		public bool  DecalRandomOrientation;
		public bool  DecalUseLightProbes;
		public float DecalSize = 0.1f;
	}

	[System.Serializable]
	public class Splatter {
		public GameObject Emitter;
		public float      TextureRotation;
		public float      NormalVelocity = 1.0f;
		public float      TangentialVelocity = 1.0f;
	}

	public ScaleByDistance scaleByDistance;
	public EffectByMaterial[] effectByMaterial;
	/// <summary>
	/// Set in Awake to the last preset in effectByMaterial that has blood particles, or null if
	/// none has them; used for flesh decals and for characters whose material matches no preset.
	/// </summary>
	private EffectByMaterial  FleshEffect;

	/// <summary>
	/// Parent of spawned blood splash projectors; IsBloodSplashAllowed scans its children.
	/// </summary>
	private Transform bloodSplashGroup;
	/// <summary>
	/// Parent of hidden pooled decals. decalsCache maps each prefab to its stack of idle instances;
	/// GetDecal pops from it and ReuseDecal pushes back.
	/// </summary>
	private Transform decalsCasheGroup;
	private Dictionary<GameObject, List<GameObject>> decalsCache = new Dictionary<GameObject, List<GameObject>>();

	/// <summary>
	/// Invoked by AddDecalEx with the placed decal, for example to set shader parameters.
	/// </summary>
	private delegate void AddDecalCallback(GameObject decal);

	/// <summary>
	/// Ring slot. The prefab is kept so that a recycled instance returns to the right pool, and
	/// exclusive and scale feed the overlap test in IsExclusive.
	/// </summary>
	private struct Decal {
		public GameObject prefab;
		public GameObject gameObject;
		public bool exclusive;
		public float scale;
	}

	/// <summary>
	/// Ring buffer of live decals. nextDecalIndex is the slot written next and wraps to 0 at
	/// DecalLimit, so the oldest decal is recycled first. addDecalExLock is true while an
	/// AddDecalEx coroutine runs and blocks starting another.
	/// </summary>
	private Decal[] decals;
	private int     nextDecalIndex;
	private bool    addDecalExLock = false;

	/// <summary>
	/// Record of one emission for rate limiting: its type, where it happened, how many particles it
	/// emitted and when.
	/// </summary>
	private struct Emission {
		public enum Type {
			Null,
			Spark,
			Fragment,
			Dust,
			Blood,

			/// <summary>
			/// Not an emission type; its value is the number of types and gives the length of
			/// _durationByType.
			/// </summary>
			SizeOf,
		}

		public Type type;
		public Vector3 position;
		public int quantity;
		public float timestamp;
	}
	
	/// <summary>
	/// Fixed-size history scanned linearly by CheckEmissionQuantity and AddToHistory.
	/// _durationByType holds how long an emission of each type keeps counting, taken from the
	/// longest particle lifetime of its emitters.
	/// </summary>
	private Emission[] _emissionHistory = new Emission[EmissionHistorySize];
	private float[] _durationByType = new float[(int)Emission.Type.SizeOf];

	/// <summary>
	/// Ordered so that Min &lt; Lite &lt; Full. The FPS handlers move between levels, and emitters
	/// choose the full, lite or no prefab from it.
	/// </summary>
	private enum EffectsLevel {
		Min = 0,
		Lite = 1,
		Full = 2,
	}
	private EffectsLevel _effectsLevel = EffectsLevel.Full;

	/// <summary>
	/// Running totals of checked calls and of approved and rejected particles, logged in OnDestroy.
	/// </summary>
	private int _checkedEmissions = 0;
	private int _approvedEmissions = 0;
	private int _rejectedEmissions = 0;

	/// <summary>
	/// Main camera pose cached each Update; OnHitEx uses the position for its decal distance
	/// cutoff.
	/// </summary>
	Vector3	_cameraPos = Vector3.zero;
	Vector3	_cameraDir = Vector3.zero;

	private void Awake() {
		// Sound preloading depends on quality flags; the per-material hit and impact sounds load
		// only when hit sounds are also enabled.
		if ( Singleton.Quality.PrecacheSoundEffects ) {
			SoundManager.PreloadInBackground( "skill_shot" );
			SoundManager.PreloadInBackground( "skill_shot_2" );
		}

		for ( int i = 0; i < effectByMaterial.Length; i++ ) {
			EffectByMaterial e = effectByMaterial[i];
			if ( Singleton.Quality.HitSoundsOnScene && Singleton.Quality.PrecacheSoundEffects ) {
				foreach ( string s in e.HitSound ) {
					SoundManager.Preload( s );
				}
				foreach ( string s in e.ImpactSound ) {
					SoundManager.Preload( s );
				}
			}
			// If several presets have blood particles, the last one wins.
			if ( e.NumBloodSplatterParticles > 0 ) {
				FleshEffect = e;
			}
		}

		bloodSplashGroup = ( new GameObject("_BloodSplash") ).transform;
		bloodSplashGroup.transform.parent = transform;

		decalsCasheGroup = ( new GameObject("_DecalsCache") ).transform;
		decalsCasheGroup.parent = transform;

		// Every ring slot starts empty, so AddDecal skips its recycle step until the ring wraps.
		decals = new Decal[DecalLimit];
		for ( int i = 0; i < DecalLimit; i++ ) {
			decals[i].prefab = null;
			decals[i].gameObject = null;
			decals[i].exclusive = false;
			decals[i].scale = 0.0f;
		}
		// Each decal prefab gets NumDecalsPrecached hidden instances; a prefab listed by several
		// presets gets that many per listing.
		foreach ( EffectByMaterial e in effectByMaterial ) {
			foreach ( GameObject g in e.DecalPrefab ) {
				PrecacheDecals( g );
			}
		}
		if ( DecalExplosion != null ) {
			PrecacheDecals( DecalExplosion );
		}

		// Null entries count as free slots; the timestamp does not matter until a slot is filled.
		for ( int i = 0; i < EmissionHistorySize; i++ ) {
			_emissionHistory[i].type = Emission.Type.Null;
			_emissionHistory[i].position = Vector3.zero;
			_emissionHistory[i].quantity = 0;
			_emissionHistory[i].timestamp = Time.time;
		}
		// Durations are read from emitter maxEnergy once here, so later emitter changes do not
		// affect rate limiting.
		_durationByType[(int)Emission.Type.Null] = 0.0f;
		_durationByType[(int)Emission.Type.Blood] = GetDurationByType( Emission.Type.Blood );
		_durationByType[(int)Emission.Type.Dust] = GetDurationByType( Emission.Type.Dust );
		_durationByType[(int)Emission.Type.Fragment] = GetDurationByType( Emission.Type.Fragment );
		_durationByType[(int)Emission.Type.Spark] = GetDurationByType( Emission.Type.Spark );

		// These subscriptions are removed in OnDestroy.
		Singleton.GameEvents.OnFPSDecreased += OnFPSDecreased;
		Singleton.GameEvents.OnFPSIncreased += OnFPSIncreased;

		instance = this;
	}

	private void OnDestroy() {
		Debug.Log( "EffectsManager checked emissions:" + _checkedEmissions + " approved: " + _approvedEmissions + " rejected: " + _rejectedEmissions );

		if ( Singleton.Exists() ) {
			Singleton.GameEvents.OnFPSDecreased -= OnFPSDecreased;
		}
		if ( Singleton.Exists() ) {
			Singleton.GameEvents.OnFPSIncreased -= OnFPSIncreased;
		}
		StopCoroutine( "AddDecalEx" );

		instance = null;
	}

	private void	Update() {
		// When there is no main camera the last known pose is kept.
		if ( Scene.MainCamera != null ) {
			_cameraPos = Scene.MainCamera.transform.position;
			_cameraDir = Scene.MainCamera.transform.forward;
		}
	}

	/// <summary>
	/// Returns the longest maxEnergy among the emitters of a type, or 0 when its emitter is unset;
	/// Null returns 0. For example, blood emitters with maxEnergy 0.8 and 1.2 give 1.2.
	/// </summary>
	private float GetDurationByType( Emission.Type type ) {
		float duration = 0.0f;
		switch ( type ) {
			case Emission.Type.Blood:
				foreach ( Splatter s in BloodSplatter ) {
					duration = Mathf.Max( duration, s.Emitter.particleEmitter.maxEnergy );
				}
				break;
			case Emission.Type.Dust:
				duration = (Dust != null) ? Dust.particleEmitter.maxEnergy : 0.0f;
				break;
			case Emission.Type.Fragment:
				foreach ( GameObject e in Fragment ) {
					duration = Mathf.Max( duration, e.particleEmitter.maxEnergy );
				}
				break;
			case Emission.Type.Spark:
				duration = (Sparks != null) ? Sparks.particleEmitter.maxEnergy : 0.0f;
				break;
		}
		return duration;
	}

	/// <summary>
	/// Writes into the first slot that is empty or whose emission has outlived its type's duration.
	/// When every slot is still live the emission is not recorded, so it will not count against
	/// later checks. Zero or negative quantities are never stored.
	/// </summary>
	private void AddToHistory( Emission.Type type, Vector3 position, int quantity ) {
		if ( quantity <= 0 ) {
			return;
		}

		int slot = -1;
		for ( int i = 0; i < EmissionHistorySize; i++ ) {
			if ( _emissionHistory[i].type == Emission.Type.Null || ((Time.time - _emissionHistory[i].timestamp) > _durationByType[(int)_emissionHistory[i].type]) ) {
				slot = i;
				break;
			}
		}

		if ( slot >= 0 ) {
			_emissionHistory[slot].type = type;
			_emissionHistory[slot].position = position;
			_emissionHistory[slot].quantity = quantity;
			_emissionHistory[slot].timestamp = Time.time;
		}
	}

	/// <summary>
	/// Sums the quantities of live history entries of the same type within sphereRadius of
	/// position, and returns how many of the requested particles still fit under maxQuantity. For
	/// example, maxQuantity 8 with two live nearby blood entries of 3 leaves 2, so a request for 3
	/// returns 2 and counts 1 rejected. It records nothing; callers pass the returned count to
	/// AddToHistory.
	/// </summary>
	private int CheckEmissionQuantity( Emission.Type type, Vector3 position, int quantity, float sphereRadius, int maxQuantity ) {
		_checkedEmissions++;

		float duration = _durationByType[(int)type];

		float sphereRadiusSqr = sphereRadius * sphereRadius;

		int numUsedParticles = 0;
		for ( int i = 0; i < EmissionHistorySize; i++ ) {
			// Only live entries of the queried type count; Null entries never match.
			if ( _emissionHistory[i].type == type && (Time.time - _emissionHistory[i].timestamp) < duration ) {
				if ( (position - _emissionHistory[i].position).sqrMagnitude < sphereRadiusSqr ) {
					numUsedParticles += _emissionHistory[i].quantity;
				}
			}
		}

		// Clamped at zero so that an over-full area yields no particles instead of a negative
		// count.
		int numAllowedParticles = maxQuantity - numUsedParticles;
		numAllowedParticles = ( numAllowedParticles < 0 ) ? 0 : numAllowedParticles;

		if ( numAllowedParticles < quantity ) {
			_approvedEmissions += numAllowedParticles;
			_rejectedEmissions += ( quantity - numAllowedParticles );
			return numAllowedParticles;
		} else {
			_approvedEmissions += quantity;
			return quantity;
		}
	}

	/// <summary>
	/// Drops to Min below MinEffectsFPS and to Lite below LiteEffectsFPS; otherwise the level is
	/// left unchanged.
	/// </summary>
	private void OnFPSDecreased( int fps ) {
		if ( fps < Const.MinEffectsFPS ) {
			_effectsLevel = EffectsLevel.Min;
		} else if ( fps < Const.LiteEffectsFPS ) {
			_effectsLevel = EffectsLevel.Lite;
		}
	}

	/// <summary>
	/// Sets Full above FullEffectsFPS, otherwise Lite above LiteEffectsFPS; at or below
	/// LiteEffectsFPS the level is unchanged.
	/// </summary>
	private void OnFPSIncreased( int fps ) {
		if ( fps > Const.FullEffectsFPS ) {
			_effectsLevel = EffectsLevel.Full;
		} else if ( fps > Const.LiteEffectsFPS  ) {
			_effectsLevel = EffectsLevel.Lite;
		}
	}

	/// <summary>
	/// Returns normal tilted by a random angle in [-angle, angle] degrees. The tilt axis comes from
	/// spinning a permuted copy of normal (components y, z, x) around normal by a random
	/// whole-degree angle. With angle 0 the normal comes back unchanged, which explosion decals
	/// rely on.
	/// </summary>
	private Vector3 Spread( Vector3 normal, float angle ) {
		Vector3 axis1 = new Vector3( normal.y, normal.z, normal.x );
		Vector3 axis2;
 
		// The integer Random.Range excludes its upper bound, so the spin is -180 to 179 degrees.
		Quaternion rotation1 = Quaternion.AngleAxis( Random.Range( -180, 180 ), normal );
		Matrix4x4 matrix1 = Matrix4x4.TRS( Vector3.zero, rotation1, Vector3.one );
		axis2 = matrix1.MultiplyVector( axis1 );
		Quaternion rotation2 = Quaternion.AngleAxis( Random.Range( -angle, angle ), axis2 );
		Matrix4x4 matrix2 = Matrix4x4.TRS( Vector3.zero, rotation2, Vector3.one );
		return matrix2.MultiplyVector( normal );
	}

	/// <summary>
	/// Interpolates between MinScale and MaxScale by camera distance, and returns 1 when disabled.
	/// With the defaults (distance 0 to 1, scale 1 to 2), a point 0.5 away scales by 1.5 and
	/// anything 1 or farther by 2. Scene.MainCamera is needed when enabled; position is passed by
	/// ref but not changed.
	/// </summary>
	private float GetParticleScale( ref Vector3 position ) {
		float scale = 1.0f;
		if ( scaleByDistance.Enabled ) {
			float distance = (Scene.MainCamera.transform.position - position).magnitude;
			float lerp = (distance - scaleByDistance.MinDistance) / (scaleByDistance.MaxDistance - scaleByDistance.MinDistance);
			lerp = Mathf.Clamp( lerp, 0.0f, 1.0f );
			scale = scaleByDistance.MinScale * (1.0f - lerp) + scaleByDistance.MaxScale * lerp;
		}
		return scale;
	}

	/// <summary>
	/// Picks the shell emitter for the ammo family at the current level; at Min, or for ammo types
	/// not listed, no shell is emitted. normal is used as the particle velocity.
	/// </summary>
	private void EmitShell( Vector3 position, Vector3 normal, Weapon.AmmoType type ) {
		GameObject shells = null;
		switch ( type ) {
			case Weapon.AmmoType.PistolCartridge:
			case Weapon.AmmoType.SMGCartridge:
				shells = ( _effectsLevel == EffectsLevel.Full ) ? PistolShells : ( _effectsLevel == EffectsLevel.Lite ) ? PistolShellsLite : null;
				break;
			case Weapon.AmmoType.ShotgunShell:
				shells = ( _effectsLevel == EffectsLevel.Full ) ? ShotgunShells : ( _effectsLevel == EffectsLevel.Lite ) ? ShotgunShellsLite : null;
				break;
			case Weapon.AmmoType.AssaultRifleCartridge:
			case Weapon.AmmoType.SniperRifleCartridge:
			case Weapon.AmmoType.MGCartridge:
				shells = ( _effectsLevel == EffectsLevel.Full ) ? RifleShells : ( _effectsLevel == EffectsLevel.Lite ) ? RifleShellsLite : null;
				break;
		}
		if ( shells != null ) {
			float scale = GetParticleScale( ref position );
			shells.particleEmitter.Emit( position, normal,
				Random.Range( shells.particleEmitter.minSize, shells.particleEmitter.maxSize) * scale,
				Random.Range( shells.particleEmitter.minEnergy, shells.particleEmitter.maxEnergy),
				Color.white, 0.0f, 0.0f );
		}
	}

	/// <summary>
	/// Emits one particle from a random muzzle flash emitter, with a small velocity along normal
	/// and a random rotation; it does not check the effects level.
	/// </summary>
	private void EmitMuzzleFlash( Vector3 position, Vector3 normal ) {
		GameObject muzzleFlash = null;
		if ( MuzzleFlash.Length > 0 ) {
			muzzleFlash = MuzzleFlash[Random.Range( 0, MuzzleFlash.Length )];
		}
		if ( muzzleFlash != null ) {
			float scale = GetParticleScale( ref position );
			muzzleFlash.particleEmitter.Emit( position, 0.1f * normal,
				Random.Range( muzzleFlash.particleEmitter.minSize, muzzleFlash.particleEmitter.maxSize) * scale,
				Random.Range( muzzleFlash.particleEmitter.minEnergy, muzzleFlash.particleEmitter.maxEnergy),
				Color.white, Random.Range( -180.0f, 180.0f ), 0.0f );
		}
	}

	/// <summary>
	/// Like the muzzle flash but with the full normal as velocity; it emits a single particle
	/// whenever the preset's flash count is above zero.
	/// </summary>
	private void EmitFlash( Vector3 position, Vector3 normal ) {
		GameObject flash = null;
		if ( Flash.Length > 0 ) {
			flash = Flash[Random.Range( 0, Flash.Length )];
		}
		if ( flash != null ) {
			float scale = GetParticleScale( ref position );
			flash.particleEmitter.Emit( position, normal,
				Random.Range( flash.particleEmitter.minSize, flash.particleEmitter.maxSize) * scale,
				Random.Range( flash.particleEmitter.minEnergy, flash.particleEmitter.maxEnergy),
				Color.white, Random.Range( -180.0f, 180.0f ), 0.0f );
		}
	}

	/// <summary>
	/// Nothing is emitted or recorded at Min level. The request is capped at EmissionHistorySize
	/// sparks within 0.25 of recent live spark emissions, and each spark gets its own spread
	/// direction and speed.
	/// </summary>
	private void EmitSparks( Vector3 position, Vector3 normal, int numSparks ) {
		GameObject sparks = ( _effectsLevel == EffectsLevel.Full ) ? Sparks : ( _effectsLevel == EffectsLevel.Lite ) ? SparksLite : null;
		if ( sparks != null ) {
			numSparks = CheckEmissionQuantity( Emission.Type.Spark, position, numSparks, 0.25f, EmissionHistorySize );
			float scale = GetParticleScale( ref position );
			for ( int i = 0; i < numSparks; i++ ) {
				Vector3 velocity = Spread( normal, SparksSpread ) * ( SparksVelocity + Random.Range( -SparksVelocityBias, SparksVelocityBias ) );
				sparks.particleEmitter.Emit( position, velocity,
					Random.Range( sparks.particleEmitter.minSize, sparks.particleEmitter.maxSize) * scale,
					Random.Range( sparks.particleEmitter.minEnergy, sparks.particleEmitter.maxEnergy),
					Color.white, 0.0f, 0.0f );
			}
			AddToHistory( Emission.Type.Spark, position, numSparks );
		}
	}

	/// <summary>
	/// Dust does not check the effects level and is limited to 7 particles within 0.5. Each
	/// particle also gets a random rotation and an angular velocity within the emitter's
	/// rndAngularVelocity.
	/// </summary>
	private void EmitDust( Vector3 position, Vector3 normal, int numParticles ) {
		if ( Dust != null ) {
			numParticles = CheckEmissionQuantity( Emission.Type.Dust, position, numParticles, 0.5f, 7 );
			float scale = GetParticleScale( ref position );
			for ( int i = 0; i < numParticles; i++ ) {
				Vector3 velocity = Spread( normal, DustSpread ) * ( DustVelocity + Random.Range( -DustVelocityBias, DustVelocityBias ) );
				Dust.particleEmitter.Emit( position, velocity,
					Random.Range( Dust.particleEmitter.minSize, Dust.particleEmitter.maxSize) * scale,
					Random.Range( Dust.particleEmitter.minEnergy, Dust.particleEmitter.maxEnergy),
					Color.white,
					Random.Range( -180.0f, 180.0f ),
					Random.Range( -Dust.particleEmitter.rndAngularVelocity, Dust.particleEmitter.rndAngularVelocity ) );
			}
			AddToHistory( Emission.Type.Dust, position, numParticles );
		}
	}

	/// <summary>
	/// Capped at 10 fragments within 0.25. At Min level no prefab is chosen, but the approved count
	/// is still recorded in the history.
	/// </summary>
	private void EmitFragments( Vector3 position, Vector3 normal, int numParticles ) {
		numParticles = CheckEmissionQuantity( Emission.Type.Fragment, position, numParticles, 0.25f, 10 );
		float scale = GetParticleScale( ref position );
		for ( int i = 0; i < numParticles; i++ ) {
			GameObject fragment = null;
			if ( _effectsLevel == EffectsLevel.Lite ) {
				if ( FragmentLite.Length > 0 ) {
					fragment = FragmentLite[Random.Range( 0, FragmentLite.Length )];
				}
			} else if ( _effectsLevel == EffectsLevel.Full ) {
				if ( Fragment.Length > 0 ) {
					fragment = Fragment[Random.Range( 0, Fragment.Length )];
				}
			}
			if ( fragment != null ) {
				fragment.particleEmitter.Emit( position, Spread( normal, FragmentSpread ) * ( FragmentVelocity + Random.Range( -FragmentVelocityBias, FragmentVelocityBias ) ),
					Random.Range( fragment.particleEmitter.minSize, fragment.particleEmitter.maxSize) * scale,
					Random.Range( fragment.particleEmitter.minEnergy, fragment.particleEmitter.maxEnergy),
					Color.white,
					Random.Range( -180.0f, 180.0f ),
					0.0f );
			}
		}
		AddToHistory( Emission.Type.Fragment, position, numParticles );
	}

	/// <summary>
	/// Fans particles around the camera's view axis. angle starts at minRotationAngle and grows by
	/// a random step below da for each particle; with 75 to 285 and 3 particles, da is 52.5, so
	/// angles run 75, then up to 127.5, then up to 180. Velocity points toward the camera plus
	/// camera-right rotated by angle, and the texture is rotated by -angle to follow it.
	/// </summary>
	private void EmitBulletSplatter( ref Splatter[] preset, Vector3 position, int numParticles, float minRotationAngle, float maxRotationAngle ) {
		float scale = GetParticleScale( ref position );
		Vector3 forward = Scene.MainCamera.transform.forward;
		Vector3 right = Scene.MainCamera.transform.right;
		// Dividing by numParticles + 1 keeps the summed random steps below maxRotationAngle.
		float da = ( maxRotationAngle - minRotationAngle ) / ( numParticles + 1 );
		float angle = minRotationAngle;
		for ( int i = 0; i < numParticles; i++ ) {
			Splatter splatter = preset[Random.Range( 0, preset.Length )];
			Quaternion quaternion = Quaternion.AngleAxis( angle, forward );
			Matrix4x4 matrix = Matrix4x4.TRS( Vector3.zero, quaternion, Vector3.one );
			Vector3 velocity = -forward * splatter.NormalVelocity + matrix.MultiplyVector( right ) * splatter.TangentialVelocity;
			splatter.Emitter.particleEmitter.Emit( position, velocity,
				Random.Range( splatter.Emitter.particleEmitter.minSize, splatter.Emitter.particleEmitter.maxSize) * scale,
				Random.Range( splatter.Emitter.particleEmitter.minEnergy, splatter.Emitter.particleEmitter.maxEnergy),
				Color.white, - angle + splatter.TextureRotation, 0.0f );
			angle += Random.Range( 0.0f, da );
		}
	}

	/// <summary>
	/// Projects the hit velocity onto the camera's right/up plane so that splatter streaks follow
	/// the blow's on-screen direction. Every particle shares that direction and varies only in
	/// rotation, by a random offset in [min, max] degrees.
	/// </summary>
	private void EmitMeleeSplatter( ref Splatter[] preset, Vector3 position, Vector3 velocity, int numParticles, float minRotationAngle, float maxRotationAngle ) {
		float scale = GetParticleScale( ref position );
		Vector3 forward = Scene.MainCamera.transform.forward;
		Vector3 right = Scene.MainCamera.transform.right;
		Vector3 up = Scene.MainCamera.transform.up;
		Vector3 v = right * Vector3.Dot( right, velocity ) + up * Vector3.Dot( up, velocity );
		float a = Firearm.GetAngle( v.normalized, up, forward );
		for ( int i = 0; i < numParticles; i++ ) {
			Splatter splatter = preset[Random.Range( 0, preset.Length )];
			float angle = a + Random.Range( minRotationAngle, maxRotationAngle );
			Vector3 particleVelocity = -forward * splatter.NormalVelocity + v.normalized * splatter.TangentialVelocity;
			splatter.Emitter.particleEmitter.Emit( position, particleVelocity,
				Random.Range( splatter.Emitter.particleEmitter.minSize, splatter.Emitter.particleEmitter.maxSize) * scale,
				Random.Range( splatter.Emitter.particleEmitter.minEnergy, splatter.Emitter.particleEmitter.maxEnergy),
				Color.white, angle + splatter.TextureRotation, 0.0f );
		}
	}

	/// <summary>
	/// Bullet blood splatter is capped at 8 particles within 0.175 of recent blood, and its fan
	/// spans 75 to 285 degrees; nothing is emitted or recorded when the cap leaves zero.
	/// </summary>
	private void EmitBulletBloodSplatter( Vector3 position, int numParticles ) {
		if ( BloodSplatter != null && BloodSplatter.Length > 0 ) {
			numParticles = CheckEmissionQuantity( Emission.Type.Blood, position, numParticles, 0.175f, 8 );
			if ( numParticles > 0 ) {
				EmitBulletSplatter( ref BloodSplatter, position, numParticles, 75.0f, 285.0f );
				AddToHistory( Emission.Type.Blood, position, numParticles );
			}
		}
	}

	private void EmitMeleeBloodSplatter( Vector3 position, Vector3 velocity, int numParticles ) {
		if ( BloodSplatter != null && BloodSplatter.Length > 0 ) {
			numParticles = CheckEmissionQuantity( Emission.Type.Blood, position, numParticles, 0.175f, 8 );
			if ( numParticles > 0 ) {
				for ( int i = 0; i < numParticles; i++ ) {
					EmitMeleeSplatter( ref BloodSplatter, position, velocity, numParticles, -105.0f, -75.0f );
					AddToHistory( Emission.Type.Blood, position, numParticles );
					position += velocity.normalized * 0.15f;
				}
			}
		}
	}

	/// <summary>
	/// Goo is neither rate-limited nor recorded, and its fan spans 30 to 330 degrees.
	/// </summary>
	private void EmitGreenGoo( Vector3 position, int numParticles ) {
		if ( GreenGooSplatter != null && GreenGooSplatter.Length > 0 ) {
			EmitBulletSplatter( ref GreenGooSplatter, position, numParticles, 30.0f, 330.0f );
		}
	}

	/// <summary>
	/// Rejects a splash whose sphere intersects any existing splash sphere, that is, when the
	/// centres are closer than the sum of the radii. Cost grows with the number of live splashes,
	/// since the children are collected on each call.
	/// </summary>
	private bool IsBloodSplashAllowed( Vector3 center, float radius ) {
		BloodSplashAttenuation[] splashes = bloodSplashGroup.GetComponentsInChildren<BloodSplashAttenuation>();
		foreach ( BloodSplashAttenuation splash in splashes ) {
			if ( (splash.GetSplashSphereCenter() - center).magnitude < radius + splash.GetSplashSphereRadius() ) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Projects a blood splash onto a nearby obstacle. It is skipped when NumDecalsPrecached
	/// splashes are already active, when no floor lies within BloodSplashDistance below, or when
	/// the floor is within 0.125. It then rotates normal about the camera's right axis from 0 to 85
	/// degrees in 5-degree steps, and places one splash at the first hit whose sphere overlaps no
	/// other splash.
	/// </summary>
	private void DrawBloodSplash( Vector3 position, Vector3 normal ) {
		if ( BloodSplashAttenuation.GetNumActiveSplashes() >= NumDecalsPrecached ) {
			return;
		}

		if ( BloodSplashPrefab != null ) {
			// A miss leaves surfaceDistance at 0, which the next check rejects like a floor that
			// is too close.
			float surfaceDistance = 0.0f;
			RaycastHit hit;
			if ( Physics.Linecast( position, position - Vector3.up * BloodSplashDistance, out hit, Const.LayerMaskObstacles ) ) {
				surfaceDistance = hit.distance;
			}
			if ( surfaceDistance <= 0.125f ) {
				return;
			}

			Vector3 right = Scene.MainCamera.transform.right;
			for ( float angle = 0.0f; angle < 90.0f; angle += 5.0f ) {
				Quaternion quaternion = Quaternion.AngleAxis( angle, right );
				Matrix4x4 matrix = Matrix4x4.TRS( Vector3.zero, quaternion, Vector3.one );
				Vector3 direction = matrix.MultiplyVector( normal );

				if ( Physics.Linecast( position, position + direction * BloodSplashDistance, out hit, Const.LayerMaskObstacles ) ) {
					// The radius is limited by both the floor and wall distances; for example,
					// floor 0.3 and wall 2 with the default 0.5 give 0.3.
					float radius = Mathf.Min( defaultBloodSplashRadius, Mathf.Min( surfaceDistance, hit.distance ) );
					if ( IsBloodSplashAllowed( hit.point, radius ) ) {
						GameObject splash = Instantiate( BloodSplashPrefab ) as GameObject;
						splash.transform.position = position;
						splash.transform.forward = direction;
						splash.transform.parent = bloodSplashGroup.transform;
						// Random spin of -180 to 179 degrees about the projection direction.
						splash.transform.RotateAround( splash.transform.forward, Random.Range( -180, 180 ) );

						Projector projector = splash.GetComponent<Projector>();
						// Reads the new instance's own projector size before shrinking it, so that
						// size bounds the next splash.
						defaultBloodSplashRadius = projector.orthographicSize;
						projector.orthographicSize = radius;

						// The sphere is lifted 0.01 off the wall along its normal and sized to the
						// projector; IsBloodSplashAllowed tests later splashes against it.
						splash.GetComponent<BloodSplashAttenuation>().SetSplashSphere( hit.point + hit.normal * 0.01f, projector.orthographicSize );

						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Spawned with a 180-degree yaw under the blood splash group and destroyed after its
	/// ParticleSystem's startLifetime, so the prefab needs that component.
	/// </summary>
	private void DrawBleedOut( Vector3 position ) {
		if ( Bleedout != null ) {
			GameObject splash = Instantiate( Bleedout, position, new Quaternion( 0.0f, 1.0f, 0.0f, 0.0f ) ) as GameObject;
			splash.transform.parent = bloodSplashGroup;
			Destroy( splash, splash.GetComponent<ParticleSystem>().startLifetime );
		}
	}

	/// <summary>
	/// Returns the spawned goo, parented under a /Goo object, or null when no prefab is set; it is
	/// destroyed after its particle startLifetime.
	/// </summary>
	public GameObject DrawSurfaceGoo( Vector3 position ) {
		if ( SurfaceGoo != null ) {
			GameObject goo = Instantiate( SurfaceGoo, position, new Quaternion( 0.0f, 1.0f, 0.0f, 0.0f ) ) as GameObject;
			Util.SetParent( goo, Util.FindOrCreate( "/Goo" ) );
			Destroy( goo, goo.GetComponent<ParticleSystem>().startLifetime );
			return goo;
		}
		return null;
	}

	/// <summary>
	/// Creates NumDecalsPrecached hidden instances under the cache group; a repeated prefab appends
	/// to its existing list. Every prefab later passed to GetDecal, ReuseDecal or
	/// GetRandomCachedPrefab must have gone through here, because those methods index decalsCache
	/// directly.
	/// </summary>
	private void PrecacheDecals( GameObject prefab ) {
		if ( decalsCache.ContainsKey( prefab ) ) {
			for ( int i = 0; i < NumDecalsPrecached; i++ ) {
				GameObject decal = Instantiate( prefab ) as GameObject;
				decal.renderer.enabled = false;
				decal.transform.parent = decalsCasheGroup;
				decalsCache[prefab].Add( decal );
			}
		} else {
			List<GameObject> decals = new List<GameObject>();
			for ( int i = 0; i < NumDecalsPrecached; i++ ) {
				GameObject decal = Instantiate( prefab ) as GameObject;
				decal.renderer.enabled = false;
				decal.transform.parent = decalsCasheGroup;
				decals.Add( decal );
			}
			decalsCache.Add( prefab, decals );
		}
	}

	/// <summary>
	/// Starts at a random index and walks forward, wrapping around, to the first prefab whose pool
	/// is not empty. If all pools are empty after prefabs.Length steps, it returns the prefab it
	/// stopped on, and GetDecal then instantiates a new one.
	/// </summary>
	private GameObject GetRandomCachedPrefab( ref GameObject[] prefabs ) {
		int i = Random.Range( 0, prefabs.Length );
		int n = prefabs.Length;
		while ( (decalsCache[prefabs[i]].Count == 0) && (n > 0) ) {
			i++;
			i = ( i < prefabs.Length ) ? i : 0;
			n--;
		}
		return prefabs[i];
	}

	/// <summary>
	/// Takes the most recently pooled instance, shows it and detaches it. An empty pool falls back
	/// to a fresh Instantiate, and that instance later joins the pool through ReuseDecal, so pools
	/// can grow beyond NumDecalsPrecached.
	/// </summary>
	private GameObject GetDecal( GameObject prefab ) {
		List<GameObject> cache = decalsCache[prefab];
		int num = cache.Count;
		if ( num > 0 ) {
			GameObject decal = cache[num - 1];
			cache.RemoveAt( num - 1 );
			decal.renderer.enabled = true;
			decal.transform.parent = null;
			return decal;
		} else {
			return Instantiate( prefab ) as GameObject;
		}
	}

	/// <summary>
	/// Hides the instance and returns it to its prefab's pool under the cache group.
	/// </summary>
	private void ReuseDecal( GameObject prefab, GameObject gameObject ) {
		gameObject.transform.parent = decalsCasheGroup;
		gameObject.renderer.enabled = false;
		decalsCache[prefab].Add( gameObject );
	}

	/// <summary>
	/// Places a decal in the next ring slot, first returning that slot's previous decal to its
	/// pool. It builds a frame with local Z along normal, optionally turned to a random in-plane
	/// direction, converts it to a rotation, and parents the decal to parent so that it follows
	/// that object. Returns the placed instance.
	/// </summary>
	private GameObject AddDecal( GameObject parent, Vector3 position, Vector3 normal, float scale, bool randomOrientation, bool useLightProbes, GameObject prefab, bool exclusive ) {
		GameObject decal = null;
		// The caller passes the surface point and the lift is applied here, which is why
		// AddDecalEx removes its own lift first.
		position += normal * DecalNormalOffset;

		if ( decals[nextDecalIndex].gameObject != null ) {
			ReuseDecal( decals[nextDecalIndex].prefab, decals[nextDecalIndex].gameObject );
		}

		decals[nextDecalIndex].prefab = prefab;
		decals[nextDecalIndex].gameObject = GetDecal( prefab );
		decals[nextDecalIndex].gameObject.layer = Const.LayerDecal;
		decals[nextDecalIndex].gameObject.renderer.useLightProbes = useLightProbes;
		if ( useLightProbes ) {
			decals[nextDecalIndex].gameObject.renderer.lightProbeAnchor = Scene.MainCamera.transform;
		}
		decals[nextDecalIndex].exclusive = exclusive;

		Vector3 axis3 = normal;
		// Permuting the components gives a vector that is generally not parallel to normal, so the
		// cross product yields a tangent; axis2 completes the frame.
		Vector3 v = new Vector3( normal.y, normal.z, normal.x );
		Vector3 axis1 = Vector3.Cross( v, normal );
		Vector3 axis2 = Vector3.Cross( normal, axis1 );

		if ( randomOrientation ) {
			// A random mix of the two tangents picks a new axis1 in the surface plane, and axis2
			// is recomputed to stay perpendicular to it.
			axis1 = ( axis1 * Random.Range( -1.0f, 1.0f ) + axis2 * Random.Range( -1.0f, 1.0f ) ).normalized;
			axis2 = Vector3.Cross( normal, axis1 );
		}

		// The columns are the two tangents, the normal and the position (w = 1); only the rotation
		// is taken from this matrix below.
		Vector4 c0 = axis1;	c0.w = 0.0f;
		Vector4 c1 = axis2;	c1.w = 0.0f;
		Vector4 c2 = axis3;	c2.w = 0.0f;
		Vector4 c3 = position;	c3.w = 1.0f;
		Matrix4x4 m = new Matrix4x4();
		m.SetColumn( 0, c0 ); m.SetColumn( 1, c1 );	m.SetColumn( 2, c2 );	m.SetColumn( 3, c3 );
		decals[nextDecalIndex].gameObject.transform.position = position;
		decals[nextDecalIndex].gameObject.transform.rotation = Util.MatrixToQuaternion( m );
		decals[nextDecalIndex].gameObject.transform.localScale = Vector3.one * scale;
		if ( parent != null ) {
			decals[nextDecalIndex].gameObject.transform.parent = parent.transform;
		}
		decals[nextDecalIndex].scale = scale;
		decal = decals[nextDecalIndex].gameObject;

		// Wrapping makes the ring overwrite the oldest decal next; with DecalLimit 256, slot 255
		// is followed by slot 0.
		nextDecalIndex++;
		if ( nextDecalIndex >= DecalLimit ) {
			nextDecalIndex = 0;
		}
		return decal;
	}

	/// <summary>
	/// Returns false when an exclusive live decal lies closer than (scale + its scale) * 0.125; for
	/// example, two size-1.5 decals must be at least 0.375 apart. Non-exclusive decals never block.
	/// </summary>
	private bool IsExclusive( Vector3 position, float scale ) {
		for ( int i = 0; i < DecalLimit; i++ ) {
			if ( decals[i].exclusive && decals[i].gameObject != null ) {
				if ( (decals[i].gameObject.transform.position - position).magnitude < ( scale + decals[i].scale ) * Mathf.Clamp01( 0.25f * 0.5f ) ) {
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Picks the nearest of the RaycastAll hits, which are not sorted by distance. When nothing is
	/// hit, the returned struct has distance +infinity, the sentinel that callers test.
	/// </summary>
	private static RaycastHit RaycastNearest( Vector3 origin, Vector3 dir, float distance, int layerMask ) {
		RaycastHit hit = new RaycastHit();
		hit.distance = float.PositiveInfinity;
		RaycastHit[] hits = Physics.RaycastAll( origin, dir, distance, layerMask );
		if ( hits.Length > 0 ) {
			foreach ( RaycastHit h in hits ) {
				if ( hit.distance > h.distance ) {
					hit = h;
				}
			}
		}
		return hit;
	}

	/// <summary>
	/// Coroutine that fits a flat decal at the nearest obstacle along a spread ray. It holds
	/// addDecalExLock from its start to every exit and waits until end of frame after the first
	/// raycast. It then tests repeatedly whether a square of the current size lies on one plane,
	/// shifting and shrinking it until it fits, the size drops below minSize, or eight attempts
	/// pass. Placed decals are always marked exclusive.
	/// </summary>
	private IEnumerator AddDecalEx( Ray ray, GameObject prefab, float spread, float maxProjectionDistance, float maxSize, float minSize, bool randomOrientation, bool useLightProbes, bool exclusize, AddDecalCallback callback ) {
		addDecalExLock = true;
		ray.direction = Spread( ray.direction, spread );
		RaycastHit hit = RaycastNearest( ray.origin, ray.direction, maxProjectionDistance, Const.LayerMaskObstacles );
		// Gives up when nothing is hit, or when exclusize is set and an exclusive decal already
		// covers the spot at maxSize.
		if ( (hit.distance == float.PositiveInfinity) || ( hit.distance != float.PositiveInfinity && exclusize && !IsExclusive( hit.point, maxSize ) ) ) {
			addDecalExLock = false;
			yield break;
		}
		// The parent is captured before the wait because hit is reused for the corner rays below.
		GameObject parent = hit.collider.gameObject;
		yield return new WaitForEndOfFrame();

		Vector3 NF = hit.normal;
		// The same permuted-normal construction as in AddDecal gives the tangents FR and FU; PN is
		// the hit point lifted by DecalNormalOffset.
		Vector3 FU = new Vector3( NF.y, NF.z, NF.x );
		Vector3 FR = Vector3.Cross( FU, NF );
		FU = Vector3.Cross( NF, FR );
		Vector3 PN = hit.point + NF * DecalNormalOffset;
 
		float DecalSize = maxSize;
		// numYields, starting at 8, ends the loop before numIterations can, so there are at most 8
		// attempts.
		int numIterations = EmissionHistorySize, numYields = 8;
		while ( numIterations > 0 ) {
			bool test = true;
			float HalfDecalsSize = 0.5f * DecalSize;
			Vector3[] offsets = new Vector3[] { FR * HalfDecalsSize + FU * HalfDecalsSize, FR * HalfDecalsSize - FU * HalfDecalsSize, -FR * HalfDecalsSize + FU * HalfDecalsSize, -FR * HalfDecalsSize - FU * HalfDecalsSize };
	
			Vector3[] normals = new Vector3[] { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero };
			float[] distances = new float[4];
			for ( int i = 0; i < 4; i++ ) {
				// Each corner ray starts on the lifted plane and looks back along -NF for 1 unit;
				// a flat surface under the corner returns the same normal at exactly
				// DecalNormalOffset.
				hit = RaycastNearest( PN + offsets[i], -NF, 1.0f, Const.LayerMaskObstacles );
				if ( hit.distance == float.PositiveInfinity ) {
					test = false;
				} else {
					normals[i] = hit.normal;
					distances[i] = hit.distance;
				}
			}
			Vector3 corrector = Vector3.zero;
			for ( int i = 0; i < 4; i++ ) {
				// A corner off the plane (normal or distance off by more than 0.001), including a
				// missed ray with its zero normal, adds its offset to corrector.
				if ( (normals[i] - NF).magnitude > 0.001f || Mathf.Abs( distances[i] - DecalNormalOffset ) > 0.001f ) {
					corrector += offsets[i];
					test = false;
				}
			}
			if ( test ) {
				// The lift is removed because AddDecal applies it again.
				PN -= NF * DecalNormalOffset;
				GameObject decal = AddDecal( parent, PN, NF, DecalSize, randomOrientation, useLightProbes, prefab, true );
				if ( callback != null ) {
					callback( decal );
				}
				break;
			}
			// Moves the centre away from the failing corners by maxSize/16 and shrinks the size by
			// 6.25%; when the failing offsets cancel out, corrector is zero and only the size
			// changes. For explosions (1.5 down to a minSize of 1.0) the sizes tried are 1.5,
			// 1.406, 1.318, 1.236, 1.159, 1.086 and 1.018, after which 0.955 is below 1.0 and the
			// loop ends without a decal.
			PN += corrector.normalized * maxSize * -0.0625f;
			DecalSize *= 1.0f - (0.0625f * 1.0f);
			numIterations--;
			numYields--;
			if ( numYields == 0 || DecalSize < minSize ) {
				break;
			}
		}
		addDecalExLock = false;
	}

	//==============================================================================================
	#region ///// GameEventHandlers ///////////////////////////////////////////////////////////////
	//==============================================================================================

	public void DrawExplosionSpot( Vector3 position, Vector3 projection ) {
		// Ignored while another AddDecalEx is running. Casts straight along projection with no
		// spread, up to its length, and the callback stamps the decal material's _Time0 and _Time1
		// with the current time and that time plus DecalExplosionFadeTime.
		if ( DecalExplosion != null && !addDecalExLock ) {

			AddDecalCallback callback = (GameObject decal) => {
				decal.renderer.material.SetFloat( "_Time0", Time.timeSinceLevelLoad );
				decal.renderer.material.SetFloat( "_Time1", Time.timeSinceLevelLoad + DecalExplosionFadeTime );
			};

			StartCoroutine( AddDecalEx( new Ray( position, projection.normalized ),
				DecalExplosion, 0.0f, projection.magnitude,
				DecalExplosionSize, DecalExplosionSize / 1.5f,
				true, true,
				false,
				callback ) );
		}
	}

	public void DrawHeadshot( Vector3 position ) {
		if ( HeadshotPrefab != null ) {
			GameObject splash = Instantiate( HeadshotPrefab, position, new Quaternion( 0.0f, 1.0f, 0.0f, 0.0f ) ) as GameObject;
			Destroy( splash, HeadshotLifetime );
		}
	}

	public void DrawBodyblow( Vector3 position ) {
		if ( BodyblowPrefab != null ) {
			GameObject splash = Instantiate( BodyblowPrefab, position, new Quaternion( 0.0f, 1.0f, 0.0f, 0.0f ) ) as GameObject;
			Destroy( splash, BodyblowLifetime );
		}
	}

	public void DrawBomberBlow( Vector3 position ) {
		if ( BomberBlowPrefab != null ) {
			GameObject splash = Instantiate( BomberBlowPrefab, position, new Quaternion( 0.0f, 1.0f, 0.0f, 0.0f ) ) as GameObject;
			Destroy( splash, BomberblowLifetime );
		}
	}

	/// <summary>
	/// Emits 3 blood particles, subject to the usual blood cap.
	/// </summary>
	public void DrawBloodSplatter( Vector3 position ) {
		EmitBulletBloodSplatter( position, 3 );
	}

	public void OnRagdollSleep( Vector3 position ) {
		DrawBleedOut( position );
	}

	/// <summary>
	/// A muzzle flash is always emitted, while shells need ShellEffectsOnScene. The shell direction
	/// mixes the shooter's right (weight 0.5 to 0.75), up (0.25 to 0.5) and forward (-0.2 to 0.2),
	/// normalized and scaled to a speed of 3.5 to 4. shooter must not be null.
	/// </summary>
	public void OnBulletShot( Vector3 position, Vector3 normal, GameObject shooter, Weapon.AmmoType ammoType ) {
		EmitMuzzleFlash( position, normal );

		float rx = UnityEngine.Random.Range( 0.25f, 0.5f );
		float ry = UnityEngine.Random.Range( -0.2f, 0.2f );
		Vector3 vel = (shooter.transform.right * (1.0f - rx) + shooter.transform.forward * ry + shooter.transform.up * rx).normalized;
		vel *= UnityEngine.Random.Range( 3.5f, 4.0f );

		if ( Singleton.Quality.ShellEffectsOnScene ) {
			EmitShell( position, vel, ammoType );
		}
	}

	/// <summary>
	/// Plays one random entry, or nothing for an empty array; exclusive selects
	/// SoundManager.PlayExclusive.
	/// </summary>
	private void PlayRandomSound( Vector3 point, ref string[] sounds, bool exclusive ) {
		int num = sounds.Length;
		if ( num > 0 ) {
			if ( exclusive ) {
				SoundManager.PlayExclusive( sounds[Random.Range( 0, num )], point, 5.0f, 25.0f, false );
			} else {
				SoundManager.Play( sounds[Random.Range( 0, num )], point, 5.0f, 25.0f, false );
			}
		}
	}

	/// <summary>
	/// Runs three independent stages: particles and blood unless ricochet, a sound when hit sounds
	/// are enabled, and a decal for non-ricochet bullet hits. The hit-effects quality flag gates
	/// flash, sparks, dust and fragments but not blood.
	/// </summary>
	public void OnHitEx( EffectByMaterial effect, Collider collider, Vector3 point, Vector3 normal, Vector3 vel, bool ricochet, bool isCharacter, DamageInfo info ) {
		if ( !ricochet ) {
			if ( Singleton.Quality.HitEffectsOnScene ) {
				if ( effect.NumFlashParticles > 0 ) {
					EmitFlash( point, normal );
				}

				if ( effect.NumSparkParticles > 0 ) {
					EmitSparks( point, normal, effect.NumSparkParticles );
				}

				if ( effect.NumDustParticles > 0 ) {
					EmitDust( point, normal, effect.NumDustParticles );
				}

				if ( effect.NumFragmentParticles > 0 ) {
					EmitFragments( point, normal, effect.NumFragmentParticles );
				}
			}

			if ( effect.NumBloodSplatterParticles > 0 ) {
				// Melee blood follows the blow's velocity; anything else, including null info,
				// uses the bullet fan.
				if ( info != null && info.type == DamageInfo.Type.Melee ) {
					EmitMeleeBloodSplatter( point, vel, effect.NumBloodSplatterParticles );
				} else {
					EmitBulletBloodSplatter( point, effect.NumBloodSplatterParticles );
				}
			}
		}

		if ( Singleton.Quality.HitSoundsOnScene ) {
			// Bullet hits, and ricochets with squared speed above 1, play the material's hit
			// sound. Melee and laceration hits play the melee weapon's own sound when the source
			// is a Human holding one, and otherwise an exclusive impact sound.
			if ( ( ricochet && vel.sqrMagnitude > 1.0f ) || ( info != null && info.type == DamageInfo.Type.Bullet ) ) {
				PlayRandomSound( point, ref effect.HitSound, false );
			} else if ( info != null ) {
				if ( info.type == DamageInfo.Type.Melee || info.type == DamageInfo.Type.Laceration ) {
					Weapon weapon = ( info.source is Human ) ? ( info.source as Human ).Inventory.Weapon : null;
					if ( weapon != null && weapon is MeleeWeapon ) {
						MeleeWeapon melee = weapon as MeleeWeapon;
						// A melee weapon with no sound set plays nothing, rather than the impact
						// sound.
						if ( melee.HitSound != null && melee.HitSound.Length > 0 ) {
							SoundManager.Play( melee.HitSound, point, 5.0f, 25.0f );
						}
					} else {
						PlayRandomSound( point, ref effect.ImpactSound, true );
					}
				}
			}
		}

		if ( !ricochet && Singleton.Quality.DecalsOnScene && effect.DecalPrefab != null && effect.DecalPrefab.Length > 0 ) {
			if ( info != null && info.type == DamageInfo.Type.Bullet ) {
				// Decals are placed only within DecalLayerCullDistance + 1 of the camera position
				// cached in Update.
				if ( ( _cameraPos - point ).magnitude < Singleton.Quality.DecalLayerCullDistance + 1.0f ) {
					// Flesh hits get an exclusive, fitted decal from FleshEffect, cast along the
					// camera's forward with 5 degrees of spread and sized from DecalSize down to a
					// quarter; it is dropped while another fit is running or below Full level.
					// Other surfaces get an immediate decal parented to the hit collider's object.
					if ( isCharacter || effect.NumBloodSplatterParticles > 0 ) {
						if ( !addDecalExLock && _effectsLevel == EffectsLevel.Full ) {
							StartCoroutine( AddDecalEx( new Ray( point, Scene.MainCamera.transform.forward.normalized ),
								FleshEffect.DecalPrefab[Random.Range( 0, FleshEffect.DecalPrefab.Length )], 5.0f, BloodSplashDistance,
								FleshEffect.DecalSize, FleshEffect.DecalSize / 4.0f,
								FleshEffect.DecalRandomOrientation, FleshEffect.DecalUseLightProbes,
								true, null ) );
						}
					} else {
						AddDecal( collider.gameObject, point, normal, effect.DecalSize, effect.DecalRandomOrientation, effect.DecalUseLightProbes, GetRandomCachedPrefab( ref effect.DecalPrefab ), false );
					}
				}
			}
		}
	}

	/// <summary>
	/// Finds the preset whose physic material has the same static friction, dynamic friction and
	/// bounciness as the collider's, comparing values rather than references; the first match wins.
	/// Characters with no matching preset fall back to FleshEffect, while other unmatched hits and
	/// null colliders produce nothing.
	/// </summary>
	public void OnHit( Collider collider, Vector3 point, Vector3 normal, Vector3 vel, bool ricochet, bool isCharacter, DamageInfo info ) {
		if ( collider != null ) {
			PhysicMaterial material = collider.material;
			for ( int i = 0; i < effectByMaterial.Length; i++ ) {
				EffectByMaterial effect = effectByMaterial[i];
				if ( effect.PhysicsMaterial.staticFriction == material.staticFriction &&
					 effect.PhysicsMaterial.dynamicFriction == material.dynamicFriction &&
					 effect.PhysicsMaterial.bounciness == material.bounciness ) {
					OnHitEx( effect, collider, point, normal, vel, ricochet, isCharacter, info );
					return;
				}
			}
			if ( isCharacter ) {
				OnHitEx( FleshEffect, collider, point, normal, vel, ricochet, isCharacter, info );
			}
		}
	}

	/// <summary>
	/// Spawns the thrower explosion prefab with a 180-degree yaw and destroys it after
	/// ThrowerExplosionLifeTime; no goo particles are emitted here.
	/// </summary>
	public void OnGreenGooHit( Vector3 position ) {
		if ( ThrowerExplosionPrefab != null ) {
			GameObject splash = Instantiate( ThrowerExplosionPrefab, position, new Quaternion( 0.0f, 1.0f, 0.0f, 0.0f ) ) as GameObject;
			Destroy( splash, ThrowerExplosionLifeTime );
		}
	}

	//==============================================================================================
	#endregion //// GameEventHandlers ////////////////////////////////////////////////////////
	//==============================================================================================
}
