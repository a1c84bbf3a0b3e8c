/*
 * Drives a zombie as a state machine built on Unit. Public API methods switch states, and
 * proceedToNextState sends each scheduled follow-up state back into those same methods. Update
 * runs per-state logic for idling, chasing, melee and push-back. Targets come from weighted random
 * selection over Humans, from sight and sense checks, from nearby zombies spreading aggression, or
 * from whoever hurts it, and are held in targetToAttack. While chasing, the zombie heads for an
 * interception point ahead of the target, rotated by a per-zombie flanking seed so a group
 * surrounds instead of clumping. Animate picks clips per state, and LateUpdate turns the head
 * toward close targets after the animation has posed the skeleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;



public class Zombie : Unit {

    /// <summary>
    /// Largest facing angle at which CheckMelee allows a strike; an ongoing melee switches to Run
    /// once the angle passes twice this, 60°.
    /// </summary>
    const float maxAngleToMelee = 30f;
    /// <summary>
    /// Below this angle RotateToTarget leaves facing to the agent, so small errors don't take
    /// rotation control away from it.
    /// </summary>
    const float minAngleToMelee = 5f;
    /// <summary>
    /// Cap on how far ahead along the target's movement the interception point may be placed; the
    /// cap is halved on the retry in Update.
    /// </summary>
    const float interdictionOffsetMax = 3.0f;
    const float flankingIntermediateCircle = 0.5f;//Distance from flanking intermediate point to the target measured in distance to the target in units.
    /// <summary>
    /// Seconds the WasSummoned status lasts.
    /// </summary>
    const float summonStatusDuration = 15f;

    /// <summary>
    /// Push-back walking speed; OnHurt multiplies it by the pain delay to get the push distance,
    /// and Animate divides by it to scale the pushback_down1 clip.
    /// </summary>
    const float pushBackSpeed = 0.7692308f;//5/6.5f;

    //NOTE: Public fields are to be initialized in the inspector.

    public float meleeDistance = 0.5f;//Measured from zombie's center to target's surface.
    /// <summary>
    /// Damage carried by the HitInfo once per melee cycle.
    /// </summary>
    public float meleeDamage = 200f;
    public float meleeDuration = 1.2f;
    public float meleeDurationRandomness = 0.3f;
    /// <summary>
    /// Fraction of the melee duration after which damage lands; with 0.4 and a 1.2 s duration the
    /// hit comes at 0.48 s.
    /// </summary>
    public float meleeDamageIndent = 0.4f;
    public float wanderingSpeedMod = 0.4f;
    /// <summary>
    /// Multiplier on speedBase used only in the Running state; Chasing moves at plain speedBase.
    /// </summary>
    public float runningSpeedMod = 3f;
    public float senseAroundRadius = 1.5f;//Keep it low so zombie won't sense you sheltering behind a wall.
    /// <summary>
    /// Length of the frontal sight zone: sightCenter and sightRadius turn it into a circle of
    /// radius 10 centred 10 units ahead, reaching from the zombie's center to 20 units in front.
    /// </summary>
    public float sightFrontalMax = 20f;
    public float stopChasingRange = 20f;
    public float hearingRange = 10f;
    public float wanderRangeMin = 1f;
    public float wanderRangeMax = 5f;
    public float wanderAngleAlteration = 180f;		// the further it goes, more the randomness in spot he will attempt to go to is
    public float spreadAgressionRange = 2f;
    public float painStunTime = 0.5f;
    /// <summary>
    /// Through its sine, this also caps the speed ratio fed to Asin in the interception math; 80°
    /// clamps the ratio to about 0.985.
    /// </summary>
    public float interdictionAngleLimit = 80f;		// the higher it is, the more he will try to cut off your route. Keep it at 45 or 80 depending on the visual desired.
    public float flanking = 50f;		// refer to 'flankingSeed' for more details. Keep it at like max '50' to make it realistic.
    // the higher you go, the more your zombies will try to go in the same placestrack you down in one clump - the lower you go, the more you will have your zombies spread in larger circle tryring to cut you off
    public float flankingShift = 10f;	// should be > 0 otherwise youre gonna have clumped zombies again
    /// <summary>
    /// Passed to Util.ChancePerTime to decide when seedFlanking is rerolled during chase planning.
    /// </summary>
    public float changeFlankingChancePerSec = 30f;
    /// <summary>
    /// Rolled once in Awake; a crippled zombie gets speedBase scaled by crippledSpeedMod and uses
    /// the run2 clip when running.
    /// </summary>
    public float crippledChance = 20f;
    public float crippledSpeedMod = 0.7f;
    public bool reactToDamage = true;
    public bool canBeStunned = true;



    //NOTE: Private fields are internal, not set in the inspector.
    public bool demoMode = false;

    public GameObject attackSpecificTarget;//Target that was specified instead of choosing the target automatically.
    /// <summary>
    /// Clip names for chase sounds; a random one plays on Chase, on Run and, during the tutorial,
    /// on each melee hit. They are preloaded in Awake when quality settings allow.
    /// </summary>
    public string[] ChaseSound;


    /// <summary>
    /// Destination of the current Wandering state; getting within agent radius of it ends the
    /// wander.
    /// </summary>
    Vector3 wanderingTo = new Vector3();
    /// <summary>
    /// Keeps damage to one hit per melee cycle; Melee() clears it.
    /// </summary>
    bool meleeDamageWasDealt;
    float headPitch;//Relative to zombie, not to world.
    float headYaw;//Relative to zombie, not to world.
    /// <summary>
    /// Its parity picks the flanking side and its remainder modulo flanking picks the angle;
    /// rerolled by chance while chasing.
    /// </summary>
    int seedFlanking;
    /// <summary>
    /// Used only for the crippled roll.
    /// </summary>
    int seedMovement;
    bool isCrippled;
    float meleeDurationActual;
    GameObject head;
    Quaternion headRestoration;
    Quaternion headRestorationInversed;
    /// <summary>
    /// Set by Appear and read to build the spawn clip name and to choose the ragdoll layer.
    /// </summary>
    SmartSpawnPoint.Appearing appearingType = SmartSpawnPoint.Appearing.None;
    GameObject applyPainTo;
    /// <summary>
    /// True when the last hurt was a stunning bullet hit; selects the push-back branch in Update
    /// and Animate.
    /// </summary>
    bool isPushedBack;
    /// <summary>
    /// Where push-back movement stops, clipped to walkable NavMesh in OnHurt.
    /// </summary>
    Vector3 pushedBackEndPoint;
    /// <summary>
    /// Walk and run clip names are picked once per zombie in InitAnimations, so each zombie moves a
    /// bit differently.
    /// </summary>
    string animWalk;
    string animRun;


	/// <summary>
	/// Order matters here: the seeds and the crippled roll come before InitAnimations, and the
	/// animations are set up before the first state change by Chase or Stay.
	/// </summary>
	protected override void Awake() {
        base.Awake();

        //Initialize the chaotic randomness fields.
        seedFlanking = UnityEngine.Random.Range(0, int.MaxValue);
        seedMovement = UnityEngine.Random.Range(0, int.MaxValue);

        isCrippled = Util.Chance(crippledChance, seedMovement);
        // Scaling speedBase itself slows every movement mode of a crippled zombie, not just
        // walking.
        speedBase = isCrippled ? speedBase * crippledSpeedMod : speedBase;

		// Rolled once, so a zombie keeps the same melee rhythm for its whole life.
		meleeDurationActual = Util.ApplyRandomness(meleeDuration, meleeDurationRandomness);

		head = Util.QuickFindChild(gameObject, "Point01/HIP_locator/Bip01hip_Bone/Bip01spine_Bone/Bip01chest_Bone/Bip01head_Bone");
		// Fixed correction between the head bone's local axes and a forward-looking frame;
		// LateUpdate applies it and its inverse around the look rotation.
		headRestoration = Quaternion.LookRotation(new Vector3(0f, -1f, 0f), new Vector3(-1f, 0f, 0f));
		headRestorationInversed = Quaternion.Inverse(headRestoration);


        InitAnimations();

        if (Singleton.Quality.HitSoundsOnScene && Singleton.Quality.PrecacheSoundEffects) {
            foreach (var sound in ChaseSound) {
                SoundManager.PreloadInBackground(sound);
            }
        }

        // Only zombies driven by local input pick an initial state; for other input sources Update
        // also returns at once.
        if (sourceOfInput == InputFrom.User) {
            if (attackSpecificTarget != null) {
                Chase(attackSpecificTarget);
            } else {
                Stay();
            }
        }
	}

	protected override void Start() {
		base.Start();
	}

    protected override void OnDestroy() {
        base.OnDestroy();
    }


    Vector3 senseCenter() {
        return Center();
    }

    float senseRadius() {
        return senseAroundRadius;
    }


    /// <summary>
    /// Puts the sight circle's center one radius ahead, so its back edge touches Center().
    /// </summary>
    Vector3 sightCenter() {
        return Center() + transform.forward * sightRadius();
    }

    float sightRadius() {
        return sightFrontalMax / 2f;
    }

    #region API

    void Appear() {
        Appear(SmartSpawnPoint.Appearing.None);
    }

    /// <summary>
    /// Appearing is followed by Chasing.
    /// </summary>
    public void Appear(SmartSpawnPoint.Appearing appearingType_) {
        appearingType = appearingType_;
        ChangeState(State.Appearing, State.Chasing);
    }

    public void Sit() {
        ChangeState(State.Sitting);
    }

    /// <summary>
    /// After standing, Chasing runs through proceedToNextState, which calls Chase() and reuses
    /// targetToAttack.
    /// </summary>
    void StandUp() {
        ChangeState(State.StandingUp, State.Chasing);
    }

    public void Lean() {
        ChangeState(State.Leaning);
    }

    /// <summary>
    /// Stops the agent and idles for 1 to 5 seconds before the scheduled Wandering step picks a new
    /// random point.
    /// </summary>
    void Stay() {
        StopMovement();
        ChangeState(State.Staying, State.Wandering, Util.Range(1f, 5f));
    }

    /// <summary>
    /// Picks a point at a random distance between wanderRangeMin and wanderRangeMax, in a direction
    /// varied by wanderAngleAlteration.
    /// </summary>
    void Wander() {
        Wander(transform.position + UnityEngine.Random.Range(wanderRangeMin, wanderRangeMax) * Util.InCircle(wanderAngleAlteration * UnityEngine.Random.Range(-1f, 1f)));
    }

    /// <summary>
    /// OnHearShotSound also uses this to walk toward a gunshot; Staying follows when the wander
    /// ends.
    /// </summary>
    void Wander(Vector3 point) {
        Debug.DrawLine(transform.position, point, new Color(0f, 1f, 0f), 1f);

        wanderingTo = point;
        ChangeState(State.Wandering, State.Staying, Util.Range(10f, maxAngleToMelee));
    }

    /// <summary>
    /// Keeps the current target if there is one; otherwise SelectTarget may return null, and Chase
    /// then falls back to Stay.
    /// </summary>
    public void Chase() {
        Chase(targetToAttack != null ? targetToAttack : SelectTarget());
    }

    /// <summary>
    /// The target is stored before the state checks, so even a call ignored during StandingUp is
    /// picked up when standing finishes and Chasing follows.
    /// </summary>
    public void Chase(GameObject target) {
        targetToAttack = target;

        if (state == State.Sitting) {
            StandUp();
        } else if (state == State.StandingUp && stateProgress < 0.9f) {
            return;
        } else if (!targetToAttack) {
            Stay();
        } else {
            // Starts at walking pace and schedules Running after 0.5 to 4 seconds, so zombies
            // break into a run at staggered times.
            ChangeState(State.Chasing, State.Running, Util.Range(0.5f, 4f));

            if (Singleton.Quality.HitSoundsOnScene && ChaseSound != null && ChaseSound.Length > 0) {
                SoundManager.PlayExclusive(ChaseSound[UnityEngine.Random.Range(0, ChaseSound.Length)], transform.position, 5, 25);
            }
        }
    }

    public void Run() {
        Run(targetToAttack != null ? targetToAttack : SelectTarget());
    }

    /// <summary>
    /// Same checks as Chase, but enters Running at once with no follow-up state.
    /// </summary>
    public void Run(GameObject target) {
        targetToAttack = target;

        if (state == State.Sitting) {
            StandUp();
        } else if (state == State.StandingUp && stateProgress < 0.9f) {
            return;
        } else if (!targetToAttack) {
            Stay();
        } else {
            ChangeState(State.Running);

            if (Singleton.Quality.HitSoundsOnScene && ChaseSound != null && ChaseSound.Length > 0) {
                SoundManager.PlayExclusive(ChaseSound[UnityEngine.Random.Range(0, ChaseSound.Length)], transform.position, 5, 25);
            }
        }
    }

    public void Melee(GameObject target) {
        targetToAttack = target;
        Melee();
    }

    /// <summary>
    /// Each call restarts the cycle and resets the damage flag, so Update can chain swings by
    /// calling it again.
    /// </summary>
    public void Melee() {
        StopMovement();
        meleeDamageWasDealt = false;
        ChangeState(State.Melee);
    }

    #endregion


    /// <summary>
    /// Maps the scheduled state back onto the API methods, so every automatic transition runs the
    /// same setup as a direct call, such as target selection or a fresh random wander point.
    /// </summary>
    protected override void proceedToNextState() {
        if (nextState == State.Appearing) {
            Appear();
        } else if (nextState == State.Sitting) {
            Sit();
        } else if (nextState == State.StandingUp) {
            StandUp();
        } else if (nextState == State.Leaning) {
            Lean();
        } else if (nextState == State.Staying) {
            Stay();
        } else if (nextState == State.Wandering) {
            Wander();
        } else if (nextState == State.Chasing) {
            Chase();
        } else if (nextState == State.Running) {
            Run();
        } else if (nextState == State.Melee) {
            Melee();
        } else {
            base.proceedToNextState();
        }
    }

	#region API

    /// <summary>
    /// With no argument, reports whether it is attacking anyone; with one, only whether that object
    /// is its current target.
    /// </summary>
    public bool IsAttacking(GameObject obj = null) {
        return ((state == State.Chasing || state == State.Running || state == State.Melee) && (obj == null || targetToAttack == obj));
    }

    public GameObject AttackingWhom() {
        return (IsAttacking(null)) ? targetToAttack : null;
    }

    #endregion

    /// <summary>
    /// These idle states are the ones that react to shots, sight checks and spread aggression.
    /// </summary>
    private bool IsIdle() {
        return state == State.Sitting || state == State.Leaning || state == State.Staying || state == State.Wandering;
    }

    protected override void OnCreateRagdoll(GameObject ragdoll) {
        base.OnCreateRagdoll(ragdoll);

        ReplaceTextures(ragdoll);

        //Set ragdoll's layer to "AppearingRagdoll" during a certain period.
        if (previousState == State.Appearing) {
            // Only for spawn types that emerge from floor or walls, and only when death came
            // before 75% of the spawn, is the whole ragdoll hierarchy moved to the
            // AppearingRagdoll layer.
            if (appearingType == SmartSpawnPoint.Appearing.Floor || appearingType == SmartSpawnPoint.Appearing.Wall || appearingType == SmartSpawnPoint.Appearing.UnderWall) {
                if (previousStateProgress < 0.75f) {
                    Util.DoForHierarchy(ragdoll, node => {
                        node.layer = LayerMask.NameToLayer("AppearingRagdoll");
                        return true;
                    });
                }
            }
        }
    }

    /// <summary>
    /// Weighs each Human that passes Scene.FilterChar by attractiveness × 3^(−min(distance,
    /// 25)/10), then picks one at random by weight. The weight falls by a factor of 3 every 10
    /// units: at 10 units it is a third. Beyond 25 units it stays at about 0.064 of attractiveness,
    /// so distant humans can still be chosen.
    /// </summary>
    GameObject SelectTarget() {
        var potentialTargets = new Dictionary<GameObject, float>();

        foreach (Character ch in Scene.CharsAll) {
            Human human = ch as Human;

            if (!human || !Scene.FilterChar(ch, false)) {
                continue;
            }

            var distance = Vector3.Distance(transform.position, human.transform.position);
            potentialTargets[human.gameObject] = human.attractiveness * Mathf.Pow(3, -Mathf.Min(distance, 25) / 10);
        }

        if (potentialTargets.Count > 0) {
            return Util.RandomByWeights(potentialTargets);
        } else {
            log.Error(gameObject, "no targets found for spawned zombie");
            return null;
        }
    }

    /// <summary>
    /// Throttled by Util.DoRarely with period 0.8. It chases the first Human that is inside the
    /// sense circle or the frontal sight circle, has no obstacle between their eyes and has
    /// positive attractiveness; the break limits it to one Chase per check.
    /// </summary>
    void ChaseHumanCheck() {
        if (Util.DoRarely(this, "chase_check", 0.8f)) {
            foreach (Human human in Scene.Humans) {
                var senseSatisfied = (human.Center() - senseCenter()).magnitude <= senseRadius();
                var sightSatisfied = (human.Center() - sightCenter()).magnitude <= sightRadius();
                var obstacleExists = Util.AnyObstacles(Eyes(), human.Eyes());

                if (senseSatisfied || sightSatisfied) {
                    if (!obstacleExists && human.attractiveness > 0) {
                        Chase(human.gameObject);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Melee is possible when the intermediate range is within meleeDistance, the target lies
    /// within 30° of facing, and no obstacle lies between the centers; for a non-Character target
    /// the transform position is the end point.
    /// </summary>
    bool CheckMelee() {
        return GetIntermediateRange(targetToAttack) <= meleeDistance
            && Vector3.Angle(transform.forward, targetToAttack.transform.position - transform.position) <= maxAngleToMelee
            && !Util.AnyObstacles(Center(), targetToAttack.GetComponent<Character>() ? (targetToAttack.GetComponent<Character>().Center()) : (targetToAttack.transform.position));
    }

    /// <summary>
    /// Turns manually toward the target and takes rotation away from the agent; within 5° the agent
    /// keeps control.
    /// </summary>
    void RotateToTarget(Vector3 toTarget) {
        if (Vector3.Angle(transform.forward, toTarget) > minAngleToMelee) {
            agent.updateRotation = false;
            RotateTo(targetToAttack.transform.position, agent.angularSpeed);
        }
    }

    /// <summary>
    /// Runs the per-state logic before base.Update. The early returns for demo mode and non-user
    /// input skip base.Update entirely, and the returns after a state switch also skip it for that
    /// frame.
    /// </summary>
    protected override void Update() {

        if (demoMode) {
            health = 1000000f;
            animation.Play("run");
            return;
        }

        if (sourceOfInput != InputFrom.User) {
            return;
        }

        // An attacking zombie whose target is gone or dead goes back to idling before any state
        // logic reads targetToAttack.
        if (state == State.Chasing || state == State.Running || state == State.Melee) {
            if (!targetToAttack || (targetToAttack.GetComponent<Character>() && targetToAttack.GetComponent<Character>().IsDead())) {
                Stay();
                return;
            }
        }

        if (state == State.Sitting || state == State.Leaning || state == State.Staying) {
            ChaseHumanCheck();
        } else if (state == State.Wandering) {
            ChaseHumanCheck();

            // The wander ends within agent radius of the point, or when PlanMovementTo reports
            // failure.
            if ((wanderingTo - transform.position).magnitude <= agent.radius) {
                Stay();
                return;
            } else {
                var done = PlanMovementTo(wanderingTo, speedBase * wanderingSpeedMod);
                if (!done) {
                    Stay();
                    return;
                }
            }
        } else if (state == State.Chasing || state == State.Running) {
            //NOTE: Need this for zombies to spread agression when trailing.
            if (Util.DoRarely(this, "spread_aggresion", 1.2f)) {
                // Periodically, idle zombies within spreadAgressionRange take on this zombie's
                // target.
                foreach (Zombie zombie in Scene.Nearby<Zombie>(Center(), spreadAgressionRange)) {
                    if (zombie != this) {
                        if (zombie.IsIdle()) {
                            zombie.Chase(targetToAttack);
                        }
                    }
                }
            }

            var toTarget = targetToAttack.transform.position - transform.position;

            // Distance check throttled with period 1; at 20 units or more the chase is dropped.
            if (Util.DoRarely(this, "stop_chase", 1.0f)) {
                if (toTarget.magnitude >= stopChasingRange) {
                    Stay();
                    return;
                }
            }

            if (CheckMelee()) {
                Melee();
                return;
            }

            // Being nearly stopped while chasing means something blocks the way; any other Human
            // within body radius plus 1.2× melee distance is attacked instead.
            if (speed < speedBase * 0.1f) {
                if (Util.DoRarely(this, "meleeable_obstruction_check", 0.7f)) {
                    var humans = Scene.Nearby<Human>(Center(), Radius() + meleeDistance * 1.2f);
                    foreach (Human human in humans) {
                        if (human.gameObject != targetToAttack) {
                            Melee(human.gameObject);
                            return;
                        }
                    }
                }
            }

            // Inside 1.2× melee distance it turns toward the target, so CheckMelee's angle test
            // can pass.
            if (GetIntermediateRange(targetToAttack) <= meleeDistance * 1.2f) {
                RotateToTarget(toTarget);
            }

            // Replans on the first update in the state, then with period 0.3 + 3 × clamp01(0.02 ×
            // distance): 0.9 s at 10 units and 3.3 s at 50 or more, so close chases update faster.
            if (updatesDoneInState == 0 || Util.DoRarely(this, "plan_chasing", 0.3f + 3f * Mathf.Clamp01(0.02f * (targetToAttack.transform.position - transform.position).magnitude))) {
                float actualSpeed = state == State.Chasing ? speedBase : speedBase * runningSpeedMod;

                Character otherCh = targetToAttack.GetComponent<Character>();
                if (!otherCh) {
                    PlanMovementTo(targetToAttack.transform.position, actualSpeed);
                } else {
                    // Tries an interception point with the full offset (coef 1), then with a
                    // halved one (coef 0.5). If neither gives a usable path, it heads straight for
                    // the target, so the loop ends by the second pass.
                    for (int i = 0; ; ++i)	{	        // the if 'i' increments, it will add more flanking and stuff... but better stay close so it will surround and keep him in between no matter what
						float coef = 1f / Mathf.Pow(2f, i);    // Multiplier for intermediates destination.
						// alpha is the angle at the target between the line back to the zombie and
						// the target's movement.
						float alpha = Vector3.Angle(-toTarget, otherCh.Direction);
                        // ksi is the lead angle: the asin of the target-to-zombie speed ratio,
                        // capped by sin(interdictionAngleLimit) and scaled by sin(alpha), so no
                        // lead is taken when the target moves straight toward or away.
                        float ksi = Mathf.Sin(Mathf.Deg2Rad * alpha) * Mathf.Rad2Deg * Mathf.Asin(Mathf.Clamp(otherCh.Speed / actualSpeed, 0f, Mathf.Sin(Mathf.Deg2Rad * interdictionAngleLimit)));
                        // beta is the third angle of the intercept triangle.
                        float beta = Mathf.Abs(180f - alpha - ksi);
                        // The law of sines gives how far ahead of the target the paths meet:
                        // distance / sin(beta) × sin(ksi), capped at 3 × coef. Example: alpha 90°
                        // and speed ratio 0.5 give ksi 30° and beta 60°; at 10 units that is 10 /
                        // 0.866 × 0.5 ≈ 5.8, capped to 3.
                        var interdictionOffset = otherCh.Direction.normalized * Mathf.Min(interdictionOffsetMax * coef, (targetToAttack.transform.position - transform.position).magnitude / Mathf.Sin(Mathf.Deg2Rad * beta) * Mathf.Sin(Mathf.Deg2Rad * ksi));
						Vector3 flankingPoint = otherCh.transform.position + interdictionOffset;

						Debug.DrawLine(transform.position, flankingPoint, new Color(0, 0, 1));
						
                        // Rotates the vector from the interception point to the zombie by
                        // flankingShift ± (seedFlanking mod flanking) degrees and scales it by 0.5
                        // × coef. With flankingShift 10 and a remainder of 20, an even seed gives
                        // 30° and an odd one −10°, so zombies approach from different sides.
                        Vector3 flankingOffset = Quaternion.Euler(0f, flankingShift + (seedFlanking % 2 == 0 ? 1 : -1) * (seedFlanking % flanking), 0f) * ((transform.position - flankingPoint) * flankingIntermediateCircle * coef);

                        // Rerolling the seed mid-chase moves the zombie to a new flank.
                        if (Util.ChancePerTime(changeFlankingChancePerSec, this, "reseed_flanking", 1)) {
                            seedFlanking = UnityEngine.Random.Range(0, int.MaxValue);
                        }

						flankingPoint += flankingOffset;

						var path = new NavMeshPath();
						bool pathFound = NavMesh.CalculatePath(otherCh.transform.position, flankingPoint, -1, path);

                        // Rejects a point whose NavMesh path from the target is more than twice
                        // the straight distance, such as a point behind a wall.
                        bool pathIsSuitable = pathFound && (PathHelper.GetPathLength(path) < (otherCh.transform.position - flankingPoint).magnitude * 2f);

                        if (pathIsSuitable) {
                            var done = PlanMovementTo(flankingPoint, actualSpeed);
                            if (!done) {
                                Stay();
                                return;
                            }
                            break;
                        } else {
                            // Mathf.Min(1, 2) is 1, so the fallback triggers on the second pass.
                            if (i >= Mathf.Min(1, 2)) {
                                var done = PlanMovementTo(otherCh.transform.position, actualSpeed);
                                if (!done) {
                                    Stay();
                                    return;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        } else if (state == State.Melee) {
            // Damage lands once, when the elapsed fraction of the melee duration reaches
            // meleeDamageIndent.
            if (timeSpentInState / meleeDurationActual >= meleeDamageIndent && !meleeDamageWasDealt) {
                meleeDamageWasDealt = true;

                Character ch = targetToAttack.GetComponent<Character>();
                if (ch != null) {
                    ch.OnDamage(new HitInfo(meleeDamage, DamageInfo.Type.Melee, this, mass * transform.forward.normalized, 20, 5, 20, 1, ch.Center(), null, 0));
                }

                if (Tutorial.IsRunning()) {
                    //NOTE: This should be in Zombie.cs, because Human.cs checks for nearby zombies.
                    var sounds = ChaseSound;
                    if (sounds != null && sounds.Length > 0) {
                        SoundManager.PlayExclusive(sounds[UnityEngine.Random.Range(0, ChaseSound.Length)], transform.position + Vector3.up * 1.5f, 5, 25);
                    }
                }
            }

            // At the end of the cycle, a Character target gets another swing through Melee(),
            // which resets the damage flag; anything else ends the attack.
            if (timeSpentInState >= meleeDurationActual) {
                if (targetToAttack.GetComponent<Character>()) {
                    //Assume that the character is still within the melee range, and the animal/zombie continues bashing.
                    Melee();
                } else {
                    Stay();
                }
                return;
            } else {
                Vector3 toTarget = targetToAttack.transform.position - transform.position;

                RotateToTarget(toTarget);

                // The target has escaped beyond 2× melee distance or more than 60° off facing.
                if (GetIntermediateRange(targetToAttack) > meleeDistance * 2 || Vector3.Angle(transform.forward, toTarget) > maxAngleToMelee * 2) {
                    agent.speed = speedBase * 0.1f;	// a bit surprising patch for slowing him down so the player has time for a potential strike.
                    Run(targetToAttack);			// bash, then stop
                    return;
                }
            }
        } else if (state == State.Pain && isPushedBack) {
            // Moves toward pushedBackEndPoint at push-back speed while facing away from it, toward
            // where the hit came from; the 0.1 check avoids turning on a near-zero vector.
            PlanMovementTo(pushedBackEndPoint, pushBackSpeed);

            agent.updateRotation = false;
            if (Vector3.Distance(transform.position, pushedBackEndPoint) > 0.1f) {
                RotateTo(transform.position + (transform.position - pushedBackEndPoint), agent.angularSpeed);
            }
        }

        base.Update();
	}

	/// <summary>
	/// Runs after animation has posed the skeleton, so the head rotation added here overrides the
	/// clip for this frame.
	/// </summary>
	protected override void LateUpdate() {
		if (animation.isPlaying) {
			Quaternion headOwn = head.transform.rotation * headRestoration;
			bool isLookingAtTarget = false;

			if (state == State.Chasing || state == State.Running) {

				if (targetToAttack != null)	{
					// Head tracking happens only for chased targets nearer than 4 units.
					if ((targetToAttack.transform.position - transform.position).magnitude < 4f) {

						// Recomputes the head goal through Util.DoRarelyReal with period 0.1,
						// aiming at half height of a Character target or at the raw position
						// otherwise.
						if (Util.DoRarelyReal(this, "rotate_head", 0.1f)) {
                            Quaternion toTarget = Quaternion.LookRotation((targetToAttack.GetComponent<Character>() ? targetToAttack.GetComponent<Character>().PartialHeight(0.5f) : targetToAttack.transform.position) - head.transform.position);

							Vector3 target = headOwn * new Vector3(0f, 0f, 1f);
							Vector3 source = toTarget * new Vector3(0f, 0f, 1f);
							// Minimal rotation from the head's current facing to the target
							// direction; its Euler angles become the relative pitch and yaw.
							Quaternion toTargetMinimal = Quaternion.FromToRotation(target, source);
							float pitch = toTargetMinimal.eulerAngles.x;
							float yaw = toTargetMinimal.eulerAngles.y;
							// Euler angles come in 0–360, so values over 180 wrap to negative and
							// the clamps work symmetrically: 350° becomes −10°.
							if (pitch > 180f)
								pitch -= 360f;
							if (yaw > 180f)
								yaw -= 360f;
							pitch = Mathf.Clamp(pitch, -20f, 20f);
							yaw = Mathf.Clamp(yaw, -70f, 70f);
							// Moves toward the clamped angles by at most 200° × deltaTime per
							// step.
							headPitch = Mathf.MoveTowards(headPitch, pitch, Time.deltaTime * 200f);
							headYaw = Mathf.MoveTowards(headYaw, yaw, Time.deltaTime * 200f);
						}
						
						isLookingAtTarget = true;
					}
				}
			}

			// Without a target, the head eases back to neutral at the same rate.
			if (!isLookingAtTarget) {
				headPitch = Mathf.MoveTowards(headPitch, 0f, Time.deltaTime * 200f);
				headYaw = Mathf.MoveTowards(headYaw, 0f, Time.deltaTime * 200f);
			}
			
			Quaternion qRotQ = Quaternion.Euler(headPitch, headYaw, 0f);
			// Applies the relative pitch and yaw on top of the animated head pose, then undoes the
			// correction frame.
			head.transform.rotation = qRotQ * headOwn * headRestorationInversed;
		}

		base.LateUpdate();
	}

	#region Callbacks

    /// <summary>
    /// Sitting and standing-up zombies are never stunned, and no zombie is when canBeStunned is
    /// off.
    /// </summary>
    protected override bool CanBeStunned(DamageInfo info) {
        return canBeStunned
                && state != State.Sitting
                && state != State.StandingUp
                && base.CanBeStunned(info);
    }

    public override void OnHearShotSound(Vector3 point) {
        if (IsIdle()) {
            // An idle zombie walks toward a shot heard within hearingRange if nothing lies between
            // its center and the point.
            if ((Eyes() - point).magnitude <= hearingRange && !Util.AnyObstacles(Center(), point)) {
                Wander(point);
            }
        }
    }


    protected override void OnHurt(DamageInfo info) {
        // Only bullet hits that can stun cause a push-back. The flag must be set before
        // base.OnHurt, which starts the Pain state.
        isPushedBack = info.type == DamageInfo.Type.Bullet && CanBeStunned(info);

        base.OnHurt(info);

        if (isPushedBack) {
            NavMeshHit hit;
            // Push distance is nextStateDelay × pushBackSpeed as read after base.OnHurt, so 1.3 s
            // of delay gives about 1 unit. The direction is away from the source, or straight back
            // if there is none.
            Vector3 back = (info.source ? ((transform.position - info.source.transform.position).normalized): (-transform.forward)) * nextStateDelay * pushBackSpeed;
            Debug.DrawLine(transform.position, transform.position + back, new Color(1, 0, 1), 1);
            // NavMesh.Raycast stops at the walkable area's edge, so the end point stays on the
            // NavMesh.
            NavMesh.Raycast(transform.position, transform.position + back, out hit, agent.walkableMask);
            pushedBackEndPoint = hit.position;
        }

        // When hurt by an attractive Human it is not already attacking, a zombie that isn't
        // appearing turns on that Human. In Pain it only swaps the target and leaves the Pain
        // state in place.
        if (reactToDamage) {
            if (state != State.Appearing) {
                if (info.source && !IsAttacking(info.source.gameObject)) {
                    Human human = info.source as Human;
                    if (human && human.attractiveness > 0) {
					    GameObject exAttacker = info.source.gameObject;

						if (state != State.Pain) {
							Run(exAttacker);
						} else {
							targetToAttack = exAttacker;
						}
                    }
                }
            }
        }
    }

    protected override void OnDying(DamageInfo info) {
        //Achievements, quest goal progress.
        if (info != null && info.source is Human) {
            PlayerData.Instance.ProgressGoal(Goal.Type.KillCommonInfected);
        }

        // Forces a ragdoll for zombies killed mid-spawn, which OnCreateRagdoll may then move to a
        // separate layer.
        if (state == State.Appearing) {
            needRagdoll = true;
        }

        base.OnDying(info);
    }

    #endregion


	void InitAnimations() {

        //Initialize common zombie's animations.
		if (demoMode) {
			animation["run"].speed = 1f + UnityEngine.Random.value * 0.5f;
		}

        // Locomotion, idle and pose clips loop; spawn, pain and stand-up clips hold their last
        // frame, so the pose stays until the state changes.
        foreach (var animName in new string[] { "idle", "idle2", "run", "run2", "run3", "run4", "walk", "slow_walk1", "slow_walk2", "slow_walk3", "sit", "stand_near_wall" }) {
            animation[animName].wrapMode = WrapMode.Loop;
        }

        // Sets up a spawn_ clip for each Appearing value that has one, using the same name Animate
        // builds.
        foreach (SmartSpawnPoint.Appearing type in Enum.GetValues(typeof(SmartSpawnPoint.Appearing))) {
            var key = "spawn_" + type.ToString().ToLower();
            if (animation[key]) {
                animation[key].wrapMode = WrapMode.ClampForever;
            }
        }

        foreach (var animName in new string[] { "pain1", "pain2", "pain3", "stand_up" }) {
            animation[animName].wrapMode = WrapMode.ClampForever;
        }

        // pushback1 plays once on layer 1, from the chest down the hierarchy, over the base layer.
        animation["pushback1"].wrapMode = WrapMode.Once;
        animation["pushback1"].layer = 1;
        animation["pushback_down1"].wrapMode = WrapMode.ClampForever;

        // pushback_down1 drives the root chain down to the spine without children, plus both legs
        // recursively, and leaves the upper body to pushback1.
        animation["pushback_down1"].AddMixingTransform(Util.QuickFindChild(this, "Point01").transform, false);
        animation["pushback_down1"].AddMixingTransform(Util.QuickFindChild(this, "Point01/HIP_locator").transform, false);
        animation["pushback_down1"].AddMixingTransform(Util.QuickFindChild(this, "Point01/HIP_locator/Bip01hip_Bone").transform, false);
        animation["pushback_down1"].AddMixingTransform(Util.QuickFindChild(this, "Point01/HIP_locator/Bip01hip_Bone/Bip01spine_Bone").transform, false);

        animation["pushback1"].AddMixingTransform(Util.QuickFindChild(this, "Point01/HIP_locator/Bip01hip_Bone/Bip01spine_Bone/Bip01chest_Bone").transform, true);

        animation["pushback_down1"].AddMixingTransform(Util.QuickFindChild(this, "Point01/HIP_locator/Bip01hip_Bone/Bip01L_thigh_Bone").transform, true);
        animation["pushback_down1"].AddMixingTransform(Util.QuickFindChild(this, "Point01/HIP_locator/Bip01hip_Bone/Bip01R_thigh_Bone").transform, true);

        // Body pain clips play on layer 1 over the spine and its children, so the upper body
        // flinches while locomotion continues.
        applyPainTo = Util.QuickFindChild(this, "Point01/HIP_locator/Bip01hip_Bone/Bip01spine_Bone");
        var painAnimations = new string[] { "pain_body1", "pain_body2", "pain_body3", "pain_body4" };
        foreach (var anim in painAnimations) {
            animation[anim].layer = 1;
            animation[anim].AddMixingTransform(applyPainTo.transform, true);
        }

        // Per-zombie gait: one of three slow walks, and a run picked by weights 50/30/20.
        animWalk = Util.RandomFrom(new string[] { "slow_walk1", "slow_walk2", "slow_walk3" });
        animRun = Util.RandomByWeights(new Dictionary<string, float>{
                    {"run",     50},
                    {"run3",    30},
                    {"run4",    20}
                });
	}

	protected override void Animate(bool firstRun) {
        if (state == State.Appearing) {
            if (firstRun) {
                PlayAnimationAndAddTime(0, 1f, "spawn_" + appearingType.ToString().ToLower());
            }
        } else if (state == State.Sitting) {
            if (firstRun) {
                PlayAnimation("sit");
            }
        } else if (state == State.StandingUp) {
            if (firstRun) {
                PlayAnimationAndAddTime("stand_up");
            }
        } else if (state == State.Leaning) {
            if (firstRun) {
                PlayAnimation("stand_near_wall");
            }
        } else if (state == State.Staying) {
            if (firstRun) {
                PlayAnimation("idle", "idle2");
            }
        } else if (state == State.Wandering || state == State.Chasing || state == State.Running) {
            // Running uses run2 for a crippled zombie and the chosen run otherwise; Chasing uses
            // walk, and Wandering the chosen slow walk.
            var animation = state == State.Running ? (isCrippled ? ("run2") : (animRun)) : (state == State.Chasing ? ("walk") : (animWalk));
            if (firstRun) {
                PlayAnimation(animation);
            }
            // Playback speed follows actual speed divided by the clip's reference speed and the
            // model's scale, so running at 3.3 with scale 1 plays at 1×. The max with 0.001 keeps
            // it above zero.
            var maxSpeed = state == State.Running ? 3.3f : (state == State.Chasing ? 1.67f : 0.5f);
            this.animation[animation].speed = Mathf.Max(speed, 0.001f) / maxSpeed / transform.lossyScale.z;
        } else if (state == State.Melee) {
            if (firstRun) {
                // Prefers a clip that isn't already playing, so consecutive swings vary; if all
                // four are playing, any of them may be chosen.
                var meleeAnims = new List<string>{"attack1","attack2","attack3","attack4"}; 
                var notCurrentlyPlaying = new List<string>(meleeAnims);
                foreach (var name in meleeAnims) {
                    if (this.animation.IsPlaying(name)) {
                        notCurrentlyPlaying.Remove(name);
                    }
                }
                var animation = Util.RandomFrom((notCurrentlyPlaying.Count > 0 ? notCurrentlyPlaying : meleeAnims).ToArray());
                // Clips longer than the melee duration are sped up to fit: a 1.8 s clip in a 1.2 s
                // cycle plays at 1.5×. Shorter clips play at normal speed.
                float speed_ = this.animation[animation].length > meleeDurationActual ? (this.animation[animation].length / (meleeDurationActual)) : 1f;
                PlayAnimation(speed_, animation);
                PlayAnimationQueued("idle");
            }
        } else if (state == State.Pain) {
            if (firstRun) {
                if (!isPushedBack) {
                    PlayAnimation("pain1", "pain2", "pain3");
                    // Plain pain adds a randomised stun time to the state delay.
                    nextStateDelay += Util.ApplyRandomness(painStunTime, 0.2f);
                } else {
                    PlayAnimationAndAddTime("pushback1");
                    PlayAnimation("pushback_down1");
                }
            }
            // Scales the push-back leg clip to actual movement speed, as for locomotion.
            animation["pushback_down1"].speed = Mathf.Max(speed, 0.001f) / pushBackSpeed / transform.lossyScale.z;
        } else if (state == State.Dying) {
            if (firstRun) {
                PlayAnimationAndAddTime("death1", "death2", "death3");
            }
        } else if (state == State.Dead) {
            //Nothing, stay in the death animation.
        } else {
            base.Animate(firstRun);
        }
	}

	protected override void PainWhileMoving() {
		// Pain while moving uses the layer-1 body clips set up in InitAnimations.
		AnimatePainWhileMoving(0.2f, "pain_body1", "pain_body3", "pain_body4");
	}

    public void WasSummoned() {
        SetCharStatus(CharStatus.WasSummoned, summonStatusDuration);
    }

    protected override void OnDrawGizmos() {
        // Gizmos are drawn only in play mode.
        if (!Application.isPlaying) {
            return;
        }

        base.OnDrawGizmos();
    }
}
