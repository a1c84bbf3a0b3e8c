/*
 * Drives a nav-mesh-steered enemy. Awake sizes the NavMeshAgent from the character controller and
 * builds a child kinematic capsule on the dynamic-obstacle layer. Each Update and state change
 * runs CheckDynamicObstacles, which casts toward the agent's steering target. When that cast is
 * blocked, it halts the agent and enables the capsule. Subclasses move through PlanMovementTo,
 * MoveStraight and FindMovement. Hand hits may sever a limb and hide its bone in a fixed list,
 * which LateUpdate rescales each frame and OnCreateRagdoll replays on the ragdoll.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Unit : Character
{
	protected delegate float PointMetric(Vector3 point);

	/// <summary>
	/// This is the capacity of _hiddenBones; HideBone does not record bones past this count.
	/// </summary>
	private const int MaxHiddenBones = 48;

	public float speedBase = 1.0f;
	public float speedMaxRandomness = 0.5f;
	public float acceleration = 10f;

	public float ArmorHitzoneDamageFactor = 0.5f;
	
	public GameObject HeadHitzone;
	public GameObject HeadBone;
	
	public GameObject LeftHandHitzone;
	public GameObject LeftHandBone;
	public GameObject LeftHandPrefab;
	
	public GameObject RightHandHitzone;
	public GameObject RightHandBone;
	public GameObject RightHandPrefab;
	
	public GameObject ArmorHitzone1;
	public GameObject ArmorHitzone2;
	
	protected NavMeshAgent agent;
	protected bool stunable = true;
	
	private Vector3? movingTo;
	
	private bool obstacled;
	public bool Obstacled => obstacled;
	
	private GameObject obstacle;

	private Vector3 lastSteeringTarget;
	
	private int _numDismemberedParts;
	
	private Transform[] _hiddenBones = new Transform[MaxHiddenBones];
	private int _numHiddenBones;

	protected override void Awake()
	{
		base.Awake();

		agent = GetComponent<NavMeshAgent>();
		agent.radius = characterController.radius + navigationRadiusIncrement;

		// The randomized value is kept in speedBase, so MoveStraight caps this unit's speed at it.
		speedBase = Util.ApplyRandomness(speedBase, speedMaxRandomness);
		agent.speed = speedBase;

		agent.acceleration = acceleration;

		// Other units' casts in CheckDynamicObstacles only see this capsule while it is active,
		// which happens only while this unit is blocked. Its height is a tenth of the
		// controller's.
		obstacle = new GameObject("Obstacle", typeof(Rigidbody), typeof(CapsuleCollider));
		obstacle.transform.parent = transform;
		obstacle.transform.localPosition = Vector3.zero;
		obstacle.rigidbody.isKinematic = true;
		obstacle.layer = Const.LayerDynamicObstacle;
		obstacle.GetComponent<CapsuleCollider>().center = characterController.center;
		obstacle.GetComponent<CapsuleCollider>().height = characterController.height * 0.1f;
		obstacle.GetComponent<CapsuleCollider>().radius = characterController.radius;
		obstacle.active = false;

		if (LeftHandPrefab)
		{
			Scene.RagdollManager.Preinstance(LeftHandPrefab);
		}

		if (RightHandPrefab)
		{
			Scene.RagdollManager.Preinstance(RightHandPrefab);
		}
	}

	protected override void Start()
	{
		base.Start();
	}

	protected override void OnActivate()
	{
		Singleton.GameEvents.OnEnemySpawned.Invoke(this);
		
		base.OnActivate();
	}

	/// <summary>
	/// When always is false, the cast reruns only while a destination is set and one of three
	/// things holds: the steering target moved more than 0.01, the unit is within 0.01 of it, or
	/// the occasional DoRarely check fires. Otherwise the previous obstacled result is reapplied
	/// below.
	/// </summary>
	private void CheckDynamicObstacles(bool always)
	{
		if (always ||
		    (
			    movingTo != null &&
			    (
				    (agent.steeringTarget - lastSteeringTarget).magnitude > 0.01f ||
				    (agent.steeringTarget - transform.position).magnitude < 0.01f ||
				    Util.DoRarely(this, "reobstacle", 0.5f)
			    ))
		   )
		{
			lastSteeringTarget = agent.steeringTarget;
			
			CharacterController controller = characterController;
			Vector3 direction = (agent.steeringTarget - transform.position).normalized;
			float distance = Mathf.Min(2f, (agent.steeringTarget - transform.position).magnitude);
			// The capsule spans 10% to 90% of the controller's straight section, with a tenth of
			// Radius() as its radius, over at most 2 units. Example: radius 0.5 and height 2 give
			// endpoints 0.6 and 1.4 above the feet.
			obstacled = Physics.CapsuleCast(transform.position + Vector3.up * (controller.radius + 0.1f * (controller.height - 2 * controller.radius)),
			                                transform.position + Vector3.up * (controller.radius + 0.9f * (controller.height - 2 * controller.radius)),
			                                Radius() * 0.1f,
			                                direction,
			                                out RaycastHit _,
			                                distance,
			                                1 << Const.LayerDynamicObstacle);
			
			Debug.DrawLine(transform.position, transform.position + direction * distance, new Color(1, 1, 0));
		}

		// A blocked unit gets zero speed, velocity and agent radius, and exposes its obstacle
		// capsule. Speed is not restored here; the next PlanMovementTo sets it again.
		if (obstacled)
		{
			agent.speed = 0;
			agent.velocity = Vector3.zero;
			obstacle.active = true;
			agent.radius = 0;
		}
		else
		{
			obstacle.active = false;
			agent.radius = characterController.radius + navigationRadiusIncrement;
		}
	}

	protected override void Update()
	{
		CheckDynamicObstacles(false);
		base.Update();
	}

	protected override void LateUpdate()
	{
		// Update invisible bones to avoid messed visuals when these bones are animated
		for (int i = 0; i < _numHiddenBones; i++)
		{
			_hiddenBones[i].localScale = Dismemberment.InvisibleBoneScale;
		}
		
		base.LateUpdate();
	}

	protected override void ChangeState(State newState, State nextState_, float nextStateDelay_)
	{
		// Every state change forces a fresh cast, skipping the steering-target heuristics.
		CheckDynamicObstacles(true);
		base.ChangeState(newState, nextState_, nextStateDelay_);
	}

	/// <summary>
	/// The NavMeshAgent moves the unit, so speed is read back from the agent's actual velocity and
	/// direction from the current facing.
	/// </summary>
	protected override void UpdateMovement()
	{
		NavMeshAgent nma = GetComponent<NavMeshAgent>();
		speed = nma.velocity.magnitude;
		direction = transform.forward;
	}

	/// <summary>
	/// Clearing movingTo makes the next PlanMovementTo treat its point as a new destination and
	/// resume the agent.
	/// </summary>
	protected void StopMovement()
	{
		agent.Stop();
		agent.ResetPath();
		agent.velocity = Vector3.zero;
		movingTo = null;
	}

	/// <summary>
	/// Returns whether a usable path exists. A point within 0.1 of the current movingTo keeps the
	/// old destination. For example, (0,0,0.05) after (0,0,0) is ignored, but (0,0,0.2) replaces it
	/// and resumes the agent.
	/// </summary>
	protected bool PlanMovementTo(Vector3 point, float desiredSpeed)
	{
		agent.speed = desiredSpeed;
		agent.autoRepath = false;
		
		bool firstTime                            = movingTo == null ||
		                                            (point - (Vector3) movingTo).magnitude >= 0.1f;

		if (firstTime)
		{
			movingTo = point;
			agent.Resume();
		}

		agent.SetDestination((Vector3) movingTo);
		
		CheckDynamicObstacles(firstTime);
		
		// A repeat call with no path fails. On a first call the path may still be computing, so
		// only an invalid status fails.
		if (!firstTime && !agent.hasPath)
		{
			return false;
		}

		return agent.pathStatus != NavMeshPathStatus.PathInvalid;
	}

	/// <summary>
	/// Moves without the agent's path. Speed steps toward speedBase by acceleration per second,
	/// clamped to plus or minus speedBase. Example: acceleration 10 at deltaTime 0.02 adds 0.2 per
	/// frame.
	/// </summary>
	protected void MoveStraight(Vector3 point)
	{
		direction = (point - transform.position).normalized;

		speed += Mathf.Sign(speedBase - speed) * agent.acceleration * Time.deltaTime;
		speed =  Mathf.Clamp(speed, -speedBase, speedBase);
	}
	
	/// <summary>
	/// Fans samples from -spreadAngle up to spreadAngle around spreadDirection, in random steps of
	/// 30 to 45 degrees. It clips each ray at the nav-mesh edge and returns the point with the
	/// lowest metric. For example, a spreadAngle of 90 yields four to six samples.
	/// </summary>
	protected Vector3 FindMovement(Vector3 spreadDirection, float spreadAngle, float rangeMax, PointMetric metric)
	{
		List<KeyValuePair<Vector3, float>> points = new List<KeyValuePair<Vector3, float>>();
		
		for (float angle = -spreadAngle; angle < spreadAngle; angle += Util.Range(30f, 45f))
		{
			Vector3 target = transform.position + Quaternion.Euler(0, angle, 0) * (spreadDirection * rangeMax);

			NavMesh.Raycast(transform.position, target, out var navHit, -1);
			Vector3 point = navHit.hit ? navHit.position : target;

			// The offset is scaled to 90%, so a hit 5 units away becomes 4.5.
			point = transform.position + (point - transform.position) * 0.9f;
			
			points.Add(new KeyValuePair<Vector3, float>(point, metric(point)));

			Debug.DrawLine(transform.position, point, new Color(1, 0.5f, 0.0f));
			Debug.DrawLine(target, point, new Color(0.5f, 0.5f, 0.5f));
		}
		
		points.Sort((a, b) => a.Value.CompareTo(b.Value));

		return points[0].Key;
	}

	protected override bool CanBeStunned(DamageInfo info)
	{
		return stunable && base.CanBeStunned(info);
	}

	/// <summary>
	/// A stun halts movement. A hit that can only cause pain plays PainWhileMoving and leaves the
	/// current path in place.
	/// </summary>
	protected override void OnHurt(DamageInfo info)
	{
		if (CanBeStunned(info))
		{
			StopMovement();
		}
		else if (CanBePained(info))
		{
			PainWhileMoving();
		}
		base.OnHurt(info);
	}

	/// <summary>
	/// Movement, the controller and obstacle avoidance are all shut off before the base dying logic
	/// runs.
	/// </summary>
	protected override void OnDying(DamageInfo info)
	{
		StopMovement();
		characterController.enabled = false;						
		agent.obstacleAvoidanceType = ObstacleAvoidanceType.NoObstacleAvoidance;
		
		base.OnDying(info);
	}

	/// <summary>
	/// Nulling HeadHitzone means later hits are no longer tagged as head hits in OnDamage.
	/// </summary>
	public override void OnHeadshot(DamageInfo info_)
	{
		if (HeadBone) 
		{
			Scene.EffectsManager.DrawHeadshot(HeadBone.transform.position);
			HeadHitzone = null;
			HideBone(HeadBone.transform, Vector3.up, RagdollManager.LimbType.Hand);
			SoundManager.Play("skill_shot", 2000, false);
		}
		
		base.OnHeadshot(info_);
	}

	/// <summary>
	/// Only HitInfo with a hit object is examined. A hand hit severs the hand with probability
	/// defragChance, launching the prefab at momentum divided by mass. The hitzone is then nulled
	/// so the same hand cannot be severed again. Armor hits scale damage, e.g. 40 × 0.5 = 20.
	/// </summary>
	public override void OnDamage(DamageInfo info_)
	{
		if (info_ is HitInfo hitInfo)
		{
			if (hitInfo.hitObject)
			{
				if (hitInfo.hitObject == HeadHitzone)
				{
					if (hitInfo.type == DamageInfo.Type.Bullet)
					{
						hitInfo.hitZone = DamageInfo.HitZone.Head;
					}
				}
				else if (hitInfo.hitObject == LeftHandHitzone)
				{
					if (Util.Chance(hitInfo.defragChance))
					{
						var part = Scene.RagdollManager.Instantiate(LeftHandPrefab);
						part.transform.parent = Scene.Groups.Ragdolls;
						part.transform.position = LeftHandBone.transform.position;
						part.transform.eulerAngles = LeftHandBone.transform.eulerAngles;
						part.rigidbody.velocity = hitInfo.momentum / part.rigidbody.mass;
						OnDismember(part);
						
						if (RagdollManager.instance)
						{
							RagdollManager.instance.Manage(part);
						}
						
						LeftHandHitzone = null;
						HideBone(LeftHandBone.transform, Vector3.forward, RagdollManager.LimbType.Hand);

						// The weapon reported is the Human source's current weapon; any other
						// source reports null.
						Singleton.GameEvents.OnEnemyDismemberment.Invoke(hitInfo.source, this, hitInfo.source is Human ? ((Human) hitInfo.source).Inventory.Weapon : null, null, false);
						_numDismemberedParts++;
					}
				}
				else if (hitInfo.hitObject == RightHandHitzone)
				{
					if (Util.Chance(hitInfo.defragChance))
					{
						var part = Scene.RagdollManager.Instantiate(RightHandPrefab);
						part.transform.parent = Scene.Groups.Ragdolls;
						part.transform.position = RightHandBone.transform.position;
						part.transform.eulerAngles = RightHandBone.transform.eulerAngles;
						part.rigidbody.velocity = hitInfo.momentum / part.rigidbody.mass;
						OnDismember(part);
						
						if (RagdollManager.instance)
						{
							RagdollManager.instance.Manage(part);
						}
						
						RightHandHitzone = null;
						HideBone(RightHandBone.transform, -Vector3.forward, RagdollManager.LimbType.Hand);
						
						Singleton.GameEvents.OnEnemyDismemberment.Invoke(hitInfo.source, this, hitInfo.source is Human ? ((Human) hitInfo.source).Inventory.Weapon : null, null, false);
						_numDismemberedParts++;
					}
				}
				else if (ArmorHitzone1 && hitInfo.hitObject == ArmorHitzone1 || ArmorHitzone2 && hitInfo.hitObject == ArmorHitzone2)
				{
					hitInfo.damage *= ArmorHitzoneDamageFactor;
				}
			}
		}

		base.OnDamage(info_);
	}

	/// <summary>
	/// The base creates the ragdoll first, and then each bone hidden on the living unit is hidden
	/// on its Dismemberment too. A ragdoll without that component is handed to RagdollManager
	/// instead.
	/// </summary>
	protected override void OnCreateRagdoll(GameObject ragdoll)
	{
		base.OnCreateRagdoll(ragdoll);
		
		Dismemberment d = ragdoll.GetComponent<Dismemberment>();
		
		if (d)
		{
			if (HeadBone && IsHidden(HeadBone.transform))
			{
				d.Dismember(d.HeadBone, Dismemberment.Mode.HideBone);
			}
			if (LeftHandBone && IsHidden(LeftHandBone.transform))
			{
				d.Dismember(d.LeftHandBone, Dismemberment.Mode.HideBone);
			}
			if (RightHandBone && IsHidden(RightHandBone.transform))
			{
				d.Dismember(d.RightHandBone, Dismemberment.Mode.HideBone);
			}
		}
		else if (RagdollManager.instance)
		{
			RagdollManager.instance.Manage(ragdoll);
		}
	}

	public virtual void OnHearShotSound(Vector3 point)
	{
	}
	
	/// <summary>
	/// Head hits multiply damage by the hit's criticalMod, capped at 1.25 for Special units. For
	/// example, criticalMod 2 gives ×1.25 on a Special and ×2 on other units. The cast requires
	/// head-zone infos to be HitInfo.
	/// </summary>
	protected override float ModifyDamage(float damage, DamageInfo info)
	{
		return base.ModifyDamage(damage * (info.hitZone == DamageInfo.HitZone.Head ? Mathf.Min(((HitInfo) info).criticalMod, this is Special ? 1.25f : float.MaxValue) : 1), info);
	}
	
	public int NumDismemberedParts => _numDismemberedParts;
	
	protected bool IsHidden(Transform bone)
	{
		for (int i = 0; i < _numHiddenBones; i++)
		{
			if (_hiddenBones[i] == bone)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The joint effect always plays, but each bone is recorded only once and only while there is
	/// room.
	/// </summary>
	protected void HideBone(Transform bone, Vector3 axis, RagdollManager.LimbType limbType)
	{
		RagdollManager.instance.ShowDismemberedJoint(bone, axis, limbType);
		
		if (!IsHidden(bone) && _numHiddenBones < MaxHiddenBones)
		{
			_hiddenBones[_numHiddenBones] = bone;
			_numHiddenBones++;
		}
	}
	
	protected virtual void PainWhileMoving()
	{
	}

	/// <summary>
	/// Returns early when nothing is playing, or when a listed pain clip is playing and under 60%
	/// through (e.g. time 0.5 of length 1). Additive clips layer over the current motion; other
	/// clips go through PlayAnimation.
	/// </summary>
	protected void AnimatePainWhileMoving(float weight, params string[] painAnimations)
	{
		if (!animation.isPlaying)
			return;
		
		foreach (string anim in painAnimations)
		{
			if (animation.IsPlaying(anim) && animation[anim].time / animation[anim].length < 0.6f)
				return;
		}

		string painAnimation = Util.RandomFrom(painAnimations);
		
		animation[painAnimation].weight = weight;
		
		if (animation[painAnimation].blendMode == AnimationBlendMode.Additive)
		{
			animation.Play(painAnimation);
		}
		else
		{
			PlayAnimation(painAnimation);
		}
	}
}
