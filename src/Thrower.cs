/*
 * Drives a ranged special that chases a target supplied by Mission or the nearest human, throws
 * arcing projectiles once the path is clear and it is close enough, and reloads when ammo runs
 * out. Throw, Reload, Stay and Chase each set up state through ChangeState, and because Throw
 * queues Throwing again after zero delay, throws repeat until CanThrow fails or ammo is short.
 * During a throw, Update spawns held projectiles in the hands at set fractions of stateProgress,
 * then launches them later in the same state. The ChangeState override releases still-held
 * projectiles on any interruption. LateUpdate scales the stomach bone to show ammo.
 */
using UnityEngine;

public class Thrower : Special {
	// Staying
	public float desiredRange = 12, desiredRangeVariety = 2, // Distance to player he will stay
		fastThrowingRangeMod = .5f, reloadingDamageMod = 1.3f;

	private GameObject targetToChase; // Thrower doesn't chase robes

	// Throwing
	public GameObject projectilePrefab;
	public float throwingDuration = 3, // Seconds
		fastThrowingDuration = 3,
		projectileVelocityX = 5, projectileGravity = -5, projectileDamage = 100,
		usageOfAmmo = 50f, usageOfAmmoFast = 33f, // Percents
		reloadDuration = 4, // Seconds
		interdictionLimit = 1, // Distance in meters by which the projectile can lead a target at most
		inaccuracy = .5f; // Target sphere radius tosses will have to hit
	
	// Keyed by how many projectiles are thrown by the end of the animation
	private float[] throwingNormal = { .58f };
	private float[] throwingFast = { .6f, .76f };

	private const float throwingFromHeight = 1.3f, throwingToHeight = .2f; // In percentages
	/// <summary>
	/// Per-throw flags, indexed like the timing arrays, so each projectile is spawned and thrown
	/// once; Throw clears them.
	/// </summary>
	private bool[] thrown, preThrown;
	private GameObject[] preThrownProjectiles;

	private GameObject leftHand, rightHand, // Points at which projectile appear in hands
		ammoSource; // Bio-weapon supplier for throwing
	/// <summary>
	/// Fractions of stateProgress at which each projectile appears in a hand, before it is thrown
	/// at the matching throwing fraction.
	/// </summary>
	private float[] preThrowingNormal = { .2f },
		preThrowingFast = { .16f, .18f };
	private bool isThrowingFast;
	private float ammo = 100; // 0 means reloading



	// Reloading
	public float reloadMovementChance = 80, reloadMovementRange = 5;
	private Vector3 movingTo;



	protected override void Awake() {
		base.Awake();

		LogTo("Char.Thrower");


		// Sized to the longer of the normal and fast arrays (2) so either mode fits.
		thrown = new bool[Mathf.Max(throwingNormal.Length, throwingFast.Length)];
		preThrown = new bool[Mathf.Max(preThrowingNormal.Length, preThrowingFast.Length)];
		preThrownProjectiles = new GameObject[preThrown.Length];


		InitAnimations();
		

		leftHand = Util.FindChildInHierarchy(this, "LeftHand");
		rightHand = Util.FindChildInHierarchy(this, "RightHand");
		ammoSource = Util.FindChildInHierarchy(this, "stomach_Bone");
	}

	protected override void Start() {
		base.Start();


		Stay();
	}


	private void Stay() {
		StopMovement();
		ChangeState(State.Staying);
	}
	private void Chase() {
		ChangeState(State.Chasing);
	}

	/// <summary>
	/// Requires targetToChase to be set.
	/// </summary>
	private bool InRange(float rangeMod) {
		return Vector3.Distance(transform.position, targetToChase.transform.position) <
			desiredRange * rangeMod;
	}



	// Throwing

	private void Throw() {
		// Refuses to start when one more projectile would drop ammo below zero, e.g. 100 allows
		// two normal throws at 50 and reloads on the third.
		if (ammo - (isThrowingFast ? usageOfAmmoFast : usageOfAmmo) < 0) {
			Reload();
			return;
		}


		StopMovement();
		for (int i = 0; i < thrown.Length; i++) {
			thrown[i] = false;
		}
		for (int i = 0; i < preThrown.Length; i++) {
			preThrown[i] = false;
		}

		// Fast mode is chosen when the target is within half of desiredRange, 6 with the defaults.
		isThrowingFast = InRange(fastThrowingRangeMod);
		SoundManager.PlayExclusive(isThrowingFast ? "Zombie/Thrower/thrower_attack" : "Zombie/Thrower/thrower_attack_2", this.transform.position, 5, 25);
		// Queuing Throwing as the next state with zero delay makes throws repeat back to back.
		ChangeState(State.Throwing, State.Throwing, 0);
	}
	// Reloading
	private void Reload() {
		if (Util.Chance(reloadMovementChance)) {
			// Retreats away from the target, searching a narrower 80 when close and 135 otherwise;
			// otherwise it stays in place.
			movingTo = FindMovement((transform.position - targetToChase.transform.position).normalized, InRange(.5f) ? 80 : 135, reloadMovementRange,
				delegate(Vector3 point) {
					return -(Vector3.Distance(point, transform.position)) + Util.Range(0, 1);
				});
		} else {
			movingTo = transform.position;
		}


		// Ammo refills at the start of reloading; LateUpdate shows the refill through
		// stateProgress instead.
		ammo = 100;
		StopMovement();
		SetHealthBarColor(true);
		// reloadDuration is added to this zero delay in Animate on the first frame of the state.
		ChangeState(State.Reloading, State.Throwing, 0);
	}

	// Should be overridable, yes
	protected override void proceedToNextState() {
		if (nextState == State.Staying) {
			Stay();
		} else if (nextState == State.Chasing) {
			Chase();
		} else if (nextState == State.Throwing) {
			Throw();
		} else if (nextState == State.Reloading) {
			Reload();
		} else {
			base.proceedToNextState();
		}
	}

	protected override void ChangeState(State newState, State nextState_, float nextStateDelay_) {
		// state is still the old state here, so this cleans up whatever the state being left had
		// set up.
		if (state == State.Reloading) {
			SetHealthBarColor(false);
			animation.Stop("reload");
		}


		// Uparent and enable physics on remaining projectiles
		if (state == State.Throwing) {
			for (int i = 0; i < preThrownProjectiles.Length; i++) {
				GameObject projectile = preThrownProjectiles[i];

				// Projectiles not yet spawned are null, and destroyed ones test false, so only
				// projectiles still held are dropped with their captured motion and removed after
				// 3 seconds.
				if (projectile) { // In case the throwing is interrupted in the beginning
					projectile.transform.parent = null;
					projectile.rigidbody.isKinematic = false;
					projectile.rigidbody.position = projectile.transform.position;
					projectile.rigidbody.rotation = projectile.transform.rotation;
					projectile.rigidbody.velocity = projectile.GetComponent<MotionCapture>().Velocity();
					projectile.rigidbody.angularVelocity = projectile.GetComponent<MotionCapture>().AngularVelocity();
                    Singleton.Visual.HideOutline(projectile);
					Destroy(projectile, 3);
					preThrownProjectiles[i] = null;
				}
			}
		}


		base.ChangeState(newState, nextState_, nextStateDelay_);
	}



	/*
	To Throw or not To Throw? That's the question
	*/

	private bool CanThrow(bool canOrNot) {
		// Aims at a fraction of the target's height when it is a Character, else at its pivot.
		Vector3 toPoint = targetToChase.GetComponent<Character>() ?
			targetToChase.GetComponent<Character>().PartialHeight(throwingToHeight) :
			targetToChase.transform.position;
		Vector3 fromPoint = PartialHeight(throwingFromHeight);
		Vector3 distance = toPoint - fromPoint;
		// Half the flight time, so the apex falls at the midpoint of the throw.
		float time = distance.magnitude / 2 / projectileVelocityX; // Assuming x axis is always destination-way


		// Apex estimate: for distance 10, velocity 5 and gravity -5, time 1 puts it 5 along and
		// 2.5 up.
		Vector3 upPoint = fromPoint + Vector3.up * Mathf.Pow(time, 2) * -projectileGravity / 2 +
			distance.normalized * time * projectileVelocityX; // d = vt+at^2/2 for each axis


		// The range is desiredRange minus variety to start throwing (10) and plus variety to stop
		// (14), so the result does not flicker near the edge; the line of sight and both arc
		// halves must also be clear.
		bool canThrow =
			Vector3.Distance(transform.position, targetToChase.transform.position) < desiredRange + (canOrNot ? -1 : 1) * desiredRangeVariety &&
			!Util.AnyObstacles(Center(), toPoint) &&
			!Util.AnyObstacles(fromPoint, upPoint) && !Util.AnyObstacles(upPoint, toPoint);
		Debug.DrawLine(fromPoint, upPoint, Color.blue, 1);
		Debug.DrawLine(upPoint, toPoint, Color.blue, 1);
		// With canOrNot false it answers whether to stop throwing.
		return canOrNot ? canThrow : !canThrow;
	}

	private GameObject IndexToHand(int projectileIndex) {
		return projectileIndex == 0 ? rightHand : leftHand;
	}


	protected override void Update() {
		// Takes a new target from Mission whenever none is held or the old one was destroyed.
		if (!targetToChase) {
			targetToChase = Mission.GetSpecialTarget();
		}
		if ((state == State.Chasing || state == State.Throwing) &&
			!targetToChase) {
			Stay();
			return;
		}


		if (state == State.Staying) {
			// Chase if there's a target
			if (targetToChase) {
				Chase();
				return;
			}
		} else if (state == State.Chasing) {
			// Find other targets closer
			if (Util.DoRarely(this, "find_target", 1.5f)) {
				// Switches to a human within 2 plus its own radius when that human is nearer than
				// the current target.
				Human nearestHuman = Scene.NearbyAny<Human>(transform.position, 2 + Radius());
				Character humanAsChar = nearestHuman;

				if (nearestHuman && (humanAsChar) != targetToChase &&
					Vector3.Distance(transform.position, humanAsChar.transform.position) <
					Vector3.Distance(transform.position, targetToChase.transform.position)) {
					targetToChase = humanAsChar.gameObject;
				}
			}


			// Check if we can throw
			if (Util.DoRarely(this, "throw_check", .9f) && CanThrow(true)) {
				Throw();
				return;
			}


			if (Util.DoRarely(this, "repath", 1)) {
				PlanMovementTo(targetToChase.transform.position, speedBase);
			}
		} else if (state == State.Throwing) {
			// Check if we still can throw
			if (Util.DoRarely(this, "stop_throwing_check", .5f) && CanThrow(false)) {
				Chase();
				return;
			}


			// Root rotation is taken away from the agent so RotateTo can keep facing the target
			// while throwing.
			agent.updateRotation = false;
			RotateTo(targetToChase.transform.position, agent.angularSpeed);


			// Handling projectile display
			float[] preThrowingValues = !isThrowingFast ? preThrowingNormal : preThrowingFast;
			for (int i = 0; i < preThrowingValues.Length; i++) {
				if (!preThrown[i] && stateProgress >= preThrowingValues[i]) {
					preThrown[i] = true;
					// Ammo is spent per projectile as it appears in hand, so a fast throw costs 66
					// in total.
					ammo -= (!isThrowingFast ? usageOfAmmo : usageOfAmmoFast);
					
					GameObject projectileInHand = Instantiate(projectilePrefab, IndexToHand(i).transform.position, Quaternion.identity) as GameObject;
					projectileInHand.transform.parent = IndexToHand(i).transform;
					projectileInHand.transform.localPosition = Vector3.zero;
					projectileInHand.GetComponent<AbstractProjectile>().enabled = false;
					projectileInHand.rigidbody.isKinematic = true;
					projectileInHand.AddComponent<MotionCapture>();

					preThrownProjectiles[i] = projectileInHand;
				}
			}


			// Handling projectile throwing
			float[] throwingValues = !isThrowingFast ? throwingNormal : throwingFast;
			Character enemyChar = targetToChase.GetComponent<Character>();
			// Leads a moving Character by its speed along its direction for the horizontal
			// distance divided by projectileVelocityX, capped at interdictionLimit, e.g. 10 away
			// with velocity 5 gives 2, capped to 1.
			Vector3 toPoint = enemyChar ?
				enemyChar.PartialHeight(throwingToHeight) + Mathf.Min(interdictionLimit,
				Util.ZeroY(Center() - enemyChar.Center()).magnitude / projectileVelocityX) * enemyChar.Speed * enemyChar.Direction :
				targetToChase.transform.position;

			for (int i = 0; i < throwingValues.Length; i++) {
				if (!thrown[i] && stateProgress >= throwingValues[i]) {
					thrown[i] = true;
					

					Vector3 fromPoint = preThrownProjectiles[i].transform.position;
					Vector3 distance = toPoint - fromPoint + inaccuracy * Util.RandomInCircle();
					// Despite its name this is the upward launch speed: half the horizontal flight
					// time times gravity, e.g. 10 away, velocity 5 and gravity -5 give 5.
					float time = distance.magnitude / 2 / projectileVelocityX * -projectileGravity;


					Vector3 velocity = projectileVelocityX * distance.normalized
						+ time * Vector3.up;


					GameObject projectile = AbstractProjectile.Create(projectilePrefab,
						fromPoint, velocity, this);

					var thrProj = projectile.GetComponent<ThrowerProjectile>();

					// Custom gravity and damage only apply when the prefab has a
					// ThrowerProjectile.
					if (thrProj) {
						thrProj.CustomGravity = projectileGravity;
						thrProj.MaxDamage = projectileDamage;
					}


					projectile.rigidbody.position = preThrownProjectiles[i].transform.position;
					projectile.rigidbody.rotation = preThrownProjectiles[i].transform.rotation;
					projectile.rigidbody.angularVelocity = new Vector3(
						Util.Range(0, 360),
						Util.Range(0, 360),
						Util.Range(0, 360));

					// The launched projectile replaces the held one, which is removed.
					Destroy(preThrownProjectiles[i]);
				}
			}
		} else if (state == State.Reloading) {
			if (Util.DoRarely(this, "move", .5f)) {
				PlanMovementTo(movingTo, speedBase);
			}
		}


		base.Update();
	}

	protected override void LateUpdate() {
		// During reload progress stands in for ammo so the stomach visibly refills.
		float ammoPercent = state == State.Reloading ?
			stateProgress : ammo / 100;

		// Ammo 0 gives scale .5, 50 gives 1 and 100 gives 1.5.
		float scaleMod = Mathf.Lerp(.5f, 1.5f, ammoPercent);
		ammoSource.transform.localScale = new Vector3(scaleMod, scaleMod, scaleMod);
		
		base.LateUpdate();
	}

	public override void UpdateTarget(GameObject newTarget) {
		if (targetToChase == newTarget) {
			return;
		}


		// A new target restarts the chase, which also drops any projectiles held mid-throw.
		if (state == State.Staying || state == State.Chasing || state == State.Throwing) {
			targetToChase = newTarget;
			Chase();
		}
	}


	protected override float ModifyDamage(float damage, DamageInfo info) {
		// Takes 1.3 times damage while reloading with the defaults.
		return base.ModifyDamage(damage * (state == State.Reloading ? reloadingDamageMod : 1), info);
	}




	private void InitAnimations() {
		Animation anim = animation;

		anim["idle"].wrapMode = WrapMode.Loop;
		anim["walk"].wrapMode = WrapMode.Loop;
		anim["attack"].wrapMode = WrapMode.ClampForever;
		anim["attack_fast"].wrapMode = WrapMode.ClampForever;

		stunable = false;

		// Pain is additive on layer 1, so it plays over walking instead of replacing it.
		anim["pain"].layer = 1;
		anim["pain"].blendMode = AnimationBlendMode.Additive;

		anim["reload"].wrapMode = WrapMode.Loop;
		anim["reload"].layer = 1;
		anim["reload"].weight = 1;
		// Reload only drives the spine and stomach bones, leaving the legs to the walk animation.
		anim["reload"].AddMixingTransform(Util.QuickFindChild(this, "HIP_Bone/Spine_Bone").transform, true);
		anim["reload"].AddMixingTransform(Util.QuickFindChild(this, "HIP_Bone/stomach_Bone").transform, true);
	}

	protected override void Animate(bool firstRun) {
		if (state == State.Staying) {
			if (firstRun) {
				PlayAnimation("idle");
			}
		} else if (state == State.Chasing || state == State.Reloading) {
			string animName = "walk";

			if (firstRun) {
				PlayAnimation(animName);
			}

			animation[animName].speed = speed / 1.5f / transform.lossyScale.z;
			
			if (state == State.Reloading) {
				if (firstRun) {
					PlayAnimation("reload");
					// Extends the state's timer so reloading lasts reloadDuration before the
					// queued throw.
					nextStateDelay += reloadDuration;
				}

				// Switches to idle once within .01 of the retreat point on the ground plane.
				if (Util.ZeroY(movingTo - transform.position).magnitude < .01f && !animation.IsPlaying("idle")) {
					PlayAnimation("idle");
				}
			}
		} else if (state == State.Throwing) {
			if (firstRun) {
				string animName = isThrowingFast ? "attack_fast" : "attack";
				float throwTime = isThrowingFast ? fastThrowingDuration : throwingDuration;
				
				// Speeds the clip up or down so it lasts the configured throw time, e.g. a 1.5
				// second clip over 3 seconds plays at 0.5.
				float playSpeed = (animation[animName].length / throwTime);
				
				PlayAnimationAndAddTime(playSpeed, animName);
			}
		} else if (state == State.Pain) {
			if (firstRun) {
				PlayAnimationAndAddTime("pain");
			}
		} else if (state == State.Dying) {
			if (firstRun) {
				PlayAnimationAndAddTime("death");

				// Adds 2 seconds to the delay before leaving Dying.
				nextStateDelay += 2;
			}
		} else if (state != State.Dead) {
			base.Animate(firstRun);
		}
	}

	protected override void PainWhileMoving() {
		AnimatePainWhileMoving(1, "pain");
	}
}
