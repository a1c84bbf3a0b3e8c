/*
 * Drives a special monster that idles, wanders and runs toward noise, movement, fights nearby or
 * the player, then sprays a rotating acid cone when it arrives or a human comes close. Awake
 * builds the spray particle effect, and later states switch its emission on and off. Each state
 * entry goes through Stay, Wander, Run or Spit, which set goingTo before ChangeState;
 * proceedToNextState routes timed transitions back through them. Update polls senses at throttled
 * intervals in priority order and returns right after any state change, so base.Update only runs
 * when the state is kept. idleTime and noSpitTimer carry state across frames.
 */
using UnityEngine;

/*
	Escape or attack
*/
public class Spitter : Special {
	/// <summary>
	/// Public tuning values; distances are in world units and durations in seconds.
	/// </summary>
	public float stunChanceMod = 30, // Percent chance relative to normal stun change
		// Staying
		stayingDuration = 4, stayingDurationRandomness = .5f,
		// Wandering
		wanderingRange = 5, wanderingRangeRandomness = .5f,
		// Running
		runningSpeedMod = 4, hearShotRange = 25, hearMovementRange = 20,
		// Throwing
		closeSpitRange = 2,  spitDuration = 5, spitDamage = 100, spitDamageAngle = 45, spitDamageRange = 1.5f,
		rotationSpeed = 90, // Degrees per second
		gooDamage = 50, // Acid damage from balls clinging
		// Cooldown
		postSpitDelay = 1,

		idleTimeout = 20; // Sec during which the monster must attack or be attacked or he'll be scared away

	private float rotationDir, // 1 for clockwise, -1 counter, 0 for none
		idleTime;


	/// <summary>
	/// Destination shared by Wander, Run and Spit, and reached-checks in Update compare against it.
	/// </summary>
	private Vector3 goingTo;

	// Misc.
	private ParticleSystem spitEffect;


	/// <summary>
	/// Started after each spit so the close-human and hearing checks stay off for postSpitDelay
	/// seconds.
	/// </summary>
	private CountdownTimer noSpitTimer = new CountdownTimer();


	protected override void Awake() {
		base.Awake();

		LogTo("Char.Spitter");


		// The spray effect is attached to the SpitMount child and kept playing with emission off,
		// so spitting only has to toggle emission.
		GameObject spitMount = Util.FindChildInHierarchy(this, "SpitMount");
		{
			Object prefab = Resources.Load("FxSpit");
			GameObject go = Instantiate(prefab) as GameObject;
			Util.SetParent(go, spitMount);
			go.transform.localPosition = Vector3.zero;
			spitEffect = go.GetComponent<ParticleSystem>();
			spitEffect.enableEmission = false;
			spitEffect.Play();
		}


		// Starts the staying, wandering and staying cycle before Start runs.
		Stay();
	}
	protected override void Start() {
		base.Start();

		InitAnimations();
	}

	private void Stay() {
		StopMovement();
		// Queues Wandering after a randomized stay around stayingDuration.
		ChangeState(State.Staying, State.Wandering, Util.ApplyRandomness(stayingDuration, stayingDurationRandomness));
	}
	private void Wander() {
		// Searches up to 180 around the facing direction at a randomized range; the scorer returns
		// the negative distance plus a jitter of up to 1, so nearer points score higher with some
		// randomness.
		goingTo = FindMovement(transform.forward, 180, Util.ApplyRandomness(wanderingRange, wanderingRangeRandomness),
			delegate(Vector3 point) {
				return -(Vector3.Distance(point, transform.position)) + Util.Range(0, 1);
			});
		ChangeState(State.Wandering);
	}

	private void Run() {
		Run(Scene.Player.transform.position);
	}
	/// <summary>
	/// Every run, whether toward the player, a noise or an attacker, goes through here and plays
	/// the aggro sound.
	/// </summary>
	private void Run(Vector3 to) {
		goingTo = to;
		SoundManager.PlayExclusive("Zombie/Spitter/spitter_aggro_1", transform.position, 5, 25);
		ChangeState(State.Running);
	}

	private void Spit(Vector3 point) {
		goingTo = point;
		Spit();
	}
	private void Spit() {
		// Picks a random sweep direction for the spray rotation applied in Update.
		rotationDir = Util.Chance(50) ? 1 : -1;
		spitEffect.enableEmission = true;
		StopMovement();
		SoundManager.PlayExclusive("Zombie/Spitter/spitter_spit", transform.position, 5, 25);
		ChangeState(State.Throwing);
	}

	protected override void ChangeState(State newState, State nextState_, float nextStateDelay_) {
		// state still holds the old state here, so this turns the spray off when leaving Throwing,
		// whatever the new state is.
		if (state == State.Throwing) {
			spitEffect.enableEmission = false;
		}

		base.ChangeState(newState, nextState_, nextStateDelay_);
	}

	protected override void proceedToNextState() {
		if (nextState == State.Staying) {
			Stay();
		} else if (nextState == State.Wandering) {
			Wander();
		} else if (nextState == State.Throwing) {
			Spit();
		} else if (nextState == State.Running) {
			Run();
		} else {
			base.proceedToNextState();
		}
	}

	/// <summary>
	/// Checks are ordered by priority; any that changes state returns at once and skips base.Update
	/// for that frame.
	/// </summary>
	protected override void Update() {
		// Close human check
		if ((state == State.Staying || state == State.Wandering || state == State.Running) &&
			!noSpitTimer.IsRunning()) {
			// A human within closeSpitRange triggers an immediate spit at their position.
			if (Util.DoRarely(this, "close_spit_check", .3f)) {
				Human closest = Scene.NearbyAny<Human>(transform.position, closeSpitRange);
				if (closest) {
					Spit(closest.transform.position);
					return;
				}
			}


			if (Util.DoRarely(this, "hear_movement", .5f)) {
				Human movementHeard = Scene.NearbyAny<Human>(transform.position, hearMovementRange);

				if (movementHeard != null) {
					// Only humans moving faster than half their base speed are heard, e.g. base 4
					// needs speed above 2.
					if (movementHeard.Speed > movementHeard.baseSpeed * .5f) {
						Run(movementHeard.transform.position);
						return;
					}
				}
			}
		}

		// Surrounding check
		if ((state == State.Staying || state == State.Wandering) &&
			Util.DoRarely(this, "absorb_aggresion", .8f)) {
			// Within 3 units, a zombie that is attacking someone pulls the spitter toward that
			// victim.
			foreach (Zombie zombie in Scene.Nearby<Zombie>(this.Center(), 3)) {
				if (zombie.IsAttacking(null)) {
					Run(zombie.AttackingWhom().transform.position);
					return;
				}
			}
		}


		// Idle check
		if (state == State.Staying || state == State.Wandering) {
			// Boredom counts only while Staying or Wandering; any other state resets it.
			idleTime += Time.deltaTime;
		} else {
			idleTime = 0;
		}

		// Boredom check
		if (idleTime >= idleTimeout) {
			Run(Scene.Player.transform.position);
			return;
		}


		if (state == State.Staying) {
			// Standing 20 or more from the player makes the spitter run at the player.
			if (Vector3.Distance(transform.position, Scene.Player.transform.position) >= 20) {
				Run();
				return;
			}
		} else if (state == State.Wandering) {
			if (Vector3.Distance(transform.position, goingTo) < .1f) {
				Stay();
				return;
			}


			if (Util.DoRarely(this, "wandering_repath", .5f)) {
				PlanMovementTo(goingTo, speedBase);
			}
		} else if (state == State.Running) {
			// On arriving within .1 of the goal it spits at whatever it faces.
			if (Vector3.Distance(transform.position, goingTo) < .1f) {
				Spit();
				return;
			}

			
			if (Util.DoRarely(this, "moving_repath", .5f)) {
				PlanMovementTo(goingTo, speedBase * runningSpeedMod);
			}
		} else if (state == State.Throwing) {
			// Reward check
			if (Util.DoRarely(this, "spit_damage", .25f)) {
				// Each pass hits every character within spitDamageRange beyond the spitter's own
				// radius and within spitDamageAngle of its facing, for a quarter of spitDamage
				// (100 gives 25).
				foreach (Character character in Scene.Chars) {
					Vector3 toCharacter = character.transform.position - transform.position;


					if ((toCharacter.magnitude - Radius() > spitDamageRange) ||
						Mathf.Abs(Vector3.Angle(transform.forward, toCharacter)) > spitDamageAngle) {
						continue;
					}


					character.OnDamage(new ExplosionInfo(spitDamage / 4, DamageInfo.Type.Explosion, this, toCharacter.normalized * 50, 0, 0, 20, spitEffect.transform.position, spitDamageRange));
				}
			}

			// Goo balls leave from the spray mount at 70% of the particle start speed and are
			// destroyed after the particle lifetime, so they roughly match the visible spray.
			if (Util.DoRarely(this, "launch_goo_ball", .1f)) {
				GameObject gooBall = Instantiate(Resources.Load("GooBall")) as GameObject;
				Util.SetParent(gooBall, Util.FindOrCreate("/GooBalls"));
				gooBall.transform.position = spitEffect.transform.position;
				gooBall.transform.rotation = spitEffect.transform.rotation;
				gooBall.rigidbody.velocity = gooBall.transform.forward * spitEffect.startSpeed * .7f;
				gooBall.GetComponent<Goo>().source = this;
				Destroy(gooBall, spitEffect.startLifetime);
			}


			// After spitDuration the spray stops, the no-spit cooldown starts and the monster
			// returns to staying.
			if (timeSpentInState >= spitDuration) {
				noSpitTimer.Run(postSpitDelay);


				Stay();
				return;
			}


			// With the defaults, 90 degrees per second over 5 seconds sweeps 450 degrees in the
			// chosen direction.
			transform.Rotate(0, rotationDir * rotationSpeed * Time.deltaTime, 0);
		}

		base.Update();
	}

	public override void UpdateTarget(GameObject newTarget) {
		// Because && binds tighter than ||, the distance test only applies in Running: Staying or
		// Wandering always run to the new target, Running only when it lies over .5 from the
		// current goal.
		if (state == State.Staying || state == State.Wandering || state == State.Running &&
			Vector3.Distance(newTarget.transform.position, goingTo) > .5f) {
			Run(newTarget.transform.position);
		}
	}

	public override void OnHearShotSound(Vector3 point) {
		if (state == State.Staying || state == State.Wandering || state == State.Running) {
			// Distance is measured from the eyes, not the feet.
			if ((Eyes() - point).magnitude <= hearShotRange) {
				Run(point);
			}
		}
	}

	protected override void OnHurt(DamageInfo info) {
		base.OnHurt(info);

		// Only hits from a Human with positive attractiveness draw the spitter, and never during a
		// spit.
		if (state != State.Throwing && (info.source is Human) && (info.source as Human).attractiveness > 0) {
			Vector3 fromHuman = info.source.transform.position;

			// While in Pain only the goal is updated, so the current pain state is not replaced.
			if (state != State.Pain) {
				Run(fromHuman);
			} else {
				goingTo = fromHuman;
			}
		}
	}

	public override void OnDamage(DamageInfo info) {
		// Scales the incoming stun chance by a percentage, e.g. 30 makes it 0.3 times normal.
		info.stunChance *= stunChanceMod / 100;

		base.OnDamage(info);
	}

	protected override bool CanBeStunned(DamageInfo info) {
		// A spitting spitter cannot be stunned.
		return state != State.Throwing && base.CanBeStunned(info);
	}

	private void InitAnimations() {
		Animation anim = animation;

		string[] loopingAnims = new string[] { "idle", "walk", "run", "attack" };
		foreach (string name in loopingAnims) {
			anim[name].wrapMode = WrapMode.Loop;
		}
		string[] onceAnims = new string[] { "pain1", "pain2", "death" };
		foreach (string name in onceAnims) {
			anim[name].wrapMode = WrapMode.ClampForever;
		}



		stunable = true;

		// pain_on_move sits on layer 1 as additive so it plays over walking or running without
		// replacing them.
		anim["pain_on_move"].layer = 1;
		anim["pain_on_move"].blendMode = AnimationBlendMode.Additive;
	}

	protected override void Animate(bool firstRun) {
		if (state == State.Staying) {
			if (firstRun) {
				PlayAnimation("idle");
			}
		} else if (state == State.Wandering || state == State.Running) {
			bool isRunning = (state == State.Running);
			string animName = isRunning ? "run" : "walk";
			float animQuotient = isRunning ? 4.4f : .8f;

			if (firstRun && !animation.IsPlaying(animName)) {
				PlayAnimation(animName);
			}

			// Playback speed follows movement speed, e.g. running at 4.4 with scale 1 plays run at
			// speed 1.
			animation[animName].speed = speed / animQuotient / transform.lossyScale.z;

		} else if (state == State.Throwing) {
			if (firstRun) {
				PlayAnimation("attack");
			}
		} else if (state == State.Pain) {
			if (firstRun) {
				PlayAnimationAndAddTime("pain1", "pain2");
			}
		} else if (state == State.Dying) {
			if (firstRun) {
				PlayAnimationAndAddTime("death");
			}
		} else if (state != State.Dead) {
			base.Animate(firstRun);
		}
	}

	protected override void PainWhileMoving() {
		AnimatePainWhileMoving(.5f, "pain_on_move");
	}
}
