/*
 * Extends Character into a humanoid that regenerates health, reloads on its own, throws items,
 * plays a staged reload and respawns after death. Update runs per-frame checks and then
 * base.Update. ChangeState hooks transitions: leaving Reloading late finishes the reload, and
 * entering Dead either destroys the object or resurrects it. Animate picks the animation for the
 * current state, and runs its entry setup when firstRun is true. Reload enters the Reloading
 * state, and Animate then steps through the weapon's reload clips and calls the weapon's reload
 * callbacks.
 */
using System;
using UnityEngine;

public class Human : Character {
	/// <summary>
	/// Squared distance, so enemies closer than 30 units count as a danger.
	/// </summary>
	private const float MinSqrDistanceToBeInDanger = 900f;
	private const float RotationAngularSpeed = 360f;

	public float baseSpeed = 4f;
	public float meleeRecoveryDuration = 0.6f;
	public float meleeRecoveryMinSpeedMod = 0.4f;
	public float minHealthPercent = 0;
	public float regenerationPerSecond = 0.01f;
	public bool isEvil = false;
	public float meleeAttackDistance = 1.5f;
	public float attractiveness = 1f;
	/// <summary>
	/// Starts as a no-op delegate so OnHurt can invoke it without a null check.
	/// </summary>
	public System.Action<DamageInfo> OnHurtExternal = a => { };

	[NonSerialized]
	public float lastDamageTime = 0;
	protected HumanAnimation _humanAnimation;
	protected HumanInventory inventory;
	protected bool wantToShoot;
	protected bool isInDanger;
	protected bool isShooting;
	protected Vector3 shootingTo;
	protected GameObject shootingToObject;
	private NavMeshAgent agent;
	protected float lastMeleeDamageTime = 0;
	
	private float _reloadingSpeed = 1;
	public GameObject ObjectToThrow;
	public Consumable ConsumableToThrow;
	private string[] _reloadingSequence;
	private int _reloadingPhase = 0;
	/// <summary>
	/// Set when a reload is asked for before the shooting animation ends; Update calls Reload every
	/// frame while it is set.
	/// </summary>
	private bool _delayedReload = false;

	public HumanInventory Inventory
	{
		get
		{
			// Looked up lazily on first access and cached.
			if (!inventory)
				inventory = GetComponent<HumanInventory>();
			return inventory;
		}
	}

	public bool WantToShoot
	{
		get
		{
			return wantToShoot;
		}
	}
	public bool IsInDanger
	{
		get
		{
			return isInDanger;
		}
	}
	public bool IsShooting
	{
		get
		{
			return isShooting;
		}
	}
	public bool IsReloading
	{
		get
		{
			return state == State.Reloading;
		}
	}
	public Vector3 ShootingTo
	{
		get
		{
			return shootingTo;
		}
	}
	public GameObject ShootingToObject
	{
		get
		{
			return shootingToObject;
		}
	}
	public float LastMeleeDamageTime
	{
		get
		{
			return lastMeleeDamageTime;
		}
	}


	protected override void Awake()
	{
		base.Awake();
		LogTo("Char.Human");
		_humanAnimation = GetComponent<HumanAnimation>();
		// The NavMeshAgent lives on a child object; Update pins that child back to the local
		// origin each frame so it stays on the character.
		var nagObject = new GameObject("Navigation");
		nagObject.transform.parent = transform;
		nagObject.transform.localPosition = Vector3.zero;

		agent = nagObject.AddComponent<NavMeshAgent>();
		agent.radius = characterController.radius + navigationRadiusIncrement;
		agent.height = characterController.height;
		agent.obstacleAvoidanceType = ObstacleAvoidanceType.LowQualityObstacleAvoidance;
	}

	protected override void Start()
	{
		// The state is set before base.Start runs.
		ChangeState(Character.State.Moving);
		base.Start();
	}

	protected override void Update()
	{
		// Movement cancel on dying
		if (state == State.Dying || state == State.Dead)
			speed = 0;

		// Delayed reload
		if (
			(state == State.Moving && Inventory.Weapon && Inventory.Weapon.GetAmmoInClip() == 0) ||
			_delayedReload
		) Reload();

		// Regeneration of health
		if (state == State.Moving && health < healthTotal)
			health = Mathf.Min(healthTotal, health + healthTotal * Time.deltaTime * regenerationPerSecond);

		// While throwing, the character turns toward a point 100 units along the main camera's
		// forward direction.
		if (state == State.Throwing)
			RotateTo(Scene.MainCamera.transform.position + Scene.MainCamera.transform.forward * 100, RotationAngularSpeed);

		agent.transform.localPosition = Vector3.zero;

		// The danger scan goes through Util.DoRarely instead of running on every frame.
		if (Util.DoRarely(this, "human_dangers", 0.5f))
		{
			UpdateDangers();
		}

		base.Update();
	}

	/// <summary>
	/// Clears the flag first, so any non-Player always reports no danger.
	/// </summary>
	private void UpdateDangers()
	{
		isInDanger = false;
		if (!(this is Player))
			return;
		foreach (var enemy in Scene.AttackingEnemies)
		{
			var sqrDist = (enemy.transform.position - transform.position).sqrMagnitude;
			if (sqrDist < MinSqrDistanceToBeInDanger)
			{
				isInDanger = true;
				break;
			}
		}
	}

	protected override void ChangeState(Character.State newState, Character.State nextState_, float nextStateDelay_)
	{
		// Checks the outgoing state: leaving Reloading past 90% progress counts as a finished
		// reload, while an earlier exit skips OnReloadCompleted.
		if(state == State.Reloading && stateProgress > 0.9f)
			Inventory.Weapon.OnReloadCompleted();

		if (state == State.Appearing && this is Player)
			Scene.Camera.SetEffect(PostEffectManager.PostEffect.Normal);

		// Death is recorded by the base first, and then the mission decides between destroying the
		// object and resurrecting it. On resurrection health is refilled, Appearing is entered
		// with Moving to follow, and an explosion damages nearby characters that are not Human.
		if (newState == State.Dead)
		{
			base.ChangeState(newState, nextState_, nextStateDelay_);

			if(Scene.Mission && !Scene.Mission.ShouldResurrect(gameObject))
			{
				Destroy(gameObject);
				return;
			}

			speed = 0;
			health = healthTotal;
			ChangeState(State.Appearing, State.Moving, 0);
			Util.ExplosionDealsDamage(3000, 0f, 0.1f, Center(), 10, this, null, 150, c => !(c is Human));
		}
		else
			base.ChangeState(newState, nextState_, nextStateDelay_);
	}

	protected override void proceedToNextState()
	{
		base.proceedToNextState();
	}

	public bool IsReadyToThrow()
	{
		return state == State.Moving || state == State.Pain;
	}

	/// <summary>
	/// The objects are stored even when the state does not allow a throw; only Moving or Pain
	/// starts Throwing.
	/// </summary>
	public void Throw(GameObject objectToThrow, Consumable consumableToThrow)
	{
		ObjectToThrow = objectToThrow;
		ConsumableToThrow = consumableToThrow;
		if (state == State.Moving || state == State.Pain)
			ChangeState(State.Throwing, State.Moving, 0f);
	}

	public void Reload()
	{
		if (state != State.Moving && state != State.Pain)
			return;
		
		// A full clip needs no reload.
		if (Inventory.Weapon.GetAmmoInClip() == Inventory.Weapon.GetAmmoClipSize())
			return;

		// A max ammo of -1 allows a reload regardless of backpack ammo.
		if (Inventory.Weapon.GetMaxAmmo() == -1 || Inventory.Weapon.GetAmmoInBackpack() > 0)
		{
			if (_humanAnimation.IsShootingAnimationCompleted)
			{
				Inventory.Weapon.OnReloadBegins();
				// The next state is the current one, so the character returns to Moving or Pain
				// after reloading.
				ChangeState(State.Reloading, state, 0);
				_delayedReload = false;
			}
			else
				_delayedReload = true;
		}
	}

	public override bool CanBeHurt()
	{
		// The character cannot be hurt during the Appearing (stand-up) state.
		return (state != State.Appearing) && base.CanBeHurt();
	}

	protected override void OnHurt(DamageInfo info)
	{
		lastDamageTime = Time.time;
		OnHurtExternal(info);
		if (info.type == DamageInfo.Type.Melee)
			lastMeleeDamageTime = Time.time;
		if (_humanAnimation && this is Player)
			_humanAnimation.AnimateDamage(transform.worldToLocalMatrix.MultiplyVector(info.momentum.normalized * -1));
		base.OnHurt(info);
	}

	protected override float ModifyDamage(float damage, DamageInfo info)
	{
		var dm = GetComponent<DamageBooster>();
		if(dm != null)
			damage *= dm.conf.defenseBoost;
		// Limits damage so health stops at the floor. Example: healthTotal 100, minHealthPercent
		// 0.2, health 30 and damage 25 gives 30 - 25 = 5, which is below 20, so damage becomes 10.
		if (minHealthPercent != 0 && health - damage < minHealthPercent * healthTotal)		// hack! independence of class from complimentary things is broken
            damage = health - minHealthPercent * healthTotal;
		return base.ModifyDamage(damage, info);
	}
	public bool AllowExternalAnimation()
	{
		return state == State.Moving || state == State.Pain || state == State.Reloading || state == State.Melee;
	}

	protected override void Animate(bool firstRun)
	{
		//	Appearing
		if (state == State.Appearing)
		{
			if (firstRun)
			{
				PlayAnimationAndAddTime("stand_up");
				if (this is Player)
					Scene.Camera.SetEffect(PostEffectManager.PostEffect.Resurrect);
			}
		}
		//	Moving
		else if (state == State.Moving)
		{
			if (firstRun)
				if (Inventory.Weapon)
					animation.Stop(Inventory.Weapon.AnimationPrefix + "_reload");
		}
		//	Reloading
		else if (state == State.Reloading)
		{
			if (firstRun)
			{
				_reloadingPhase = 0;
				_reloadingSequence = _humanAnimation.ReloadingSequence;
				// With a single clip, the playback speed is scaled so the clip lasts exactly
				// Weapon.ReloadingTime.
				if (_reloadingSequence.Length == 1)
				{
					string anim = _reloadingSequence[0];
					float reloadingSpeed = animation[anim].length / Inventory.Weapon.ReloadingTime;
					PlayAnimationAndAddTime(0.01f, reloadingSpeed, anim);
				}
				else if (_reloadingSequence.Length > 2)
				{
					float sum = 0;
					foreach (var anim in _reloadingSequence)
						sum += animation[anim].length;

					var reloadingTime = Inventory.Weapon.ReloadingTime;
					// Reload time is shortened for a partly filled clip. Example: ReloadingTime 3,
					// clip size 8 with 4 rounds left gives (2 + 8 - 4) * 3 / (2 + 8) = 1.8
					// seconds.
					reloadingTime = (2+Inventory.Weapon.GetAmmoClipSize()-Inventory.Weapon.GetAmmoInClip())*reloadingTime/(2+Inventory.Weapon.GetAmmoClipSize());

					// The whole sequence is sped up so the sum of its clip lengths fits the scaled
					// reload time.
					_reloadingSpeed =  sum/reloadingTime;
					PlayAnimation(0.1f, _reloadingSpeed, _reloadingSequence[0]);
					nextStateDelay = reloadingTime;
					timeSpentInState = 0;
				}
			}
			else if (_reloadingSequence.Length > 0 && _reloadingPhase < _reloadingSequence.Length)
			{
				// Acts only once the current phase's clip has played to its end.
				if (animation[_reloadingSequence[_reloadingPhase]].time >= animation[_reloadingSequence[_reloadingPhase]].length)
				{
					bool loopBroken = false;
					// Phase 0 is the opening clip, so only later phases add a reload cycle to the
					// weapon.
					if (_reloadingPhase>0)
						Inventory.Weapon.OnReloadCycle();
					if(WantToShoot || Inventory.Weapon.GetAmmoInClip()==Inventory.Weapon.GetAmmoClipSize())//break the loop
                        if(_reloadingPhase>0 && _reloadingPhase<_reloadingSequence.Length-1) { // break the loop after handle
                            _reloadingPhase = _reloadingSequence.Length - 1;
                            nextStateDelay = animation[_reloadingSequence[_reloadingPhase]].length/_reloadingSpeed;
                            timeSpentInState = 0;
                            PlayAnimation(0, _reloadingSpeed, _reloadingSequence[_reloadingPhase]);
                            
                            if (_reloadingSequence.Length > 2)
                            	animation.Blend(_reloadingSequence[_reloadingSequence.Length-2], 0, 0.1f); //stop the movement
                            loopBroken = true;
                        }

					if (!loopBroken)
					{
						// Otherwise the sequence moves to the next clip. Reaching the last clip
						// blends it out over the state time that is left, clamped to 0 to 10
						// seconds.
						_reloadingPhase++;
						if (_reloadingPhase < _reloadingSequence.Length)
							PlayAnimation(0, _reloadingSpeed, _reloadingSequence[_reloadingPhase]);
						if(_reloadingPhase==_reloadingSequence.Length-1)//on reload finish
							animation.Blend(_reloadingSequence[_reloadingPhase], 0, Mathf.Clamp(nextStateDelay-timeSpentInState, 0,10)); //stop the movement
					}
                }
			}else if(_reloadingPhase==_reloadingSequence.Length)
			{
				// Once every phase has played, the spent time is set to the delay so the state
				// ends.
				timeSpentInState = nextStateDelay;
				if (_reloadingPhase == _reloadingSequence.Length - 1)
					animation.Blend(_reloadingSequence[_reloadingPhase], 0, 0.1f); //stop the movement
			}
		}
		//	Pain
		else if (state == State.Pain)
		{

			if (firstRun)
				PlayAnimation(3f, "carbine_pain");
		}
		//	Dying
		else if (state == State.Dying)
		{
			if (firstRun)
			{
				animation.Stop();
				PlayAnimationAndAddTime("death");
				if (this is Player)
					Scene.Camera.SetEffect(PostEffectManager.PostEffect.Dying);
			}
		}
		//	Dead
		else if (state == State.Dead)
		{
		}
		//	Throwing
		else if (state == State.Throwing)
		{
			if (firstRun)
			{
				animation.Stop();
				PlayAnimation(0f, 1f, "throw");
				// The throw clip's length is added to the state delay, so Throwing lasts as long
				// as the animation.
				nextStateDelay += animation["throw"].length;
				speed = 0;
			}
		}
		//	anything else
		else
			base.Animate(firstRun);
	}


	public virtual void Aim()
	{
	}

	public void OnSwitchWeapon(Weapon weapon)
	{
		// A weapon switch cancels a pending delayed reload.
		_delayedReload = false;
	}
}
