/*
 * A special enemy that tries to keep its distance from a target near desiredRange. It stands or
 * wanders when content, runs when too close or too far, melees humans in reach, and sometimes
 * stops to summon, which activates an attached ScenarioWave. Update acquires a target, then checks
 * summoning, melee, range, and finally path progress, in that order. ChangeState clears
 * movementSubstate, and proceedToNextState dispatches the queued state. With smart false, it heads
 * straight for the target, never summons, and has no melee cooldown.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Piper : Special
{
	public	float	desiredRange = 15;
	public	float	desiredRangeVariety = 3;
	/// <summary>
	/// Extra margin beyond desiredRange ± desiredRangeVariety before Staying or Wandering switches
	/// to Running. With defaults it runs when closer than 9 or farther than 21.
	/// </summary>
	public	float	urgentMoveThresholdRange = 3;

	public	float	standingDuration = 3;
	public	float	standingDurationRandomness = 0.9f;
	public	float	releaseWaveEvery = 20;
	public	float	firstReleaseDelay = 5;
	public	float	runningSpeedMod = 3;
	public	float	summoningDuration = 3;
	public	int		summoningRepeat = 2;

	public	float	meleeDistance = 0.5f;
	public 	float 	meleeDamage = 200.0f;
	
	public	float	summoningDamageMod = 1.5f;
	

	GameObject		targetToChase;
	Vector3			goingTo;
	GameObject		targetToMelee;
	
	/// <summary>
	/// Name of the movement clip last played, so Animate restarts a clip only when it changes; each
	/// state change clears it.
	/// </summary>
	string			movementSubstate = string.Empty;
	/// <summary>
	/// Refreshed every frame in Melee; a smart piper waits more than 1 second after that before
	/// meleeing again.
	/// </summary>
	float			lastMeleeTime;
	
	/// <summary>
	/// Blocks summoning for firstReleaseDelay after Start.
	/// </summary>
	CountdownTimer	firstReleaseTimer;
	
	ScenarioWave	wave;
	
	protected bool		smart = true;
	
	public	Piper()
	{
	}

	public override float Height()
	{
		// Height doubles while Summoning, which also raises the aim point that CanCharge-style
		// checks would use.
		return (state == State.Summoning ? 2 : 1) * base.Height();
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		LogTo("Char.Piper");
		
		wave = GetComponent<ScenarioWave>();
		if (wave != null)
		{
			wave.manualActivate = true;
		}
			
		
		// No target exists yet, so the first destination is a random point 1 to 3 units away.
		Wander();
	}
	
	protected override void Start()
	{
		base.Start();
		
		InitAnimations();

		firstReleaseTimer = new CountdownTimer(firstReleaseDelay);
	}

	void DecideWhereToGo()
	{
		DecideWhereToGo(false);
	}
	
	/// <summary>
	/// Sets goingTo. delta is how far to move to land inside the band: approaching from 30 gives 30
	/// - 12 = 18, and retreating from 10 gives 18 - 10 = 8.
	/// </summary>
	void DecideWhereToGo(bool changeDistance)
	{
		if (!targetToChase)
		{
			goingTo = transform.position + Util.Range(1, 3) * Util.RandomInCircle();
		}
		else
		{
			Vector3	diff		= targetToChase.transform.position - transform.position;
			bool	approaching	= diff.magnitude > desiredRange;
			
			float	delta = diff.magnitude > desiredRange 
						? diff.magnitude - (desiredRange - desiredRangeVariety) 
						: desiredRange + desiredRangeVariety - diff.magnitude;
			
			// When far away, with delta over 27 by default (distance beyond 39), or when not
			// smart, it goes straight to the target.
			if (!smart || approaching && delta > (desiredRange + desiredRangeVariety) * 1.5f)
			{
				goingTo = targetToChase.transform.position;
			}
			else
			{
				for (;;)
				{
					// When changing distance it searches a 90-degree cone and scores points by
					// signed distance to the target; otherwise it uses a 180-degree cone scored by
					// negative distance from itself.
					Vector3 novyj = FindMovement((approaching ? 1 : -1) * diff.normalized, 
					              				changeDistance ? 90 : 180, delta,
					              				point => changeDistance 
					              					? (approaching ? 1 : -1) * Vector3.Distance(point, targetToChase.transform.position) 
					              					: -Vector3.Distance(point, transform.position)) 
					              				;
					
					// A point under 1 unit away triggers a retry without changeDistance; the loop
					// runs at most twice because the flag is then false.
					if (changeDistance && Vector3.Distance(novyj, transform.position) < 1)
					{
						changeDistance = false;
						
						continue;
					}
					else goingTo = novyj;

					Debug.DrawLine(transform.position, goingTo, new Color(1, changeDistance ? 0 : 1, 0));
					
					break;
				}
			}
		
		}
	}

	void Stay()
	{
		StopMovement();
		
		// Switches to Wandering after a randomized standing time.
		ChangeState(State.Staying, State.Wandering, Util.ApplyRandomness(standingDuration, standingDurationRandomness));
	}

	void Wander()
	{
		Wander(false);
	}
	
	void Wander(bool changeDistance)
	{
		DecideWhereToGo(changeDistance);
			
		// Wandering gives way to Staying after 10 to 30 random seconds if the destination is not
		// reached first.
		ChangeState(State.Wandering, State.Staying, Util.Range(10, 30));
	}

	void Run()
	{
		Run(true);
	}
	
	void Run(bool changeDistance)
	{
		DecideWhereToGo(changeDistance);
		
		// Running has no timed exit; Update ends it on arrival or when path planning fails.
		ChangeState(State.Running);		
	}
	
	void Summon()
	{
		StopMovement();
		
		Singleton.UI.Hud.ShowInfo( Zenmetor.Localization.Strings.GetString("Piper is summoning zombies...") );
		
		SoundManager.Play("Piper/piper_summon", false);
		
		// Running follows Summoning, and Animate multiplies nextStateDelay by summoningRepeat.
		ChangeState(State.Summoning, State.Running, 0);
		
		SetHealthBarColor(true);

		SetCharStatus(CharStatus.Summoning, nextStateDelay);
	}
	
	void Melee()
	{
		Melee(targetToChase);
	}
	
	void Melee(GameObject target)
	{
		targetToMelee = target;
		
		// Unlike Charger, the damage is applied immediately, and Running follows.
		Character tgtChar = targetToMelee.GetComponent<Character>();
		
		if (tgtChar != null)
		{
			SoundManager.Play("Piper/piper_attack", transform.position, 5, 25);

			tgtChar.OnDamage(new HitInfo(meleeDamage, DamageInfo.Type.Melee, this, mass * transform.forward.normalized, 60, 30, 100, 1, tgtChar.Center(), null, 0));
		}
		
		StopMovement();
		ChangeState(State.Melee, State.Running, 0);
	}
	
	protected override void ChangeState(State newState, State nextState_, float nextStateDelay_)
	{
		// Clearing the substate makes Animate restart the movement clip after any state change.
		movementSubstate = string.Empty;
		
		base.ChangeState(newState, nextState_, nextStateDelay_);
	}

	protected override void proceedToNextState()
	{
		// Leaving Summoning releases the wave and restores the health bar colour.
		if (state == State.Summoning)
		{
			if (wave != null)
			{
				wave.OnActivateManual();
			}
			
			SetHealthBarColor(false);
		}
		
		if (nextState == State.Staying)
		{
			Stay();
		}
		else if (nextState == State.Wandering)
		{
			Wander();
		}
		else if (nextState == State.Running)
		{
			Run();
		}
		else if (nextState == State.Summoning)
		{
			Summon();
		}
		else if (nextState == State.Melee)
		{
			Melee();
		}
		else base.proceedToNextState();
	}
	
	protected override void Update()
	{
		if (state == State.Staying || state == State.Wandering || state == State.Running || state == State.Summoning)
		{
			if (!targetToChase)
			{
				targetToChase = Mission.GetSpecialTarget();
			}
			
			if (!targetToChase && state != State.Staying)
			{
				Stay();
				return;
			}
		}
		
		if (state == State.Staying || state == State.Wandering || state == State.Running)
		{
			if (Util.DoRarely(this, "release_check", 1) && smart && !firstReleaseTimer.IsRunning())
			{
				// When the wave names a special type, it summons only while fewer specials whose
				// class name matches that type exist than specialQuantity.
				if (  wave == null 
					|| wave.specialType <= 0 
				    || Scene.Specials.Count( s => s.GetType().Name == wave.specialType.ToString() ) < wave.specialQuantity  )
				{
					if ( Util.DoRarely(this, "release_wave", releaseWaveEvery) ) 
					{
						Summon();
						return;
					}
				}
			}
		
			if (!smart || Time.time - lastMeleeTime > 1)
			{
				// Using |meleeDistance| with |Nearby| is weird
				List<Human>	humans = Scene.Nearby<Human>(Center(), Radius() + meleeDistance);
				
				if (humans.Count > 0)
				{
					Melee(humans[0].gameObject);
					return;
				}
				if (GetIntermediateRange(targetToChase) <= meleeDistance)
				{
					Melee(targetToChase);
					return;
				}
			}
		}
		
		if (state == State.Staying || state == State.Wandering)
		{
			if (targetToChase)
			{
				// Measures from Center to the target character's Center, or to its position when
				// it has no Character.
				float		intermediateRange = Vector3.Distance( Center(), targetToChase.GetComponent<Character>() ? targetToChase.GetComponent<Character>().Center() : targetToChase.transform.position );
				
				if (!smart || intermediateRange < desiredRange - desiredRangeVariety - urgentMoveThresholdRange ||
					intermediateRange > desiredRange + desiredRangeVariety + urgentMoveThresholdRange)
				{
					Run(true);
					return;
				}
			}
		}
		
		if (state == State.Wandering || state == State.Running)
		{
			if (!smart)
			{
				// When not smart, the destination follows the target every frame.
				goingTo = targetToChase.transform.position;
			}
			
			if (Vector3.Distance(goingTo, transform.position) <= 0.1f)
			{
				Stay();
				return;
			}
						
			Debug.DrawLine(transform.position, goingTo, new Color(1, 0, 1));
						
			if (Util.DoRarely(this, "repath", 0.2f))
			{
				bool	planned = PlanMovementTo(goingTo, speedBase * (state == State.Running ? runningSpeedMod : 1));
				
				// If no path can be planned, it picks a new wander spot.
				if (!planned)
				{
					Wander(false);
					return;
				}
			}
		}
		else if (state == State.Melee)
		{
			lastMeleeTime = Time.time;
		
			if (!targetToMelee)
			{
				Stay();
				return;
			}
			
			//custom rotation
			agent.updateRotation = false;
			RotateTo(targetToMelee.transform.position, agent.angularSpeed);
			
			if (GetIntermediateRange(targetToMelee) > meleeDistance * 2)
			{
				Run(true);
				return;
			}
		}
		else if (state == State.Summoning)
		{
			// Turns toward the target at a third of the normal angular speed.
			RotateTo(targetToChase.transform.position, agent.angularSpeed / 3);
			
			agent.updateRotation = false;
		}

		base.Update();		
	}

	public override void UpdateTarget(GameObject newTarget)
	{
		if (targetToChase == newTarget) return;
		
		// A new target is accepted in all of these states except Summoning, and switches to
		// Running.
		if (state == State.Staying || state == State.Wandering || state == State.Running || state == State.Melee)
		{
			targetToChase = newTarget;
			Run(); //Staying / Wandering -> Running
			return;
		}
	}

	protected override float ModifyDamage(float damage, DamageInfo info)
	{
		return base.ModifyDamage(damage * (state == State.Summoning ? summoningDamageMod : 1), info);
	}

	void InitAnimations()
	{
		foreach (string t in new string[] {"idle", "walk", "run", "summon"})
		{
			animation[t].wrapMode = WrapMode.Loop;
		}

		foreach (string t in new string[] 
			{
				"rotate",
			    "attack", "attack_feared", "attack_standing", 
			    "death" 
			})
		{
			animation[t].wrapMode = WrapMode.ClampForever;
		}
		
		stunable = false;
		
		// Pain plays blended on layer 1, so it overlays the movement clips.
		animation["pain"].layer = 1;
		animation["pain"].blendMode = AnimationBlendMode.Blend;
	}
	
	protected override void Animate(bool firstRun)
	{
		if (state == State.Staying)
		{
			if (firstRun)
			{
				PlayAnimation("idle");
			}
		}
		else if (state == State.Wandering || state == State.Running)
		{
			// Chooses the rotate clip when moving below 30% of agent speed and the angle to
			// agent.steeringTarget exceeds 30 degrees.
			bool 		rotation = speed < agent.speed * 0.3f && Mathf.Abs(Vector3.Angle(transform.forward, agent.steeringTarget)) > 30;
			
			string		animation = rotation ? "rotate" : (state == State.Wandering ? "walk" : "run");
			float		speedBase = rotation ?  1 : (state == State.Wandering ? 3.5f : 5);
			
			if (firstRun || movementSubstate != animation)
			{
				PlayAnimation(animation);
			}
			
			movementSubstate = animation;
			
			this.animation[animation].speed = speed / speedBase / transform.lossyScale.z;
		}
		else if (state == State.Summoning)
		{
			if (firstRun)
			{
				string	folder = "summon";
				
				// For example, a 1.5 s clip with a duration of 3 and 2 repeats gives speed 1, and
				// the state delay is doubled.
				float	speed = this.animation[folder].length / summoningDuration * summoningRepeat;
				
				PlayAnimationAndAddTime(speed, folder);
				
				nextStateDelay *= summoningRepeat;
			}
		}
		else if (state == State.Melee)
		{
			if (firstRun)
			{
				// A smart piper uses attack 80% of the time and attack_feared 20%. A non-smart one
				// uses attack_standing 60% of the time and otherwise makes the same 80/20 pick.
				PlayAnimationAndAddTime(smart == false && Util.Chance(60) ? "attack_standing" : Util.Chance(80) ? "attack" : "attack_feared");
			}
		}
		else if (state == State.Dying)
		{
			if (firstRun)
			{
				float		speed = Util.ApplyRandomness(1, 0.5f);
				
				PlayAnimationAndAddTime(speed, "death");
				
				// Lengthens the death state by 2 / speed; a speed of 0.5 adds 4 seconds.
				nextStateDelay += 2 / speed;
			}
		}
		else if (state == State.Dead)
		{
		}
		else base.Animate(firstRun);
	}
	
	protected override void PainWhileMoving()
	{
		// Pain plays at 0.4 while Summoning and at 1 otherwise.
		AnimatePainWhileMoving(
							state == State.Summoning ? 0.4f : 1, 
							"pain");
	}
}
