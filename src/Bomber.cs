/*
 * A suicide enemy that stands until Mission supplies a target, then walks toward it and blows
 * itself up once a human is within reach, the target is close enough, or it has stalled with
 * humans nearby. Update picks these transitions, and ChangeState queues a delayed nextState that
 * proceedToNextState routes to Stay, Move, PreExplode or Explode. The Preparing state plays the
 * "explode" clip stretched to preparationDuration before the Exploding step deals area damage and
 * kills the bomber. Death from damage also detonates it, but without a second call to OnDying.
 */
using UnityEngine;
using System;

public class Bomber: Special {
	
	GameObject target;
	
	public float stunChanceMod = 30;
	public float explosionDamage = 800;
	public float explosionDamageRandomness = 0.1f;
	public float explosionRadius = 5;
	public float preparationDuration = 1.0f;
	public float explosionDistance = 0.8f;
	
	
	protected override void Awake () {
		base.Awake ();
		LogTo("Char.Bomber");
		
		
		Stay ();
	}
	
	protected override void Start () {
		base.Start ();
		InitAnimations ();
	}
	
	void Stay () {
		StopMovement();
		ChangeState(State.Staying);
	}
	
	void Move () {
		ChangeState(State.Moving);
	}
	
	void PreExplode () {
		StopMovement();
		// Preparing is queued to hand over to Exploding; the timing comes from the clip that
		// Animate starts in the Preparing state.
		ChangeState(State.Preparing, State.Exploding, 0);
	}
	
	void Explode (bool die) {
		// The filter returns false for the bomber itself, so its own blast never damages it, and
		// it calls the camera's OnBomber reaction whenever the player is a candidate.
		Util.ExplosionDealsDamage(explosionDamage,  0,  explosionDamageRandomness, Center(),  explosionRadius,  this, null,  300, delegate (Character c) {
			if (c is Player)
				Scene.Camera.OnBomber();
			
			return c != this;
		});
		
		
		Scene.EffectsManager.DrawBomberBlow(transform.position);
		needRagdoll = true;
		// Explode(true) comes from the state machine and calls OnDying with null, and OnDying only
		// explodes for non-null info, so this cannot recurse; OnDying passes false because it runs
		// the death itself.
		if ( die )
			OnDying(null);
	}
	
	protected override void proceedToNextState () {
		if (nextState == State.Staying) Stay();
		else if (nextState == State.Moving) Move();
		else if (nextState == State.Preparing) PreExplode();
		else if (nextState == State.Exploding) Explode(true);		
		else base.proceedToNextState();
	}
	
	protected override void ChangeState (State newState, State nextState_, float nextStateDelay_) {
		base.ChangeState(newState, nextState_, nextStateDelay_);
	}
	
	protected override void Update () {
		if (state == State.Staying || state == State.Moving) {
			if (!target) target = Mission.GetSpecialTarget();
			// A bomber that is moving and has no target falls back to standing.
			if (!target && state != State.Staying) { Stay(); return; }
		}
			
		if (state == State.Staying) {
			if (target) { Move(); return; }
		}
		else if (state == State.Moving) {
			// The proximity checks are throttled through DoRarely under their own key rather than
			// run every frame.
			if (Util.DoRarely(this, "explosion_check", 0.5f)) {
				//checking for humans inside our explosion radius
				if (Scene.Nearby<Human>(Center(), Radius() + explosionDistance).Count > 0) { 
					PreExplode(); return; 
				}
				
				// Measures against the target with GetIntermediateRange, using the same 0.8
				// threshold as the human check.
				if (GetIntermediateRange(target) <= explosionDistance) { 
					PreExplode(); return; 
				}
				
				
				//checking if we are stuck and should explode right here
				if (updatesDoneInState > 0 && speed < speedBase * 0.1f) {
					float nearbyRange = explosionRadius / 2;
					if (Scene.Nearby<Human>(Center(), nearbyRange).Count > 0) { 
						PreExplode(); return; 
					}
				}
			}
		   
			if (Util.DoRarely(this, "moving_repath", 0.5f)) PlanMovementTo(target.transform.position, speedBase);
		}
		
		base.Update();
	}
	
	public override void UpdateTarget (GameObject newTarget) {
		// Outside Staying and Moving a new target is ignored, so an explosion in progress cannot
		// be cancelled.
		if (target == newTarget) return;
		
		if (state == State.Staying || state == State.Moving) {
			target = newTarget;
			Move();
			return;
		}
	}
	
	protected override void OnDying (DamageInfo info) {
		if (info != null) Explode(false);
		base.OnDying (info);
	}
	
	public override void OnDamage (DamageInfo info) {
		// With stunChanceMod 30 the chance is scaled by 0.3, so an incoming 0.5 stun chance
		// becomes 0.15.
		info.stunChance *= stunChanceMod / 100;
		base.OnDamage (info);
	}
	
	void InitAnimations () {
		string[] repeatingAnimNames = { "idle", "walk"};
		
		foreach (string name in repeatingAnimNames)
			animation[name].wrapMode = WrapMode.Loop;
		
		stunable = true;
		
		animation["pain_on_move"].layer = 1;
		animation["pain_on_move"].blendMode = AnimationBlendMode.Additive;
	}
	
	protected override void Animate (bool firstRun) {
		if (state == State.Staying) {
			if (firstRun) PlayAnimation("idle");
		}
		else if (state == State.Moving) {
			string anim = "walk";
			if (firstRun) PlayAnimation(anim);
			
			//fit walk speed to current speed
			animation[anim].speed = speed / 2.8f / transform.lossyScale.z;
		}
		else if (state == State.Preparing) {
			if (firstRun) {
				string anim = "explode";
				// A 2-second clip with preparationDuration 1 plays at speed 2, so it finishes as
				// the preparation ends.
				float animSpeed = animation[anim].length / preparationDuration;
				PlayAnimationAndAddTime(animSpeed, anim);
			}
		}
		else if (state == State.Pain) {
			if (firstRun) PlayAnimationAndAddTime(1.5f, "pain");
		}
		else if (state == State.Dying) {
			if (firstRun) nextStateDelay += 0.1f; //сделать реагдолл чуть раньше
		}
		else if (state != State.Dead)
			base.Animate(firstRun);
	}
	
	protected override void PainWhileMoving () {
		AnimatePainWhileMoving(0.5f, "pain_on_move");
	}
	
	protected override void OnCreateRagdoll (GameObject ragdoll) {
		if (RagdollManager.instance)
			RagdollManager.instance.Manage(ragdoll);
	}
	
}
