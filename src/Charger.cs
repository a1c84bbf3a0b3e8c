/*
 * A special enemy that walks toward a target, winds up, charges in a straight line across the nav
 * mesh, and is then left open to extra damage. Update runs a state machine. Staying waits for
 * Mission to supply a target. Moving repaths, melees humans in reach, or calls PreCharge when
 * CanCharge holds. Running damages characters it touches until it hits a human or reaches
 * chargingTo, then calls Reload. proceedToNextState turns the base class's queued next state into
 * these entry methods, and chargeTimer spaces charges apart.
 */
using UnityEngine;
using System.Collections.Generic;

public class Charger : Special
{
	/// <summary>
	/// Widens the maximum charge range while Preparing, so a target that drifts a little during the
	/// wind-up does not cancel the charge; with defaults the limit becomes 15 * 1.3 = 19.5.
	/// </summary>
	private const float	chargeMaxRangeThreshold = 1.3f;

	public 	float 	chargeDamage = 500.0f;
	public	float	chargeMinRange	= 0.5f;
	public	float	chargeMaxRange = 15.0f;
	public	float	chargeSpeedMod	= 2.5f;
	/// <summary>
	/// Cooldown between charges; Charge starts chargeTimer with it, and CanCharge refuses while the
	/// timer runs.
	/// </summary>
	public	float	chargeDelay = 10.0f;
	public	float	stopDuration	= 4.0f;
	public	float	stopDurationRandomness	= 0.3f;
	/// <summary>
	/// Damage multiplier that ModifyDamage applies only while Reloading.
	/// </summary>
	public	float	stopDamageMod	= 1.5f;
	public	float	meleeDistance = 0.5f;
	public 	float 	meleeDamage = 500.0f;

	GameObject 		target;
	/// <summary>
	/// Fixed destination of the current charge, set once in Charge.
	/// </summary>
	Vector3			chargingTo;
	/// <summary>
	/// Object the delayed MeleeHit aims at; it can be a nearby human rather than target.
	/// </summary>
	GameObject		targetToMelee;
	CountdownTimer	chargeTimer	= new CountdownTimer();

	public	Charger()
	{
	}

	protected override void Awake()
	{
		base.Awake();

		LogTo("Char.Charger");

		// Starting in Staying lets Update pick a target before any movement.
		Stay();
	}

	protected override void Start()
	{
		base.Start();
		
		InitAnimations();
	}

	void Stay()
	{
		StopMovement();
		ChangeState(State.Staying);
	}

	void Move()
	{
		ChangeState(State.Moving);
	}

	void PreCharge()
	{
		StopMovement(); 
		
		SoundManager.Play("Charger/pre_charge", transform.position, 5, 25);
		
		// Queues Running with no delay; proceedToNextState then calls Charge, which checks
		// CanCharge again using the widened Preparing range.
		ChangeState(State.Preparing, State.Running, 0);
	}

	void Charge()
	{
		// If the conditions no longer hold after the wind-up, it goes back to walking without
		// starting the cooldown.
		if (!CanCharge())
		{
			Move(); //Preparing -> Moving
			return;
		}

		// Aims 100 units past the charger along the line to the target, so the run overshoots the
		// target. For example, a charger at the origin with its target at (3,0,4) gets chargingTo
		// (60,0,80).
		chargingTo = transform.position + (target.transform.position - transform.position).normalized * 100;
		
		NavMeshHit	hit;
		// If the nav-mesh ray is blocked, the destination is clamped to the hit point so the run
		// ends on walkable ground.
		NavMesh.Raycast(transform.position, chargingTo, out hit, agent.walkableMask);
		if (hit.hit)
		{
			chargingTo = hit.position;
		}

		// The cooldown counts from the moment the charge launches, not from when it ends.
		chargeTimer.Run(chargeDelay);
		
		StopMovement();
		ChangeState(State.Running);
	}

	void Reload()
	{
		SoundManager.Play("Charger/stop", transform.position, 5, 25);
		
		// Marks the vulnerable window; proceedToNextState resets the colour when leaving
		// Reloading.
		SetHealthBarColor(true);
		
		StopMovement();
		ChangeState(State.Reloading, State.Moving, 0);
	}

	void Melee(GameObject target_)
	{
		// Unity's bool test treats destroyed objects as false. A null argument, which
		// proceedToNextState always passes, falls back to target.
		targetToMelee = target_ ? target_ : target;
		
		// Damage lands 0.8 seconds later in MeleeHit. Because the next state is Melee again, each
		// repeat calls Melee(null) and so retargets to target.
		Invoke("MeleeHit", 0.8f);
		
		StopMovement();
		ChangeState(State.Melee, State.Melee, 0);
	}

	void MeleeHit()
	{
		SoundManager.Play("Charger/melee", transform.position, 5, 25);

		// |meleeDistance * 2| because Charger also calculates |targetToMelee| the same way
		List<Character>	targets = Scene.Nearby<Character>(Center(), Radius() + meleeDistance * 2);
		
		Character	targetChar = targetToMelee ? targetToMelee.GetComponent<Character>() : null;
		// Adds the intended victim even when it lies outside the Nearby sphere, provided its
		// intermediate range is within twice meleeDistance.
		if ( targetChar != null && !targets.Contains( targetChar ) 
			&& GetIntermediateRange(targetChar.gameObject) <= meleeDistance * 2 )
		{
			targets.Add( targetChar );
		}
		
		bool	playerHit = false;
		
		foreach (Character tgt in targets)
		{
			if (tgt == this) continue;
			
			Vector3	dir = tgt.transform.position - transform.position;
			// Only characters in the front half, within 90 degrees of forward, are hit.
			if (Mathf.Abs(Vector3.Angle( transform.forward, dir )) > 90) continue; //angle

			tgt.OnDamage(new HitInfo(meleeDamage, DamageInfo.Type.Melee, this, mass * dir.normalized, 50, 15, 70, 1, tgt.Center(), null, 100));
			playerHit |= tgt is Player;
		}
		
		// The camera is told once per swing whether any Player was among those hit.
		Scene.Camera.OnCharger(playerHit);
	}
	
	protected override void proceedToNextState()
	{
		// Leaving Reloading restores the health bar colour before dispatching, whatever the next
		// state is.
		if (state == State.Reloading)
		{
			SetHealthBarColor(false);
		}

		if (nextState == State.Staying) 
		{
			Stay();
		} 
		else if (nextState == State.Moving) 
		{
			Move();
		} 
		else if (nextState == State.Running) 
		{
			Charge();
		}
		else if (nextState == State.Reloading) 
		{
			Reload();
		}
		else if (nextState == State.Melee) 
		{
			Melee(null);
		}
		else base.proceedToNextState();
	}

	bool CanCharge()
	{
		// All four checks must pass: the cooldown is idle, the distance lies in the range set by
		// min and max (max widened while Preparing), no obstacle blocks the line from Center to
		// the target's mid-height, and no nav obstacle blocks the ground path.
		return 	!chargeTimer.IsRunning() &&
				Util.InSegment(
						Vector3.Distance(transform.position, target.transform.position), 
						chargeMinRange,
						chargeMaxRange * (state == State.Preparing ? chargeMaxRangeThreshold : 1)) &&
				!Util.AnyObstacles(Center(), target.transform.position + Vector3.up * Height() / 2) &&
				!Util.AnyNavObstacles(transform.position, target.transform.position) ;
	}

	protected override void Update()
	{
		// Keeps trying to acquire a target in these states; with none, every state but Staying
		// falls back to Staying.
		if (state == State.Staying || state == State.Moving || state == State.Preparing || state == State.Running)
		{
			if (!target)
			{
				target = Mission.GetSpecialTarget();
			}
			
			if (!target && state != State.Staying)
			{
				Stay();
				return;
			}
		}
	
		if (state == State.Staying)
		{
			if (target)
			{
				Move ();
				return;
			}
		}
		else if (state == State.Moving)
		{
			// Using |meleeDistance| with |Nearby| is weird
			List<Human>	humans = Scene.Nearby<Human>(Center(), Radius() + meleeDistance);
			
			// A nearby human takes priority over the chosen target.
			if (humans.Count > 0)
			{
				Melee(humans[0].gameObject);
				return;
			}
			if (GetIntermediateRange(target) <= meleeDistance)
			{
				Melee(target);
				return;
			}
				
			if (Util.DoRarely(this, "charge_check", .3f) && 
				CanCharge())
			{
				PreCharge();
				return;
			}
			
			if (Util.DoRarely(this, "moving_repath", 0.5f))
			{
				PlanMovementTo(target.transform.position, speedBase);
			}
		}
		else if (state == State.Preparing)
		{
			agent.updateRotation = false;
			RotateTo(target.transform.position, agent.angularSpeed);
		}
		else if (state == State.Running)
		{
			List<Character> 	targets = Scene.Nearby<Character>(Center(), Radius() + 0.3f);
			
			foreach( Character ch in targets )
			{
				if (ch == this) continue;
				
				// The throttle key is taken on the victim, so each character's damage is limited
				// separately.
				if (Util.DoRarely(ch, "charge_damage"))
				{
					// NOTE: this make depend on Update frame rate
					ch.OnDamage(new HitInfo(chargeDamage, DamageInfo.Type.Melee, 
						this, mass * 2.0f/3.0f * ( ch.Center() - Center() ).normalized, 50, 10, 80, 1, ch.Center(), null, 100));
				}
				
				// The first human touched ends the charge at once, and later entries in the list
				// are skipped.
				if (ch is Human)
				{
					Scene.Camera.OnCharger(ch is Player);
					
					Reload();
					
					return;
				}
			}
			
			// Arrival uses horizontal distance only, so a height difference cannot stop the run
			// from ending.
			if (Util.ZeroY(transform.position - chargingTo).magnitude < Radius() + 0.1f)
			{
				Scene.Camera.OnCharger(false);
				
				Reload();
				return;
			}
			
			agent.updateRotation = false;
			Vector3 dir = (chargingTo - transform.position).normalized;
			RotateTo(chargingTo, agent.angularSpeed);
				
			if (Util.DoRarely(this, "charging_repath", 0.5f)) 
			{
				// Charge speed is speedBase times chargeSpeedMod, 2.5 by default.
				PlanMovementTo(chargingTo, speedBase * chargeSpeedMod);
			}
			
			Debug.DrawLine(transform.position, chargingTo, Color.red);
		}
		else if (state == State.Melee)
		{
			if (!targetToMelee)
			{
				Stay();
				return;
			}
			
			//custom rotation
			agent.updateRotation = false;
			RotateTo(targetToMelee.transform.position, agent.angularSpeed);
			
			// Leaves melee once the victim is more than twice meleeDistance away.
			if (GetIntermediateRange(targetToMelee) > meleeDistance * 2)
			{
				Move();
				return;
			}
		}
		
		base.Update();		
	}

	public override void UpdateTarget(GameObject newTarget)
	{
		if (target == newTarget) return;
		
		// A new target is taken only while Staying or Moving; during Preparing, Running, Reloading
		// or Melee it is ignored.
		if (state == State.Staying || state == State.Moving)
		{
			target = newTarget;
			Move(); //Staying -> Moving
			return;
		}
	}

	protected override float ModifyDamage(float damage, DamageInfo info)
	{
		// For example, 100 damage while Reloading becomes 150 before the base modifier runs.
		return base.ModifyDamage(damage * (state == State.Reloading ? stopDamageMod : 1), info);
	}
	
	void InitAnimations()
	{
		stunable = false;
	
		foreach (string t in new string[] {"stop", "melee1", "melee2", "stop2_end"})
		{
			animation[t].wrapMode = WrapMode.ClampForever;
		}

		foreach (string t in new string[] {"idle", "walk", "charge"})
		{
			animation[t].wrapMode = WrapMode.Loop;
		}

		animation["melee2"].speed = 0.6f;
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
		else if (state == State.Moving || state == State.Running)
		{
			bool		running =  state == State.Running;
			
			string		animation = running ? "charge" : "walk";
			float		speedBase = running ? 5.2f : 4.2f;
			if (firstRun)
			{
				PlayAnimation(animation);
			}
			
			// Scales playback by actual speed over a nominal speed; the local speedBase hides the
			// field. Running at 5.2 with a z scale of 1 plays at speed 1.
			this.animation[animation].speed = speed / speedBase / transform.lossyScale.z;
		}
		else if (state == State.Preparing)
		{
			if (firstRun)
			{
				PlayAnimationAndAddTime("pre_charge");
			}
		}
		else if (state == State.Reloading)
		{
			if (firstRun)
			{
				// Plays start, then enough middle loops to cover a randomized duration, then end.
				// For example, a duration of 4 with a 1.5 s middle clip gives ceil(2.67) = 3
				// loops.
				float	duration = Util.ApplyRandomness(stopDuration, stopDurationRandomness);
				
				PlayAnimationAndAddTime(false, -1, 1, "stop2_start");
				
				float	middleTime = animation["stop2_middle"].length;
				
				int 	repeat = Mathf.CeilToInt(duration / middleTime);
				
				for (int i = 0; i < repeat; ++i)
				{
					PlayAnimationAndAddTime(true, -1, 1, "stop2_middle");
				}
				
				PlayAnimationAndAddTime(true, -1, 1, "stop2_end");
			}
		}
		else if (state == State.Melee)
		{
			if (firstRun)
			{
				PlayAnimationAndAddTime("melee1", "melee2");
			}
		}
		else if (state == State.Dying)
		{
			if (firstRun)
			{
				PlayAnimationAndAddTime("death");
			}
		}
		else if (state == State.Dead)
		{
		}
		else base.Animate(firstRun);
	}

	/// <summary>
	/// Empty, so no pain animation plays while moving.
	/// </summary>
	protected override void PainWhileMoving()
	{
	}
}
